// Stand-in for IA.Common.CommonTools.CollectionTools (the host platform's collection helpers).
using System;
using System.Collections.Generic;

namespace IA.Common.CommonTools.CollectionTools
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
