/*
 * Runs the start program as a separate process from console scripts and checks its screens: the
 * menu after boot, the name check's errors and their clearing, and a valid name kept for a second
 * run.
 */
using Xunit;

public class StartJobTests
{
    [Fact]
    public void BootLandsOnTheStartMenu()
    {
        var (output, code) = new StartRun().Run("--env=development", "wait 1", "screen", "quit");
        Assert.Equal(0, code);
        Assert.Contains("[Start]", output);
        Assert.Contains("  input UserName: unnamed", output);
        Assert.Contains("  text ConnectButtonText: Connect", output);
        // Carriage returns are stripped so the check works whether lines end in CRLF or LF.
        Assert.Contains("  text ErrorMessage: \n", output.Replace("\r", ""));
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void NameCheckShowsErrorsThatClearAndSavesAValidName()
    {
        var run = new StartRun();
        var (output, _) = run.Run("--env=development", "wait 1",
            "type UserName", "click OnBtnConnect", "wait 0.2", "screen",
            "type UserName ThirteenChars", "click OnBtnConnect", "wait 0.2", "screen",
            "wait 10.5", "screen",
            "type UserName Alice", "click OnBtnConnect", "wait 0.5", "quit");
        // Splitting on the screen header leaves the text before the first screen at index 0, so
        // indexes 1 to 3 are the three screens.
        var screens = output.Replace("\r", "").Split("[Start]");
        Assert.Contains("text ErrorMessage: Please enter a name.\n", screens[1]);
        Assert.Contains("text ErrorMessage: A name can have at most 12 characters.\n", screens[2]);
        Assert.Contains("text ErrorMessage: \n", screens[3]);

        var (second, _) = run.Run("--env=development", "wait 1", "screen", "quit");
        Assert.Contains("  input UserName: Alice", second);
    }
}
