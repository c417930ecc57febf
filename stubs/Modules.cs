// Stand-in for Unity's time, input, application, rendering, text, animation, audio and particle
// components: the members the game's scripts call. Nothing is drawn; a sound played is printed.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Frame time times timeScale.</summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode { Return, Escape, Space, Plus, W, UpArrow, PageUp, Keypad8, KeypadPlus, KeypadEnter }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.held.Contains(key);

        /// <summary>True only on the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.pressed.Contains(key);

        public static Touch[] touches => Engine.touches;
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Set by the host program.</summary>
        public static string persistentDataPath { get; set; } = ".";

        /// <summary>A network, unless the host takes it away.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Prints the address instead of opening it, unlike Unity, which hands it to the platform
        /// to open.
        /// </summary>
        public static void OpenURL(string url) => Engine.Print("url opened: " + url);
    }

    public static class Debug
    {
        public static void LogError(object message) => System.Console.Error.WriteLine("log error: " + message);
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    public class Canvas : Behaviour { }

    public class Texture : Object { }

    public class Font : Object { }

    public class Sprite : Object
    {
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public Texture texture;
    }

    public class Material : Object
    {
        public Texture mainTexture;
        readonly System.Collections.Generic.Dictionary<string, float> m_floats = new System.Collections.Generic.Dictionary<string, float>();
        readonly System.Collections.Generic.Dictionary<string, Vector2> m_offsets = new System.Collections.Generic.Dictionary<string, Vector2>();
        readonly System.Collections.Generic.Dictionary<string, Vector2> m_scales = new System.Collections.Generic.Dictionary<string, Vector2>();

        public void SetInt(string name, int value) => m_floats[name] = value;
        public void SetFloat(string name, float value) => m_floats[name] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(name, out float value) ? value : 0f;
        public Vector2 GetTextureOffset(string name) => m_offsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => m_offsets[name] = value;
        public Vector2 GetTextureScale(string name) => m_scales.TryGetValue(name, out Vector2 value) ? value : new Vector2(1, 1);
        public void SetTextureScale(string name, Vector2 value) => m_scales[name] = value;
    }

    /// <summary>One material per renderer: material and sharedMaterial are the same here.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        /// <summary>
        /// Unlike Unity, reading material makes no per-renderer copy of the shared material, so a
        /// change made through it reaches every renderer that shares that material.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => Engine.Print($"sound: {clip.name} (volume {volumeScale:0.00})");
    }

    /// <summary>Keeps time and stops by itself after its duration; no particles are drawn.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [SerializeField] float m_duration = 5f;
        [SerializeField] bool m_startSize3D;
        [SerializeField] float m_startSizeX = 1f, m_startSizeY = 1f, m_startRotation;
        [SerializeField] Color m_startColor = Color.white;
        bool m_playing;

        public bool isPlaying => m_playing;
        public bool isStopped => !m_playing;
        public float time { get; private set; }
        /// <summary>
        /// Always 0 here because no particles are made, while Unity counts the live particles.
        /// </summary>
        public int particleCount => 0;
        public MainModule main => new MainModule(this);

        public void Play()
        {
            m_playing = true;
            time = 0f;
        }

        public void Stop() => m_playing = false;

        /// <summary>
        /// Leaves the array untouched and returns 0, where Unity copies the live particles into it
        /// and returns their count.
        /// </summary>
        public int GetParticles(Particle[] particles) => 0;

        internal void Advance(float deltaTime)
        {
            if (!m_playing)
                return;
            time = Mathf.Min(time + deltaTime, m_duration);
            m_playing = time < m_duration;
        }

        public struct Particle { }

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        /// <summary>A view whose setters change the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float duration { get => m_system.m_duration; set => m_system.m_duration = value; }
            public bool startSize3D { get => m_system.m_startSize3D; set => m_system.m_startSize3D = value; }
            public MinMaxCurve startSizeX { get => m_system.m_startSizeX; set => m_system.m_startSizeX = value.constant; }
            public MinMaxCurve startSizeY { get => m_system.m_startSizeY; set => m_system.m_startSizeY = value.constant; }
            public MinMaxCurve startRotation { get => m_system.m_startRotation; set => m_system.m_startRotation = value.constant; }
            public MinMaxGradient startColor { get => m_system.m_startColor; set => m_system.m_startColor = value.color; }
        }
    }
}
