/*
 * Drives the main window end to end. It exports and reimports the sample template, checks that a
 * failed import keeps the current mode, and earns the achievement for opening the settings tab. It
 * then waits for the rail to catch up through timer ticks, and disables and resets progress
 * through the page's own controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WaterRocketGroundStation;
using Xunit;

// The forms and the load budget are shared state: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainFormTests
{
    [Fact]
    public void MainWindowImportsTemplatesAndTracksAchievements()
    {
        string file = AchievementTests.TempFile(), dir = Directory.CreateDirectory(Path.GetDirectoryName(file)).FullName;
        using (var form = Program.CreateMainForm(file))
        {
            form.Show();
            Assert.Equal("地面站 · 本地构建", form.Text);
            Assert.Equal("成就清单", form.Tabs.SelectedTab.Text);
            string good = Path.Combine(dir, "template.json"), bad = Path.Combine(dir, "bad.json");
            form.ExportTemplate(good);
            Assert.Null(form.ImportTemplate(good));
            var active = form.ActiveProfile;
            Assert.Equal("自定义姿态示例", form.ParseMode.Text);
            // A non-hex header makes the import fail with a message naming HeaderHex, while the
            // earlier profile stays selected.
            File.WriteAllText(bad, File.ReadAllText(good).Replace("\"AA AA\"", "\"AA ZZ\""));
            Assert.Contains("HeaderHex", form.ImportTemplate(bad));
            Assert.Equal("自定义姿态示例", form.ParseMode.Text);
            Assert.Same(active, form.ActiveProfile);
            form.ParseMode.SelectedIndex = 0;
            Assert.Null(form.ActiveProfile);

            // Switching tabs fires the handler that completes explore_settings, and the file is
            // written at once.
            form.Tabs.SelectedIndex = 1;
            Assert.Contains("Completed=explore_settings", File.ReadAllLines(file));
            var page = form.Tabs.TabPages[0];
            var rail = page.Controls.OfType<AchievementProgressRail>().Single();
            // Pumps messages for up to five seconds so the 50 ms timer can tick the rail up.
            for (var until = DateTime.Now.AddSeconds(5); rail.Completed != 1 && DateTime.Now < until; Thread.Sleep(10)) Application.DoEvents();
            Assert.Equal(1, rail.Completed);
            form.Tabs.SelectedIndex = 0;
            var bar = page.Controls.OfType<FlowLayoutPanel>().Single();
            // Unchecking calls SetEnabled(false); the bar's only button is reset.
            bar.Controls.OfType<CheckBox>().Single().Checked = false;
            bar.Controls.OfType<Button>().Single().PerformClick();
            Assert.Equal(new[] { "WRGS-ACHIEVEMENTS 1", "Enabled=0", "Completed=" }, File.ReadAllLines(file));
        }
    }
}
