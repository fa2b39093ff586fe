/*
 * Drives attempts through the shared World harness and checks what they leave in the XmlSaveFile's
 * saveData: IL stats, score history, PB history, saved splits, mod options, overall stats and
 * object counts. Each test takes counts or references before acting and asserts on the change,
 * because the booted world and its save persist between tests. ReadBack and Xml let a test compare
 * the live data with what a fresh load of the file yields, field by field, as one string. Tests
 * that alter options, the IL list or the file itself put them back in finally blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DefineEnum;
using PMod;
using PMod.Category;
using PMod.Gameplay;
using PMod.Save;
using PMod.Score;
using PMod.Splits;
using PMod.Stats;
using UnityEngine;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;

// The save file and the results an attempt leaves in it. MAS3 and MAS4 are played by no other
// test; counts are taken before and after, as the world is shared.
public class SaveResultsTests {
    private static readonly RunID MAS3_ANY = new RunID(GAMEINFO_MIS.MAS3, CATEGORY_TAG.ANY);
    private static readonly RunID MAS4_ANY = new RunID(GAMEINFO_MIS.MAS4, CATEGORY_TAG.ANY);
    private readonly XmlSaveFile saveFile;

    /// <summary>
    /// Boot runs before Get so that saveFile is the instance owned by the booted world, which every
    /// helper below reads and writes.
    /// </summary>
    public SaveResultsTests() {
        World.Boot();
        saveFile = World.Get<XmlSaveFile>();
    }

    // The file read back through the save's own load path, as a restarted mod reads it.
    private SaveData ReadBack() => (SaveData)typeof(XmlSaveFile).GetMethod("ReadSaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(saveFile, null);

    /// <summary>
    /// Serializing both sides with the same XmlSerializer turns a deep comparison of two SaveData
    /// graphs into a string comparison, so a reload counts as identical only if every serialized
    /// field matches.
    /// </summary>
    private static string Xml(SaveData data) {
        var writer = new StringWriter();
        new XmlSerializer(typeof(SaveData)).Serialize(writer, data);
        return writer.ToString();
    }

    /// <summary>
    /// Used on runs that may never have been played, as in the guided test, which reads 0 attempts
    /// from a run with no recorded attempt.
    /// </summary>
    private ILStat Stat(RunID id) => World.Get<ILStatsSave>().FindILStatOrNew(id);

    /// <summary>
    /// When the run has no history entry, Find gives null, the null-conditional stops there, and an
    /// empty list comes back, so Assert.Empty holds for a run that never scored.
    /// </summary>
    private List<ScoreHistoryEntry> History(RunID id) => saveFile.saveData.scoreHistory.Find(h => h.id.Equals(id))?.entries ?? new List<ScoreHistoryEntry>();

    // An attempt that swirls into the second area after `split` ticks and reaches the goal `rest`
    // ticks later, then ends cleared; returns the attempt's time in frames.
    private static int Clear(RunID id, int split, int rest, bool boost = false) {
        GameManager game = World.Attempt(id.mission, id.category);
        World.Ticks(game, split);
        // This area change is what the saved splits later name "Swirl 1".
        game.ChangeArea(1);
        // With boost true, B is held through all `rest` ticks; the NO_BOOST test relies on this to
        // get a DQ.
        World.Pad.SetDown(KeyMap.B, boost);
        World.Ticks(game, rest);
        // The pad is shared, so B is released before the goal tick and is never held into a later
        // attempt.
        World.Pad.SetDown(KeyMap.B, false);
        // With this grow request, the next tick reaches the goal, and the assert below requires
        // the run to read completed before Finish.
        game.growRequest = 150;
        World.Ticks(game, 1);
        RunState run = World.Get<PModGameplay>().CurrentRunState();
        Assert.True(run.completed);
        game.Finish();
        World.Frames(2);
        // The time is read after Finish and two frames, so it is the attempt's final time as
        // stored. Ticks: the first call spends 2+18+1, the second 4+2+1.
        return World.Get<PModGameplay>().CurrentTimeScore().igtFrames;
    }

    [Fact]
    public void TwoClearedAttemptsLeaveTwoAttemptsTheBetterTimeAsPbBothScoresAndTheSameDataAfterAReload() {
        // pbHistory is shared by every test, so only entries added after this count are compared.
        int pbs = saveFile.saveData.pbHistory.Count;
        int slow = Clear(MAS4_ANY, 2, 18);
        int fast = Clear(MAS4_ANY, 4, 2);
        Assert.True(fast < slow);
        ILStat stat = Stat(MAS4_ANY);
        // Both attempts completed, and the PB is the faster second one.
        Assert.Equal((2, 2, fast), (stat.attempts, stat.completions, ((TimeScore)stat.pbScore).igtFrames));
        // Both clears enter the score history in order, each tagged with its attempt number, 1
        // then 2.
        Assert.Equal(new[] { (slow, 1), (fast, 2) }, History(MAS4_ANY).Select(e => (((TimeScore)e.score).igtFrames, e.attempt)));
        // Both clears were PBs when set (the first on a fresh run, the second by beating it), so
        // each adds a PB history entry.
        Assert.Equal(new[] { (slow, 1), (fast, 2) }, saveFile.saveData.pbHistory.Skip(pbs).Select(e => (((TimeScore)e.score).igtFrames, e.attemptCount)));
        // The PB attempt's splits are saved: it swirled 3 ticks before reaching the goal.
        Split swirl = World.Get<SplitsSave>().GetSavedSplits(MAS4_ANY).splits.Single();
        // The 3 is the 2 rest ticks plus the goal tick in Clear, so each tick adds one frame here.
        Assert.Equal(("Swirl 1", fast - 3), (swirl.id, swirl.time.igtFrames));

        SaveData read = ReadBack();
        // The whole save, read back from disk, matches the live data exactly; the lines after
        // spot-check the fields this test changed.
        Assert.Equal(Xml(saveFile.saveData), Xml(read));
        ILStat readStat = read.ilStats.Find(s => s.id.Equals(MAS4_ANY));
        Assert.Equal((2, fast), (readStat.attempts, ((TimeScore)readStat.pbScore).igtFrames));
        Assert.Equal(2, read.scoreHistory.Find(h => h.id.Equals(MAS4_ANY)).entries.Count);
        Assert.Equal(swirl.time.igtFrames, read.splits.Find(s => s.runId.Equals(MAS4_ANY)).splits[0].time.igtFrames);
    }

    [Fact]
    public void ADqAttemptCountsAsAnAttemptWithNoPbNorScore() {
        // NO_BOOST on MAS3 is a different run from MAS3_ANY, so the DQ leaves the other MAS3
        // tests' records alone.
        var id = new RunID(GAMEINFO_MIS.MAS3, CATEGORY_TAG.NO_BOOST);
        ILStat before = Stat(id);
        int attempts = before.attempts, completions = before.completions, pbs = saveFile.saveData.pbHistory.Count;
        // Holding B in a no-boost category is what sets dq, as the next assert confirms.
        Clear(id, 2, 3, boost: true);
        Assert.True(World.Get<PModGameplay>().CurrentRunState().dq);
        ILStat stat = Stat(id);
        // A DQ still counts as an attempt but adds no completion, PB, history entry, PB history
        // entry or saved splits.
        Assert.Equal(attempts + 1, stat.attempts);
        Assert.Equal(completions, stat.completions);
        Assert.Null(stat.pbScore);
        Assert.Empty(History(id));
        Assert.Equal(pbs, saveFile.saveData.pbHistory.Count);
        Assert.Null(World.Get<SplitsSave>().GetSavedSplits(id));
    }

    [Fact]
    public void AGuidedCompletionIsCountedUnderAnyPct() {
        var guided = new RunID(GAMEINFO_MIS.MAS9, CATEGORY_TAG.GUIDED_ANY);
        var any = new RunID(GAMEINFO_MIS.MAS9, CATEGORY_TAG.ANY);
        // ToggleCategoryGroup flips the group, so the same call in finally turns GUIDED back off.
        saveFile.UpdateModOptions(o => o.ToggleCategoryGroup(CATEGORY_GROUP_TAG.GUIDED));
        try {
            int frames = Clear(guided, 2, 3);
            // A guided clear is recorded under the ANY run of the same mission: one attempt, one
            // completion, the time as PB, one history entry and one split.
            Assert.Equal((1, 1, frames), (Stat(any).attempts, Stat(any).completions, ((TimeScore)Stat(any).pbScore).igtFrames));
            Assert.Equal(frames, ((TimeScore)History(any).Single().score).igtFrames);
            Assert.Single(World.Get<SplitsSave>().GetSavedSplits(any).splits);
            // The guided run itself gets no attempt.
            Assert.Equal(0, Stat(guided).attempts);
        } finally {
            saveFile.UpdateModOptions(o => o.ToggleCategoryGroup(CATEGORY_GROUP_TAG.GUIDED));
        }
    }

    [Fact]
    public void ASlowerAttemptKeepsThePbAndItsSplitsAndIsComparedWithThem() {
        // MAS3_ANY may already hold a PB from other tests here, so the PB is read after this quick
        // clear rather than assumed to be it.
        Clear(MAS3_ANY, 1, 1);
        int pb = ((TimeScore)Stat(MAS3_ANY).pbScore).igtFrames;
        SplitTimes saved = World.Get<SplitsSave>().GetSavedSplits(MAS3_ANY);
        int pbs = saveFile.saveData.pbHistory.Count;
        // 6+20+1 ticks against the 1+1+1 of the clear above, which the next assert confirms is
        // slower.
        int slow = Clear(MAS3_ANY, 6, 20);
        Assert.True(slow > pb);
        // The PB and the PB history stay as they were, but the slow time still goes into the score
        // history.
        Assert.Equal(pb, ((TimeScore)Stat(MAS3_ANY).pbScore).igtFrames);
        Assert.Equal(pbs, saveFile.saveData.pbHistory.Count);
        Assert.Equal(slow, ((TimeScore)History(MAS3_ANY).Last().score).igtFrames);
        SplitsSave splits = World.Get<SplitsSave>();
        // Assert.Same checks that the saved splits object is the same instance, not replaced by
        // the slower attempt's splits, and that the next attempt compares against it.
        Assert.Same(saved, splits.GetSavedSplits(MAS3_ANY));
        Assert.Same(saved, splits.GetLastComparisonSplits(MAS3_ANY));
        GameTime played = splits.LastPlayedSplits().GetTime(0), compared = saved.GetTime(0);
        // The split condition's delta is played minus compared frames, so a positive value marks
        // the slower split.
        int delta = World.Get<SplitConditionsDB>().GetSplitCondition(SPLITS_COLL_TAG.SWIRL_SIZES, MAS3_ANY, "Swirl 1").ComputeDelta(played, compared);
        Assert.Equal(played.igtFrames - compared.igtFrames, delta);
        Assert.True(delta > 0);
        // The PB before the last mission equals the current PB, since the slower attempt did not
        // change it.
        Assert.Equal(World.Get<ScoreRecorder>().PbScoreBeforeLastMission(MAS3_ANY), Stat(MAS3_ANY).pbScore);
    }

    [Fact]
    public void AQuitAttemptAddsPlaytimeTheObjectsCollectedAndTheLoadoutFromTheOptions() {
        ModOptionsSaveData options = saveFile.saveData.modOptions;
        // The three loadout fields are saved as a tuple and assigned back in finally.
        var kept = (options.cousin, options.katamariModel, options.presentA);
        ModOptionsSave optionsSave = World.Get<ModOptionsSave>();
        try {
            saveFile.UpdateModOptions(o => { o.cousin = COUSIN_TAG.MARCY; o.katamariModel = KATAMARI_MODEL_TAG.MAS2; o.presentA = PRESENT_TAG.CROWN; });
            // Each option is readable through GetField as an int; the test expects 5 for MARCY and
            // uses the same 5 to index attemptsByCousin below.
            Assert.Equal(5, optionsSave.GetField(OPTION_TAG.COUSIN));
            Assert.Equal((int)KATAMARI_MODEL_TAG.MAS2, optionsSave.GetField(OPTION_TAG.KATAMARI_MODEL));
            Assert.Equal((int)PRESENT_TAG.CROWN, optionsSave.GetField(OPTION_TAG.PRESENT_A));
            // Changing options is written to disk at once, as the read-back shows.
            Assert.Equal(KATAMARI_MODEL_TAG.MAS2, ReadBack().modOptions.katamariModel);
            OverallStatsSaveData overall = saveFile.saveData.overallStats;
            int marcy = overall.attemptsByCousin[5], model = overall.attemptsByKatamariModel[2], crown = overall.attemptsByPresent[(int)PRESENT_TAG.CROWN];
            ILStat before = Stat(MAS3_ANY);
            int attempts = before.attempts, completions = before.completions, playtime = before.playtimeFrames;
            // ToList takes a copy, so the baseline does not change when the live list is updated
            // after the attempt.
            List<ObjectCount> counts = saveFile.saveData.objectCounts.ToList();

            GameManager game = World.Attempt(GAMEINFO_MIS.MAS3, CATEGORY_TAG.ANY);
            // Two collect requests, which the test expects to total two collected objects.
            game.collectRequests.AddRange(new[] { -1, -1 });
            World.Ticks(game, 10);
            // The collected tally is copied before Quit, so it reflects what the attempt collected
            // at the moment it quit.
            var collected = new Dictionary<int, int>(World.Get<GlobalWork>().dicCollectedProps[0]);
            game.Quit();
            World.Frames();

            ILStat stat = Stat(MAS3_ANY);
            // A quit adds an attempt and playtime, but no completion.
            Assert.Equal((attempts + 1, completions), (stat.attempts, stat.completions));
            Assert.True(stat.playtimeFrames > playtime);
            Assert.Equal(2, collected.Values.Sum());
            // For each collected name index, the saved count grows by exactly the number collected
            // in this attempt.
            foreach (var entry in collected) Assert.Equal(Count(counts, entry.Key) + entry.Value, Count(saveFile.saveData.objectCounts, entry.Key));
            // The chosen cousin, model and present each gain one attempt in the overall stats.
            Assert.Equal((marcy + 1, model + 1, crown + 1), (overall.attemptsByCousin[5], overall.attemptsByKatamariModel[2], overall.attemptsByPresent[(int)PRESENT_TAG.CROWN]));
        } finally {
            saveFile.UpdateModOptions(o => (o.cousin, o.katamariModel, o.presentA) = kept);
        }
    }

    /// <summary>
    /// Sums over every entry with the index, so an index listed more than once is added up, and a
    /// missing one counts as 0.
    /// </summary>
    private static int Count(List<ObjectCount> counts, int nameIndex) => counts.Where(c => c.u16MonoNameIndex == nameIndex).Sum(c => c.count);

    [Fact]
    public void ChangesToTheRecordingAndConsoleSectionsAreWrittenAtOnce() {
        string name = saveFile.saveData.recording.playerName;
        int fontSize = saveFile.saveData.console.fontSize;
        try {
            // ReadBack below reads from disk, so both the name set here and the font change show
            // that these sections are written when they change.
            World.Console("recording player Ann Lee");
            CtrlTap(KeyCode.Equals);
            SaveData read = ReadBack();
            Assert.Equal("Ann Lee", read.recording.playerName);
            Assert.True(read.console.fontSize > fontSize);
        } finally {
            // Shrinks only when the font grew, by one Ctrl+Minus to undo the one Ctrl+Equals.
            if (saveFile.saveData.console.fontSize != fontSize) CtrlTap(KeyCode.Minus);
            World.CloseConsole();
            World.Get<RecordingSave>().SetPlayerName(name);
        }
        // Checked after finally, so the restored size has also reached the file.
        Assert.Equal(fontSize, ReadBack().console.fontSize);
    }

    /// <summary>
    /// Control is held across a frame so the tapped key is seen together with it, then released so
    /// later input is unmodified.
    /// </summary>
    private static void CtrlTap(KeyCode key) {
        InputQueue.PressKey(KeyCode.LeftControl);
        InputQueue.TapKey(key);
        World.Frames();
        InputQueue.ReleaseKey(KeyCode.LeftControl);
    }

    [Fact]
    public void AMissingSaveFileIsCreatedAndAnUnreadableOneIsKeptAside() {
        SaveData live = saveFile.saveData;
        string path = XmlSaveFile.SavePath();
        try {
            // Truncated XML that cannot be deserialized.
            File.WriteAllText(path, "<SaveData><ilStats>");
            // The unreadable file loads as empty data, and its exact text is moved to a ".bad"
            // copy next to it.
            Assert.Empty(ReadBack().ilStats);
            Assert.Equal("<SaveData><ilStats>", File.ReadAllText(path + ".bad"));
            File.Delete(path);
            // With no file present, loading creates one, and reading it again gives identical
            // data.
            SaveData created = ReadBack();
            Assert.True(File.Exists(path));
            Assert.Equal(Xml(created), Xml(ReadBack()));
        } finally {
            // Puts the live data back and rewrites the file, so later tests see the same save as
            // before.
            saveFile.saveData = live;
            saveFile.WriteSaveFile();
            File.Delete(path + ".bad");
        }
    }

    [Fact]
    public void TheSumOfIlsAndTheCopiedIlTableTakeThePbsOfTheGroup() {
        List<ILStat> live = saveFile.saveData.ilStats;
        ILStatsSave ilStatsSave = World.Get<ILStatsSave>();
        // The runs of the ANY group, in the order the copied table lists them.
        List<RunID> runs = RunGroupHelper.GetInstance(RUN_GROUP_TAG.ANY).Runs().ToList();
        try {
            // Three stats: two with PBs and one (MAS2) with attempts but no PB.
            saveFile.saveData.ilStats = new List<ILStat> {
                new ILStat { id = MAS3_ANY, pbScore = new TimeScore(1234), attempts = 3, completions = 1 },
                new ILStat { id = new RunID(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY), pbScore = new TimeScore(1859), attempts = 1, completions = 1 },
                new ILStat { id = new RunID(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ANY), attempts = 2 },
            };
            // Each PB is truncated to whole seconds before summing: 1234 frames is 41 s and 1859
            // frames is 61 s, so the sum is 102 s, shown as 1:42, with 2 of the group's runs
            // counted.
            Assert.Equal($"Sum of ILs: 1:42 (2/{runs.Count})", ilStatsSave.SumOfILsEarthString(MAS3_ANY));
            // A MAX_SIZE run gives no sum string.
            Assert.Null(ilStatsSave.SumOfILsEarthString(new RunID(GAMEINFO_MIS.MAS3, CATEGORY_TAG.MAX_SIZE)));

            Assert.Contains("IL table copied to clipboard.", World.Console("copy ils any"));
            string[] lines = GUIUtility.systemCopyBuffer.Split('\n');
            // One line per run, plus one more because the text ends with a newline and Split
            // leaves an empty piece after it.
            Assert.Equal(runs.Count + 1, lines.Length);
            Assert.Equal("00:00:41.00", lines[runs.FindIndex(r => r.Equals(MAS3_ANY))]);
            Assert.Equal("00:1:01.00", lines[runs.FindIndex(r => r.mission == GAMEINFO_MIS.MAS1)]);
            // Runs without a PB copy as empty lines, so only the two PBs give text.
            Assert.Equal(2, lines.Count(l => l != ""));

            saveFile.saveData.ilStats = runs.Select(r => new ILStat { id = r, pbScore = new TimeScore(45) }).ToList();
            // Each 45-frame PB truncates to 30 frames, so the sum is 30 per run; with every run
            // holding a PB, no count suffix is shown.
            Assert.Equal($"Sum of ILs: {PModStrings.ConvertFramesToPlaytimeString(30 * runs.Count)}", ilStatsSave.SumOfILsEarthString(MAS3_ANY));
            Assert.Contains("invalid category", World.Console("copy ils xx"));
            Assert.Contains("invalid copy target", World.Console("copy"));
        } finally {
            World.CloseConsole();
            saveFile.saveData.ilStats = live;
        }
    }

    [Fact]
    public void CopySplitsPutsTheSavedSplitsOfTheViewedRunOnTheClipboard() {
        // Makes sure MAS3_ANY has saved splits to copy.
        Clear(MAS3_ANY, 1, 1);
        SplitTimes saved = World.Get<SplitsSave>().GetSavedSplits(MAS3_ANY);
        // Hovering the mission on the overworld is what selects the viewed run, checked on the
        // next line.
        World.Overworld().HoverMission(GAMEINFO_MIS.MAS3);
        Assert.True(World.Get<PMod.Overworld.PModOverworld>().ActiveRunID().Equals(MAS3_ANY));
        try {
            Assert.Contains("copied to clipboard", World.Console("copy splits"));
            // One line per split: the name, a tab, the time in spreadsheet format, then a newline.
            Assert.Equal($"Swirl 1\t{PModStrings.ConvertFramesToSpreadsheetString(saved.GetTime(0).igtFrames)}\n", GUIUtility.systemCopyBuffer);
            // A run with no saved splits copies nothing.
            World.Overworld().HoverMission(GAMEINFO_MIS.PISCES);
            Assert.Contains("copied to clipboard", World.Console("copy splits"));
            Assert.Equal("", GUIUtility.systemCopyBuffer);
        } finally {
            World.CloseConsole();
        }
    }
}
