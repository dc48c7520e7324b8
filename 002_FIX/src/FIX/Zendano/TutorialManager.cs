/*
 * Runs a scripted tutorial scene one stage after another. Awake spawns the local player and fills
 * the on-screen labels from the locale table. Start launches a coroutine that waits for the scene
 * loader, hides most of the match HUD and then plays every ETutorialStage in a fixed order through
 * CoShowTutorial. Each stage sets the player's shape and position, spawns blocks or an AI bot
 * through the two spawn helpers, shows panels from arrPanelTutorial and waits on a condition
 * before asking for a tap. Update feeds those waits through shared fields, and event handlers on
 * blocks, the player and its skill flip local flags that end a stage's wait.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FIX.Zendano
{
    /// <summary>
    /// Must sit in the tutorial scene with its prefabs, panels and Text fields assigned in the
    /// inspector; Awake writes to every Text field, so any label left unassigned throws there
    /// before the tutorial starts.
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no check, so if two managers exist the one whose Awake runs last wins;
        /// no shown code clears it when the object is destroyed.
        /// </summary>
        private static TutorialManager instance;
        public static TutorialManager Instance => instance;
        private void Awake()
        {
            instance = this;
            // The player is created at the origin with no rotation in Awake rather than Start, so
            // it exists before the tutorial coroutine and Update read it; because the field is
            // static it is also reachable from other scripts as TutorialManager.player.
            player = MonoBehaviour.Instantiate(tutorialPlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<BasePlayer>();
            player.isLocalPlayer = true;
            // Publishes the same player through DataManager.mainShapeObject, so code that reads
            // that field gets the tutorial player.
            DataManager.mainShapeObject = player;
            //우선 로캍 걸어놓자...
            TouchToContinueText.text = DataManager.Locale.IDS_scene_Tutorial_touchToContinue;
            // Each label is filled from DataManager.Locale only once, here; nothing in this class
            // refreshes them later.
            StartText.text = DataManager.Locale.IDS_scene_Tutorial_start;
            JoystickText.text = DataManager.Locale.IDS_scene_Tutorial_joystick;
            EatShapeText_0.text = DataManager.Locale.IDS_scene_Tutorial_eatShape_0;
            EatShapeText_1.text = DataManager.Locale.IDS_scene_Tutorial_eatShape_1;
            TakeDamageText_0.text = DataManager.Locale.IDS_scene_Tutorial_takeDamage_0;
            TakeDamageText_1.text = DataManager.Locale.IDS_scene_Tutorial_takeDamage_1;
            DrawText_0.text = DataManager.Locale.IDS_scene_Tutorial_draw_0;
            DrawText_1.text = DataManager.Locale.IDS_scene_Tutorial_draw_1;
            LevelUpText_0.text = DataManager.Locale.IDS_scene_Tutorial_levelUp_0;
            LevelUpText_1.text = DataManager.Locale.IDS_scene_Tutorial_levelUp_1;
            ShapeInfoText_0.text = DataManager.Locale.IDS_scene_Tutorial_shapeInfo_0;
            ShapeInfoText_1.text = DataManager.Locale.IDS_scene_Tutorial_shapeInfo_1;
            ShapeInfoText_2.text = DataManager.Locale.IDS_scene_Tutorial_shapeInfo_2;
            Boost_0.text = DataManager.Locale.IDS_scene_Tutorial_boost_0;
            Boost_1.text = DataManager.Locale.IDS_scene_Tutorial_boost_1;
            Boost_2.text = DataManager.Locale.IDS_scene_Tutorial_boost_2;
            EMP_0.text = DataManager.Locale.IDS_scene_Tutorial_emp_0;
            EMP_1.text = DataManager.Locale.IDS_scene_Tutorial_emp_1;
            EMP_2.text = DataManager.Locale.IDS_scene_Tutorial_emp_2;
            EMP_3.text = DataManager.Locale.IDS_scene_Tutorial_emp_3;
            ReplayInfoText.text = DataManager.Locale.IDS_scene_Tutorial_replayInfo;
            CongratsText.text = DataManager.Locale.IDS_scene_Tutorial_congrats;
        }
        private void Start()
        {
            // The whole tutorial is one coroutine owned by this component, so it stops if this
            // GameObject is deactivated or destroyed.
            StartCoroutine(CoBeginTutorial());
        }

        private void Update()
        {
            // GetMouseButtonDown is true only on the frame a press starts, so holding does not set
            // it again; the flag stays true until a stage clears it, which is why each tap wait is
            // normally preceded by a reset.
            if (Input.GetMouseButtonDown(0))
            {
                isTouchScreen = true;
            }
            //누르면 다음으로 넘어가게 해줘야함!
            switch (tutorialStage)
            {
                // Only stages 1, 7 and 8 need per-frame work; every other stage relies entirely on
                // the waits inside CoShowTutorial.
                case ETutorialStage.Tutorial_0_Start:
                    break;
                case ETutorialStage.Tutorial_1_Joystick:
                    // Counts only frames with a nonzero player direction, and the total need not
                    // be continuous: 1.2 s of movement, a pause, then 0.9 s more gives 2.1 s,
                    // which passes stage 1's check of more than 2.
                    if (player.Dir != Vector2.zero)
                    {
                        joystickMovingTime += Time.deltaTime;
                    }
                    break;
                case ETutorialStage.Tutorial_7_Boost:
                    // Shared round timer for stages 7 and 8; CoShowTutorial sets it to 0 just
                    // before releasing the bot, and a round ends once it exceeds 6. It keeps
                    // running between rounds, but only its value after each reset matters.
                    timer += Time.deltaTime;
                    break;
                case ETutorialStage.Tutorial_8_EMP:
                    timer += Time.deltaTime;
                    break;
            }
        }
        IEnumerator CoBeginTutorial()
        {
            // Waits for the loader's async operation to finish before looking up the UIManager;
            // FindObjectOfType returns null when no UILoader exists, and this line then throws.
            AsyncOperation loader = FindObjectOfType<UILoader>().loadAsync;
            yield return new WaitUntil(() => loader.isDone);
            // Cached in a field because every stage in CoShowTutorial toggles HUD parts through
            // it.
            uiManager = FindObjectOfType<UIManager>();
            // Hides the regular match HUD so each stage can turn back on only the controls it
            // teaches: the joystick, the experience bar, boost and EMP.
            uiManager.btnSetting.gameObject.SetActive(false);
            uiManager.PingText.gameObject.SetActive(false);
            uiManager.FpsText.gameObject.SetActive(false);
            uiManager.textUserCnt.gameObject.SetActive(false);
            uiManager.VersionText.gameObject.SetActive(false);
            uiManager.PanelMiniMap.SetActive(false);
            uiManager.PanelRank.SetActive(false);
            uiManager.PanelBoost.SetActive(false);
            uiManager.touchJoystick.gameObject.SetActive(false);
            uiManager.PanelExperience.SetActive(false);
            uiManager.btnEMP.gameObject.SetActive(false);
            uiManager.btnBoost.gameObject.SetActive(false);
            // The player starts as a Triangle in Prepare and stays in Prepare through the 1.5 s
            // delay and the start stage.
            player.ShapeType = EShapeType.Triangle;
            player.PlayerState = EPlayerState.Prepare;
            yield return new WaitForSeconds(1.5f);
            uiManager.btnSetting.gameObject.SetActive(true);
            // Each stage is awaited with yield return StartCoroutine, so the next starts only
            // after the previous one finishes, including its final tap wait and panel sweep;
            // changing the order of these lines changes the order of the tutorial.
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_0_Start));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_1_Joystick));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_2_EatShape));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_3_TakeDamage));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_4_Draw));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_5_LevelUp));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_6_ShapeInfo));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_7_Boost));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_8_EMP));
            yield return StartCoroutine(CoShowTutorial(ETutorialStage.Tutorial_End));
        }

        private IEnumerator CoShowTutorial(ETutorialStage tutorialStage)
        {
            // Read by the retry loops of stages 7 and 8; the death handlers added there capture
            // this local, so each call of this method has its own copy.
            bool isRestart = false;
            // Cleared on entry so a tap from the previous stage cannot pass this stage's first tap
            // wait.
            isTouchScreen = false;
            // Storing the stage lets Update choose which counter to advance.
            this.tutorialStage = tutorialStage;
            switch (tutorialStage)
            {
                //우선 시작 & 조이스틱......
                case ETutorialStage.Tutorial_0_Start:
                    // Stage 0 only shows the start panel and waits for a tap; the panel stays on
                    // until the sweep at the end of this method.
                    player.PlayerState = EPlayerState.Prepare;
                    arrPanelTutorial[(int)ETutorialPanel.Panel_0_Start].SetActive(true);
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    break;
                case ETutorialStage.Tutorial_1_Joystick:
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    player.PlayerState = EPlayerState.Prepare;
                    // Reset so only movement made during this stage counts toward the 2 s goal.
                    joystickMovingTime = 0;
                    arrPanelTutorial[(int)ETutorialPanel.Panel_1_Joystick].SetActive(true);
                    // The player goes from Prepare to Idle only after the joystick panel is shown;
                    // the wait below then needs more than 2 s of accumulated movement, counted in
                    // Update.
                    player.PlayerState = EPlayerState.Idle;
                    yield return new WaitUntil(() => joystickMovingTime > 2);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_1_Joystick].SetActive(false);
                    uiManager.touchJoystick.gameObject.SetActive(false);
                    // Pauses 1 s between hiding the joystick panel and showing the continue
                    // prompt.
                    yield return new WaitForSeconds(1.0f);
                    // The joystick's touches set the flag too, so it is cleared for a new tap.
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    break;
                case ETutorialStage.Tutorial_2_EatShape:
                    // Set by the block's EventDead handler; the lambda keeps this local alive
                    // across the yields below.
                    bool isDead = false;
                    BaseBlock spawnEatBlock = null;
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    uiManager.PanelExperience.SetActive(true);
                    player.ShapeType = EShapeType.Triangle;
                    player.PlayerState = EPlayerState.Prepare;
                    // Puts the player at y 2 with its own z, and a Midium Square block at y -2 and
                    // z -0.5 directly below it.
                    player.SetPosition(new Vector3(0,2,player.transform.position.z));
                    spawnEatBlock = SpawnTutorialBlock(new Vector3(0, -2, -0.5f), EShapeType.Square, EScaleType.Midium);
                    // Any death of this block ends the wait, whatever its cause; the handler
                    // ignores its argument.
                    spawnEatBlock.EventDead += (player) => {
                        isDead = true;
                    };
                    yield return new WaitForSeconds(0.8f);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_2_0_EatShape].SetActive(true);
                    player.PlayerState = EPlayerState.Idle;
                    yield return new WaitUntil(() => isDead);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_2_0_EatShape].SetActive(false);
                    // The follow-up panel is shown but not hidden in this case; the closing sweep
                    // turns it off after the tap.
                    arrPanelTutorial[(int)ETutorialPanel.Panel_2_1_EatShape].SetActive(true);
                    yield return new WaitForSeconds(1.0f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    break;
                    //데미지 입기 추가
                case ETutorialStage.Tutorial_3_TakeDamage:
                    bool damageBlockDead = false;
                    BaseBlock spawnDamageBlock = null;
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    uiManager.PanelExperience.SetActive(true);
                    // Same layout as stage 2 with the shapes swapped: the player is a Square and
                    // the block a Triangle, and the stage again ends when that block dies.
                    player.ShapeType = EShapeType.Square;
                    player.PlayerState = EPlayerState.Prepare;
                    player.SetPosition(new Vector3(0, 2, player.transform.position.z));
                    spawnDamageBlock = SpawnTutorialBlock(new Vector3(0, -2, -0.5f), EShapeType.Triangle, EScaleType.Midium);
                    spawnDamageBlock.EventDead += (player) => {
                        damageBlockDead = true;
                    };
                    yield return new WaitForSeconds(0.8f);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_3_0_TakeDamage].SetActive(true);
                    player.PlayerState = EPlayerState.Idle;
                    yield return new WaitUntil(() => damageBlockDead);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_3_0_TakeDamage].SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_3_1_TakeDamage].SetActive(true);
                    yield return new WaitForSeconds(1.0f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    break;
                    //드로우 추가
                case ETutorialStage.Tutorial_4_Draw:
                    bool isContactBlock = false;
                    BaseBlock spawnDrawBlock = null;
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    uiManager.PanelExperience.SetActive(true);
                    // Player and block are both Pentagons, and the stage ends on the block's
                    // EventCollisionBlock instead of on a death.
                    player.ShapeType = EShapeType.Pentagon;
                    player.PlayerState = EPlayerState.Prepare;
                    player.SetPosition(new Vector3(0, 2, player.transform.position.z));
                    spawnDrawBlock = SpawnTutorialBlock(new Vector3(0, -2, -0.5f), EShapeType.Pentagon, EScaleType.Midium);
                    spawnDrawBlock.EventCollisionBlock += (player) => {
                        isContactBlock = true;
                    };
                    yield return new WaitForSeconds(0.8f);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_4_0_Draw].SetActive(true);
                    player.PlayerState = EPlayerState.Idle;
                    yield return new WaitUntil(() => isContactBlock);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_4_0_Draw].SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_4_1_Draw].SetActive(true);
                    yield return new WaitForSeconds(1.0f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    // Removes the Pentagon block only after the tap, by calling Dead with a null
                    // argument.
                    spawnDrawBlock.Dead(null);
                    break;
                case ETutorialStage.Tutorial_5_LevelUp:
                    List<BaseBlock> spawnLevelUpBlock = new List<BaseBlock>();
                    bool isLevelUp = false;
                    // The joystick stays off during the 1.5 s intro below and is turned on again
                    // together with Idle.
                    uiManager.touchJoystick.gameObject.SetActive(false);
                    uiManager.PanelExperience.SetActive(true);
                    // Both the slider and player.experience.Exp are zeroed so the level-up has to
                    // be earned inside this stage.
                    uiManager.SliderExperience.value = 0;
                    player.experience.Exp = 0;
                    player.PlayerState = EPlayerState.Prepare;
                    player.ShapeType = EShapeType.Triangle;
                    // Player at the origin with a row of Squares to its right: Small at x 2,
                    // Midium at x 4, Large at x 6.7.
                    player.SetPosition(new Vector3(0, 0, player.transform.position.z));

                    spawnLevelUpBlock.Add(SpawnTutorialBlock(new Vector3(2f, 0, -0.5f), EShapeType.Square, EScaleType.Small));
                    spawnLevelUpBlock.Add(SpawnTutorialBlock(new Vector3(4f, 0, -0.5f), EShapeType.Square, EScaleType.Midium));
                    spawnLevelUpBlock.Add(SpawnTutorialBlock(new Vector3(6.7f, 0, -0.5f), EShapeType.Square, EScaleType.Large));
                    arrPanelTutorial[(int)ETutorialPanel.Panel_5_0_LevelUp].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    player.PlayerState = EPlayerState.Idle;
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    // Kept in a local so the same delegate can be removed after the stage; its int
                    // argument is ignored.
                    System.Action<int> onLevelUp = (n) =>
                    {
                        isLevelUp = true;
                    };
                    player.experience.EventLevelUp += onLevelUp;
                    yield return new WaitUntil(() => isLevelUp);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_5_0_LevelUp].SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_5_1_LevelUp].SetActive(true);
                    yield return new WaitForSeconds(0.8f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    // Unsubscribed after the tap so later level-ups no longer reach this stage's
                    // flag.
                    player.experience.EventLevelUp -= onLevelUp;
                    // Dead(null) is called on each block spawned in this stage, then the list is
                    // emptied.
                    for(int i = 0; i < spawnLevelUpBlock.Count; i++)
                    {
                        spawnLevelUpBlock[i].Dead(null);
                    }
                    spawnLevelUpBlock.Clear();
                    // The experience bar is hidden before the shape-info stage.
                    uiManager.PanelExperience.SetActive(false);
                    break;
                case ETutorialStage.Tutorial_6_ShapeInfo:
                    // One list serves three rounds; each round spawns two Midium blocks at x -1.5
                    // and x 1.5 with y -1.5, shows its panel, waits 1.5 s and a tap, then kills
                    // both blocks and clears the list.
                    List<BaseBlock> spawnShapeInfoBlock = new List<BaseBlock>();
                    uiManager.touchJoystick.gameObject.SetActive(false);
                    uiManager.PanelExperience.SetActive(false);
                    // The player stays in Prepare for the whole stage and is not set to Idle in
                    // this case; only its shape changes between rounds.
                    player.PlayerState = EPlayerState.Prepare;
                    player.ShapeType = EShapeType.Triangle;
                    player.SetPosition(new Vector3(0, 1.5f, player.transform.position.z));
                    yield return new WaitForSeconds(0.2f);
                    // Round one: a Triangle player with a Square and a Pentagon block.
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(-1.5f, -1.5f, -0.5f), EShapeType.Square, EScaleType.Midium));
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(1.5f, -1.5f, -0.5f), EShapeType.Pentagon, EScaleType.Midium));
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_0_ShapeInfo].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_0_ShapeInfo].SetActive(false);
                    for (int i = 0; i < spawnShapeInfoBlock.Count; i++)
                    {
                        spawnShapeInfoBlock[i].Dead(null);
                    }
                    spawnShapeInfoBlock.Clear();
                    //스퀘어 상태로 가서 파이브랑 만나면 크기 재고 트라이앵글이랑 만나면 크기를 재서 알려줌
                    player.ShapeType = EShapeType.Square;
                    // Round two: a Square player with a Pentagon and a Triangle block.
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(-1.5f, -1.5f, -0.5f), EShapeType.Pentagon, EScaleType.Midium));
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(1.5f, -1.5f, -0.5f), EShapeType.Triangle, EScaleType.Midium));
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_1_ShapeInfo].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_1_ShapeInfo].SetActive(false);
                    for (int i = 0; i < spawnShapeInfoBlock.Count; i++)
                    {
                        spawnShapeInfoBlock[i].Dead(null);
                    }
                    spawnShapeInfoBlock.Clear();
                    //펜타곤~ 스쿼어, 트라이앵글
                    player.ShapeType = EShapeType.Pentagon;
                    // Round three: a Pentagon player with a Triangle and a Square block.
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(-1.5f, -1.5f, -0.5f), EShapeType.Triangle, EScaleType.Midium));
                    spawnShapeInfoBlock.Add(SpawnTutorialBlock(new Vector3(1.5f, -1.5f, -0.5f), EShapeType.Square, EScaleType.Midium));
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_2_ShapeInfo].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_6_2_ShapeInfo].SetActive(false);
                    for (int i = 0; i < spawnShapeInfoBlock.Count; i++)
                    {
                        spawnShapeInfoBlock[i].Dead(null);
                    }
                    spawnShapeInfoBlock.Clear();
                    break;
                case ETutorialStage.Tutorial_7_Boost:
                    isRestart = false;
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    uiManager.PanelExperience.SetActive(true);
                    uiManager.PanelBoost.SetActive(true);
                    uiManager.btnBoost.gameObject.SetActive(true);
                    // Subscribed once, before the loop, so a death in any round sets isRestart;
                    // the top of the next pass clears it again.
                    player.EventDead += (block) => {
                        isRestart = true;
                    };
                    do
                    {
                        isRestart = false;
                        isTouchScreen = false;
                        // Each pass restores the player with Respawned, Init and Heal(1, 1) in
                        // this order, then places it at y 1.5 as a Triangle.
                        player.Respawned();
                        player.Init();
                        player.Heal(1, 1);
                        player.PlayerState = EPlayerState.Prepare;
                        player.ShapeType = EShapeType.Triangle;
                        player.SetPosition(new Vector3(0, 1.5f, player.transform.position.z));
                        // The helper spawns the bot as a Triangle and it is switched to Pentagon
                        // right after; it targets the player with a watch radius of 20.
                        BaseAIBot boostBot = SpawnTutorialAiBot(new Vector3(0f, -2.5f, 0f), EShapeType.Triangle);
                        boostBot.targetBlock = player;
                        boostBot.watchRadius = 20;
                        boostBot.ShapeType = EShapeType.Pentagon;
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_0_Boost].SetActive(true);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_1_Boost].SetActive(true);
                        yield return new WaitForSeconds(1.5f);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_2_Boost].SetActive(true);
                        yield return new WaitForSeconds(0.5f);
                        // isTouchScreen is cleared at the start of every pass, so the tap that
                        // ended a lost round does not start the next round's bot.
                        panelTutorialContinue.SetActive(true);
                        yield return new WaitUntil(() => isTouchScreen);
                        panelTutorialContinue.SetActive(false);
                        timer = 0;
                        player.PlayerState = EPlayerState.Idle;
                        // The bot enters Boost only after the tap, and the round ends when the
                        // timer passes 6 or the player dies. Example: a death at 3.2 s sets
                        // isRestart, and after the tap and the 1 s pause the loop repeats with a
                        // new bot.
                        boostBot.PlayerState = EPlayerState.Boost;
                        yield return new WaitUntil(() => timer > 6 || isRestart);
                        // The bot gets Dead(null) and its GameObject is destroyed 0.5 s later, so
                        // a finished pass leaves no bot behind.
                        boostBot.Dead(null);
                        Destroy(boostBot.gameObject, 0.5f);
                        isTouchScreen = false;
                        panelTutorialContinue.SetActive(true);
                        yield return new WaitUntil(() => isTouchScreen);
                        panelTutorialContinue.SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_0_Boost].SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_1_Boost].SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_7_2_Boost].SetActive(false);
                        yield return new WaitForSeconds(1.0f);
                    } while (isRestart);
                    // Reached after a round without a death; isTouchScreen is still set from that
                    // round's last tap, so this prompt does not hold for a new tap.
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    break;
                case ETutorialStage.Tutorial_8_EMP:
                    bool isUseEMP = false;
                    isRestart = false;
                    // Boost controls are hidden and the EMP button shown, while the joystick and
                    // experience bar stay on.
                    uiManager.PanelBoost.SetActive(false);
                    uiManager.btnBoost.gameObject.SetActive(false);
                    uiManager.touchJoystick.gameObject.SetActive(true);
                    uiManager.PanelExperience.SetActive(true);
                    uiManager.btnEMP.gameObject.SetActive(true);
                    // Sets this stage's isRestart on player death, which drives the retry loop
                    // below.
                    player.EventDead += (block) =>
                    {
                        isRestart = true;
                    };
                    // Each skill activation shows the third EMP panel and sets isUseEMP, and the
                    // first one ends the practice phase; the handler stays attached, so
                    // activations during the rounds show that panel again until the closing sweep.
                    player.skill.EventActivateSkill += () =>
                    {
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_2_EMP].SetActive(true);
                        isUseEMP = true;
                    };
                    player.PlayerState = EPlayerState.Prepare;
                    player.ShapeType = EShapeType.Triangle;
                    player.SetPosition(new Vector3(0, 1.5f, player.transform.position.z));
                    // Practice phase: no bot is spawned, the player is Idle at y 1.5 and must
                    // activate the skill once.
                    player.PlayerState = EPlayerState.Idle;
                    arrPanelTutorial[(int)ETutorialPanel.Panel_8_0_EMP].SetActive(true);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_8_1_EMP].SetActive(true);
                    yield return new WaitUntil(() => isUseEMP);
                    // Waits a fixed 6 s after the first activation before hiding that panel and
                    // starting the rounds.
                    yield return new WaitForSeconds(6.0f);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_8_2_EMP].SetActive(false);
                    player.skill.skillCooltime = 2;
                    do
                    {
                        isRestart = false;
                        player.Respawned();
                        player.Init();
                        player.Heal(1, 1);
                        // Set again on each pass after Init, so every round starts with a cooldown
                        // of 2 whatever Init does to the skill.
                        player.skill.skillCooltime = 2;
                        player.PlayerState = EPlayerState.Prepare;
                        player.ShapeType = EShapeType.Triangle;
                        player.SetPosition(new Vector3(0, 1.5f, player.transform.position.z));
                        // Same bot setup as the boost stage: a Triangle from the helper switched
                        // to Pentagon, targeting the player within radius 20.
                        BaseAIBot empBot = SpawnTutorialAiBot(new Vector3(0f, -2.5f, 0f), EShapeType.Triangle);
                        empBot.targetBlock = player;
                        empBot.watchRadius = 20;
                        empBot.ShapeType = EShapeType.Pentagon;
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_0_EMP].SetActive(true);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_1_EMP].SetActive(true);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_3_EMP].SetActive(true);
                        yield return new WaitForSeconds(1.0f);
                        isTouchScreen = false;
                        panelTutorialContinue.SetActive(true);
                        yield return new WaitUntil(() => isTouchScreen);
                        panelTutorialContinue.SetActive(false);
                        timer = 0;
                        player.PlayerState = EPlayerState.Idle;
                        empBot.PlayerState = EPlayerState.Boost;
                        // The round ends after more than 6 s or on the player's death; a death
                        // makes the loop run again after the tap and the 1 s pause.
                        yield return new WaitUntil(() => timer > 6 || isRestart);
                        empBot.Dead(null);
                        Destroy(empBot.gameObject, 0.5f);
                        isTouchScreen = false;
                        panelTutorialContinue.SetActive(true);
                        yield return new WaitUntil(() => isTouchScreen);
                        panelTutorialContinue.SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_0_EMP].SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_1_EMP].SetActive(false);
                        arrPanelTutorial[(int)ETutorialPanel.Panel_8_3_EMP].SetActive(false);
                        yield return new WaitForSeconds(1.0f);
                    } while (isRestart);
                    break;
                case ETutorialStage.Tutorial_End:
                    arrPanelTutorial[(int)ETutorialPanel.Panel_End_0].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    arrPanelTutorial[(int)ETutorialPanel.Panel_End_1].SetActive(true);
                    yield return new WaitForSeconds(1.5f);
                    isTouchScreen = false;
                    panelTutorialContinue.SetActive(true);
                    yield return new WaitUntil(() => isTouchScreen);
                    panelTutorialContinue.SetActive(false);
                    // Starts loading Main without waiting for it; this method goes on to its final
                    // wait and sweep while the scene loads.
                    SceneManager.LoadSceneAsync("Main");
                    break;
                default:
                    break;
            }
            // Every stage case above ends right after a tap wait, so the flag is already set here
            // and this wait does not hold for a new tap.
            yield return new WaitUntil(() => isTouchScreen);
            // Turns off any tutorial panel a case left on, such as the start, follow-up and end
            // panels; each array entry must be assigned or this loop throws.
            for (int i = 0; i < arrPanelTutorial.Length; i++)
            {
                if (arrPanelTutorial[i].activeSelf)
                {
                    arrPanelTutorial[i].SetActive(false);
                }
            }
        }
        /// <summary>
        /// Static, so the count starts at 1000 and keeps growing across scene loads within the same
        /// process.
        /// </summary>
        static int currentBattleCode = 1000;
        /// <summary>
        /// Static, so it is shared by every instance and reassigned by each Awake.
        /// </summary>
        public static BasePlayer player;
        public GameObject tutorialPlayerPrefab;
        public GameObject tutorialAiBotPrefab;
        /// <summary>
        /// Indexed by (int)EShapeType in SpawnTutorialBlock, so the entries must follow that enum's
        /// order.
        /// </summary>
        public GameObject[] arrTutorialBlockPrefab;
        public List<BaseBlock> tutorialBlockList = new List<BaseBlock>();

        public Text TouchToContinueText;
        public Text StartText;
        public Text JoystickText;
        public Text EatShapeText_0;
        public Text EatShapeText_1;
        public Text TakeDamageText_0;
        public Text TakeDamageText_1;
        public Text DrawText_0;
        public Text DrawText_1;
        public Text LevelUpText_0;
        public Text LevelUpText_1;
        public Text ShapeInfoText_0;
        public Text ShapeInfoText_1;
        public Text ShapeInfoText_2;
        public Text Boost_0;
        public Text Boost_1;
        public Text Boost_2;
        public Text EMP_0;
        public Text EMP_1;
        public Text EMP_2;
        public Text EMP_3;
        public Text ReplayInfoText;
        public Text CongratsText;
        private UIManager uiManager;
        public GameObject panelTutorialContinue;
        /// <summary>
        /// Indexed by (int)ETutorialPanel in every stage, so the inspector order must match that
        /// enum.
        /// </summary>
        public GameObject[] arrPanelTutorial;
        /// <summary>
        /// Starts at None, which no Update case handles, until CoShowTutorial sets the first stage.
        /// </summary>
        public ETutorialStage tutorialStage = ETutorialStage.None;
        /// <summary>
        /// Advanced by Update only in stages 7 and 8 and reset before each bot round.
        /// </summary>
        private float timer;
        /// <summary>
        /// Set by Update on any press of the primary button and cleared by stages before each tap
        /// wait.
        /// </summary>
        private bool isTouchScreen = false;
        /// <summary>
        /// Seconds of nonzero movement during stage 1; public, so it can be watched in the
        /// inspector.
        /// </summary>
        public float joystickMovingTime;
        /// <summary>
        /// Post-increment: returns the current code and then advances it, so the first call returns
        /// 1000 and the second 1001.
        /// </summary>
        public int GetBattleCode()
        {
            return currentBattleCode++;
        }

        public BaseAIBot SpawnTutorialAiBot(Vector3 spawnPosition, EShapeType shapeType)
        {
            // Instantiates the bot prefab with no rotation; if the prefab has no BaseAIBot
            // component GetComponent returns null and the next line throws.
            BaseAIBot newAI = MonoBehaviour.Instantiate(tutorialAiBotPrefab, spawnPosition, Quaternion.identity).GetComponent<BaseAIBot>();
            newAI.ShapeType = shapeType;
            // The bot's scale is always Normal, unlike blocks, whose scale the caller chooses.
            newAI.ScaleType = EScaleType.Normal;
            return newAI;
        }

        public BaseBlock SpawnTutorialBlock(Vector3 spawnPosition, EShapeType shapeType, EScaleType scaleType = EScaleType.Midium)
        {
            // For example, a Square block uses arrTutorialBlockPrefab[(int)EShapeType.Square]; a
            // shape value beyond the array's end throws IndexOutOfRangeException.
            BaseBlock newBlock = MonoBehaviour.Instantiate(arrTutorialBlockPrefab[(int)shapeType], spawnPosition, Quaternion.identity).GetComponent<BaseBlock>();
            // The scale defaults to Midium when the caller gives none.
            newBlock.ScaleType = scaleType;
            return newBlock;
        }
    }
}
