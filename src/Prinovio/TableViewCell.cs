/*
 * Extends the Range struct so that from and count act as a half-open index span, with a last-index
 * helper and a membership test; also defines a component carrying a string id.
 */
using Range = UnityEngine.SocialPlatforms.Range;
using UnityEngine.SocialPlatforms;
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

namespace Prinovio {
    internal static class RangeExtensions
    {
        public static int Last(this Range range)
        {
            if(range.count == 0)
            {
                throw new InvalidOperationException("Empty range has no to()");
            }
            // Example: from 3 and count 4 give 6.
            return range.from + range.count - 1;
        }

        public static bool Contains(this Range range, int index)
        {
            return index >= range.from && index < range.from + range.count;
        }
    }
    public class TableViewCell : MonoBehaviour {
        public string _id;
    }
}
