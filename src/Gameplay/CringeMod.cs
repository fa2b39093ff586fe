
/*
 * Gameplay mod that hides the stage layer as soon as it is enabled and shows it again when
 * disabled, whether or not physics are running.
 */
namespace PMod.Gameplay {
    internal class CringeMod : GameplayMod {
        public override GAMEPLAY_MOD_TAG GetTag() {
            return GAMEPLAY_MOD_TAG.CRINGE;
        }

        public override string GetName() {
            return PModStrings.GetLocalString("PMOD_119");
        }

        public override string GetAbbrev() {
            return "cringe";
        }

        public override string GetDescription() {
            return "Hides the map";
        }

        public override void OnEnable() {
            // This acts on enable rather than on physics start, so the map stays hidden across
            // attempts until the mod is disabled.
            GameplayMod.gameplay.SetStageLayerVisiblity(false);
        }

        public override void OnDisable() {
            GameplayMod.gameplay.SetStageLayerVisiblity(true);
        }
    }
}
