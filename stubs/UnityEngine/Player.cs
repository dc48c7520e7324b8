// Stand-in for the Unity player: boots the game, runs frames in real time and takes console commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        sealed class MainLoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// Send runs the callback at once on the calling thread, even off the main loop,
            /// whereas Unity's context queues a Send from another thread and blocks that thread
            /// until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            internal void Pump()
            {
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception x) { Debug.LogException(x); }
                }
            }
        }

        static readonly MainLoopContext context = new MainLoopContext();
        static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        static readonly Stopwatch clock = new Stopwatch();
        static float waitUntil;
        static double lastFrame;
        static float fixedAccumulator;

        public static TextWriter Output { get; set; } = Console.Out;

        // Simulated time: each frame advances by 1/targetFrameRate with no sleeping (for tests).
        public static bool Simulated { get; set; }

        internal static event Action OnFrame;

        public static bool Quitting => Application.quitRequested;

        // Reads the player's own flags, runs the [RuntimeInitializeOnLoadMethod] methods and loads the first scene.
        public static void Boot(string[] args, string firstScene, params Assembly[] game)
        {
            Application.quitRequested = false;
            Application.isBatchMode = args.Contains("-batchmode");
            // isDebugBuild here follows the -development flag, whereas in Unity it tells whether
            // the player was built as a development build.
            Debug.isDebugBuild = args.Contains("-development");
            int p = Array.IndexOf(args, "-platform");
            // Without a valid -platform value this reports LinuxPlayer, whereas Unity's
            // Application.platform is the platform the player actually runs on.
            Application.platform = p >= 0 && p + 1 < args.Length && Enum.TryParse<RuntimePlatform>(args[p + 1], out var platform)
                ? platform : RuntimePlatform.LinuxPlayer;
            int l = Array.IndexOf(args, "-logFile");
            Debug.logFile = l >= 0 && l + 1 < args.Length ? new StreamWriter(args[l + 1], true) { AutoFlush = true } : null;
            SynchronizationContext.SetSynchronizationContext(context);
            clock.Restart();
            lastFrame = 0;
            PlayerPrefs.Reload();

            var methods = game.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            // Only BeforeSceneLoad and AfterSceneLoad methods are invoked, so a method with any
            // other load type never runs here, whereas Unity runs those too at their own points of
            // startup.
            foreach (var (m, a) in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) m.Invoke(null, null);
            SceneManager.LoadSceneAsync(firstScene);
            SceneManager.ProcessPending();
            foreach (var (m, a) in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) m.Invoke(null, null);
        }

        // Runs frames until Application.Quit, taking one console command a frame; returns the exit code.
        public static int Run(TextReader input)
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) commands.Enqueue(line);
            }) { IsBackground = true };
            reader.Start();
            while (!Quitting) Frame();
            Shutdown();
            return Environment.ExitCode;
        }

        // Runs frames for the given seconds of game time (for tests and scripts).
        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            do Frame(); while (Time.unscaledTime < end && !Quitting);
        }

        public static void Shutdown()
        {
            Runtime.BroadcastAll("OnApplicationQuit");
            Debug.logFile?.Dispose();
            Debug.logFile = null;
        }

        public static void Frame()
        {
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double now;
            if (Simulated) now = lastFrame + 1.0 / rate;
            else
            {
                double next = lastFrame + 1.0 / rate;
                double sleep = next - clock.Elapsed.TotalSeconds;
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
                now = clock.Elapsed.TotalSeconds;
            }
            float delta = (float)Math.Min(now - lastFrame, 0.3333);
            lastFrame = now;
            Time.unscaledDeltaTime = delta;
            Time.unscaledTime += delta;
            Time.deltaTime = delta * Time.timeScale;
            Time.time += Time.deltaTime;

            if (Time.unscaledTime >= waitUntil && commands.TryDequeue(out var command))
            {
                try { Execute(command); }
                catch (Exception x) { Debug.LogException(x); }
            }
            SceneManager.ProcessPending();
            Runtime.RunStarts();

            fixedAccumulator += Time.deltaTime;
            float frameTime = Time.time;
            Time.inFixedStep = true;
            try
            {
                while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime = frameTime - fixedAccumulator;
                    Runtime.Broadcast("FixedUpdate");
                    Physics2D.Step(Time.fixedDeltaTime);
                }
            }
            finally { Time.inFixedStep = false; }

            Runtime.Broadcast("Update");
            context.Pump();
            Runtime.StepCoroutines();
            OnFrame?.Invoke();
            Runtime.Broadcast("LateUpdate");
            Runtime.ProcessDestroyQueue();
            Input.EndFrame();
        }

        // Queues a console command as if it were typed.
        public static void Command(string line) => commands.Enqueue(line);

        public static void Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string arg1 = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : "";
            var o = Output;
            switch (words[0])
            {
                case "screen": Screen(o); break;
                case "objects":
                    foreach (var go in Runtime.SceneObjects().Where(g => g.activeInHierarchy))
                        o.WriteLine(go.name + " " + go.transform.position);
                    break;
                case "click":
                    var button = Find<Button>(arg1);
                    if (button == null) o.WriteLine("no button " + arg1);
                    else if (!button.interactable) o.WriteLine(arg1 + " is not interactable");
                    else button.onClick.Invoke();
                    break;
                case "type":
                    var field = Find<InputField>(arg1);
                    if (field == null) o.WriteLine("no input field " + arg1); else field.text = rest;
                    break;
                case "set": Set(arg1, rest, o); break;
                case "key":
                case "hold":
                    if (TryKey(arg1, out var key)) { Input.Press(key); if (words[0] == "key") Input.oneFrame.Add(key); }
                    else o.WriteLine("no key " + arg1);
                    break;
                case "release": if (TryKey(arg1, out key)) Input.Release(key); break;
                case "axis": Input.axes[arg1] = float.Parse(rest, CultureInfo.InvariantCulture); break;
                case "tap": Input.Press(KeyCode.Mouse0); Input.oneFrame.Add(KeyCode.Mouse0); break;
                case "wait": waitUntil = Time.unscaledTime + float.Parse(arg1, CultureInfo.InvariantCulture); break;
                case "quit": Application.Quit(); break;
                default: o.WriteLine("unknown command " + words[0]); break;
            }
        }

        static bool TryKey(string name, out KeyCode key) => Enum.TryParse(name, true, out key);

        static T Find<T>(string name) where T : Component
            => Runtime.SceneObjects().Where(g => g.name == name && g.activeInHierarchy)
                .Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        static void Set(string name, string value, TextWriter o)
        {
            var go = Runtime.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            if (go?.GetComponent<Slider>() is Slider s) s.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (go?.GetComponent<Toggle>() is Toggle t) t.isOn = value == "on" || value == "true" || value == "1";
            else if (go?.GetComponent<Dropdown>() is Dropdown d)
            {
                int i = d.options.FindIndex(x => x.text == value);
                d.value = i >= 0 ? i : int.Parse(value);
            }
            else o.WriteLine("no slider, toggle or dropdown " + name);
        }

        static void Screen(TextWriter o)
        {
            foreach (var scene in SceneManager.Loaded())
            {
                var lines = new List<string>();
                foreach (var root in Runtime.SceneObjects().Where(g => g.scene == scene && g.transform.parent == null).ToList())
                    foreach (var go in Runtime.Subtree(root).Where(g => g.activeInHierarchy))
                        foreach (var c in go.components.OfType<Behaviour>().Where(c => c.enabled))
                        {
                            var line = Describe(c);
                            if (line != null) lines.Add(line);
                        }
                if (lines.Count == 0 && scene == SceneManager.DontDestroyScene) continue;
                o.WriteLine("[" + scene.name + "]");
                foreach (var l in lines) o.WriteLine("  " + l);
            }
        }

        static string Describe(Behaviour c)
        {
            string n = c.gameObject.name;
            string Locked(Selectable s) => s.interactable ? "" : " (not interactable)";
            switch (c)
            {
                case Text t: return "text " + n + ": " + t.text;
                case TMPro.TMP_Text t: return "text " + n + ": " + t.text;
                case InputField f: return "input " + n + ": " + f.text + Locked(f);
                case Button b: return "button " + n + Locked(b);
                case Toggle t: return "toggle " + n + ": " + (t.isOn ? "on" : "off") + Locked(t);
                case Slider s: return "slider " + n + ": " + s.value.ToString("0.###", CultureInfo.InvariantCulture) + Locked(s);
                case Dropdown d:
                    return "dropdown " + n + ": " + (d.options.Count > d.value ? d.options[d.value].text : "") + " ["
                        + string.Join(", ", d.options.Select(x => x.text)) + "]" + Locked(d);
                case Image i: return "image " + n + ": " + (i.sprite ? i.sprite.name : "none");
                default: return null;
            }
        }

        // Builds objects that stay out of every scene, as prefabs and assets do; Instantiate copies them in.
        public static T Prefab<T>(Func<T> build)
        {
            var saved = Runtime.loadingScene;
            Runtime.loadingScene = SceneManager.PrefabScene;
            Runtime.deferDepth++;
            try { return build(); }
            finally
            {
                Runtime.deferDepth--;
                Runtime.loadingScene = saved;
            }
        }

        // Ends every object and scene and resets time, so another boot starts clean (for tests).
        public static void Reset()
        {
            Runtime.Reset();
            SceneManager.Reset();
            Time.time = Time.unscaledTime = 0;
            Time.timeScale = 1;
            waitUntil = 0;
            fixedAccumulator = 0;
            lastFrame = 0;
            while (commands.TryDequeue(out _)) { }
            while (context.queue.TryDequeue(out _)) { }
            Application.quitRequested = false;
            DG.Tweening.DOTween.tweens.Clear();
            Input.held.Clear();
            Input.axes.Clear();
        }
    }
}
