/*
 * Holds the single on-screen keyboard. The static constructor builds the one instance and loads an
 * embedded XML definition, turning each Layout element into a KeyboardLayout of KeyRows of
 * KeyboardKeys and making the first one active. Callers reach it through Instance, switch layouts
 * by LayoutId, classify keys against a fixed set of codes, and toggle visibility with Show and
 * Hide. Update pushes orientation changes down through the active layout and then copies its size
 * into Width and Height, which raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Xml.Linq;
using CyveNor.Arabic.Utils;

namespace CyveNor.Arabic.Controls
{
    public class SIP : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled from specialKeysList in Initialize and used by IsSpecialKey as a lookup set. The
        /// list values must stay distinct, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private readonly IDictionary<int, int> specialKeys = new Dictionary<int, int>();
        private readonly int[] specialKeysList = {
            32,
            8,
            233,
            0,
            13,
            380
        };

        private double _height;
        private bool _visible;
        private double _width;
        private LayoutId activeLayoutId;
        /// <summary>
        /// Created by the field initializer before the static constructor body runs, so Initialize
        /// always works on this instance.
        /// </summary>
        private static SIP instance = new SIP();
        private Brush keyboardBgBrush;

        private SIP()
        {
        }

        /// <summary>
        /// Runs once, on first use of the type, so every layout is loaded before Instance returns.
        /// </summary>
        static SIP()
        {
            instance.Initialize();
        }


        /// <summary>
        /// Uses Descendants, so Row and Key elements are found at any depth below the node. Each
        /// Key needs KeyCode, PlatformkeyCode, Width and Height attributes; a missing one or an
        /// unparsable number throws out of the whole load. A TextBlock child supplies Text and
        /// FontSize, and an Image child supplies Source. Without them, text and image name stay
        /// empty and font size stays 0.
        /// </summary>
        private IList<KeyRow> GetRows(XElement node)
        {
            IList<KeyRow> rows = new List<KeyRow>();
            foreach (var rowDefinition in from row in node.Descendants("Row") select row)
            {
                var row = new KeyRow();
                foreach (var keyDefinition in from key in rowDefinition.Descendants("Key") select key)
                {
                    try
                    {
                        string keyCode = keyDefinition.Attribute("KeyCode").Value;
                        var platformKeyCode = int.Parse(keyDefinition.Attribute("PlatformkeyCode").Value);
                        var width = double.Parse(keyDefinition.Attribute("Width").Value);
                        var height = double.Parse(keyDefinition.Attribute("Height").Value);

                        var text = string.Empty;
                        double fontSize = 0;
                        var imageName = string.Empty;
                        if (keyDefinition.Element("TextBlock") != null)
                        {
                            text = keyDefinition.Element("TextBlock").Attribute("Text").Value;
                            fontSize = double.Parse(keyDefinition.Element("TextBlock").Attribute("FontSize").Value);
                        }
                        if (keyDefinition.Element("Image") != null)
                        {
                            imageName = keyDefinition.Element("Image").Attribute("Source").Value;
                        }
                        var key = new KeyboardKey(text,
                            keyCode,
                            platformKeyCode,
                            width, height,
                            fontSize, imageName);
                        row.Keys.Add(key);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                rows.Add(row);
            }
            return rows;
        }

        internal void Hide()
        {
            Visible = false;
        }

        private void Initialize()
        {
            Visible = false;
            var assembly = GetType().Assembly;
            using (var keyboardDefinition = assembly.GetManifestResourceStream("CyveNor.Arabic.Controls.Keyboard.xml"))
            {
                var document = XDocument.Load(keyboardDefinition);
                foreach (var key in specialKeysList)
                {
                    specialKeys.Add(key, key);
                }
                InitializeLayouts(document);
            }
        }

        private void InitializeLayouts(XDocument document)
        {
            Layouts = new Dictionary<LayoutId, KeyboardLayout>();
            // Layout Ids are parsed ignoring case. A repeated Id makes Dictionary.Add throw, and a
            // document with no Layout makes First throw.
            foreach (var layoutDefinition in from layout in document.Descendants("Layout") select layout)
            {
                var layoutId = (LayoutId)Enum.Parse(typeof(LayoutId),
                            layoutDefinition.Attribute("Id").Value, true);
                var rows = GetRows(layoutDefinition);
                Layouts.Add(layoutId, new KeyboardLayout(layoutId, rows));
            }
            SwitchLayout(Layouts.First().Key);
        }

        internal bool IsBackspace(KeyboardKey key)
        {
            return key.PlatformkeyCode == Character.BACKSPACE;
        }

        internal bool IsSpacebar(KeyboardKey key)
        {
            return key.PlatformkeyCode == 32;
        }

        internal bool IsSpecialKey(KeyboardKey key)
        {
            return specialKeys.ContainsKey(key.PlatformkeyCode);
        }

        private void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        internal void Show()
        {
            Visible = true;
        }

        /// <summary>
        /// Rejects ids missing from Layouts with ArgumentException before activeLayoutId changes,
        /// so ActiveLayout is not asked for an unknown id afterwards.
        /// </summary>
        internal KeyboardLayout SwitchLayout(LayoutId id)
        {
            if (!Layouts.ContainsKey(id))
            {
                throw new ArgumentException("Invalid layout id");
            }
            activeLayoutId = id;
            // Runs Update on a new thread with false, which leaves row widths and this object's
            // Width and Height as they were; only a true flag recalculates them.
            new Thread(Update).Start(false);
            return ActiveLayout;
        }

        /// <summary>
        /// Takes object so it can serve as a thread start method; the value must be a boxed bool,
        /// or the cast throws.
        /// </summary>
        internal void Update(object orientationChanged)
        {
            bool isOrientationChanged = (bool)orientationChanged;
            ActiveLayout.Update(isOrientationChanged);
            if (isOrientationChanged)
            {
                Width = ActiveLayout.Width;
                Height = ActiveLayout.Height;
            }
        }
        internal KeyboardLayout ActiveLayout { get { return Layouts[activeLayoutId]; } }

        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    RaisePropertyChange("Height");
                }
            }
        }

        public static SIP Instance { get { return instance; } }

        internal bool IsShiftOn { get; set; }

        public Brush KeyboardBgBrush
        {
            get
            {
                // Built on first read and cached, so the theme at that moment decides the color:
                // opaque grey 0x17 on a dark theme, 223 on a light one.
                if (keyboardBgBrush == null)
                {
                    Color transparentColor;
                    if (ApplicationGlobals.IsDarkTheme)
                    {
                        transparentColor = new Color { A = 0xFF, B = 0x17, G = 0x17, R = 0x17 };
                    }
                    else
                    {
                        transparentColor = new Color { A = 0xFF, B = 223, G = 223, R = 223 };
                    }

                    keyboardBgBrush = new SolidColorBrush(transparentColor);
                }
                return keyboardBgBrush;
            }
        }

        public KeyboardLanguage Language { get; set; }

        internal IDictionary<LayoutId, KeyboardLayout> Layouts { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            // Changed only by Show, Hide and Initialize; no PropertyChanged is raised for it.
            private set { _visible = value; }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    RaisePropertyChange("Width");
                }
            }
        }
    }
}
