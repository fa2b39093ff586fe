/*
 * Tests the mod's in-game console end to end through simulated input. Each test starts from a
 * fresh boot, queues keys with InputQueue and advances frames with World.Frames, then checks the
 * console text, the saved settings on disk and the game state. Tap and CtrlTap turn a key press
 * into one or two frames of input. SavedMacroOnDisk reads the XML save directly, so its checks see
 * what a later load of the file would see. QuitAttempt closes the console before quitting, so the
 * next step starts from a closed console. Tests that change saved values (font size, macros,
 * options, presents) set them back before they finish.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DefineEnum;
using PMod;
using PMod.Category;
using PMod.Console;
using PMod.Debug;
using PMod.Gameplay;
using PMod.Overworld;
using PMod.Save;
using UnityEngine;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;

public class ConsoleTests {
    /// <summary>
    /// xUnit creates a new instance for every fact, so World.Boot runs before each test.
    /// </summary>
    public ConsoleTests() => World.Boot();

    /// <summary>
    /// The expression body looks the console up on every access, so it always returns the instance
    /// registered by the current boot.
    /// </summary>
    private static PModConsole Console => World.Get<PModConsole>();

    /// <summary>
    /// The frame step after the tap lets the queued key be processed before the caller queues its
    /// next input.
    /// </summary>
    private static void Tap(KeyCode key) {
        InputQueue.TapKey(key);
        World.Frames();
    }

    /// <summary>
    /// Control is held across the whole tap and released only afterwards, with one more frame so
    /// the release is processed. A later plain Tap is then not read as a Ctrl shortcut.
    /// </summary>
    private static void CtrlTap(KeyCode key) {
        InputQueue.PressKey(KeyCode.LeftControl);
        Tap(key);
        InputQueue.ReleaseKey(KeyCode.LeftControl);
        World.Frames();
    }

    // The macro saved for key in the save file on disk, as the next start reads it.
    private static string SavedMacroOnDisk(string key) {
        XDocument save = XDocument.Load(XmlSaveFile.SavePath());
        // Matches MacroData elements by their key child. SingleOrDefault yields null when the key
        // has no entry and throws when it has more than one, so every caller also checks that the
        // save holds one entry per key.
        return save.Descendants("MacroData").Where(m => m.Element("key").Value == key).Select(m => m.Element("macro").Value).SingleOrDefault();
    }

    /// <summary>
    /// Two frames run after Quit so the quit takes effect before the caller starts another attempt
    /// or runs a command.
    /// </summary>
    private static void QuitAttempt(GameManager game) {
        World.CloseConsole();
        game.Quit();
        World.Frames(2);
    }

    [Fact]
    public void TypedCommandsShowTheirOutputHelpAndErrors() {
        World.Overworld();
        // The command help is reachable both as "speed help" and as "help speed", and both give
        // the same description.
        Assert.Contains("Commands:", World.Console("help"));
        Assert.Contains("Sets the game speed multiplier", World.Console("speed help"));
        Assert.Contains("Sets the game speed multiplier", World.Console("help speed"));
        // lockstate is the default macro of the Back button (see
        // DefaultMacrosAreSeededIntoTheSave), yet as typed text it is not a command and gets the
        // unknown-command error.
        string unknown = World.Console("lockstate");
        Assert.Contains("Error:", unknown);
        Assert.Contains("unknown command", unknown);
        Assert.Contains("Error:", World.Console("help nosuch"));
        // World.Console leaves the console open, so it has to be closed explicitly before IsActive
        // reports false.
        World.CloseConsole();
        Assert.False(Console.IsActive());
    }

    [Fact]
    public void TheConsoleOpensOnlyOutsideAnAttemptOrInEndless() {
        World.Overworld();
        Tap(KeyCode.BackQuote);
        Assert.True(Console.IsActive());
        // Left open, it closes once a non-Endless attempt runs, and the backquote cannot reopen it.
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ANY);
        Assert.False(Console.IsActive());
        Tap(KeyCode.BackQuote);
        Assert.False(Console.IsActive());
        // Pressing the backquote inside a non-Endless attempt does not disqualify the run. Running
        // a command does, as PadMacrosRunOnlyInEndlessWhileKeyMacrosRunInAnyAttempt shows.
        Assert.False(World.Get<PModGameplay>().CurrentRunState().dq);
        QuitAttempt(game);

        // In Endless the backquote toggles the console both open and closed.
        game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        Tap(KeyCode.BackQuote);
        Assert.True(Console.IsActive());
        Tap(KeyCode.BackQuote);
        Assert.False(Console.IsActive());
        QuitAttempt(game);
    }

    [Fact]
    public void UpAndDownBrowseTheHistoryBackToTheTypedLine() {
        World.Overworld();
        // Three lines are submitted and the last two are identical, so the history should hold
        // "macro" and one "help area".
        World.Console("macro");
        World.Console("help area");
        World.Console("help area");
        string before = World.ConsoleText();
        Tap(KeyCode.Return); // empty: nothing runs, nothing is stored
        Assert.Equal(before, World.ConsoleText());
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow); // the repeat was stored once, so this is "macro"
        Tap(KeyCode.Return);
        Assert.EndsWith("> macro\nNo macros are temp-bound.\n", World.ConsoleText());

        // The line is typed but not submitted. Two steps up and two steps down must bring back
        // "nosuch" itself, not a history entry or an empty line.
        InputQueue.TypeText("nosuch");
        World.Frames();
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.UpArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        Assert.Contains("> nosuch\n", World.ConsoleText());
        World.CloseConsole();
    }

    [Fact]
    public void CtrlEqualsAndMinusChangeTheFontSizeWithinLimitsAndSaveIt() {
        // The font size starts from whatever the save holds, and each Ctrl+= adds 3 to it.
        ConsoleSave save = World.Get<ConsoleSave>();
        int start = save.GetFontSize();
        // The output is cleared first, so the plain "=" tapped below only lands in the input line.
        World.Console("clear");
        CtrlTap(KeyCode.Equals);
        Assert.Equal(start + 3, save.GetFontSize());
        // The new size is written to the save file right away, not only kept in memory.
        Assert.Contains($"<fontSize>{start + 3}</fontSize>", File.ReadAllText(XmlSaveFile.SavePath()));
        Tap(KeyCode.Equals); // without Ctrl it is only typed
        Assert.Equal(start + 3, save.GetFontSize());
        // After ten more steps the size is 34, and after ten steps down it is 10. These are the
        // upper and lower limits the assertions expect.
        for (int i = 0; i < 10; i++) CtrlTap(KeyCode.Equals);
        Assert.Equal(34, save.GetFontSize());
        for (int i = 0; i < 10; i++) CtrlTap(KeyCode.Minus);
        Assert.Equal(10, save.GetFontSize());
        while (save.GetFontSize() < start) CtrlTap(KeyCode.Equals);
        save.ChangeFontSize(start - save.GetFontSize());
        World.CloseConsole();
    }

    [Fact]
    public void ASavedMacroIsWrittenAndItsKeyRunsItWithTheConsoleClosed() {
        World.Overworld();
        // The current F5 macro is kept so it can be saved back at the end.
        string old = World.Get<ConsoleSave>().GetActiveMacro(KeyCode.F5);
        Assert.Contains("saved to", World.Console("savemacro F5 clear"));
        Assert.Equal("clear", SavedMacroOnDisk("F5"));
        World.CloseConsole();
        // The output is not empty before the key press, so an empty text afterwards shows that the
        // macro "clear" ran.
        Assert.NotEqual("", World.ConsoleText());
        // With the console closed, F5 runs its macro without opening the console.
        Tap(KeyCode.F5);
        Assert.False(Console.IsActive());
        Assert.Equal("", World.ConsoleText());
        // Saves the previous F5 macro back.
        World.Console("savemacro F5 " + old);
        World.CloseConsole();
    }

    [Fact]
    public void DefaultMacrosAreSeededIntoTheSave() {
        // The file is read directly, so these defaults must be on disk even when nothing changed
        // in this boot.
        Assert.Equal("frameadvance", SavedMacroOnDisk("F1"));
        Assert.Equal("freeze", SavedMacroOnDisk("F2"));
        string listed = World.Console("savemacro");
        // savemacro with no argument lists the saved macros, with colour tags around key and
        // command. The pad bindings appear under their button names R2 and L2.
        foreach (string line in new[] { "F3</color>: <color=#ffd866>noclip", "F7</color>: <color=#ffd866>randomlevel",
                "F10</color>: <color=#ffd866>initialrng", "R2</color>: <color=#ffd866>savestate", "L2</color>: <color=#ffd866>loadstate" })
            Assert.Contains(line, listed);
        // GetActiveMacro takes a KeyCode, so the Back button's default is looked up through the
        // key code it is mapped to.
        Assert.Equal("lockstate", World.Get<ConsoleSave>().GetActiveMacro(KeyMap.Back.GetKeyCode().Value));
        World.CloseConsole();
    }

    [Fact]
    public void TempMacrosShadowSavedOnesAndAreDeletedFirst() {
        World.Overworld();
        // macro with only a key reports that key's temp binding. The next line shows that key
        // names are case-insensitive ("f1").
        Assert.Contains("No macro is temp-bound", World.Console("macro F1"));
        Assert.Contains("temp-bound to", World.Console("macro f1 help area"));
        // savemacro F1 still shows frameadvance, so a temp binding does not overwrite the saved
        // macro for the same key.
        Assert.Contains("frameadvance", World.Console("savemacro F1"));
        Assert.Contains("Listing", World.Console("macro"));
        // Splitting on the echo counts how often "help area" ran: the number of pieces is one more
        // than the number of matches.
        int runs = World.ConsoleText().Split("> help area\n").Length;
        Tap(KeyCode.F1); // console open: its own key handling runs the macro, the global hotkeys do not
        Assert.Equal(runs + 1, World.ConsoleText().Split("> help area\n").Length);
        Assert.EndsWith("> help area\n<color=#ffd866>area +[n]</color>: Moves forward by <color=#ffd866>[n]</color> load areas.\n", World.ConsoleText());
        // Deleting removes the temp binding first and leaves the saved frameadvance active.
        Assert.Contains("Deleted the macro temp-bound", World.Console("deletemacro F1"));
        Assert.Equal("frameadvance", World.Get<ConsoleSave>().GetActiveMacro(KeyCode.F1));
        Assert.Contains("no macro found", World.Console("deletemacro F9"));
        // Q is refused as a hotkey, while F keys are accepted.
        Assert.Contains("can't be used as a hotkey", World.Console("macro Q clear"));
        Assert.Contains("unrecognized key name", World.Console("deletemacro NOKEY"));
        World.CloseConsole();
    }

    [Fact]
    public void PadMacrosRunOnlyInEndlessWhileKeyMacrosRunInAnyAttempt() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ANY);
        PModGameplay gameplay = World.Get<PModGameplay>();
        // In Any% the pad macros are ignored, so neither R2 nor Back changes the text or
        // disqualifies the run.
        string before = World.ConsoleText();
        World.TapPad(KeyMap.R2);
        World.TapPad(KeyMap.Back);
        Assert.Equal(before, World.ConsoleText());
        Assert.False(gameplay.CurrentRunState().dq);
        Tap(KeyCode.F2); // freeze: refused outside Endless, and running a command disqualifies
        Assert.EndsWith("> freeze\n<color=#ffaa33>Warning:</color> this command only works in Endless categories.\n", World.ConsoleText());
        Assert.False(gameplay.IsFreezeEnabled());
        // The disqualification shows only after one game tick.
        World.Ticks(game, 1);
        Assert.True(gameplay.CurrentRunState().dq);
        QuitAttempt(game);

        game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        // In Endless, R2 runs its default savestate macro.
        World.TapPad(KeyMap.R2);
        Assert.EndsWith("> savestate\nSavestate created.\n", World.ConsoleText());
        World.Pad.SetDown(KeyMap.L2, true); // held: runs once
        World.Frames(3);
        World.Pad.SetDown(KeyMap.L2, false);
        Assert.EndsWith("> loadstate\nSavestate loaded.\n", World.ConsoleText());
        // Back runs lockstate, which the console answers with "unknown command". The search starts
        // at the last echo, so an earlier lockstate output cannot satisfy it.
        World.TapPad(KeyMap.Back);
        string text = World.ConsoleText();
        Assert.Contains("unknown command", text.Substring(text.LastIndexOf("> lockstate\n")));
        QuitAttempt(game);
    }

    [Fact]
    public void EndlessOnlyCommandsAreRefusedOutsideAnAttemptAndCheckTheirArguments() {
        World.Overworld();
        // In the overworld, speed and frameadvance fail with "game physics inactive", while size
        // and freeze fail with the Endless-only warning.
        Assert.Contains("game physics inactive", World.Console("speed"));
        Assert.Contains("game physics inactive", World.Console("frameadvance"));
        Assert.Contains("only works in Endless", World.Console("size 1m"));
        Assert.Contains("only works in Endless", World.Console("freeze"));

        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        PModGameplay gameplay = World.Get<PModGameplay>();
        // A non-numeric argument gets the same negative-speed error as −1, and the multiplier
        // stays at 1.
        Assert.Contains("negative speed", World.Console("speed abc"));
        Assert.Contains("negative speed", World.Console("speed -1"));
        Assert.Equal(1f, gameplay.CurrentGameSpeedMultiplier());
        // A frame count of 0 is refused, and a bad freeze argument leaves freeze off.
        Assert.Contains("invalid frame count", World.Console("frameadvance 0"));
        Assert.Contains("unrecognized argument", World.Console("freeze x"));
        Assert.False(gameplay.IsFreezeEnabled());

        // area takes a signed delta: +1 and then −1 return to area 0. An unsigned 1 is an invalid
        // delta.
        Assert.Contains("Changed load area to 1", World.Console("area +1"));
        Assert.Contains("Changed load area to 0", World.Console("area -1"));
        Assert.Contains("invalid delta", World.Console("area 1"));

        // A size combines units: 2m5cm3mm is 200 + 5 + 0.3 = 205.3 cm. It takes effect on the next
        // tick, and a bare number is read as centimetres.
        World.Console("size 2m5cm3mm");
        World.Ticks(game, 1);
        Assert.Equal(205.3f, gameplay.CurrentDiameterCm(), 3);
        World.Console("size 40");
        World.Ticks(game, 1);
        Assert.Equal(40f, gameplay.CurrentDiameterCm(), 3);
        Assert.Contains("can't parse size", World.Console("size big"));

        // randomlevel is refused inside an attempt and only works from Earth.
        Assert.Contains("only be selected from Earth", World.Console("randomlevel"));
        QuitAttempt(game);
    }

    [Fact]
    public void RandomLevelHoversAMissionOfTheActiveCategory() {
        World.Overworld().HoverMission(GAMEINFO_MIS.MAS1);
        PModOverworld overworld = World.Get<PModOverworld>();
        CATEGORY_TAG category = overworld.ActiveCategoryTag();
        GAMEINFO_MIS[] missions = overworld.ActiveCategory().GetRelevantMissions();
        var seen = new System.Collections.Generic.HashSet<GAMEINFO_MIS>();
        // Twenty picks are made. A successful pick prints nothing after its echo.
        for (int i = 0; i < 20; i++) {
            Assert.Equal("> randomlevel\n", World.Console("randomlevel"));
            seen.Add(overworld.ActiveRunID().mission);
        }
        Assert.Equal(category, overworld.ActiveCategoryTag());
        // Every picked mission must be one of the category's relevant missions, the category must
        // not change, and more than one distinct mission must come up.
        Assert.Subset(missions.ToHashSet(), seen);
        Assert.True(seen.Count > 1);
        Assert.Contains("unrecognized argument", World.Console("randomlevel x"));
        World.CloseConsole();
    }

    [Fact]
    public void OptionCommandsSetTheirValues() {
        World.Overworld();
        ModOptionsSaveData options = World.Get<XmlSaveFile>().saveData.modOptions;
        // The option starts at whatever the save holds, and initialrng with no argument flips it.
        bool rng = options.alwaysResetRng;
        World.Console("initialrng");
        Assert.Equal(!rng, options.alwaysResetRng);
        World.Console("initialrng on");
        // "on" is written to the save file at once.
        Assert.Contains("<alwaysResetRng>true</alwaysResetRng>", File.ReadAllText(XmlSaveFile.SavePath()));
        // After "on", an unrecognised argument still reports the option as on.
        Assert.Contains("turned <color=#ffd866>on", World.Console("initialrng maybe"));
        World.Console("initialrng off");
        Assert.False(options.alwaysResetRng);
        // The field is set back directly rather than through a command.
        options.alwaysResetRng = rng;

        bool fps = GameDebug.canDisplayFPS;
        World.Console("showfps");
        Assert.Equal(!fps, GameDebug.canDisplayFPS);
        // showfps runs a second time so the FPS display ends as it started.
        World.Console("showfps");

        // setvalue sets named values by their type (a float and an int here). With no argument it
        // lists the current values, and an unknown name is an error.
        World.Console("setvalue overlayX 2.5");
        World.Console("setvalue overlayFontSize 20");
        Assert.Equal(2.5f, DebugUtil.env.values.overlayX);
        Assert.Contains("overlayFontSize</color>: <color=#ffd866>20", World.Console("setvalue"));
        Assert.Contains("Error:", World.Console("setvalue nosuch 3"));
        // These two values are written back at the end.
        World.Console("setvalue overlayX 10");
        World.Console("setvalue overlayFontSize 18");

        // copy needs a target. "ils" passes as a target, but "xx" is not a valid category.
        Assert.Contains("invalid copy target", World.Console("copy"));
        Assert.Contains("invalid category", World.Console("copy ils xx"));
        World.CloseConsole();
    }

    [Fact]
    public void PresentTogglesAPresentOfTheLoadoutByIndexOrName() {
        World.Overworld();
        XmlSaveFile save = World.Get<XmlSaveFile>();
        ModOptionsSaveData options = save.saveData.modOptions;
        // Both present slots are kept and restored in finally, even when an assertion fails.
        var kept = (options.presentA, options.presentB);
        try {
            save.UpdateModOptions(o => (o.presentA, o.presentB) = (PRESENT_TAG.NONE, PRESENT_TAG.NONE));
            // Index 3 selects COOL_MASK. Names match case-insensitively, since "Cool_Mask" later
            // toggles the same present off.
            Assert.Contains("COOL_MASK</color> turned", World.Console("present 3"));
            World.Console("present crown");
            // Presents fill slot A first, then slot B, and the active loadout follows the options.
            Assert.Equal((PRESENT_TAG.COOL_MASK, PRESENT_TAG.CROWN), (options.presentA, options.presentB));
            Assert.Equal(new[] { PRESENT_TAG.COOL_MASK, PRESENT_TAG.CROWN }, World.Get<PMod.Loadout.LoadoutManager>().ActiveLoadout().presents);
            // With both slots taken, a third present is refused.
            Assert.Contains("slots are taken", World.Console("present ducky"));
            World.Console("present Cool_Mask");
            // Toggling a present off clears only its own slot, leaving CROWN in B, and the change
            // is saved to disk.
            Assert.Equal((PRESENT_TAG.NONE, PRESENT_TAG.CROWN), (options.presentA, options.presentB));
            Assert.Contains("<presentA>NONE</presentA>", File.ReadAllText(XmlSaveFile.SavePath()));
            Assert.Contains("no present matches", World.Console("present nosuch"));
            // Index 15 gets the same message as an unknown name.
            Assert.Contains("no present matches", World.Console("present 15"));
        } finally {
            save.UpdateModOptions(o => (o.presentA, o.presentB) = kept);
        }
        World.CloseConsole();
    }

    [Fact]
    public void ClearTrimsLeadingLinesOrEmptiesTheOutput() {
        World.Overworld();
        World.Console("clear");
        Assert.Equal("", World.ConsoleText());
        World.Console("help area");
        World.Console("clear 1"); // the echo is written first, then the top line goes
        // What remains is the help line and the echo of "clear 1". The line removed was the echo
        // of "help area".
        Assert.Equal("<color=#ffd866>area +[n]</color>: Moves forward by <color=#ffd866>[n]</color> load areas.\n> clear 1\n", World.ConsoleText());
        World.CloseConsole();
    }

    [Fact]
    public void SetSceneLoadsTheNamedScene() {
        World.Overworld();
        // Two frames let the scene switch finish before the active scene is checked.
        World.Console("setscene UI_GameBreak");
        World.Frames(2);
        Assert.Equal("UI_GameBreak", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The loaded scene has no StartsMover. Loading StartsMover.SCENE brings one back, and the
        // test ends there.
        Assert.Null(Object.FindObjectOfType<StartsMover>());
        World.Console("setscene " + StartsMover.SCENE);
        World.Frames(2);
        Assert.NotNull(Object.FindObjectOfType<StartsMover>());
        World.CloseConsole();
    }
}
