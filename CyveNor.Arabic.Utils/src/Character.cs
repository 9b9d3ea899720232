/*
 * Abstract base for one character in a SuperString; a factory picks the Arabic or English subclass
 * by Unicode range. Characters link to their neighbours through Prev and Next, which the Arabic
 * subclass reads when shaping.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace CyveNor.Arabic.Utils
{
    /// <summary>
    /// Lets XmlSerializer write and read both subclasses through members typed as Character.
    /// </summary>
    [XmlInclude(typeof(EnglishCharacter))]
    [XmlInclude(typeof(ArabicCharacter))]
    public abstract class Character
    {
        public const int ENTER = 13;
        public const char BACKSPACE = '\x0008';
        
        public string DefaultChar { get; set; } 
        
        public int PlatformCode
        {
            get;
            set;
        }

        [XmlIgnore]
        public abstract string Char { get; }

        public abstract string DisplayChar { get; }

        /// <summary>
        /// Not serialized, because the links form cycles; after loading they have to be rebuilt, as
        /// SuperString.FixString does.
        /// </summary>
        [XmlIgnore]
        public Character Next { get; set; }

        [XmlIgnore]
        public Character Prev { get; set; }

        public KeyCode Lang { get; set; }

        public KeyboardLanguage Language { get; set; }   
    
        public static KeyboardLanguage CharLanguage(char ch)
        {
            if (ArabicCharacter.IsArabic(ch))
            {
                return KeyboardLanguage.Arabic;
            }

            return KeyboardLanguage.English;
        }

        /// <summary>
        /// Every char lands in one of the two cases, because CharLanguage returns English for
        /// anything that isn't Arabic.
        /// </summary>
        public static Character CreateCharacter(char ch)
        {
            switch (CharLanguage(ch))
            {
                case KeyboardLanguage.Arabic:
                    return new ArabicCharacter(ch);
                case KeyboardLanguage.English:
                    return new EnglishCharacter(ch);
            }

            return null;
        }

        /// <summary>
        /// Translate throws KeyNotFoundException for an unknown code, and TryParse fails, giving
        /// ArgumentException, unless the display string is exactly one char.
        /// </summary>
        public static Character CreateCharacter(int platformCode)
        {
            char ch;
            if (!char.TryParse(KeyCodeHelper.Translate(platformCode), out ch))
            {
                throw new ArgumentException("character cannot be parsed");
            }

            return CreateCharacter(ch);
        }

        /// <summary>
        /// Reads DisplayChar, which for an Arabic character needs Initialize to have run.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Code={0}, Char={1}, DefaultChar={2}, DisplayChar={3}",
                PlatformCode, Char, DefaultChar, DisplayChar);
        }

        /// <summary>
        /// Must run before any ArabicCharacter is created.
        /// </summary>
        public static void Initialize()
        {
            ArabicCharacter.Initialize();
            EnglishCharacter.Initialize();
        }
    }
}
