/*
 * Event enums grouped by payload type, so the enum chosen picks the EventBus overload and a
 * handler cannot be registered with the wrong payload type. The two structs are payloads built by
 * whoever emits the event.
 */
namespace PMod {
    // Each event enum carries one payload type (see the EventBus overloads).

    public enum VOID_EVENT {
        /// <summary>
        /// These carry no payload; they go through Emit(VOID_EVENT) to plain Action handlers.
        /// </summary>
        GAME_AREA_CHANGED,
        GAME_PHYSICS_START,
        GAME_PHYSICS_TICK,
        GAME_PHYSICS_STOP,
        GAME_UNPAUSED,
        GAME_QUIT_FROM_PAUSE,
        GAME_START_BOOST,
        GAME_PLAYER_FLIP,
        GAME_PLAYER_HUFF,
        GAME_PLAYER_SPIN,
        GAME_PLAYER_BRAKE,
        GAME_HUD_START,
        GAME_IS_KEY_SKIP,
    }

    // Payload: PauseMenu.
    public enum PAUSE_MENU_EVENT {
        GAME_PAUSED,
    }

    // Payload: StartsMover.
    public enum STARTS_MOVER_EVENT {
        OVERWORLD_START,
    }

    // Payload: PlanetChangeEventData.
    public enum PLANET_CHANGE_EVENT {
        OVERWORLD_PLANET_CHANGE,
    }

    // Payload: RunID.
    public enum RUN_ID_EVENT {
        OVERWORLD_CATEGORY_CHANGE,
        OVERWORLD_MISSION_HOVER,
        OVERWORLD_MISSION_CONFIRM,
        OVERWORLD_PB_IMPORT_START,
        OVERWORLD_PB_IMPORT_CONFIRM,
        OVERWORLD_PB_IMPORT_CANCEL,
    }

    // Payload: StringEventData.
    public enum STRING_EVENT {
        OVERWORLD_PB_IMPORT_VALUE_CHANGE,
    }

    // Payload: EarchObject.
    public enum EARCH_OBJECT_EVENT {
        OVERWORLD_EARCH_OBJ_EXIT,
    }

    // Payload: ModOptionsSaveData.
    public enum MOD_OPTIONS_EVENT {
        MOD_OPTIONS_CHANGED,
    }

    /// <summary>
    /// Payload of STRING_EVENT; the bus passes valid along unchanged and never checks it.
    /// </summary>
    public struct StringEventData {
        public string value;
        public bool valid;
    }

    /// <summary>
    /// Payload of PLANET_CHANGE_EVENT.
    /// </summary>
    public struct PlanetChangeEventData {
        public StartsMover.STAR_KIND starKind;
        public bool fastest;
    }
}
