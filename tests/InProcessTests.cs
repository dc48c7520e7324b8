/*
 * Boots the start scene and its assets in this process and checks settings rules that show in game
 * state: mixer volume in decibels, saved preferences and region auto-detection. Boot gives each
 * run a fresh settings folder, resets Player, parses the arguments into ProgramConfig.Singleton,
 * registers assets and scenes, boots the first scene, runs half a second and returns the captured
 * console output. The region test changes the shared AWS config map and puts it back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Amazon;
using FIX.Zendano;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules behind the menu screens that show in the game's own state rather than on screen:
/// the start runs in this process, with a settings folder of its own.
/// </summary>
[Collection("engine")]
public class InProcessTests
{
    internal static StringWriter Boot(params string[] args)
    {
        // A new folder for each boot keeps settings saved by one test out of the next.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "zendano-test-" + Guid.NewGuid().ToString("N")));
        Player.Reset();
        Player.Simulated = false;
        var output = new StringWriter();
        Player.Output = output;
        ProgramConfig.Singleton = ProgramConfig.Parse(args);
        Start.Assets.Register();
        Start.Scenes.Register();
        Player.Boot(args, Start.Scenes.List[0], typeof(DataManager).Assembly);
        Player.RunFor(0.5f);
        return output;
    }

    [Fact]
    public void VolumeSliderSetsTheMixerInDecibelsAtOnce()
    {
        Boot("--env=development");
        Player.Execute("click OnAppSettings");
        Player.RunFor(0.2f);
        Player.Execute("set MasterSlider 0.1");
        SoundManager.Instance.MainMixer.GetFloat(SoundManager.MixerKey.MasterVolume, out var db);
        // 0.1 on the slider is 20 × log10(0.1) = −20 dB on the mixer, and it is set without
        // waiting for any frame.
        Assert.Equal(-20f, db, 3);
        Assert.Equal(0.1f, SoundManager.Instance.MasterVolume, 3);
        // OK saves the settings though no region was chosen yet.
        Player.Execute("click OnOK");
        Player.RunFor(0.2f);
        // The volume is saved as a string, so only its beginning is checked.
        Assert.StartsWith("0.1", PlayerPrefs.GetString("FIX.Zendano.Settings.MasterVolume", null));
    }

    [Fact]
    public void AutoDetectSavesTheRegionThatAnsweredThePing()
    {
        var map = ProgramConfig.AWS.ConfigMap;
        var saved = map.ToDictionary(kv => kv.Key, kv => kv.Value);
        try
        {
            foreach (var region in saved.Keys)
            {
                var config = map[region];
                // Only Ireland's endpoint points at localhost; the reserved .invalid name never
                // resolves, so only that region answers the ping.
                config.Domain = region == RegionEndpoint.EUWest1 ? "localhost" : "unresolvable.invalid";
                map[region] = config;
            }
            var output = Boot("--env=development");
            Player.Execute("click OnRegionButton");
            // Seven seconds give detection time to try every region.
            Player.RunFor(7f);
            Assert.Contains("Detected closest region: Europe (Ireland)", output.ToString());
            Assert.Equal(RegionEndpoint.EUWest1, AppSettings.AWSRegion);
            Assert.Equal("eu-west-1", PlayerPrefs.GetString("FIX.Zendano.AWSRegion", null));
        }
        finally
        {
            // ConfigMap and Player.Output are shared statics, so they are restored even when an
            // assertion fails.
            foreach (var kv in saved) map[kv.Key] = kv.Value;
            Player.Output = Console.Out;
        }
    }
}
