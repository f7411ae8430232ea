// Stand-in for the Unity engine's static services: time, input, screen, application, clipboard,
// log, player preferences and web requests. The host sets what the engine would read from the
// machine (keys, window size) and reads back what the engine would hand to it (URL, clipboard).
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        A, D, E, F, G, H, I, J, K, L, O, Q, R, S, T, U, W, Y,
        Equals, Minus, LeftShift, RightShift, LeftAlt, RightAlt
    }

    /// <summary>GetKey while a key is held; GetKeyDown only in the first frame it is held.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

        /// <summary>The host's side: a key goes down or up.</summary>
        public static void SetKey(KeyCode key, bool down) {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down) held.Remove(key);
        }

        internal static void ClearEdges() { pressed.Clear(); }
        internal static void Reset() { held.Clear(); pressed.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static string productName { get; set; } = "";

        /// <summary>The last URL handed to the system's browser.</summary>
        public static string openedURL { get; internal set; }

        public static void OpenURL(string url) { openedURL = url; }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>Writes the engine's log to standard error.</summary>
    public static class Debug
    {
        public static readonly Logger logger = new Logger();

        public static void Log(object message) { Console.Error.WriteLine(message); }

        public class Logger
        {
            public void Log(object message) { Debug.Log(message); }
        }
    }

    /// <summary>Keeps its values in memory.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) { return ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { ints[key] = value; }

        internal static void Reset() { ints.Clear(); }
    }

    /// <summary>Fetches its URL over HTTP at once: text, or error when the request fails.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public readonly string text;
        public readonly string error;

        public WWW(string url) {
            try {
                text = client.GetStringAsync(url).GetAwaiter().GetResult();
            } catch (Exception e) {
                error = e.Message;
            }
        }
    }
}
