/*
 * Runs action on each item of any sequence in enumeration order; a throwing action stops the loop.
 */
using System;
using System.Collections.Generic;

namespace Valdafen
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var i in ie)
            {
                action(i);
            }
        }
    }
}
