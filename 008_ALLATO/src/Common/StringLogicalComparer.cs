/*
 * Orders strings with the Windows shell's natural sort, where runs of digits compare by number so
 * "file2" sorts before "file10", and passes any other values to the default comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using ALLATO.Framework;

namespace ALLATO.Common
{
    public class StringLogicalComparer : IComparer 
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int StrCmpLogicalW(string strA, string strB);

        public int Compare(object x, object y)
        {
            if (x is String && y is String)
                return CompareStrings(x as string, y as string);
            return Comparer.Default.Compare(x, y);
        }

        public static int CompareStrings(string a, string b)
        {
            // A null string sorts before any non-null one and two nulls are equal, so the native
            // call never receives a null.
            if (a == null && b == null)
                return 0;
            if (a != null && b == null)
                return 1;
            if (a == null)
                return -1;

            int result = StrCmpLogicalW(a, b);
            GC.KeepAlive(a);
            GC.KeepAlive(b);
            return result;
        }
    }
}
