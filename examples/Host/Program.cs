// The host program: starts the stand-in server in this process, registers the scenes, loads
// PreSplash and runs the engine stand-in's frame loop at the wall clock's pace, standing in for the
// device's screen and touch with typed commands, one a line:
//   click <name or path>          a tap on that object
//   drag <x> <y> <dx> <dy> [n] [onto]   a touch on the shoot area at (x, y) moved by (dx, dy) over n
//                                 frames (the last onto that object), then released
//   show                          the panels shown, with their labels' texts and their buttons
//   wait <frames | name[|name]>   let frames pass (or until an object of one of those names is shown)
//   pause [off]                   the app goes to the background (the home button), or comes back
//   quit
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const int WaitLimit = 30 * 120;

    public static int Main(string[] args)
    {
        var server = new StandInServer.GameServer();
        server.Start();
        EngineHost.RealTime = true;
        EngineHost.DataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "device");
        Boot(StandInServer.GameServer.LocalUrl(server.HttpPort));
        var lines = new BlockingCollection<string>();
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        while (!EngineHost.QuitRequested)
        {
            EngineHost.Frame();
            if (!lines.TryTake(out string line)) { if (lines.IsCompleted) break; continue; }
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try { Console.WriteLine(Command(words)); }
            catch (Exception e) { Console.WriteLine("> " + e.Message); }
        }
        EngineHost.Quit();
        server.Stop();
        return 0;
    }

    // The device's start: the scenes registered, the server's URLs pointed at this machine, and
    // the first scene loaded.
    public static void Boot(Func<string, string> rewriteUrl)
    {
        HostScenes.Register();
        EngineHost.RewriteUrl = rewriteUrl;
        SceneManager.LoadScene("PreSplash");
    }

    public static string Command(string[] words)
    {
        string arg = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "click":
                GameObject go = Find(arg) ?? throw new ArgumentException("no object shown is named " + arg);
                UICamera.Click(go);
                return "> clicked " + Path(go.transform);
            case "drag":
                float[] v = words.Skip(1).TakeWhile(w => float.TryParse(w, out _)).Select(float.Parse).ToArray();
                GameObject onto = words.Length > v.Length + 1 ? Find(words[^1]) ?? throw new ArgumentException("no object shown is named " + words[^1]) : null;
                Drag(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]), v.Length > 4 ? (int)v[4] : 10, onto);
                return "> dragged";
            case "show":
                return Show();
            case "wait":
                if (int.TryParse(arg, out int frames)) EngineHost.Run(frames);
                else if (!EngineHost.RunUntil(() => arg.Split('|').Any(n => Find(n) != null), WaitLimit)) return "> " + arg + " is not shown";
                return "> waited";
            case "pause":
                EngineHost.Pause(arg != "off");
                return arg != "off" ? "> paused" : "> resumed";
        }
        return "> commands: click <name or path> | drag <x> <y> <dx> <dy> [frames] [onto] | show | wait <frames or name> | pause [off] | quit";
    }

    // A shown object by name, or by a path whose last names match (e.g. "PanelModeSelect/btnRanking"),
    // on the topmost panel that shows one.
    public static GameObject Find(string nameOrPath) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => ("/" + Path(t)).EndsWith("/" + nameOrPath.TrimStart('/')))
            .Select(t => (t, panel: t.GetComponentInParent<UIPopupPanel>()?.GetComponent<UIPanel>()))
            .Where(f => f.panel == null || f.panel.alpha != 0f).OrderByDescending(f => f.panel?.depth ?? int.MaxValue)
            .FirstOrDefault().t?.gameObject;

    // A touch on the shoot area (the in-game common panel): pressed there, moved over frames (at
    // the last onto the given object, if any), released.
    public static void Drag(Vector2 from, Vector2 by, int frames, GameObject onto = null)
    {
        GameObject area = Find("IngameCommon");
        UICamera.Press(area, true);
        EngineHost.InjectTouch(new Touch { position = from, phase = TouchPhase.Began });
        EngineHost.Frame();
        for (int i = 1; i <= frames; i++)
        {
            EngineHost.InjectTouch(new Touch { position = from + by * ((float)i / frames), phase = TouchPhase.Moved });
            UICamera.Drag(by / frames, i == frames ? onto : null);
            EngineHost.Frame();
        }
        EngineHost.InjectTouch(new Touch { position = from + by, phase = TouchPhase.Ended });
        UICamera.Press(area, false);
        EngineHost.Frame();
    }

    // The panels shown (topmost last), the texts of their labels and their buttons.
    public static string Show() => string.Join("\n", UnityEngine.Object.FindObjectsOfType<UIPopupPanel>()
        .Where(p => p.gameObject.activeInHierarchy && p.GetComponent<UIPanel>()?.alpha != 0f).OrderBy(p => p.GetComponent<UIPanel>()?.depth)
        .Select(p => "[" + p.name + "]" + string.Concat(p.GetComponentsInChildren<UILabel>()
            .Where(l => l.text != "").Select(l => "\n  " + Within(p, l) + ": " + l.text))
        + "\n  buttons: " + string.Join(", ", p.GetComponentsInChildren<UIEventListener>().Where(b => b.onClick != null).Select(b => Within(p, b)))));

    static string Within(Component panel, Component c) => c.transform == panel.transform ? c.name : Path(c.transform).Substring(Path(panel.transform).Length + 1);

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
