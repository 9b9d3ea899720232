/*
 * These tests drive the Arabic keyboard and RTLTextBox inside the shared test frame. A key is
 * pressed by raising mouse enter on its button and released by a touch-up frame and a mouse leave,
 * followed by a dispatcher pump. The keyboard's layout is shared by the whole run, so the
 * constructor first brings it back to the Small layout, which it recognises by the code of the
 * first key shown. The tests read the glyphs shown, the raw text, the cursor transform, key sizes
 * and preview placement. They also cover layout switching, backspace repeat, the slide animation
 * and line wrapping.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyveNor.Arabic.Controls;
using CyveNor.Arabic.Utils;
using Microsoft.Phone.Controls;
using Xunit;

namespace CyveNor.Tests
{
    public class KeyboardTests
    {
        /// <summary>
        /// Letter codes have the values of their base code points; One and Bracket are ASCII '1'
        /// and '['. Shift, Symbols and Symbols2 are the codes of the layout-switching keys.
        /// </summary>
        private const int Beh = 1576, Yeh = 1610, Teh = 1578, Dad = 1590, Shadda = 1617, One = 49, Bracket = 91;
        private const int Backspace = 8, Return = 13, Shift = 233, Symbols = 0, Symbols2 = 380;

        private readonly Keyboard keyboard;
        private readonly RTLTextBox box;
        /// <summary>
        /// Counts of KeyboardShow and KeyboardHide raised during one test.
        /// </summary>
        private int shown, hidden;

        /// <summary>
        /// Joins the controls as an app does: a keyboard after InitializeKeyboard and FirstInitialize,
        /// a text box given the keyboard and focused once loaded, both in the shown frame.
        /// </summary>
        public KeyboardTests()
        {
            var frame = TestHost.Frame;
            keyboard = new Keyboard();
            keyboard.KeyboardShow += (s, e) => shown++;
            keyboard.KeyboardHide += (s, e) => hidden++;
            keyboard.InitializeKeyboard();
            keyboard.FirstInitialize();
            box = new RTLTextBox { Width = 480, Height = 100 };
            box.SetKeyboard(keyboard);
            var grid = new Grid();
            grid.Children.Add(box);
            grid.Children.Add(keyboard);
            frame.Content = grid;
            // The pump lets the tree load before the box is focused.
            TestHost.Pump();
            box.FocusText();
            // SIP is shared by the whole run: start every test from the Small layout.
            while (FirstCode() != Dad) Tap(FirstCode() == Shadda ? Shift : Symbols);
        }

        private StackPanel Rows { get { return (StackPanel)keyboard.FindName("stackPanel"); } }

        private Key KeyOf(int code)
        {
            // Searches every row of the current layout. First throws when that layout shows no key
            // with the code, so callers must be on a layout that has the key.
            return Rows.Children.Cast<StackPanel>().SelectMany(row => row.Children.Cast<Key>())
                .First(key => ((KeyboardKey)key.DataContext).PlatformkeyCode == code);
        }

        /// <summary>The code of the first key shown: tells the layout.</summary>
        private int FirstCode()
        {
            var firstRow = (StackPanel)Rows.Children[0];
            return ((KeyboardKey)((Key)firstRow.Children[0]).DataContext).PlatformkeyCode;
        }

        // A finger on the key, as the phone reports it: the key's button sees the touch slide on.
        private UIElement Press(int code)
        {
            // The touch is delivered to the button inside the key's template, not to the key
            // itself.
            var button = (UIElement)KeyOf(code).FindName("button");
            button.RaiseMouseEnter();
            return button;
        }

        // The finger lifted over the key, then leaving it.
        private static void Release(UIElement button)
        {
            // The keyboard sees the finger lift before the leave, and the pump then runs what the
            // release scheduled.
            Touch.ReportFrame(TouchAction.Up);
            button.RaiseMouseLeave();
            TestHost.Pump();
        }

        private void Tap(int code)
        {
            int before = FirstCode();
            Release(Press(code));
            // A layout key's effect shows up later, so the test waits until the first key changes;
            // other keys need only the pump done in Release.
            if (code == Shift || code == Symbols || code == Symbols2)
                Assert.True(TestHost.PumpUntil(() => FirstCode() != before), "the layout did not switch");
        }

        /// <summary>
        /// The glyphs of the current line as laid out, which is in visual order: the last letter
        /// typed comes first.
        /// </summary>
        private string Shown { get { return ((RTLTextBlock)box.FindName("internalTextBlock")).CurrentTextBlock.Text; } }

        private double CursorX { get { return ((TranslateTransform)box.FindName("cursorPositionTransform")).X; } }

        private Canvas KeyCanvas { get { return (Canvas)keyboard.FindName("canvas"); } }

        [Fact]
        public void TappedKeysTypeShapedArabicRightToLeftWithTheCursorAfterThem()
        {
            double start = CursorX;
            Tap(Beh);
            Tap(Yeh);
            // Leaving the box and coming back keeps the typed letters joining.
            box.Defocus();
            box.FocusText();

            // The enlarged preview stands over the pressed key (second row, seventh key) while it is down.
            var preview = KeyCanvas.Children.OfType<Key>().Single();
            var button = Press(Teh);
            Assert.Equal(1, preview.Opacity);
            Assert.Equal(Teh, ((KeyboardKey)preview.DataContext).PlatformkeyCode);
            Assert.Equal(40, KeyOf(Teh).Width);
            Assert.Equal(26, ((TextBlock)KeyOf(Teh).FindName("textBlock")).FontSize);
            // Teh is the seventh key, so six 40-wide keys lie before it (240); the preview starts
            // 30% of a key further left, giving 228. It stands one 72-high row above the second
            // row, less a tenth of a row, giving -7.2.
            Assert.Equal(6 * 40 - 40 * 0.3, Canvas.GetLeft(preview), 6);
            Assert.Equal(72 - 72 - 72 * 0.1, Canvas.GetTop(preview), 6);
            Release(button);
            Assert.True(TestHost.PumpUntil(() => preview.Opacity == 0));

            Assert.Equal("\u0628\u064A\u062A", box.RawText);
            // The display shows final teh, medial yeh and initial beh, mirrored to read right to
            // left.
            Assert.Equal("\uFE96\uFEF4\uFE91", Shown);
            // Each glyph advances the cursor by 20 × CharacterAdvance, so three letters move it
            // left by 60 × CharacterAdvance.
            Assert.Equal(start - 3 * 20 * TextBlock.CharacterAdvance, CursorX, 6);
        }

        [Fact]
        public void ReturnIsTypedOnlyWhenAccepted()
        {
            Tap(Beh);
            // When returns are not accepted, the Return key adds nothing; once accepted, it
            // appends '\r'.
            box.AcceptsReturn = false;
            Tap(Return);
            Assert.Equal("\u0628", box.RawText);

            box.AcceptsReturn = true;
            Tap(Return);
            Assert.Equal("\u0628\r", box.RawText);
        }

        [Fact]
        public void ShiftAndSymbolKeysSwitchLayoutsAndLeavingSymbolsKeepsTheCase()
        {
            // Shift leads to the shifted layout and Symbols to the '1' layout, while Symbols2
            // toggles between the '[' and '1' layouts. Symbols from there returns to whichever
            // letter layout it was entered from.
            Tap(Shift);
            Assert.Equal(Shadda, FirstCode());
            Tap(Symbols);
            Assert.Equal(One, FirstCode());
            Tap(Symbols2);
            Assert.Equal(Bracket, FirstCode());
            Tap(Symbols2);
            Assert.Equal(One, FirstCode());
            Tap(Symbols);
            Assert.Equal(Shadda, FirstCode());
            Tap(Shift);
            Assert.Equal(Dad, FirstCode());
            Tap(Symbols);
            Tap(Symbols);
            Assert.Equal(Dad, FirstCode());

            // A symbol typed from the symbols layout goes into the text as well.
            Tap(Symbols);
            // The '1' key is typed from the symbols layout, and the letter layout is restored
            // afterwards.
            Tap(One);
            Tap(Symbols);
            Assert.Equal("1", box.RawText);
        }

        [Fact]
        public void HeldBackspaceGoesOnDeletingUntilReleased()
        {
            foreach (var code in new[] { Beh, Yeh, Teh, Beh, Yeh, Teh, Beh })
                Tap(code);

            // Pressing the key deletes one letter at once (7 to 6), before any release.
            var button = Press(Backspace);
            Assert.Equal(6, box.RawText.Length);
            // Held down, the key repeats until at most 4 letters are left, within three seconds.
            Assert.True(TestHost.PumpUntil(() => box.RawText.Length <= 4, 3000), "backspace did not repeat");
            Release(button);

            // After 300 ms for anything already scheduled to settle, the length must then stay put
            // for 700 ms.
            TestHost.PumpUntil(() => false, 300);
            int left = box.RawText.Length;
            Assert.True(left > 0);
            Assert.False(TestHost.PumpUntil(() => box.RawText.Length != left, 700), "backspace went on after release");

            // Repeats that fell due while the UI thread was busy delete nothing once the key is up.
            foreach (var code in new[] { Beh, Yeh, Teh })
                Tap(code);
            left = box.RawText.Length;
            button = Press(Backspace);
            // Sleeping blocks the UI thread while repeats fall due. After release only the first
            // deletion counts, leaving left - 1.
            System.Threading.Thread.Sleep(450);
            Release(button);
            Assert.Equal(left - 1, box.RawText.Length);
        }

        [Fact]
        public void ShowHideAndDismissSlideTheKeyboardAndATapOnTheTextBoxOpensIt()
        {
            var slide = (TranslateTransform)KeyCanvas.RenderTransform;
            // The keyboard is four rows of 72, and its canvas uses the brush shared through SIP.
            Assert.Equal(4 * 72, keyboard.Height);
            Assert.Same(SIP.Instance.KeyboardBgBrush, KeyCanvas.Background);

            // Show raises KeyboardShow once and slides the canvas up by its height.
            keyboard.Show();
            Assert.True(SIP.Instance.Visible);
            Assert.Equal(1, shown);
            Assert.Equal(-keyboard.Height, slide.Y);

            // Hide slides out, then back in once the slide completes.
            keyboard.Hide();
            Assert.Equal(1, hidden);
            Assert.Equal(keyboard.Height, slide.Y);
            Assert.True(TestHost.PumpUntil(() => shown == 2));
            Assert.Equal(-keyboard.Height, slide.Y);

            // Dismiss hides the keyboard without sliding it back, and SIP then reports it not
            // visible.
            keyboard.Dismiss();
            Assert.Equal(2, hidden);
            Assert.False(SIP.Instance.Visible);
            TestHost.PumpUntil(() => false, 100);
            Assert.Equal(2, shown);
            Assert.Equal(keyboard.Height, slide.Y);

            // A tap on the box opens a hidden keyboard; a second tap while it is visible raises no
            // further show.
            box.RaiseMouseLeftButtonUp();
            Assert.Equal(3, shown);
            Assert.True(SIP.Instance.Visible);
            box.RaiseMouseLeftButtonUp();
            Assert.Equal(3, shown);
        }

        [Fact]
        public void OrientationChangeGivesTheLandscapeKeySizes()
        {
            try
            {
                ApplicationGlobals.Instance.Orientation = PageOrientation.LandscapeLeft;
                // The handler is called directly once the global orientation is set. Keys grow to
                // 1.511 times the width (60.44) and shrink to 0.72 times the height (51.84), so
                // four rows give 207.36 and twelve keys across give 725.28.
                keyboard.Keyboard__OrientationChanged(TestHost.Frame, new OrientationChangedEventArgs(PageOrientation.LandscapeLeft));

                Assert.Equal(40 * 1.511, KeyOf(Beh).Width, 6);
                Assert.Equal(72 * 0.72, KeyOf(Beh).Height, 6);
                Assert.Equal(4 * 72 * 0.72, keyboard.Height, 6);
                Assert.Equal(12 * 40 * 1.511, keyboard.Width, 6);
            }
            finally
            {
                // Portrait is restored so that the shared keyboard has portrait sizes in later
                // tests.
                ApplicationGlobals.Instance.Orientation = PageOrientation.PortraitUp;
                keyboard.Keyboard__OrientationChanged(TestHost.Frame, new OrientationChangedEventArgs(PageOrientation.PortraitUp));
            }
            Assert.Equal(40, KeyOf(Beh).Width);
        }

        [Fact]
        public void SettingTextShowsItAndSerializedTextIsRestoredOnce()
        {
            box.Text = "\u0628\u064A\u062A";
            // Setting Text shapes the base letters and shows them mirrored, while RawText keeps
            // them unshaped.
            Assert.Equal("\uFE96\uFEF4\uFE91", Shown);
            Assert.Equal("\u0628\u064A\u062A", box.RawText);

            // The file name is unique per run, so no earlier file can be read back.
            var file = "rtl-" + Guid.NewGuid().ToString("N") + ".xml";
            box.Serialize(file);

            var restored = new RTLTextBox { Width = 480 };
            restored.DeSerialize(file);
            ((Grid)TestHost.Frame.Content).Children.Add(restored);
            TestHost.Pump();
            Assert.Equal("\u0628\u064A\u062A", restored.RawText);
            Assert.Equal("\uFE96\uFEF4\uFE91", ((RTLTextBlock)restored.FindName("internalTextBlock")).CurrentTextBlock.Text);

            var again = new RTLTextBox();
            again.DeSerialize(file);
            // A second restore from the same file gives empty text, so the first restore uses up
            // the saved text.
            Assert.Equal(string.Empty, again.RawText);
        }

        [Fact]
        public void TextBlockWrapsALongLineAtItsWidthAndStartsAParagraphAtReturn()
        {
            // 20 characters fit in 200 at the default font size. Dal, reh, zain, waw and thal join
            // no letter after them, so each shows its isolated glyph.
            string dal = new string('\uFEA9', 5), reh = new string('\uFEAD', 5), zain = new string('\uFEAF', 5);
            // Three words and two spaces make 17 of the 20 characters, and the fourth word would
            // make 23, so it wraps. The return puts the thal word on its own line, and words on a
            // line appear mirrored: zain, reh, dal.
            Assert.Equal(new[] { zain + " " + reh + " " + dal, new string('\uFEED', 5), new string('\uFEAB', 5) },
                Lines(200, "\u062F\u062F\u062F\u062F\u062F \u0631\u0631\u0631\u0631\u0631 \u0632\u0632\u0632\u0632\u0632 \u0648\u0648\u0648\u0648\u0648\r\u0630\u0630\u0630\u0630\u0630"));

            // Left to right, a line closed at the width reads in the same order as the others.
            string fourWords = "\u062F\u062F\u062F\u062F\u062F \u0631\u0631\u0631\u0631\u0631 \u0632\u0632\u0632\u0632\u0632 \u0648\u0648\u0648\u0648\u0648";
            var block = new RTLTextBlock { Width = 200, FlowDirection = FlowDirection.LeftToRight };
            block.Text = fourWords;
            Assert.Equal(new[] { dal + " " + reh + " " + zain, new string('\uFEED', 5) }, Lines(block));

            // Emptied, or no longer wrapped, the text takes one block again.
            block.Text = string.Empty;
            Assert.Equal(new[] { string.Empty }, Lines(block));
            block.Text = fourWords;
            block.TextWrapping = TextWrapping.NoWrap;
            Assert.Single(Lines(block));
        }

        private static string[] Lines(double width, string text)
        {
            var block = new RTLTextBlock { Width = width };
            block.Text = text;
            return Lines(block);
        }

        private static string[] Lines(RTLTextBlock block)
        {
            // The block's Grid holds a StackPanel with one TextBlock per line.
            return ((StackPanel)((Grid)block.Content).Children[0]).Children.Cast<TextBlock>().Select(t => t.Text).ToArray();
        }

        [Fact]
        public void AWordWiderThanTheLineIsSplitKeepingEachLetterOnce()
        {
            // Five glyphs fit in 50: the word's eight go five, then three.
            const string word = "\u0645\u0633\u062A\u0634\u0641\u064A\u0627\u062A";
            // At ten units a glyph, 50 holds five. Each line is reversed for display, so the
            // expected lines are reversed slices of the shaped word.
            var glyphs = new SuperString(word).DisplayText;
            Assert.Equal(new[] { StringHelper.ReverseString(glyphs.Substring(0, 5)), StringHelper.ReverseString(glyphs.Substring(5)) },
                Lines(50, word));

            // Narrower than one letter, each line still takes one.
            Assert.Equal(glyphs.Select(glyph => glyph.ToString()), Lines(5, word).Where(line => line.Length > 0));
        }

        [Fact]
        public void ANumberTypedBetweenArabicWordsReadsInOrder()
        {
            // A base letter's char value is its key code, so the chars can be tapped directly; the
            // space key is tapped as well.
            foreach (char c in "\u0633\u0644\u0627\u0645 ") Tap(c);
            Tap(Symbols);
            Tap('4');
            Tap('2');
            Tap(Symbols);
            foreach (char c in " \u0643\u062A\u0628") Tap(c);

            Assert.Equal("\u0633\u0644\u0627\u0645 42 \u0643\u062A\u0628", box.RawText);
            // Words and letters are mirrored, but 42 keeps its left-to-right order; lam and alef
            // in the first word show as the final ligature U+FEFC.
            Assert.Equal("\uFE90\uFE98\uFEDB 42 \uFEE1\uFEFC\uFEB3", Shown);
        }

        [Fact]
        public void SubtractFormatterSubtractsANumericParameter()
        {
            var formatter = new SubtractFormatter();
            // The parameter is parsed as a number and subtracted (480 - 20 = 460); text that is
            // not a number, or null, leaves the value unchanged.
            Assert.Equal(460.0, formatter.Convert(480.0, typeof(double), "20", CultureInfo.InvariantCulture));
            Assert.Equal(480.0, formatter.Convert(480.0, typeof(double), "wide", CultureInfo.InvariantCulture));
            Assert.Equal(480.0, formatter.Convert(480.0, typeof(double), null, CultureInfo.InvariantCulture));
        }
    }
}
