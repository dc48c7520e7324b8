/*
 * Maps each scene name to a builder that creates that scene's objects and fills its manager
 * component's fields, so the manager finds its texts, buttons and prefabs already set. Register
 * ties seven names to builders here, builds the prefabs, and then calls GameScenes.Register. Start
 * and TestStart share one builder and differ only by a flag. Each Button call is named after the
 * handler it is given, and each scene's Interactibles array holds the Selectables listed with it.
 */
using System.Linq;
using FIX.Zendano;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Start.Build;

namespace Start
{
    /// <summary>
    /// The scene list and each scene's setup: the objects, components and references its scripts
    /// read, with each button wired to the handler its script offers.
    /// </summary>
    static class Scenes
    {
        /// <summary>
        /// Program boots at List[0], so Main must stay first; the network manager's online scene,
        /// Game, is also named here.
        /// </summary>
        public static readonly string[] List = {
            "Main", "Start", "TestStart", "EUUserConsent", "ServiceRegionSelector", "Settings", "Help",
            "Tutorial", "Single", "Game", "GameUI", "GameMenu", "GameDebug", "GameSummary",
        };

        public static void Register()
        {
            SceneManager.Register("Main", MainScene);
            // Both menus use the one builder; only TestStart passes true and so gets the
            // direct-connection fields.
            SceneManager.Register("Start", () => StartMenu(false));
            SceneManager.Register("TestStart", () => StartMenu(true));
            SceneManager.Register("EUUserConsent", Consent);
            SceneManager.Register("ServiceRegionSelector", RegionSelector);
            SceneManager.Register("Settings", Settings);
            SceneManager.Register("Help", Help);
            // StartMenu reads Prefabs.PlayerPrefab, which stays null until this call has built the
            // prefabs.
            Prefabs.Register();
            GameScenes.Register();
        }

        // The personalised-ads question, over the scene that opened it.
        static void Consent()
        {
            // The canvas and the manager are separate top-level objects; the texts and buttons
            // hang under the canvas.
            var canvas = Add<Canvas>("ConsentCanvas").transform;
            var consent = Add<EUUserConsentSceneManager>("EUUserConsentSceneManager");
            consent.TitleText = Add<Text>("TitleText", canvas);
            consent.BanterText = Add<Text>("BanterText", canvas);
            consent.QuestionText = Add<Text>("QuestionText", canvas);
            consent.BodyText = Add<Text>("BodyText", canvas);
            // The handler goes in as a method group, so the button calls the manager's own method,
            // and the button's label is added under the button by Label.
            var learnMore = Button("OnLearnMoreButton", consent.OnLearnMoreButton, canvas);
            consent.LearnMoreButtonText = Label<Text>("LearnMoreButtonText", learnMore);
            var yes = Button("OnYesButton", consent.OnYesButton, canvas);
            consent.YesButtonText = Label<Text>("YesButtonText", yes);
            var no = Button("OnNoButton", consent.OnNoButton, canvas);
            consent.NoButtonText = Label<Text>("NoButtonText", no);
            // Interactibles lists the three buttons in the order they were built.
            consent.Interactibles = new Selectable[] { learnMore, yes, no };
        }

        static void RegionSelector()
        {
            var canvas = Add<Canvas>("RegionCanvas").transform;
            var selector = Add<ServiceRegionSelectorManager>("ServiceRegionSelectorManager");
            selector.TitleText = Add<Text>("TitleText", canvas);
            // The dropdown is kept in Interactibles with both buttons below.
            selector.RegionDropdown = Add<Dropdown>("RegionDropdown", canvas);
            selector.AutoDetectButton = Button("OnAutoDetect", selector.OnAutoDetect, canvas);
            selector.AutodetectButtonText = Label<Text>("AutodetectButtonText", selector.AutoDetectButton);
            selector.OKButton = Button("OnOk", selector.OnOk, canvas);
            selector.OKButtonText = Label<Text>("OKButtonText", selector.OKButton);
            // Only the image's GameObject is kept, because the manager stores ProgressImage as a
            // GameObject.
            selector.ProgressImage = Add<Image>("ProgressImage", canvas, false).gameObject;
            selector.ErrorMessage = Add<Text>("ErrorMessage", canvas);
            selector.Interactibles = new Selectable[] { selector.RegionDropdown, selector.AutoDetectButton, selector.OKButton };
        }

        // Volumes preview as the sliders move; every value is saved on OK.
        static void Settings()
        {
            var canvas = Add<Canvas>("SettingsCanvas").transform;
            var settings = Add<SettingsSceneManager>("SettingsSceneManager");
            settings.OutputText = Add<Text>("OutputText", canvas);
            settings.MasterText = Add<Text>("MasterText", canvas);
            settings.MasterSlider = Add<Slider>("MasterSlider", canvas);
            // The listener drops the slider's value v; the handler is called with no argument.
            settings.MasterSlider.onValueChanged.AddListener(v => settings.OnMasterVolumeChanged());
            settings.SFXText = Add<Text>("SFXText", canvas);
            settings.SFXSlider = Add<Slider>("SFXSlider", canvas);
            settings.SFXSlider.onValueChanged.AddListener(v => settings.OnSFXVolumeChanged());
            settings.BGMText = Add<Text>("BGMText", canvas);
            settings.BGMSlider = Add<Slider>("BGMSlider", canvas);
            settings.BGMSlider.onValueChanged.AddListener(v => settings.OnBGMVolumeChanged());
            // Unlike the volume sliders and the ads toggle, the vibration and problem-report
            // toggles get no listener.
            settings.VibrationToggle = Add<Toggle>("VibrationToggle", canvas);
            settings.VibrationToggleText = Label<Text>("VibrationToggleText", settings.VibrationToggle);
            settings.PrivacyText = Add<Text>("PrivacyText", canvas);
            settings.PersonalizedAdsToggle = Add<Toggle>("PersonalizedAdsToggle", canvas);
            // The listener ignores the new toggle state and only calls the handler.
            settings.PersonalizedAdsToggle.onValueChanged.AddListener(v => settings.OnPersonalizedAdsToggle());
            settings.PersonalizedAdsButtonText = Label<Text>("PersonalizedAdsButtonText", settings.PersonalizedAdsToggle);
            settings.ProblemReportToggle = Add<Toggle>("ProblemReportToggle", canvas);
            settings.ProblemReportToggleText = Label<Text>("ProblemReportToggleText", settings.ProblemReportToggle);
            var ok = Button("OnOK", settings.OnOK, canvas);
            settings.OKButtonText = Label<Text>("OKButtonText", ok);
            // Seven controls: three sliders, three toggles and OK.
            settings.Interactibles = new Selectable[] {
                settings.MasterSlider, settings.SFXSlider, settings.BGMSlider, settings.VibrationToggle,
                settings.PersonalizedAdsToggle, settings.ProblemReportToggle, ok,
            };
        }

        static void Help()
        {
            var canvas = Add<Canvas>("HelpCanvas").transform;
            var help = Add<HelpSceneManager>("HelpSceneManager");
            help.TitleText = Add<Text>("TitleText", canvas);
            var tutorial = Button("OnTutorialButton", help.OnTutorialButton, canvas);
            help.TutorialButtonText = Label<Text>("TutorialButtonText", tutorial);
            var feedback = Button("OnSendFeedbackButton", help.OnSendFeedbackButton, canvas);
            help.SendFeedbackButtonText = Label<Text>("SendFeedbackButtonText", feedback);
            var privacy = Button("OnPrivacyPolicyButton", help.OnPrivacyPolicyButton, canvas);
            help.PrivacyPolicyButtonText = Label<Text>("PrivacyPolicyButtonText", privacy);
            var ok = Button("OnOK", help.OnOK, canvas);
            help.OKButtonText = Label<Text>("OKButtonText", ok);
            help.Interactibles = new Selectable[] { tutorial, feedback, privacy, ok };
        }

        // The boot router, and the sound and ad managers that keep themselves across scenes.
        static void MainScene()
        {
            var router = Add<MainSceneManager>("MainSceneManager");
            // A null parent leaves the image at the top level rather than under a canvas.
            router.InProgressImage = Add<Image>("InProgressImage", null, false).gameObject;

            var sound = Obj("SoundManager");
            // The mixer and its three groups exist only as named objects assigned to the manager's
            // fields.
            var mixer = new AudioMixer { name = "MainMixer" };
            var manager = sound.AddComponent<SoundManager>();
            manager.MainMixer = mixer;
            manager.MasterMixerGroup = new AudioMixerGroup { name = "Master" };
            manager.SFXMixerGroup = new AudioMixerGroup { name = "SFX" };
            manager.BGMMixerGroup = new AudioMixerGroup { name = "BGM" };
            // Assets.Register runs before Scenes.Register in Program, so ClipMap is filled by the
            // time this scene is built.
            manager.ClipMap = Assets.ClipMap;

            Add<AdManager>("AdManager");
        }

        // The start menu; TestStart adds the direct address, port and server fields.
        static void StartMenu(bool test)
        {
            var canvas = Add<Canvas>("Canvas").transform;
            var menu = Add<StartSceneManager>("StartSceneManager");
            menu.imgBG = Add<Image>("BG", canvas);
            menu.UserNameText = Add<TextMeshProUGUI>("UserNameText", canvas);
            menu.UserName = Add<InputField>("UserName", canvas);
            menu.UserNamePlaceholderText = Label<Text>("UserNamePlaceholderText", menu.UserName);
            var connect = Button("OnBtnConnect", menu.OnBtnConnect, canvas);
            menu.ConnectButtonText = Label<TextMeshProUGUI>("ConnectButtonText", connect);
            var single = Button("OnBtnSingle", menu.OnBtnSingle, canvas);
            var tutorial = Button("OnBtnTutorial", menu.OnBtnTutorial, canvas);
            // The manager keeps the tutorial button's GameObject rather than the button.
            menu.Tutorial = tutorial.gameObject;
            var region = Button("OnRegionButton", menu.OnRegionButton, canvas);
            menu.RegionImage = Label<Image>("RegionImage", region);
            var help = Button("OnHelpButton", menu.OnHelpButton, canvas);
            var settings = Button("OnAppSettings", menu.OnAppSettings, canvas);
            // The scene-switch button is neither stored nor listed in Interactibles.
            Button("OnSceneSwitchButton", menu.OnSceneSwitchButton, canvas);
            menu.ErrorMessage = Add<Text>("ErrorMessage", canvas);
            menu.ProgressImage = Add<Image>("ProgressImage", canvas, false);
            // There are seven controls here; TestStart appends four more, for eleven in all.
            var interactibles = new Selectable[] { menu.UserName, connect, single, tutorial, region, help, settings };
            if (test)
            {
                menu.TargetAddr = Add<InputField>("TargetAddr", canvas);
                menu.TargetPort = Add<InputField>("TargetPort", canvas);
                menu.BindPort = Add<InputField>("BindPort", canvas);
                var server = Button("OnBtnServerStart", menu.OnBtnServerStart, canvas);
                // Concat makes a new array, so the test controls come after the seven base ones.
                interactibles = interactibles.Concat(new Selectable[] { menu.TargetAddr, menu.TargetPort, menu.BindPort, server }).ToArray();
            }
            menu.Interactibles = interactibles;
            menu.blockContainerTr = Obj("DirectingBlocks").transform;
            // Four background blocks are built, including Circle, which has no gameplay block in
            // Prefabs.
            menu.directingBlockPrefab = new[] { "Triangle", "Square", "Pentagon", "Circle" }.Select(DirectingBlockPrefab).ToArray();
            // The Version object's component gets its text from a separate object under the
            // canvas.
            Add<VersionTextControl>("Version").VersionText = Add<Text>("VersionText", canvas);

            var network = Add<NetworkManagerController>("NetworkManager");
            network.ConnWatchdog = network.gameObject.AddComponent<ConnectionWatchdog>();
            // "Game" appears in List.
            network.onlineScene = "Game";
            // The network manager spawns the player prefab built by Prefabs.Register above.
            network.playerPrefab = Prefabs.PlayerPrefab;

            var camera = Add<Camera>("Main Camera");
            // The camera sits at z = -10.
            camera.transform.position = new Vector3(0, 0, -10);
            camera.gameObject.AddComponent<CinematicCamera>();

            var esc = Add<ESCBehaviour>("ESC");
            // A fresh UnityEvent is created before the listener is added, so pressing ESC calls
            // ApplicationQuit.
            esc.OnESCKey = new UnityEvent();
            esc.OnESCKey.AddListener(esc.ApplicationQuit);
        }

        // A background block of the start menu: a body, and a model whose second child pulses.
        static GameObject DirectingBlockPrefab(string shape) => Player.Prefab(() =>
        {
            // Directing blocks get no layer, network components or HP, only a body, a collider and
            // a model.
            var block = Obj("Directing" + shape);
            block.AddComponent<Rigidbody2D>().drag = 1f;
            block.AddComponent<CircleCollider2D>();
            var model = Obj("Model", block.transform);
            var inline = Add<MeshRenderer>("Inline", model.transform);
            // This material is named shape + "Inline", without the "0" that the player models use.
            inline.sharedMaterial = new Material { name = shape + "Inline" };
            // The child named PunchScale holds a MeshRenderer, not the PunchScale component the
            // gameplay prefabs use.
            Add<MeshRenderer>("PunchScale", model.transform);
            block.AddComponent<DirectingBlock>().InlineMesh = inline;
            return block;
        });
    }
}
