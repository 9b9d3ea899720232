// Tests of the settings (004, 002 StorageHelper) and of the 006 image loader, converter and template selector.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CyveNor.Arabic.Controls;
using CyveNor.Settings;
using CyveNor.WindowsPhone.Controls;
using CyveNor.WindowsPhone.Controls.Converters;
using Xunit;

namespace CyveNor.Tests
{
    public class SettingsAndControlsTests
    {
        /// <summary>
        /// Each wrapper only forwards to a protected member of ApplicationSettings, so the tests
        /// can call the base class's storage methods directly.
        /// </summary>
        private class Settings : ApplicationSettings
        {
            public void Write(string key, object value) { WriteSetting(key, value); }
            public T Retrieve<T>(string key) { return RetrieveSetting<T>(key); }
            public bool Exists(string key) { return ValueExists(key); }
            public void Clear(string key) { ClearSetting(key); }
            public bool Cache(object data, string fileName) { return CacheToDisk(data, fileName); }
            public T Load<T>(string fileName) { return LoadFromDisk<T>(fileName); }
        }

        /// <summary>
        /// Every test uses a new Guid-based key. Entries stay in the shared isolated store between
        /// tests, and a fresh key keeps one test from reading another's values.
        /// </summary>
        private static string Key() { return "test_" + Guid.NewGuid(); }

        [Fact]
        public void SettingsWrittenAreRetrievedFromTheCacheAndTheStore()
        {
            string text = Key(), date = Key();
            var when = new DateTime(2011, 5, 4, 3, 2, 1);
            var settings = new Settings();
            settings.Write(text, "value");
            settings.Write(date, when);
            Assert.Equal("value", settings.Retrieve<string>(text));
            Assert.Equal("value", IsolatedStorageSettings.ApplicationSettings[text]);

            // A second instance cannot hold the first one's values in memory, so these reads must
            // come from the store. A cleared key is expected to read as null, and a key never
            // written is expected to read as default(DateTime).
            var other = new Settings();
            Assert.True(other.Exists(date));
            Assert.Equal(when, other.Retrieve<DateTime>(date));
            other.Clear(text);
            Assert.False(other.Exists(text));
            Assert.Null(other.Retrieve<string>(text));
            Assert.Equal(default(DateTime), other.Retrieve<DateTime>(Key()));
        }

        [Fact]
        public void ASettingOfTheWrongTypeReadsAsTheDefaultAndIsCleared()
        {
            var key = Key();
            var settings = new Settings();
            // An int is written and then read as a string. The result is expected to be null, and
            // the key is expected to be removed as well, which is why the later int read gives 0
            // rather than 5.
            settings.Write(key, 5);
            Assert.Null(settings.Retrieve<string>(key));
            Assert.False(settings.Exists(key));
            Assert.Equal(0, settings.Retrieve<int>(key));
        }

        [Fact]
        public void ClearAllSettingsEmptiesTheStoreAndTheCache()
        {
            var key = Key();
            var settings = new Settings();
            settings.Write(key, "value");
            settings.ClearAllSettings();
            Assert.Null(settings.Retrieve<string>(key));
            Assert.False(new Settings().Exists(key));
            // This checks the whole application store, so ClearAllSettings is expected to remove
            // every key, not just the ones this class wrote.
            Assert.Empty(IsolatedStorageSettings.ApplicationSettings);
        }

        [Fact]
        public void CacheToDiskIsReadBackByLoadFromDisk()
        {
            var fileName = Key() + ".json";
            var settings = new Settings();
            // A file that was never written loads as null. Caching null is still expected to
            // succeed, and the next load then gives null again.
            Assert.Null(settings.Load<List<string>>(fileName));
            Assert.True(settings.Cache(new List<string> { "a", "b" }, fileName));
            Assert.Equal(new[] { "a", "b" }, settings.Load<List<string>>(fileName));
            Assert.True(settings.Cache(null, fileName));
            Assert.Null(settings.Load<List<string>>(fileName));
        }

        [Fact]
        public void StorageHelperAddsUpdatesAndGetsTypedValues()
        {
            var key = Key();
            var storage = new StorageHelper();
            storage.AddOrUpdateValue(key, "first");
            // The second value replaces the first. After Save, a separate StorageHelper reads
            // "second". Reading the same key as an int gives 0, and a missing key gives null.
            storage.AddOrUpdateValue(key, "second");
            storage.Save();
            Assert.Equal("second", new StorageHelper().GetValue<string>(key));
            Assert.Equal(0, storage.GetValue<int>(key));
            Assert.Null(storage.GetValue<string>(Key()));
        }

        /// <summary>
        /// Builds a 33-byte image whose width and height are each written into a single byte. The
        /// cast keeps only the low byte, so sizes up to 255 survive; the tests use 3 by 2 and 7 by
        /// 1.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            var png = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
            png[19] = (byte)width;
            png[23] = (byte)height;
            return png;
        }

        private static int LoadedWidth(Uri uri)
        {
            var image = new Image();
            LowProfileImageLoader.SetUriSource(image, uri);
            // The loader sets Source asynchronously, so the dispatcher is pumped until it appears,
            // for up to PumpUntil's default of 5000 ms.
            Assert.True(TestHost.PumpUntil(() => image.Source != null));
            return ((BitmapImage)image.Source).PixelWidth;
        }

        [Fact]
        public void ImageLoaderLoadsFromTheNetworkThenTheCacheOrFromAppFiles()
        {
            // Reading TestHost.App runs its static constructor, which ensures an Application and
            // root frame exist before the loader runs.
            Assert.NotNull(TestHost.App);
            using (var server = new LoopbackServer())
            {
                var path = "/" + Guid.NewGuid() + ".png";
                server.Serve(path, Png(3, 2), "image/png");
                var uri = new Uri(server.Url(path));
                Assert.Equal(3, LoadedWidth(uri));
                // After the first download, the loader is expected to have recorded a local file
                // path for the remote URL. The second load should then read that file, so the
                // server sees exactly one request.
                Assert.NotNull(CoreSettings.Instance.RetrieveLocalFilePathForRemoteFile(uri.OriginalString));
                Assert.Equal(3, LoadedWidth(uri));
                Assert.Single(server.Requests);
            }

            var name = Guid.NewGuid() + ".png";
            // A relative URI such as "/name.png" resolves against the application's base
            // directory. The file is deleted in the finally block even if the assertion fails.
            File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, name), Png(7, 1));
            try
            {
                Assert.Equal(7, LoadedWidth(new Uri("/" + name, UriKind.Relative)));
            }
            finally
            {
                File.Delete(Path.Combine(AppContext.BaseDirectory, name));
            }
        }

        [Fact]
        public void BoolOpacityConverterMapsTrueToOpaque()
        {
            var converter = new BoolOpacityConverter();
            // The parameter may be a string or a double. True always maps to 1.0. False maps to
            // the parameter, or to 0.0 when the parameter is null, and a null value gives 0.0 even
            // with a parameter. ConvertBack maps 1.0 to true and 0.4 to false.
            Assert.Equal(1.0, converter.Convert(true, typeof(double), "0.4", null));
            Assert.Equal(0.4, converter.Convert(false, typeof(double), "0.4", null));
            Assert.Equal(0.3, converter.Convert(false, typeof(double), 0.3, null));
            Assert.Equal(0.0, converter.Convert(false, typeof(double), null, null));
            Assert.Equal(0.0, converter.Convert(null, typeof(double), 0.3, null));
            Assert.True((bool)converter.ConvertBack(1.0, typeof(bool), null, null));
            Assert.False((bool)converter.ConvertBack(0.4, typeof(bool), null, null));
        }

        private class TextOrOtherSelector : DataTemplateSelector
        {
            public readonly DataTemplate Text = new DataTemplate(), Other = new DataTemplate();

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                // The selector acts as its own container, so the DependencyObject passed in must
                // be the selector itself.
                Assert.Same(this, container);
                return item is string ? Text : Other;
            }
        }

        [Fact]
        public void DataTemplateSelectorPicksTheTemplateWhenTheContentChanges()
        {
            // Setting Content in the initializer is already expected to pick a template. Changing
            // Content to an int then switches to Other.
            var selector = new TextOrOtherSelector { Content = "text" };
            Assert.Same(selector.Text, selector.ContentTemplate);
            selector.Content = 5;
            Assert.Same(selector.Other, selector.ContentTemplate);
        }
    }
}
