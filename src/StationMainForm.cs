/*
 * Builds the main window with two tabs. One lists achievements from StationAchievementProgress;
 * the other chooses the telemetry parse mode and imports or exports CustomTelemetryProfile
 * templates. Each user action goes to the progress object first, and RefreshAchievements then
 * rebuilds the list, the checkbox and the save-failure note from it. A 50 ms timer moves the
 * progress rail toward progress.Count, one step per tick while StationUiLoadBudget allows
 * animation, and reports to that budget how late each tick arrived.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
namespace WaterRocketGroundStation
{
    /// <summary>主窗口：成就清单与程序设置（回传解析）两个主页面。</summary>
    internal sealed class StationMainForm : Form
    {
        /// <summary>
        /// Shared with every handler below; it saves on each change, so the form keeps no copy of
        /// the completed set.
        /// </summary>
        readonly StationAchievementProgress progress;
        internal readonly TabControl Tabs = new TabControl { Dock = DockStyle.Fill };
        readonly TabPage settingsPage = new TabPage("程序设置");
        /// <summary>
        /// Total is fixed at the item count; Completed starts at 0 and is only moved by OnTick.
        /// </summary>
        readonly AchievementProgressRail rail = new AchievementProgressRail { Dock = DockStyle.Top, Light = true, Total = StationAchievement.Items.Length };
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        readonly CheckBox enabledBox = new CheckBox { Text = "记录成就", AutoSize = true };
        /// <summary>
        /// Shown whenever progress.SaveSucceeded is false, which also covers a progress file that
        /// could not be read.
        /// </summary>
        readonly Label saveNote = new Label { Text = "成就进度读取或保存失败。", AutoSize = true, ForeColor = Color.Firebrick };
        /// <summary>
        /// Index 0 is always the standard mode, and at most one imported profile name sits at index
        /// 1.
        /// </summary>
        internal readonly ComboBox ParseMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        readonly Timer timer = new Timer { Interval = 50 };
        /// <summary>
        /// Measures the real gap between ticks, so lateness can be compared with the timer's
        /// interval.
        /// </summary>
        readonly System.Diagnostics.Stopwatch tickClock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// The last profile that parsed successfully; a failed import leaves it untouched.
        /// </summary>
        CustomTelemetryProfile imported;
        internal StationMainForm(StationAchievementProgress progress)
        {
            this.progress = progress;
            Text = "地面站 · " + StationUpdateIdentity.ChannelText; Size = new Size(900, 600);
            list.Columns.Add("状态", 70); list.Columns.Add("成就", 110); list.Columns.Add("说明", 680);
            var reset = new Button { Text = "重置成就", AutoSize = true };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { enabledBox, reset, saveNote });
            var achievements = new AchievementTabPage();
            // Order matters for docking: the Fill list must be at the front of the z-order, so it
            // is added first. The rail and the bar then dock at the top, with the rail above, and
            // the list takes what remains.
            achievements.Controls.AddRange(new Control[] { list, bar, rail });
            var import = new Button { Text = "导入高级解析模板", AutoSize = true };
            var export = new Button { Text = "导出高级解析模板", AutoSize = true };
            var row = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            row.Controls.AddRange(new Control[] { new Label { Text = "数据与分析 → 回传解析", AutoSize = true, Anchor = AnchorStyles.Left }, ParseMode, import, export });
            settingsPage.Controls.Add(row);
            ParseMode.Items.Add("标准遥测"); ParseMode.SelectedIndex = 0;
            Tabs.TabPages.AddRange(new[] { achievements, settingsPage });
            Controls.Add(Tabs);
            // This runs before CheckedChanged is wired, so setting the checkbox from the file here
            // does not call SetEnabled back.
            RefreshAchievements();
            enabledBox.CheckedChanged += delegate { progress.SetEnabled(enabledBox.Checked); RefreshAchievements(); };
            reset.Click += delegate { progress.Reset(); RefreshAchievements(); };
            // Complete returns true only the first time, and not while recording is off. Later
            // visits to the settings tab therefore skip the refresh.
            Tabs.SelectedIndexChanged += delegate { if (Tabs.SelectedTab == settingsPage && progress.Complete("explore_settings")) RefreshAchievements(); };
            import.Click += delegate
            {
                // ImportTemplate reports failures as text rather than throwing, so only the
                // message needs showing here.
                using (var dialog = new OpenFileDialog { Filter = "解析模板 (*.json)|*.json|所有文件|*.*" })
                    if (dialog.ShowDialog(this) == DialogResult.OK) { string error = ImportTemplate(dialog.FileName); if (error != null) MessageBox.Show(this, error, "导入失败，保留原解析模式", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };
            export.Click += delegate
            {
                // ExportTemplate lets write errors escape, so they are caught and shown here.
                using (var dialog = new SaveFileDialog { Filter = "解析模板 (*.json)|*.json", FileName = "高级解析模板.json" })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        try { ExportTemplate(dialog.FileName); }
                        catch (Exception ex) { MessageBox.Show(this, ex.Message, "导出失败", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };
            timer.Tick += delegate { OnTick(); };
            timer.Start();
        }
        /// <summary>The imported profile while its name is selected; null in the standard mode.</summary>
        internal CustomTelemetryProfile ActiveProfile { get { return ParseMode.SelectedIndex > 0 ? imported : null; } }
        /// <summary>
        /// Writes UTF-8 without a byte-order mark. Failures reach the caller as exceptions.
        /// </summary>
        internal void ExportTemplate(string path) { File.WriteAllText(path, CustomTelemetryProfile.Template(), new UTF8Encoding(false)); }
        /// <summary>Returns null when the profile is active, else the reason; a failure keeps the current mode.</summary>
        internal string ImportTemplate(string path)
        {
            CustomTelemetryProfile profile;
            // Any read or parse exception becomes the returned message before imported or the
            // combo box is touched.
            try { profile = CustomTelemetryProfile.Parse(File.ReadAllText(path, Encoding.UTF8)); }
            catch (Exception ex) { return ex.Message; }
            imported = profile;
            // Replaces the previous imported entry, so the list never grows past two names.
            if (ParseMode.Items.Count > 1) ParseMode.Items.RemoveAt(1);
            // Selecting index 1 is what makes ActiveProfile return the new profile.
            ParseMode.Items.Add(profile.Name); ParseMode.SelectedIndex = 1;
            return null;
        }
        /// <summary>
        /// Rebuilds every row in StationAchievement.Items order. BeginUpdate and EndUpdate keep the
        /// list from redrawing once per row.
        /// </summary>
        void RefreshAchievements()
        {
            list.BeginUpdate(); list.Items.Clear();
            foreach (var item in StationAchievement.Items) list.Items.Add(new ListViewItem(new[] { progress.Has(item.Id) ? "已完成" : "未完成", item.Title, item.Hint }));
            list.EndUpdate();
            enabledBox.Checked = progress.Enabled; saveNote.Visible = !progress.SaveSucceeded;
        }
        void OnTick()
        {
            // How late this tick came is the UI's delay; the rail moves one step a tick unless the UI is slow.
            long elapsed = tickClock.ElapsedMilliseconds; tickClock.Restart();
            // Only lateness beyond the 50 ms interval counts: a tick arriving after 130 ms notes
            // 80, while an early one notes 0.
            StationUiLoadBudget.NoteDelay(Math.Max(0, elapsed - timer.Interval));
            if (rail.Completed == progress.Count) return;
            // Math.Sign steps toward the count in either direction, so the rail also runs back
            // down after a reset. With Completed 0 and Count 3 it shows 1, 2 and 3 over three
            // ticks; when animation is paused it jumps straight to 3.
            rail.Completed = StationUiLoadBudget.AnimationAllowed ? rail.Completed + Math.Sign(progress.Count - rail.Completed) : progress.Count;
            rail.Invalidate();
        }
        /// <summary>
        /// Disposing the timer stops ticks from reaching a form that is being torn down.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
    }
}
