// Stand-in for the Unity engine's services (UnityEngine): time, input, screen, camera, audio, sprites,
// 2D trigger colliders, PlayerPrefs kept in a file, and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;

        /// <summary>A fixed frame of 1/60 s, scaled.</summary>
        public static float deltaTime { get { return timeScale / 60f; } }

        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        internal static bool escape;
        internal static bool click;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == KeyCode.Escape && escape;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && click;
        }
    }

    public enum ScreenOrientation
    {
        AutoRotation,
        Portrait
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        /// <summary>
        /// Setting the orientation changes nothing; width and height stay at a portrait 1080 by
        /// 1920 whatever it holds.
        /// </summary>
        public static ScreenOrientation orientation = ScreenOrientation.AutoRotation;
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            // Nothing is opened; the address is only printed.
            Engine.Log("[url] " + url);
        }
    }

    /// <summary>An orthographic camera whose half height is half the screen's: one pixel is one world unit.</summary>
    public class Camera : Component
    {
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Ray { origin = new Vector3(centre.x + position.x - Screen.width / 2f, centre.y + position.y - Screen.height / 2f) };
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object
    {
        /// <summary>Host: a clip of that name.</summary>
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Nothing plays, and isPlaying stays true until Stop, where Unity clears it once a
            // non-looping clip ends.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            Engine.Log("[sound] " + clip.name + (mute ? " (muted)" : ""));
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color;
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>A 2D trigger collider, sized by its object's world scale.</summary>
    public abstract class Collider2D : Component
    {
        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is BoxCollider2D && b is CircleCollider2D)
                return Overlap(b, a);
            Vector3 pa = a.transform.position, pb = b.transform.position;
            float dx = pa.x - pb.x, dy = pa.y - pb.y;
            var box = b as BoxCollider2D;
            if (box == null)
                return Math.Sqrt(dx * dx + dy * dy) < ((CircleCollider2D)a).Radius() + ((CircleCollider2D)b).Radius();
            Vector2 half = box.Half();
            if (a is BoxCollider2D)
                return Math.Abs(dx) < half.x + ((BoxCollider2D)a).Half().x && Math.Abs(dy) < half.y + ((BoxCollider2D)a).Half().y;
            float ex = dx - Math.Clamp(dx, -half.x, half.x), ey = dy - Math.Clamp(dy, -half.y, half.y);
            return Math.Sqrt(ex * ex + ey * ey) < ((CircleCollider2D)a).Radius();
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float Radius()
        {
            Vector3 scale = transform.lossyScale;
            return radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal Vector2 Half()
        {
            Vector3 scale = transform.lossyScale;
            return new Vector2(Math.Abs(size.x * scale.x) / 2, Math.Abs(size.y * scale.y) / 2);
        }
    }

    /// <summary>Kept in PlayerPrefs.txt in the working folder, one key and value a line.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string file;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    file = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");
                    values = File.Exists(file)
                        ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : "";
        }

        public static int GetInt(string key)
        {
            int value;
            return int.TryParse(GetString(key), out value) ? value : 0;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // The whole file is rewritten on every set, whereas Unity writes PlayerPrefs to disk
            // on Save or when the application quits.
            File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value));
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }
    }

    /// <summary>Prefabs registered by the host; text and audio from files under Resources beside the binaries.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Host: registers a prefab built out of the scene.</summary>
        public static void Register(string path, Func<GameObject> build)
        {
            prefabs[path] = Engine.Asset(build);
        }

        public static T Load<T>(string path) where T : Object
        {
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab))
                return prefab as T ?? prefab.GetComponent<T>();
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            string found = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
            if (found == null)
                return null;
            if (typeof(T) == typeof(TextAsset))
                return new TextAsset { name = name, text = File.ReadAllText(found) } as T;
            if (typeof(T) == typeof(AudioClip))
                return new AudioClip(name) as T;
            return null;
        }
    }
}
