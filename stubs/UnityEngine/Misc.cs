// Stand-in for the Unity engine: time, input, screen, camera, animation, audio, rendering data,
// PlayerPrefs, Debug, Social, UI, Advertisements and SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Each frame advances by exactly 1/60 second times timeScale, whereas Unity's deltaTime
        /// follows the real time elapsed between frames.
        /// </summary>
        const double FrameTime = 1.0 / 60.0;
        static double now, fixedTimeD;
        static bool inFixedStep;
        static float frameDelta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float time => (float)currentTime;
        public static int frameCount { get; private set; }

        internal static double currentTime => inFixedStep ? fixedTimeD : now;
        internal static double fixedTime => fixedTimeD;

        internal static void BeginFrame()
        {
            frameCount++;
            frameDelta = (float)(FrameTime * timeScale);
            now += frameDelta;
        }

        internal static void BeginFixedStep() { fixedTimeD += fixedDeltaTime; inFixedStep = true; }
        internal static void EndFixedStep() => inFixedStep = false;

        internal static void Reset()
        {
            now = fixedTimeD = 0;
            frameDelta = 0;
            frameCount = 0;
            inFixedStep = false;
            timeScale = 1f;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Touch[] pending = new Touch[0];
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
        public static Touch[] touches => (Touch[])current.Clone();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        internal static void BeginFrame()
        {
            current = pending;
            pending = new Touch[0];
            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
        }

        internal static void EndFrame()
        {
            current = new Touch[0];
            keysDown.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            pending = new Touch[0];
            pendingKeys.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here and default to 1920 by 1080; in Unity both are
        /// read-only and report the actual window or display size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("[log] " + Text(message));
        public static void LogWarning(object message) => Engine.Print("[warning] " + Text(message));
        public static void LogError(object message) => Engine.Print("[error] " + Text(message));
        static string Text(object message) => message?.ToString() ?? "Null";
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The near clip distance is fixed at 0.3, Unity's default, and there is no nearClipPlane
        /// property to change it, unlike Unity.
        /// </summary>
        const float NearClipPlane = 0.3f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => Screen.width / (float)Screen.height;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.scene)
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera cam = go.GetComponent<Camera>();
                        if (!(cam is null) && cam.enabled) return cam;
                    }
                return null;
            }
        }

        // Half sizes of the view at one unit of depth (perspective) or at any depth (orthographic).
        Vector2 HalfView()
        {
            float halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Vector2 half = HalfView();
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            Vector3 across = t.right * (nx * half.x) + t.up * (ny * half.y);
            if (orthographic)
                return new Ray(t.position + across + t.forward * NearClipPlane, t.forward);
            Vector3 dir = t.forward + across;
            return new Ray(t.position + dir * NearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector2 half = HalfView();
            Vector3 d = position - t.position;
            float depth = Vector3.Dot(d, t.forward);
            float scale = orthographic ? 1f : depth;
            float nx = Vector3.Dot(d, t.right) / (half.x * scale), ny = Vector3.Dot(d, t.up) / (half.y * scale);
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, depth);
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        public float length { get; set; }
        public AnimationEvent[] events => clipEvents.ToArray();
        public void AddEvent(AnimationEvent evt) => clipEvents.Add(evt);
    }

    public class Animation : Behaviour
    {
        List<string> stateNames = new List<string>();
        List<AnimationClip> stateClips = new List<AnimationClip>();
        string playing;
        float playTime;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => playing != null;
        public bool IsPlaying(string name) => playing == name;

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = stateNames.IndexOf(newName);
            if (i >= 0) stateClips[i] = clip;
            else { stateNames.Add(newName); stateClips.Add(clip); }
        }

        public AnimationClip GetClip(string name)
        {
            int i = stateNames.IndexOf(name);
            return i >= 0 ? stateClips[i] : null;
        }

        public bool Play()
        {
            if (clip is null) return false;
            int i = stateClips.IndexOf(clip);
            if (i < 0) AddClip(clip, clip.name);
            return Play(i < 0 ? clip.name : stateNames[i]);
        }

        public bool Play(string name)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            if (GetClip(name) is null)
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
                return false;
            }
            playing = name;
            playTime = 0f;
            FireEvents(GetClip(name), -1f, 0f);
            if (playing == name && playTime >= GetClip(name).length) playing = null;
            return true;
        }

        internal void Advance(float dt)
        {
            if (playing == null) return;
            string name = playing;
            AnimationClip c = GetClip(name);
            float from = playTime;
            playTime = Math.Min(from + dt, c.length);
            FireEvents(c, from, playTime);
            if (playing == name && playTime >= c.length) playing = null;
        }

        // Sends the events in (from, to] while this clip is still the one playing.
        void FireEvents(AnimationClip c, float from, float to)
        {
            string name = playing;
            foreach (AnimationEvent e in c.events.OrderBy(e => e.time))
            {
                if (playing != name || !gameObject.activeInHierarchy) return;
                if (e.time > from && e.time <= to)
                    Messages.Send(gameObject, e.functionName, null, false, false);
            }
        }

        internal override void EngineStart()
        {
            if (playAutomatically && !(clip is null)) Play();
        }

        internal override void OnDeactivate() => playing = null;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            // No audio is played, only a line printed; isPlaying then stays true until Stop or
            // deactivation, while in Unity it turns false when the clip ends.
            isPlaying = true;
            if (!mute)
                Engine.Print(string.Format(CultureInfo.InvariantCulture, "[sound] play {0} (volume {1:F2}, pitch {2:F2})", name, volume, pitch));
        }

        public void Stop()
        {
            isPlaying = false;
            Engine.Print("[sound] stop " + name);
        }

        internal override void OnDeactivate() => isPlaying = false;
    }

    public class Texture : Object
    {
        public Texture() { }
    }

    public sealed class Sprite : Object
    {
        public Sprite() { }
    }

    public class Material : Object
    {
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material() { }

        /// <summary>
        /// Copies only the name, color, main texture and texture offsets, the only properties this
        /// stub keeps, while Unity's copy constructor copies every shader property.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] Material own;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared; set { shared = value; own = null; } }

        public Material material
        {
            get
            {
                if (shared is null) return null;
                if (!ReferenceEquals(own, shared))
                {
                    own = new Material(shared) { name = shared.name + " (Instance)" };
                    shared = own;
                }
                return own;
            }
            set { shared = value; own = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public Vector2 pixelOffset { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath =>
            Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p.Length > 0
                ? p : Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt");

        // One entry a line: type (i or s), key and value, tab-separated and escaped.
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 2) values[Unescape(parts[0])] = Unescape(parts[1]);
                    }
                return values;
            }
        }

        internal static void Reload() => values = null;

        static void Write()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Write(); }

        public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + (value ?? ""));
        public static int GetInt(string key) => GetInt(key, 0);
        public static string GetString(string key) => GetString(key, "");

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out string v) && v.StartsWith("i") && int.TryParse(v.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
                ? n : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out string v) && v.StartsWith("s") ? v.Substring(1) : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() { Values.Clear(); Write(); }
    }

    public static class Social
    {
        // The sign-in service's stand-in: the user is signed in, as the menu would leave it.
        sealed class SignedIn : SocialPlatforms.ILocalUser
        {
            public bool authenticated => true;
        }

        public static SocialPlatforms.ILocalUser localUser { get; } = new SignedIn();

        /// <summary>
        /// Nothing is sent to a leaderboard: the score is only printed and the callback always gets
        /// true, so a failed report never reaches the caller.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Print("[social] report score " + score + " to " + board);
            callback?.Invoke(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = new Color(0.196f, 0.196f, 0.196f, 1f);
        public int fontSize { get; set; } = 14;
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>
        /// isSupported is fixed at true, and Initialize ignores the game id and test mode, only
        /// marking the service ready.
        /// </summary>
        public static bool isSupported => true;
        public static bool isInitialized { get; internal set; }

        public static void Initialize(string gameId, bool testMode) => isInitialized = true;

        /// <summary>
        /// No ad is shown: the callback fires at once, inside Show, with Finished whenever
        /// Initialize has run and Failed otherwise, never Skipped.
        /// </summary>
        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Print("[ad] show " + placementId);
            options?.resultCallback?.Invoke(isInitialized ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}
