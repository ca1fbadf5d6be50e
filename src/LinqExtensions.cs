using System;
using System.Collections.Generic;

/// <summary>
/// Only what System.Linq lacks. A global class with Where, Any and the like would hide
/// System.Linq in every file, so nothing else belongs here. Count is a plain static method (not an
/// extension) for the same reason.
/// </summary>
public static class LinqExtensions
{
    /// <summary>
    /// Runs the action on every element now (not deferred like a LINQ query).
    /// </summary>
    public static void Do<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
            action(item);
    }

    public static int Count<T>(IEnumerable<T> source, Func<T, bool> predicate)
    {
        int count = 0;
        foreach (T item in source)
        {
            if (predicate(item))
                count++;
        }
        return count;
    }
}
