/*
 * Boots the world and checks the mod's start-up: its save file, controller and closed console
 * exist with no engine errors. Then one MAS1 ANY attempt completes at the goal; its score stays at
 * the completion time while play goes on, and finishing leads to the UI_GameBreak scene.
 */
using System.IO;
using DefineEnum;
using PMod.Category;
using PMod.Console;
using PMod.Gameplay;
using PMod.Mod;
using PMod.Recording;
using PMod.Save;
using Xunit;

public class StartTests {
    public StartTests() => World.Boot();

    [Fact]
    public void TheGameStartsTheModWhichCreatesItsSaveFileAndListens() {
        // The save file is created under World.Dir as "pmod_save.xml".
        Assert.True(File.Exists(Path.Combine(World.Dir, "pmod_save.xml")));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PModController>());
        Assert.False(World.Get<PModConsole>().IsActive());
        Assert.Empty(UnityEngine.EngineLoop.Errors);
    }

    [Fact]
    public void AnAnyPctAttemptOnMas1CompletesAtTheGoalWithItsTimeAsScore() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ANY);
        PModGameplay gameplay = World.Get<PModGameplay>();
        World.Ticks(game, 10);
        Assert.False(gameplay.CurrentRunState().completed);
        // Ten ticks alone do not complete the run; this grow request lets the next tick reach the
        // goal.
        game.growRequest = 100;
        World.Ticks(game, 1);
        RunState run = gameplay.CurrentRunState();
        Assert.True(run.completed);
        Assert.False(run.dq);
        int completedAt = gameplay.CurrentTimeScore().igtFrames;
        // Five more ticks pass, and the score must still equal the time read at completion.
        World.Ticks(game, 5);
        Assert.Equal(completedAt, ((PMod.Score.TimeScore)run.score).igtFrames);
        game.Finish();
        World.Frames(2);
        Assert.Equal("UI_GameBreak", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(UnityEngine.EngineLoop.Errors);
    }
}
