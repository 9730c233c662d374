/*
 * Compares two sequences element by element after checking that their sizes match, leaving the
 * per-pair check, and any failure, to the compareOne callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.UnitTest
{
    public static class MyCollectionAssert
    {
        public static void AreEqual<T1, T2>(IEnumerable<T1> expected,
            IEnumerable<T2> actual, Action<T1, T2> compareOne)
        {
            // Both sequences are materialized once so counting and indexing do not re-enumerate
            // them; two empty inputs pass with no callback calls.
            var el = expected.ToList();
            var al = actual.ToList();

            if (el.Count != al.Count)
            {
                throw new Exception(string.Format("Array sizes do not match: expected size: {0}, actual size: {1}",
                    el.Count, al.Count));
            }

            for (var i = 0; i < el.Count(); i++)
            {
                compareOne(el[i], al[i]);
            }
        }
    }
}
