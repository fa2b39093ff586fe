// Stand-in for the game's SingletonMonoBehaviour<T>: one live instance per type, found or created on first use.
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
    private static T instance;

    // The live registered instance; a destroyed one (Unity's == null) is dropped and replaced by
    // one found in the scene or a new GameObject named after the type. One made here is kept
    // across scene loads: the mod's singletons outlive the scene that first reaches them.
    public static T Instance {
        get {
            if (instance != null) {
                return instance;
            }
            instance = Object.FindObjectOfType<T>();
            if (instance == null) {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    // Registers before the derived field initialisers and constructor run, so those that reach
    // other singletons which reach back get this object instead of a second one.
    internal override void BeforeConstruct() {
        if (instance == null) {
            instance = this as T;
        }
    }
}
