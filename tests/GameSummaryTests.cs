/*
 * Plays single-player deaths in this process on simulated time and reads the game-over summary
 * through InGame's screen dump. StartSingle boots with a fixed spawn and enters single play; Die
 * then hands the player a fixed summary; each check advances Player time so countdowns, respawns
 * and scene changes can run. The best score is kept in PlayerPrefs, so it carries across lives.
 */
using System.Linq;
using FIX.Zendano;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The game-over summary as a dead player sees it, through the start's own scenes, in this process.
/// </summary>
[Collection("engine")]
public class GameSummaryTests
{
    /// <summary>
    /// The spawn option always comes first, ahead of any extra arguments.
    /// </summary>
    static BasePlayer StartSingle(params string[] args) => InGame.Single(new[] { "--spawn=0,0,0,0,0,0" }.Concat(args).ToArray());

    static string Screen() => InGame.Screen();

    // What a client's player does with the summary the server sends it on death.
    static void Die(BasePlayer player, int score)
    {
        // A single player's own death asks for the screen too; the summary given is the one it shows.
        player.Dead(null);
        // From these numbers the screen shows 2 + 3 + 1 = 6 as EatText, the one player kill as
        // KillText, and the play time without its fraction.
        player.ShowReward(new PlaySummary {
            PlayTime = "00:01:23.5000000", Score = score, BlockTriangleKillCnt = 2, BlockSquareKillCnt = 3,
            BlockPentagonKillCnt = 1, PlayerSquareKillCnt = 1, KilledBy = "Bob",
        });
        // A tenth of a second lets the summary screen come up.
        Player.RunFor(0.1f);
    }

    [Fact]
    public void TheSummaryShowsTheLifeThatEndedAndKeepsTheBestScore()
    {
        var player = StartSingle();
        Die(player, 120);
        var screen = Screen();
        Assert.Contains("[GameSummary]", screen);
        Assert.Contains("text PlayTimeValue: 00:01:23\n", screen);
        Assert.Contains("text ScoreValue: 120\n", screen);
        Assert.Contains("text RecordValue: 120\n", screen);
        Assert.Contains("text NewRecordText: New record!", screen);
        Assert.Contains("text EatText: 6\n", screen);
        Assert.Contains("text KillText: 1\n", screen);
        Assert.Contains("text KilledByText: Bob\n", screen);

        // Waiting out the countdown enables OK; after the respawn, the second death scores lower
        // than the first.
        Player.RunFor(3.5f);
        Player.Execute("click OnOK");
        Player.RunFor(3.5f);
        Die(player, 80);
        screen = Screen();
        Assert.Contains("text ScoreValue: 80\n", screen);
        Assert.Contains("text RecordValue: 120\n", screen);
        Assert.DoesNotContain("New record!", screen);
        // The stored best score stays at 120.
        Assert.Equal(120, PlayerPrefs.GetInt(RewardManager.BestScoreKey, 0));
    }

    [Fact]
    public void TheButtonsWaitForTheCountdownThenOkRespawnsAndDisconnectLeaves()
    {
        var player = StartSingle();
        player.TakeDamage(null, 1000);
        Player.RunFor(0.1f);
        var screen = Screen();
        // The countdown starts at 3, shows 1 two seconds later, and is blank after three seconds,
        // when OK becomes interactable.
        Assert.Contains("text ActiveCountdownText: 3\n", screen);
        Assert.Contains("button OnOK (not interactable)", screen);
        Player.RunFor(2f);
        Assert.Contains("text ActiveCountdownText: 1\n", Screen());
        Player.RunFor(1f);
        screen = Screen();
        Assert.Contains("text ActiveCountdownText: \n", screen);
        Assert.Contains("button OnOK\n", screen);

        Player.Execute("click OnOK");
        Player.RunFor(1f);
        // OK closes the summary within a second, and the player is Idle again a few seconds later.
        Assert.DoesNotContain("[GameSummary]", Screen());
        Player.RunFor(2.5f);
        Assert.Equal(EPlayerState.Idle, player.PlayerState);

        player.TakeDamage(null, 1000);
        Player.RunFor(3.5f);
        // Disconnect on the summary returns to the start screen.
        Player.Execute("click OnDisconnectButton");
        Player.RunFor(1.5f);
        screen = Screen();
        Assert.Contains("[Start]", screen);
        Assert.DoesNotContain("[GameSummary]", screen);
    }

    [Fact]
    public void OnAPhoneTheGameOverAdIsPlacedAndItsInterstitialShownBeforeTheRespawn()
    {
        // On Android, dying places ads at Top and Bottom and gives a five-second countdown; OK
        // then shows an interstitial ad before the respawn.
        var player = StartSingle("-platform", "Android");
        player.TakeDamage(null, 1000);
        Player.RunFor(0.2f);
        var text = InGame.Output.ToString();
        Assert.Contains("at Top", text);
        Assert.Contains("at Bottom", text);
        Assert.Contains("text ActiveCountdownText: 5\n", Screen());
        Player.RunFor(5f);
        Player.Execute("click OnOK");
        Player.RunFor(3.5f);
        Assert.Contains("Ads: interstitial", InGame.Output.ToString());
        Assert.Equal(EPlayerState.Idle, player.PlayerState);
    }
}
