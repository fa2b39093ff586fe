/*
 * Drives the star screen through the shared World harness and checks what it shows and saves. Each
 * test reaches the overworld, picks a mission and category with Select, and acts through the pad,
 * typed keys, console commands or StartsMover calls. It then reads the visible texts, the save
 * data or the king's line. Texts advances a frame before reading, so every check sees the UI after
 * the last input. Tests that change the category end with Reset, and tests that change options put
 * them back in a finally block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DefineEnum;
using PMod;
using PMod.Category;
using PMod.Gameplay;
using PMod.Overworld;
using PMod.Save;
using PMod.Score;
using PMod.Stats;
using PMod.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;

// The star screen: category, panels, PB import, mission title, earth timer; the options and the
// text lookup. MAS5 to MAS8 are played by no other test.
public class OverworldTests {
    /// <summary>
    /// xUnit builds a new instance for every test, so Boot runs before each test method.
    /// </summary>
    public OverworldTests() => World.Boot();

    private static PModOverworld Overworld => World.Get<PModOverworld>();
    private static XmlSaveFile Save => World.Get<XmlSaveFile>();

    /// <summary>
    /// Runs one frame first so the texts reflect the input just given, then copies them to an array
    /// that later asserts can scan more than once.
    /// </summary>
    private static string[] Texts() { World.Frames(); return EngineLoop.VisibleTexts().ToArray(); }

    /// <summary>
    /// The king's line KG_O_MSC_006 in English; the import tests compare it before and after a PB
    /// exists, and it embeds the PB between {#6} and {#0}.
    /// </summary>
    private static string King() => World.Get<GlobalWork>().localKingText.GetLocaliseText("KG_O_MSC_006", (int)LANGUAGE.ENGLISH);

    /// <summary>
    /// Null when the run has no IL stat yet, because of the ?. operator; the refused-import test
    /// relies on that.
    /// </summary>
    private static AbstractScore Pb(RunID run) => World.Get<ILStatsSave>().FindILStat(run)?.pbScore;

    /// <summary>
    /// Finds the category panel by path from the title text's parent; the tests read its
    /// Text_kettei label and Text_sentaku prompt from here.
    /// </summary>
    private static Transform MoonMode(StartsMover mover) => mover._uiCommon._text_title.transform.parent.Find("go_earchUI/GO_moonMode");

    private static void Select(StartsMover mover, GAMEINFO_MIS mission, CATEGORY_TAG tag) {
        mover.HoverMission(mission);
        // Y cycles the hovered mission's categories. The cap of 30 presses stops a tag that is
        // never reached from looping forever, and the assert below then fails the test instead.
        for (int i = 0; i < 30 && Overworld.ActiveCategoryTag() != tag; i++) World.TapPad(KeyMap.Y);
        Assert.Equal(tag, Overworld.ActiveCategoryTag());
    }

    // Back to Any% with nothing hovered, as the other tests expect.
    private static void Reset(StartsMover mover) {
        Select(mover, GAMEINFO_MIS.MAS5, CATEGORY_TAG.ANY);
        mover.ExitEarchObject();
    }

    private static void TypeKeys(params KeyCode[] keys) {
        // A frame after each key lets the import field take the keys one at a time.
        foreach (KeyCode key in keys) { InputQueue.TapKey(key); World.Frames(); }
    }

    private static void RightStick(float y) {
        // The stick is held for a single frame and then centred, so each call is one scroll step.
        World.Pad.rightStick = new Vector2(0, y);
        World.Frames();
        World.Pad.rightStick = new Vector2(0, 0);
    }

    // An Any% attempt on MAS6 that swirls into its second area after `split` ticks, then clears.
    private static string ClearMas6(int split) {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS6, CATEGORY_TAG.ANY);
        // Only the tick count before the area change varies, so two calls give the same route with
        // a different first split.
        World.Ticks(game, split);
        game.ChangeArea(1);
        World.Ticks(game, 2);
        game.growRequest = 100;
        World.Ticks(game, 1);
        // The score is read from the run state before Finish and returned, so the caller can look
        // for it in the recent scores list.
        string score = World.Get<PModGameplay>().CurrentRunState().score.ToString();
        game.Finish();
        World.Frames(2);
        return score;
    }

    [Fact]
    public void HoverAndYChangeTheCategoryLabelAndLeavingAfterAnotherHoverRestoresIt() {
        StartsMover mover = World.Overworld();
        Text label = MoonMode(mover).Find("Text_kettei").GetComponent<Text>();
        Select(mover, GAMEINFO_MIS.MAS5, CATEGORY_TAG.ANY);
        Assert.Equal("Any%", label.text);
        // One Y press moves Any% to Any% (No Boost), and the label follows without any extra frame
        // from Texts.
        World.TapPad(KeyMap.Y);
        Assert.Equal("Any% (No Boost)", label.text);
        mover.ExitEarchObject();
        // The chosen category outlives the hover.
        Assert.Equal(CATEGORY_TAG.NO_BOOST, Overworld.ActiveCategoryTag());

        // A mission outside the category takes its first category until it is left.
        mover.HoverMission(GAMEINFO_MIS.ENDING);
        Assert.Equal(CATEGORY_TAG.ENDLESS_OTHER, Overworld.ActiveCategoryTag());
        mover.ExitEarchObject();
        Assert.Equal("Any% (No Boost)", label.text);

        // Y cycles only on the earth.
        mover.FlyTo(StartsMover.STAR_KIND.NONE, true);
        World.TapPad(KeyMap.Y);
        Assert.Equal(CATEGORY_TAG.NO_BOOST, Overworld.ActiveCategoryTag());
        // The instant flight back comes before Reset, because Select's Y presses only cycle on the
        // earth.
        mover.FlyTo(StartsMover.STAR_KIND.EARCH, true);
        Reset(mover);
    }

    [Fact]
    public void TheListButtonCyclesTheCategorysListsAndTheNextMissionOpensTheSameKind() {
        // The body runs inside CategoryTests.WithGroup with SPEED_RBA, which is what puts
        // RBA_FIRST_RUN in MAS1's Y cycle here.
        CategoryTests.WithGroup(CATEGORY_GROUP_TAG.SPEED_RBA, () => {
            StartsMover mover = World.Overworld();
            Select(mover, GAMEINFO_MIS.MAS1, CATEGORY_TAG.RBA_FIRST_RUN);
            // An RBA category opens on the Recent scores list.
            Assert.Contains("Recent scores", Texts());
            mover.AdvanceList();
            // One press switches to the collected objects list, whose entries show as OT_OBJ keys.
            Assert.Contains("OT_OBJ_0046", Texts());
            mover.HoverMission(GAMEINFO_MIS.MAS2);
            // Hovering MAS2 keeps the list kind; its first entry is the line right after the
            // Collected objects heading.
            Assert.Equal(new[] { "Collected objects", "OT_OBJ_0011" }, Texts().SkipWhile(t => t != "Collected objects").Take(2));
            mover.AdvanceList();
            // A second press wraps back, so the button cycles between the two lists.
            Assert.Contains("Recent scores", Texts());

            // Endless has no list: the button shows none.
            Select(mover, GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
            mover.AdvanceList();
            Assert.DoesNotContain(Texts(), t => t == "Recent scores" || t == "Collected objects");
            Reset(mover);
        });
    }

    [Fact]
    public void AfterTwoAttemptsTheEarthShowsTheSumOfIlsTheSplitsWithTheirDeltaAndTheRecentScores() {
        ModOptionsSaveData options = Save.saveData.modOptions;
        int shown = options.recentScoresShown;
        // These are two Any% clears of MAS6 that split after 3 and 8 ticks. The second first split
        // is 5 frames slower, which at 30 frames per second is 0.166 s. Below, that delta is
        // truncated to a red +0.16.
        string first = ClearMas6(3), second = ClearMas6(8);
        try {
            // setscene back to the star screen: it starts on the earth with the last run's panels.
            World.Console("setscene " + StartsMover.SCENE);
            World.CloseConsole();
            World.Frames();
            // The scene reload makes a new StartsMover, so it is looked up again rather than taken
            // from World.Overworld.
            StartsMover mover = Object.FindObjectOfType<StartsMover>();
            string[] texts = Texts();
            // On the earth with no hover, the title shows the sum of ILs.
            Assert.StartsWith("Sum of ILs: ", mover._uiCommon._text_title.text);
            Assert.Equal("Swirl 1", texts.SkipWhile(t => t != "Splits").ElementAt(1));
            Assert.Contains("<color=red>+0.16</color>", texts);
            // Each recent score is a line that starts with # and ends in the score, so both clears
            // must be listed.
            Assert.Contains(texts, t => t.StartsWith("#") && t.EndsWith(" " + first));
            Assert.Contains(texts, t => t.StartsWith("#") && t.EndsWith(" " + second));

            // Another mission names the last run and has no splits.
            mover.HoverMission(GAMEINFO_MIS.MAS7);
            texts = Texts();
            Assert.Contains("Last attempt: UI_ERT_013: Any%", texts);
            Assert.DoesNotContain("Swirl 1", texts);

            // Scrolling past the list's edge shows one score fewer (up) or more (down), but not
            // while a category without lists is shown.
            options.recentScoresShown = 2;
            Select(mover, GAMEINFO_MIS.MAS6, CATEGORY_TAG.ENDLESS);
            // Under ENDLESS, the down scroll leaves the count alone.
            RightStick(-1);
            Assert.Equal(2, options.recentScoresShown);
            Select(mover, GAMEINFO_MIS.MAS6, CATEGORY_TAG.ANY);
            Assert.Equal(2, Texts().Count(t => t.StartsWith("#")));
            // Scrolling up drops to one score, the newest clear, and the change is written to the
            // save file at once.
            RightStick(1);
            Assert.Equal(new[] { second }, Texts().Where(t => t.StartsWith("#")).Select(t => t.Split(' ')[1]));
            Assert.Contains("<recentScoresShown>1</recentScoresShown>", System.IO.File.ReadAllText(XmlSaveFile.SavePath()));
            // Two down steps end at 2 again, not 3.
            RightStick(-1);
            RightStick(-1);
            Assert.Equal(2, options.recentScoresShown);
            mover.ExitEarchObject();
        } finally {
            options.recentScoresShown = shown;
        }
    }

    [Fact]
    public void APbTypedInTheImportIsRecordedShownAndNamedByTheKing() {
        RunID mas5 = new RunID(GAMEINFO_MIS.MAS5, CATEGORY_TAG.ANY);
        StartsMover mover = World.Overworld();
        Select(mover, GAMEINFO_MIS.MAS5, CATEGORY_TAG.ANY);
        Text prompt = MoonMode(mover).Find("Text_sentaku").GetComponent<Text>();
        // Back on the earth starts the import: the prompt turns into Cancel import and the
        // category label hides while typing.
        World.TapPad(KeyMap.Back);
        Assert.Equal("Cancel import", prompt.text);
        Assert.False(MoonMode(mover).Find("Text_kettei").gameObject.activeSelf);
        // The Semicolon key types the colon, as the lime 1:23.45 shows; lime marks a time the
        // import takes, red an incomplete one.
        TypeKeys(KeyCode.Alpha1, KeyCode.Semicolon, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Period, KeyCode.Alpha4, KeyCode.Alpha5);
        Assert.Contains("<color=lime>1:23.45</color>", Texts());
        World.TapPad(KeyMap.X);

        // 1:23.45 is 83.45 s, about 2503.5 frames at 30 per second, and it is stored as 2503
        // frames.
        Assert.Equal(2503, ((TimeScore)Pb(mas5)).igtFrames);
        PBHistoryEntry last = Save.saveData.pbHistory.Last();
        Assert.True(last.imported && last.id.Equals(mas5));
        Assert.Equal("Import PB", prompt.text);
        Assert.True(MoonMode(mover).Find("Text_kettei").gameObject.activeSelf);
        // 2503 frames read back as 83.433 s, so the panel and the king show 1:23.43 rather than
        // the typed 1:23.45.
        Assert.Contains("1:23.43", Texts());
        Assert.Equal("Try to beat {#6}1:23.43{#0}.", King());
        mover.ExitEarchObject();
    }

    [Fact]
    public void GuidedShowsAndImportsTheStatsKeptUnderAnyPct() => CategoryTests.WithGroup(CATEGORY_GROUP_TAG.GUIDED, () => {
        // Guided attempts keep their stats under the mission's Any% run, so the PB is read from
        // this ID.
        RunID any = new RunID(GAMEINFO_MIS.MTM, CATEGORY_TAG.ANY);
        GameManager game = World.Attempt(GAMEINFO_MIS.MTM, CATEGORY_TAG.GUIDED_ANY);
        World.Ticks(game, 4);
        game.ChangeArea(1);
        World.Ticks(game, 2);
        game.growRequest = 100;
        World.Ticks(game, 1);
        game.Finish();
        World.Frames(2);
        StartsMover mover = World.Overworld();
        Select(mover, GAMEINFO_MIS.MTM, CATEGORY_TAG.ANY);
        string[] underAny = Texts();
        Select(mover, GAMEINFO_MIS.MTM, CATEGORY_TAG.GUIDED_ANY);
        // Apart from the category label, the panels under Guided Any% match those under Any%,
        // since both read the same stats.
        Assert.Equal(underAny.Where(t => t != "Any%"), Texts().Where(t => t != "Any% (Guided)"));

        World.TapPad(KeyMap.Back);
        TypeKeys(KeyCode.Alpha1, KeyCode.Semicolon, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Period, KeyCode.Alpha4, KeyCode.Alpha5);
        World.TapPad(KeyMap.X);
        // The import made under Guided also lands on the Any% ID.
        Assert.Equal(2503, ((TimeScore)Pb(any)).igtFrames);
        Assert.Contains(Texts(), t => t.Contains("1:23.43"));
        Assert.Equal("Try to beat {#6}1:23.43{#0}.", King());
        Reset(mover);
    });

    [Fact]
    public void AnUnfinishedPbIsRefusedBackOrAFlightCancelsAndEndlessOffersNoImport() {
        RunID mas7 = new RunID(GAMEINFO_MIS.MAS7, CATEGORY_TAG.KEYBOARD);
        StartsMover mover = World.Overworld();
        Select(mover, GAMEINFO_MIS.MAS7, CATEGORY_TAG.KEYBOARD);
        // With no PB for the run, the king has no time to name.
        Assert.Equal("Just try your best.", King());
        ImportPbManager import = World.Get<ImportPbManager>();
        World.TapPad(KeyMap.Back);
        // 1: is an incomplete time, so the X below is refused.
        TypeKeys(KeyCode.Alpha1, KeyCode.Semicolon);
        World.TapPad(KeyMap.X);
        // A refusal keeps the import open, plays the sound the code calls brake and turns the text
        // red.
        Assert.True(import.importingPb);
        SoundController.PlayRecord brake = World.Get<SoundController>().played.Last();
        Assert.Equal((SoundData.eClipGroup.GameBank, 28), (brake.group, brake.id));
        Assert.Contains("<color=red>1:</color>", Texts());
        // Confirming a mission is refused while importing.
        Assert.False(mover.ConfirmMission(GAMEINFO_MIS.MAS7));
        // Three Backspaces clear the two typed characters; an empty field shows a red ellipsis.
        TypeKeys(KeyCode.Backspace, KeyCode.Backspace, KeyCode.Backspace);
        Assert.Contains("<color=red>...</color>", Texts());
        World.TapPad(KeyMap.Back);
        // Back cancels the import, and nothing is recorded as a PB.
        Assert.False(import.importingPb);
        Assert.Null(Pb(mas7));

        World.TapPad(KeyMap.Back);
        TypeKeys(KeyCode.Alpha5);
        // Flying away also ends the import and drops the typed 5 without a PB.
        mover.FlyTo(StartsMover.STAR_KIND.NONE, true);
        Assert.False(import.importingPb);
        mover.FlyTo(StartsMover.STAR_KIND.EARCH, true);
        Assert.Null(Pb(mas7));

        Select(mover, GAMEINFO_MIS.MAS7, CATEGORY_TAG.ENDLESS);
        // Endless has no import prompt, and Back does not start one.
        Assert.False(MoonMode(mover).Find("Text_sentaku").gameObject.activeSelf);
        World.TapPad(KeyMap.Back);
        Assert.False(import.importingPb);
        Reset(mover);
    }

    [Fact]
    public void TheMissionTitleShowsOnConfirmOfANewRunAndFadesOnceTheGameWaits() {
        // Labels recorded by GUIRecorder; the mission title is drawn as one of them.
        string[] Labels() => GUIRecorder.Records.Where(r => r.Kind == "Label").Select(r => r.Text).ToArray();
        // Both rounds use the same mission and category. The first round sees the title and then
        // its fade. The second round checks that the title never comes back for the same run.
        for (int round = 0; round < 2; round++) {
            StartsMover mover = World.Overworld();
            Select(mover, GAMEINFO_MIS.MAS8, CATEGORY_TAG.KEYBOARD);
            Assert.True(mover.ConfirmMission(GAMEINFO_MIS.MAS8));
            World.Frames(2);
            GameManager game = Object.FindObjectsOfType<GameManager>().First(g => g.isRunning);
            if (round == 0) {
                Assert.Contains("UI_ERT_015: Any% (Keyboard)", Labels());
                // The fade starts once the start demo ticks are done and runs on real time, so the
                // test sleeps half a second before two more frames.
                World.Ticks(game, GameManager.START_DEMO_TICKS);
                Thread.Sleep(500);
                World.Frames(2);
            }
            // Gone after the fade, and not shown again for the same run.
            Assert.DoesNotContain("UI_ERT_015: Any% (Keyboard)", Labels());
            // Quit ends the attempt so that World.Overworld can return to the star screen in the
            // next round.
            game.Quit();
            World.Frames(2);
        }
        Reset(World.Overworld());
    }

    [Fact]
    public void ASlowFlightToTheEarthTimesTheMoveUntilAMissionIsConfirmed() {
        // The earth timer is the one visible text made of digits, a dot and three decimals.
        string TimerText() => Texts().Single(t => Regex.IsMatch(t, @"^\d+\.\d{3}$"));
        StartsMover mover = World.Overworld();
        // false gives a slow flight; the instant flights elsewhere pass true.
        mover.FlyTo(StartsMover.STAR_KIND.NONE, false);
        // Off the earth, randomlevel refuses.
        Assert.Contains("only be selected from Earth", World.Console("randomlevel"));
        World.CloseConsole();
        mover.FlyTo(StartsMover.STAR_KIND.EARCH, false);
        // A slow flight moves at 70, half the 140 seen after the instant flight below.
        Assert.Equal(70f, Overworld.EarthMovementSpeed);
        double start = double.Parse(TimerText());
        Thread.Sleep(30);
        // 30 ms of sleep must advance the timer by at least 0.02 s, which leaves 10 ms of slack.
        Assert.True(double.Parse(TimerText()) >= start + 0.02);

        // The panels stay hidden; the confirm stops the timer instead of starting the mission.
        mover.HoverMission(GAMEINFO_MIS.MAS5);
        Assert.DoesNotContain("Attempts:", Texts());
        // While the timer runs, confirm returns false and stops the timer. The final time then
        // shows under the UI_ERT_012 key, and the mover reads NONE.
        Assert.False(mover.ConfirmMission(GAMEINFO_MIS.MAS5));
        World.Frames(2);
        Assert.Equal(StartsMover.STAR_KIND.NONE, mover.planet);
        Assert.Contains(Texts(), t => Regex.IsMatch(t, @"^UI_ERT_012\n\d+\.\d{3}$"));

        mover.FlyTo(StartsMover.STAR_KIND.EARCH, true);
        // After the instant flight, the speed is 140 and no timer text is left.
        Assert.Equal(140f, Overworld.EarthMovementSpeed);
        Assert.DoesNotContain(Texts(), t => Regex.IsMatch(t, @"\d+\.\d{3}$"));
        World.Console("randomlevel");
        World.CloseConsole();
        // randomlevel from the earth selects a mission, and its local name appears.
        Assert.Contains(PModStrings.GetLocalMissionName(Overworld.ActiveRunID().mission), Texts());
        Reset(mover);
    }

    [Fact]
    public void TheOptionCommandChangesTheSaveFileAndTheNextAttemptTakesTheOptions() {
        ModOptionsSaveData options = Save.saveData.modOptions;
        // Kept as a tuple so the finally block can restore all four options in one update.
        var kept = (options.spawnCousins, options.cousin, options.katamariModel, options.bgm);
        StartsMover mover = World.Overworld();
        try {
            Save.UpdateModOptions(o => (o.spawnCousins, o.cousin, o.katamariModel) = (true, COUSIN_TAG.RANDOM, KATAMARI_MODEL_TAG.MAS1));
            // option with no name lists every option with its choices; the current choice is
            // coloured #ffd866.
            Assert.Contains("(Spawn Cousins): 0=UI_SYS_221, <color=#ffd866>1=UI_SYS_220</color>", World.Console("option"));
            // A bool name with no value toggles it, and the change is in the save file at once.
            World.Console("option spawncousins");
            Assert.Contains("<spawnCousins>false</spawnCousins>", System.IO.File.ReadAllText(XmlSaveFile.SavePath()));
            // A choice option with no value steps to the next value, here from RANDOM to value 1.
            World.Console("option cousin");
            Assert.Equal((COUSIN_TAG)1, options.cousin);
            Assert.Contains("Katamari Model: <color=#ffd866>UI_ERT_007", World.Console("option katamarimodel"));
            // The bgm value takes effect in gameplay right away.
            World.Console("option bgm " + (int)BGM_M.BGM_M_BGM1);
            Assert.Equal(BGM_M.BGM_M_BGM1, World.Get<PModGameplay>().CurrentBgmIndex());
            // A misspelt name and an out-of-range value are each refused with a message.
            Assert.Contains("unknown option", World.Console("option cousins"));
            Assert.Contains("one of its choices", World.Console("option cousin 26"));

            // Groups toggle one at a time, and the last one stays.
            int rba = (int)CATEGORY_GROUP_TAG.SPEED_RBA;
            // RBA is enabled before its category is selected, then turned off again.
            World.Console($"option categorygroups {rba}");
            World.CloseConsole();
            Select(mover, GAMEINFO_MIS.MAS1, CATEGORY_TAG.RBA_FIRST_RUN);
            World.Console($"option categorygroups {rba}");
            // Turning off SPEED_ANYPCT, the one group left, is refused with a sound, so it stays.
            World.Console($"option categorygroups {(int)CATEGORY_GROUP_TAG.SPEED_ANYPCT}");
            Assert.Equal(SoundData.eClipGroup.GameBank, World.Get<SoundController>().played.Last().group);
            Assert.Equal(new[] { CATEGORY_GROUP_TAG.SPEED_ANYPCT }, options.enabledCategoryGroups);
            World.CloseConsole();

            OverallStatsSaveData overall = Save.saveData.overallStats;
            // These counters are read before an attempt, at the cousin value 1 and the model value
            // 2 that the options now hold.
            int cousin1 = overall.attemptsByCousin[1], mas2 = overall.attemptsByKatamariModel[2];
            GameManager game = World.Attempt(GAMEINFO_MIS.MAS7, CATEGORY_TAG.ANY);
            game.Quit();
            World.Frames(2);
            // One quit attempt counts once under each chosen option.
            Assert.Equal((cousin1 + 1, mas2 + 1), (overall.attemptsByCousin[1], overall.attemptsByKatamariModel[2]));
        } finally {
            Save.UpdateModOptions(o => (o.spawnCousins, o.cousin, o.katamariModel, o.bgm) = kept);
        }
    }

    [Fact]
    public void TheGamesTextLookupServesTheModsStringsAndTimesAndSizesFormat() {
        GlobalWork.LocalText text = World.Get<GlobalWork>().localKingText;
        // The mod's own keys answer through the game's text lookup in each language.
        Assert.Equal("Sum of ILs", text.GetLocaliseText("PMOD_001", (int)LANGUAGE.ENGLISH));
        Assert.Equal("ベストタイムの合計", text.GetLocaliseText("PMOD_001", (int)LANGUAGE.JAPANESE));
        Assert.Equal("發", text.GetLocaliseText("PMOD_TAG_045", (int)LANGUAGE.JAPANESE));

        // Frames show at 30 per second: 21 frames is 0.70 s, and 59 frames in tenths is 1.966
        // truncated to 1.9.
        Assert.Equal("0.70", PModStrings.ConvertFramesToString(21));
        Assert.Equal("1.9", PModStrings.ConvertFramesToString(59, TIMER_FORMAT_TAG.TENTHS));
        // A delta of -1 frame is -0.033 s; it is truncated to -0.03 and coloured lime as a gain.
        Assert.Equal("<color=lime>-0.03</color>", PModStrings.ConvertFramesToDelta(-1));
        // 1:30.5 is 90.5 s, and 90.5 × 30 = 2715 frames; 0.02 s is 0.6 frames and gives 1.
        Assert.Equal((2715, 1), (PModStrings.ConvertStringToFrames("1:30.5"), PModStrings.ConvertStringToFrames("0.02")));

        // 2 m + 5 cm + 3 mm = 205.3 cm.
        Assert.Equal(205.3f, PModStrings.SizeStringToCm("2m5cm3mm").Value, 3);
        // A unit above its range is refused, as 123 cm with no metres or 12 mm.
        Assert.Null(PModStrings.SizeStringToCm("123cm"));
        Assert.Null(PModStrings.SizeStringToCm("5cm12mm"));
        // Whole metres drop the cm part, and under a metre no m part is written.
        Assert.Equal(("2m50cm", "3m", "45cm"), (PModStrings.CmToString(250), PModStrings.CmToString(300), PModStrings.CmToString(45)));
    }
}
