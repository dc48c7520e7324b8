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
        public static readonly string[] List = {
            "Main", "Start", "TestStart", "EUUserConsent", "ServiceRegionSelector", "Settings", "Help",
            "Tutorial", "Single", "Game", "GameUI", "GameMenu", "GameDebug", "GameSummary",
        };

        public static void Register()
        {
            SceneManager.Register("Main", MainScene);
            SceneManager.Register("Start", () => StartMenu(false));
            SceneManager.Register("TestStart", () => StartMenu(true));
        }

        // The boot router, and the sound and ad managers that keep themselves across scenes.
        static void MainScene()
        {
            var router = Add<MainSceneManager>("MainSceneManager");
            router.InProgressImage = Add<Image>("InProgressImage", null, false).gameObject;

            var sound = Obj("SoundManager");
            var mixer = new AudioMixer { name = "MainMixer" };
            var manager = sound.AddComponent<SoundManager>();
            manager.MainMixer = mixer;
            manager.MasterMixerGroup = new AudioMixerGroup { name = "Master" };
            manager.SFXMixerGroup = new AudioMixerGroup { name = "SFX" };
            manager.BGMMixerGroup = new AudioMixerGroup { name = "BGM" };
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
            menu.Tutorial = tutorial.gameObject;
            var region = Button("OnRegionButton", menu.OnRegionButton, canvas);
            menu.RegionImage = Label<Image>("RegionImage", region);
            var help = Button("OnHelpButton", menu.OnHelpButton, canvas);
            var settings = Button("OnAppSettings", menu.OnAppSettings, canvas);
            Button("OnSceneSwitchButton", menu.OnSceneSwitchButton, canvas);
            menu.ErrorMessage = Add<Text>("ErrorMessage", canvas);
            menu.ProgressImage = Add<Image>("ProgressImage", canvas, false);
            var interactibles = new Selectable[] { menu.UserName, connect, single, tutorial, region, help, settings };
            if (test)
            {
                menu.TargetAddr = Add<InputField>("TargetAddr", canvas);
                menu.TargetPort = Add<InputField>("TargetPort", canvas);
                menu.BindPort = Add<InputField>("BindPort", canvas);
                var server = Button("OnBtnServerStart", menu.OnBtnServerStart, canvas);
                interactibles = interactibles.Concat(new Selectable[] { menu.TargetAddr, menu.TargetPort, menu.BindPort, server }).ToArray();
            }
            menu.Interactibles = interactibles;
            menu.blockContainerTr = Obj("DirectingBlocks").transform;
            menu.directingBlockPrefab = new[] { "Triangle", "Square", "Pentagon", "Circle" }.Select(DirectingBlockPrefab).ToArray();
            Add<VersionTextControl>("Version").VersionText = Add<Text>("VersionText", canvas);

            var network = Add<NetworkManagerController>("NetworkManager");
            network.ConnWatchdog = network.gameObject.AddComponent<ConnectionWatchdog>();
            network.onlineScene = "Game";

            var camera = Add<Camera>("Main Camera");
            camera.transform.position = new Vector3(0, 0, -10);
            camera.gameObject.AddComponent<CinematicCamera>();

            var esc = Add<ESCBehaviour>("ESC");
            esc.OnESCKey = new UnityEvent();
            esc.OnESCKey.AddListener(esc.ApplicationQuit);
        }

        // A background block of the start menu: a body, and a model whose second child pulses.
        static GameObject DirectingBlockPrefab(string shape) => Player.Prefab(() =>
        {
            var block = Obj("Directing" + shape);
            block.AddComponent<Rigidbody2D>().drag = 1f;
            block.AddComponent<CircleCollider2D>();
            var model = Obj("Model", block.transform);
            var inline = Add<MeshRenderer>("Inline", model.transform);
            inline.sharedMaterial = new Material { name = shape + "Inline" };
            Add<MeshRenderer>("PunchScale", model.transform);
            block.AddComponent<DirectingBlock>().InlineMesh = inline;
            return block;
        });
    }
}
