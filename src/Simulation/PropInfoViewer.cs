/*
 * Builds floating text labels for props in the game's prop list when the view is toggled on. Each
 * label goes to a prop that has a non-negative control index and move type number. The constructor
 * hands DrawPropInfo to the WorldTextRenderer singleton as a source, and DrawPropInfo returns null
 * while the view is off. Labels come from a buffer of 4000 WorldText objects, created on the first
 * draw and reused on every call. Each prop takes the slot at its own list index, so the returned
 * list and its entries are overwritten by the next call.
 */
using System.Collections.Generic;
using PMod.Renderer;

namespace PMod.Simulation
{
    class PropInfoViewer : SingletonMonoBehaviour<PropInfoViewer>
    {
        /// <summary>
        /// Multiplied by the katamari's first diameter value to get the cut-off distance when
        /// filterFarProps is set; with a diameter of 20 the limit is 2 world units.
        /// </summary>
        private const float PROP_TEXT_DRAW_DISTANCE = 0.1f;
        /// <summary>
        /// The prop list must not be longer than this, since each prop's label is taken from
        /// worldTextBuffer at the prop's own list index.
        /// </summary>
        private const int WORLD_TEXT_BUFFER_SIZE = 4000;

        GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        WorldTextRenderer textRenderer = SingletonMonoBehaviour<WorldTextRenderer>.Instance;
        SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        /// <summary>
        /// Entries stay null until AllocateWorldTexts fills them; after that the same objects are
        /// reused and only their text and position change.
        /// </summary>
        WorldText[] worldTextBuffer = new WorldText[WORLD_TEXT_BUFFER_SIZE];
        List<WorldText> propTexts = new List<WorldText>();
        bool worldTextsAllocated = false;
        /// <summary>
        /// When true, props farther from the katamari than PROP_TEXT_DRAW_DISTANCE times its
        /// diameter get no label.
        /// </summary>
        bool filterFarProps = false;

        bool shouldDrawPropInfo = false;

        public PropInfoViewer()
        {
            // Registers the label callback once per instance; shouldDrawPropInfo then decides
            // whether each call yields anything.
            textRenderer.AddSource(DrawPropInfo);
        }

        private void AllocateWorldTexts()
        {
            // Makes the allocation one-time, so repeated calls keep the same WorldText objects.
            if (worldTextsAllocated)
            {
                return;
            }

            worldTextsAllocated = true;

            for (int i = 0; i < WORLD_TEXT_BUFFER_SIZE; i++)
            {
                worldTextBuffer[i] = new WorldText();
            }
        }

        public void ToggleDrawPropInfo()
        {
            shouldDrawPropInfo = !shouldDrawPropInfo;
        }

        /// <summary>
        /// Returns null when off; otherwise returns the shared propTexts list rebuilt from scratch,
        /// which callers should not keep across calls.
        /// </summary>
        private List<WorldText> DrawPropInfo()
        {
            if (!shouldDrawPropInfo)
            {
                return null;
            }

            if (!worldTextsAllocated)
            {
                AllocateWorldTexts();
            }

            // Cleared rather than recreated, so the same list instance is returned every time.
            propTexts.Clear();

            var props = gWork.listProp;
            for (int i = 0; i < props.Length; i++)
            {
                var prop = props[i];
                if (prop == null || prop.monoControlIndex < 0)
                {
                    continue;
                }

                var worldPosition = prop.transform.position;
                if (filterFarProps)
                {
                    float distanceToPlayer = (worldPosition - gWork.katamariPosition).magnitude;
                    if (distanceToPlayer > PROP_TEXT_DRAW_DISTANCE * gWork.katamariDiameter[0])
                    {
                        continue;
                    }
                }

                // Props with no move type get no label, since the label shows the move type
                // number.
                if (prop.s16MonoMoveTypeNo < 0)
                {
                    continue;
                }

                // The buffer slot matches list index i, so each prop keeps the same label object
                // from call to call.
                var worldText = worldTextBuffer[i];
                // Index 26 becomes "1a", giving a label such as "0x1a/3"; index 0 gives "0x0/3".
                string modelIndexHex = i.ToString("x");
                worldText.text = $"0x{modelIndexHex}/{prop.s16MonoMoveTypeNo}";
                worldText.worldPosition = worldPosition;
                propTexts.Add(worldText);
            }

            return propTexts;
        }
    }
}
