using System.Collections.Generic;

namespace EVNOLIO {
    internal class Util {
        // Cuts s into pieces of length characters; a shorter tail is kept as the last piece.
        internal static IEnumerable<string> SplitByLength(string s, int length) {
            for (int i = 0; i < s.Length; i += length) {
                yield return s.Substring(i, System.Math.Min(length, s.Length - i));
            }
        }
    }
}
