/*
 * Tracks which mods are enabled, and for how long, and which are activated for the physics of the
 * current attempt. Enabled tags map to an ACTIVE_MOD_TYPE. At physics start the applied set (the
 * recording's tags during playback) is activated in update order, and ticks call OnPhysicsTick on
 * the activated mods. At physics stop every activated mod is stopped, and each enabled mod not
 * marked UNTIL_DISABLED is removed and disabled. Enabling or disabling while physics run activates
 * or deactivates the mod at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace PMod.Gameplay {
    public class GameplayModManager {
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private Dictionary<GAMEPLAY_MOD_TAG, ACTIVE_MOD_TYPE> enabledModTags = new Dictionary<GAMEPLAY_MOD_TAG, ACTIVE_MOD_TYPE>();
        private Dictionary<GAMEPLAY_MOD_TAG, GameplayMod> activatedMods = new Dictionary<GAMEPLAY_MOD_TAG, GameplayMod>();
        /// <summary>
        /// This is set from a recording's tags before playback. While it is non-null it replaces
        /// enabledModTags when choosing the applied mods, and AfterPhysicsTick clears it.
        /// </summary>
        private Dictionary<GAMEPLAY_MOD_TAG, ACTIVE_MOD_TYPE> overrideModsForPlayback;

        /// <summary>
        /// This includes every enabled tag whatever its type, in dictionary order rather than
        /// update order.
        /// </summary>
        public GAMEPLAY_MOD_TAG[] NextAttemptEnabledMods() {
            return enabledModTags.Keys.ToArray();
        }

        /// <summary>
        /// The mods an attempt starting now applies (what its recording keeps), in update order:
        /// during playback the recording's, otherwise forced mods always and the others only where
        /// unforced mods can apply.
        /// </summary>
        public GAMEPLAY_MOD_TAG[] NextAttemptAppliedMods() {
            var mods = overrideModsForPlayback ?? enabledModTags;
            bool canApplyUnforced = gameplay.CanApplyUnforcedMods();
            return GameplayModHelper.MOD_UPDATE_ORDER
                .Where(tag => mods.TryGetValue(tag, out var type) && (canApplyUnforced || type == ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT))
                .ToArray();
        }

        public void SetOverrideModsForPlayback(GAMEPLAY_MOD_TAG[] tags) {
            // Every recorded tag is treated as forced, so playback applies it even where unforced
            // mods cannot apply; a repeated tag in the array makes ToDictionary throw.
            overrideModsForPlayback = tags.ToDictionary(tag => tag,
                                                        _ => ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT);
        }

        public void EnableMod(GAMEPLAY_MOD_TAG tag, ACTIVE_MOD_TYPE type) {
            var mod = GameplayModHelper.GetModInstance(tag);
            // Tags with no mod instance are ignored entirely and are never recorded as enabled.
            if (mod != null) {
                mod.OnEnable();
                // Enabling a tag that is already enabled calls OnEnable again and overwrites its
                // type.
                enabledModTags[tag] = type;
                // Enabling mid-attempt activates the mod at once; otherwise OnPhysicsStart picks
                // it up at the next attempt.
                if (gameplay.ArePhysicsActive()) {
                    ActivateMod(mod, tag);
                }
            }
        }

        public void DisableMod(GAMEPLAY_MOD_TAG tag) {
            bool wasEnabled = enabledModTags.Remove(tag);
            // mod stays null when the tag was not activated, so the check below runs OnDisable if
            // the tag was either enabled or active.
            if (activatedMods.TryGetValue(tag, out var mod) && gameplay.ArePhysicsActive()) {
                DeactivateMod(tag, mod);
            }
            if (wasEnabled || mod != null) {
                tag.GetModInstance().OnDisable();
            }
        }

        public bool ToggleMod(GAMEPLAY_MOD_TAG tag) {
            // Mods turned on by a toggle stay on across attempts until they are toggled off.
            if (enabledModTags.ContainsKey(tag)) {
                DisableMod(tag);
                return false;
            }
            else {
                EnableMod(tag, ACTIVE_MOD_TYPE.UNTIL_DISABLED);
                return true;
            }
        }

        public void OnPhysicsStart() {
            foreach (var tag in NextAttemptAppliedMods()) {
                var mod = GameplayModHelper.GetModInstance(tag);
                ActivateMod(mod, tag);
            }
        }

        private void ActivateMod(GameplayMod mod, GAMEPLAY_MOD_TAG tag) {
            // The physics check makes this a no-op when EnableMod calls it outside an attempt.
            if (mod != null && gameplay.ArePhysicsActive()) {
                mod.OnPhysicsStart();
                activatedMods[tag] = mod;
            }
        }

        private void DeactivateMod(GAMEPLAY_MOD_TAG tag, GameplayMod mod) {
            mod.OnPhysicsStop();
            activatedMods.Remove(tag);
        }

        public void AfterPhysicsTick() {
            // On the first tick after playback overrides were set, the overrides are dropped and
            // no mod ticks; later ticks run normally.
            if (overrideModsForPlayback != null) {
                overrideModsForPlayback = null;
                return;
            }
            // Where unforced mods cannot apply, no activated mod ticks, forced ones included.
            if (!gameplay.CanApplyUnforcedMods()) {
                return;
            }
            foreach (KeyValuePair<GAMEPLAY_MOD_TAG, GameplayMod> pair in activatedMods) {
                pair.Value.OnPhysicsTick();
            }
        }

        public void OnPhysicsStop() {
            foreach (KeyValuePair<GAMEPLAY_MOD_TAG, GameplayMod> pair in activatedMods) {
                pair.Value.OnPhysicsStop();
            }
            // Clearing happens after the loop, because removing entries while enumerating a
            // Dictionary would throw.
            activatedMods.Clear();
            // Disable current attempt mods
            var currAttemptMods = enabledModTags.Where(pair => pair.Value != ACTIVE_MOD_TYPE.UNTIL_DISABLED)
                                                .ToArray();
            // ToArray took a snapshot of the pairs, so removing from enabledModTags inside this
            // loop is allowed.
            foreach (var pair in currAttemptMods) {
                enabledModTags.Remove(pair.Key);
                var mod = GameplayModHelper.GetModInstance(pair.Key);
                mod.OnDisable();
            }
        }
    }
}
