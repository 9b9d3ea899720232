// Test helper: the phone host as the tests use it: one Application whose RootVisual is the frame,
// created once, and the dispatcher pump.
using System;
using System.Windows;
using Microsoft.Phone.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyveNor.Tests
{
    internal static class TestHost
    {
        static TestHost()
        {
            App = new Application();
            Frame = new PhoneApplicationFrame();
            App.RootVisual = Frame;
        }

        public static Application App { get; private set; }

        public static PhoneApplicationFrame Frame { get; private set; }

        /// <summary>Runs the UI thread's queued work on this thread until the condition holds.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
        {
            return Deployment.Current.Dispatcher.RunUntil(condition, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>Runs what is queued on the UI thread now.</summary>
        public static void Pump()
        {
            Deployment.Current.Dispatcher.RunPending();
        }
    }
}
