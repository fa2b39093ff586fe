/*
 * Each test boots a world, starts attempts with World.Attempt and steers them with console
 * commands, pad and key input and requests on the GameManager (collectRequests, growRequest). It
 * reads results back from simulation memory, stage mesh renderers, prop flags and the GUI
 * recorder. The helpers decode 16-bit and float values from SimulationMemory, check one stage
 * mesh's renderer and search drawn text. WithGroup turns a category group on around a body, then
 * sets the hover and category back to MAS1 and Any% in finally. Most tests turn their mods back
 * off and finish by asserting that no next-attempt mods remain and that no engine errors were
 * logged.
 */
using System;
using System.Linq;
using DefineEnum;
using PMod.Category;
using PMod.Gameplay;
using PMod.Gameplay.Noclip;
using PMod.Overworld;
using PMod.Recording;
using PMod.Save;
using PMod.Simulation;
using UnityEngine;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;
using V = PMod.Simulation.SimulationValues;

// Gameplay mods, HUD gauges, noclip and the MAS1 route guide, played through the console and the game.
public class ModsHudGuideTests {
    public ModsHudGuideTests() { World.Boot(); }

    private static SimulationMemory Memory => World.Get<SimulationMemory>();
    private static PModGameplay Gameplay => World.Get<PModGameplay>();
    private static GlobalWork Work => World.Get<GlobalWork>();
    private static Transform Camera => Gameplay.GetPlayerCamera().transform;
    private static AttachableProp Prop(int index) => Work.listProp[index];

    /// <summary>
    /// BitConverter reads and writes in the machine's byte order. WriteShort casts to short, so
    /// values above 32767 wrap.
    /// </summary>
    private static int Short(SimulationValue value) => BitConverter.ToInt16(Memory.Read(value), 0);
    private static void WriteShort(SimulationValue value, int n) => Memory.Write(value, BitConverter.GetBytes((short)n));
    private static float CameraDelay() => BitConverter.ToSingle(Memory.Read(V.GLOBAL_CAMERA_DELAY), 0);
    /// <summary>
    /// Only the first byte is read: 1 in normal play and 0 while drive mode applies, as the tests
    /// expect.
    /// </summary>
    private static int SpeedCheck() => Memory.Read(V.SPEED_CHECK_OFF_CODE)[0];
    /// <summary>
    /// Single throws unless exactly one renderer under the first stage object carries that mesh
    /// name.
    /// </summary>
    private static bool StageShown(string mesh) => Work.objStage[0].GetComponentsInChildren<MeshRenderer>().Single(r => r.gameObject.name == mesh).enabled;
    private static bool Drawn(string text) => GUIRecorder.Records.Any(r => r.Text.Contains(text));
    private static GAMEPLAY_MOD_TAG[] NextMods() => Gameplay.modManager.NextAttemptEnabledMods();

    private static void Quit(GameManager game) {
        World.CloseConsole();
        game.Quit();
        World.Frames(2);
    }

    // Attempts in categories of a group turned on for them (and off again, category back to Any%).
    private static void WithGroup(CATEGORY_GROUP_TAG group, Action body) {
        XmlSaveFile save = World.Get<XmlSaveFile>();
        // The group is toggled on only if it was off, and toggled back in finally only in that
        // case, so a group that was already on stays on.
        bool wasOn = save.saveData.modOptions.enabledCategoryGroups.Contains(group);
        if (!wasOn) save.UpdateModOptions(o => o.ToggleCategoryGroup(group));
        try {
            body();
        } finally {
            World.Overworld().HoverMission(GAMEINFO_MIS.MAS1);
            // Y steps through the categories. At most 20 presses are tried to get back to Any%.
            for (int i = 0; i < 20 && World.Get<PModOverworld>().ActiveCategoryTag() != CATEGORY_TAG.ANY; i++) World.TapPad(KeyMap.Y);
            if (!wasOn) save.UpdateModOptions(o => o.ToggleCategoryGroup(group));
        }
    }

    [Fact]
    public void ModCommandsChangeAnEndlessAttemptAndUndoIt() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        // Five mods are listed. hidden is used once for this attempt, and the others are turned on
        // or toggled.
        Assert.Contains("Displaying 5 gameplay mods", World.Console("mod list"));
        World.Console("mod on slowcamera");
        World.Console("mod toggle drive");
        World.Console("mod on cringe");
        Assert.Contains("for the current attempt", World.Console("mod once hidden"));
        World.Console("mod on neverhuff");
        World.CloseConsole();
        // Collecting prop 1 makes it visible, while uncollected prop 2 stays hidden.
        game.collectRequests.Add(1);
        World.Ticks(game, 1);
        // slowcamera sets the camera delay to 0.3 instead of 1.0, drive zeroes the speed check,
        // and cringe hides the ground mesh while the hit surface stays shown.
        Assert.Equal(0.3f, CameraDelay());
        Assert.Equal(0, SpeedCheck());
        Assert.False(StageShown("ground"));
        Assert.True(StageShown("hitsurface"));
        Assert.True(Prop(1).isDisp);
        Assert.False(Prop(2).isDisp);
        // The boosting katamari's gauge drains to 1 and is refilled instead of running out.
        WriteShort(V.BOOST_GAUGE, 2);
        World.Pad.SetDown(KeyMap.B, true);
        World.Ticks(game, 1);
        World.Pad.SetDown(KeyMap.B, false);
        // 240 is the refilled gauge, and IS_HUFFING stays 0.
        Assert.Equal(240, Short(V.BOOST_GAUGE));
        Assert.Equal(0, Short(V.IS_HUFFING));

        World.Console("mod off slowcamera");
        World.Console("mod off cringe");
        Assert.Equal(1.0f, CameraDelay());
        Assert.True(StageShown("ground"));
        // Quitting undoes drive's speed check and hidden's props. drive and neverhuff stay on for
        // later attempts, while hidden was only once and is gone. The enum order fixes the
        // expected sequence.
        Quit(game);
        Assert.Equal(1, SpeedCheck());
        Assert.False(Gameplay.AreUnattachedPropsHidden());
        Assert.Equal(new[] { GAMEPLAY_MOD_TAG.NEVER_HUFF, GAMEPLAY_MOD_TAG.DRIVE_MODE }, NextMods().OrderBy(t => t));
        World.Console("mod off drive");
        World.Console("mod off neverhuff");
        World.CloseConsole();
        Assert.Empty(NextMods());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ModsOnlyApplyUnforcedInEndlessAndOnceLastsOneAttempt() {
        World.Overworld();
        // Outside an attempt, "once" applies to the next attempt.
        Assert.Contains("for the next attempt", World.Console("mod once slowcamera"));
        World.Console("mod on drive");
        World.Console("mod on cringe");
        // Mod names are case-sensitive, so "Drive" is invalid, and a missing name is an argument
        // error.
        Assert.Contains("invalid mod name", World.Console("mod on Drive"));
        Assert.Contains("invalid command arguments", World.Console("mod on"));
        World.CloseConsole();
        // In Any% no mod applies, so the camera delay and speed check keep their normal values.
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        Assert.Equal(1.0f, CameraDelay());
        Assert.Equal(1, SpeedCheck());
        Quit(game);
        // The once mod was used up by the Any% attempt; the one turned on stays.
        Assert.Equal(new[] { GAMEPLAY_MOD_TAG.DRIVE_MODE, GAMEPLAY_MOD_TAG.CRINGE }, NextMods().OrderBy(t => t));
        // The Endless attempt applies drive and cringe. slowcamera no longer applies because its
        // once was used up.
        game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        Assert.Equal(1.0f, CameraDelay());
        Assert.Equal(0, SpeedCheck());
        Assert.False(StageShown("ground"));
        Quit(game);
        World.Console("mod off drive");
        World.Console("mod off cringe");
        World.CloseConsole();
        // After quitting and turning both off, the stage layers are visible and nothing remains
        // for the next attempt.
        Assert.True(Gameplay.GetStageLayerVisibility());
        Assert.Empty(NextMods());
    }

    [Fact]
    public void ChallengeCategoriesForceTheirModsForTheirAttempt() => WithGroup(CATEGORY_GROUP_TAG.CHALLENGE, () => {
        // ANY_DRIVE applies drive for its attempt without turning it on for later attempts.
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY_DRIVE);
        Assert.Equal(0, SpeedCheck());
        Quit(game);
        Assert.Equal(1, SpeedCheck());
        Assert.Empty(NextMods());

        game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY_HIDDEN);
        // ANY_HIDDEN keeps the ground shown but hides props until they are collected.
        Assert.True(StageShown("ground"));
        Assert.False(Prop(3).isDisp);
        game.collectRequests.Add(3);
        World.Ticks(game, 1);
        Assert.True(Prop(3).isDisp);
        Quit(game);
        Assert.False(Gameplay.AreUnattachedPropsHidden());

        // ANY_VOID hides both the ground and the uncollected props.
        game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY_VOID);
        Assert.False(StageShown("ground"));
        Assert.False(Prop(3).isDisp);
        Quit(game);
        Assert.True(Gameplay.GetStageLayerVisibility());
        Assert.Empty(NextMods());
        Assert.Empty(EngineLoop.Errors);
    });

    [Fact]
    public void PlaybackForcesTheModsItWasRecordedWith() {
        RecordingSave recordingSave = World.Get<RecordingSave>();
        RecordingManager recordings = World.Get<RecordingManager>();
        recordingSave.SetRecEnabled(true);
        World.Overworld();
        // drive is used once while recording is on, so the recording header stores it and nothing
        // stays enabled.
        World.Console("mod once drive");
        World.CloseConsole();
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        Quit(game);
        recordingSave.SetRecEnabled(false);
        RecordingData data = recordings.GetRecordingData();
        Assert.Equal(new[] { GAMEPLAY_MOD_TAG.DRIVE_MODE }, data.header.gameplayMods);
        Assert.Empty(NextMods());

        World.Overworld();
        // Playback forces drive (speed check 0) although no mod is enabled, and leaves none
        // enabled afterwards.
        World.Get<PModOverworld>().PlayRecordingData(data);
        World.Frames(2);
        // The running attempt is found through its isRunning flag, since playback starts it
        // without World.Attempt.
        game = UnityEngine.Object.FindObjectsOfType<GameManager>().First(g => g.isRunning);
        World.Ticks(game, 2);
        Assert.Equal(0, SpeedCheck());
        Quit(game);
        Assert.Equal(1, SpeedCheck());
        Assert.Empty(NextMods());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ARecordingKeepsOnlyTheModsItsAttemptAppliedAndItsPlaybackRunsWithThoseAlone() {
        RecordingSave recordingSave = World.Get<RecordingSave>();
        recordingSave.SetRecEnabled(true);
        World.Overworld();
        // drive is on, but the attempt is Any%, where mods do not apply, so the header lists none.
        World.Console("mod on drive");
        World.CloseConsole();
        try {
            Quit(World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY));
            RecordingData data = World.Get<RecordingManager>().GetRecordingData();
            Assert.Empty(data.header.gameplayMods);

            World.Overworld();
            World.Get<PModOverworld>().PlayRecordingData(data);
            World.Frames(2);
            GameManager game = UnityEngine.Object.FindObjectsOfType<GameManager>().First(g => g.isRunning);
            World.Ticks(game, 2);
            // Playback runs in Endless, yet the speed check stays 1: drive, though still on, is
            // not applied.
            Assert.Equal(CATEGORY_TAG.ENDLESS, Gameplay.ActiveCategoryTag());
            Assert.Equal(1, SpeedCheck());
            Quit(game);
        } finally {
            recordingSave.SetRecEnabled(false);
            World.Console("mod off drive");
            World.CloseConsole();
        }
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void BoostGaugeDrawsTheSimulationsGaugesAndTheStatsCountBoostsAndHuffs() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        World.Frames(1);
        // The gauge is not drawn until the boostgauge command turns it on.
        Assert.False(Drawn("boost recharge"));
        Assert.Contains("Enabled boost gauge.", World.Console("boostgauge"));
        World.CloseConsole();
        World.Pad.SetDown(KeyMap.B, true);
        // Three ticks of boosting drain 240 to 237, one per tick. The drawn value begins "23" and
        // carries a negative rate in parentheses.
        World.Ticks(game, 3);
        World.Frames(1);
        Assert.Equal(237, Short(V.BOOST_GAUGE));
        Assert.True(Drawn("boost recharge"));
        Assert.Contains(GUIRecorder.Records, r => r.Text.StartsWith("<color=black>23") && r.Text.Contains("(-"));
        Rect gachas = GUIRecorder.Records.Single(r => r.Text.Contains("gachas")).Rect;
        // Counts boxes in the row of the gachas label that are narrower than the label's box. With
        // GACHA_COUNT 2 there are two.
        Func<int> segments = () => GUIRecorder.Records.Count(r => r.Kind == "Box" && r.Rect.y == gachas.y && r.Rect.width < gachas.width);
        Assert.Equal(0, segments());
        WriteShort(V.GACHA_COUNT, 2);
        // A gauge of 1 runs out on the next boosting tick.
        WriteShort(V.BOOST_GAUGE, 1);
        World.Ticks(game, 1);
        World.Frames(1);
        World.Pad.SetDown(KeyMap.B, false);
        // The gauge ran out: the prince huffs; two gacha segments are drawn.
        Assert.Equal(1, Short(V.IS_HUFFING));
        Assert.DoesNotContain(GUIRecorder.Records, r => r.Text.Contains("(-"));
        Assert.Equal(2, segments());
        RunOverallStats stats = Gameplay.CurrentRunOverallStats();
        // The run stats count the one boost and the one huff.
        Assert.Equal(1, stats.boostCount);
        Assert.Equal(1, stats.huffCount);

        World.Console("draw katamarimotion");
        World.CloseConsole();
        World.Frames(1);
        Assert.True(Drawn("katamari turn:"));
        // While the game is paused, neither the gauge nor the motion text is drawn.
        game.Pause();
        World.Frames(1);
        Assert.False(Drawn("boost recharge") || Drawn("katamari turn:"));
        game.Unpause();
        // Running the draw command again and zeroing the gacha count set both back before
        // quitting.
        World.Console("draw katamarimotion");
        WriteShort(V.GACHA_COUNT, 0);
        Quit(game);
        // Outside Endless the gauge is not drawn.
        game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        World.Frames(1);
        Assert.False(Drawn("boost recharge"));
        Quit(game);
        Assert.Contains("Disabled boost gauge.", World.Console("boostgauge"));
        World.CloseConsole();
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void NoclipFliesTheCameraAndWarpsTheKatamariToIt() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        Assert.Contains("Noclip mode <color=#ffd866>enabled</color>", World.Console("noclip"));
        World.CloseConsole();
        Vector3 start = Camera.position;
        // Holding W for 30 frames moves the camera about 3.5 units along z, while the katamari
        // stays at the origin.
        InputQueue.PressKey(KeyCode.W);
        World.Frames(30);
        InputQueue.ReleaseKey(KeyCode.W);
        World.Ticks(game, 1);
        float flown = Camera.position.z - start.z;
        Assert.InRange(flown, 3.4f, 3.6f);
        Assert.Equal(Vector3.zero, Gameplay.CurrentKatamariPosition());
        // The wheel speeds the camera up and shows the speed bar.
        Assert.False(Drawn("Speed"));
        // Scrolling −1 raises the fly speed, so the same 30 frames cover more distance.
        InputQueue.Scroll(960, 540, -1);
        World.Frames(1);
        Assert.True(Drawn("Speed"));
        start = Camera.position;
        InputQueue.PressKey(KeyCode.W);
        World.Frames(30);
        InputQueue.ReleaseKey(KeyCode.W);
        Assert.True(Camera.position.z - start.z > flown);

        // warp puts the katamari at the camera. After noclip is disabled, the next tick places the
        // camera above and behind the katamari.
        World.Console("noclip warp");
        World.Ticks(game, 1);
        Assert.True((Gameplay.CurrentKatamariPosition() - Camera.position).magnitude < 0.001f);
        Assert.Contains("disabled", World.Console("noclip"));
        World.CloseConsole();
        World.Ticks(game, 1);
        Assert.True(Camera.position.y > Gameplay.CurrentKatamariPosition().y);
        Assert.True(Camera.position.z < Gameplay.CurrentKatamariPosition().z);
        Quit(game);
        // After quitting, warp fails with "game physics inactive".
        Assert.Contains("game physics inactive", World.Console("noclip warp"));
        World.CloseConsole();
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void NoclipFollowsAnObjectUntilTheCameraMovesAndTheObjectListStaysOff() {
        NoclipModeManager noclip = World.Get<NoclipModeManager>();
        NoclipObjectList list = World.Get<NoclipObjectList>();
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        Assert.False(noclip.IsActive());
        Gameplay.ToggleNoclipMode();
        Assert.True(noclip.IsActive());
        list.Init();
        AttachableProp prop = Prop(5);
        // LookAtPoint sets the camera 2 units from the prop. Following keeps that distance after
        // the prop moves 1 unit along x.
        noclip.LookAtPoint(prop.position, 2f);
        Assert.InRange(Vector3.Distance(Camera.position, prop.position), 1.999f, 2.001f);
        noclip.FollowObject(prop);
        Assert.Same(prop, noclip.FocusedProp());
        prop.transform.position += new Vector3(1, 0, 0);
        World.Ticks(game, 1);
        Assert.InRange(Vector3.Distance(Camera.position, prop.position), 1.999f, 2.001f);
        // Holding Space for two frames ends the follow. The object list stays inactive and its
        // "Type Name" header is not drawn.
        InputQueue.PressKey(KeyCode.Space);
        World.Frames(2);
        InputQueue.ReleaseKey(KeyCode.Space);
        Assert.Null(noclip.FocusedProp());
        Assert.False(list.gameObject.activeSelf);
        Assert.DoesNotContain(GUIRecorder.Records, r => r.Text.Contains("Type Name"));
        Quit(game);
        // Quitting turns noclip off, and toggling outside an attempt leaves it disabled.
        Assert.False(noclip.IsActive());
        Gameplay.ToggleNoclipMode();
        Assert.False(noclip.IsEnabled());
    }

    [Fact]
    public void GuidedAnyPctOnMas1AdvancesItsStepsAsTheyAreMet() => WithGroup(CATEGORY_GROUP_TAG.GUIDED, () => {
        Color highlight = Color.green * 4f;
        // Single requires exactly one enabled LineRenderer, the drawn route of the current step.
        Func<Vector3[]> path = () => UnityEngine.Object.FindObjectsOfType<LineRenderer>().Where(r => r.enabled).Select(r => r.positions).Single();
        Func<int[], Vector3[]> at = indices => indices.Select(i => Prop(i).position).ToArray();
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.GUIDED_ANY);
        Assert.Equal(highlight, Prop(637).guideTint);
        // The first step highlights prop 637 and draws its path through eight props.
        Assert.Equal(at(new[] { 235, 301, 190, 208, 636, 210, 209, 194 }), path());

        // Growing completes the first step: 235 loses its tint, 191 is highlighted, and the path's
        // third point is a fixed position rather than a prop.
        game.growRequest = 1f;
        World.Ticks(game, 1);
        Assert.Equal(Color.white, Prop(235).guideTint);
        Assert.Equal(highlight, Prop(191).guideTint);
        Assert.Equal(new Vector3(1.467f, -.593f, -1.923f), path()[2]);

        // Collecting 646–653 reaches a step that highlights 98. Collecting 100 drops it from the
        // path and clears its tint to null, not white.
        game.collectRequests.AddRange(new[] { 646, 647, 648, 649, 650, 651, 652, 653 });
        World.Ticks(game, 1);
        Assert.Equal(highlight, Prop(98).guideTint);
        Assert.Equal(at(new[] { 100, 656, 664, 350, 351, 349, 352, 353 }), path());
        game.collectRequests.Add(100);
        World.Ticks(game, 1);
        Assert.Null(Prop(100).guideTint);
        Assert.Equal(at(new[] { 656, 664, 350, 351, 349, 352, 353 }), path());

        // Two batches of collections with two ticks each advance to the step that highlights 306
        // with a four-prop path.
        game.collectRequests.AddRange(new[] { 656, 98, 664, 406, 350, 351, 349, 352, 353 });
        World.Ticks(game, 2);
        game.collectRequests.AddRange(new[] { 64, 66, 63, 177, 178, 180, 181, 325 });
        World.Ticks(game, 2);
        Assert.Equal(highlight, Prop(306).guideTint);
        Assert.Equal(at(new[] { 162, 170, 161, 311 }), path());
        // Growing to 4 completes that step.
        game.growRequest = 4f;
        World.Ticks(game, 2);
        // The last step is done: the guide stops and hides its hints.
        Assert.Equal(Color.white, Prop(306).guideTint);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<LineRenderer>(), r => r.enabled);
        Quit(game);
        Assert.Empty(EngineLoop.Errors);
    });
}
