using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the start as its own process, as a user would: the given options, the console script on
/// standard input, and a settings folder of the test's own, which a second run can share.
/// </summary>
sealed class StartRun
{
    public readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "zendano-test-" + Guid.NewGuid().ToString("N"));
    // The folder of the GameLift stand-in's fleet, which a server and its clients share.
    public string GameLiftDir = Path.Combine(Path.GetTempPath(), "zendano-gamelift-" + Guid.NewGuid().ToString("N"));

    // Starts the program and leaves it running, its standard input open.
    public Process Launch(string args)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll") + " " + args) {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        info.Environment["XDG_CONFIG_HOME"] = ConfigHome;
        info.Environment["GAMELIFT_STANDIN_DIR"] = GameLiftDir;
        return Process.Start(info);
    }

    public (string output, int exitCode) Run(string args, params string[] script)
    {
        using var p = Launch(args);
        var stderr = p.StandardError.ReadToEndAsync();
        foreach (var line in script) p.StandardInput.WriteLine(line);
        p.StandardInput.Close();
        var stdout = p.StandardOutput.ReadToEndAsync();
        if (!p.WaitForExit(90_000)) { p.Kill(true); throw new TimeoutException(stdout.Result); }
        return (stdout.Result + stderr.Result, p.ExitCode);
    }
}

static class Prefs
{
    // Writes a settings file as a finished first run leaves it (region chosen, first setup done).
    public static StartRun AfterFirstRun(this StartRun run, string region = "us-west-2")
    {
        var dir = Path.Combine(run.ConfigHome, "unity3d", "DefaultCompany", "Zendano");
        Directory.CreateDirectory(dir);
        string Pref(string name, string value) => $"<pref name=\"{name}\" type=\"string\">{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value))}</pref>";
        File.WriteAllText(Path.Combine(dir, "prefs"), "<unity_prefs>" + Pref("FIX.Zendano.AWSRegion", region) + Pref("FIX.Chanzio.FirstSetup", "True") + "</unity_prefs>");
        return run;
    }
}
