/*
 * Holds app-wide values as statics: theme brushes read from the phone's resources, fixed text box
 * colours, a persisted-settings helper and a screen size derived from page orientation. Setting
 * Orientation on the shared Instance stores it in a static field and recomputes the static Width
 * and Height, which IsLandscape also reads. Width and Height stay zero until that setter first
 * runs.
 */
namespace CyveNor.Arabic.Controls {
    using Microsoft.Phone.Shell;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.Phone.Controls;

    public class ApplicationGlobals : INotifyPropertyChanged {
        /// <summary>
        /// Subtracted from the 800-pixel long side in landscape, so landscape Width is 800 - 90 =
        /// 710.
        /// </summary>
        public static double AppBarLengthLandscapeLeftHeight = 90d;
        public static double AppBarLengthLandscapeRightHeight = 70d;
        /// <summary>
        /// Subtracted from the 800-pixel long side in portrait, giving Height 800 - 60 = 740.
        /// </summary>
        public static double AppBarLengthPortraitHeight = 60d;
        internal static Brush BgBrush {
            get {
                return (Brush) Application.Current.Resources["PhoneBackgroundBrush"];
            }
        }
        internal static Brush FgBrush {
            get {
                return (Brush) Application.Current.Resources["PhoneForegroundBrush"];
            }
        }
        public static double Height {
            get;
            private set;
        }

        public static ApplicationGlobals Instance = new ApplicationGlobals();
        public static bool IsDarkTheme {  
            get {
                return ((Visibility) Application.Current.Resources["PhoneDarkThemeVisibility"]) == Visibility.Visible;
            }
        }

        public static bool IsLandscape {
            get {
                return (orientation == PageOrientation.LandscapeRight || orientation == PageOrientation.LandscapeLeft);
            }
        }

        /// <summary>
        /// Static backing, so every instance and IsLandscape see the last orientation set through
        /// any instance.
        /// </summary>
        private static PageOrientation orientation;
        public PageOrientation Orientation {

            get {
                return orientation;
            }
            set {
                orientation = value;
                // Both landscape sides take the same app bar deduction, giving 710 by 480; any
                // other orientation counts as portrait, giving 480 by 740.
                if(IsLandscape) {
                    Width = 800d - AppBarLengthLandscapeLeftHeight;
                    Height = 480d;
                }
                else {
                    Width = 480d;
                    Height = 800d - AppBarLengthPortraitHeight;
                }
            }
        }

        private static StorageHelper storageHelper = new StorageHelper();
        public static StorageHelper ApplicationPersistedSettings {
            get {
                return storageHelper;
            }
        }

        /// <summary>
        /// Created once from TextboxColor and shared by every caller, so a change made to this
        /// brush shows everywhere it is used.
        /// </summary>
        private static readonly Brush textboxBrush = new SolidColorBrush(TextboxColor);
        public static Brush TextboxBrush {
            get {
                return textboxBrush;
            }
        }

        public static Color TextboxColor {
            get {
                return Color.FromArgb(255, 210, 210, 210);
            }
        }
        
        private static readonly Brush textboxEditBrush = new SolidColorBrush(TextBoxEditColor);
        public static Brush TextboxEditBrush {
            get {
                return textboxEditBrush;
            }
        }

        public static Color TextBoxEditColor {
            get {
                return Color.FromArgb(255, 255, 255, 255);
            }
        }

        public static double Width {
            get; private set;
        }

        #region PropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChange(string propertyName) {
            // Copied to a local first so a handler removed between the null check and the call
            // cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
