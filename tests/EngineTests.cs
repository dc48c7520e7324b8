using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// DisableParallelization stops xUnit from running this collection alongside any other, because its
/// tests share the static Player and scene state.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("engine")]
public class EngineTests
{
    public class Probe : MonoBehaviour
    {
        public List<string> Log = new List<string>();
        public float resumedAt = -1;
        void Awake() => Log.Add("Awake");
        void Start() => Log.Add("Start");
        void OnDestroy() => Log.Add("OnDestroy");
        public IEnumerator Wait(float s) { yield return new WaitForSeconds(s); resumedAt = Time.time; }
    }

    static void Fresh(params (string name, System.Action setup)[] scenes)
    {
        Player.Reset();
        Player.Simulated = true;
        Application.targetFrameRate = 50;
        foreach (var (name, setup) in scenes) SceneManager.Register(name, setup);
    }

    [Fact]
    public void DestroyedObjectsEqualNullFromTheEndOfTheFrame()
    {
        Fresh();
        var go = new GameObject("x");
        var probe = go.AddComponent<Probe>();
        Object.Destroy(go);
        // Destroy only marks the object, so it still compares unequal to null until the frame
        // ends.
        Assert.True(go != null);
        Player.Frame();
        Assert.True(go == null);
        // Unity-style == and the bool conversion report the destroyed component as gone, while
        // ReferenceEquals shows the C# reference itself is still set.
        Assert.False(probe);
        Assert.False(ReferenceEquals(probe, null));
        // OnDestroy ran at the end of the frame; Start is absent because the object was destroyed
        // before it ever ran.
        Assert.Equal(new[] { "Awake", "OnDestroy" }, probe.Log);
    }

    [Fact]
    public void WaitForSecondsResumesAfterItsGameTime()
    {
        Fresh();
        var probe = new GameObject("p").AddComponent<Probe>();
        probe.StartCoroutine(probe.Wait(0.5f));
        Player.RunFor(0.4f);
        // After 0.4 s of the 0.5 s wait the coroutine has not resumed, so resumedAt keeps its -1
        // marker.
        Assert.Equal(-1, probe.resumedAt);
        Player.RunFor(0.2f);
        // After 0.6 s in all it has resumed; the upper bound of 0.54 allows the wait to end up to
        // two 0.02 s frames late.
        Assert.InRange(probe.resumedAt, 0.5f, 0.54f);
    }

    [Fact]
    public void ASingleLoadDropsAllButTheKeptObjects()
    {
        GameObject kept = null, dropped = null;
        Fresh(("A", () => { kept = new GameObject("kept"); dropped = new GameObject("dropped"); Object.DontDestroyOnLoad(kept); }),
              ("B", () => new GameObject("b")));
        SceneManager.LoadSceneAsync("A");
        Player.Frame();
        // Loading A ran its setup, so both of its objects exist.
        Assert.True(GameObject.Find("dropped") != null);
        SceneManager.LoadSceneAsync("B");
        // The single load of B destroys A's objects except the one passed to DontDestroyOnLoad,
        // makes B active and unloads A, which leaves A's scene handle invalid.
        Player.Frame();
        Assert.True(kept != null);
        Assert.True(dropped == null);
        Assert.Equal("B", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("A").IsValid());
    }
}
