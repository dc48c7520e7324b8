using System.IO;
using System.Linq;
using FIX.Zendano;
using UnityEngine;

/// <summary>
/// The start booted in this process on simulated time, its console output kept, for the tests that
/// play the game's scenes.
/// </summary>
static class InGame
{
    public static StringWriter Output;

    public static void Boot(params string[] args)
    {
        Output = InProcessTests.Boot(new[] { "--env=development" }.Concat(args).ToArray());
        Player.Simulated = true;
    }

    // Clicks a start-menu button and lets its scene come up.
    public static void Click(string button, float seconds = 1.5f)
    {
        Player.Execute("click " + button);
        Player.RunFor(seconds);
    }

    public static BasePlayer Single(params string[] args)
    {
        Boot(args);
        Click("OnBtnSingle");
        return DataManager.localPlayer;
    }

    public static string Screen()
    {
        Output.GetStringBuilder().Clear();
        Player.Execute("screen");
        return Output.ToString().Replace("\r", "");
    }
}
