/*
 * Adds Random() to any IList, returning a uniformly chosen element and throwing on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ArrayExtensions {
    public static T Random<T>(this IList<T> array){
        if (array.Count == 0){
            throw new Exception("Check for empty arrays before calling this!");
        }
        return array[UnityEngine.Random.Range(0, array.Count())];
    }
}
