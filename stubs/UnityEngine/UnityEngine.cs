// Stands in for Unity: time, maths, logging, settings, colours, the audio device (which plays
// nothing) and the web and ping requests.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Read from the clock at each call, so it moves within a frame, unlike Unity's Time.time,
        /// which holds the frame's start time.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Mathf
    {
        // Math.Round rounds halves to even, as Unity does.
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    // key=value lines of the file named by PLAYERPREFS, else of PlayerPrefs.txt, read at each call.
    public static class PlayerPrefs
    {
        public static string GetString(string key)
        {
            string path = Environment.GetEnvironmentVariable("PLAYERPREFS");
            if (string.IsNullOrEmpty(path))
            {
                path = "PlayerPrefs.txt";
            }
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && line.Substring(0, equals).Trim() == key)
                    {
                        return line.Substring(equals + 1).Trim();
                    }
                }
            }
            return "";
        }

        public static int GetInt(string key)
        {
            int.TryParse(GetString(key), out int value);
            return value;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class AudioClip
    {
        public string name;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Nothing plays, so isPlaying stays true until Stop; in Unity it turns false when a
            // non-looping clip ends.
            isPlaying = true;
            Debug.Log("Audio: plays " + clip.name);
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.Log("Audio: stops " + clip.name);
        }

        public void PlayOneShot(AudioClip clip) { Debug.Log("Audio: plays " + clip.name + " once"); }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<string> download;

        public WWW(string url) { download = Task.Run(() => http.GetStringAsync(url)); }

        public bool isDone => download.IsCompleted;
        public string text => download.IsCompletedSuccessfully ? download.Result : "";
        public override bool keepWaiting => !isDone;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    // A real ICMP echo; an address that is not an IP never gets a reply.
    public class Ping
    {
        volatile bool done;

        public Ping(string address)
        {
            if (IPAddress.TryParse(address, out IPAddress ip))
            {
                new System.Net.NetworkInformation.Ping().SendPingAsync(ip, 5000)
                    .ContinueWith(t => done = t.IsCompletedSuccessfully && t.Result.Status == IPStatus.Success);
            }
        }

        public bool isDone => done;
    }
}
