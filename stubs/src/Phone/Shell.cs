// Stand-in for the Windows Phone 7 host: the application bar, and the tile schedule of the phone
// shell (a device: Start records what it was asked, nothing is scheduled).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }
        public bool IsEnabled { get; set; }
        public string Text { get; set; }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList buttons = new ArrayList();
        private readonly ArrayList menuItems = new ArrayList();

        public ApplicationBar() { IsVisible = true; }
        public bool IsVisible { get; set; }
        public IList Buttons { get { return buttons; } }
        public IList MenuItems { get { return menuItems; } }
    }

    public enum UpdateRecurrence { Onetime, Interval }

    public enum UpdateInterval { EveryHour, EveryDay, EveryWeek, EveryMonth }

    public class ShellTileSchedule
    {
        private static readonly List<ShellTileSchedule> started = new List<ShellTileSchedule>();

        public UpdateRecurrence Recurrence { get; set; }
        public UpdateInterval Interval { get; set; }
        public DateTime StartTime { get; set; }
        public Uri RemoteImageUri { get; set; }

        /// <summary>Host side: the schedules the shell was asked to start.</summary>
        public static IList<ShellTileSchedule> Started { get { return started; } }

        /// <summary>
        /// Each call appends this schedule to Started, so starting the same schedule twice lists it
        /// twice; on the phone, Start sets the tile to update from RemoteImageUri on this schedule
        /// instead.
        /// </summary>
        public void Start() { lock (started) started.Add(this); }
    }
}
