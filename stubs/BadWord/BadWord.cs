// Stand-in for Crosstales' Bad Word Filter (Crosstales.BadWord): a small working filter with a short word
// list of its own. ReplaceAll replaces each listed word, whole or inside other text and in any case, with
// the filter's ReplaceCharacters taken in turn ("*" unless set).
using System;
using System.Text;

namespace Crosstales.BadWord
{
    public enum ManagerMask { BadWord }

    public static class BWFManager
    {
        public static string ReplaceAll(string text, ManagerMask mask)
        {
            return BadWordManager.Filter.Replace(text);
        }
    }

    public static class BadWordManager
    {
        public static readonly BadWordFilter Filter = new BadWordFilter();
    }

    public class BadWordFilter
    {
        static readonly string[] words = { "fuck", "shit", "bitch", "cunt", "asshole", "bastard", "whore", "slut" };

        public string ReplaceCharacters = "*";

        internal string Replace(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            StringBuilder sb = new StringBuilder(text);
            string lower = text.ToLowerInvariant();
            foreach (string w in words)
                for (int at = lower.IndexOf(w, StringComparison.Ordinal); at >= 0; at = lower.IndexOf(w, at + w.Length, StringComparison.Ordinal))
                    for (int k = 0; k < w.Length; k++)
                        sb[at + k] = ReplaceCharacters.Length > 0 ? ReplaceCharacters[k % ReplaceCharacters.Length] : '*';
            return sb.ToString();
        }
    }
}
