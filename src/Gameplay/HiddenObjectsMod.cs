
/*
 * Gameplay mod that hides unattached props for the length of each attempt it is activated for and
 * shows them again when physics stop.
 */
namespace PMod.Gameplay {
    internal class HiddenObjectsMod : GameplayMod {
        public override GAMEPLAY_MOD_TAG GetTag() {
            return GAMEPLAY_MOD_TAG.HIDDEN;
        }

        public override string GetName() {
            return PModStrings.GetLocalString("PMOD_120");
        }

        public override string GetAbbrev() {
            return "hidden";
        }

        public override string GetDescription() {
            return "Hides unattached objects";
        }

        public override void OnPhysicsStart() {
            // This is applied per attempt, not on enable, so enabling the mod outside physics
            // shows nothing until the next attempt starts.
            GameplayMod.gameplay.SetUnattachedPropsHidden(true);
        }

        public override void OnPhysicsStop() {
            GameplayMod.gameplay.SetUnattachedPropsHidden(false);
        }
    }
}
