/*
 * Drives the start menu through scripted runs of the built program and checks the printed screens.
 * StartRun.Run takes command-line options and then commands such as wait, click, set and screen.
 * Runs made on the same StartRun share what earlier runs saved, which is how the tests check that
 * consent, region and settings persist across launches.
 */
using System.Linq;
using Xunit;

public class MenuScreenTests
{
    // Each screen starts with the scene loaded on its own (the overlays follow it).
    static string[] Screens(string output) => System.Text.RegularExpressions.Regex
        .Split("\n" + output.Replace("\r", ""), @"\n(?=\[(?:Main|Start|TestStart|Tutorial)\]\n)").Skip(1).ToArray();

    [Fact]
    public void FirstRunAsksConsentFallsBackToOregonThenLoadsTheTutorial()
    {
        var run = new StartRun();
        // The first launch has no saved consent, so the consent overlay appears in the first dump.
        // After yes, the failed region detection is logged and the last dump is the tutorial
        // scene.
        var (first, _) = run.Run("", "wait 1", "screen", "click OnYesButton", "wait 8", "screen", "quit");
        // Screens prepends a newline so a header on the first line also matches, strips carriage
        // returns, and splits before each line that is exactly one of the four scene headers.
        // Overlay headers stay inside their scene's piece, and Skip(1) drops text printed before
        // the first header. For "log\n[Start]\n  a\n[Main]\n" it yields "[Start]\n  a" and
        // "[Main]\n".
        var screens = Screens(first);
        Assert.Contains("[EUUserConsent]", screens[0]);
        Assert.Contains("Region detection found no region", first);
        Assert.StartsWith("[Tutorial]\n", screens.Last());

        // The same StartRun is used, so this launch sees what the first one saved. Consent is not
        // asked again and the fallback region shows as USA.
        var (second, _) = run.Run("", "wait 1", "screen", "quit");
        Assert.Contains("[Start]", second);
        Assert.Contains("  image RegionImage: USA", second);
        Assert.DoesNotContain("[EUUserConsent]", second);
    }

    [Fact]
    public void LearnMoreOpensTheAddressAndKeepsTheScreen()
    {
        var (output, _) = new StartRun().Run("", "wait 1", "click OnLearnMoreButton", "wait 0.3", "screen", "quit");
        // Learn more only logs the opened address, and the consent overlay is still in the dump
        // taken afterwards.
        Assert.Contains("OpenURL: https://static.cdn.example/chanzio/privacy/index.html#EUUserConsentPolicy", output);
        Assert.Contains("[EUUserConsent]", output);
    }

    [Fact]
    public void ChosenRegionIsSavedAndShownOnTheMenu()
    {
        var run = new StartRun().AfterFirstRun();
        var (output, _) = run.Run("", "wait 1", "click OnRegionButton", "wait 0.3", "screen",
            "set RegionDropdown Europe (Ireland)", "click OnOk", "wait 0.3", "screen", "quit");
        var screens = Screens(output);
        // The dropdown line gives the current choice first, then every option in order.
        Assert.Contains("dropdown RegionDropdown: US West (Oregon) [Asia Pacific (Seoul), US West (Oregon), Europe (Ireland)]", screens[0]);
        Assert.Contains("image RegionImage: Europe", screens[1]);
        // OK closes the region selector as well as applying the choice.
        Assert.DoesNotContain("[ServiceRegionSelector]", screens[1]);

        // A fresh launch reads the saved region back.
        var (next, _) = run.Run("", "wait 1", "screen", "quit");
        Assert.Contains("  image RegionImage: Europe", next);
    }

    [Fact]
    public void SettingsChangeAndPersistOnlyOnOk()
    {
        var run = new StartRun().AfterFirstRun();
        var (output, _) = run.Run("", "wait 1", "click OnAppSettings", "wait 0.3",
            "set MasterSlider 0.1", "set VibrationToggle off", "set PersonalizedAdsToggle off", "wait 0.3", "screen",
            "click OnNoButton", "wait 0.3", "screen", "click OnOK", "wait 0.3", "screen", "quit");
        // screens[0] is taken after the three sets and shows the consent prompt over settings.
        // screens[1] is taken after declining it and keeps personalized ads off. screens[2] is
        // taken after OK closes settings.
        var screens = Screens(output);
        Assert.Contains("[EUUserConsent]", screens[0]);
        Assert.DoesNotContain("[EUUserConsent]", screens[1]);
        Assert.Contains("toggle PersonalizedAdsToggle: off", screens[1]);
        Assert.DoesNotContain("[Settings]", screens[2]);

        // This run changes values but quits without OK, so the next launch must still show the
        // values that OK saved above.
        var (unsaved, _) = run.Run("", "wait 1", "click OnAppSettings", "wait 0.3", "set MasterSlider 0.7", "set VibrationToggle on", "quit");
        var (next, _) = run.Run("", "wait 1", "click OnAppSettings", "wait 0.3", "screen", "quit");
        // Carriage returns are removed so the trailing newline pins the value to exactly 0.1, not
        // a longer number that starts with it.
        Assert.Contains("  slider MasterSlider: 0.1\n", next.Replace("\r", ""));
        Assert.Contains("  toggle VibrationToggle: off", next);
        Assert.Contains("  toggle PersonalizedAdsToggle: off", next);
    }

    [Fact]
    public void HelpOpensAddressesForAMomentClosesAndStartsTheTutorial()
    {
        var (output, _) = new StartRun().AfterFirstRun().Run("", "wait 1", "click OnHelpButton", "wait 0.3",
            "click OnSendFeedbackButton", "wait 0.2", "screen", "wait 1.2", "screen",
            "click OnOK", "wait 0.3", "screen", "click OnHelpButton", "wait 0.3",
            "click OnTutorialButton", "wait 0.3", "screen", "quit");
        var screens = Screens(output);
        Assert.Contains("OpenURL: mailto:feedback@studio.example", output);
        // The feedback button is disabled 0.2 s after use and enabled again 1.2 s later; the
        // enabled state shows as the line ending with no suffix.
        Assert.Contains("button OnSendFeedbackButton (not interactable)", screens[0]);
        Assert.Contains("button OnSendFeedbackButton\n", screens[1]);
        // OK closes help. The last dump comes after reopening help and choosing the tutorial.
        Assert.DoesNotContain("[Help]", screens[2]);
        Assert.StartsWith("[Tutorial]\n", screens[3]);
    }

    [Fact]
    public void HiddenSwitchTogglesTestStartOnlyInADevelopmentBuild()
    {
        // Five presses in a row switch the menu to TestStart, and the second batch of five
        // switches it back to Start.
        var presses = Enumerable.Repeat("click OnSceneSwitchButton", 5).ToArray();
        var script = new[] { "wait 1" }.Concat(presses).Concat(new[] { "wait 0.5", "screen" }).Concat(presses).Concat(new[] { "wait 0.5", "screen", "quit" }).ToArray();
        // With -development the switch reaches TestStart, whose bind-port field shows 7777.
        var (dev, _) = new StartRun().AfterFirstRun().Run("-development", script);
        var devScreens = Screens(dev);
        Assert.StartsWith("[TestStart]", devScreens[0]);
        Assert.Contains("input BindPort: 7777", devScreens[0]);
        Assert.StartsWith("[Start]", devScreens[1]);

        // Without -development the same presses never produce a TestStart dump.
        var (plain, _) = new StartRun().AfterFirstRun().Run("", script);
        Assert.DoesNotContain("[TestStart]", plain);
    }
}
