/*
 * Brings the mod up from a single Awake: reading each singleton's Instance in array order, keeping
 * every one referenced, and marking this object to survive scene changes. The list's order is the
 * order the Instances are first read from here, so a singleton that other singletons read during
 * construction, such as EventBus or PModStrings, sits ahead of them. A new mod singleton is added
 * by putting it in this array at a place after the ones it reads when built.
 */
using UnityEngine;
using PMod.Console;
using PMod.Debug;
using PMod.Gameplay;
using PMod.Gameplay.Noclip;
using PMod.Guide;
using PMod.Loadout;
using PMod.Overworld;
using PMod.Overworld.UI;
using PMod.Recording;
using PMod.Renderer;
using PMod.Save;
using PMod.Simulation;
using PMod.UI;

namespace PMod.Mod {
    /// <summary>
    /// The mod's start: the game adds it once at boot. It brings the mod's singletons up, the save
    /// file first, so their constructors subscribe to the events they need before the game sends
    /// any. Like every singleton, they and this object outlive scene loads.
    /// </summary>
    public class PModController : SingletonMonoBehaviour<PModController> {
        // Held for the mod's lifetime.
        private MonoBehaviour[] singletons;

        /// <summary>
        /// Unity calls Awake once when this component is created, so the list below is read only
        /// once per controller.
        /// </summary>
        private void Awake() {
            // Keeps this object across scene loads.
            DontDestroyOnLoad(gameObject);
            // KingNotifManager, for example, reads PModStrings in a field initializer, so
            // PModStrings comes earlier in this list.
            singletons = new MonoBehaviour[] {
                SingletonMonoBehaviour<XmlSaveFile>.Instance,
                SingletonMonoBehaviour<EventBus>.Instance,
                SingletonMonoBehaviour<GameOptionsSave>.Instance,
                SingletonMonoBehaviour<ConsoleSave>.Instance,
                SingletonMonoBehaviour<PModStrings>.Instance,
                SingletonMonoBehaviour<SimulationMemory>.Instance,
                SingletonMonoBehaviour<PModGameplay>.Instance,
                SingletonMonoBehaviour<PModOverworld>.Instance,
                SingletonMonoBehaviour<RecordingManager>.Instance,
                SingletonMonoBehaviour<RecordingFileUI>.Instance,
                SingletonMonoBehaviour<LoadoutManager>.Instance,
                SingletonMonoBehaviour<UIHelper>.Instance,
                SingletonMonoBehaviour<PauseMenuListsUI>.Instance,
                SingletonMonoBehaviour<OverworldUIManager>.Instance,
                SingletonMonoBehaviour<CategoryDisplay>.Instance,
                SingletonMonoBehaviour<SumOfIlsDisplay>.Instance,
                SingletonMonoBehaviour<MissionTitlePreview>.Instance,
                SingletonMonoBehaviour<EarthMovementTimer>.Instance,
                SingletonMonoBehaviour<ImportPbManager>.Instance,
                SingletonMonoBehaviour<RouteGuideManager>.Instance,
                SingletonMonoBehaviour<BoostEnergyDisplay>.Instance,
                SingletonMonoBehaviour<SpeedDisplay>.Instance,
                SingletonMonoBehaviour<NoclipObjectList>.Instance,
                SingletonMonoBehaviour<NoclipSpeedIndicator>.Instance,
                SingletonMonoBehaviour<InputDisplay>.Instance,
                SingletonMonoBehaviour<MonoDataViewer>.Instance,
                SingletonMonoBehaviour<GLRenderer>.Instance,
                SingletonMonoBehaviour<WorldTextRenderer>.Instance,
                SingletonMonoBehaviour<KingNotifManager>.Instance,
                SingletonMonoBehaviour<DebugOverlay>.Instance,
                SingletonMonoBehaviour<PModConsole>.Instance,
                SingletonMonoBehaviour<PModGlobalHotkeys>.Instance,
            };
        }
    }
}
