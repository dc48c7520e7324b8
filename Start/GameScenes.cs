/*
 * Builds each scene in code. Register maps each scene name to a builder that creates that scene's
 * objects and wires their fields and button handlers, using the Build helpers and the shared
 * prefabs. Field lays out what the world and the tutorial both need. World adds the game manager
 * on top of it, and Game reuses World and adds the networked managers. The UI builders create
 * canvases whose buttons are named after the handlers they call, and hand each manager the
 * Selectables it enables and disables together.
 */
using System.Linq;
using FIX;
using FIX.Zendano;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Start.Build;
using static Start.Prefabs;

namespace Start
{
    /// <summary>
    /// The game's scenes: the world played on one machine (Single), the tutorial, the HUD over them
    /// (GameUI), the in-game menu (GameMenu) and the summary shown on death (GameSummary).
    /// </summary>
    static class GameScenes
    {
        public static void Register()
        {
            // World returns its manager, so it is wrapped in a lambda to be registered beside the
            // void builders.
            SceneManager.Register("Single", () => World());
            SceneManager.Register("Game", Game);
            SceneManager.Register("GameDebug", GameDebug);
            SceneManager.Register("Tutorial", Tutorial);
            SceneManager.Register("GameUI", GameUI);
            SceneManager.Register("GameMenu", GameMenu);
            SceneManager.Register("GameSummary", GameSummary);
        }

        // The field's camera, colours, particles, containers and HUD loader, which the world and the
        // tutorial share; objects that others look up in their Awake come first.
        static void Field()
        {
            // Placing the camera at camOffset, (0, 0, -20) from the origin, starts it at its
            // configured offset. The fade panel is parented to the camera so it moves with it.
            var camera = Add<Camera>("Main Camera");
            var cameraCtrl = camera.gameObject.AddComponent<CameraCtrl>();
            cameraCtrl.camOffset = new Vector3(0, 0, -20);
            camera.transform.position = cameraCtrl.camOffset;
            cameraCtrl.fadePanel = Add<SpriteRenderer>("FadePanel", camera.transform);

            var colors = Add<ColorChangerManager>("ColorChangerManager");
            // Indices 0, 1 and 2 of BlockPrefabs are taken as triangle, square and pentagon. World
            // and Tutorial pass the same array whole, so its order matters in all three places.
            colors.triangleBlock = BlockPrefabs[0].GetComponent<BaseBlock>();
            colors.squareBlock = BlockPrefabs[1].GetComponent<BaseBlock>();
            colors.pentagonBlock = BlockPrefabs[2].GetComponent<BaseBlock>();
            colors.basePlayer = PlayerPrefab.GetComponent<BasePlayer>();
            // Blank named materials.
            colors.sampleMarkerColorMaterial = new Material { name = "Marker" };
            colors.sampleTwinkleMaterial = new Material { name = "Twinkle" };

            Add<SpawnPool>("ParticlePool");
            Add<SpawnManager>("SpawnManager");
            Add<BlockContainer>("BlockContainer");
            Add<ItemContainer>("ItemContainer");
            Add<UILoader>("UILoader");
        }

        // The field and the manager that fills it.
        static BaseGameManager World()
        {
            Field();
            var game = Add<BaseGameManager>("GameManager");
            game.basePlayerPrefab = PlayerPrefab;
            game.aiBotPrefab = AIBotPrefab;
            game.arrBlockPrefab = BlockPrefabs;
            // ExperiencePointPrefab is used twice: as the second item prefab and on its own field.
            game.arrItemPrefab = new[] { HealthPackPrefab, ExperiencePointPrefab };
            game.itemExperiencePointPrefab = ExperiencePointPrefab;
            // The player mask and the AI bot mask are one shared value covering four layers.
            game.playerMask = game.aiBotMask = Mask("Player", "PlayerTriangle", "PlayerSquare", "PlayerPentagon");
            game.blockMask = Mask("Block");
            game.itemMask = Mask("Item");
            game.preAIBotSpawnCnt = 5;
            // The spawn point is a bare object at the origin; Game adds NetworkStartPosition to
            // this same object.
            game.playerSpawnPosition = Obj("PlayerSpawnPosition").transform;
            return game;
        }

        // The online game: the same world, with the server's networked managers and the place
        // where a joining player starts.
        static void Game()
        {
            var game = World();
            // NetworkGameManager and AsyncDataManager each get a NetworkIdentity first, on an
            // object of their own.
            var network = Add<NetworkIdentity>("NetworkGameManager").gameObject.AddComponent<NetworkGameManager>();
            network.baseGameManager = game;
            game.asyncDataManager = Add<NetworkIdentity>("AsyncDataManager").gameObject.AddComponent<AsyncDataManager>();
            game.playerSpawnPosition.gameObject.AddComponent<NetworkStartPosition>();
        }

        // The developer's debug actions, sent with the token to the server.
        static void GameDebug()
        {
            var canvas = Add<Canvas>("GameDebugCanvas").transform;
            var debug = Add<GameDebugContext>("GameDebugContext");
            debug.DevToken = Add<InputField>("DevToken", canvas);
            debug.Status = Add<Text>("Status", canvas);
            // The token field and every button go into Interactibles, so they are enabled and
            // disabled as one set.
            debug.Interactibles = new Selectable[] {
                debug.DevToken,
                Button("OnBtnCheckDevToken", debug.OnBtnCheckDevToken, canvas),
                Button("OnBtnKill", debug.OnBtnKill, canvas),
                Button("OnBtnHeal", debug.OnBtnHeal, canvas),
                Button("OnBtnLevelUP", debug.OnBtnLevelUP, canvas),
                Button("OnBtnMaxLevelUP", debug.OnBtnMaxLevelUP, canvas),
                Button("OnBtnClose", debug.OnBtnClose, canvas),
            };
        }

        // The tutorial: its player, bot and blocks are the game's, and each stage shows its panel.
        static void Tutorial()
        {
            Field();
            var canvas = Add<Canvas>("TutorialCanvas").transform;
            var tutorial = Add<TutorialManager>("TutorialManager");
            tutorial.tutorialPlayerPrefab = PlayerPrefab;
            tutorial.tutorialAiBotPrefab = AIBotPrefab;
            tutorial.arrTutorialBlockPrefab = BlockPrefabs;
            // The continue panel starts inactive, and so does each stage panel built below.
            tutorial.panelTutorialContinue = Obj("PanelTutorialContinue", canvas, false);
            tutorial.TouchToContinueText = Label<Text>("TouchToContinueText", tutorial.panelTutorialContinue.transform);
            var texts = new[] {
                "StartText", "JoystickText", "EatShapeText_0", "EatShapeText_1", "TakeDamageText_0", "TakeDamageText_1",
                "DrawText_0", "DrawText_1", "LevelUpText_0", "LevelUpText_1", "ShapeInfoText_0", "ShapeInfoText_1",
                "ShapeInfoText_2", "Boost_0", "Boost_1", "Boost_2", "EMP_0", "EMP_1", "EMP_2", "EMP_3", "ReplayInfoText", "CongratsText",
            };
            // One panel a text, in the order of the stages that show them.
            tutorial.arrPanelTutorial = texts.Select((name, i) =>
            {
                // There are 22 names, so the panels run from PanelTutorial0 to PanelTutorial21;
                // EMP_0, for example, sits on PanelTutorial16.
                var panel = Obj("PanelTutorial" + i, canvas, false);
                // Each name must be a public Text field of TutorialManager; otherwise GetField
                // returns null and the build throws.
                typeof(TutorialManager).GetField(name).SetValue(tutorial, Label<Text>(name, panel.transform));
                return panel;
            }).ToArray();
        }

        // The HUD: score rows, boost and experience bars, level, skill buttons and the menu button.
        static void GameUI()
        {
            var ui = Add<UIManager>("UIManager");
            var front = Add<Canvas>("FrontCanvas").transform;
            ui.panelFade = Add<Image>("PanelFade", front);

            // Two canvases, each with a CanvasGroup. MainCanvas holds the exit button, ranking,
            // minimap, targetters and the ping, FPS and version texts. FastChangeCanvas holds the
            // boost and experience bars, the danger image, the joystick and the skill buttons.
            ui.mainCanvas = Obj("MainCanvas");
            ui.mainCanvas.AddComponent<Canvas>();
            ui.mainCanvasGroup = ui.mainCanvas.AddComponent<CanvasGroup>();
            var main = ui.mainCanvas.transform;
            ui.fastChangeCanvas = Obj("FastChangeCanvas");
            ui.fastChangeCanvas.AddComponent<Canvas>();
            ui.fastChangeCanvasGroup = ui.fastChangeCanvas.AddComponent<CanvasGroup>();
            var fast = ui.fastChangeCanvas.transform;

            // btnSetting and BtnExit are the same button, which is wired to OnBtnExit.
            ui.btnSetting = ui.BtnExit = Button("OnBtnExit", ui.OnBtnExit, main);
            ui.PanelRank = Obj("PanelRank", main);
            // Builds six ranking rows, Score0 to Score5. Each row's own object carries its Image.
            // The name text is a legacy Text, while rank, level and score use TextMeshPro.
            ui.arrUIScore = Enumerable.Range(0, 6).Select(i =>
            {
                var row = Add<UIScoreControl>("Score" + i, ui.PanelRank.transform);
                row.PanelScore = row.gameObject.AddComponent<Image>();
                row.TextRank = Label<TextMeshProUGUI>("TextRank" + i, row);
                row.TextName = Label<Text>("TextName" + i, row);
                row.TextLevel = Label<TextMeshProUGUI>("TextLevel" + i, row);
                row.TextScore = Label<TextMeshProUGUI>("TextScore" + i, row);
                return row;
            }).ToArray();
            ui.textUserCnt = Add<TextMeshProUGUI>("TextUserCnt", ui.PanelRank.transform);
            ui.PanelMiniMap = Obj("PanelMiniMap", main);

            ui.PanelBoost = Obj("PanelBoost", fast);
            ui.SliderBoost = Bar("SliderBoost", ui.PanelBoost.transform);
            ui.textBoostState = Add<TextMeshProUGUI>("TextBoostState", ui.PanelBoost.transform);
            // The starting texts show boost off and level 1.
            ui.textBoostState.text = "OFF";
            ui.PanelExperience = Obj("PanelExperience", fast);
            ui.SliderExperience = Bar("SliderExperience", ui.PanelExperience.transform);
            ui.textLevel = Add<TextMeshProUGUI>("TextLevel", ui.PanelExperience.transform);
            ui.textLevel.text = "Lv. 1";

            // Blank named sprites.
            ui.sprTriangle = new Sprite { name = "Triangle" };
            ui.sprSquare = new Sprite { name = "Square" };
            ui.sprPentagon = new Sprite { name = "Pentagon" };
            ui.imgDanger = Add<Image>("ImgDanger", fast);
            // The danger image starts hidden.
            ui.imgDanger.enabled = false;
            // Builds three targetters. Each one's Marker child carries a UIRotator, and that
            // child's Image becomes the targetter's imgTargetter.
            ui.arrTargetter = Enumerable.Range(0, 3).Select(i =>
            {
                var targetter = Add<UITargetter>("Targetter" + i, main);
                var marker = Obj("Marker", targetter.transform);
                marker.AddComponent<UIRotator>();
                targetter.imgTargetter = marker.AddComponent<Image>();
                return targetter;
            }).ToArray();

            ui.touchJoystick = Add<ETCJoystick>("Joystick", fast);
            ui.btnBoost = Add<Button>("BtnBoost", fast);
            // The boost and EMP buttons also carry an EventTrigger, added here with no entries.
            ui.btnBoost.gameObject.AddComponent<EventTrigger>();
            ui.btnEMP = Add<Button>("BtnEMP", fast);
            ui.btnEMP.gameObject.AddComponent<EventTrigger>();
            ui.imgEMP = Label<Image>("ImgEMP", ui.btnEMP);

            ui.PingText = Add<Text>("PingText", main);
            ui.FpsText = Add<Text>("FpsText", main);
            // The FPS and version controls write into the same Text objects that the UIManager
            // holds.
            Add<FPSTextControl>("Fps").Text = ui.FpsText;
            ui.VersionText = Add<Text>("VersionText", main);
            Add<VersionTextControl>("Version").VersionText = ui.VersionText;
        }

        /// <summary>
        /// Builds a slider with a LerpValueInterpolator pointed at it, using a Duration of 0.3; the
        /// boost and experience bars are built this way.
        /// </summary>
        static Slider Bar(string name, Transform parent)
        {
            var slider = Add<Slider>(name, parent);
            var interpolator = slider.gameObject.AddComponent<LerpValueInterpolator>();
            interpolator.Slider = slider;
            interpolator.Duration = 0.3;
            return slider;
        }

        static void GameMenu()
        {
            var canvas = Add<Canvas>("GameMenuCanvas").transform;
            var menu = Add<GameMenuManager>("GameMenuManager");
            var close = Button("OnBtnClose", menu.OnBtnClose, canvas);
            var settings = Button("OnAppSettingsButton", menu.OnAppSettingsButton, canvas);
            var disconnect = Button("OnBtnDisconnect", menu.OnBtnDisconnect, canvas);
            menu.Interactibles = new Selectable[] { close, settings, disconnect };
            // The fade panel starts inactive and fully transparent.
            menu.panelFade = Add<Image>("PanelFade", canvas, false);
            menu.panelFade.color = Color.clear;
        }

        // The summary of the life that ended: its rows and counts, the countdown and the two ways on.
        static void GameSummary()
        {
            // These fields feed RewardManager.Start, which fills the three rows, sets
            // NewRecordIndicator and writes the eat, kill and killer texts.
            var canvas = Add<Canvas>("GameSummaryCanvas").transform;
            var reward = Add<RewardManager>("RewardManager");
            reward.BackgroundImage = Add<Image>("BackgroundImage", canvas);
            // Half-transparent black backdrop.
            reward.BackgroundImage.color = new Color(0, 0, 0, 0.5f);
            reward.GameOverPanel = Obj("GameOverPanel", canvas);
            var panel = reward.GameOverPanel.transform;
            reward.PlayTimeRow = Row("PlayTime", "Play time", panel);
            reward.ScoreRow = Row("Score", "Score", panel);
            reward.RecordRow = Row("Record", "Best", panel);
            reward.NewRecordIndicator = Obj("NewRecordIndicator", panel);
            Label<Text>("NewRecordText", reward.NewRecordIndicator.transform).text = "New record!";
            reward.EatText = Add<TextMeshProUGUI>("EatText", panel);
            reward.KillText = Add<TextMeshProUGUI>("KillText", panel);
            reward.KilledByText = Add<Text>("KilledByText", panel);
            reward.RespawnButton = Button("OnOK", reward.OnOK, panel);
            reward.DisconnectButton = Button("OnDisconnectButton", reward.OnDisconnectButton, panel);
            reward.ActiveCountdownText = Add<Text>("ActiveCountdownText", panel);
            // RewardManager.Start disables both buttons, and __activeCountdown enables them once
            // its count reaches zero.
            reward.Interactibles = new Selectable[] { reward.RespawnButton, reward.DisconnectButton };
        }

        /// <summary>
        /// For PlayTime this builds PlayTimeRow with PlayTimeHead and PlayTimeValue, and the
        /// heading text stays fixed. The emphasis colours are read from DataManager.C, so that must
        /// be readable when the scene builds. RewardManager.Start sets Emphasis only on RecordRow.
        /// </summary>
        static GameSummaryRowControl Row(string name, string head, Transform parent)
        {
            var row = Add<GameSummaryRowControl>(name + "Row", parent);
            row.RowImage = row.gameObject.AddComponent<Image>();
            row.HeadText = Label<TextMeshProUGUI>(name + "Head", row);
            row.HeadText.text = head;
            row.ValueText = Label<TextMeshProUGUI>(name + "Value", row);
            row.EmphasisRowColor = DataManager.C.UISummaryLocalPlayerRow;
            row.EmphasisTextColor = DataManager.C.UITextLocalPlayer;
            return row;
        }
    }
}
