/*
 * Checks the rules of each speedrun category: which inputs disqualify a run, the size or count at
 * which a run completes, which value is kept as the score, and which categories Y cycles through
 * on the star screen. The helpers step an attempt by a fixed number of ticks: Grow and GrowTo ask
 * for a size change, Collect asks for props to be picked up, and Finish ends the attempt and
 * reports which scene follows it. Categories outside the default groups are reached through
 * WithGroup, which enables the group in the save, runs the test body and, in its finally block,
 * quits any running attempt before putting the save back. Several tests read Run, which fetches
 * the current run state afresh on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefineEnum;
using PMod.Category;
using PMod.Gameplay;
using PMod.Overworld;
using PMod.Save;
using PMod.Score;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using KeyMap = MyGame.InputStatus.KeyMap;

public class CategoryTests {
    /// <summary>
    /// xUnit builds a new instance for every test, so World.Boot runs before each one.
    /// </summary>
    public CategoryTests() => World.Boot();

    private static PModGameplay Gameplay => World.Get<PModGameplay>();
    private static RunState Run => Gameplay.CurrentRunState();

    // The group is enabled in the save's mod options for body, then turned off again.
    internal static void WithGroup(CATEGORY_GROUP_TAG group, Action body) {
        XmlSaveFile save = World.Get<XmlSaveFile>();
        // The group is toggled only when it was off, so a group that was already enabled stays
        // enabled afterwards.
        bool had = save.saveData.modOptions.enabledCategoryGroups.Contains(group);
        if (!had) save.UpdateModOptions(o => o.ToggleCategoryGroup(group));
        try {
            body();
        } finally {
            // The running attempt is quit before the group is toggled back, so a failing body does
            // not leave a game going into the next test; the console is closed first, since tests
            // may leave it open.
            GameManager game = UnityEngine.Object.FindObjectsOfType<GameManager>().FirstOrDefault(g => g.isRunning);
            if (game != null) { World.CloseConsole(); game.Quit(); World.Frames(2); }
            if (!had) save.UpdateModOptions(o => o.ToggleCategoryGroup(group));
        }
    }

    /// <summary>
    /// The size change is applied on the next tick; a negative cm shrinks the katamari, as the
    /// max-size test does with -90.
    /// </summary>
    private static void Grow(GameManager game, float cm) {
        game.growRequest = cm;
        World.Ticks(game, 1);
    }

    // The katamari picks up the next n props, one tick.
    private static void Collect(GameManager game, int n) {
        // Each -1 request means the next prop, and all n requests are handled in the single tick
        // that follows.
        for (int i = 0; i < n; i++) game.collectRequests.Add(-1);
        World.Ticks(game, 1);
    }

    /// <summary>
    /// Grows by the difference from the current diameter: at 480 cm, GrowTo(500) asks for 20 cm.
    /// </summary>
    private static void GrowTo(GameManager game, float cm) => Grow(game, cm - Gameplay.CurrentDiameterCm());

    /// <summary>
    /// Two frames let the following scene finish loading; the tests expect UI_GameBreak after a
    /// valid completion and UI_MainMenu otherwise.
    /// </summary>
    private static string Finish(GameManager game) {
        game.Finish();
        World.Frames(2);
        return SceneManager.GetActiveScene().name;
    }

    // The categories Y cycles through on the star screen while the mission is hovered, from the
    // lowest tag.
    private static IEnumerable<CATEGORY_TAG> Cycle(GAMEINFO_MIS mission) {
        World.Overworld().HoverMission(mission);
        PModOverworld overworld = World.Get<PModOverworld>();
        var seen = new List<CATEGORY_TAG> { overworld.ActiveCategoryTag() };
        // The first tap happens in the loop's initializer; tapping stops when the first category
        // comes round again, or after 30 entries if it never does.
        for (World.TapPad(KeyMap.Y); overworld.ActiveCategoryTag() != seen[0] && seen.Count < 30; World.TapPad(KeyMap.Y)) seen.Add(overworld.ActiveCategoryTag());
        int first = seen.IndexOf(seen.Min());
        // Rotates the list so the lowest tag comes first: seen [C, D, A, B] with A lowest gives A
        // at index 2, so the result is [A, B, C, D].
        return seen.Skip(first).Concat(seen.Take(first));
    }

    [Fact]
    public void NoBoostTurnsDqWithARedTimerOnceTheKatamariBoosts() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.NO_BOOST);
        World.Ticks(game, 2);
        Assert.False(Run.dq);
        Assert.DoesNotContain("color", game.timerText.text);
        World.Pad.SetDown(KeyMap.B, true);
        // B is held for exactly one tick, then released for three more.
        World.Ticks(game, 1);
        World.Pad.SetDown(KeyMap.B, false);
        World.Ticks(game, 3);
        Assert.True(Run.dq);
        // The disqualification time is the tick on which the boost happened, three ticks before
        // the current game time, not the time the test checks it.
        Assert.Equal(Gameplay.CurrentGameTime().igtFrames - 3, Run.dqTime.igtFrames);
        Assert.StartsWith("<color=red>", game.timerText.text);
        Grow(game, 100);
        // Reaching the goal still marks the run completed, but a disqualified completion is not
        // valid, so Finish goes to the main menu.
        Assert.True(Run.completed);
        Assert.False(Run.IsValidCompletion());
        Assert.Equal("UI_MainMenu", Finish(game));
    }

    [Fact]
    public void KeyboardTurnsDqOnAPadPress() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.KEYBOARD);
        World.Ticks(game, 2);
        Assert.False(Run.dq);
        // A single pad tap is enough to disqualify a Keyboard run.
        World.TapPad(MyGame.InputStatus.KeyMap.X);
        World.Ticks(game, 1);
        Assert.True(Run.dq);
        game.Quit();
        World.Frames(2);
    }

    [Fact]
    public void NorthStarAnyCompletesAtFiveMetresAnd10mOnlyWhileTheSizeIsTenMetres() {
        GameManager game = World.Attempt(GAMEINFO_MIS.NORTH_STAR, CATEGORY_TAG.NORTH_STAR_ANY);
        // The North Star categories hide the current size.
        Assert.True(Gameplay.ShouldHideCurrentSize());
        GrowTo(game, 499.5f);
        Assert.False(Run.completed);
        // Completion begins at exactly 500 cm: 499.5 is not enough.
        GrowTo(game, 500f);
        Assert.True(Run.completed);
        Assert.Equal("UI_GameBreak", Finish(game));

        WithGroup(CATEGORY_GROUP_TAG.CHALLENGE, () => {
            game = World.Attempt(GAMEINFO_MIS.NORTH_STAR, CATEGORY_TAG.NORTH_STAR_10M);
            GrowTo(game, 999.5f);
            Assert.False(Run.completed);
            GrowTo(game, 1000f);
            Assert.True(Run.completed);
            int completedAt = ((TimeScore)Run.score).igtFrames;
            // 1000.9 cm still counts as ten metres, but the 0.2 added after it, reaching 1001.1,
            // does not, and the run is no longer completed.
            Grow(game, 0.9f);
            Assert.True(Run.completed);
            Grow(game, 0.2f);
            Assert.False(Run.completed);
            // The score keeps the time of the first completion even after the run stops counting
            // as complete.
            Assert.Equal(completedAt, ((TimeScore)Run.score).igtFrames);
            // The run is not complete when it is finished, so it goes to the main menu.
            Assert.Equal("UI_MainMenu", Finish(game));
        });
    }

    [Fact]
    public void ThemeCategoriesCompleteAtTheGoalCountOrWithEveryThemeObject() {
        GameManager game = World.Attempt(GAMEINFO_MIS.CANCER, CATEGORY_TAG.THEME_OBJECTS_GOAL);
        Collect(game, 9);
        // The counter shows the number of theme objects collected, and the tenth one completes the
        // goal category.
        Assert.Equal("9", game.counterText.text);
        Assert.False(Run.completed);
        Collect(game, 1);
        Assert.True(Run.completed);
        Assert.Equal("UI_GameBreak", Finish(game));

        WithGroup(CATEGORY_GROUP_TAG.COW_BEAR_OBJS, () => {
            // The goal category's times are not listed under the every-object category.
            World.Overworld().HoverMission(GAMEINFO_MIS.CANCER);
            // Taps Y until the every-object category is active, giving up after 40 taps.
            for (int i = 0; i < 40 && World.Get<PModOverworld>().ActiveCategoryTag() != CATEGORY_TAG.THEME_OBJECTS_ALL; i++) World.TapPad(KeyMap.Y);
            World.Frames();
            Assert.Contains("Recent scores", EngineLoop.VisibleTexts());
            // After one frame, the score list for the every-object category shows its heading and
            // no ranked line starting with "#".
            Assert.DoesNotContain(EngineLoop.VisibleTexts(), t => t.StartsWith("#"));
            game = World.Attempt(GAMEINFO_MIS.CANCER, CATEGORY_TAG.THEME_OBJECTS_ALL);
            Collect(game, 39);
            Assert.False(Run.completed);
            // The every-object category completes only when the fortieth object is collected.
            Collect(game, 1);
            Assert.True(Run.completed);
            Assert.Equal("UI_GameBreak", Finish(game));
        });
    }

    [Fact]
    public void MaxSizeAndMaxObjectsKeepTheBestSizeAndCountAsTheScore() {
        WithGroup(CATEGORY_GROUP_TAG.COW_BEAR_OBJS, () => {
            GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.MAX_SIZE);
            float start = Gameplay.CurrentDiameterCm();
            Grow(game, 100);
            // The katamari shrinks by 90 cm after growing, yet the score keeps the best size, the
            // start plus 100 cm, checked to three decimal places.
            Grow(game, -90);
            // A max-size run counts as completed without any goal being reached.
            Assert.True(Run.completed);
            Assert.Equal(start + 100, ((SizeScore)Run.score).cm, 3);
            Assert.Equal("UI_GameBreak", Finish(game));

            game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.MAX_OBJECTS);
            Collect(game, 3);
            // Growing does not change a max-objects score; only the three collected props count.
            Grow(game, 100);
            Assert.Equal(3, ((CountScore)Run.score).count);
            Assert.Equal("UI_GameBreak", Finish(game));
        });
    }

    [Fact]
    public void AllCountriesCompletesWhenAll195CountriesAreAttached() {
        WithGroup(CATEGORY_GROUP_TAG.CHALLENGE, () => {
            GameManager game = World.Attempt(GAMEINFO_MIS.ENDING, CATEGORY_TAG.ALL_COUNTRIES);
            Collect(game, 194);
            Assert.False(Run.completed);
            // Completion comes with the 195th country and not at 194.
            Collect(game, 1);
            Assert.True(Run.completed);
            Assert.Equal("UI_GameBreak", Finish(game));
        });
    }

    [Fact]
    public void AnRbaRunCountsItsListedTypesSpawnsCousinsAndCompletesWithAllOfThem() {
        XmlSaveFile save = World.Get<XmlSaveFile>();
        WithGroup(CATEGORY_GROUP_TAG.SPEED_RBA, () => {
            // Turning cousins off in the options does not matter here: the RBA category reports
            // that cousins spawn anyway, and the option is restored in finally.
            save.UpdateModOptions(o => o.spawnCousins = false);
            try {
                GameManager game = World.Attempt(GAMEINFO_MIS.ETERNAL1, CATEGORY_TAG.RBA_FIRST_RUN);
                Assert.True(Gameplay.ShouldSpawnCousins());
                Assert.Equal("0", game.counterText.text);
                Collect(game, 1);
                Assert.Equal("1", game.counterText.text);
                // One collected type is not enough; the second completes this ETERNAL1 run.
                Assert.False(Run.completed);
                Collect(game, 1);
                Assert.True(Run.completed);
                Assert.Equal("UI_GameBreak", Finish(game));
            } finally {
                save.UpdateModOptions(o => o.spawnCousins = true);
            }
        });
    }

    // Drive, Hidden and Void force their mods the same way (ModsHudGuideTests).
    [Fact]
    public void AnyPctPovPutsThePrinceViewOnForTheAttemptOnly() {
        WithGroup(CATEGORY_GROUP_TAG.CHALLENGE, () => {
            GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY_POV);
            // The category switches the prince view on when the attempt starts, and finishing the
            // attempt switches it off again.
            Assert.True(Gameplay.IsPrincePov());
            Grow(game, 100);
            Assert.Equal("UI_GameBreak", Finish(game));
            Assert.False(Gameplay.IsPrincePov());
        });
    }

    [Fact]
    public void EndlessNeverCompletesAndTakesSpeedFreezeAndFrameAdvance() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        int start = game.ticks;
        World.Frames(20);
        // At speed 1 Endless advances about one tick per two frames, so 20 frames give 9 to 11
        // ticks.
        Assert.InRange(game.ticks - start, 9, 11);
        Assert.Contains("Setting game speed to", World.Console("speed 2"));
        start = game.ticks;
        World.Frames(20);
        // After "speed 2" the same 20 frames give about 20 ticks.
        Assert.InRange(game.ticks - start, 19, 21);

        World.Console("freeze");
        start = game.ticks;
        World.Frames(20);
        // While frozen, no ticks pass over 20 frames.
        Assert.Equal(start, game.ticks);
        Assert.Contains("Advancing", World.Console("frameadvance 3"));
        World.Frames(10);
        // "frameadvance 3" runs exactly three ticks within the ten frames, then holds again.
        Assert.Equal(start + 3, game.ticks);
        // The second "freeze" switches freezing off, and speed 1 restores normal speed before the
        // console closes.
        World.Console("freeze");
        World.Console("speed 1");
        Assert.False(Gameplay.IsFreezeEnabled());
        World.CloseConsole();

        Grow(game, 100);
        Assert.False(Run.dq);
        // Growing by 100 cm neither completes nor disqualifies Endless, and it never sets a score.
        Assert.Null(Run.score);
        Assert.False(Gameplay.IsFreezeActive());
        Assert.Equal("UI_MainMenu", Finish(game));
        // The whole attempt, console commands included, must leave no errors in the engine loop.
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CategoryGroupsSetWhatYCyclesThroughInGroupOrderEndingInEndless() {
        CATEGORY_TAG[] speed = { CATEGORY_TAG.ANY, CATEGORY_TAG.NO_BOOST, CATEGORY_TAG.KEYBOARD };
        // With the default groups MAS1 cycles through the speed categories and then Endless, while
        // ETERNAL1 ends in ENDLESS_OTHER instead.
        Assert.Equal(speed.Append(CATEGORY_TAG.ENDLESS), Cycle(GAMEINFO_MIS.MAS1));
        Assert.Equal(speed.Append(CATEGORY_TAG.ENDLESS_OTHER), Cycle(GAMEINFO_MIS.ETERNAL1));
        WithGroup(CATEGORY_GROUP_TAG.CHALLENGE, () => {
            // With the challenge group on, North Star offers only its own two categories plus
            // Endless, and MAS1 gains the four challenge categories between the speed group and
            // Endless.
            Assert.Equal(new[] { CATEGORY_TAG.NORTH_STAR_ANY, CATEGORY_TAG.NORTH_STAR_10M, CATEGORY_TAG.ENDLESS }, Cycle(GAMEINFO_MIS.NORTH_STAR));
            Assert.Equal(speed.Concat(new[] { CATEGORY_TAG.ANY_POV, CATEGORY_TAG.ANY_DRIVE, CATEGORY_TAG.ANY_HIDDEN, CATEGORY_TAG.ANY_VOID, CATEGORY_TAG.ENDLESS }), Cycle(GAMEINFO_MIS.MAS1));
        });
    }
}
