/*
 * Represents one keyboard key built from layout data. The constructor stores the portrait sizes as
 * given and derives the landscape sizes from them. Update then copies whichever pair matches
 * ApplicationGlobals.IsLandscape into Width and Height, along with the text and image offsets.
 * Each settable property raises PropertyChanged only when its value changes. Keys with an image
 * rebuild their bitmap from an embedded resource on every ImageSource read, choosing the white or
 * black variant from the current foreground color, which SwitchColors toggles.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace CyveNor.Arabic.Controls
{
    public class KeyboardKey : INotifyPropertyChanged
    {
        private double _imageOffset;
        private double _textOffset;
        /// <summary>
        /// White on a dark theme and black otherwise; it supplies the suffix of the embedded image
        /// name and is flipped by SwitchColors.
        /// </summary>
        private ForegroundColors foregroundColor;
        private double height;
        private double horizontalHeight;
        private double horizontalWidth;
        private string imageName;
        private double verticalHeight;
        private double verticalWidth;
        private double width;
        public KeyboardKey(string text, string keyCode, int platformKeyCode, double width, double height, double fontSize, string imageName)
        {
            Text = text;
            // Enum.Parse ignores case here; a name that matches no KeyCode member throws
            // ArgumentException, and the key is not built.
            KeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), keyCode, true);
            PlatformkeyCode = platformKeyCode;

            verticalWidth = width;
            // Landscape sizes are scaled from the portrait ones: a 48 by 70 key becomes 72.528
            // wide and 50.4 high in landscape.
            horizontalWidth = width * 1.511;
            verticalHeight = height;
            horizontalHeight = height * 0.72;
            FontSize = fontSize;
            this.imageName = imageName;

            // Update only needs the sizes stored above, so it can run before the theme color is
            // chosen.
            Update();
            if (ApplicationGlobals.IsDarkTheme)
            {
                foregroundColor = ForegroundColors.White;
            }
            else
            {
                foregroundColor = ForegroundColors.Black;
            }
        }

        public double FontSize { get; private set; }
        public bool HasImage { get { return !string.IsNullOrEmpty(imageName); } }

        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    RaisePropertyChange("Height");
                }
            }
        }


        public double ImageOffset
        {
            get { return _imageOffset; }
            set
            {
                if (_imageOffset != value)
                {
                    _imageOffset = value;
                    RaisePropertyChange("ImageOffset");
                }
            }
        }


        public ImageSource ImageSource
        {
            get
            {
                // Built afresh on each get. With imageName "shift" and a white foreground, the
                // resource read is CyveNor.Arabic.Controls.Images.shift_white.png; keys without an
                // image return null.
                BitmapSource bitmap = null;
                if (HasImage)
                {
                    string imageResource = string.Format("CyveNor.Arabic.Controls.Images.{0}_{1}.png",
                        imageName, foregroundColor.ToString().ToLowerInvariant());
                    bitmap = new BitmapImage();
                    var assembly = GetType().Assembly;
                    using (var stream = assembly.GetManifestResourceStream(imageResource))
                    {
                        bitmap.SetSource(stream);
                    }
                }

                return bitmap;
            }
            // The assigned value is discarded. Assigning anything only raises PropertyChanged, so
            // bound views re-read the getter and get a bitmap in the current color.
            private set
            {
                RaisePropertyChange("ImageSource");
            }
        }

        public bool IsDarkButton
        {
            get { return true; }
        }

        public KeyCode KeyCode { get; private set; }
        public int PlatformkeyCode { get; private set; }
        public string Text { get; set; }

        public double TextOffset
        {
            get { return _textOffset; }
            set
            {
                if (_textOffset != value)
                {
                    _textOffset = value;
                    RaisePropertyChange("TextOffset");
                }
            }
        }


        public double Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    RaisePropertyChange("Width");
                }
            }
        }

        /// <summary>
        /// Keys without an image are left alone. For the others, the color flips and the
        /// ImageSource notification makes bindings load the other image variant.
        /// </summary>
        public void SwitchColors()
        {
            if (HasImage)
            {
                switch (foregroundColor)
                {
                    case ForegroundColors.White:
                        foregroundColor = ForegroundColors.Black;
                        ImageSource = null;
                        break;

                    case ForegroundColors.Black:
                        foregroundColor = ForegroundColors.White;
                        ImageSource = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the size pair and offsets for the current orientation: portrait uses image and
        /// text offsets 12 and 18, landscape uses 2 and 8. Because the setters compare values,
        /// calling this again without an orientation change raises no events.
        /// </summary>
        public void Update()
        {
            if (ApplicationGlobals.IsLandscape)
            {
                Width = horizontalWidth;
                Height = horizontalHeight;
                ImageOffset =2;
                TextOffset = 8;
            }
            else
            {
                Width = verticalWidth;
                Height = verticalHeight;
                ImageOffset = 12;
                TextOffset = 18;
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #endregion
}
