using System.IO;
using Xunit;

/// <summary>One short test a job, each through the built Player program.</summary>
public class JobTests
{
    [Fact]
    public void Boot_ActivatesFacebookCountsTheSessionAndLoadsPlayScene()
    {
        string data = PlayerRun.NewDataDir();
        string output = PlayerRun.Run(data, "frames 30;screen;frames 5;screen");
        Assert.Contains("FB: app activated", output);
        string[] screens = output.Split("--- screen");
        Assert.Contains("scene Setup", screens[1]);
        Assert.Contains("scene PlayScene", screens[2]);
        Assert.Contains("\"Sessions\"", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
    }
}
