/*
 * Orders dotted number strings such as "1.2.10" segment by segment as integers rather than as
 * text. The catalog section uses it to sort its children by Number before walking them. Each pair
 * of segments is parsed and compared, and the first non-zero result decides the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog
{
    public class NumberComparer : IComparer<string>
    {
        public int Compare(string firstString, string secondString)
        {
            // Zip stops at the shorter list, so "1.2" and "1.2.3" compare as equal (0) because the
            // extra "3" is never looked at.
            var pairs = firstString.Split('.').Zip(secondString.Split('.'), CompareNumbers);
            // If every paired segment is equal, FirstOrDefault yields 0. For "1.10" and "1.9", the
            // first pair gives 0 and the second gives 1, so "1.10" sorts after "1.9".
            return pairs.FirstOrDefault(r => r != 0);
        }

        /// <summary>
        /// If either segment does not parse as an int, the exception is swallowed and the pair
        /// counts as equal. A segment such as "a" therefore never affects the order.
        /// </summary>
        private static int CompareNumbers(string x, string y)
        {
            int tryParsedResult;
            try
            {
                tryParsedResult = int.Parse(x).CompareTo(int.Parse(y));
            }
            catch (Exception)
            {
                tryParsedResult = 0;
            }
            return tryParsedResult;
        }
    }
}
