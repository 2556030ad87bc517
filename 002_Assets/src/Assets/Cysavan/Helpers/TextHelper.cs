/*
 * Breaks a string into lines no longer than lineWidth, recursing on the remainder. It splits at
 * the last space within the first lineWidth characters, otherwise at a space sitting exactly at
 * lineWidth, otherwise it hyphenates after lineWidth - 1 characters. Null gives an empty string.
 */
using System;

namespace Assets.Cysavan.Helpers
{
    public class TextHelper
    {
        public static string Wrap(string text, int lineWidth)
        {
            if (text == null) { return String.Empty; }

            if (text.Length <= lineWidth) { return text; }

            int lastSpaceIndex = text.Substring(0, lineWidth).LastIndexOf(' ');
            if (lastSpaceIndex != -1)
            {
                return text.Substring(0, lastSpaceIndex) + "\n" + Wrap(text.Substring(lastSpaceIndex + 1), lineWidth);
            }
            else
            {
                if(text[lineWidth] == ' ') {
                    return text.Substring(0, lineWidth) + "\n" + Wrap(text.Substring(lineWidth + 1), lineWidth);
                }
                else {
                    // Example: "abcdef" with width 4 has no space, so it becomes "abc-\n" followed
                    // by Wrap("def"), giving "abc-\ndef".
                    return text.Substring(0, lineWidth - 1) + "-\n" + Wrap(text.Substring(lineWidth - 1), lineWidth);
                }
            }
        }
    }
}
