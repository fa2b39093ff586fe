/*
 * Exercises recording and playback end to end, mostly through RecordAttempt. That method turns
 * recording on and plays an MAS1 Any% attempt tick by tick, logging the simulation input, katamari
 * position and game time. It returns the saved header, which the tests then read back from disk,
 * replay, check for determinism or manage in the browser. The browser is driven by real pointer
 * moves and clicks at fixed screen coordinates, and its contents are read from GUIRecorder sorted
 * top to bottom. Dispose turns recording and autosave off, clears the player name and empties the
 * folder again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DefineEnum;
using PMod.Category;
using PMod.Loadout;
using PMod.Overworld;
using PMod.Recording;
using PMod.Save;
using PMod.Simulation;
using UnityEngine;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;

// Recording, playback and the recording browser through console commands, the pad and clicks on the
// browser. Recordings go to recordings/ in the working folder; each test removes them.
public class RecordingTests : IDisposable {
    // Browser buttons (centres, 1920x1080) and the first data row of the table.
    private const float BTN_Y = 81, ROW0_Y = 161, ROW_H = 29;
    /// <summary>
    /// Button x centres at BTN_Y, in the 1920x1080 layout that the clicks assume.
    /// </summary>
    private const float PLAY = 240, LOCK = 326, COMMENT = 441, DELETE = 557, SAVE_LAST = 777, DOWNLOAD = 907,
        SET_NAME = 1085, REC_ENABLED = 1277, AUTOSAVE = 1459, DELETE_UNLOCKED = 1637;

    private static RecordingFileManager Files => World.Get<RecordingFileManager>();
    private static RecordingManager Recorder => World.Get<RecordingManager>();
    private static GlobalWork GWork => World.Get<GlobalWork>();
    /// <summary>
    /// Serialized input of simulation slot 0, compared as bytes against the recording.
    /// </summary>
    private static byte[] SimInput() => World.Get<SimulationInputHelper>().ReadInput(0).Serialize();
    /// <summary>
    /// Lists the files now on disk, so tests see what was written or deleted rather than the
    /// manager's list.
    /// </summary>
    private static string[] RecFiles() => Directory.GetFiles(RecordingFileManager.REC_DIR);

    // A console command's new lines without colour tags.
    private static string Cmd(string command) => System.Text.RegularExpressions.Regex.Replace(World.Console(command), "<[^>]*>", "");

    public RecordingTests() { World.Boot(); ClearRecordings(); }

    public void Dispose() {
        World.Get<RecordingFileUI>().Hide();
        // Recording and autosave go off, so a later test's attempts write no files unless it asks.
        Cmd("recording off");
        Cmd("recording autosave none");
        World.Get<RecordingSave>().SetPlayerName(null);
        World.CloseConsole();
        ClearRecordings();
    }

    private static void ClearRecordings() {
        foreach (string f in RecFiles()) File.Delete(f);
        // Re-reading the headers keeps the file manager's list in step with the emptied folder.
        Files.ReadRecordingHeaders();
    }

    /// <summary>
    /// One recorded attempt: the saved header and what each tick looked like while playing.
    /// </summary>
    private class Attempt {
        public RecordingDataHeader header;
        // By tick: the simulation's input, the katamari's position and the game time after it.
        public readonly Dictionary<int, (byte[] input, Vector3 pos, uint time)> ticks = new();
    }

    // An MAS1 Any% attempt played by play, or with the pad: a turn, forward with boost, forward with
    // L2 held, still. Quit unless over.
    private static Attempt RecordAttempt(Action<GameManager> play = null) {
        // Recording is switched on every time, so an earlier off setting does not stop the
        // capture.
        Cmd("recording on");
        World.CloseConsole();
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        var attempt = new Attempt();
        void Run(int n) {
            for (int i = 0; i < n; i++) {
                World.Ticks(game, 1);
                // Keyed by game.ticks after the step, so tick n's entry holds input n, which the
                // file stores at index n - 1.
                attempt.ticks[game.ticks] = (SimInput(), GWork.katamariPosition, GWork.u32GameTime);
            }
        }
        if (play != null) {
            play(game);
        } else {
            // The default script runs 4 + 4 + 4 + 3 = 15 ticks: left up with right down, both up
            // with B, then L2 alone, then nothing.
            World.Pad.leftStick = new Vector2(0, 1);
            World.Pad.rightStick = new Vector2(0, -1);
            Run(4);
            World.Pad.rightStick = new Vector2(0, 1);
            World.Pad.SetDown(KeyMap.B, true);
            Run(4);
            World.Pad.SetDown(KeyMap.B, false);
            World.Pad.SetDown(KeyMap.L2, true);
            Run(4);
            World.Pad.SetDown(KeyMap.L2, false);
            World.Pad.leftStick = World.Pad.rightStick = new Vector2(0, 0);
            Run(3);
        }
        // A play callback may finish the game itself, so quit only if it is still running. The two
        // frames then let the attempt end and any autosave happen.
        if (game.isRunning) game.Quit();
        World.Frames(2);
        // Taken from the last save, so it describes this attempt only if autosave wrote it.
        attempt.header = Files.GetLastSavedHeader();
        return attempt;
    }

    // The pointer hovers a frame, then clicks a frame.
    private static void Click(float x, float y = BTN_Y) {
        // The hover frame before the click lets the browser see the pointer over the button.
        InputQueue.MoveMouse(x, y);
        World.Frames();
        InputQueue.Click(x, y);
        World.Frames();
    }

    // Delete and Delete unlocked ask to confirm: a second click after two seconds.
    private static void ClickConfirmed(float x) {
        Click(x);
        // 2.1 s clears the two-second wait with some margin.
        Thread.Sleep(2100);
        Click(x);
    }

    private static List<string> Texts(Func<GUIRecord, bool> where = null) {
        World.Frames();
        // A frame first makes the records current; sorting by y gives the reading order.
        return GUIRecorder.Records.Where(where ?? (r => true)).OrderBy(r => r.Rect.y).Select(r => r.Text).ToList();
    }

    // The table's Player column, top to bottom.
    private static List<string> RowPlayers() => Texts(r => r.Rect.x == 224 && r.Rect.y > 140);

    /// <summary>
    /// Row i is at ROW0_Y + 29 × i, so the third player listed is clicked at y 161 + 58 = 219, x
    /// 300.
    /// </summary>
    private static void ClickRow(string player) => Click(300, ROW0_Y + ROW_H * RowPlayers().IndexOf(player));

    [Fact]
    public void AnAttemptWithPadInputIsSavedToRecordingsWithEachTicksInput() {
        // A name with a space is kept whole and appears in brackets at the start of the file name.
        Cmd("recording player Ann Lee");
        Cmd("recording autosave all");
        Attempt run = RecordAttempt();
        // Files go under recordings/, named by player in brackets, a middle part, and the date and
        // time in parentheses.
        Assert.Matches(@"^recordings/\[Ann Lee\] .* \(\d{4}-\d\d-\d\d \d\d-\d\d-\d\d\)\.kdrinput$", run.header.filePath);
        RecordingData saved = Files.ReadRecording(run.header.filePath);
        Assert.Equal("Ann Lee", saved.header.player);
        Assert.Equal(run.ticks.Keys.Max(), saved.header.ticks);
        List<TickInput> inputs = saved.body.inputs;
        // Every logged tick's input matches the file byte for byte at index tick - 1.
        foreach (var tick in run.ticks) Assert.Equal(tick.Value.input, inputs[tick.Key - 1].Serialize());
        // Stick y is stored negated: only the first phase, with left up and right down, gives lsY
        // -127 together with rsY 127.
        Assert.Equal(4, inputs.Count(i => i.analog.lsY == -127 && i.analog.rsY == 127));
        Assert.Equal(4, inputs.Count(i => i.trigger.b));
        Assert.Equal(4, inputs.Count(i => i.trigger.l2 && !i.trigger.r1));
        // Holding L2 for four ticks records a single press.
        Assert.Equal(1, inputs.Count(i => i.trigger.l2Press));
    }

    [Fact]
    public void PlayFromTheBrowserFeedsEachRecordedTickThenPlaybackEnds() {
        Cmd("recording autosave all");
        Attempt run = RecordAttempt();
        RecordingData saved = Files.ReadRecording(run.header.filePath);
        World.Get<RecordingFileUI>().Show();
        // With no player name set, the row shows a default name.
        ClickRow("Banksy");
        Click(PLAY);
        World.Frames();
        GameManager game = UnityEngine.Object.FindObjectsOfType<GameManager>().First(g => g.isRunning);
        // Playback runs under ENDLESS and with the recording's cousin rather than the overworld's
        // choice.
        Assert.Equal(CATEGORY_TAG.ENDLESS, World.Get<PModOverworld>().ActiveCategoryTag());
        Assert.Equal(saved.header.loadout.cousin, World.Get<LoadoutManager>().ActiveLoadout().cousin);
        // The last tick is not played: its raycasts were still being buffered when the attempt stopped.
        int last = saved.header.ticks - 1;
        while (game.ticks < last) {
            Assert.Equal(RECORDING_MODE.PLAYBACK, Recorder.GetRecordingMode());
            World.Ticks(game, 1);
            Assert.Equal(saved.body.inputs[game.ticks - 1].Serialize(), SimInput());
            // Game time is compared at each tick that the recording run logged.
            if (run.ticks.ContainsKey(game.ticks)) Assert.Equal(run.ticks[game.ticks].time, GWork.u32GameTime);
        }
        World.Ticks(game, 1);
        Assert.Equal(RECORDING_MODE.PLAYBACK_ENDED, Recorder.GetRecordingMode());
        // The position after the final played tick equals the one recorded at that tick.
        Assert.Equal(run.ticks[last].pos, GWork.katamariPosition);
        game.Quit();
        World.Frames(2);
        World.Overworld();
        // Returning to the overworld restores the category that playback replaced.
        Assert.Equal(CATEGORY_TAG.ANY, World.Get<PModOverworld>().ActiveCategoryTag());
    }

    [Fact]
    public void TheConsoleOpensTheBrowserListingTheRecordingsAndClosesIt() {
        Cmd("recording autosave all");
        // An empty play quits the attempt at once, and autosave all still saves it.
        RecordAttempt(game => { });
        Assert.Contains("RECORDINGS opened", Cmd("recording browser"));
        Assert.Equal(new[] { "Banksy" }, RowPlayers());
        Assert.Contains("RECORDINGS closed", Cmd("recording browser"));
        Assert.False(World.Get<RecordingFileUI>().enabled);
    }

    [Fact]
    public void TheDeterminismTestComparesAPlaybackWithItsRecordingTickByTick() {
        var log = new StringWriter();
        TextWriter stderr = Console.Error;
        // The determinism report goes to stderr, so it is captured here and read only after stderr
        // is restored.
        Console.SetError(log);
        RecordAttempt();
        // record steps the next mode to PLAYBACK, so the next attempt replays the recording and
        // compares it tick by tick.
        Cmd("record");
        World.CloseConsole();
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        World.Ticks(game, 3);
        // A size change the recording does not have desyncs the next tick.
        int frame = game.ticks;
        game.growRequest = 5;
        World.Ticks(game, 1);
        game.Quit();
        World.Frames(2);
        Console.SetError(stderr);
        string[] lines = log.ToString().Split('\n');
        // The report gives the recording's tick count as frames of memory.
        Assert.Contains($"recorded {Recorder.GetLastUnsavedAttemptData().header.ticks} frames of memory", lines);
        // The first desync names prince and the tick on which the grow request was made.
        Assert.Equal($"=================Desync of \"prince\" on frame {frame}:", lines.First(l => l.Contains("Desync")));
    }

    [Fact]
    public void TheBrowserListsNewestFirstAndLocksCommentsAndDeletes() {
        Cmd("recording autosave all");
        foreach (string player in new[] { "Ann", "Bo", "Cy" }) {
            Cmd("recording player " + player);
            // Each attempt is saved under the current name, oldest first.
            RecordAttempt();
        }
        World.Get<RecordingFileUI>().Show();
        Assert.Equal(new[] { "Cy", "Bo", "Ann" }, RowPlayers());
        ClickRow("Bo");
        Click(LOCK);
        Click(COMMENT);
        InputQueue.TypeText("keep this");
        InputQueue.TapKey(KeyCode.Return);
        World.Frames();
        // Read back from disk, which shows that the lock and the comment were written to the file.
        RecordingDataHeader bo = RecFiles().Select(Files.ReadRecordingHeader).Single(h => h.player == "Bo");
        Assert.True(bo.doNotDelete);
        Assert.Equal("keep this", bo.comment);
        Assert.Equal(2, Texts().Count(t => t == "✓"));
        ClickRow("Cy");
        ClickConfirmed(DELETE);
        Assert.Equal(new[] { "Ann", "Bo" }, RowPlayers().OrderBy(p => p));
        // Delete unlocked removes Ann but keeps the locked Bo, on disk as well.
        ClickConfirmed(DELETE_UNLOCKED);
        Assert.Equal(new[] { "Bo" }, RowPlayers());
        Assert.Equal(new[] { bo.filePath }, RecFiles());
    }

    [Fact]
    public void ARecordingAtALocalUrlOnTheClipboardIsDownloadedOnce() {
        Cmd("recording autosave all");
        Cmd("recording player Web");
        string text = File.ReadAllText(RecordAttempt().header.filePath);
        ClearRecordings();
        // Port 0 lets the system pick a free loopback port, which is read back into the URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        // junk.kdrinput is served with 200 but is not a recording.
        var files = new Dictionary<string, string> { ["/rec.kdrinput"] = text, ["/junk.kdrinput"] = "not a recording" };
        Task server = Task.Run(() => Serve(listener, files));
        try {
            World.Get<RecordingFileUI>().Show();
            // The result shows in a popup until the next one replaces it.
            string shown = null;
            string Download(string clip) {
                GUIUtility.systemCopyBuffer = clip;
                Click(DOWNLOAD);
                // Polls up to 500 × 10 ms, about 5 s, for a popup that differs from the last one,
                // since each popup stays until replaced; returns null on timeout.
                for (int i = 0; i < 500; i++) {
                    string popup = Texts().FirstOrDefault(t => t.StartsWith("Downloaded") || t.StartsWith("Error"));
                    if (popup != null && popup != shown) return shown = popup;
                    Thread.Sleep(10);
                }
                return null;
            }
            Assert.Equal("Error: no URL on clipboard", Download("not a url"));
            // A 404 is reported the same way as a body that is not a recording.
            Assert.Equal("Error: URL isn't replay file", Download(url + "missing.kdrinput"));
            Assert.Equal("Downloaded recording", Download(url + "rec.kdrinput"));
            Assert.Equal(new[] { "Web" }, RowPlayers());
            // Downloading the same file a second time is refused.
            Assert.Equal("Error: recording already exists", Download(url + "rec.kdrinput"));
            Assert.Equal("Error: URL isn't replay file", Download(url + "junk.kdrinput"));
            // Only one file results, and it matches the original text.
            Assert.Equal(text, File.ReadAllText(RecFiles().Single()));
        } finally {
            listener.Stop();
            server.Wait(5000);
        }
    }

    // Answers GETs for the given paths (404 otherwise) until stopped, at most 30 s.
    private static void Serve(TcpListener listener, Dictionary<string, string> files) {
        // Stopping the listener after 30 s makes AcceptTcpClient throw, so the loop ends even if
        // the test stops asking.
        using var timeout = new Timer(_ => listener.Stop(), null, 30000, Timeout.Infinite);
        try {
            while (true) {
                using TcpClient client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                // The path is the second word of the request line; a closed connection gives an
                // empty path and a 404.
                string path = reader.ReadLine()?.Split(' ')[1] ?? "";
                // Skips the headers up to the blank line before answering.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string body = files.GetValueOrDefault(path, ""), status = files.ContainsKey(path) ? "200 OK" : "404 Not Found";
                // Content-Length counts UTF-8 bytes, not characters, and Connection: close ends
                // each exchange.
                client.GetStream().Write(Encoding.UTF8.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}"));
            }
        } catch (Exception) {
        }
    }

    [Fact]
    public void RecordCyclesTheNextModeAndSkipsPlaybackWithNothingToPlay() {
        Cmd("recording autosave all");
        Attempt run = RecordAttempt();
        // After a recording, record sets the next mode to PLAYBACK.
        Assert.Contains("Next recording mode: PLAYBACK", Cmd("record"));
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        Assert.Equal(RECORDING_MODE.PLAYBACK, Recorder.GetRecordingMode());
        World.Ticks(game, 6);
        // The replay reaches the recorded position at tick 6.
        Assert.Equal(run.ticks[game.ticks].pos, GWork.katamariPosition);
        game.Quit();
        World.Frames(2);
        // The playback used its recording up: nothing is left to play.
        Assert.Null(Recorder.GetRecordingData());
        // With nothing left to play, the next presses give DISABLED and then RECORD.
        Assert.Contains("Next recording mode: DISABLED", Cmd("record"));
        Assert.Contains("Next recording mode: RECORD", Cmd("record"));
        // Any argument is refused.
        Assert.Contains("unrecognized argument", Cmd("record now"));
    }

    [Fact]
    public void TheRecordingCommandShowsAndChangesTheSettings() {
        // With no arguments, the command only prints the settings.
        Assert.Matches(@"^> recording\nEnabled: [^.]*\.\n$", Cmd("recording"));
        // Turning recording on with no player name warns.
        Assert.Contains("Warning: set your player name", Cmd("recording on"));
        Assert.Contains("Recording player name set to Ann.", Cmd("recording player Ann Lee"));
        Assert.Contains("Invalid player name.", Cmd("recording player"));
        Assert.Contains("Recording autosave mode set to PB.", Cmd("recording autosave PB"));
        Assert.Contains("Invalid mode: bogus.", Cmd("recording autosave bogus"));
        Assert.Contains("Invalid mode.", Cmd("recording autosave"));
        // The status keeps the full name with its space.
        Assert.EndsWith("Autosave: PB. Player name: Ann Lee.\n", Cmd("recording"));
        // stop with no playback running only reports that.
        Assert.Contains("no playback in progress.", Cmd("recording stop"));
        Assert.Contains("Unrecognized action: nope.", Cmd("recording nope"));
    }

    [Fact]
    public void AttemptsAreAutosavedByPreferenceAndTheLastOneCanBeSavedLater() {
        // Completed at the first tick of play: a best time, or a tie.
        void Complete(GameManager game) { game.growRequest = 100; World.Ticks(game, 1); game.Finish(); }
        void Slow(GameManager game) { World.Ticks(game, 10); Complete(game); }
        int Count() => RecFiles().Length;
        // With none, nothing is written, but Save last can still write the last attempt.
        Cmd("recording autosave none");
        RecordAttempt();
        Assert.Equal(0, Count());
        World.Get<RecordingFileUI>().Show();
        Click(SAVE_LAST);
        Assert.Equal(1, Count());
        // Saving the same attempt again is refused.
        Assert.Contains("already saved", Cmd("recording save"));
        World.Get<RecordingFileUI>().Hide();
        Cmd("recording autosave completion");
        // completion skips a quit attempt and keeps a completed one, so the count goes from 1 to
        // 2.
        RecordAttempt();
        RecordAttempt(Complete);
        Assert.Equal(2, Count());
        Cmd("recording autosave pb");
        // pb keeps this completed run; the slower one after 10 extra ticks is skipped.
        RecordAttempt(Complete);
        Assert.Equal(3, Count());
        RecordAttempt(Slow);
        Assert.Equal(3, Count());
    }

    [Fact]
    public void TheBrowserButtonsSwitchRecordingAutosaveAndThePlayerName() {
        // Recording starts off, so the first click turns it on.
        Cmd("recording off");
        World.Get<RecordingFileUI>().Show();
        Click(REC_ENABLED);
        Assert.True(World.Get<RecordingSave>().GetRecEnabled());
        // Each click steps the autosave to PB, then All, then None.
        foreach (string pref in new[] { "PB", "All", "None" }) {
            Click(AUTOSAVE);
            Assert.Contains("Autosave: " + pref, Texts());
        }
        Click(REC_ENABLED);
        Assert.Contains("Recording: " + PMod.PModStrings.GetOnOffString(false), Texts());
        // Autosave can't be changed while recording is off.
        Click(AUTOSAVE);
        Assert.Equal(REC_AUTOSAVE_PREF.NONE, World.Get<RecordingSave>().GetAutosavePref());
        Click(SET_NAME);
        InputQueue.TypeText("Dee");
        InputQueue.TapKey(KeyCode.Return);
        Assert.Contains("Player: Dee", Texts());
        Click(SET_NAME);
        // Erasing the three letters and confirming clears the name to null, and the button reads
        // Set name again.
        for (int i = 0; i < 3; i++) InputQueue.TapKey(KeyCode.Backspace);
        InputQueue.TapKey(KeyCode.Return);
        Assert.Contains("Set name", Texts());
        Assert.True(World.Get<RecordingSave>().IsPlayerNameNull());
    }
}
