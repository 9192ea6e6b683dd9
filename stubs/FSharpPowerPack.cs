// Stand-in for the two members of FSharp.PowerPack that the program calls. No package registry
// serves FSharp.PowerPack, so these are written here from their callers in codeForLANSALOR.cs.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Microsoft.FSharp.Collections
{
    public static class ResizeArrayModule
    {
        /// <summary>Applies f to each item of the list, in order.</summary>
        public static void iter<T>(FSharpFunc<T, Unit> f, List<T> list)
        {
            foreach (T item in list)
            {
                f.Invoke(item);
            }
        }
    }
}

namespace Microsoft.FSharp.Compatibility
{
    public static class Int32Module
    {
        /// <summary>-1, 0 or 1 as a is below, equal to or above b.</summary>
        public static int compare(int a, int b)
        {
            return a < b ? -1 : (a > b ? 1 : 0);
        }
    }
}
