/*
 * Schedules a recurring update of the application tile when the service starts. On a thread-pool
 * thread it builds a ShellTileSchedule and, if a Recurrence name is set, sets the tile to fetch
 * its image from ApplicationTileUrl at that interval, starting one minute from now. Any exception
 * ends the attempt with no report.
 */
using System;
using System.Windows;
using System.Threading;
using Microsoft.Phone.Shell;


namespace CyveNor.ApplicationServices
{
    public class RefreshApplicationIconService : IApplicationService
    {
        public string ApplicationTileUrl { get; set; }
        public string Recurrence { get; set; }       

        public void StartService(ApplicationServiceContext context)
        {
            ThreadPool.QueueUserWorkItem(async =>
            {
                try
                {
                    var tileSchedule = new ShellTileSchedule();

                    if (tileSchedule.Recurrence != UpdateRecurrence.Interval && !String.IsNullOrEmpty(Recurrence))
                    {
                        tileSchedule.Recurrence = UpdateRecurrence.Interval;
                        tileSchedule.StartTime = DateTime.Now.AddMinutes(1);
                        // An unrecognised interval name yields default(UpdateInterval) through
                        // EnumParse rather than an exception.
                        tileSchedule.Interval = Recurrence.EnumParse<UpdateInterval>(ignoreCase: true);
                        tileSchedule.RemoteImageUri = new Uri(ApplicationTileUrl);
                        tileSchedule.Start();
                    }
                }
                catch 
                { }
            });
        }

        public void StopService()
        {            
        }
    }
}
