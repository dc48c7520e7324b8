using System;
using System.Collections.Generic;
using System.Reflection;
using FIX;
using SRF.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs of 001_FIX that need the engine, and the logic of the shipped SRF pieces.
/// </summary>
[Collection("engine")]
public class LibraryTests
{
    public class Hooks : MonoBehaviour, IPoolableGameObject
    {
        public int spawns, despawns;
        public void OnSpawn(GameObjectPool pool) => spawns++;
        public void OnDespawn(GameObjectPool pool) => despawns++;
    }

    static void Fresh()
    {
        Player.Reset();
        Player.Simulated = true;
        Application.targetFrameRate = 50;
    }

    [Fact]
    public void PoolSpawnsReusesAndDespawnsWithItsHooks()
    {
        Fresh();
        var prefab = Player.Prefab(() => new GameObject("shot", typeof(Hooks)));
        var pool = new GameObjectPool();
        var a = pool.Spawn(prefab);
        var b = pool.Spawn(prefab);
        // Two spawns with nothing idle create two instances: 2 deployed, 0 idle, 2 in total.
        Assert.Equal((2u, 0u, 2u), (pool.DeployedCount, pool.IdleCount, pool.TotalCount));
        pool.Despawn(a);
        // Despawning deactivates the instance and calls OnDespawn; the next spawn hands back the
        // same object and calls OnSpawn for the second time.
        Assert.False(a.activeSelf);
        Assert.Equal(1, a.GetComponent<Hooks>().despawns);
        Assert.Same(a, pool.Spawn(prefab));
        Assert.Equal(2, a.GetComponent<Hooks>().spawns);
        pool.DespawnAll();
        // DespawnAll makes both instances idle without destroying them.
        Assert.Equal((0u, 2u), (pool.DeployedCount, pool.IdleCount));
        // An object the pool never spawned is refused.
        Assert.Throws<ArgumentException>(() => pool.Despawn(new GameObject("stranger")));
    }

    [Fact]
    public void PoolForgetsDestroyedInstancesAndShrinksItsIdleOnes()
    {
        Fresh();
        var prefab = Player.Prefab(() => new GameObject("shot"));
        var pool = new GameObjectPool();
        var a = pool.Spawn(prefab);
        var b = pool.Spawn(prefab);
        UnityEngine.Object.Destroy(a);
        Player.Frame();
        // After the frame, the destroyed instance no longer counts.
        Assert.Equal(1u, pool.TotalCount);
        pool.Despawn(b);
        // ShrinkToFit destroys the idle instance; after the next frame it is gone and the pool is
        // empty.
        pool.ShrinkToFit();
        Player.Frame();
        Assert.Equal(0u, pool.TotalCount);
        Assert.True(b == null);
    }

    [Fact]
    public void InterpolatorAnimatesASliderOverItsDuration()
    {
        Fresh();
        var go = new GameObject("hp");
        // The object stays inactive while its slider and interpolator are added and wired, so
        // their start-up runs on SetActive(true) with Slider and Duration already set.
        go.SetActive(false);
        var slider = go.AddComponent<Slider>();
        slider.maxValue = 100;
        var lerp = go.AddComponent<LerpValueInterpolator>();
        lerp.Slider = slider;
        lerp.Duration = 1;
        go.SetActive(true);
        // Nothing to cancel before the first animation.
        lerp.CancelInterpolation();
        Assert.Equal(0, slider.value);
        lerp.SetTargetValue(80);
        Assert.True(lerp.Animating);
        Player.RunFor(0.5f);
        // Halfway through the one-second animation the value lies between 48 and 64, that is 60%
        // to 80% of 80.
        Assert.InRange(slider.value, 80 * 0.6f, 80 * 0.8f);
        Player.RunFor(0.6f);
        // After 1.1 s the animation has ended exactly on its target.
        Assert.Equal(80, slider.value);
        Assert.False(lerp.Animating);
        // Passing false sets the value at once, without animating.
        lerp.SetTargetValue(10, false);
        Assert.Equal(10, slider.value);

        // Cancelling or setting without animation ends a running animation and tells its end.
        int ends = 0;
        lerp.OnAnimationEnd += () => ends++;
        lerp.SetTargetValue(60);
        Player.RunFor(0.2f);
        lerp.CancelInterpolation();
        // Cancelling jumps to the target 60 and raises OnAnimationEnd once.
        Assert.Equal((60f, false, 1), (slider.value, lerp.Animating, ends));
        lerp.SetTargetValue(30);
        Player.RunFor(0.2f);
        lerp.SetTargetValue(20, false);
        // A set without animation during an animation lands on 20 and raises the end again, which
        // makes two.
        Assert.Equal((20f, false, 2), (slider.value, lerp.Animating, ends));
    }

    public class Runner : MonoBehaviour { }

    [Fact]
    public void HoldingEscapeFiresTheEscapeHandlerOnce()
    {
        Fresh();
        var esc = new GameObject("esc").AddComponent<FIX.Zendano.ESCBehaviour>();
        esc.OnlyOnActiveScene = false;
        esc.OnESCKey = new UnityEngine.Events.UnityEvent();
        int fired = 0;
        esc.OnESCKey.AddListener(() => fired++);
        // Escape is held for 0.3 s, about 15 frames at 50 per second, yet the handler fires only
        // once.
        Player.Execute("hold Escape");
        Player.RunFor(0.3f);
        Assert.Equal(1, fired);
    }

    [Fact]
    public void UtilsRunLaterAndAddOrUnloadAnAdditiveSceneOnce()
    {
        Fresh();
        int loads = 0;
        SceneManager.Register("Base", () => { });
        SceneManager.Register("Extra", () => loads++);
        SceneManager.LoadSceneAsync("Base");
        Player.Frame();
        // A second add while Extra is loading or loaded returns null and does not load it again,
        // so its setup runs once.
        Assert.NotNull(Utils.AddOneScene("Extra"));
        Assert.Null(Utils.AddOneScene("Extra"));
        Player.Frame();
        Assert.Equal(1, loads);
        // Unloading works once; after the frame Extra is gone and another unload returns null.
        Assert.NotNull(Utils.UnloadScene("Extra"));
        Player.Frame();
        Assert.Null(Utils.UnloadScene("Extra"));

        bool ran = false;
        // The delayed action waits 0.3 s, so it has not run at 0.2 s and has run by 0.4 s.
        new GameObject("r").AddComponent<Runner>().StartCoroutine(Utils.MakeDelayedRun(() => ran = true, new WaitForSeconds(0.3f)));
        Player.RunFor(0.2f);
        Assert.False(ran);
        Player.RunFor(0.2f);
        Assert.True(ran);
    }

    [Fact]
    public void SelectSupportedTakesTheFirstAcceptedOrTheDefault()
    {
        // 3 is odd, so the first even value, 4, is chosen; with no value above 10, the default −1
        // is returned and defaulted is true.
        Assert.Equal(4, Utils.SelectSupported(x => x % 2 == 0, new[] { 3, 4, 6 }, -1, out bool defaulted));
        Assert.False(defaulted);
        Assert.Equal(-1, Utils.SelectSupported(x => x > 10, new[] { 3, 4 }, -1, out defaulted));
        Assert.True(defaulted);
    }

    [Fact]
    public void StyleSheetFallsBackThroughItsParents()
    {
        StyleSheet Sheet(string key, Style style, StyleSheet parent)
        {
            var sheet = new StyleSheet { Parent = parent };
            // The private _keys and _styles lists are filled by reflection, with each key and its
            // style at the same index.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            ((List<string>)typeof(StyleSheet).GetField("_keys", flags).GetValue(sheet)).Add(key);
            ((List<Style>)typeof(StyleSheet).GetField("_styles", flags).GetValue(sheet)).Add(style);
            return sheet;
        }
        var root = new Style { NormalColor = Color.black };
        var own = new Style();
        var child = Sheet("button", own, Sheet("panel", root, null));
        // A key the child sheet lacks is found in its parent. Passing false keeps the search to
        // the sheet itself, and an unknown key gives null.
        Assert.Same(own, child.GetStyle("button"));
        Assert.Same(root, child.GetStyle("panel"));
        Assert.Null(child.GetStyle("panel", false));
        Assert.Null(child.GetStyle("none"));
        // Copy makes a new Style with the same colours.
        var copy = root.Copy();
        Assert.NotSame(root, copy);
        Assert.Equal(Color.black, copy.NormalColor);
    }

    [Fact]
    public void RetinaScalerDoublesTheCanvasScaleOnlyAboveTheThreshold()
    {
        // Each call starts fresh with the given screen dpi and reads the scale after the canvas's
        // first frame.
        float ScaleAt(float dpi)
        {
            Fresh();
            Screen.dpi = dpi;
            var go = new GameObject("canvas", typeof(Canvas), typeof(CanvasScaler), typeof(SRRetinaScaler));
            Player.Frame();
            return go.GetComponent<CanvasScaler>().scaleFactor;
        }
        // The finally puts the shared Screen.dpi back to 96 for later tests.
        try
        {
            // 326 dpi is above the threshold and doubles the scale to 2, while 200 dpi leaves it
            // at 1.
            Assert.Equal(2f, ScaleAt(326));
            Assert.Equal(1f, ScaleAt(200));
        }
        finally { Screen.dpi = 96; }
    }

    [Fact]
    public void TextRaisesLayoutAndUnselectableClearsTheSelection()
    {
        Fresh();
        var text = new GameObject("t").AddComponent<SRText>();
        int dirty = 0;
        text.LayoutDirty += t => dirty++;
        // Setting the text raises LayoutDirty once.
        text.text = "hello";
        Assert.Equal(1, dirty);

        var events = new GameObject("events").AddComponent<EventSystem>();
        var plain = new GameObject("plain");
        var unselectable = new GameObject("u", typeof(Unselectable));
        // Selecting a plain object keeps it selected; selecting one with Unselectable leaves
        // nothing selected after the next frame.
        EventSystem.current.SetSelectedGameObject(plain);
        Player.Frame();
        Assert.Same(plain, events.currentSelectedGameObject);
        EventSystem.current.SetSelectedGameObject(unselectable);
        Player.Frame();
        Assert.Null(events.currentSelectedGameObject);
    }
}
