// Stand-in for the game's boot and scene flow (stub-only GameBoot): its global objects come alive, it adds the mod's PModController, and builds its scenes' objects as they load.
using PMod;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameBoot {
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
        }
    }
}
