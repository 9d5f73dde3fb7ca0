/*
 * Checks StationAchievementProgress against its text file format, including ordering, duplicates,
 * unknown ids, the enabled flag, reset, and oversized or foreign files. It also checks how
 * StationUiLoadBudget switches animation off and on, and where the progress rail's fill ends. Each
 * progress test uses a fresh path from TempFile, which MainFormTests also reuses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using WaterRocketGroundStation;
using Xunit;

public class AchievementTests
{
    internal static string TempFile()
    {
        // A new directory name for every call. The directory is not created here, so the first
        // test relies on saving to create it.
        return Path.Combine(Path.GetTempPath(), "wrgs-" + Guid.NewGuid().ToString("N"), "achievements.txt");
    }

    [Fact]
    public void ProgressIsSavedInItemsOrderAndReadBack()
    {
        string file = TempFile();
        var progress = new StationAchievementProgress(file);
        Assert.True(progress.Complete("explore_settings"));
        Assert.True(progress.Complete("navigation"));
        // A repeated id returns false, and the file still lists it once.
        Assert.False(progress.Complete("navigation"));
        // The ids appear in Items order, not the order they were completed.
        Assert.Equal(new[] { "WRGS-ACHIEVEMENTS 1", "Enabled=1", "Completed=navigation,explore_settings" }, File.ReadAllLines(file));
        var again = new StationAchievementProgress(file);
        Assert.True(again.Has("navigation") && again.Has("explore_settings"));
        Assert.Equal(2, again.Count);
    }

    [Fact]
    public void ProgressDropsUnknownIdsAndHonoursEnabled()
    {
        string file = TempFile();
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllLines(file, new[] { "WRGS-ACHIEVEMENTS 1", "Enabled=1", "Completed=bogus,tabs" });
        var progress = new StationAchievementProgress(file);
        // Of bogus and tabs only tabs survives loading, so Count is 1.
        Assert.Equal(1, progress.Count);
        Assert.False(progress.Complete("bogus"));
        progress.SetEnabled(false);
        Assert.False(progress.Complete("script"));
        progress.Reset();
        // Reset clears the completed list but keeps the disabled flag.
        Assert.Equal(new[] { "WRGS-ACHIEVEMENTS 1", "Enabled=0", "Completed=" }, File.ReadAllLines(file));
        Assert.False(new StationAchievementProgress(file).Enabled);
    }

    [Fact]
    public void OversizedOrForeignProgressFileStartsEmpty()
    {
        string file = TempFile();
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // The valid header and id are followed by 5000 filler characters. The file is then refused
        // as a whole and reported through SaveSucceeded being false.
        File.WriteAllText(file, "WRGS-ACHIEVEMENTS 1\nCompleted=tabs\n" + new string('x', 5000));
        var big = new StationAchievementProgress(file);
        Assert.Equal(0, big.Count); Assert.False(big.SaveSucceeded);
        File.WriteAllLines(file, new[] { "OTHER 1", "Completed=tabs" });
        var foreign = new StationAchievementProgress(file);
        // A foreign header yields empty progress too, but without a failure report.
        Assert.Equal(0, foreign.Count); Assert.True(foreign.SaveSucceeded);
    }

    [Fact]
    public void LoadBudgetPausesOnSlowStreakAndResumesOnFastOnes()
    {
        // The budget is static, so it must be reset before each test.
        StationUiLoadBudget.ResetForTest();
        // Two delays of 200 and then one of 100 still leave animation on; a further 200 turns it
        // off.
        StationUiLoadBudget.NoteDelay(200); StationUiLoadBudget.NoteDelay(200); StationUiLoadBudget.NoteDelay(100);
        Assert.True(StationUiLoadBudget.AnimationAllowed);
        StationUiLoadBudget.NoteDelay(200);
        Assert.False(StationUiLoadBudget.AnimationAllowed);
        // Two delays of 10 and then one of 100 keep it off; a further 10 turns it back on.
        StationUiLoadBudget.NoteDelay(10); StationUiLoadBudget.NoteDelay(10); StationUiLoadBudget.NoteDelay(100);
        Assert.False(StationUiLoadBudget.AnimationAllowed);
        StationUiLoadBudget.NoteDelay(10);
        Assert.True(StationUiLoadBudget.AnimationAllowed);
    }

    [Fact]
    public void RailFillEndsAtItsShareOfWidth()
    {
        using (var rail = new AchievementProgressRail { Width = 200, Completed = 5, Total = 22 })
        using (var bitmap = new Bitmap(200, 8))
        {
            rail.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 8));
            // 5 of 22 on a 200-pixel rail is about 45.5 pixels, so pixel 44 is expected in one
            // colour and pixel 46 in the other.
            Assert.Equal(Color.FromArgb(103, 190, 210).ToArgb(), bitmap.GetPixel(44, 1).ToArgb());
            Assert.Equal(Color.FromArgb(21, 47, 61).ToArgb(), bitmap.GetPixel(46, 1).ToArgb());
        }
    }
}
