using UnityEngine;

namespace PMod.Gameplay {
    /// <summary>
    /// Load areas of the attempt, numbered like gWork.playArea (0 is the first). The game loads
    /// areas up to furthestLoadedArea.
    /// </summary>
    internal class LoadedAreasManager {
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        public int furthestLoadedArea = 0;

        public void OnPhysicsStart() {
            furthestLoadedArea = gWork.playArea;
        }

        // The game has loaded area.
        public void LoadArea(int area) {
            furthestLoadedArea = Mathf.Max(furthestLoadedArea, area);
        }

        public void ChangeLoadedArea(int delta) {
            SetLoadedArea(gWork.playArea + delta);
        }

        // Moves play to area, kept within the mission's areas.
        public void SetLoadedArea(int area) {
            gWork.playArea = Mathf.Clamp(area, 0, Mathf.Max(gWork.areaNum - 1, 0));
            LoadArea(gWork.playArea);
            eventBus.Emit(VOID_EVENT.GAME_AREA_CHANGED);
        }
    }
}
