/*
 * Drives single game components by building GameObjects by hand, setting their private fields
 * through reflection and stepping EngineLoop frames. The first three tests work without the
 * console world. The last three boot World and use the setscene command to reach the title,
 * overworld star map and moon flight. Checks look at parenting, enabled flags, the active scene
 * and GlobalWork, and some also require EngineLoop.Errors to stay empty.
 */
using DefineEnum;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameSideTests {

    [Fact]
    public void HudControllerRegistersWithTheGameManagerThenStops() {
        // The GameManager singleton exists before the HUD's first frame. After that one frame the
        // HUD is registered with it and has disabled itself.
        GameManager manager = SingletonMonoBehaviour<GameManager>.Instance;
        HUDController hud = new GameObject("HUD").AddComponent<HUDController>();
        EngineLoop.RunFrame();
        Assert.Same(hud, manager.hudController);
        Assert.False(hud.enabled);
    }

    [Fact]
    public void CoroCoroHitterParentsWhatEntersItsTrigger() {
        GameObject ball = new GameObject("katamari");
        GameObject hitterObject = new GameObject("hitter");
        hitterObject.AddComponent<BoxCollider>().isTrigger = true;
        CoroCoroHitter hitter = hitterObject.AddComponent<CoroCoroHitter>();
        // The hitter's katamari transform is private, so it is set through reflection before any
        // frame runs.
        typeof(CoroCoroHitter).GetField("_tran_katamari", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(hitter, ball.transform);
        GameObject prop = new GameObject("prop");
        // At x = 5 the prop's unit box does not overlap the hitter's, so nothing is parented. At
        // 0.5 the boxes overlap.
        prop.transform.position = new Vector3(5, 0, 0);
        BoxCollider propBox = prop.AddComponent<BoxCollider>();
        EngineLoop.RunFrame();
        Assert.Null(prop.transform.parent);

        prop.transform.position = new Vector3(0.5f, 0, 0);
        EngineLoop.RunFrame();
        Assert.Same(ball.transform, prop.transform.parent);
        // Once it is parented to the katamari, the prop's collider is turned off.
        Assert.False(propBox.enabled);
    }

    [Fact]
    public void GoTutorialBPlaysTheMovieThenMakesSelectActive() {
        GameObject tutorial = new GameObject("GoTutorialB");
        SceneManager.MoveGameObjectToScene(tutorial, SceneManager.CreateScene("GoTutorialB"));
        // Adds a SelectManager to any scene named Select when it loads, so the test can inspect it
        // after the tutorial's scene change.
        SceneManager.sceneLoaded += (scene, mode) => {
            if (scene.name != "Select") return;
            GameObject select = new GameObject("Select");
            select.AddComponent<SelectManager>();
            SceneManager.MoveGameObjectToScene(select, scene);
        };
        GameObject movie = new GameObject("movie");
        UIMoviePlayer player = movie.AddComponent<UIMoviePlayer>();
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // Unity runs Awake when a component is added to an active object. The object is kept
        // inactive while GoTutorialB is added and its private fields are set, and activating it
        // afterwards starts it with the movie player, name and image in place.
        tutorial.SetActive(false);
        GoTutorialB go = tutorial.AddComponent<GoTutorialB>();
        typeof(GoTutorialB).GetField("_uiMoviePlayer", flags).SetValue(go, player);
        typeof(GoTutorialB).GetField("movieName", flags).SetValue(go, "tutorial");
        typeof(GoTutorialB).GetField("movieImage", flags).SetValue(go, movie.AddComponent<RawImage>());
        tutorial.SetActive(true);

        // The assertions expect the movie and the change to Select to finish within twenty frames.
        // GlobalWork then records the tutorial flag and mission MAS1.
        EngineLoop.RunFrames(20);

        Assert.Equal("Select", SceneManager.GetActiveScene().name);
        Assert.True(GameObject.Find("Select").GetComponent<SelectManager>().isLectureStarted);
        Assert.True(SingletonMonoBehaviour<GlobalWork>.Instance.siTutorial.GoTutorialB);
        Assert.Equal(DefineEnum.GAMEINFO_MIS.MAS1, SingletonMonoBehaviour<GlobalWork>.Instance.playMission);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheTitleBallRollsToTheNextSlotPickingUpWhatItTouches() {
        World.Boot();
        World.Console("setscene Title");
        World.CloseConsole();
        World.Frames(2);
        // Right() starts a roll. After 310 frames the title must show slot 2 selected, and the
        // object named box must hang under the hitter.
        Object.FindObjectOfType<CoroCoroController>().Right();
        World.Frames(310);
        Assert.Equal((SaveManager2.Slot)2, Object.FindObjectOfType<Title2Manager>().selectedSlot);
        Assert.Same(Object.FindObjectOfType<CoroCoroHitter>().transform, GameObject.Find("box").transform.parent);
    }

    [Fact]
    public void TheHoveredMissionsStarPointIsSelectedAndStarPointsHideOffTheEarth() {
        World.Boot();
        StartsMover mover = World.Overworld();
        // Compares two star points: the hovered one rotates its body and the other hides its line
        // until it is hovered in turn.
        Transform cancer = mover.starPoints[GAMEINFO_MIS.CANCER].transform, northStar = mover.starPoints[GAMEINFO_MIS.NORTH_STAR].transform;
        mover.HoverMission(GAMEINFO_MIS.NORTH_STAR);
        World.Frames(3);
        Assert.NotEqual(0f, northStar.Find("body/rotate").eulerAngles.z);
        Assert.False(cancer.Find("line").gameObject.activeSelf);
        mover.HoverMission(GAMEINFO_MIS.CANCER);
        Assert.True(cancer.Find("line").gameObject.activeSelf);
        // Flying to NONE hides the star and body parts. The last line flies back to EARCH.
        mover.FlyTo(StartsMover.STAR_KIND.NONE, true);
        Assert.False(cancer.Find("star").gameObject.activeSelf);
        Assert.False(northStar.Find("body").gameObject.activeSelf);
        mover.FlyTo(StartsMover.STAR_KIND.EARCH, true);
    }

    [Fact]
    public void TheFlightToTheMoonEndsInTheMoonsScene() {
        World.Boot();
        World.Console("setscene GoToMoon");
        World.CloseConsole();
        // After 120 frames the scene is still GoToMoon, and 60 more frames end in
        // StartsMover.SCENE.
        World.Frames(120);
        Assert.Equal("GoToMoon", SceneManager.GetActiveScene().name);
        World.Frames(60);
        Assert.Equal(StartsMover.SCENE, SceneManager.GetActiveScene().name);
    }
}
