// The Unity player's part: boots the game on the stand-in, loads the first scene ("Bootstrap",
// holding its one BootstrapSceneStarter) and steps frames in real time, turning each line typed on
// standard input into input: a key name (f5, escape, space, ...) presses that key for one frame,
// `click X Y` moves the mouse there and clicks, `quit` ends.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using NORDERIA.Bootstrap;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityStandIn;

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Add(line);
    lines.Add("quit");
}) { IsBackground = true }.Start();

Host.RunInitializeMethods(typeof(AppRoot).Assembly);
Console.WriteLine($"[Player] AppRoot {(AppRoot.Exists ? "booted" : "missing")}");
SceneManager.LoadScene("Bootstrap");
new GameObject("BootstrapSceneStarter").AddComponent<BootstrapSceneStarter>();
string scene = "";

var clock = Stopwatch.StartNew();
double last = 0;
bool quit = false;
while (!quit)
{
    Action pending = null;
    while (lines.TryTake(out string line))
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        if (words[0] == "quit") quit = true;
        else if (words[0] == "click" && words.Length == 3)
        {
            Host.SetMousePosition(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
            Console.WriteLine($"[Player] click {words[1]} {words[2]}");
            Host.SetMouseButton(0, true);
            pending += () => Host.SetMouseButton(0, false);
        }
        else if (Enum.TryParse(words[0], true, out Key key))
        {
            Console.WriteLine($"[Player] {key}");
            Host.SetKey(key, true);
            pending += () => Host.SetKey(key, false);
        }
        else
        {
            Console.WriteLine($"? {line}  (a key name, click X Y, or quit)");
        }
    }
    double now = clock.Elapsed.TotalSeconds;
    Host.Step((float)(now - last));
    last = now;
    if (SceneManager.GetActiveScene().name != scene)
    {
        scene = SceneManager.GetActiveScene().name;
        Console.WriteLine($"[Player] scene {scene}");
    }
    pending?.Invoke();
    Thread.Sleep(16);
}
