using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace CyveNor.Arabic.Controls
{
    public partial class Key : UserControl
    {
        /// <summary>
        /// These are the event handler signatures
        /// </summary>
        /// <param name="sender">the key that triggered the event</param>
        /// <param name="e">if its a keydown/up event, this will be the KbdEventArgs type</param>
        public delegate void KeyDownEventHandler(object sender, KbdEventArgs e);

        /// <summary>
        /// This event is invoked when the key is pressed down
        /// </summary>
        public event KeyDownEventHandler KeyDown;
        /// <summary>
        /// This event is invoked when the key is released. 
        /// </summary>
        public event KeyDownEventHandler KeyUp;

        /// <summary>
        /// Shared by every key. It is also registered as the PhoneButtonColor resource used in
        /// Key.xaml.
        /// </summary>
        internal static Brush BtnBrush;
        private static SoundEffect effectNormal;
        private static SoundEffect effectSpacebar;
        private static SoundEffect effectSpecial;

        /// <summary>
        /// Runs before the first Key is created. Resources.Add throws if PhoneButtonColor already
        /// exists, so no other code may register that key.
        /// </summary>
        static Key()
        {
            if (ApplicationGlobals.IsDarkTheme)
            {
                BtnBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0x3f, 0x3f, 0x3f));
            }
            else
            {
                BtnBrush = ApplicationGlobals.BgBrush;
            }
            Application.Current.Resources.Add("PhoneButtonColor", BtnBrush);

            Assembly assembly = typeof(Key).Assembly;
            // Resource names are the default namespace plus the folder path. If a file is renamed,
            // GetManifestResourceStream returns null.
            using (Stream stream = assembly.GetManifestResourceStream("CyveNor.Arabic.Controls.Sounds.KbdKeyTap.wav"))
            {
                effectNormal = SoundEffect.FromStream(stream);
            }
            using (Stream stream = assembly.GetManifestResourceStream("CyveNor.Arabic.Controls.Sounds.KbdFunction.wav"))
            {
                effectSpecial = SoundEffect.FromStream(stream);
            }
            using (Stream stream = assembly.GetManifestResourceStream("CyveNor.Arabic.Controls.Sounds.KbdSpacebar.wav"))
            {
                effectSpacebar = SoundEffect.FromStream(stream);
            }
            // XNA audio in a Silverlight app needs FrameworkDispatcher.Update before SoundEffect
            // playback will work.
            FrameworkDispatcher.Update();
        }

        /// <summary>
        /// This constructor takes no parameters.
        /// </summary>
        public Key()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor takes a keymodel parameter which becomes the data context of the key.
        /// </summary>
        public Key(KeyboardKey keyModel)
        {
            DataContext = keyModel;
            InitializeComponent();
        }

        /// <summary>
        /// This is where all significant work is made in the Key class. It will initially change the
        /// KeyModel and invert the colors.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        Boolean isTouchUp;
        /// <summary>
        /// A touch sliding onto the key counts as a press. The per-key Touch listener records
        /// whether the finger is later lifted over it or moved off.
        /// </summary>
        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
            isTouchUp = false;
            rectangle.Fill = ApplicationGlobals.FgBrush;
            textBlock.Foreground = ApplicationGlobals.BgBrush;
            KeyboardKey model = DataContext as KeyboardKey;
            // This key's model changes are paired with the SwitchColors in button_MouseLeave, so
            // each enter has to be matched by a leave.
            model.SwitchColors();
            KbdEventArgs args = new KbdEventArgs(model.KeyCode, model.PlatformkeyCode);
            KeyDown(this, args);
        }

        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            Touch.FrameReported -= Touch_FrameReported;
            rectangle.Fill = BtnBrush;
            textBlock.Foreground = ApplicationGlobals.FgBrush;
            KbdEventArgs args = null;
            {
                KeyboardKey model = this.DataContext as KeyboardKey;
                model.SwitchColors();

                // Args are created only when a touch-up was seen, so sliding off the key sends
                // null to Keyboard.Key_KeyUp and types nothing.
                if (isTouchUp)
                {
                    args = new KbdEventArgs(model.KeyCode, model.PlatformkeyCode);
                }
            }
            isTouchUp = false;

            KeyUp(this, args);
        }

        /// <summary>
        /// KeyDown is raised with null args here. Keyboard.Key_KeyDown then reads the model
        /// directly, not from the args.
        /// </summary>
        private void button1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rectangle.Fill = ApplicationGlobals.FgBrush;
            textBlock.Foreground = ApplicationGlobals.BgBrush;
            PlaySound();
            KeyDown(this, null);
        }

        internal void PlaySound()
        {
            KeyboardKey model = DataContext as KeyboardKey;
            if (SIP.Instance.IsSpacebar(model))
            {
                // Volume 0.6, with no pitch shift and centred pan.
                effectSpacebar.Play(0.6f, 0, 0);
            }
            else
            {
                if (SIP.Instance.IsSpecialKey(model))
                {
                    effectSpecial.Play(0.6f, 0, 0);
                }
                else
                {
                    effectNormal.Play(0.6f, 0, 0);
                }
            }


        }

        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            try
            {
                // Throws ArgumentException in some frames, for example when this key has left the
                // visual tree. That case is treated as a release.
                if (e.GetPrimaryTouchPoint(this).Action == TouchAction.Up)
                {
                    isTouchUp = true;
                }
            }
            catch (ArgumentException)
            {
                isTouchUp = true;
            }
        }


    }
}
