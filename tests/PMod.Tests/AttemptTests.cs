using System.Collections.Generic;
using System.Linq;
using DefineEnum;
using PMod;
using PMod.Category;
using PMod.Gameplay;
using PMod.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AttemptTests {
    /// <summary>
    /// xUnit builds a new instance for every test, so World.Boot runs before each one.
    /// </summary>
    public AttemptTests() => World.Boot();

    private static PModGameplay Gameplay => World.Get<PModGameplay>();

    [Fact]
    public void PauseHoldsTheTicksAndQuitStopsPhysicsForTheMainMenu() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        Assert.True(Gameplay.ArePhysicsActive());
        Assert.False(Gameplay.CanUseConsole());
        // The Any% attempt shows nothing in the counter.
        Assert.Equal("", game.counterText.text);
        game.Pause();
        int ticks = game.ticks;
        // Ten frames pass while paused, and the tick count must not move.
        World.Frames(10);
        Assert.Equal(ticks, game.ticks);
        Assert.True(Gameplay.isPaused);
        game.Unpause();
        // After unpausing, the attempt advances exactly as many ticks as requested.
        World.Ticks(game, 2);
        Assert.Equal(ticks + 2, game.ticks);
        // Quitting must force-end the on-screen message exactly once, which is checked by
        // comparing against the count taken before the quit.
        int messageEnds = game.sMsgSys.forceEndCount;
        game.Quit();
        // The scene load queued by Quit completes at the start of a later frame, so two frames are
        // stepped before the active scene is read.
        World.Frames(2);
        Assert.Equal("UI_MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(messageEnds + 1, game.sMsgSys.forceEndCount);
        Assert.True(Gameplay.isQuitting);
        Assert.False(Gameplay.ArePhysicsActive());
        Assert.True(Gameplay.CanUseConsole());
    }

    [Fact]
    public void PausingShowsTheCategorysPauseListsAndUnpausingHidesThem() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        // A -1 request picks up the next prop, so one tick later the Endless pause lists contain
        // exactly one collected object.
        game.collectRequests.Add(-1);
        World.Ticks(game, 1);
        // Reads inactive objects too (the true argument) but keeps only enabled texts with
        // content, so hidden lists count as empty.
        string[] Shown() => game.pauseMenu.GetComponentsInChildren<UnityEngine.UI.Text>(true).Where(t => t.enabled && t.text != "").Select(t => t.text).ToArray();
        game.Pause();
        Assert.Equal(new[] { "Collected objects", "OT_OBJ_0046", "Collected objects<color=red> (1)</color>:", "OT_OBJ_0046 <color=red>(x1)</color>" }, Shown());
        game.Unpause();
        Assert.Empty(Shown());
        game.Quit();
        World.Frames(2);
    }

    [Fact]
    public void TimeRunningOutEndsTheAttemptWithoutACompletion() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        // Three minutes at 30 ticks per second is 5400 ticks; starting at 5397, the three ticks
        // below reach 5400, which the timer shows as 3:00.00.
        Gameplay.SetGameTime(3 * 60 * 30 - 3); // as playback does: the clock near its end
        World.Ticks(game, 3);
        // Two frames let the return to the main menu finish loading.
        World.Frames(2);
        Assert.False(game.isRunning);
        Assert.Equal("UI_MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal("3:00.00", Gameplay.TimerText());
        // The run ended on time, so it is not marked completed.
        Assert.False(Gameplay.CurrentRunState().completed);
    }

    [Fact]
    public void AHotkeyCommandAfterTheGoalLeavesTheCompletedRunValid() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        // Growing by 100 cm in one tick reaches the goal before the hotkey is pressed.
        game.growRequest = 100;
        World.Ticks(game, 1);
        InputQueue.TapKey(KeyCode.F2);
        // A frame is stepped so the hotkey is handled before the next tick.
        World.Frames(1);
        World.Ticks(game, 1);
        // The command given after the goal must not disqualify the run.
        Assert.False(Gameplay.CurrentRunState().dq);
        game.Finish();
        World.Frames(2);
        // A completed, valid run finishes into UI_GameBreak, not the main menu.
        Assert.Equal("UI_GameBreak", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheTimerFormatHidesTheTimerOnlyOnMissionsWithoutAClock() {
        XmlSaveFile save = World.Get<XmlSaveFile>();
        GameManager game = World.Attempt(GAMEINFO_MIS.ETERNAL1, CATEGORY_TAG.ANY);
        try {
            // With the plain timer format, a mission without a clock shows an empty timer, while
            // MAS1 still reports that its timer is shown.
            save.UpdateModOptions(o => o.timerFormat = TIMER_FORMAT_TAG.TIMER);
            // One frame is stepped so the HUD picks up the changed option before it is read.
            World.Frames(1);
            Assert.Equal("", game.timerText.text);
            Assert.True(Gameplay.ShouldShowTimer(GAMEINFO_MIS.MAS1));
        } finally {
            // Restored in finally so later tests see the hundredths format even if an assertion
            // above fails.
            save.UpdateModOptions(o => o.timerFormat = TIMER_FORMAT_TAG.HUNDREDTHS);
        }
        World.Frames(1);
        // Back on hundredths, the timer text reappears on ETERNAL1 and matches the mod's formatted
        // time.
        Assert.Equal(Gameplay.TimerText(), game.timerText.text);
        game.Quit();
        World.Frames(2);
    }

    [Fact]
    public void TheSpeedSetInEndlessLeavesTheNextAnyPctAttemptAtNormalSpeed() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        try {
            World.Console("speed 2");
            World.CloseConsole();
            int ticks = game.ticks;
            // At speed 2 Endless runs one tick per frame, so 30 frames give about 30 ticks; the
            // range allows one tick either way for where the frame count starts.
            World.Frames(30);
            Assert.InRange(game.ticks - ticks, 29, 31);
            game.Quit();
            World.Frames(2);
            game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
            ticks = game.ticks;
            World.Frames(30);
            // The new Any% attempt is back at normal speed, one tick per two frames: 30 frames
            // give about 15 ticks, within 14 to 16.
            Assert.InRange(game.ticks - ticks, 14, 16);
            game.Quit();
            World.Frames(2);
        } finally {
            // Reset in finally so a failed assertion cannot leave the speed doubled for later
            // tests.
            Gameplay.SetGameSpeedMultiplier(1);
        }
    }

    [Fact]
    public void TheKingsFirstMessageIsSaidOncePerAttempt() {
        // Two rounds show that the record of messages already said is cleared when a new attempt
        // starts.
        for (int round = 0; round < 2; round++) {
            GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
            int said = game.sMsgSys.firstMessages.Count;
            game.sMsgSys.gYm_GameMsg_1st(GAMEMSG_1ST.GAMEMSG_1ST_KUZURE);
            // The same message is asked for twice, but only the first call adds to firstMessages.
            game.sMsgSys.gYm_GameMsg_1st(GAMEMSG_1ST.GAMEMSG_1ST_KUZURE);
            Assert.Equal(said + 1, game.sMsgSys.firstMessages.Count);
            game.Quit();
            World.Frames(2);
        }
    }

    [Fact]
    public void TheEventBusRunsHigherPrioritiesFirstWithOneRegistrationPerId() {
        EventBus bus = World.Get<EventBus>();
        var calls = new List<string>();
        bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, "t1-low", -5, () => calls.Add("low"));
        bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, "t1-first", () => calls.Add("first"));
        bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, "t1-high", 5, () => calls.Add("high"));
        bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, "t1-second", () => calls.Add("second"));
        // Registering "t1-low" again replaces its earlier -5 handler with this one at priority 10,
        // so "low" is never called.
        bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, "t1-low", 10, () => calls.Add("low again"));
        bus.Emit(VOID_EVENT.GAME_PLAYER_BRAKE);
        // Priority 10 runs before 5, and the two handlers registered without a priority come last,
        // in the order they were added.
        Assert.Equal(new[] { "low again", "high", "first", "second" }, calls);
        // Re-registering each id with an empty handler replaces the ones that write to calls,
        // relying on the one-per-id rule, so later emits of this event add nothing to the list.
        foreach (string id in new[] { "t1-low", "t1-first", "t1-high", "t1-second" }) bus.On(VOID_EVENT.GAME_PLAYER_BRAKE, id, () => { });
    }
}
