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

    public (string output, int exitCode) Run(string args, params string[] script)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll") + " " + args) {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        info.Environment["XDG_CONFIG_HOME"] = ConfigHome;
        using var p = Process.Start(info);
        var stderr = p.StandardError.ReadToEndAsync();
        foreach (var line in script) p.StandardInput.WriteLine(line);
        p.StandardInput.Close();
        var stdout = p.StandardOutput.ReadToEndAsync();
        if (!p.WaitForExit(90_000)) { p.Kill(true); throw new TimeoutException(stdout.Result); }
        return (stdout.Result + stderr.Result, p.ExitCode);
    }
}
