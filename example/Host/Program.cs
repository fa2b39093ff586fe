// The host's part for PMod: a console program that plays the engine and the game for the mod.
// It reads host actions from standard input, one per line, and prints what the screen shows on request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program {
    private static readonly Dictionary<string, Action<string[]>> actions = new Dictionary<string, Action<string[]>> {
        ["frames"] = a => EngineLoop.RunFrames(a.Length > 0 ? int.Parse(a[0]) : 1),
        ["press"] = a => InputQueue.PressKey(Key(a[0])),
        ["release"] = a => InputQueue.ReleaseKey(Key(a[0])),
        ["tap"] = a => InputQueue.TapKey(Key(a[0])),
        ["type"] = a => InputQueue.TypeText(string.Join(" ", a)),
        ["enter"] = a => InputQueue.TapKey(KeyCode.Return),
        ["click"] = a => InputQueue.Click(Num(a[0]), Num(a[1])),
        ["screen"] = a => PrintScreen(),
    };

    public static void Main() {
        Boot();
        string line;
        while ((line = System.Console.ReadLine()) != null) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (!actions.TryGetValue(words[0], out Action<string[]> action)) {
                System.Console.WriteLine($"unknown action: {words[0]} (actions: {string.Join(", ", actions.Keys)})");
                continue;
            }
            action(words.Skip(1).ToArray());
        }
    }

    // What the game does at boot: its global work and managers come alive.
    private static void Boot() {
        SingletonMonoBehaviour<GlobalWork>.Instance.ToString();
        SingletonMonoBehaviour<GlobalManager>.Instance.ToString();
        SingletonMonoBehaviour<GameManager>.Instance.ToString();
        EngineLoop.RunFrame();
    }

    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static void PrintScreen() {
        EngineLoop.RunFrame();
        System.Console.WriteLine($"--- frame {EngineLoop.FrameCount} ---");
        foreach (GUIRecord r in GUIRecorder.Records.Where(r => !string.IsNullOrEmpty(r.Text)))
            System.Console.WriteLine($"[{r.Kind} {r.Rect.x:0},{r.Rect.y:0}] {r.Text}");
        foreach (string text in EngineLoop.VisibleTexts()) System.Console.WriteLine($"[Text] {text}");
        foreach (Exception e in EngineLoop.Errors) System.Console.WriteLine($"[error] {e.Message}");
        EngineLoop.Errors.Clear();
    }
}
