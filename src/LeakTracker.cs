/*
 * Keeps one shared dictionary from a type to an expression that produces a string, created empty
 * by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

public class LeakTracker {

    public static Dictionary<Type, Expression<Func<string>>> RegisteredLeakers;

    static LeakTracker()
    {
        RegisteredLeakers = new Dictionary<Type, Expression<Func<string>>>();
    }
}
