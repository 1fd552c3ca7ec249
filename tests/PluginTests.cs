using System.IO;
using BepInEx;
using Thoracle;
using Xunit;

public class PluginTests
{
    [Fact]
    public void StartClampsTheUsersConfigAndSavesIt()
    {
        Game.LoadMod("[General]\nvisionLength = 9\ncourseOffset = -75\n");
        Assert.Equal(5, ThoracleMod.getHourLength());
        Assert.Equal(-60, ThoracleMod.GetCourseOffset());
        string saved = File.ReadAllText(Path.Combine(Paths.ConfigPath, "Eldevia.Thoracle.cfg"));
        Assert.Contains("visionLength = 5", saved);
        Assert.Contains("courseOffset = -60", saved);
    }
}
