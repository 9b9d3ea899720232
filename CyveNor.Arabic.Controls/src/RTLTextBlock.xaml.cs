using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CyveNor.Arabic.Utils;
using System.Text;

namespace CyveNor.Arabic.Controls {
	public partial class RTLTextBlock : UserControl {

		#region FlowDirectionProperty 
		public FlowDirection FlowDirection {
			get { return (FlowDirection)GetValue (FlowDirectionProperty); }
			set { SetValue (FlowDirectionProperty, value); }
		}

		public static readonly DependencyProperty FlowDirectionProperty =
			DependencyProperty.Register ("FlowDirection", typeof (FlowDirection), typeof (RTLTextBlock), new PropertyMetadata (FlowDirection.RightToLeft, OnFlowDirectionPropertyChanged));

		// Depenedency Property Changed Callback.
		private static void OnFlowDirectionPropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
			RTLTextBlock control = d as RTLTextBlock;
			foreach (TextBlock textBlock in control.textBlocks) {
				if ((FlowDirection)e.NewValue == FlowDirection.RightToLeft) {
					textBlock.TextAlignment = TextAlignment.Right;
				}
				else {
					textBlock.TextAlignment = TextAlignment.Left;
				}
			}

		}
		#endregion

		#region TextProperty

		public string Text {
			get { return (string)GetValue (TextProperty); }
			set { SetValue (TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register ("Text", typeof (string), typeof (RTLTextBlock), new PropertyMetadata (OnTextPropertyChanged));

		// Depenedency Property Changed Callback.
		private static void OnTextPropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
			RTLTextBlock control = d as RTLTextBlock;
			control.InternalText = e.NewValue != null ? e.NewValue.ToString () : string.Empty;
			control.ResetTextData ();
		}
		#endregion

		#region TextWrappingProperty

		public TextWrapping TextWrapping {
			get { return (TextWrapping)GetValue (TextWrappingProperty); }
			set {
				SetValue (TextWrappingProperty, value);
			}
		}

		public static readonly DependencyProperty TextWrappingProperty =
			DependencyProperty.Register ("TextWrapping", typeof (TextWrapping), typeof (RTLTextBlock), new PropertyMetadata (TextWrapping.Wrap, OnWrappingPropertyChanged));

		// Depenedency Property Changed Callback.
		private static void OnWrappingPropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
			RTLTextBlock control = d as RTLTextBlock;
			control.ResetTextData ();
		}
		#endregion

		private int currentTextBlockIdx = -1;
		private IList<TextBlock> textBlocks = new List<TextBlock> ();
		private static Brush blackBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x00, 0x00));

		public RTLTextBlock () {
			InitializeComponent ();
			InternalText = new SuperString ();
			LayoutRoot.Background = Background;
			// Caps lines at 460 unless the caller sets MaxWidth; MaxLineWidth falls back to this
			// when Width is unset.
			MaxWidth = 460;
		}

		public TextBlock CurrentTextBlock { get { return textBlocks[currentTextBlockIdx]; } }
		public InlineCollection Inlines {
			get { return CurrentTextBlock.Inlines; }
		}
		internal SuperString InternalText { get; set; }

		private int MaxLineWidth {
			get {
				double maxWidth = int.MaxValue;
				if (Width > 0) {
					// Width wins only when it is set and smaller than MaxWidth; with neither set
					// the limit is int.MaxValue, so no line ever overflows.
					maxWidth = (MaxWidth > Width ? Width : MaxWidth);
				}
				else {
					maxWidth = (MaxWidth > 0 ? MaxWidth : int.MaxValue);
				}

				return (int)maxWidth;
			}
		}

		/// <summary>
		/// This function creates a new TextBlock in the text block list.
		/// </summary>
		private void AddTextBlock () {
			// Blocks are reused: a new TextBlock is created only when the index passes the end of
			// the list, so rewrapping to the same line count adds nothing.
			currentTextBlockIdx++;
			if (currentTextBlockIdx >= textBlocks.Count) {
				var currentTextBlock = new TextBlock ();
				if (FlowDirection == FlowDirection.RightToLeft) {
					currentTextBlock.TextAlignment = TextAlignment.Right;
				}
				else {
					currentTextBlock.TextAlignment = TextAlignment.Left;
				}
				// Width is copied here and again on every size change; the blocks do not stretch
				// with the control on their own.
				currentTextBlock.Width = Width;
				currentTextBlock.MinHeight = 30;
				textBlocks.Add (currentTextBlock);
				textBlocksStackPanel.Children.Add (currentTextBlock);
			}
		}

		/// <summary>
		/// This function removes extra text blocks fromt the text block list.
		/// This is done when the user replace text with fewer lines because
		/// of line wrapping.
		/// </summary>
		private void ClearExtraTextBlocks () {
			// Removes from the end so list indexes and StackPanel child indexes stay aligned;
			// textBlocks and Children must always hold the same blocks in the same order.
			for (int i = textBlocks.Count - 1; i > currentTextBlockIdx; i--) {
				textBlocks.RemoveAt (i);
				textBlocksStackPanel.Children.RemoveAt (i);
			}
		}

		/// <summary>
		/// This function clears all text blocks.
		/// </summary>
		private void ClearTextBlocks (string text) {
			if (currentTextBlockIdx != -1) {
				// Empty text only resets the brush on the last used block; the loop below then
				// blanks every block and leaves the index at -1, so AddTextBlock restarts at block
				// 0.
				if (string.IsNullOrEmpty (text)) {
					CurrentTextBlock.Foreground = blackBrush;
					CurrentTextBlock.Text = text;

				}
				for (; currentTextBlockIdx >= 0; currentTextBlockIdx--) {
					CurrentTextBlock.Text = string.Empty;
				}
			}
		}

		private void LayoutRoot_Loaded (object sender, RoutedEventArgs e) {
			LayoutRoot.Background = Background;
		}

		private void NoWrapText () {
			string line = InternalText.ToString ();
			ClearTextBlocks (line);

			AddTextBlock ();
			//Because were are not wrapping text, we don't need to split the string.
			//but we do need to associate it with the current text block.

			string displayText = StringHelper.ReverseString (line);
			CurrentTextBlock.Text = displayText;
			// Blocks left from an earlier wrap are dropped.
			ClearExtraTextBlocks ();
		}

		public override void OnApplyTemplate () {
			base.OnApplyTemplate ();
		}

		public void ResetTextData () {
			// An empty text takes the no-wrap path, so it always ends in one blank block.
			if (TextWrapping == TextWrapping.Wrap && !string.IsNullOrEmpty (InternalText)) {
				WrapText ();
			}
			else {

				NoWrapText ();
			}

		}

		private void UserControl_SizeChanged (object sender, SizeChangedEventArgs e) {
			foreach (TextBlock textBlock in textBlocks) {
				textBlock.Width = Width;
				textBlock.MaxWidth = MaxWidth;
			}
		}

		/// <summary>
		/// A wrapped line as shown: reversed only for right-to-left flow.
		/// </summary>
		private string DisplayLine (string line) {
			return FlowDirection == FlowDirection.RightToLeft ? StringHelper.ReverseString (line) : line;
		}

		/// <summary>
		/// This method wraps the text according to the specifead maximum line width
		/// and starts preshaping all the text except the last line.
		/// </summary>
		private void WrapText () {
			string line = InternalText.ToString ();
			ClearTextBlocks (line);

			int startIndex = 0;
			int nextStartIndex = 0;
			string word = null;
			StringBuilder displayStringBuilder = new StringBuilder ();

			AddTextBlock ();
			while ((word = StringHelper.GetNextWord (line, startIndex, out nextStartIndex)) != null) {
				bool isNewParagraphStart = false;
				if (word.EndsWith ("\r")) {
					word = word.Substring (0, word.Length - 1);
					isNewParagraphStart = true;
				}
				displayStringBuilder.Append (word);

				string displayText = DisplayLine (displayStringBuilder.ToString ());
				CurrentTextBlock.Text = displayText;

				// ActualWidth is read right after setting Text, so each appended word is measured
				// before the line is accepted.
				if (CurrentTextBlock.ActualWidth > MaxLineWidth) {
					// Starts searching one character before the end so a trailing space on the
					// word just added is skipped. For "ab cd " the search begins at index 4 and
					// finds the space at 2. A single letter is searched from index 0.
					var spaceIndex = displayStringBuilder.ToString ().LastIndexOf (' ', Math.Max (displayStringBuilder.Length - 1 - 1, 0));
					if (spaceIndex == -1) {
						// No space means one word is wider than the line: characters are dropped
						// from the end until the block fits, keeping at least one, and startIndex
						// moves forward by the kept length.
						while (displayStringBuilder.Length > 1 && CurrentTextBlock.ActualWidth > MaxLineWidth) {
							displayStringBuilder.Remove (displayStringBuilder.Length - 1, 1);
							CurrentTextBlock.Text = displayStringBuilder.ToString ();
						}
						startIndex = displayStringBuilder.Length + startIndex;
					}
					else {
						// Cuts the overflowing last word, and startIndex is left unchanged, so the
						// next pass reads that word again onto a new line.
						displayStringBuilder.Remove (spaceIndex, displayStringBuilder.Length - spaceIndex);
					}
					// A line closed by overflow must not also open a paragraph line, or an empty
					// block would appear.
					isNewParagraphStart = false;
					displayText = DisplayLine (displayStringBuilder.ToString ());
					CurrentTextBlock.Text = displayText;

					displayStringBuilder = new StringBuilder ();
					AddTextBlock ();
				}
				else {
					startIndex = nextStartIndex;
				}

				// A word ending in a carriage return ends the paragraph, so the next word starts a
				// fresh block.
				if (isNewParagraphStart) {
					displayStringBuilder = new StringBuilder ();
					AddTextBlock ();
				}
			}

			// Any blocks past the last one used by this wrap are dropped.
			ClearExtraTextBlocks ();

		}
	}
}
