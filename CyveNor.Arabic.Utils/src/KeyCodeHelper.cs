/*
 * Maps platform key codes to display strings, and display strings to numeric character codes. Both
 * tables are read once from the embedded Characters.xml when the class is first used, and unlike
 * ArabicCharacter it loads keys of every language. ArabicCharacter uses the string-to-code lookup
 * to get the code it shapes from. Character uses the code-to-string lookup to build a character
 * from a key press.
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

namespace CyveNor.Arabic.Utils
{
    public class KeyCodeHelper
    {
        private static IDictionary<string, int> charToBase = new Dictionary<string, int>();
        private static IDictionary<int, string> codeToChar = new Dictionary<int, string>();

        static KeyCodeHelper()
        {
            using (Stream characterStream = typeof(ArabicCharacter).Assembly.GetManifestResourceStream(
                "CyveNor.Arabic.Utils.Characters.xml"))
            {
                ParseKeys(XDocument.Load(characterStream));
            }
        } 
        
        private static void ParseKeys(XDocument document)
        {
            var keys = document.Descendants("Key");

            Regex regex = new Regex(@"\\[uU]([0-9A-F]{4})");

            foreach (XElement key in keys)
            {
                // A missing PlatformCode attribute or a repeated code or display string throws
                // here, and since this runs in the static constructor it surfaces as
                // TypeInitializationException.
                int platformCode = int.Parse(key.Attribute("PlatformCode").Value);

                int baseId = 0;

                var display = regex.Replace(key.Attribute("Display").Value, match =>
                {
                    baseId = int.Parse(
                        match.Value.Substring(2), System.Globalization.NumberStyles.HexNumber);                    
                    
                    return ((char)baseId).ToString();
                });


                codeToChar.Add(platformCode, display);
                charToBase.Add(display, baseId);
            }
        }

        public static string Translate(int platformKeyCode)
        {
            // An unknown code throws KeyNotFoundException.
            return codeToChar[platformKeyCode];
        }

        public static int? Translate(string displayCh)
        {
            if (!charToBase.ContainsKey(displayCh))
            {
                return null;
            }

            return charToBase[displayCh];
        }
    }
}
