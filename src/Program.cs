/*
 * Starts the ground station with its main window, which keeps achievement progress in a text file
 * under the user's roaming application-data folder; CreateMainForm lets tests open the same window
 * on any file.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace WaterRocketGroundStation
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This has to run before any window is created, so it comes ahead of CreateMainForm.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateMainForm(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WaterRocketGroundStation", "achievements.txt")));
        }
        /// <summary>The main window on the progress file at the given path.</summary>
        internal static StationMainForm CreateMainForm(string progressFile) { return new StationMainForm(new StationAchievementProgress(progressFile)); }
    }
}
