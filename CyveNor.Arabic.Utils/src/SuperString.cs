/*
 * Holds text as a list of Character objects that also form a doubly linked chain through Prev and
 * Next, which Arabic characters read to choose their shaped glyphs. Characters come in one char at
 * a time through Add, where a backspace removes the last one. Text returns the base characters and
 * DisplayText the shaped glyphs in stored order. ToString returns the shaped glyphs with each run
 * of English characters reversed. The static constructor runs Character.Initialize so the lookup
 * tables exist before any character is built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

using System.Text;

namespace CyveNor.Arabic.Utils
{
    public class SuperString
    {        
        private List<Character> chars;

        /// <summary>
        /// Written as repeated Character elements; Prev and Next are not serialized, so FixString
        /// must run after loading.
        /// </summary>
        [XmlElement("Character")]
        public List<Character> Characters { get { return chars; } }

        static SuperString()
        {
            Character.Initialize();
        }        

        public SuperString()
        {
            this.chars = new List<Character>();
        }

        /// <summary>
        /// A backspace inside st removes the character added before it.
        /// </summary>
        public SuperString(string st) : this()
        {
            foreach (var ch in st)
            {
                this.Add(ch);
            }
        }

        public string DisplayText
        {
            get
            {
                var builder = new StringBuilder(chars.Count);

                foreach (var ch in chars)
                {
                    builder.Append(ch.DisplayChar);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Uses Char, so Arabic letters come out as their base characters rather than shaped
        /// glyphs.
        /// </summary>
        public string Text
        {
            get
            {
                var builder = new StringBuilder();

                foreach (var ch in chars)
                {
                    builder.Append(ch.Char);
                }

                return builder.ToString();
            }
        }

        public void Add(char ch)
        {
            // Clearing Next on the new last character lets it shape as the end of the text again.
            if (ch == Character.BACKSPACE)
            {
                if (chars.Count > 0)
                {
                    if (chars.Count > 1)
                    {
                        chars[chars.Count - 2].Next = null;
                    }

                    chars.RemoveAt(chars.Count - 1);                    
                }
                return;
            }

            var character = Character.CreateCharacter(ch);

            // Linking the previous character to the new one changes that character's DisplayChar,
            // because its shape depends on Next.
            if (this.chars.Count > 0)
            {
                var lastChar = this.chars[chars.Count - 1];

                lastChar.Next = character;
                character.Prev = lastChar;
            }

            this.chars.Add(character);
        }

        /// <summary>
        /// Example: Arabic a1, English x, y, then Arabic a2 gives a1's glyph, then "yx", then a2's
        /// glyph.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            int i = 0;
            while (i < chars.Count)
            {
                if (chars[i].Lang == KeyCode.AR)
                {
                    sb.Append(chars[i].DisplayChar);
                    i++;
                }
                else
                {
                    AppendEnglishChars(chars, ref i, sb);
                }
            }

            return sb.ToString();
        }

        private void AppendEnglishChars(List<Character> chars, ref int i, StringBuilder sb)
        {
            int j = i;
            while (j < chars.Count && chars[j].Lang == KeyCode.EN)
            {
                j++;
            }

            var enString = chars.GetRange(i, j - i);

            for (int k = enString.Count - 1; k >= 0; k--)
            {
                sb.Append(enString[k].DisplayChar);
            }

            i = j;
        }

        /// <summary>
        /// Returns Text, the base characters; a null SuperString throws NullReferenceException.
        /// </summary>
        public static implicit operator string(SuperString t)
        {
            return t.Text;
        }

        public static implicit operator SuperString(string st)
        {
            return new SuperString(st);
        }

        /// <summary>
        /// Sets links only between neighbours; the first character's Prev and the last one's Next
        /// keep whatever values they already had.
        /// </summary>
        public void FixString()
        {
            for (int i = 0; i < chars.Count; i++)
            {
                if (i < chars.Count - 1)
                {
                    chars[i].Next = chars[i + 1];
                }
                if (i > 0)
                {
                    chars[i].Prev = chars[i - 1];
                }
            }
        }        
    }
}
