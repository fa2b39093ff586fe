// Stand-in for the game's scene and UI components the mod touches (overworld, title, tutorial, pause): plain state; StartsMover builds the star screen (with star points) and makes the overworld's calls into the mod.
using System;
using System.Collections;
using System.Collections.Generic;
using DefineEnum;
using PMod.Overworld;
using PMod.Overworld.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartsMover : MonoBehaviour {
    public enum STAR_KIND { NONE, EARCH }

    public const string SCENE = "UI_Moon";

    [Serializable]
    public class UICommon {
        public Text _text_title;
    }

    public UICommon _uiCommon = new UICommon();
    public int flyToLeftPlanetCount;
    public STAR_KIND planet;
    // Stub-only: where the prince walks on the earth (x, y), moved by the left stick; the sky's star
    // points by the mission they stand for.
    public Vector3 earthPosition;
    public readonly Dictionary<GAMEINFO_MIS, IStarPoint> starPoints = new Dictionary<GAMEINFO_MIS, IStarPoint>();
    private bool isFlyingLeft;
    private GameObject dialogMode;
    private EarchObject earchObject;
    private static STAR_KIND startPlanet = STAR_KIND.EARCH;

    private PModOverworld overworld => SingletonMonoBehaviour<PModOverworld>.Instance;

    // Stub-only: the game goes to the star screen, which starts on planet once its scene has loaded.
    public static void Open(STAR_KIND planet) {
        startPlanet = planet;
        SceneManager.LoadScene(SCENE);
    }

    // The star screen's UI, with the names the mod looks up under the title text's parent, and two
    // star points in its sky; then the star screen starts.
    internal static void Build() {
        GameObject canvas = new GameObject("Canvas_StarUI");
        StartsMover mover = canvas.AddComponent<StartsMover>();
        mover._uiCommon._text_title = UIBuild.Text(canvas.transform, "Text_title", 1820, 80, "");
        Transform earchUI = UIBuild.Node(canvas.transform, "go_earchUI");
        UIBuild.Text(earchUI, "Text_L1<<", 100, 1000, "L1 <<");
        BuildMode(earchUI, "GO_moonMode", 900);
        mover.dialogMode = BuildMode(earchUI, "GO_dialogMode", 700).gameObject;
        mover.dialogMode.SetActive(false);
        mover.earchObject = new GameObject("EarchObject").AddComponent<EarchObject>();
        Transform cancer = UIBuild.Node(canvas.transform, "CANCER");
        mover.starPoints[GAMEINFO_MIS.CANCER] = GameBoot.Serialized(cancer.gameObject.AddComponent<ConstellationStarPoint>(),
            "_go_starLine", UIBuild.Node(cancer, "line").gameObject, "_go_star", new[] { UIBuild.Node(cancer, "star").gameObject },
            "_go_flare", new[] { UIBuild.Node(cancer, "flare").gameObject }, "flareArray", new[] { true }, "_line_material", new Material(Shader.Find("Standard")));
        Transform northStar = UIBuild.Node(canvas.transform, "NORTH_STAR"), body = UIBuild.Node(northStar, "body");
        Animator animator = body.gameObject.AddComponent<Animator>();
        animator.enabled = false;
        mover.starPoints[GAMEINFO_MIS.NORTH_STAR] = GameBoot.Serialized(northStar.gameObject.AddComponent<HokkyokuStarPoint>(),
            "_animator", animator, "_go_ozon", UIBuild.Node(northStar, "ozon").gameObject, "_obj_rotate", UIBuild.Node(body, "rotate").gameObject);
        mover.planet = startPlanet;
        mover.overworld.StartOverworld(mover, startPlanet);
    }

    // The select prompt (stick and direction icons) and the confirm prompt (A button).
    private static Transform BuildMode(Transform parent, string name, float y) {
        Transform mode = UIBuild.Node(parent, name);
        Transform select = UIBuild.Text(mode, "Text_sentaku", 1500, y, "Select").transform;
        select.gameObject.AddComponent<UITextLocalizer>();
        UIBuild.Image(select, "Image_leftStick").AddComponent<KeyImageCheck>();
        foreach (string dir in new[] { "up", "down", "left", "right" }) {
            UIBuild.Image(select, "Image_icon_" + dir);
        }
        Transform confirm = UIBuild.Text(mode, "Text_kettei", 1500, y - 60, "Confirm").transform;
        confirm.gameObject.AddComponent<UITextLocalizer>();
        UIBuild.Image(confirm, "Image_aButton").AddComponent<KeyImageCheck>();
        return mode;
    }

    // The flight to a planet has landed.
    public void FlyTo(STAR_KIND planet, bool fastest) {
        this.planet = planet;
        dialogMode.SetActive(false);
        // The star points show from the earth.
        foreach (IStarPoint point in starPoints.Values) {
            if (planet == STAR_KIND.EARCH) {
                point.Show();
            } else {
                point.Hide();
            }
        }
        overworld.ChangePlanet(planet, fastest);
    }

    // The prince stands at a mission's object on the earth: its dialog opens.
    public void HoverMission(GAMEINFO_MIS mission) {
        dialogMode.SetActive(true);
        foreach (KeyValuePair<GAMEINFO_MIS, IStarPoint> point in starPoints) {
            if (point.Key == mission) {
                point.Value.Selected();
            } else {
                point.Value.NotSelected();
            }
        }
        overworld.HoverMission(mission);
    }

    // A mission starts through the mod's confirm event (GameBoot), unless the mod keeps it back.
    public bool ConfirmMission(GAMEINFO_MIS mission) {
        dialogMode.SetActive(false);
        return overworld.ConfirmMission(mission);
    }

    public void ExitEarchObject() {
        dialogMode.SetActive(false);
        foreach (IStarPoint point in starPoints.Values) {
            point.NotSelected();
        }
        overworld.ExitEarchObject(earchObject);
    }

    // The list button on the earth.
    public void AdvanceList() {
        SingletonMonoBehaviour<OverworldUIManager>.Instance.AdvanceListIndex();
    }

    // The stand-in's sky has two stars, so the left one is the other one; it lands a frame later.
    public void FlyToLeftPlanet() {
        flyToLeftPlanetCount++;
        isFlyingLeft = true;
    }

    private void Update() {
        if (isFlyingLeft) {
            isFlyingLeft = false;
            FlyTo(planet == STAR_KIND.EARCH ? STAR_KIND.NONE : STAR_KIND.EARCH, false);
        }
        InputPadBase pad = SingletonMonoBehaviour<MyGame.InputController>.Instance.Pad(0);
        if (pad.rightStick.y != 0f) {
            SingletonMonoBehaviour<OverworldUIManager>.Instance.RightStickScroll(pad.rightStick.y);
        }
        // On the earth the prince walks at the overworld's movement speed (slower while a timed move waits).
        if (planet == STAR_KIND.EARCH) {
            earthPosition += (Vector3)pad.leftStick * (overworld.EarthMovementSpeed * Time.deltaTime);
        }
    }
}

// Stub-only: builds the UI objects of the stand-in's scenes (positions in screen pixels, y up).
internal static class UIBuild {
    public static Transform Node(Transform parent, string name) {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent, false);
        return node.transform;
    }

    public static Text Text(Transform parent, string name, float x, float y, string text) {
        Text t = Node(parent, name).gameObject.AddComponent<Text>();
        t.transform.position = new Vector3(x, y, 0f);
        t.text = text;
        t.fontSize = 30;
        return t;
    }

    public static GameObject Image(Transform parent, string name) {
        GameObject image = Node(parent, name).gameObject;
        image.AddComponent<Image>();
        return image;
    }
}

public class EarchObject : MonoBehaviour {
}

public class IStarPoint : MonoBehaviour {
    public virtual void Selected() {
    }

    public virtual void NotSelected() {
    }

    public virtual void Show() {
    }

    public virtual void Hide() {
    }
}

public class KeyImageCheck : MonoBehaviour {
    public enum eVisibleType { All }

    public MyGame.InputStatus.KeyMap iconKeyType;
    public eVisibleType visibleType;
}

public class UITextLocalizer : MonoBehaviour {
    public bool isLocalizing = true;

    public void SetEnabled(bool enabled) {
        isLocalizing = enabled;
    }
}

public class CountryScroller : MonoBehaviour {
    public int attachedMonoCount;

    public int GetAttachedMonoCount() {
        return attachedMonoCount;
    }
}

public class PauseMenu : MonoBehaviour {
    public Transform canvas;
}

public class TutorialUI : MonoBehaviour {
}

public class Fade2D : MonoBehaviour {
    public Color startColor;
    public Color endColor;
    public float speed;
    public float progress;

    public void Reset() {
        progress = 0f;
    }
}

// A "movie" ends a few frames after PlayMove: IsEnd turns true one frame before PlayingMovie turns false.
public class UIMoviePlayer : MonoBehaviour {
    public const int MOVIE_FRAMES = 3;

    public string movieName;
    public float volume;
    private int framesLeft;
    private bool isPlaying;
    private bool isEnd;

    public IEnumerator Init() {
        yield return null;
    }

    public void PlayMove(string name, float volume) {
        movieName = name;
        this.volume = volume;
        framesLeft = MOVIE_FRAMES;
        isPlaying = true;
        isEnd = false;
    }

    public bool PlayingMovie() {
        return isPlaying;
    }

    public bool IsEnd() {
        return isEnd;
    }

    private void Update() {
        if (!isPlaying) {
            return;
        }
        if (framesLeft > 0) {
            framesLeft--;
        } else if (!isEnd) {
            isEnd = true;
        } else {
            isPlaying = false;
        }
    }
}

public class SelectManager : MonoBehaviour {
    public bool isLectureStarted;

    public void gTj_InitLecture() {
        isLectureStarted = true;
    }
}

public class SaveManager2 {
    public enum Slot { }
}

public class Title2Manager : MonoBehaviour {
    public SaveManager2.Slot selectedSlot;
    public CoroCoroController roller;

    // The left stick moves the title's ball to the next slot, or rolls it forward.
    private void Update() {
        Vector2 stick = SingletonMonoBehaviour<MyGame.InputController>.Instance.Pad(0).leftStick;
        if (roller == null || roller.MovingSideway()) {
            return;
        }
        if (stick.x < -0.5f) {
            roller.Left();
        } else if (stick.x > 0.5f) {
            roller.Right();
        } else if (stick.y > 0.5f) {
            roller.Forward(false);
        }
    }

    public void SetupSelectedSlot(SaveManager2.Slot slot) {
        selectedSlot = slot;
    }
}
