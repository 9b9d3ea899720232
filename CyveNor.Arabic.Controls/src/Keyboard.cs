using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyveNor.Arabic.Controls
{
    public partial class Keyboard : UserControl
    {
        /// <summary>
        /// Event invoked when the input panel is closed.
        /// </summary>
        public event EventHandler KeyboardHide;
        /// <summary>
        /// Event invoked when the input panel is opened.
        /// </summary>
        public event EventHandler KeyboardShow;

        /// <summary>
        /// Event invoked when any key is released.
        /// </summary>
        public event Key.KeyDownEventHandler KeyUp;

        /// <summary>
        /// Reference to an enlarged key which is used to provide visual feedback after a key is pressed.
        /// </summary>
        private Key bigKey;

        /// <summary>
        /// Dictionary of stackpanels which represent the different keyboard layouts
        /// </summary>
        private IDictionary<LayoutId, IList<StackPanel>> layouts;

        /// <summary>
        /// Platform key codes that Key_KeyUp handles itself; any other code is passed on through
        /// KeyUp.
        /// </summary>
        private const int BACKSPACE_CODE = 8;
        private const int SHIFT_CODE = 233;
        private const int SYM_CODE = 0;
        private const int SYM2_CODE = 380;

        /// <summary>
        /// This constructor takes no parameters.
        /// </summary>
        public Keyboard()
        {
            // The data context is set before InitializeComponent so that bindings in the markup
            // resolve against SIP.Instance as soon as they are created.
            this.DataContext = SIP.Instance;
            InitializeComponent();
            layouts = new Dictionary<LayoutId, IList<StackPanel>>();
        }

        #region Keyboard Animation and Show/Hide

        /// <summary>
        /// Timer callback for a held backspace, running on a thread-pool thread. stateInfo is the
        /// list built in Key_KeyDown: the pressed Key first, then its KbdEventArgs.
        /// </summary>
        private void BackSpaceIsOn(object stateInfo)
        {
            List<object> list = stateInfo as List<object>;
            KbdEventArgs keyArgs = list[1] as KbdEventArgs;

            // The lock keeps the UI thread from disposing the timer while this tick uses it.
            lock (backspaceTimerLock)
            {
                // While isBackspaceOn is true this call does nothing; it only disposes the timer if
                // the key was released before this tick ran, and then the tick stops here.
                ResetBackspaceTimer();
                if (!isBackspaceOn)
                {
                    return;
                }

                // Counts repeats in this hold. After 7 ticks at 200 ms (about 1.4 s), the period
                // drops to 100 ms.
                backspaceInvokeCount++;

                // Speed Up Repetition
                if (backspaceInvokeCount > 7)
                {
                    backspaceTimer.Change(100, 100);
                }
            }

            Key downKey = list[0] as Key;
            // Sound and event are sent to the UI thread because this callback runs off it and the
            // handlers touch UI objects. A repeat that reaches the UI thread after the key was
            // released is dropped.
            Dispatcher.BeginInvoke(() => downKey.PlaySound());

            Dispatcher.BeginInvoke(() => { if (isBackspaceOn) KeyUp(downKey, keyArgs); });
        }

        /// <summary>
        /// Slides the panel out without the follow-up slide back in that Hide attaches.
        /// KeyboardHide has no null check, so a subscriber must exist.
        /// </summary>
        public void Dismiss()
        {
            SIP.Instance.Hide();

            KeyboardHide(this, null);

            SlideKeyFrame.Value = this.Height;

            // Start animation
            KeyboardSlide.Begin();
        }

        /// <summary>
        /// Builds the active layout and puts its rows into the visible stackPanel. Calling it a
        /// second time throws, because layouts.Add rejects a duplicate id.
        /// </summary>
        public void FirstInitialize()
        {
            KeyboardLayout layout = SIP.Instance.ActiveLayout;
            InitializeLayout(layout);
            foreach (StackPanel sp in layouts[SIP.Instance.ActiveLayout.Id])
            {
                stackPanel.Children.Add(sp);
            }
        }

        /// <summary>
        /// Hides the input panel
        /// </summary>
        public void Hide()
        {
            SlideKeyFrame.Value = Height;

            KeyboardHide(this, null);

            // KeyboardSlide_SlideUp removes itself after one run. Each call to Hide adds it again,
            // so calling Hide twice before the animation finishes attaches it twice.
            KeyboardSlide.Completed += KeyboardSlide_SlideUp;

            // Start animation
            KeyboardSlide.Begin();

        }

        /// <summary>
        /// One-shot timer callback started by Key_KeyUp. It skips hiding if another key went down
        /// within the 50 ms, so the preview stays up during quick typing.
        /// </summary>
        private void HideBigKey(object stateInfo)
        {
            if (bigKey != null && !isSomeKeyOn)
            {
                Dispatcher.BeginInvoke(() => bigKey.Opacity = 0);
            }
        }

        /// <summary>
        /// Initiates the big key that will be displayed temporarly on each key touch.
        /// </summary>
        public void InitializeKeyboard()
        {
            ScaleTransform scale = new ScaleTransform();
            bigKey = new Key();
            // Preview is 1.6 times as wide and 1.1 times as tall as a normal key. Key_KeyDown
            // offsets it left by 0.3 of the key width, which centres the widened copy over the
            // pressed key.
            scale.ScaleX = 1.6D;
            scale.ScaleY = 1.1D;
            bigKey.RenderTransform = scale;
            bigKey.rectangle.StrokeThickness = 2;
            bigKey.rectangle.Fill = ApplicationGlobals.FgBrush;
            bigKey.textBlock.Foreground = ApplicationGlobals.BgBrush;
            // Disabled so the preview never takes touch input away from the keys beneath it.
            bigKey.IsEnabled = false;
            bigKey.Opacity = 0;
            SIP.Instance.Update(true);

            canvas.Children.Add(bigKey);
        }

        /// <summary>
        /// This will recieve a layout and build a row of keys for each of its key rows
        /// </summary>
        /// <param name="layout"></param>
        private void InitializeLayout(KeyboardLayout layout)
        {
            LayoutId layoutId = layout.Id;
            IList<StackPanel> spList = new List<StackPanel>();

            Regex rgx = new Regex(@"\\[uU]([0-9A-F]{4})");

            foreach (KeyRow kr in layout.KeyRows)
            {
                // Create stackpanel to hold the row of keys
                StackPanel rowStackPanel = new StackPanel();
                rowStackPanel.Orientation = Orientation.Horizontal;
                rowStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
                spList.Add(rowStackPanel);

                foreach (KeyboardKey kk in kr.Keys)
                {
                    try
                    {
                        Key key = new Key(kk);
                        // Each escape is replaced by its single UTF-16 char. The key was built
                        // from kk on the line above, so the displayed text depends on the binding
                        // picking up this change.
                        kk.Text = rgx.Replace(kk.Text, m => ((char)int.Parse(m.Value.Substring(2), System.Globalization.NumberStyles.HexNumber)).ToString());
                        key.KeyDown += Key_KeyDown;
                        key.KeyUp += Key_KeyUp;
                        if (kk.HasImage == true)
                        {
                            key.image.Opacity = 1;
                            key.textBlock.Opacity = 0;
                        }
                        else
                        {
                            key.image.Opacity = 0;
                            key.textBlock.Opacity = 1;
                        }

                        rowStackPanel.Children.Add(key);
                    }
                    catch(Exception)
                    {
                        throw;
                    }
                }
            }

            layout.Update(true);
            // Add throws if this id was already built. SwitchKeyboardKeys checks ContainsKey first
            // to avoid that.
            layouts.Add(layoutId, spList);

        }
        /// <summary>
        /// Read by the HideBigKey timer thread and written on the UI thread, with no lock.
        /// </summary>
        Boolean isSomeKeyOn = false;
        private void Key_KeyDown(object sender, KbdEventArgs e)
        {
            Key key = sender as Key;
            isSomeKeyOn = true;
            KeyboardKey model = key.DataContext as KeyboardKey;
            // The null check on key comes after key.DataContext has already been read, so a sender
            // that is not a Key throws before it. Special keys get no enlarged preview.
            if ((key != null) && (model != null) && !SIP.Instance.IsSpecialKey(model))
            {
                GeneralTransform gt = key.TransformToVisual(canvas);

                Point p = gt.Transform(new Point(0, 0));
                bigKey.DataContext = model;
                Canvas.SetLeft(bigKey, p.X - key.Width * 0.3);
                Canvas.SetTop(bigKey, p.Y - key.ActualHeight - key.Height * 0.1);
                bigKey.Opacity = 1;
            }

            // The first press of backspace is reported at once; after 200 ms the timer repeats it
            // every 200 ms. The isBackspaceOn guard stops a second timer from starting.
            if (SIP.Instance.IsBackspace(model) && !isBackspaceOn)
            {
                isBackspaceOn = true;
                backspaceInvokeCount = 0;
                backspaceTimer = new Timer(new TimerCallback(BackSpaceIsOn), new List<Object> { sender, e }, 200, 200);
                if (KeyUp != null)
                {
                    KeyUp(sender, e);                
                }
            }
                
        }

        private void Key_KeyUp(object sender, KbdEventArgs e)
        {
            isSomeKeyOn = false;
            // The timer is held in a field so it is not collected before it fires.
            bigKeyHiderTimer = new Timer(new TimerCallback(HideBigKey), null, 50, Timeout.Infinite);
            // Key.button_MouseLeave passes null args when the finger slid off rather than lifted.
            // Then no key is reported, but backspace repeat still stops below.
            if (e != null)
            {

                // Shift, symbol and backspace keys are handled here and marked Handled. Every
                // other code falls through and is raised on KeyUp, which has no null check.
                switch (e.PlatformkeyCode)
                {
                    // Shift key
                    case SHIFT_CODE:
                        // Capital to small
                        if (SIP.Instance.ActiveLayout.Id == LayoutId.Capital)
                        {
                            SIP.Instance.SwitchLayout(LayoutId.Small);
                            SIP.Instance.IsShiftOn = false;
                        }
                        // Small to capital
                        else
                        {
                            SIP.Instance.SwitchLayout(LayoutId.Capital);
                            SIP.Instance.IsShiftOn = true;
                        }

                        // The visible rows are swapped later on the UI thread, outside this input
                        // handler.
                        Dispatcher.BeginInvoke(() => SwitchKeyboardKeys());
                        e.Handled = true;

                        break;
                    // Symbols key
                    case SYM_CODE:
                        // Small/Capital to Symbols
                        if (SIP.Instance.ActiveLayout.Id != LayoutId.Symbols1 && SIP.Instance.ActiveLayout.Id != LayoutId.Symbols2)
                        {
                            SIP.Instance.SwitchLayout(LayoutId.Symbols1);
                        }
                        // Symbols to capital
                        else
                        {
                            // Leaving symbols returns to whichever letter case IsShiftOn last
                            // recorded.
                            if (SIP.Instance.IsShiftOn == true)
                            {
                                SIP.Instance.SwitchLayout(LayoutId.Capital);
                            }
                            // Symbols to small
                            else
                            {
                                SIP.Instance.SwitchLayout(LayoutId.Small);
                            }
                        }

                        Dispatcher.BeginInvoke(() => SwitchKeyboardKeys());
                        e.Handled = true;

                        break;
                    case SYM2_CODE:
                        // From any layout other than Symbols1, including the letter layouts, this
                        // key goes to Symbols1.
                        if (SIP.Instance.ActiveLayout.Id == LayoutId.Symbols1)
                        {
                            SIP.Instance.SwitchLayout(LayoutId.Symbols2);
                        }
                        else
                        {
                            SIP.Instance.SwitchLayout(LayoutId.Symbols1);
                        }

                        Dispatcher.BeginInvoke(() => SwitchKeyboardKeys());
                        e.Handled = true;

                        break;
                    // Backspace key is already reported while it is held down
                    case BACKSPACE_CODE:
                        // Reported by Key_KeyDown and the repeat timer instead, so releasing it
                        // would otherwise delete one extra character.
                        e.Handled = true;

                        break;
                }

                if (!e.Handled)
                {
                    KeyUp(sender, e);
                }

            }

            // Cleared before the reset, because ResetBackspaceTimer only disposes when this flag
            // is false.
            isBackspaceOn = false;

            ResetBackspaceTimer();
        }

        /// <summary>
        /// Completes a Hide. The panel slides back by -Height, SIP is shown again and KeyboardShow
        /// is raised.
        /// </summary>
        private void KeyboardSlide_SlideUp(object sender, EventArgs e)
        {
            SIP.Instance.Show();

            SlideKeyFrame.Value = -Height;

            // Remove event
            KeyboardSlide.Completed -= KeyboardSlide_SlideUp;

            KeyboardSlide.Begin();

            KeyboardShow(this, null);
        }

        /// <summary>
        /// Resets the backspace timer when the backspace key is released
        /// </summary>
        private void ResetBackspaceTimer()
        {
            if (!isBackspaceOn)
            {
                if (backspaceTimer != null)
                {
                    // Locks on an object that is never replaced. The inner null check repeats the
                    // outer one, since BackSpaceIsOn can clear the field from the timer thread.
                    lock (backspaceTimerLock)
                    {
                        if (backspaceTimer != null)
                        {
                            backspaceTimer.Dispose();
                            backspaceTimer = null;
                        }
                    }
                }
                backspaceInvokeCount = 0;
            }
        }

        /// <summary>
        /// Shows the input panel
        /// </summary>
        public void Show()
        {
            SIP.Instance.Show();

            SlideKeyFrame.Value = -Height;

            KeyboardSlide.Begin();

            KeyboardShow(this, null);
        }

        /// <summary>
        /// Replaces the visible rows with the cached rows of the active layout, building and
        /// caching them on first use. A failure is passed on, not left behind the old rows.
        /// </summary>
        private void SwitchKeyboardKeys()
        {
            if (!layouts.ContainsKey(SIP.Instance.ActiveLayout.Id))
            {
                InitializeLayout(SIP.Instance.ActiveLayout);
            }


            IList<StackPanel> newPanels = layouts[SIP.Instance.ActiveLayout.Id];
            // The rows are padded to the new count, then trimmed, then every slot is
            // overwritten. For example, going from 4 rows to 5 adds new row 5, then sets slots
            // 0 to 4.
            while (newPanels.Count > stackPanel.Children.Count)
            {
                int missing = newPanels.Count - stackPanel.Children.Count;
                for (int i = 0; i < missing; i++)
                {
                    stackPanel.Children.Add(newPanels[stackPanel.Children.Count]);
                }
            }

            while (newPanels.Count < stackPanel.Children.Count)
            {
                for (int i = 0; i < stackPanel.Children.Count - newPanels.Count; i++)
                {
                    stackPanel.Children.RemoveAt(stackPanel.Children.Count - 1);
                }
            }
            for (int i = 0; i < stackPanel.Children.Count; i++)
            {
                // A panel can have only one parent, so a row the padding above already put in
                // its slot is not assigned again.
                if (stackPanel.Children[i] != newPanels[i])
                {
                    stackPanel.Children[i] = newPanels[i];
                }
            }
        }

        /// <summary>
        /// This is called when the orientation changes. It will update all keyboard layouts except the active one.
        /// </summary>
        /// <param name="notifyUI"></param>
        private void UpdateKeyboardLayouts(bool notifyUI)
        {
            foreach (KeyboardLayout kl in SIP.Instance.Layouts.Values)
            {
                if (kl != SIP.Instance.ActiveLayout)
                    kl.Update(notifyUI);
            }
        }

        #endregion

        private Boolean isBackspaceOn = false;
        private int backspaceInvokeCount = 0;
        private Timer backspaceTimer;
        private readonly object backspaceTimerLock = new object();
        private Timer bigKeyHiderTimer;

        public void Keyboard__OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            UpdateKeyboardLayouts(true);
            SIP.Instance.Update(true);
        }


    }
}
