// Stand-in for the game's scene and UI components the mod touches (overworld, title, tutorial, pause): plain state.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartsMover : MonoBehaviour {
    public enum STAR_KIND { NONE, EARCH }

    [Serializable]
    public class UICommon {
        public Text _text_title;
    }

    public UICommon _uiCommon = new UICommon();
    public int flyToLeftPlanetCount;

    public void FlyToLeftPlanet() {
        flyToLeftPlanetCount++;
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

    public void SetupSelectedSlot(SaveManager2.Slot slot) {
        selectedSlot = slot;
    }
}
