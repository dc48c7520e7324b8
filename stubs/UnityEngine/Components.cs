// Stand-in for Unity's renderers, materials, cameras, particles, animation and audio: they hold their state and draw nothing; audio sources print the clips they start.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        Material shared;
        Material instance;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared; set { shared = value; instance = null; } }
        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get => instance ??= shared == null ? null : new Material(shared);
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Color color { get; set; } = Color.white; }
    public class TrailRenderer : Renderer { public void Clear() { } }

    public enum RenderTextureFormat { ARGB32, Default, RGB565, ARGB1555 }
    public class RenderTexture : Texture { public RenderTextureFormat format { get; set; } }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera found counts here; Unity's Camera.main is the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animation : Behaviour, IEnumerable
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always returns true, while Unity's Animation.Play returns false when there is no default
        /// clip to play.
        /// </summary>
        public bool Play() { isPlaying = true; return true; }
        /// <summary>
        /// Enumerates nothing, where Unity's Animation enumerates its AnimationState entries.
        /// </summary>
        public IEnumerator GetEnumerator() { yield break; }
    }

    // A blank clip: it plays for its length and makes no sound.
    public class AudioClip : Object { public float length { get; set; } = 1f; }

    // Plays nothing; each clip it starts is printed, and a clip that does not loop ends after its length.
    public class AudioSource : Behaviour
    {
        bool playing;
        float endsAt;
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool isPlaying => playing && (loop || Time.unscaledTime < endsAt);

        public void Play()
        {
            playing = clip != null;
            if (!playing) return;
            endsAt = Time.unscaledTime + clip.length / Mathf.Max(pitch, 0.01f);
            Player.Output.WriteLine("Sound: " + clip.name);
        }

        public void Stop() => playing = false;
    }

    public class PropertyAttribute : System.Attribute { }
    public sealed class SerializeField : System.Attribute { }
    public sealed class HideInInspector : System.Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    /// <summary>
    /// The type is dropped, so adding a component adds nothing else, while Unity also adds the
    /// required component.
    /// </summary>
    public sealed class RequireComponent : System.Attribute { public RequireComponent(System.Type type) { } }
    public sealed class AddComponentMenu : System.Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and reported as set, while Unity's SetFloat returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
