/*
 * Draws a translucent box in OnGUI listing labelled values from one of several fixed sets. The set
 * is chosen by activeSetIdx, which AdvanceValueSet cycles through and back to hidden. Each value
 * is a getter evaluated on every GUI pass through ReadValue, so a getter that throws shows a
 * placeholder instead of stopping the drawing. The box only shows while physics is active, and its
 * height is measured from the text at the current font size.
 */
using System;
using System.Linq;
using UnityEngine;
using PMod.Gameplay;
using PMod.Simulation;
using PMod.UI;

namespace PMod.Debug {
    /// <summary>
    /// A box of live values drawn over the game during an attempt. Each AdvanceValueSet shows the
    /// next set of values, and after the last set the overlay is hidden again. Its place and font
    /// size are debug values (DebugUtil.env).
    /// </summary>
    public class DebugOverlay : SingletonMonoBehaviour<DebugOverlay> {
        /// <summary>
        /// The same width is used for the background texture, for measuring the text and for the
        /// box.
        /// </summary>
        private const int WIDTH_PX = 360;
        private const string HIDDEN_VALUE = "--";

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private static SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        private class ValueSet {
            public string title;
            public string[] names;
            public Func<string>[] values;
        }

        /// <summary>
        /// In each set, names[i] labels values[i], so the two arrays must keep the same length and
        /// order; the getter is indexed outside ReadValue's try block.
        /// </summary>
        private readonly ValueSet[] valueSets = {
            new ValueSet {
                title = "Katamari",
                names = new[] { "diameter", "position", "velocity", "speed", "freeze" },
                values = new Func<string>[] {
                    () => gameplay.CurrentDiameterCm().ToString("F2") + " cm",
                    () => gameplay.CurrentKatamariPosition().ToString("F2"),
                    () => gameplay.CurrentObservedVelocity().ToString("F2"),
                    () => gameplay.CurrentGameSpeedMultiplier() + "x",
                    () => gameplay.IsFreezeActive() ? "on" : "off",
                },
            },
            new ValueSet {
                title = "Attempt",
                names = new[] { "time", "physics ticks", "load area", "objects", "object types", "rerecords" },
                values = new Func<string>[] {
                    () => PModStrings.ConvertFramesToString(gameplay.CurrentGameTime().igtFrames),
                    () => gameplay.CurrentPhysicsTicks().ToString(),
                    () => $"{gameplay.CurrentLoadArea()} (furthest {gameplay.FurthestLoadedArea()})",
                    () => gameplay.AttachedObjectCount().ToString(),
                    () => gameplay.AttachedObjectTypeCount().ToString(),
                    () => gameplay.CurrentAttemptRerecords().ToString(),
                },
            },
            new ValueSet {
                title = "Simulation",
                names = new[] { "ticks", "game time (ms)", "boost gauge" },
                values = new Func<string>[] {
                    () => simMemory.Print(SimulationValues.SIMULATION_TICKS),
                    () => simMemory.Print(SimulationValues.GAMETIME_MS),
                    () => simMemory.Print(SimulationValues.BOOST_GAUGE),
                },
            },
        };

        // -1 while hidden.
        private int activeSetIdx = -1;
        private Texture2D backgroundTexture;

        public DebugOverlay() {
            backgroundTexture = UnityGUI.CreateSolidTexture(new Color(0, 0, 0, 0.6f), WIDTH_PX, 200);
        }

        /// <summary>
        /// With the three sets the index runs -1, 0, 1, 2 and then wraps back to -1, so the fourth
        /// call hides the overlay.
        /// </summary>
        public void AdvanceValueSet() {
            activeSetIdx++;
            if (activeSetIdx >= valueSets.Length) {
                activeSetIdx = -1;
            }
        }

        private void OnGUI() {
            // activeSetIdx is kept while physics is inactive, so the same set reappears when
            // physics becomes active again.
            bool isHidden = activeSetIdx < 0 || !gameplay.ArePhysicsActive();
            if (isHidden) {
                return;
            }

            ValueSet set = valueSets[activeSetIdx];
            // The index overload of Select pairs each label with the getter at the same position.
            string[] lines = set.names.Select((name, i) => $"{name}: {ReadValue(set.values[i])}").ToArray();
            string text = PModStrings.AddColor("yellow", set.title) + "\n" + string.Join("\n", lines);

            // Position and font size are read on every pass, so a changed debug value shows on the
            // next repaint.
            DebugEnvValues env = DebugUtil.env.values;
            GUIStyle style = UnityGUI.GetBoxStyle(backgroundTexture);
            style.fontSize = env.overlayFontSize;
            style.alignment = TextAnchor.UpperLeft;
            // CalcHeight wraps the text to WIDTH_PX, so the box grows with the line count and font
            // size instead of keeping the texture's fixed height.
            float height = style.CalcHeight(new GUIContent(text), WIDTH_PX);
            GUI.Box(new Rect(env.overlayX, env.overlayY, WIDTH_PX, height), text, style);
        }

        /// <summary>
        /// A value that cannot be read right now (for example simulation memory before the module
        /// is found) shows as "--".
        /// </summary>
        private static string ReadValue(Func<string> value) {
            // Catching every Exception means any failing getter, not only the simulation memory
            // reads, shows as HIDDEN_VALUE.
            try {
                return value();
            } catch (Exception) {
                return HIDDEN_VALUE;
            }
        }
    }
}
