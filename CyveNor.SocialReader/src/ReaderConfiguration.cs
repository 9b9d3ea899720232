using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using CyveNor.SocialReader.Lists;

namespace CyveNor.SocialReader
{
    /// <summary>
    /// Settings and service keys for the reader. Sources starts as an empty list so callers can add
    /// to it at once.
    /// </summary>
    public class ReaderConfiguration
    {
        public ReaderConfiguration()
        {
            Sources = new List<SocialSource>();
        }

        /// <summary>
        /// Application ID used by AdGac
        /// </summary>
        public string AdGacAppId { get; set; }

        /// <summary>
        /// Ad Unit ID
        /// </summary>
        public string AdUnitId { get; set; }

        /// <summary>
        /// The API key for accessing bit.ly.  Create one at http://bit.ly (you'll need a bit.ly account)
        /// </summary>
        public string BitLyApiKey { get; set; }

        /// <summary>
        /// The bit.ly user name you used to create the API key above
        /// </summary>
        public string BitLyUserName { get; set; }

        /// <summary>
        /// Display mode preference (read or write) as a string
        /// </summary>
        public string DisplayMode
        {
            // The string form is the enum member name. Setting DisplayMode replaces Mode.
            get { return Mode.ToString(); }
            set { Mode = value.EnumParse<DisplayModeOptions>(); }
        }

        /// <summary>
        /// A Facebook API id.  This is mandatory if you're going to download from Facebook.  This app ID is attached to your application on Facebook's site (you'll need to create a Facebook account).
        /// </summary>
        public string FacebookApiId { get; set; }

        /// <summary>
        /// The email address that RSS connector should use to send you feedback.
        /// </summary>
        public string FeedbackEmailAddress { get; set; }

        public bool FullFunctionalityInTrialMode { get; set; } //when set to true, user can do every thing while in the trial mode

        public int FullFunctionalityTrialModeLengthInDays { get; set; } //length of nonpersistent trial in days

        public IListCreator Lists { get; set; }

        /// <summary>
        /// The value for DisplayMode, used under the hood
        /// </summary>
        public DisplayModeOptions Mode { get; set; }

        public List<SocialSource> Sources { get; set; }

        /// <summary>
        /// The value for TestMode, used under the hood
        /// </summary>
        public TestModeOptions Testing { get; set; }

        /// <summary>
        /// The mode to test in, as a string
        /// </summary>
        public string TestMode
        {
            get { return Testing.ToString(); }
            set { Testing = value.EnumParse<TestModeOptions>(); }
        }

        public int TrialModeLengthInDays { get; set; } //length of nonpersistent trial in days

        /// <summary>
        /// The key for accessing Twitter.  Create one at http://twitter.com/oauth_clients/.  Please select Browser as application type and Read &amp; Write as permission.
        /// </summary>
        public string TwitterApiKey { get; set; }

        /// <summary>
        /// The secret for accessing Twitter.  Create one at http://twitter.com/oauth_clients/.
        /// </summary>
        public string TwitterSecret { get; set; }

        /// <summary>
        /// Visible means the light mode and Collapsed the dark one. A saved theme is kept only if
        /// the mode matches the one recorded at the last load. Otherwise the default for the
        /// current mode is returned.
        /// </summary>
        public static ThemeItemViewModel LoadCurrentTheme(Visibility visibility)
        {
            ThemeItemViewModel output;
            bool forceLoadDefaultTheme = false;

            // With no LastTheme stored, the last mode is taken to be the current one, so a first
            // run never forces the default.
            string currentlyLoaded = visibility == Visibility.Visible ? "Light" : "Dark";

            if (IsolatedStorageSettings.ApplicationSettings.Contains("LastTheme"))
            {
                currentlyLoaded = (string)IsolatedStorageSettings.ApplicationSettings["LastTheme"];
            }

            // For example, LastTheme "Light" with Collapsed gives Mountain even when CurrentTheme
            // exists.
            if (currentlyLoaded == "Light" && visibility == Visibility.Collapsed)
            {
                forceLoadDefaultTheme = true;
            }

            if (currentlyLoaded == "Dark" && visibility == Visibility.Visible)
            {
                forceLoadDefaultTheme = true;
            }

            // CurrentTheme must hold a ThemeItemViewModel, as SaveCurrentTheme stores.
            if (!forceLoadDefaultTheme && IsolatedStorageSettings.ApplicationSettings.Contains("CurrentTheme"))
            {
                output = (ThemeItemViewModel)IsolatedStorageSettings.ApplicationSettings["CurrentTheme"];
            }
            else if (visibility == Visibility.Visible)
            {
                output = new ThemeItemViewModel { Name = "Lebanon", BackgroundImage = "/Images/PanoramaLebanonMap.jpg", BackgroundOpacity = .5 };
            }
            else
            {
                output = new ThemeItemViewModel { Name = "Mountain", BackgroundImage = "/Images/PanoramaMountain.jpg", BackgroundOpacity = .5 };
            }

            // This must follow the comparison above. Writing it earlier would make the modes
            // always match. It runs on every call, so the next load compares against this mode.
            if (visibility == Visibility.Visible)
            {
                IsolatedStorageSettings.ApplicationSettings["LastTheme"] = "Light";
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings["LastTheme"] = "Dark";
            }

            return output;
        }

        /// <summary>
        /// This overwrites any earlier theme. LoadCurrentTheme returns it only while the light or
        /// dark mode stays the same.
        /// </summary>
        public static void SaveCurrentTheme(ThemeItemViewModel currentTheme)
        {
            IsolatedStorageSettings.ApplicationSettings["CurrentTheme"] = currentTheme;
        }  
    }
}
