/*
 * These tests turn platform key codes into a SuperString as typing would, then check two strings:
 * the stored base letters (Text) and the shaped presentation glyphs (DisplayText). Each test
 * builds its text from scratch, so no state carries between tests. The cases cover positional
 * shaping, lam-alef ligatures, a haraka between letters, backspace, the reversal of English runs
 * in ToString, an XML round trip followed by FixString, and the StringHelper word and reversal
 * helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CyveNor.Arabic.Utils;
using Xunit;

namespace CyveNor.Tests
{
    public class ArabicUtilsTests
    {
        /// <summary>
        /// For the Arabic letters, each code has the same value as the code point of its base
        /// letter; for example, Beh 1576 is U+0628 and Fatha 1614 is U+064E. O and K are the ASCII
        /// letters.
        /// </summary>
        private const int Backspace = 8, Space = 32, O = 79, K = 75;
        private const int Alef = 1575, AlefHamzaAbove = 1571, Beh = 1576, Teh = 1578, Lam = 1604, Yeh = 1610, Fatha = 1614;

        /// <summary>
        /// Types the keys as the keyboard does: each key's code is translated to its character,
        /// which is appended to the text.
        /// </summary>
        private static SuperString Type(params int[] platformCodes)
        {
            var text = new SuperString();
            foreach (var code in platformCodes)
            {
                // Translate yields a string, not one char, and each of its characters is added on
                // its own. SuperString therefore reshapes after every character, just as it does
                // on the keyboard.
                foreach (var ch in KeyCodeHelper.Translate(code))
                {
                    text.Add(ch);
                }
            }
            return text;
        }

        [Fact]
        public void TypedWordIsShapedInitialMedialFinalAndKeepsItsBaseLetters()
        {
            // Beh opens the word (initial U+FE91), yeh joins on both sides (medial U+FEF4) and teh
            // closes it (final U+FE96).
            var text = Type(Beh, Yeh, Teh);

            Assert.Equal("\uFE91\uFEF4\uFE96", text.DisplayText);
            Assert.Equal("\u0628\u064A\u062A", text.Text);
        }

        [Fact]
        public void LamAlefBecomesOneLigatureAndItsFinalFormAfterAJoiningLetter()
        {
            // Lam followed by alef collapses to the one isolated ligature U+FEFB, while Text still
            // holds both letters.
            Assert.Equal("\uFEFB", Type(Lam, Alef).DisplayText);
            Assert.Equal("\u0644\u0627", Type(Lam, Alef).Text);
            // After a joining beh, the ligature takes its final form U+FEFC and beh takes its
            // initial form.
            Assert.Equal("\uFE91\uFEFC", Type(Beh, Lam, Alef).DisplayText);
            // The alef's variant picks the matching ligature.
            Assert.Equal("\uFE91\uFEF8", Type(Beh, Lam, AlefHamzaAbove).DisplayText);
        }

        [Fact]
        public void HarakaBetweenTwoLettersKeepsThemJoined()
        {
            // The fatha stays as U+064E in both strings and is skipped when joining is decided, so
            // beh stays initial and teh stays final.
            var text = Type(Beh, Fatha, Teh);

            Assert.Equal("\uFE91\u064E\uFE96", text.DisplayText);
            Assert.Equal("\u0628\u064E\u062A", text.Text);
        }

        [Fact]
        public void BackspaceRemovesTheLastLetterAndReshapesTheNewLast()
        {
            // A backspace on empty text does nothing.
            var text = Type(Backspace, Beh, Yeh, Teh, Backspace);

            // Once teh is removed, yeh is last and is reshaped from medial to final (U+FEF2).
            Assert.Equal("\uFE91\uFEF2", text.DisplayText);
            Assert.Equal("\u0628\u064A", text.Text);
        }

        [Fact]
        public void ToStringReversesEnglishRunsSoTheyReadInOrderOnceTheLineIsMirrored()
        {
            // O and K join nothing, so beh and teh each show their isolated glyphs (U+FE8F,
            // U+FE95).
            var text = Type(Beh, O, K, Teh);

            Assert.Equal("\uFE8FOK\uFE95", text.DisplayText);
            Assert.Equal("\uFE8FKO\uFE95", text.ToString());
        }

        [Fact]
        public void SuperStringSurvivesXmlSerializerWithFixString()
        {
            var serializer = new XmlSerializer(typeof(SuperString));
            var stream = new MemoryStream();
            // The serialized text mixes shaped Arabic, a space and an English letter.
            serializer.Serialize(stream, Type(Beh, Yeh, Teh, Space, O));
            stream.Position = 0;

            var text = (SuperString)serializer.Deserialize(stream);
            // Only the text after FixString is checked, so shaping after deserialization is tested
            // through that call.
            text.FixString();

            Assert.Equal("\uFE91\uFEF4\uFE96 O", text.DisplayText);
            Assert.Equal("\u0628\u064A\u062A O", text.Text);
        }

        [Fact]
        public void KeyCodeHelperTranslatesCodesToCharactersAndCharactersToCodePoints()
        {
            // A code translates to its glyph, with lam giving the isolated form U+FEDD. A glyph
            // translates back to its code, the bare base letter U+0644 gives null, and an unmapped
            // code throws.
            Assert.Equal("\uFEDD", KeyCodeHelper.Translate(Lam));
            Assert.Equal("O", KeyCodeHelper.Translate(O));
            Assert.Equal(0xFEDD, KeyCodeHelper.Translate("\uFEDD"));
            Assert.Equal(O, KeyCodeHelper.Translate("O"));
            Assert.Null(KeyCodeHelper.Translate("\u0644"));
            Assert.Throws<KeyNotFoundException>(() => KeyCodeHelper.Translate(1));
        }

        [Fact]
        public void GetNextWordKeepsTheSeparatorAndReverseStringReverses()
        {
            const string text = "ab cd\ref";
            int idx;

            // Each word is returned with its closing space or carriage return, and idx moves past
            // it. The last word runs to the end, and a call at the end returns null.
            Assert.Equal("ab ", StringHelper.GetNextWord(text, 0, out idx));
            Assert.Equal("cd\r", StringHelper.GetNextWord(text, idx, out idx));
            Assert.Equal("ef", StringHelper.GetNextWord(text, idx, out idx));
            Assert.Equal(text.Length, idx);
            Assert.Null(StringHelper.GetNextWord(text, idx, out idx));

            Assert.Equal("fe\rdc ba", StringHelper.ReverseString(text));
        }
    }
}
