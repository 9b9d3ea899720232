/*
 * Provides a text box that takes its input from the on-screen keyboard instead of a native editor.
 * FocusText subscribes to the keyboard's KeyUp, and each key is translated to text and appended to
 * the inner text block. The drawn cursor then moves by the rendered text width in the flow
 * direction. Defocus unsubscribes and switches to the idle look. Loading and size changes
 * recompute the cursor start and the text width, and Serialize and DeSerialize keep the inner
 * SuperString as XML in isolated storage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyveNor.Arabic.Utils;
using FlowDirection = CyveNor.Arabic.Utils.FlowDirection;

namespace CyveNor.Arabic.Controls
{
    public partial class RTLTextBox : UserControl
    {
        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(RTLTextBox), new PropertyMetadata(true));

        private static Brush blackBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0, 0, 0));

        public static readonly DependencyProperty CursorHeightProperty =
            DependencyProperty.Register("CursorHeight", typeof(double), typeof(RTLTextBox), null);
        public static readonly DependencyProperty FlowDirectionProperty =
            DependencyProperty.Register("FlowDirection", typeof(FlowDirection),
            typeof(RTLTextBox), new PropertyMetadata(FlowDirection.RightToLeft));

        public static readonly DependencyProperty ForegroundColorProperty =
            DependencyProperty.Register("ForegroundColor", typeof(Color), typeof(RTLTextBox), null);
        /// <summary>
        /// Changes to Text are pushed straight to the inner text block by OnTextPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
            typeof(string), typeof(RTLTextBox), new PropertyMetadata(OnTextPropertyChanged));
        /// <summary>
        /// Set to 1 for left-to-right and -1 for right-to-left in InitializeCursor, then multiplied
        /// with the text width to move the cursor.
        /// </summary>
        private int direction;
        /// <summary>
        /// Set through SetKeyboard. FocusText and a tap on the control use it without a null check,
        /// so SetKeyboard must be called first.
        /// </summary>
        private Keyboard keyboard;
        public RTLTextBox()
        {
            InitializeComponent();
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public double CursorHeight
        {
            get { return (double)GetValue(CursorHeightProperty); }
            set { SetValue(CursorHeightProperty, value); }
        }

        /// <summary>
        /// Left-to-right text starts at 20. Right-to-left text starts 72 short of the right edge,
        /// for example 408 in a 480-wide control.
        /// </summary>
        private double CursorStartPositionX
        {
            get
            {
                if (FlowDirection == FlowDirection.LeftToRight)
                {
                    return 20;
                }
                return Width - 24 - 48;
            }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)GetValue(FlowDirectionProperty); }
            set { SetValue(FlowDirectionProperty, value); }
        }

        public bool Focused { get; private set; }

        public Color ForegroundColor
        {
            get { return (Color)GetValue(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }

        public string RawText
        {
            get
            {
                return internalTextBlock.InternalText;
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// Undoes FocusText: it drops the key handler, removes the border, dims the text to a
        /// partly transparent black and stops the cursor blinking.
        /// </summary>
        public void Defocus()
        {
            Focused = false;
            if (keyboard != null)
            {
                keyboard.KeyUp -= Key_KeyUp;
            }
            border.BorderThickness = new Thickness(0);
            border.Background = ApplicationGlobals.TextboxBrush;
            internalTextBlock.LayoutRoot.Background = ApplicationGlobals.TextboxBrush;
            internalTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(0x96, 0x00, 0x00, 0x00));
            BlinkCursorStoryboard.Stop();
            Update();
        }


        /// <summary>
        /// An existing file is read once and then deleted. Unreadable contents and a missing file
        /// both leave an empty SuperString, and any other failure is swallowed by the outer catch.
        /// The displayed text changes only on a later Update.
        /// </summary>
        public void DeSerialize(string fileName)
        {
            try
            {
                using (IsolatedStorageFile globalStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (globalStore.FileExists(fileName))
                    {
                        var serializer = new XmlSerializer(typeof(SuperString));
                        var file = globalStore.OpenFile(fileName, FileMode.Open);
                        try
                        {
                            internalTextBlock.InternalText = (SuperString)serializer.Deserialize(file);
                            internalTextBlock.InternalText.FixString();
                        }
                        catch (Exception)
                        {
                            internalTextBlock.InternalText = new SuperString();
                        }
                        finally
                        {
                            if (file != null)
                            {
                                file.Dispose();
                            }

                        }
                        globalStore.DeleteFile(fileName);
                    }
                    else
                    {
                        internalTextBlock.InternalText = new SuperString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Each call adds one KeyUp subscription, so calls must alternate with Defocus; otherwise
        /// each key is appended once per subscription.
        /// </summary>
        public void FocusText()
        {
            keyboard.KeyUp += Key_KeyUp;
            Focused = true;
            border.BorderThickness = new Thickness(1.0);
            border.Background = ApplicationGlobals.TextboxEditBrush;
            internalTextBlock.Foreground = new SolidColorBrush(ForegroundColor);
            internalTextBlock.LayoutRoot.Background = ApplicationGlobals.TextboxEditBrush;
            BlinkCursorStoryboard.Begin();
            Update();
        }


        private void InitializeCursor()
        {
            direction = FlowDirection == FlowDirection.LeftToRight ? 1 : -1;
            cursorPositionTransform.X = CursorStartPositionX;
            // Lifts the cursor by its own height plus 10. CursorHeight must be set before this
            // runs, as UserControl_Loaded does.
            cursorPositionTransform.Y = -1 * CursorHeight - 10;

        }
        private void InitializeInternalText()
        {
            // The inner block is 94 narrower than the control, for example 386 for a width of 480.
            internalTextBlock.Width = Width - 94;
            internalTextBlock.MaxWidth = MaxWidth;
        }
        public void Key_KeyUp(object sender, KbdEventArgs e)
        {
            if (e != null)
            {
                // The return key code is dropped unless AcceptsReturn is set; every other code is
                // translated and appended.
                if (e.PlatformkeyCode != Character.ENTER || AcceptsReturn)
                {

                    var text = KeyCodeHelper.Translate(e.PlatformkeyCode);
                    internalTextBlock.Text += text;
                    // Places the cursor after the text it now shows: right-to-left in a 480-wide
                    // box with text 100 wide puts it at 408 - 100 = 308.
                    cursorPositionTransform.X = CursorStartPositionX + direction *
                        internalTextBlock.CurrentTextBlock.ActualWidth;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RTLTextBox)d).internalTextBlock.Text = (string)e.NewValue;
        }


        /// <summary>
        /// CreateFile replaces any earlier file of the same name with the XML form of the current
        /// SuperString.
        /// </summary>
        public void Serialize(string fileName)
        {
            using (IsolatedStorageFile globalStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = globalStore.CreateFile(fileName))
                {
                    var serializer = new XmlSerializer(typeof(SuperString));
                    serializer.Serialize(stream, internalTextBlock.InternalText);
                }

                using (var stream = globalStore.OpenFile(fileName, FileMode.Open))
                {
                    var xml = XDocument.Load(stream);
                }
            }
        }



        public void SetKeyboard(Keyboard kbd)
        {
            keyboard = kbd;
        }

        public void Update()
        {
            // Rebuilds the displayed string from the stored SuperString, then recomputes the
            // cursor position from the block's rendered width.
            internalTextBlock.Text = internalTextBlock.InternalText.Text;
            cursorPositionTransform.X = CursorStartPositionX + direction *
                internalTextBlock.CurrentTextBlock.ActualWidth;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // CursorHeight is taken from FontSize before InitializeCursor reads it. Defocus runs
            // last, so the control starts unfocused and unsubscribed.
            Cursor.DataContext = this;
            CursorHeight = FontSize;
            ForegroundColor = Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
            internalTextBlock.FlowDirection = FlowDirection;
            InitializeCursor();
            InitializeInternalText();
            Update();
            Defocus();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the keyboard only when it is hidden and the tap was on this control. The event
            // is marked handled either way, so it goes no further.
            if (!SIP.Instance.Visible && (sender == this))
            {
                keyboard.Show();
            }
            e.Handled = true;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new width moves the cursor start and changes the inner block width, so both are
            // recomputed.
            InitializeCursor();
            InitializeInternalText();
            Update();
        }
    }
}
