// Stand-in for the game's boot and scene flow (stub-only GameBoot): its global objects come alive, it adds the mod's PModController, and builds its scenes' objects as they load.
using System.Linq;
using System.Reflection;
using PMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameBoot {
    public const string TITLE_SCENE = "Title", TUTORIAL_SCENE = "GoTutorialB", SELECT_SCENE = "Select", FLIGHT_SCENE = "GoToMoon";

    public static void Boot() {
        SingletonMonoBehaviour<GlobalWork>.Instance.ToString();
        SingletonMonoBehaviour<GlobalManager>.Instance.ToString();
        SingletonMonoBehaviour<MyGame.InputController>.Instance.ToString();
        SingletonMonoBehaviour<SoundController>.Instance.ToString();
        SingletonMonoBehaviour<GameDebug>.Instance.ToString();
        new GameObject("PModController").AddComponent<PMod.Mod.PModController>();
        SceneManager.sceneLoaded += OnSceneLoaded;
        // A confirmed mission (or a recording to play) loads the game scene; the attempt starts there.
        SingletonMonoBehaviour<EventBus>.Instance.On(RUN_ID_EVENT.OVERWORLD_MISSION_CONFIRM, typeof(GameManager).Name, -100,
            runId => SceneManager.LoadScene(GameManager.SCENE));
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        if (scene.name == StartsMover.SCENE) {
            StartsMover.Build();
        } else if (scene.name == GameManager.SCENE) {
            new GameObject("GameManager").AddComponent<GameManager>().StartAttempt();
        } else if (scene.name == TITLE_SCENE) {
            BuildTitle();
        } else if (scene.name == TUTORIAL_SCENE) {
            BuildTutorialB();
        } else if (scene.name == SELECT_SCENE) {
            GameObject select = new GameObject("Select");
            select.AddComponent<SelectManager>();
            SceneManager.MoveGameObjectToScene(select, scene);
        } else if (scene.name == FLIGHT_SCENE) {
            BuildFlightToMoon();
        }
    }

    // Sets a component's serialized fields (name, value, ...) as loading its scene would.
    internal static T Serialized<T>(T component, params object[] fields) where T : Component {
        for (int i = 0; i < fields.Length; i += 2) {
            component.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        }
        return component;
    }

    private static GameObject Node(GameObject parent, string name, float x, float y, float z) {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent?.transform, false);
        node.transform.localPosition = new Vector3(x, y, z);
        return node;
    }

    // The title: the ball rolls between four save slots (the left stick, through Title2Manager) and
    // picks up what it touches, a box on the way from slot 1 to slot 2.
    private static void BuildTitle() {
        Title2Manager title = new GameObject("Title2Manager").AddComponent<Title2Manager>();
        Transform[] slots = Enumerable.Range(0, 4).Select(i => Node(null, "slot" + i, i * 2 - 3, 0, 0).transform).ToArray();
        foreach (Transform slot in slots) slot.gameObject.AddComponent<MeshRenderer>();
        GameObject roller = Node(null, "CoroCoro", -1, 0, 0), ball = Node(roller, "katamari", 0, 0, 0), ouji = Node(roller, "ouji", 0, 0, -1);
        ball.AddComponent<BoxCollider>().isTrigger = true;
        Serialized(ball.AddComponent<CoroCoroHitter>(), "_tran_katamari", ball.transform);
        GameObject box = Node(null, "box", 0, 0, 0);
        box.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        box.AddComponent<BoxCollider>();
        GameObject camera = Node(null, "TitleCamera", 0, 2, -10), canvas = new GameObject("Canvas_Title");
        title.roller = Serialized(roller.AddComponent<CoroCoroController>(), "_go_parent", roller, "_go_katamari", ball,
            "_go_katamariLeft", Node(roller, "left", -1, 0, 0), "_go_katamariRight", Node(roller, "right", 1, 0, 0),
            "_animator_ouji", ouji.AddComponent<Animator>(), "_tran_position", slots, "_title2Manager", title, "_camera", camera.AddComponent<Camera>(),
            "_image_arrowLeft", UIBuild.Image(canvas.transform, "Image_arrowLeft").GetComponent<Image>(),
            "_image_arrowRight", UIBuild.Image(canvas.transform, "Image_arrowRight").GetComponent<Image>());
    }

    // The tutorial's end: its movie plays, then GoTutorialB moves on to the select scene.
    private static void BuildTutorialB() {
        GameObject movie = new GameObject("Movie");
        Serialized(new GameObject("GoTutorialB").AddComponent<GoTutorialB>(), "_uiMoviePlayer", movie.AddComponent<UIMoviePlayer>(),
            "movieName", "tutorialB", "rectImage", movie, "movieImage", movie.AddComponent<RawImage>());
    }

    // The flight to the moon: the prince flies back to a point above, then to the moon, the screen
    // fades, and the moon's scene loads.
    private static void BuildFlightToMoon() {
        GameObject flight = new GameObject("GoToMoon"), prince = Node(flight, "prince", 0, 0, 0), fade = Node(flight, "Fade", 0, 0, 0);
        flight.SetActive(false);
        fade.SetActive(false);
        GoToMoonAnimator animator = Serialized(flight.AddComponent<GoToMoonAnimator>(), "_tran_parent", prince.transform,
            "_tran_returnTarget", Node(flight, "returnTarget", 0, 10, 0).transform, "_tran_moon", Node(flight, "moon", 0, 100, 300).transform,
            "_image_fade2D", fade.AddComponent<Fade2D>(), "_animator_ouji", prince.AddComponent<Animator>());
        animator.SetRot(0f);
        flight.SetActive(true);
    }
}
