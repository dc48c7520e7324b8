/*
 * Plays single-player games in this process and checks world filling, movement, boost and EMP, the
 * shape fights, levelling, bot behaviour, death and the in-game menu. StartSingle boots with the
 * given spawn counts, seeds the game's Random with 7 so the world repeats between runs, stores the
 * player name and presses the single button. Alone then moves the player to Away with a chosen
 * shape. Put and Block place prefabs, tests advance time with Player.RunFor or Player.Frame, and
 * they read game objects and the printed screen. ShapeRuleTests checks the shape cycle, damage,
 * spawn placement and hit cooldowns directly in an empty world.
 */
using System.Linq;
using FIX.Zendano;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Start.Prefabs;

/// <summary>
/// The single-player game through the start's own scenes and prefabs, in this process: the start
/// menu's Single button, then the world, the HUD and the menus as the player uses them. Fights are
/// staged far outside the field, where nothing else spawns.
/// </summary>
[Collection("engine")]
public class SingleGameTests
{
    /// <summary>
    /// Staged fights are placed as offsets from here, and the death test uses it to tell drops at
    /// the death site from items elsewhere.
    /// </summary>
    static readonly Vector3 Away = new Vector3(400, 400, 0);

    static BasePlayer StartSingle(string spawn = "--spawn=40,40,6,6,2,4")
    {
        InGame.Boot(spawn);
        // Seeding before the click makes the world that the single button builds the same on every
        // run.
        Random.rng = new System.Random(7);
        PlayerPrefs.SetString("FIX.Chanzio.PlayerName", "Alice");
        InGame.Click("OnBtnSingle");
        return DataManager.localPlayer;
    }

    static string Screen() => InGame.Screen();

    // The local player moved out of the field, with the given shape, and left in peace.
    static BasePlayer Alone(BasePlayer player, EShapeType shape)
    {
        player.SetPosition(Away);
        player.ShapeType = shape;
        Player.RunFor(0.6f);
        return player;
    }

    static T Put<T>(GameObject prefab, Vector3 at) where T : Component
        => Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<T>();

    static BaseBlock Block(EShapeType shape, EScaleType scale, Vector3 at)
    {
        // Prefabs are indexed by the shape's enum value, so BlockPrefabs must follow the enum
        // order.
        var block = Put<BaseBlock>(BlockPrefabs[(int)shape], at);
        block.ScaleType = scale;
        return block;
    }

    [Fact]
    public void TheWorldFillsAroundTheNamedPlayerAndIsToppedUp()
    {
        var player = StartSingle();
        Assert.Equal("Alice", player.UserName);
        // Battle codes start at 1000.
        Assert.True(player.BattleCode >= 1000);
        Assert.Equal(EPlayerState.Idle, player.PlayerState);
        var blocks = Object.FindObjectsOfType<BaseBlock>().Where(b => !(b is BasePlayer)).ToList();
        // With 40 in the first spawn slot there are 40 blocks. With seed 7, all three shapes and
        // all three scales appear, and more than ten 30-unit grid cells hold a block.
        Assert.Equal(40, blocks.Count);
        Assert.Equal(3, blocks.Select(b => b.ShapeType).Distinct().Count());
        Assert.Equal(3, blocks.Select(b => b.ScaleType).Distinct().Count());
        Assert.True(blocks.Select(b => ((int)(b.transform.position.x / 30), (int)(b.transform.position.y / 30))).Distinct().Count() > 10);
        Assert.Equal(2, Object.FindObjectsOfType<BaseItem>().Select(i => i.itemType).Distinct().Count());
        // The bots fill the players up to their total, the player counted.
        Assert.Equal(3, Object.FindObjectsOfType<BaseAIBot>().Length);
        // Each shape's flash material is a player's own.
        var flashes = Object.FindObjectsOfType<BasePlayer>().SelectMany(p => p.arrTwinkleRenderer).Select(r => r.sharedMaterial).ToList();
        Assert.Equal(12, flashes.Distinct().Count());

        // Ten killed blocks must be replaced within 2 s, back to 40 live ones.
        foreach (var block in blocks.Take(10)) block.Dead(null);
        Player.RunFor(2f);
        Assert.Equal(40, Object.FindObjectsOfType<BaseBlock>().Count(b => !(b is BasePlayer) && !b.IsDead));
    }

    [Fact]
    public void AxesMoveThePlayerAtACappedSpeedAndTheCameraFollows()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // Full right and full down for 2 s must move the player more than 3 units each way.
        Player.Execute("axis Horizontal 1");
        Player.Execute("axis Vertical -1");
        Player.RunFor(2f);
        var moved = player.transform.position - Away;
        Assert.True(moved.x > 3 && moved.y < -3);
        // The clamp holds the body to the idle limit before each step's push.
        Assert.True(moved.magnitude < 2f * (player.MaxIdleSqrMagnitude + player.Accel * Time.fixedDeltaTime * Time.fixedDeltaTime * 1.5f));
        // The camera must be within 3 units of the player in the plane.
        var camera = DataManager.cameraCtrl.transform.position;
        Assert.True(((Vector2)(camera - player.transform.position)).magnitude < 3f);
    }

    [Fact]
    public void BoostDrainsTheGaugeWhileHeldAndEmpCoolsDown()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // Two seconds of held boost leave the gauge at 13 to 15. Two seconds after release it
        // refills to 16 to 18.
        Player.Execute("hold LeftShift");
        Player.RunFor(2f);
        Assert.Equal(EPlayerState.Boost, player.PlayerState);
        Assert.InRange(player.BoostGauge, 13f, 15f);
        Assert.Contains("slider SliderBoost: 0.", Screen());
        Player.Execute("release LeftShift");
        Player.RunFor(2f);
        Assert.Equal(EPlayerState.Idle, player.PlayerState);
        Assert.InRange(player.BoostGauge, 16f, 18f);

        // Using EMP disables its HUD button. After 5.5 s it can be used again, and the line
        // without the suffix shows the button enabled.
        Player.Execute("key Space");
        Player.RunFor(0.5f);
        Assert.False(player.skill.CanUse);
        Assert.Contains("button BtnEMP (not interactable)", Screen());
        Player.RunFor(5f);
        Assert.True(player.skill.CanUse);
        Assert.Contains("button BtnEMP\n", Screen().Replace("\r", ""));
    }

    [Fact]
    public void EmpFreezesAStrongerPlayerAndDestroysBlocksInReach()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // A pentagon bot, a square bot and a large pentagon block, each 2.5 units from the
        // triangle player.
        var bot = Put<BaseAIBot>(AIBotPrefab, Away + new Vector3(2.5f, 0, 0));
        bot.ShapeType = EShapeType.Pentagon;
        var weaker = Put<BaseAIBot>(AIBotPrefab, Away + new Vector3(0, 2.5f, 0));
        weaker.ShapeType = EShapeType.Square;
        var block = Block(EShapeType.Pentagon, EScaleType.Large, Away + new Vector3(-2.5f, 0, 0));
        // After 2.5 s for the bots to start up, all three are put back in place, since they may
        // have moved.
        Player.RunFor(2.5f);
        bot.transform.position = Away + new Vector3(2.5f, 0, 0);
        weaker.transform.position = Away + new Vector3(0, 2.5f, 0);
        block.transform.position = Away + new Vector3(-2.5f, 0, 0);

        Player.Execute("key Space");
        Player.RunFor(0.4f);
        // The pentagon bot is frozen, the square bot is not, and the block is destroyed. The
        // freeze wears off within 1.9 s of the EMP.
        Assert.Equal(EPlayerState.Stop, bot.PlayerState);
        Assert.NotEqual(EPlayerState.Stop, weaker.PlayerState);
        Assert.True(block.IsDead);
        Player.RunFor(1.5f);
        Assert.NotEqual(EPlayerState.Stop, bot.PlayerState);
    }

    [Fact]
    public void ShapesEatWhatTheyBeatAndAreHurtByWhatBeatsThem()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // A triangle beats a square. Moving right into the small square eats it, pays exactly the
        // table's small-block experience and costs no HP.
        var prey = Block(EShapeType.Square, EScaleType.Small, Away + new Vector3(3, 0, 0));
        Player.Execute("axis Horizontal 1");
        Player.RunFor(2f);
        Player.Execute("axis Horizontal 0");
        Assert.True(prey.IsDead);
        Assert.Equal(DataManager.R.arrDieExpPoint[(int)EScaleType.Small], player.experience.Exp);
        Assert.Equal(100, player.HP);

        // A large pentagon beats a triangle. Bumping into it from below costs 23 to 25 HP and the
        // HUD slider reads 0.7-something, yet the pentagon block still dies.
        var hunter = Block(EShapeType.Pentagon, EScaleType.Large, player.transform.position + new Vector3(0, 3, 0));
        Player.Execute("axis Vertical 1");
        Player.RunFor(1.5f);
        Player.Execute("axis Vertical 0");
        Assert.True(hunter.IsDead);
        Assert.InRange(player.HP, 75, 77);
        Assert.Contains("slider SliderHP: 0.7", Screen());

        int hp = player.HP;
        // Same shapes draw: a triangle one unit below neither dies nor lowers the player's HP.
        var twin = Block(EShapeType.Triangle, EScaleType.Small, player.transform.position + new Vector3(0, -1f, 0));
        Player.RunFor(1f);
        Assert.False(twin.IsDead);
        Assert.True(player.HP >= hp);

        // A health pack taken at 50 HP brings HP to 80 to 82.
        player.HP = 50;
        Put<BaseItem>(HealthPackPrefab, player.transform.position);
        Player.RunFor(0.5f);
        Assert.InRange(player.HP, 80, 82);
        int exp = player.experience.Exp;
        Put<BaseItem>(ExperiencePointPrefab, player.transform.position);
        Player.RunFor(0.5f);
        // 10 + 20 passes level 1's 25 and carries the rest over.
        Assert.Equal((2, exp + 20 - 25), (player.experience.Level, player.experience.Exp));
    }

    [Fact]
    public void ExperienceRaisesLevelsByTheTableUpToTheTop()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // Scale before levelling, for comparison afterwards.
        float scale = player.GetScaleByType(player.ScaleType);
        // 25 and 60 are the costs of levels 1 and 2, so 95 points reach level 3 with 10 left over,
        // and the next cost is 105. At level 3, max HP and damage are 1.10 times their base of 100
        // and 10.
        player.experience.AddExp(25 + 60 + 10);
        Player.RunFor(0.5f);
        Assert.Equal(3, player.experience.Level);
        Assert.Equal(10, player.experience.Exp);
        Assert.Equal(105, player.experience.LevelUpExp);
        Assert.Equal((int)(100 * 1.10f), player.MaxHP);
        Assert.Equal(10f * 1.10f, player.Damage, 3);
        Assert.True(player.GetScaleByType(player.ScaleType) > scale);
        Assert.True(player.VisibleRange > player.DefaultVisibleRange);
        Assert.Contains("text TextLevel: Lv. 3", Screen());

        // A million points runs up to MaxLevel. Visible range then sits at its maximum and the HUD
        // shows MAX.
        player.experience.AddExp(1_000_000);
        Player.RunFor(0.5f);
        Assert.Equal(player.experience.MaxLevel, player.experience.Level);
        Assert.Equal(player.MaxVisibleRange, player.VisibleRange);
        Assert.Contains("text TextLevel: MAX", Screen());
    }

    [Fact]
    public void BotsChaseWhatTheyBeatAndFleeAndFireAtWhatBeatsThem()
    {
        // An empty world, with the two bots placed by hand far from the player and from each
        // other.
        Alone(StartSingle("--spawn=0,0,0,0,0,0"), EShapeType.Triangle);
        var hunter = Put<BaseAIBot>(AIBotPrefab, Vector3.zero);
        var prey = Put<BaseAIBot>(AIBotPrefab, new Vector3(50, 50, 0));
        Player.RunFor(2.5f);
        // After 2.5 s to start up, the hunter becomes a triangle with a small square 4 units to
        // its right. The prey becomes a stopped, still triangle with a large pentagon 2.2 units
        // away.
        hunter.ShapeType = EShapeType.Triangle;
        Block(EShapeType.Square, EScaleType.Small, hunter.transform.position + new Vector3(4, 0, 0));
        prey.ShapeType = EShapeType.Triangle;
        prey.Stop(5f);
        prey.rigidbody.velocity = Vector2.zero;
        var danger = Block(EShapeType.Pentagon, EScaleType.Large, prey.transform.position + new Vector3(2.2f, 0, 0));
        bool fled = false;
        // Stepping 110 single frames and checking after each one catches even a short-lived Run
        // state aimed at the danger block.
        for (int frame = 0; frame < 110; frame++)
        {
            Player.Frame();
            fled |= prey.aiState == EAIState.Run && prey.targetBlock == danger;
        }
        // By the end the hunter chases the square, the prey has used its skill, and the pentagon
        // block is destroyed.
        Assert.Equal(EAIState.Chase, hunter.aiState);
        Assert.Equal(EShapeType.Square, hunter.targetBlock.ShapeType);
        Assert.True(fled);
        Assert.False(prey.skill.CanUse);
        Assert.True(danger.IsDead);
    }

    [Fact]
    public void BotsFleeAStrongerPlayerFromAfarAndGoForAnItemAlone()
    {
        var player = Alone(StartSingle("--spawn=0,0,0,0,0,0"), EShapeType.Pentagon);
        var shy = Put<BaseAIBot>(AIBotPrefab, new Vector3(-50, 50, 0));
        Player.RunFor(2.5f);
        // Farther off than the 3 units from which a block is fled.
        player.SetPosition(shy.transform.position + new Vector3(6, 0, 0));
        shy.ShapeType = EShapeType.Triangle;
        shy.Stop(5f);
        shy.rigidbody.velocity = Vector2.zero;
        // A second bot with a health pack 7 units away. The check passes if the pack is gone,
        // since a destroyed Unity object compares to false, or if the bot ends within 6 units of
        // it.
        var forager = Put<BaseAIBot>(AIBotPrefab, new Vector3(-50, -50, 0));
        var item = Put<BaseItem>(HealthPackPrefab, new Vector3(-43, -50, 0));
        bool fled = false;
        for (int frame = 0; frame < 110; frame++)
        {
            Player.Frame();
            fled |= shy.aiState == EAIState.Run && shy.targetBlock == player;
        }
        Assert.True(fled);
        Assert.True(!item || Vector3.Distance(forager.transform.position, item.transform.position) < 6f);
    }

    [Fact]
    public void DeathDropsExperienceOpensTheSummaryAndOkRespawnsAtLevelOne()
    {
        var player = Alone(StartSingle(), EShapeType.Triangle);
        // 25+60+105+160 = 350 reaches level 5 with 0 left over.
        player.experience.AddExp(25 + 60 + 105 + 160);
        Player.RunFor(0.5f);
        player.TakeDamage(null, 1000);
        Player.RunFor(0.5f);
        Assert.True(player.IsDead);
        Assert.Equal(EPlayerState.Dead, player.PlayerState);
        // (3 + level 5 * 0.3) points share a fifth of the experience of levels 1 to 3, plus 5 each.
        var drops = Object.FindObjectsOfType<BaseItem>().Where(i => ((Vector2)(i.transform.position - Away)).magnitude < 10).ToList();
        Assert.Equal(4, drops.Count);
        // 3 + 5 * 0.3 = 4.5 gives four drops. With integer division, 190 / 5 = 38 and 38 / 4 = 9,
        // so each drop is worth 5 + 9 = 14.
        Assert.All(drops, d => Assert.Equal(5 + (25 + 60 + 105) / 5 / 4, d.Value));
        // GameSummary is loaded on death. Three seconds later OK unloads it, and within 3.5 s the
        // player is alive, idle, at level 1, at full HP and more than 100 units from Away.
        Assert.True(SceneManager.GetSceneByName("GameSummary").isLoaded);

        Player.RunFor(3f);
        Player.Execute("click OnOK");
        Player.RunFor(3.5f);
        Assert.False(SceneManager.GetSceneByName("GameSummary").isLoaded);
        Assert.False(player.IsDead);
        Assert.Equal(EPlayerState.Idle, player.PlayerState);
        Assert.Equal(1, player.experience.Level);
        Assert.Equal(player.MaxHP, player.HP);
        Assert.True(((Vector2)(player.transform.position - Away)).magnitude > 100);
    }

    [Fact]
    public void TheInGameMenuClosesOpensSettingsAndLeavesForTheStartMenu()
    {
        StartSingle();
        // Exit opens the game menu and Close hides it again.
        Player.Execute("click OnBtnExit");
        Player.RunFor(0.2f);
        Assert.Contains("[GameMenu]", Screen());
        Player.Execute("click OnBtnClose");
        Player.RunFor(0.2f);
        Assert.DoesNotContain("[GameMenu]", Screen());

        Player.Execute("click OnBtnExit");
        Player.RunFor(0.2f);
        // Settings replaces the game menu instead of opening over it.
        Player.Execute("click OnAppSettingsButton");
        Player.RunFor(0.2f);
        var screen = Screen();
        Assert.Contains("[Settings]", screen);
        Assert.DoesNotContain("[GameMenu]", screen);

        // Disconnect from the menu returns to the start scene with no exception logged and no
        // single-game scene left in the dump.
        Player.Execute("click OnBtnExit");
        Player.RunFor(0.2f);
        Player.Execute("click OnBtnDisconnect");
        Player.RunFor(1.5f);
        Assert.DoesNotContain("Exception", InGame.Output.ToString());
        screen = Screen();
        Assert.Contains("[Start]", screen);
        Assert.DoesNotContain("[Single]", screen);
    }
}

/// <summary>The rules the fights and the spawning rest on, on the game's own objects.</summary>
[Collection("engine")]
public class ShapeRuleTests
{
    /// <summary>
    /// A world whose spawn counts are all zero, holding only the single player.
    /// </summary>
    static BasePlayer EmptyWorld() => InGame.Single("--spawn=0,0,0,0,0,0");

    [Fact]
    public void ShapesBeatEachOtherInACycleAndNoneMatchesNothing()
    {
        var player = EmptyWorld();
        var other = Object.Instantiate(BlockPrefabs[0]).GetComponent<BaseBlock>();
        // Rows are the player's shape and columns the other's, in enum order 0 to 2. Each shape
        // beats the next one and loses to the one after, so shape 2 beats shape 0.
        var expected = new[,] {
            { EDualResult.Draw, EDualResult.Win, EDualResult.Lose },
            { EDualResult.Lose, EDualResult.Draw, EDualResult.Win },
            { EDualResult.Win, EDualResult.Lose, EDualResult.Draw },
        };
        for (int mine = 0; mine < 3; mine++)
            for (int theirs = 0; theirs < 3; theirs++)
            {
                player.ShapeType = (EShapeType)mine;
                other.ShapeType = (EShapeType)theirs;
                Assert.Equal(expected[mine, theirs], player.CheckDual(other));
            }
        // Against a shapeless block the result is None, not a draw.
        other.ShapeType = EShapeType.None;
        Assert.Equal(EDualResult.None, player.CheckDual(other));
    }

    [Fact]
    public void DamageIsTruncatedAndTheKillPaysTheAttackerOnce()
    {
        var player = EmptyWorld();
        // A large block far from the player, given 0.1 s to set up. The hit of 9.7 is truncated to
        // 9, which leaves it 11 HP.
        var block = Object.Instantiate(BlockPrefabs[1], new Vector3(300, 0, 0), Quaternion.identity).GetComponent<BaseBlock>();
        block.ScaleType = EScaleType.Large;
        Player.RunFor(0.1f);
        block.TakeDamage(player, 9.7f);
        Assert.Equal(11, block.HP);
        Assert.False(block.IsDead);
        // Damage to zero is followed by an explicit Dead call, and the attacker is paid once, not
        // twice.
        block.TakeDamage(player, 11f);
        block.Dead(player);
        Assert.True(block.IsDead);
        // A large block's 40 passes level 1's 25 once.
        Assert.Equal((2, 40 - 25), (player.experience.Level, player.experience.Exp));
    }

    [Fact]
    public void NewThingsSpawnInTheEmptiestSectionOfTheField()
    {
        EmptyWorld();
        var game = BaseGameManager.Instance;
        // Blocks fill a 7 by 7 grid of 30-unit sections centred on the origin, except column 2,
        // row -1. That section spans x 45 to 75 and y -45 to -15 around (60, -30), so
        // FindRandomSpawnPos must pick a point there.
        for (int r = -3; r <= 3; r++)
            for (int c = -3; c <= 3; c++)
                if ((c, r) != (2, -1))
                    Object.Instantiate(BlockPrefabs[0], new Vector3(c * 30, r * 30, 0), Quaternion.identity);
        var pos = game.FindRandomSpawnPos(game.blockMask);
        Assert.InRange(pos.x, 45f, 75f);
        Assert.InRange(pos.y, -45f, -15f);

        // A section that fills the query's 50 places counts as full, and the next counts afresh.
        for (int i = 0; i < 50; i++)
            Object.Instantiate(BlockPrefabs[0], new Vector3(-90, -90, 0), Quaternion.identity);
        // The fifty extra blocks at (-90, -90) must not move the choice, so it stays in the same
        // empty section.
        pos = game.FindRandomSpawnPos(game.blockMask);
        Assert.InRange(pos.x, 45f, 75f);
        Assert.InRange(pos.y, -45f, -15f);
    }

    [Fact]
    public void AWinnersHitCooldownStaysWithItsBlockWhenAnEarlierSlotFrees()
    {
        var player = EmptyWorld();
        player.SetPosition(new Vector3(300, 0, 0));
        player.ShapeType = EShapeType.Triangle;
        // Two blocks of shape 1, each 2.5 units from the triangle, fill the first two attack
        // slots.
        Object.Instantiate(BlockPrefabs[1], new Vector3(302.5f, 0, 0), Quaternion.identity);
        Object.Instantiate(BlockPrefabs[1], new Vector3(300, 2.5f, 0), Quaternion.identity);
        Player.RunFor(0.6f);
        var slots = player.attack.attackDataList;
        var (gone, kept) = (slots[0].block, slots[1].block);
        // slots[1] is given a 5 s cooldown and then slots[0]'s block is moved away. After 1.1 s,
        // the kept block's cooldown, found by block rather than by index, must still be between
        // 3.5 and 5.
        slots[1].delay = 5f;
        gone.transform.position = new Vector3(400, 0, 0);
        Player.RunFor(1.1f);
        Assert.InRange(slots.Single(d => d.block == kept).delay, 3.5f, 5f);
    }
}
