/*
 * Plays the tutorial inside the test process through the start scene, driving it with console
 * commands and simulated time and reading the screen dump after each step. One test walks every
 * stage to the end and back to the start menu. The other jumps straight to the boost stage and
 * checks that dying there replays the round. Tests in the engine collection do not run in parallel
 * with each other.
 */
using System.Linq;
using FIX.Zendano;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial through the start's own scene, in this process, played with the console's input.
/// </summary>
[Collection("engine")]
public class TutorialTests
{
    /// <summary>
    /// Boots the start scene, presses the tutorial button and returns the TutorialManager singleton
    /// that the assertions read.
    /// </summary>
    static TutorialManager StartTutorial()
    {
        InGame.Boot();
        InGame.Click("OnBtnTutorial", 3f);
        return TutorialManager.Instance;
    }

    static string Screen() => InGame.Screen();

    /// <summary>
    /// Runs one console command, then advances the game by the given seconds so its effects show
    /// before the next assertion.
    /// </summary>
    static void Do(string command, float seconds)
    {
        Player.Execute(command);
        Player.RunFor(seconds);
    }

    // Moves along an axis for a while, then stops.
    static void Move(string axis, float value, float seconds)
    {
        Do($"axis {axis} {value}", seconds);
        // Setting the axis back to 0 keeps the movement from carrying into the next step.
        Do($"axis {axis} 0", 0.1f);
    }

    [Fact]
    public void TheStagesRunInOrderAndTheLastTapGoesBackThroughMainToTheStartMenu()
    {
        var tutorial = StartTutorial();
        Assert.Contains("text StartText: Welcome! Let's learn how to play.", Screen());
        Do("tap", 0.5f);
        Assert.Equal(ETutorialStage.Tutorial_1_Joystick, tutorial.tutorialStage);
        Assert.Contains("text JoystickText: Move with the joystick.", Screen());
        Move("Horizontal", 1, 1.5f);
        // Moving one way alone does not bring up the continue prompt; it appears only after the
        // second move and the extra wait.
        Assert.DoesNotContain("TouchToContinueText", Screen());
        Move("Horizontal", -1, 1f);
        Player.RunFor(1.2f);
        Assert.Contains("text TouchToContinueText", Screen());

        Do("tap", 1f);
        Assert.Equal(ETutorialStage.Tutorial_2_EatShape, tutorial.tutorialStage);
        Assert.Contains("text EatShapeText_0: Eat shapes", Screen());
        Move("Vertical", -1, 3f);
        Assert.Contains("text EatShapeText_1", Screen());
        Player.RunFor(1f);

        Do("tap", 1f);
        Assert.Equal(ETutorialStage.Tutorial_3_TakeDamage, tutorial.tutorialStage);
        Assert.Contains("text TakeDamageText_0: Watch out", Screen());
        Move("Vertical", -1, 3f);
        // HP below MaxHP shows the player was hit during the move.
        Assert.True(TutorialManager.player.HP < TutorialManager.player.MaxHP);
        Assert.Contains("text TakeDamageText_1", Screen());
        Player.RunFor(1f);

        Do("tap", 1f);
        Assert.Equal(ETutorialStage.Tutorial_4_Draw, tutorial.tutorialStage);
        Move("Vertical", -1, 2f);
        Assert.Contains("text DrawText_1", Screen());
        Player.RunFor(1f);

        Do("tap", 1.6f);
        Assert.Equal(ETutorialStage.Tutorial_5_LevelUp, tutorial.tutorialStage);
        Assert.Contains("text LevelUpText_0: Level up", Screen());
        Move("Horizontal", 1, 4f);
        Assert.Contains("text LevelUpText_1", Screen());
        // Level 2 shows the move collected enough experience for one level.
        Assert.Equal(2, TutorialManager.player.experience.Level);
        Player.RunFor(1f);

        Do("tap", 1.8f);
        Assert.Equal(ETutorialStage.Tutorial_6_ShapeInfo, tutorial.tutorialStage);
        // Each tap advances one info text; the third tap moves on to the boost stage.
        foreach (var info in new[] { "ShapeInfoText_0", "ShapeInfoText_1", "ShapeInfoText_2" })
        {
            Assert.Contains("text " + info, Screen());
            Do("tap", 1.6f);
        }

        Assert.Equal(ETutorialStage.Tutorial_7_Boost, tutorial.tutorialStage);
        Assert.Contains("button BtnBoost", Screen());
        Player.RunFor(0.5f);
        Assert.Contains("text Boost_2: Catch the fleeing shape!", Screen());
        Do("tap", 0.1f);
        // LeftShift stays held for the whole 6.5 s move and is released before the tap that
        // continues; the EMP stage below does the same with Space as well.
        Do("hold LeftShift", 0);
        Move("Vertical", 1, 6.5f);
        Do("release LeftShift", 0);
        Do("tap", 1.5f);

        Assert.Equal(ETutorialStage.Tutorial_8_EMP, tutorial.tutorialStage);
        Assert.Contains("button BtnEMP", Screen());
        Assert.Contains("text EMP_1: The EMP stops", Screen());
        Do("key Space", 1f);
        Assert.Contains("text EMP_2: Use it when", Screen());
        Player.RunFor(6.5f);
        Assert.Contains("text EMP_3: Try it now!", Screen());
        Do("tap", 0.1f);
        Do("hold LeftShift", 0);
        Do("hold Space", 0);
        Move("Vertical", 1, 6.5f);
        Do("release LeftShift", 0);
        Do("release Space", 0);
        Do("tap", 1.5f);

        Assert.Equal(ETutorialStage.Tutorial_End, tutorial.tutorialStage);
        Player.RunFor(3f);
        var screen = Screen();
        Assert.Contains("text ReplayInfoText", screen);
        Assert.Contains("text CongratsText: Well done! You are ready.", screen);
        Do("tap", 1.5f);
        screen = Screen();
        Assert.Contains("[Start]", screen);
        Assert.DoesNotContain("[Tutorial]", screen);
    }

    [Fact]
    public void BeingEatenInTheBoostStageRepeatsItsRoundWithANewBot()
    {
        var tutorial = StartTutorial();
        // Stopping all coroutines halts the normal stage sequence, so the private CoShowTutorial
        // can be started by reflection directly at the boost stage.
        tutorial.StopAllCoroutines();
        var stage = typeof(TutorialManager).GetMethod("CoShowTutorial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        tutorial.StartCoroutine((System.Collections.IEnumerator)stage.Invoke(tutorial, new object[] { ETutorialStage.Tutorial_7_Boost }));
        Player.RunFor(2.1f);
        Do("tap", 0.5f);
        // Single also asserts that exactly one bot exists before the player dies.
        var firstBot = Object.FindObjectsOfType<BaseAIBot>().Single();
        var player = TutorialManager.player;
        // A 1000-point hit with no source kills the player, as the next assertion checks.
        player.TakeDamage(null, 1000);
        Player.RunFor(0.5f);
        Assert.True(player.IsDead);

        Do("tap", 1.5f);
        Assert.Equal(ETutorialStage.Tutorial_7_Boost, tutorial.tutorialStage);
        Assert.False(player.IsDead);
        Assert.Equal(player.MaxHP, player.HP);
        // Unity's overloaded equality treats a destroyed object as null, so this shows the first
        // bot was removed and exactly one new bot took its place.
        Assert.True(firstBot == null);
        Assert.Single(Object.FindObjectsOfType<BaseAIBot>());
        Assert.Contains("text Boost_1: Hold the boost button", Screen());
    }
}
