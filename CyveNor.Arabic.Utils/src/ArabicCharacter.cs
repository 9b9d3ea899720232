/*
 * Picks the glyph a single Arabic character should show, based on the letters around it.
 * Initialize must run first. It reads the embedded Characters.xml and fills four static tables
 * from the keys marked Lang="AR": which display forms join the previous letter, which join the
 * next one, and a two-way map between display forms and base characters. The constructor swaps an
 * incoming base character for its display form and gets its numeric code from KeyCodeHelper.
 * DisplayChar then looks at Prev and Next, skipping vowel marks, and returns either that code plus
 * a joining offset or a lam-alif ligature.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CyveNor.Arabic.Utils
{

    public class ArabicCharacter: Character
    {
        /// <summary>
        /// Maps a display form to its base character, and realCharToChar maps it back; both are
        /// filled only for keys that have a Base attribute.
        /// </summary>
        static IDictionary<string, string> charToRealChar;
        static IDictionary<string, string> realCharToChar;
        /// <summary>
        /// Used as a set: each key and its value are the same display string.
        /// </summary>
        static IDictionary<string, string> connectToNextChar;
        static IDictionary<string, string> connectToPrevChar;

        /// <summary>
        /// Leaves every property at its default so that XmlSerializer, which reaches this type
        /// through Character's XmlInclude, can create an instance.
        /// </summary>
        public ArabicCharacter()
        {

        }

        public ArabicCharacter(char ch)
            : this (ch, null, null)
        {
        
        }

        /// <summary>
        /// Initialize must have run, or realCharToChar is null and ContainsKey throws
        /// NullReferenceException.
        /// </summary>
        public ArabicCharacter(char ch, Character prev, Character next)
        {            
            Lang = KeyCode.AR;

            // A base character that has a display form is stored as that display form; any other
            // character is kept as typed.
            if (!realCharToChar.ContainsKey(ch.ToString()))
            {
                DefaultChar = ch.ToString();
            }
            else
            {
                DefaultChar = realCharToChar[ch.ToString()];
            }

            var code = KeyCodeHelper.Translate(DefaultChar);

            if (!code.HasValue)
            {
                DefaultUnicodeCode = ch;
            }
            else
            {
                DefaultUnicodeCode = code.Value;
            }

            Prev = prev;
            Next = next;
        }

        public int DefaultUnicodeCode
        {
            get;
            set;
        }

        private bool CanConnectToNextChar(string ch)
        {
            return connectToNextChar.ContainsKey(ch);
        }

        private bool CanConnectToPrevChar(string ch)
        {
            return connectToPrevChar.ContainsKey(ch);
        }

        public static void Initialize()
        {
            connectToPrevChar = new Dictionary<string, string>();
            connectToNextChar = new Dictionary<string, string>();
            charToRealChar = new Dictionary<string, string>();
            realCharToChar = new Dictionary<string, string>();

            // Calling Initialize again replaces all four tables with fresh copies built from the
            // same resource.
            using (Stream characterStream = typeof(ArabicCharacter).Assembly.GetManifestResourceStream(
                "CyveNor.Arabic.Utils.Characters.xml"))
            {
                ParseKeys(XDocument.Load(characterStream));
            }
        }

        private static void ParseKeys(XDocument document)
        {
            // Only Arabic keys go into the tables here; KeyCodeHelper reads keys of every
            // language.
            var keys = document.Descendants("Key").Where(key => (string)key.Attribute("Lang") == "AR");

            Regex regex = new Regex(@"\\[uU]([0-9A-F]{4})");

            foreach (XElement key in keys)
            {
                string baseChar = null;

                if (key.Attribute("Base") != null)
                {
                    baseChar = regex.Replace(key.Attribute("Base").Value, match =>
                    {
                        return ((char)int.Parse(match.Value.Substring(2),
                            System.Globalization.NumberStyles.HexNumber)).ToString();
                    });
                }

                var display = regex.Replace(key.Attribute("Display").Value, match =>
                {
                    return ((char)int.Parse(match.Value.Substring(2), 
                        System.Globalization.NumberStyles.HexNumber)).ToString();
                });

                // A missing attribute counts as false; a value that bool.Parse can't read throws
                // FormatException.
                if (key.Attribute("ConnectsToPrev") != null && bool.Parse(key.Attribute("ConnectsToPrev").Value))                
                {
                    // Dictionary.Add throws ArgumentException if two Arabic keys with this flag
                    // share a Display value.
                    connectToPrevChar.Add(display, display);
                }

                if (key.Attribute("ConnectsToNext") != null && bool.Parse(key.Attribute("ConnectsToNext").Value))                
                {
                    connectToNextChar.Add(display, display);
                }
             
                // Without Base there is no mapping, so Char falls back to DefaultUnicodeCode for
                // this display form.
                if (!String.IsNullOrEmpty(baseChar))
                {
                    charToRealChar.Add(display, baseChar);
                    realCharToChar.Add(baseChar, display);
                }
            }
        }

        /// <summary>
        /// Each index matches LAMALFUNICODE, so an alif at index i merges with a preceding lam into
        /// LAMALFUNICODE[i].
        /// </summary>
        private static int[] ALFUNICODE = new int[]
        {
            0xFE8D, //alif unicodes
            0xFE81,
            0xFE83,
            0xFE87
        };

        private static int LAMUNICODE = 0xFEDD;

        private static int[] LAMALFUNICODE = new int[]
        {
            0xFEFB, //lam alif unicodes
            0xFEF5,
            0xFEF7,
            0xFEF9
        };

        private static int TATWEEL = 0x0640;

        /// <summary>
        /// Covers the Arabic block 0x0600–0x06FF and Presentation Forms-B 0xFE70–0xFEFF; every
        /// other code, including Forms-A, counts as English in Character.CharLanguage.
        /// </summary>
        public static bool IsArabic(char ch) 
        {
            int code = ch;

            if ((code >= 0x0600 && code <= 0x06FF) || //Arabic
                (code >= 0xFE70 && code <= 0xFEFF)) //Forms-B
            {
                return true;
            }

            return false;
        }        
        private static bool IsAlf(Character ch)
        {
            var arCh = ch as ArabicCharacter;

            if (arCh != null)
            {
                foreach (int alfCode in ALFUNICODE)
                {
                    if (arCh.DefaultUnicodeCode == alfCode)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 for a null or non-Arabic character, or one whose code isn't in ALFUNICODE.
        /// </summary>
        private int GetAlfIndex(Character character)
        {
            var arCh = character as ArabicCharacter;
            if (arCh != null)
            {
                for (int i = 0; i < ALFUNICODE.Length; i++)
                {
                    if (arCh.DefaultUnicodeCode == ALFUNICODE[i])
                    {
                        return i;                        
                    }
                }
            }

            return -1;
        }

        private static bool IsLam(Character ch)
        {
            var arCh = ch as ArabicCharacter;
            return arCh != null && arCh.DefaultUnicodeCode == LAMUNICODE;            
        }

        /// <summary>
        /// Tatweel and vowel marks are returned unshaped by DisplayChar.
        /// </summary>
        private static bool IsSameChar(Character ch)
        {
            var arCh = ch as ArabicCharacter;
            if (arCh == null)
            {
                return false;
            }

            return arCh.DefaultUnicodeCode == TATWEEL || Is7araka(ch);
        }

        private static bool Is7araka(Character ch)
        {
            var arCh = ch as ArabicCharacter;

            if (arCh == null)
            {
                return false;                            
            }

            // The range runs from 0x064B up to 0x065F; 0x0660 is excluded.
            return arCh.DefaultUnicodeCode >= '\u064B' && arCh.DefaultUnicodeCode < '\u0660';
        }

        /// <summary>
        /// Returns the base character when the display form has one, and otherwise the character
        /// for DefaultUnicodeCode.
        /// </summary>
        public override string Char
        {
            get
            {
                if (charToRealChar.ContainsKey(DefaultChar))
                {
                    return charToRealChar[DefaultChar];
                }

                return ((char)DefaultUnicodeCode).ToString();
            }            
        }

        /// <summary>
        /// prevNonSpacing is the preceding letter and nextNonSpacing the following one, each found
        /// by skipping vowel marks.
        /// </summary>
        public override string DisplayChar
        {            
            get 
            {
                Character prevNonSpacing = Prev;

                while (prevNonSpacing != null && Is7araka(prevNonSpacing))
                {
                    prevNonSpacing = prevNonSpacing.Prev;
                }

                Character nextNonSpacing = Next;

                while (nextNonSpacing != null && Is7araka(nextNonSpacing))
                {
                    nextNonSpacing = nextNonSpacing.Next;
                }

                // connectedToPrev means this letter joins the one before it; connectedToNext means
                // it joins the one after.
                bool connectedToPrev = CanConnectToPrevChar(DefaultChar) &&
                    prevNonSpacing != null && CanConnectToNextChar(prevNonSpacing.DefaultChar);

                // A join needs both sides to agree: this letter must join forward and the
                // following letter must join backward.
                bool connectedToNext = CanConnectToNextChar(DefaultChar) &&
                    nextNonSpacing != null && CanConnectToPrevChar(nextNonSpacing.DefaultChar);

                int offset = 0;

                // The check uses the immediate Next, not nextNonSpacing, so a vowel mark between
                // lam and alif keeps them as two shaped letters. Example: a lam joined to the
                // letter before it gets offset 1, so with alif index 0 the result is 0xFEFB + 1 =
                // 0xFEFC.
                if (IsLam(this) && IsAlf(Next))
                {                    
                    offset = connectedToPrev ? 1 : 0;

                    int alfIndex = GetAlfIndex(Next);

                    if (alfIndex == -1)
                    {
                        throw new ArgumentOutOfRangeException("Cannot find Alf index");
                    }

                    return ((char)(LAMALFUNICODE[alfIndex] + offset)).ToString();
                }
                else if (IsAlf(this) && IsLam(Prev))
                {
                    return String.Empty;                    
                }   
                else if (IsSameChar(this))
                {
                    return DefaultChar;
                }                   
                
                // Offsets follow the Presentation Forms-B order isolated, final, initial, medial,
                // so DefaultUnicodeCode has to be the isolated form. Example: lam 0xFEDD joined on
                // both sides gives 0xFEDD + 3 = 0xFEE0.
                if (connectedToNext && connectedToPrev)
                {                    
                    offset = 3;
                }
                else if (connectedToNext)
                {                    
                    offset = 2;
                }
                else if (connectedToPrev)
                {                    
                    offset = 1;
                }                   

                return ((char)(this.DefaultUnicodeCode + offset)).ToString();                
            }          
        }
    }
}
