// Stand-in for the Unity engine: screen, saved preferences, audio, camera and the value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        // The host sets the size when the window is resized.
        public static int width = 1920, height = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.Windowed;

        /// <summary>
        /// Applies the size and mode at once, unlike Unity, which switches resolution only when the
        /// current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    // Saved to PlayerPrefs.txt in the working folder, one line a key: name, type, value.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        static PlayerPrefs() { Load(); }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }

        // A key holds one type; read as another, it gives the default.
        static T Get<T>(string key, T defaultValue) { return prefs.TryGetValue(key, out object value) && value is T stored ? stored : defaultValue; }

        public static void SetInt(string key, int value) { prefs[key] = value; }

        public static void SetFloat(string key, float value) { prefs[key] = value; }

        public static void DeleteAll() { prefs.Clear(); }

        public static void Save()
        {
            File.WriteAllLines(FileName, prefs.Select(p => string.Join("\t", p.Key, p.Value is int ? "i" : "f", Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        internal static void Load()
        {
            prefs.Clear();
            if (!File.Exists(FileName)) return;
            foreach (string[] p in File.ReadAllLines(FileName).Select(line => line.Split('\t')))
            {
                prefs[p[0]] = p[1] == "i" ? (object)int.Parse(p[2], CultureInfo.InvariantCulture) : float.Parse(p[2], CultureInfo.InvariantCulture);
            }
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length;
    }

    // The speaker is standard output: a line for each sound that starts.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        bool playing;
        float startTime;

        public bool isPlaying => playing && clip != null && (loop || Time.time < startTime + clip.length);

        public void Play()
        {
            playing = true;
            startTime = Time.time;
            Speak(clip, volume, loop);
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale) { Speak(clip, volume * volumeScale, false); }

        static void Speak(AudioClip clip, float volume, bool loop)
        {
            if (clip != null) Console.WriteLine(FormattableString.Invariant($"sound: {clip.name} at {volume:0.##}{(loop ? ", looped" : "")}"));
        }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    // Holds the Euler angles, in degrees, that it was made from.
    public struct Quaternion
    {
        public float x, y, z;

        /// <summary>
        /// Unlike Unity, nothing is converted to a rotation, so Euler(0, 0, 360) and Euler(0, 0, 0)
        /// differ here.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { x = x, y = y, z = z }; }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        // Both ends can come out.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * random.Next(0x1000001) / 0x1000000;
        }

        public static int Range(int minInclusive, int maxExclusive) { return random.Next(minInclusive, maxExclusive); }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit() { quitting?.Invoke(); }

        internal static void Reset() { quitting = null; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) { this.type = type; }
    }
}
