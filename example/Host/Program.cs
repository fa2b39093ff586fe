// The host's part for PMod: a console program that plays the engine and the game for the mod.
// It reads host actions from standard input, one per line, and prints the console's new output
// after each action and, on request, what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DefineEnum;
using PMod.Console;
using PMod.Gameplay;
using PMod.Gameplay.Noclip;
using PMod.Overworld;
using PMod.Recording;
using UnityEngine;
using KeyMap = MyGame.InputStatus.KeyMap;

/// <summary>
/// Actions run one at a time, in input order, against the engine. The only state kept between them
/// is the console text last seen, held in lastConsole.
/// </summary>
public static class Program {
    // Each action with the number of arguments it needs.
    private static readonly Dictionary<string, (int args, Action<string[]> run)> actions = new Dictionary<string, (int, Action<string[]>)> {
        // args is only a minimum that Main checks before calling. Optional arguments are read
        // through a.Length, so "frames" alone runs 1 frame. "type" rejoins its words with single
        // spaces, so runs of spaces typed on the line do not reach the game.
        ["frames"] = (0, a => EngineLoop.RunFrames(a.Length > 0 ? int.Parse(a[0]) : 1)),
        ["press"] = (1, a => InputQueue.PressKey(Key(a[0]))),
        ["release"] = (1, a => InputQueue.ReleaseKey(Key(a[0]))),
        ["tap"] = (1, a => { InputQueue.TapKey(Key(a[0])); EngineLoop.RunFrame(); }),
        ["type"] = (1, a => InputQueue.TypeText(string.Join(" ", a))),
        ["enter"] = (0, a => { InputQueue.TapKey(KeyCode.Return); EngineLoop.RunFrame(); }),
        ["click"] = (2, a => Click(Num(a[0]), Num(a[1]))),
        ["pointer"] = (2, a => { MovePointer(Num(a[0]), Num(a[1])); EngineLoop.RunFrame(); }),
        ["scroll"] = (1, a => Scroll(Num(a[0]))),
        ["screen"] = (0, a => PrintScreen()),
        ["pad"] = (1, a => Pad(Parse<KeyMap>(a[0]), a.Length > 1 ? a[1] : "tap")),
        ["stick"] = (2, a => Stick(a.Select(Num).ToArray())),
        ["boost"] = (1, a => Pad(KeyMap.B, a[0] == "on" ? "down" : "up")),
        ["overworld"] = (0, a => { StartsMover.Open(a.Length > 0 ? Parse<StartsMover.STAR_KIND>(a[0]) : StartsMover.STAR_KIND.EARCH); EngineLoop.RunFrame(); }),
        ["fly"] = (1, a => Mover().FlyTo(Parse<StartsMover.STAR_KIND>(a[0]), a.Length > 1 && a[1] == "fastest")),
        ["hover"] = (1, a => Mover().HoverMission(Parse<GAMEINFO_MIS>(a[0]))),
        ["confirm"] = (1, a => Confirm(Parse<GAMEINFO_MIS>(a[0]))),
        ["exitobject"] = (0, a => Mover().ExitEarchObject()),
        ["nextlist"] = (0, a => Mover().AdvanceList()),
        ["category"] = (1, a => Category(a[0])),
        ["attempt"] = (1, a => Attempt(Parse<GAMEINFO_MIS>(a[0]), a.Length > 1 ? a[1] : null)),
        ["grow"] = (1, a => Game().growRequest += Num(a[0])),
        ["move"] = (3, a => Game().moveRequest = new Vector3(Num(a[0]), Num(a[1]), Num(a[2]))),
        ["collect"] = (0, a => Collect(a.Length > 0 ? a[0] : "next")),
        ["area"] = (1, a => Game().ChangeArea(int.Parse(a[0]))),
        ["skip"] = (0, a => Game().keySkipRequest = true),
        ["pause"] = (0, a => Game().Pause()),
        ["unpause"] = (0, a => Game().Unpause()),
        ["quit"] = (0, a => { Game().Quit(); EngineLoop.RunFrame(); }),
        ["finish"] = (0, a => { Game().Finish(); EngineLoop.RunFrame(); }),
        ["status"] = (0, a => PrintStatus()),
        ["clipboard"] = (0, a => { if (a.Length > 0) GUIUtility.systemCopyBuffer = string.Join(" ", a); else System.Console.WriteLine(GUIUtility.systemCopyBuffer); }),
        ["console"] = (0, a => System.Console.Write(TakeConsoleOutput(true))),
    };

    /// <summary>
    /// Printed after an unknown action or a missing argument, so the format shown for each action
    /// must stay in step with the dictionary above.
    /// </summary>
    private const string USAGE = "frames N | press/release/tap KEY | type TEXT | enter | click X Y | pointer X Y | scroll DY | screen | pad BUTTON [down|up|tap] | "
        + "stick LX LY [RX RY] | boost on|off | overworld [PLANET] | fly PLANET [fastest] | hover MISSION | confirm MISSION | exitobject | "
        + "nextlist | category TAG | attempt MISSION [TAG] | grow CM | move X Y Z | collect [INDEX|next|all] | area N | skip | pause | "
        + "unpause | quit | finish | status | clipboard [TEXT] | console";

    /// <summary>
    /// Starts empty, so the first TakeConsoleOutput reports the whole console text as new.
    /// </summary>
    private static string lastConsole = "";

    /// <summary>
    /// Booting and running one frame before reading input lets the first PrintNews show what the
    /// console wrote while starting.
    /// </summary>
    public static void Main() {
        GameBoot.Boot();
        EngineLoop.RunFrame();
        PrintNews();
        string line;
        while ((line = System.Console.ReadLine()) != null) {
            // Splitting on single spaces with empty entries removed means leading, trailing or
            // repeated spaces never produce empty arguments.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (!actions.TryGetValue(words[0], out var action)) {
                System.Console.WriteLine($"unknown action: {words[0]} (actions: {USAGE})");
                continue;
            }
            // Extra words pass the check and are handed on, so actions that read no more arguments
            // simply ignore them.
            if (words.Length - 1 < action.args) {
                System.Console.WriteLine($"[host] {words[0]}: missing argument (actions: {USAGE})");
                continue;
            }
            try {
                action.run(words.Skip(1).ToArray());
            } catch (HostError e) {
                System.Console.WriteLine($"[host] {e.Message}");
            } catch (Exception e) {
                PrintError(e);
            }
            // Runs after failed actions too, so console lines and engine errors from an action
            // that stopped partway still appear. Unknown or short lines skip it through continue.
            PrintNews();
        }
    }

    private static KeyCode Key(string name) => Parse<KeyCode>(name);

    private static T Parse<T>(string name) where T : struct => (T)Enum.Parse(typeof(T), name, true);

    private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Fails with a HostError when no StartsMover is found, so star-screen actions report the
    /// problem instead of calling into null.
    /// </summary>
    private static StartsMover Mover() => UnityEngine.Object.FindObjectOfType<StartsMover>() ?? throw new HostError("not on the star screen (try: overworld)");

    private static GameManager Game() {
        GameManager game = UnityEngine.Object.FindObjectOfType<GameManager>();
        // An existing GameManager is not enough: the attempt must also be running, or the action
        // is refused.
        return game != null && game.isRunning ? game : throw new HostError("no attempt is running (try: attempt MISSION)");
    }

    // The pointer moves there (a frame to hover), then presses and lets go (a frame).
    private static void Click(float x, float y) {
        MovePointer(x, y);
        EngineLoop.RunFrame();
        InputQueue.Click(x, y);
        EngineLoop.RunFrame();
    }

    // The Windows cursor (read by noclip turning) follows the pointer; both in GUI coordinates.
    private static void MovePointer(float x, float y) {
        InputQueue.MoveMouse(x, y);
        // The casts drop the fraction, so a pointer at 10.7, 20.2 puts the cursor at 10, 20.
        WindowsCursor.SetCursorPos(new WindowsCursor.CursorPoint { x = (int)x, y = (int)y });
    }

    // The wheel turns where the pointer is (Input.mousePosition has its origin at the bottom left).
    private static void Scroll(float dy) {
        // Converts to a top-left origin for the queue. On a screen 600 high, a pointer at mouse y
        // 100 scrolls at GUI y 500.
        InputQueue.Scroll(Input.mousePosition.x, Screen.height - Input.mousePosition.y, dy);
        EngineLoop.RunFrame();
    }

    // A button held down or let up; a tap holds it for one frame.
    private static void Pad(KeyMap button, string how) {
        InputPadBase pad = SingletonMonoBehaviour<MyGame.InputController>.Instance.Pad(0);
        // Any word other than "up" holds the button, so "down", "tap" and an unknown word all
        // press it. Only "tap" runs a frame and lets go; "down" and "up" leave it that way until
        // changed.
        pad.SetDown(button, how != "up");
        if (how == "tap") {
            EngineLoop.RunFrame();
            pad.SetDown(button, false);
        }
    }

    // Both sticks forward roll the katamari; the right stick takes the left's values unless given.
    private static void Stick(float[] v) {
        InputPadBase pad = SingletonMonoBehaviour<MyGame.InputController>.Instance.Pad(0);
        // Runs no frame, so the sticks keep these values across later actions until the next
        // "stick". With three values, the third is ignored and the right stick copies the left.
        pad.leftStick = new Vector2(v[0], v[1]);
        pad.rightStick = v.Length >= 4 ? new Vector2(v[2], v[3]) : pad.leftStick;
    }

    // The game starts a confirmed mission once its scene has loaded (next frame).
    private static void Confirm(GAMEINFO_MIS mission) {
        // The frame runs even when ConfirmMission returns false, so the game still advances one
        // frame.
        if (!Mover().ConfirmMission(mission)) System.Console.WriteLine("(the mission did not start)");
        EngineLoop.RunFrame();
    }

    // Y on the earth cycles the category until it is tag.
    private static void Category(string tag) {
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        // Each Y tap runs a frame. The limit of 30 stops the loop when the tag is never reached,
        // and the line below then prints whatever category it ended on. Tags are compared by name,
        // ignoring case.
        for (int i = 0; i < 30 && !overworld.ActiveCategoryTag().ToString().Equals(tag, StringComparison.OrdinalIgnoreCase); i++) Pad(KeyMap.Y, "tap");
        System.Console.WriteLine($"category: {overworld.ActiveCategoryTag()}");
    }

    // Star screen (when not there), hover, the category, confirm (after a Return: the keyboard's icons show).
    private static void Attempt(GAMEINFO_MIS mission, string tag) {
        // Runs the overworld action with no arguments, which opens on EARCH and runs a frame, so
        // Mover() below finds the star screen.
        if (UnityEngine.Object.FindObjectOfType<StartsMover>() == null) actions["overworld"].run(new string[0]);
        Mover().HoverMission(mission);
        if (tag != null) Category(tag);
        InputQueue.TapKey(KeyCode.Return);
        EngineLoop.RunFrame();
        Confirm(mission);
    }

    private static void Collect(string which) {
        GameManager game = Game();
        // "all" queues the index of every non-null object not yet attached to the katamari. "next"
        // queues -1, and any other word must parse as an index. Requests are appended to the
        // game's list, not applied here.
        if (which == "all") game.collectRequests.AddRange(SingletonMonoBehaviour<GlobalWork>.Instance.monoCtrlIndex.Where(p => p != null && !p.IsAttachedToKatamari).Select(p => p.monoControlIndex));
        else game.collectRequests.Add(which == "next" ? -1 : int.Parse(which));
    }

    private static void PrintStatus() {
        PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        GameManager game = UnityEngine.Object.FindObjectOfType<GameManager>();
        RunState run = gameplay.CurrentRunState();
        // A run with no score yet prints "-".
        string state = run == null ? "no attempt yet" : $"timer {gameplay.TimerText()} dq {run.dq} completed {run.completed} score {run.score?.ToPrimaryString() ?? "-"}";
        System.Console.WriteLine($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} mission {gWork.playMission} category {gameplay.ActiveCategoryTag()} | {(game != null && game.isRunning ? (game.isPaused ? "paused" : "running") : "not running")} | {state}");
        System.Console.WriteLine($"game time {gWork.u32GameTime} remain {gWork.s32RemainTime} area {gWork.playArea} size {gWork.katamariDiameter[0]:0.##}cm goal {gWork.f32ClearDiameter:0.##}cm "
            + $"at {gWork.katamariPosition} objects {gameplay.AttachedObjectCount()} theme {gWork.u16CatchCountB} speed x{gameplay.CurrentGameSpeedMultiplier()} freeze {gameplay.IsFreezeActive()} "
            + $"recording {SingletonMonoBehaviour<RecordingManager>.Instance.GetRecordingMode()}");
        GameObject camera = gameplay.GetPlayerCamera();
        if (camera != null) System.Console.WriteLine($"camera at {camera.transform.position} turned {camera.transform.rotation.eulerAngles}");
        // Shown whenever a GameManager exists, even when no attempt is running.
        if (game != null) System.Console.WriteLine($"started with cousin {game.cousin?.ToString() ?? "none"} presents {(game.presents.Length > 0 ? string.Join(",", game.presents) : "none")} bgm {game.bgm?.ToString() ?? "none"} "
            + $"| king said {game.sMsgSys.firstMessages.Count} held back {game.sMsgSys.heldBackMessages} comments {game.sMsgSys.kingComments} | hud registered {game.hudController != null} size {(game.sizeText.gameObject.activeSelf ? "shown" : "hidden")} "
            + $"| prince at {gWork.player[0].objOuji.transform.position} | katamari alpha {gWork.player[0].katamari.GetComponent<MeshRenderer>().material.color.a}");
        StartsMover mover = UnityEngine.Object.FindObjectOfType<StartsMover>();
        if (mover != null) System.Console.WriteLine($"star screen on {mover.planet}: the prince walks the earth at {SingletonMonoBehaviour<PModOverworld>.Instance.EarthMovementSpeed}/s, at {mover.earthPosition} "
            + $"| star points shown: {string.Join(" ", mover.starPoints.Values.Select(p => $"{p.name} [{Shown(p)}]"))}");
        CoroCoroHitter ball = UnityEngine.Object.FindObjectOfType<CoroCoroHitter>();
        if (ball != null) System.Console.WriteLine($"title: slot {UnityEngine.Object.FindObjectOfType<Title2Manager>().selectedSlot}, the ball at {ball.transform.position} holds [{Shown(ball)}]");
    }

    // The objects shown under c (each with its turn about z, if turned).
    private static string Shown(Component c) {
        // Skip(1) leaves out c's own transform, which GetComponentsInChildren includes. The z turn
        // is printed in whole degrees and is left off when it is exactly zero.
        return string.Join(" ", c.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name + (t.eulerAngles.z != 0f ? $"@{t.eulerAngles.z:0}" : "")));
    }

    // The lines the console's output gained since the last call: it appends, drops lines from the
    // top or clears, so the new lines follow the longest tail of the old text that starts the new.
    private static string TakeConsoleOutput(bool always) {
        // The console's output is a non-public instance field named "output", so it is read
        // through reflection.
        var output = (ConsoleOutput)typeof(PModConsole).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SingletonMonoBehaviour<PModConsole>.Instance);
        string now = output.GetString();
        string[] before = Lines(lastConsole), after = Lines(now);
        // Finds the fewest lines dropped from the top of the old text so that the rest begins the
        // new text. With before [a,b,c] and after [b,c,d], t=1 matches, and below only d is
        // reported. t = before.Length always matches (empty against empty), so after a clear all
        // new lines count as news.
        int dropped = Enumerable.Range(0, before.Length + 1).First(t => after.Take(before.Length - t).SequenceEqual(before.Skip(t)));
        lastConsole = now;
        string news = string.Concat(after.Skip(before.Length - dropped).Select(l => "| " + l + "\n"));
        // PrintNews passes false and prints nothing when there is no news; the "console" action
        // passes true so it always answers.
        return news.Length > 0 || !always ? news : "(no new console output)\n";
    }

    /// <summary>
    /// Trailing newlines are trimmed first so the split does not end in an empty line, and an empty
    /// text gives no lines at all.
    /// </summary>
    private static string[] Lines(string text) => text.Length == 0 ? new string[0] : text.TrimEnd('\n').Split('\n');

    private static void PrintNews() {
        System.Console.Write(TakeConsoleOutput(false));
        // Clearing after printing shows each engine error once.
        foreach (Exception e in EngineLoop.Errors) PrintError(e);
        EngineLoop.Errors.Clear();
    }

    private static void PrintError(Exception e) {
        // Exceptions from reflected calls are wrapped, so the inner exception is shown when there
        // is one.
        if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
        System.Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
        // Only the first four stack trace lines are printed; an exception with no trace prints one
        // empty indented line.
        foreach (string frame in (e.StackTrace ?? "").Split('\n').Take(4)) System.Console.WriteLine("   " + frame.Trim());
    }

    private static void PrintScreen() {
        // A fresh frame is run first so the GUI, text and GL records describe the current state.
        EngineLoop.RunFrame();
        System.Console.WriteLine($"--- frame {EngineLoop.FrameCount} ---");
        // A control with no text shows its size instead (a gauge's bar).
        foreach (GUIRecord r in GUIRecorder.Records)
            System.Console.WriteLine($"[{r.Kind} {r.Rect.x:0},{r.Rect.y:0}] {(r.Text.Length > 0 ? r.Text : $"{r.Rect.width:0}x{r.Rect.height:0}")}");
        foreach (string text in EngineLoop.VisibleTexts()) System.Console.WriteLine($"[Text] {text}");
        foreach (GLPrimitive p in GL.Recorded) {
            // At most eight vertices, each with two decimals, are listed; the "…" below marks the
            // rest.
            string vertices = string.Concat(p.vertices.Take(8).Select(v => " " + v.ToString("F2")));
            System.Console.WriteLine($"[GL {GL_MODES[p.mode]} {p.color}] {p.vertices.Count} vertices:{vertices}{(p.vertices.Count > 8 ? " …" : "")}");
        }
    }

    /// <summary>
    /// Turns GL mode numbers into names for PrintScreen's GL lines.
    /// </summary>
    private static readonly Dictionary<int, string> GL_MODES = new Dictionary<int, string> {
        [GL.LINES] = "LINES", [GL.LINE_STRIP] = "LINE_STRIP", [GL.TRIANGLES] = "TRIANGLES", [GL.TRIANGLE_STRIP] = "TRIANGLE_STRIP", [GL.QUADS] = "QUADS",
    };
}

// A host action that cannot be done now.
public class HostError : Exception {
    /// <summary>
    /// Main shows the message after "[host]", so it should say in user terms what to do instead.
    /// </summary>
    public HostError(string message) : base(message) { }
}
