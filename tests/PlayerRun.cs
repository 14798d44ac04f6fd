using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>Runs the built Player program on a data folder with the given commands and returns what it printed.</summary>
public static class PlayerRun
{
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "twisting-road-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Run(string dataDir, string commands, string ab = null)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        info.ArgumentList.Add("--data");
        info.ArgumentList.Add(dataDir);
        if (ab != null)
        {
            info.ArgumentList.Add("--ab");
            info.ArgumentList.Add(ab);
        }
        using Process p = Process.Start(info);
        p.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.DoesNotContain("Exception in ", output);
        return output;
    }

    /// <summary>Saved PlayerPrefs, as an earlier launch would have left them.</summary>
    public static void Prefs(string dataDir, string key, int value) =>
        File.WriteAllText(Path.Combine(dataDir, "PlayerPrefs.json"), "{\"" + key + "\":[\"i\",\"" + value + "\"]}");

    /// <summary>The last screen that the run printed.</summary>
    public static string LastScreen(string output) => output.Substring(output.LastIndexOf("--- screen", StringComparison.Ordinal));
}
