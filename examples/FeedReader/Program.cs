// The example: the app's and the host's part. It reads the feeds named on the command line (a type
// and a URL each) through the social reader and prints their posts newest first; with --type TEXT it
// types TEXT on the Arabic on-screen keyboard into a right-to-left text box.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveNor.Arabic.Controls;
using CyveNor.SocialReader;
using Microsoft.Phone.Controls;

namespace FeedReader
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The host starts the app, whose frame is shown before the Locator is made.
            var application = new Application();
            var frame = new PhoneApplicationFrame();
            application.RootVisual = frame;

            var sources = new List<string>(args);
            int typeAt = sources.IndexOf("--type");
            if (typeAt >= 0 && typeAt + 1 < sources.Count)
            {
                TypeOnKeyboard(frame, sources[typeAt + 1]);
                sources.RemoveRange(typeAt, 2);
            }

            if (sources.Count > 0)
            {
                ReadFeeds(sources);
            }
            else if (typeAt < 0)
            {
                Console.Error.WriteLine("usage: FeedReader [TYPE URL]... [--type TEXT]   (TYPE: RSS, Atom, Facebook, Twitter, Tayyar, BreakingNewsTayyar)");
                return 2;
            }

            return 0;
        }

        private static void ReadFeeds(IList<string> sources)
        {
            var configuration = new ReaderConfiguration();
            for (int i = 0; i + 1 < sources.Count; i += 2)
            {
                configuration.Sources.Add(new SocialSource { Source = sources[i], Id = sources[i + 1], Name = sources[i + 1] });
            }

            var locator = new ViewModelLocator { Configuration = configuration };
            var repository = (IRepository)locator.Repository;
            Pump(() => !repository.IsLoading);

            repository.Refresh();
            Pump(() => !repository.IsUpdating);

            foreach (var wrapper in repository.Activities)
            {
                var post = wrapper.SocialActivity;
                Console.WriteLine("{0:yyyy-MM-dd HH:mm}  {1}  {2}", post.TimeStamp, post.FeedSource.Name, post.Title);
            }
        }

        private static void TypeOnKeyboard(PhoneApplicationFrame frame, string text)
        {
            // The app's page: a right-to-left text box over the on-screen keyboard.
            var keyboard = new Keyboard();
            keyboard.InitializeKeyboard();
            keyboard.FirstInitialize();
            var box = new RTLTextBox { Width = 480, Height = 100 };
            box.SetKeyboard(keyboard);
            var page = new Grid();
            page.Children.Add(box);
            page.Children.Add(keyboard);
            frame.Content = page;
            Pump(null);
            box.FocusText();

            // The phone's part: a finger taps, for each character, the key of the shown layout that types it.
            var rows = (StackPanel)keyboard.FindName("stackPanel");
            foreach (char character in text)
            {
                var key = rows.Children.Cast<StackPanel>().SelectMany(row => row.Children.Cast<Key>())
                    .FirstOrDefault(k => ((KeyboardKey)k.DataContext).PlatformkeyCode == character);
                if (key == null)
                {
                    Console.Error.WriteLine("No key on the keyboard's first page types U+{0:X4}.", (int)character);
                    continue;
                }

                var button = (UIElement)key.FindName("button");
                button.RaiseMouseEnter();
                Touch.ReportFrame(TouchAction.Up);
                button.RaiseMouseLeave();
                Pump(null);
            }

            var shown = (RTLTextBlock)box.FindName("internalTextBlock");
            Console.WriteLine("typed: {0}", box.RawText);
            Console.WriteLine("shown: {0}", shown.CurrentTextBlock.Text);
        }

        /// <summary>The phone's UI thread: runs queued work until the condition holds, or until none is left.</summary>
        private static void Pump(Func<bool> condition)
        {
            Deployment.Current.Dispatcher.RunUntil(condition, TimeSpan.FromSeconds(30));
        }
    }
}
