/*
 * Character for anything outside the Arabic ranges. It keeps the typed character unchanged, and
 * Char and DisplayChar both return it without looking at its neighbours.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace CyveNor.Arabic.Utils
{
    public class EnglishCharacter: Character
    {
        public EnglishCharacter()
        {

        }

        public EnglishCharacter(char ch)
            : this (ch, null, null)
        {
        
        }

        /// <summary>
        /// Lang EN is what SuperString.ToString uses to find runs of English characters.
        /// </summary>
        public EnglishCharacter(char ch, Character prev, Character next)
        {            
            this.Prev = prev;
            this.Next = next;
            this.DefaultChar = ch.ToString();
            this.DefaultUnicodeCode = ch;
            this.Lang = KeyCode.EN;

        }
        
        public int DefaultUnicodeCode
        {
            get;
            set;
        }

        /// <summary>
        /// Empty; Character.Initialize calls it alongside the Arabic setup.
        /// </summary>
        public static void Initialize()
        {
            
        }

        public override string Char
        {
            get
            {
                return ((char)DefaultUnicodeCode).ToString();
            }            
        }

        public override string DisplayChar
        {
            get
            {
                return ((char)DefaultUnicodeCode).ToString();
            }            
        }
    }
}
