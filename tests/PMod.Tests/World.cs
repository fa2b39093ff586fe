using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DefineEnum;
using PMod.Category;
using PMod.Console;
using PMod.Overworld;
using UnityEngine;
using KeyMap = MyGame.InputStatus.KeyMap;

// The game booted once with the mod, shared by every test: the engine stand-in keeps one world per
// process, and the mod's classes keep its singletons in static fields. The save file and the
// recordings go to a new folder.
internal static class World {
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "pmod-tests-" + Guid.NewGuid().ToString("N"));

    static World() {
        Directory.CreateDirectory(Dir);
        Environment.SetEnvironmentVariable("PMOD_SAVE_DIR", Dir);
        GameBoot.Boot();
        EngineLoop.RunFrame();
    }

    // Every test starts from the same place: no attempt running, the console closed, the star
    // screen on the earth with MAS1 hovered under Any%.
    public static void Boot() {
        foreach (GameManager game in UnityEngine.Object.FindObjectsOfType<GameManager>().Where(g => g.isRunning)) game.Quit();
        Frames();
        CloseConsole();
        Overworld().HoverMission(GAMEINFO_MIS.MAS1);
        for (int i = 0; i < 40 && Get<PModOverworld>().ActiveCategoryTag() != CATEGORY_TAG.ANY; i++) TapPad(KeyMap.Y);
    }

    public static T Get<T>() where T : MonoBehaviour => SingletonMonoBehaviour<T>.Instance;

    public static void Frames(int n = 1) => EngineLoop.RunFrames(n);

    public static InputPadBase Pad => Get<MyGame.InputController>().Pad(0);

    // A pad button held for one frame.
    public static void TapPad(KeyMap button) {
        Pad.SetDown(button, true);
        Frames();
        Pad.SetDown(button, false);
    }

    public static StartsMover Overworld() {
        StartsMover mover = UnityEngine.Object.FindObjectOfType<StartsMover>();
        if (mover == null) {
            StartsMover.Open(StartsMover.STAR_KIND.EARCH);
            Frames();
            mover = UnityEngine.Object.FindObjectOfType<StartsMover>();
        }
        return mover;
    }

    // Star screen, hover, Y until the category is tag, confirm; the attempt starts once the game
    // scene has loaded, then runs past the game's start demo.
    public static GameManager Attempt(GAMEINFO_MIS mission, CATEGORY_TAG tag) {
        StartsMover mover = Overworld();
        mover.HoverMission(mission);
        for (int i = 0; i < 40 && Get<PModOverworld>().ActiveCategoryTag() != tag; i++) TapPad(KeyMap.Y);
        Assert(Get<PModOverworld>().ActiveCategoryTag() == tag, $"category {tag} is not offered for {mission}");
        InputQueue.TapKey(KeyCode.Return); // confirmed on the keyboard, so its icons show
        Frames();
        Assert(mover.ConfirmMission(mission), "the mission did not start");
        Frames(2);
        GameManager game = UnityEngine.Object.FindObjectsOfType<GameManager>().First(g => g.isRunning);
        Ticks(game, GameManager.START_DEMO_TICKS);
        return game;
    }

    // Runs frames until the game has made n more physics ticks (at most 10 s of frames).
    public static void Ticks(GameManager game, int n) {
        int target = game.ticks + n;
        for (int i = 0; i < 600 && game.ticks < target; i++) Frames();
    }

    // Types a command into the console (opened if closed) and returns the lines it added.
    public static string Console(string command) {
        PModConsole console = Get<PModConsole>();
        if (!console.IsActive()) {
            InputQueue.TapKey(KeyCode.BackQuote);
            Frames();
        }
        string before = ConsoleText();
        InputQueue.TypeText(command);
        InputQueue.TapKey(KeyCode.Return);
        Frames();
        string after = ConsoleText();
        int common = Enumerable.Range(0, before.Length + 1).Last(n => after.StartsWith(before.Substring(before.Length - n)));
        return after.Substring(common);
    }

    public static string ConsoleText() {
        var output = (ConsoleOutput)typeof(PModConsole).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<PModConsole>());
        return output.GetString();
    }

    public static void CloseConsole() {
        if (Get<PModConsole>().IsActive()) {
            InputQueue.TapKey(KeyCode.BackQuote);
            Frames();
        }
    }

    private static void Assert(bool condition, string message) {
        if (!condition) throw new InvalidOperationException(message);
    }
}
