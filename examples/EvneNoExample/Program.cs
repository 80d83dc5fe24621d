/*
 * Prints the next four run times of a schedule set to Mondays and Thursdays with a week interval
 * of 2. It then compares two parsed version numbers, prints a Crc32 hash as hex, and reads one app
 * setting from a config file it writes to the temp folder. Each pass of the schedule loop passes
 * the run time it got to UpdateRunTimes and then uses it as the next starting point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvneNo;
using EvneNo.Config;
using EvneNo.Scheduling;

namespace EvneNoExample {
    public static class Program {
        public static int Main() {
            var schedule = new Schedule {
                Enabled = true, StartBoundary = new DateTime(2024, 6, 3, 9, 0, 0),
                ScheduleByWeek = new ScheduleByWeek { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Thursday }, WeeksInterval = 2 }
            };
            Console.WriteLine("Schedule: {0}", schedule);
            var now = new DateTime(2024, 6, 1);
            for(var i = 0; i < 4; i++) {
                // .Value throws InvalidOperationException if no next run time is returned.
                now = schedule.GetNextRunTime(now).Value;
                Console.WriteLine("  next run {0:yyyy-MM-dd ddd HH:mm}", now);
                schedule.UpdateRunTimes(now);
            }

            var installed = SystemVersion.Parse("7.2");
            var offered = SystemVersion.Parse("7.2.1");
            Console.WriteLine("Version {0} {1} {2}", installed, installed < offered ? "<" : ">=", offered);

            var crc = new Crc32().ComputeHash(Encoding.UTF8.GetBytes("Hello, EvneNo"));
            Console.WriteLine("CRC-32C of \"Hello, EvneNo\": {0}", ConversionHelper.BytesToHexString(crc));

            var file = Path.Combine(Path.GetTempPath(), "Common.config");
            File.WriteAllText(file, "<configuration><appSettings><add key=\"ReportFolder\" value=\"/srv/reports\" /></appSettings></configuration>");
            ConfigHelper.RegisterFileConfigurationSource(file);
            Console.WriteLine("ReportFolder from {0}: {1}", ConfigHelper.GetPathForFileConfigurationSource(), ConfigHelper.GetAppSettingsValue("ReportFolder"));
            // The helper is disposed before the file it read is deleted.
            ConfigHelper.Dispose();
            File.Delete(file);
            return 0;
        }
    }
}
