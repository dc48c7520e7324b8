/*
 * Boots a single-player game in this test process and checks that sound, ad and haptic requests
 * appear in the captured InGame.Output. It also checks that the volume and colour-flash helpers
 * end on the expected values. StartSingle gives each test an empty world with the player moved off
 * to one side and made a triangle. The ad test resets AdManager.Singleton to null after each boot,
 * so the next boot sets up its own ad state.
 */
using System.Linq;
using FIX.Zendano;
using UnityEngine;
using Xunit;

/// <summary>
/// Sound, ads and haptics as the game asks for them, in this process through the start's scenes:
/// the stand-ins print each clip started, each ad shown or removed, each haptic.
/// </summary>
[Collection("engine")]
public class PresentationTests
{
    /// <summary>
    /// Zero spawn counts keep the world empty. RunFor(0.5f) lets the moved, reshaped player run a
    /// while before a test acts on it.
    /// </summary>
    static BasePlayer StartSingle(params string[] args)
    {
        var player = InGame.Single(new[] { "--spawn=0,0,0,0,0,0" }.Concat(args).ToArray());
        player.SetPosition(new Vector3(300, 300, 0));
        player.ShapeType = EShapeType.Triangle;
        Player.RunFor(0.5f);
        return player;
    }

    [Fact]
    public void TheGameAsksForItsEffectsAndTheBoostLoop()
    {
        var player = StartSingle();
        Assert.Contains("Sound: BGM_StartScene", InGame.Output.ToString());
        // The sequence goes through gaining experience, damage, healing, a level-up, boost, EMP,
        // stop and death. The loop below only checks that each listed clip appears somewhere in
        // the output.
        player.experience.AddExp(5);
        player.TakeDamage(null, 20);
        player.Heal(0.1f, 1f);
        player.experience.AddExp(100);
        Player.Execute("hold LeftShift");
        Player.RunFor(0.5f);
        Player.Execute("key Space");
        Player.RunFor(0.5f);
        player.Stop(0.5f);
        player.TakeDamage(null, 1000);
        Player.RunFor(0.5f);
        var sounds = InGame.Output.ToString();
        foreach (var clip in new[] { "SFX_Eat", "SFX_TakeDamage", "SFX_Heal", "SFX_LevelUp", "SFX_Boost", "SFX_EMP", "SFX_Stop", "SFX_Dead" })
            Assert.Contains("Sound: " + clip, sounds);
    }

    [Fact]
    public void OverlappingFlashesEndOnTheColourBeforeThem()
    {
        var renderer = StartSingle().arrTwinkleRenderer[0];
        // The flashes overlap, with the second starting 0.05 s into the first. Even so, after both
        // end the colour is white again, not the black of the first flash.
        renderer.sharedMaterial.SetColor("_Color", Color.white);
        var image = new GameObject("Flash").AddComponent<UnityEngine.UI.Image>();
        image.color = Color.white;
        renderer.TwinkleMaterialColor(Color.black, 0.1f);
        ChanzioUtils.TwinkleUIColor(image, Color.black, 0.1f);
        Player.RunFor(0.05f);
        renderer.TwinkleMaterialColor(Color.yellow, 0.2f);
        ChanzioUtils.TwinkleUIColor(image, Color.yellow, 0.2f);
        Player.RunFor(0.4f);
        Assert.Equal(Color.white, renderer.sharedMaterial.GetColor("_Color"));
        Assert.Equal(Color.white, image.color);
    }

    [Fact]
    public void AVolumeOfZeroIsTheMixersFloorAndOneIsFull()
    {
        StartSingle();
        var sound = SoundManager.Instance;
        float db;
        // A volume of 0 sets the mixer parameter to -80 dB and 1 sets it to 0 dB. A value above 1,
        // such as 3, reads back as 1.
        sound.MasterVolume = 0f;
        sound.MainMixer.GetFloat(SoundManager.MixerKey.MasterVolume, out db);
        Assert.Equal(-80f, db);
        sound.SFXVolume = 1f;
        sound.MainMixer.GetFloat(SoundManager.MixerKey.SFXVolume, out db);
        Assert.Equal(0f, db);
        sound.BGMVolume = 3f;
        Assert.Equal(1f, sound.BGMVolume);
    }

    [Fact]
    public void OnAPhoneTheStartMenuPlacesItsBannerWithTheConsentAndASceneChangeRemovesIt()
    {
        // On the Android platform, ads reach ENABLED, initialise with the configured Android app
        // ID and place a bottom banner. The Substring check requires a removal logged after that
        // placement.
        StartSingle("-platform", "Android");
        var text = InGame.Output.ToString();
        Assert.Equal(AdManager.State.ENABLED, AdManager.Singleton.AdState);
        Assert.Contains("Ads: initialized " + ProgramConfig.GoogleMobileAds.Android.AppID, text);
        Assert.Contains("at Bottom (max_ad_content_rating=G, npa=0)", text);
        Assert.Contains("removed", text.Substring(text.IndexOf("at Bottom")));
    }

    [Fact]
    public void AdsFollowTheCommandLineOverTheScenesSettingAndOnlyPhonesShowThem()
    {
        // --ads=false wins even on Android, and no ad line is printed at all. Without a platform
        // option the state is NOT_SUPPORTED, and --test-ads=false clears TestAds.
        StartSingle("-platform", "Android", "--ads=false");
        Assert.Equal(AdManager.State.DISABLED_BY_PARAM, AdManager.Singleton.AdState);
        Assert.DoesNotContain("Ads:", InGame.Output.ToString());
        // Cleared so the next StartSingle sets up its own ad state instead of reading this one.
        AdManager.Singleton = null;

        StartSingle("--test-ads=false");
        Assert.Equal(AdManager.State.NOT_SUPPORTED, AdManager.Singleton.AdState);
        Assert.False(AdManager.Singleton.TestAds);
        Assert.DoesNotContain("Ads:", InGame.Output.ToString());
        AdManager.Singleton = null;
    }

    [Fact]
    public void OnAPhoneOnlyTheLocalPlayerVibratesAndOnlyWithVibrationOn()
    {
        var player = StartSingle("-platform", "Android");
        // A bot placed next to the player. Its damage and level-up must print no haptic line.
        var bot = Object.Instantiate(Start.Prefabs.AIBotPrefab, new Vector3(305, 300, 0), Quaternion.identity).GetComponent<BaseAIBot>();
        Player.RunFor(2.5f);
        bot.TakeDamage(null, 10);
        bot.experience.AddExp(100);
        Assert.DoesNotContain("Haptic:", InGame.Output.ToString());

        // The local player's hit, level-up and death print medium impact, success and failure.
        player.TakeDamage(null, 10);
        player.experience.AddExp(100);
        player.TakeDamage(null, 1000);
        var text = InGame.Output.ToString();
        Assert.Contains("Haptic: MediumImpact", text);
        Assert.Contains("Haptic: Success", text);
        Assert.Contains("Haptic: Failure", text);

        AppSettings.Vibration = false;
        try
        {
            // Clearing the buffer means the check below sees only output produced after vibration
            // was switched off. OK on the summary brings the dead player back, and the finally
            // block restores the setting for other tests.
            InGame.Output.GetStringBuilder().Clear();
            Player.RunFor(3.5f);
            Player.Execute("click OnOK");
            Player.RunFor(3.5f);
            player.TakeDamage(null, 10);
            Assert.DoesNotContain("Haptic:", InGame.Output.ToString());
        }
        finally { AppSettings.Vibration = true; }
    }
}
