/*
 * Seeds a throwaway storage bucket and persistent-data folder, runs example.dll against them as a
 * child process, and keeps its standard output in Out and standard error in Log. The constructor
 * seeds the folders before any Run. One instance may run several times, and each launch then sees
 * the prefs and cache left by the one before. During a Run a background thread plays HTTP proxy,
 * answering each request with the given geolocation body or a 503 and recording the request line
 * in Lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example, as the README does, on a bucket and a persistent folder of the test's own,
/// types the given lines and keeps what it printed: the screens that "show" printed, and the log.
/// The geolocation lookup reaches a server on this machine through http_proxy.
/// </summary>
sealed class App
{
    /// <summary>
    /// A fresh, uniquely named temp folder per instance, so separate instances share no files.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("soundboard").FullName;
    public string Bucket { get { return Path.Combine(Dir, "bucket"); } }
    public string Persist { get { return Path.Combine(Dir, "persist"); } }
    /// <summary>
    /// Null until Run; each Run overwrites both.
    /// </summary>
    public string Out, Log;
    /// <summary>
    /// Locked because the proxy thread adds to it; never cleared, so it grows across Runs.
    /// </summary>
    public readonly List<string> Lookups = new List<string>();

    /// <summary>Sorted by likes: BRUH (2M), SIREN (1.5K), BOOM, DOG, DRUMS; HIDDEN is disabled.</summary>
    public static readonly string[] Sounds =
    {
        Entry(2024010120100001, "SIREN", "siren.mp3", 1, 1500),
        Entry(2024010120200001, "DOG", "dog.mp3", 2, 12),
        Entry(2024010120300001, "BRUH", "bruh.mp3", 3, 2000000),
        Entry(2024010120400001, "DRUMS", "drums.mp3", 4, 7),
        Entry(2024010120500001, "BOOM", "boom.mp3", 5, 300),
        Entry(2024010120400002, "HIDDEN", "hidden.mp3", 4, 9999999, false),
    };

    /// <summary>
    /// With cached false, persist/blixx exists but holds no sfx.json, so the example starts without
    /// a local catalogue; prefs, when given, becomes PlayerPrefs.json verbatim.
    /// </summary>
    public App(bool cached = true, string prefs = null)
    {
        Directory.CreateDirectory(Bucket);
        Directory.CreateDirectory(Path.Combine(Persist, "blixx"));
        foreach (string legal in new[] { "tos.txt", "privacy_policy.txt", "dmca.txt" })
            File.WriteAllText(Path.Combine(Bucket, legal), "Text of " + legal);
        // Only the five enabled sounds get files; the disabled entry has none.
        foreach (string sound in new[] { "siren", "dog", "bruh", "drums", "boom" })
            File.WriteAllText(Path.Combine(Bucket, sound + ".mp3"), "ID3 " + sound);
        Catalogue(Bucket, Sounds);
        if (cached)
            Catalogue(Path.Combine(Persist, "blixx"), Sounds);
        if (prefs != null)
            File.WriteAllText(Path.Combine(Persist, "PlayerPrefs.json"), prefs);
    }

    /// <summary>
    /// Property names come from the parameters, except likes, which becomes likeCount; the output
    /// is compact, as in "likeCount":12 with no space after the colon.
    /// </summary>
    public static string Entry(long id, string name, string file, int category, int likes, bool enabled = true)
    {
        return JsonSerializer.Serialize(new { id, name, file, category, likeCount = likes, dateCreated = "2024-01-01T00:00:00", enabled });
    }

    public static void Catalogue(string folder, IEnumerable<string> entries)
    {
        // Entries are pasted in as raw JSON text and any existing file is overwritten.
        File.WriteAllText(Path.Combine(folder, "sfx.json"), "{\"sfx_items\": [" + string.Join(",\n", entries) + "]}");
    }

    public Dictionary<string, int> Prefs
    {
        // Throws if the example wrote no PlayerPrefs.json or a value is not an integer.
        get { return JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(Path.Combine(Persist, "PlayerPrefs.json"))); }
    }

    /// <summary>What each "show" printed, in order.</summary>
    public string[] Screens
    {
        // Takes the text after each "> show" line up to the next "> " prompt; output lines ">
        // show", "A", "B", "> quit" give one screen holding A and B.
        get { return Out.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray(); }
    }

    /// <summary>Runs the lines, then quit. geolocation is the lookup's answer, or null for a
    /// failed lookup (HTTP 503); latency is how many seconds each storage download takes.</summary>
    public App Run(string lines, string geolocation = null, bool offline = false, double latency = 0)
    {
        // Port 0 lets the system pick a free port, read back below for http_proxy.
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        // A background thread cannot keep the test process alive; it ends when Stop makes the
        // accept fail.
        new Thread(() => Answer(proxy, geolocation)) { IsBackground = true }.Start();
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Persist;
        start.Environment["FIREBASE_STORAGE_DIR"] = Bucket;
        // Invariant culture keeps the decimal point, so 0.5 is passed as "0.5" on any locale.
        start.Environment["FIREBASE_STORAGE_LATENCY"] = latency.ToString(System.Globalization.CultureInfo.InvariantCulture);
        start.Environment["UNITY_INTERNET_REACHABILITY"] = offline ? "NotReachable" : "ReachableViaLocalAreaNetwork";
        start.Environment["http_proxy"] = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
        // An inherited no_proxy list could otherwise send the lookup past the local proxy.
        start.Environment.Remove("no_proxy");
        start.Environment.Remove("NO_PROXY");
        using (Process process = Process.Start(start))
        {
            // Standard error is drained concurrently so a full error pipe cannot stall the child
            // while standard output is read to its end.
            var log = process.StandardError.ReadToEndAsync();
            // The trailing quit lets the example exit, which closes its output and ends ReadToEnd.
            process.StandardInput.Write(lines + "\nquit\n");
            Out = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Log = log.Result;
        }
        proxy.Stop();
        return this;
    }

    /// <summary>
    /// Serves one connection at a time until the listener stops: records the request line, skips
    /// the headers, replies and closes.
    /// </summary>
    private void Answer(TcpListener proxy, string geolocation)
    {
        try
        {
            while (true)
            {
                using (TcpClient client = proxy.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    lock (Lookups)
                        Lookups.Add(reader.ReadLine());
                    // ReadLine gives an empty string at the blank line ending the headers and null
                    // if the client closes first; either ends the skip.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    string body = geolocation ?? "{}";
                    string status = geolocation == null ? "503 Service Unavailable" : "200 OK";
                    byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: "
                        + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                    stream.Write(reply);
                }
            }
        }
        catch (SocketException)
        {
        }
    }
}
