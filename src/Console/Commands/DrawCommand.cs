/*
 * Maps typed names to toggle actions on the simulation viewer singletons and runs them as one
 * batch. Run splits the argument into lowercase tokens and looks each one up in DRAWINGS. For prop
 * drawings, it also takes the next token as an object index and checks it against the live prop
 * list. Toggles are only collected while parsing and run together once every token has passed.
 * GetHelp is built from the same table, so adding an entry both enables and documents a drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PMod.Gameplay;
using PMod.Simulation;

namespace PMod.Console.Commands {
    /// <summary>
    /// Toggles the debug drawings of the simulation viewers by name. Several names can be given at
    /// once, as in "draw objectboxes vaultpoints". The prop drawings take a control index after
    /// their name.
    /// </summary>
    internal class DrawCommand : ConsoleCommand {

        /// <summary>
        /// These static fields are read when the class is first used, so the viewer singletons must
        /// exist by then; the DRAWINGS table binds its actions to these instances.
        /// </summary>
        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private static GeometryViewer geomViewer = SingletonMonoBehaviour<GeometryViewer>.Instance;
        private static MonoDataViewer monoDataViewer = SingletonMonoBehaviour<MonoDataViewer>.Instance;
        private static PropInfoViewer propInfoViewer = SingletonMonoBehaviour<PropInfoViewer>.Instance;
        private static PropMotionViewer propMotionViewer = SingletonMonoBehaviour<PropMotionViewer>.Instance;

        /// <summary>
        /// Each entry sets one of toggle and toggleForProp; Run and GetHelp treat a null
        /// toggleForProp as a plain drawing that takes no index.
        /// </summary>
        private class Drawing {
            public string description;
            public Action toggle;
            public Action<int> toggleForProp;
        }

        /// <summary>
        /// Keys must be lowercase, since Run lowercases the argument before the lookup.
        /// </summary>
        private static readonly Dictionary<string, Drawing> DRAWINGS = new Dictionary<string, Drawing> {
            ["katamaricollision"] = new Drawing { description = "katamari collision rays", toggle = geomViewer.ToggleDrawKatamariMesh },
            ["katamarimotion"] = new Drawing { description = "katamari motion vectors", toggle = geomViewer.ToggleDrawKatMotionVectors },
            ["objectboxes"] = new Drawing { description = "object bounding boxes", toggle = geomViewer.ToggleDrawUnattachedBbox },
            ["attachedboxes"] = new Drawing { description = "bounding boxes of attached objects", toggle = geomViewer.ToggleDrawAttachedBbox },
            ["collisionmesh"] = new Drawing { description = "collision meshes", toggle = geomViewer.ToggleDrawCollisionMesh },
            ["vaultpoints"] = new Drawing { description = "object vault points", toggle = geomViewer.ToggleDrawPropVaultPoints },
            ["zones"] = new Drawing { description = "level collision zones", toggle = monoDataViewer.ToggleDrawZones },
            ["objectinfo"] = new Drawing { description = "object index labels", toggle = propInfoViewer.ToggleDrawPropInfo },
            ["objectpaths"] = new Drawing { description = "object motion paths", toggle = propMotionViewer.ToggleDrawPropPaths },
            ["objectroaming"] = new Drawing { description = "object roaming zones", toggle = propMotionViewer.ToggleDrawRoamMotion },
            ["objectaabbs"] = new Drawing { description = "the AABBs of object [i]", toggleForProp = monoDataViewer.ToggleDrawPropAabbs },
            ["objectmesh"] = new Drawing { description = "the collision mesh of object [i]", toggleForProp = monoDataViewer.ToggleDrawPropCollisionMesh },
        };

        public string GetName() { return "draw"; }

        public string GetHelp() {
            // Prop drawings get " [i]" after their name, so the help shows that they need an
            // index, e.g. "objectmesh [i]".
            IEnumerable<string> drawingLines = DRAWINGS.Select(kvp =>
                "  " + C.Hi(kvp.Value.toggleForProp == null ? kvp.Key : kvp.Key + " [i]") + ": " + kvp.Value.description);
            return string.Join("\n",
                C.Hi("draw [name] [name] ...") + ": Toggles the named debug drawings:",
                string.Join("\n", drawingLines)
            );
        }

        /// <summary>
        /// Every name is checked before anything is toggled, so a typo toggles nothing.
        /// </summary>
        public void Run(ConsoleOutput output, string argument) {
            // An empty separator array makes Split break on any whitespace, and RemoveEmptyEntries
            // drops the empty pieces left by repeated spaces or tabs.
            string[] tokens = argument.ToLower().Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0) {
                output.WriteError($"no drawing named. Use {C.Hi("draw help")} to see them.");
                return;
            }

            var toggles = new List<Action>();
            var descriptions = new List<string>();
            for (int i = 0; i < tokens.Length; i++) {
                Drawing drawing;
                if (!DRAWINGS.TryGetValue(tokens[i], out drawing)) {
                    output.WriteError($"unknown drawing {C.Hi(tokens[i])}. Use {C.Hi("draw help")} to see them.");
                    return;
                }

                if (drawing.toggleForProp == null) {
                    toggles.Add(drawing.toggle);
                    descriptions.Add(drawing.description);
                    continue;
                }

                // Prop drawings read the level's prop list, so they need an attempt running.
                int ctrlIdx = 0;
                // The index must be the very next token and parse as an integer: "objectaabbs 3
                // zones" gives ctrlIdx 3, while "objectaabbs zones" fails here because "zones" is
                // not a number.
                bool hasIndex = i + 1 < tokens.Length && int.TryParse(tokens[i + 1], out ctrlIdx);
                if (!hasIndex) {
                    output.WriteError($"{C.Hi(tokens[i])} needs an object index.");
                    return;
                }
                if (!gameplay.ArePhysicsActive()) {
                    output.WriteError("game physics inactive.");
                    return;
                }
                // Guards both ends of the array and empty slots, so a negative index or one at or
                // past listProp.Length reports an error instead of throwing.
                bool hasObject = ctrlIdx >= 0 && ctrlIdx < gWork.listProp.Length && gWork.listProp[ctrlIdx] != null;
                if (!hasObject) {
                    output.WriteError($"no object has the index {C.Hi(ctrlIdx.ToString())}.");
                    return;
                }
                // Skips the index token so the next pass reads the name after it; in "objectaabbs
                // 3 zones" the loop goes from token 0 straight to token 2.
                i++;
                // ctrlIdx and drawing are declared inside the loop body, so each lambda captures
                // its own pair even when several prop drawings are listed.
                toggles.Add(() => drawing.toggleForProp(ctrlIdx));
                descriptions.Add(drawing.description.Replace("[i]", ctrlIdx.ToString()));
            }

            // Toggles run in the order their names were typed.
            foreach (Action toggle in toggles) {
                toggle();
            }
            output.WriteLine($"Toggled drawing of {string.Join(", ", descriptions.Select(C.Hi))}.");
        }

    }

}
