/*
 * String helpers for splitting text into words and reversing it.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

using System.Text;

namespace CyveNor.Arabic.Utils
{
    public class StringHelper
    {        
        /// <summary>
        /// Returns the word starting at startIdx together with its trailing space or '\r', and sets
        /// newIdx to just after that separator. Example with "ab cd": start 0 gives "ab " and
        /// newIdx 3; start 3 gives "cd" and newIdx 5; start 5 gives null and leaves newIdx at 5.
        /// </summary>
        public static string GetNextWord(string text, int startIdx, out int newIdx)
        {
            char[] chars = new char[] { ' ', '\r' };

            if (startIdx == text.Length)
            {
                newIdx = startIdx;
                return null;
            }

            int separatorIdx = text.IndexOfAny(chars, startIdx);            
                        
            string word = null;
            if (separatorIdx != -1)
            {
                newIdx = separatorIdx + 1;
                word = text.Substring(startIdx, separatorIdx - startIdx + 1);
            }
            else
            {
                newIdx = text.Length;
                word = text.Substring(startIdx);
            }

            return word;
        }

        /// <summary>
        /// Reverses one UTF-16 code unit at a time.
        /// </summary>
        public static string ReverseString(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);

            for (int i = text.Length - 1; i >= 0; i--)
            {
                sb.Append(text[i]);
            }

            return sb.ToString();
        }

    }
}
