/*
 * Marks a class for pooling with its starting instance count and whether allocation waits for
 * first use.
 */
using System;
using UnityEngine;

public class PoolAttribute : Attribute
{
    public readonly int InitialPool;

    public readonly bool Lazy;

    public PoolAttribute(int initialPool, bool lazy = false)
    {
        this.InitialPool = initialPool;
        this.Lazy = lazy;
    }
}
