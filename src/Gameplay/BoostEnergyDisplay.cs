/*
 * Draws an on-screen boost panel from values read out of simulation memory on each physics tick.
 * On every GAME_PHYSICS_TICK event the three Update methods decode 16-bit fields with BitConverter
 * and push ratios, colors and labels into gauge objects that InitGauges builds once. OnGUI then
 * draws the boost, recharge and gacha gauges, but only when gameplay allows it. Tick-to-tick state
 * (previous gauge value, drain streak length, segment count) lives in instance fields, and
 * GAME_PHYSICS_START clears the shown drain length.
 */
using UnityEngine;
using PMod.UI;

using static PMod.Simulation.SimulationValues;
using System;
using PMod.Simulation;
using PMod.Recording;

namespace PMod.Gameplay
{
    class BoostEnergyDisplay: SingletonMonoBehaviour<BoostEnergyDisplay>
    {
        /// <summary>
        /// These singleton references are static, so each is read once when the type is initialised
        /// and is shared by every instance.
        /// </summary>
        static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        static SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        static SimulationInputHelper simInput = SingletonMonoBehaviour<SimulationInputHelper>.Instance;

        /// <summary>
        /// Each shown ratio is a raw simulation value divided by one of these; for example, a gauge
        /// value of 120 fills half of the 240-wide energy bar.
        /// </summary>
        const float MAX_BOOST_GAUGE = 240f;
        const float MAX_BOOST_RECHARGE = 100f;
        const float MAX_HUFF_FRAMES = 240f;
        const float MAX_GACHA_TIMER = 13f;

        readonly Color INDICATOR_COLOR = new Color(0.9f, 0.4f, 0.4f, 1.0f);

        readonly Color BOOST_DRAIN_COLOR = new Color(1.0f, 0.6f, 0.6f, 1.0f);
        readonly Color BOOST_NODRAIN_COLOR = new Color(0.6f, 0.6f, 1.0f, 1.0f);
        readonly Color HUFF_COLOR = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        readonly Color BOOST_RECHARGE_COLOR = new Color(0.1f, 1.0f, 0.1f, 1.0f);

        readonly Color GACHA_SEGMENT_COLOR = new Color(0.3f, 0.3f, 0.8f, 1.0f);
        readonly Color GACHA_TIMER_COLOR = new Color(1.0f, 0.2f, 0.2f, 1.0f);

        readonly Color ANALOG_INPUT_COLOR = new Color(0.1f, 0.8f, 0.1f, 0.9f);
        
        GuiGauge boostEnergyGauge;
        GuiGauge boostRechargeGauge;
        GuiDiscreteGauge gachaGauge;
        GuiGauge gachaTimerGauge;

        // analog stick value indication tool
        GuiGauge lsYGauge;
        GuiGauge rsYGauge;
        GuiGauge lastGachaDirGauge;

        // state
        float lastBoostGauge = MAX_BOOST_GAUGE;
        /// <summary>
        /// Counts consecutive non-draining ticks; zero means the previous tick drained.
        /// lastBoostGauge starts at full, so the first tick counts as a drain only if the gauge is
        /// already below 240.
        /// </summary>
        int framesSinceBoostDrain = 0;
        /// <summary>
        /// Number of consecutive draining ticks in the latest drain streak, shown in the label as
        /// "(-n)".
        /// </summary>
        int lastDrainLength = 0;
        /// <summary>
        /// Matches the 5 segments gachaGauge is built with, so SetMaxValue runs only when
        /// ComputeMaxGachas returns a different count.
        /// </summary>
        int lastMaxGachas = 5;

        public BoostEnergyDisplay ()
        {
            // Gauge rectangles come from the Screen size at construction time, so a later
            // resolution change does not move them.
            InitGauges();
            string id = this.GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, id, 0, OnPhysicsStart);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, id, 0, OnPhysicsTick);
        }


        /// <summary>
        /// Every rectangle is placed relative to one bar that is a quarter of the screen wide,
        /// centred horizontally, with its top at 80% of the screen height. The recharge bar sits
        /// directly above it at half height, the gacha bar and gacha timer bar stack below it, and
        /// the two vertical stick gauges sit to its left at ten bar-heights tall. On a 1920x1080
        /// screen the bar is 480x54 at (720, 864).
        /// </summary>
        void InitGauges() {
            float gaugeWidth = Screen.width * 0.25f;
            float gaugeHeight = Screen.height * 0.05f;
            float x0 = Screen.width * 0.5f - gaugeWidth / 2;
            float y0 = Screen.height * 0.8f;

            Rect boostRechargeRect = new Rect(x0, y0 - gaugeHeight / 2, gaugeWidth, gaugeHeight / 2);
            Rect boostEnergyRect = new Rect(x0, y0, gaugeWidth, gaugeHeight);

            Rect gachaRect = new Rect(x0, y0 + gaugeHeight, gaugeWidth, gaugeHeight / 2);
            Rect gachaTimerRect = new Rect(x0, y0 + gaugeHeight + gaugeHeight / 2, gaugeWidth, gaugeHeight / 2);

            Rect lsYRect = new Rect(x0 - gaugeWidth / 4, y0 - gaugeHeight * 8, gaugeWidth / 8, gaugeHeight * 10);
            Rect rsYRect = new Rect(x0 - gaugeWidth / 4 + gaugeWidth / 8, y0 - gaugeHeight * 8, gaugeWidth / 8, gaugeHeight * 10);
            // Spans underneath both stick gauges, from the left edge of the first to the right
            // edge of the second.
            Rect lastGachaDirRect = new Rect(lsYRect.x, lsYRect.y + lsYRect.height, rsYRect.x + rsYRect.width - lsYRect.x, gaugeHeight);

            boostEnergyGauge = new GuiGauge(boostEnergyRect, BOOST_DRAIN_COLOR, horizontal: true, ORIGIN_KIND.ZERO);
            boostEnergyGauge.fontSize = Screen.height / 25;
            boostRechargeGauge = new GuiGauge(boostRechargeRect, BOOST_RECHARGE_COLOR, horizontal: true, ORIGIN_KIND.ZERO);
            boostRechargeGauge.text = $"<color=black>boost recharge</color>";

            gachaGauge = new GuiDiscreteGauge(gachaRect, GACHA_SEGMENT_COLOR, 5);
            gachaGauge.text = $"<color=black>gachas</color>";
            gachaTimerGauge = new GuiGauge(gachaTimerRect, GACHA_TIMER_COLOR, horizontal: true, ORIGIN_KIND.ZERO);
            gachaTimerGauge.text = $"<color=black>gacha reset</color>";

            lsYGauge = new GuiGauge(lsYRect, ANALOG_INPUT_COLOR, false, ORIGIN_KIND.CENTER);
            // Under the mapping in UpdateGachaDirs, ticks at 0.625 and 0.375 mark raw stick values
            // of about -32 and +32.
            lsYGauge.AddTick(0.625f, 1, Color.red);
            lsYGauge.AddTick(0.375f, 1, Color.red);
            rsYGauge = new GuiGauge(rsYRect, ANALOG_INPUT_COLOR, false, ORIGIN_KIND.CENTER);
            rsYGauge.AddTick(0.625f, 1, Color.red);
            rsYGauge.AddTick(0.375f, 1, Color.red);

            // The fill color is clear, so only its text label is visible.
            lastGachaDirGauge = new GuiGauge(lastGachaDirRect, Color.clear, horizontal: true, ORIGIN_KIND.ZERO);
        }

        void OnPhysicsStart() {
            // Only the drain count is cleared; lastBoostGauge and framesSinceBoostDrain carry over
            // from the previous run.
            lastDrainLength = 0;
        }

        void OnPhysicsTick() {
            UpdateBoostGauges();
            UpdateGachaGauges();
            UpdateGachaDirs();
        }

        void UpdateGachaDirs() {

            // Each field is decoded from the start of the byte array that Read returns, using
            // BitConverter's platform byte order.
            Int16 ssDir = BitConverter.ToInt16(simMemory.Read(STICK_DIRS), 0);
            bool lastGachaWasRight = BitConverter.ToBoolean(simMemory.Read(LAST_GACHA_DIR), 0);
            Int16 gachaCount = BitConverter.ToInt16(simMemory.Read(GACHA_COUNT), 0);
            TickInput inputState = simInput.ReadInput(0);

            // The stick value is negated and mapped from about -127..127 onto 1..0: -127 gives
            // 1.0, 0 gives 0.5, and 127 gives 0.0.
            lsYGauge.SetGaugeRatio((-inputState.analog.lsY / 127.0f + 1.0f) / 2.0f);
            rsYGauge.SetGaugeRatio((-inputState.analog.rsY / 127.0f + 1.0f) / 2.0f);

            if (gachaCount == 0) {
                lastGachaDirGauge.text = "";
            } else {
                lastGachaDirGauge.text = lastGachaWasRight ? "<color=black>right gacha</color>" : "<color=black>left gacha</color>";
            }
        }

        void UpdateGachaGauges() {
            int gachaCount = BitConverter.ToInt16(simMemory.Read(GACHA_COUNT), 0);
            int maxGachas = ComputeMaxGachas();
            // This is divided by 13 below, so a window of 13 fills the timer bar and 0 empties it.
            int gachaWindowFTL = BitConverter.ToInt16(simMemory.Read(GACHA_WINDOW), 0);

            gachaGauge.SetValue(gachaCount);
            if (maxGachas != lastMaxGachas) {
                lastMaxGachas = maxGachas;
                gachaGauge.SetMaxValue(maxGachas);
            }

            gachaTimerGauge.SetGaugeRatio(gachaWindowFTL / MAX_GACHA_TIMER);
        }

        void UpdateBoostGauges() {
            float boostGauge = BitConverter.ToInt16(simMemory.Read(BOOST_GAUGE), 0);
            float boostRecharge = BitConverter.ToInt16(simMemory.Read(BOOST_RECHARGE_PROGRESS), 0);
            int isHuffing = BitConverter.ToInt16(simMemory.Read(IS_HUFFING), 0);

            // While huffing, the energy bar becomes a countdown: with 240 frames remaining it is
            // empty, and with 60 remaining it is 75% full. The color switch and text clear happen
            // only on a tick that reads the full 240. lastBoostGauge is not updated in this
            // branch, so the first tick afterwards compares against the last value seen before
            // huffing.
            if (isHuffing > 0) {
                float huffFramesRemaining = BitConverter.ToInt16(simMemory.Read(HUFF_FRAMES_REMAINING), 0);
                if (huffFramesRemaining == MAX_HUFF_FRAMES) {
                    boostEnergyGauge.SetGaugeColor(HUFF_COLOR);
                    boostEnergyGauge.text = "";
                    lastDrainLength = 0;
                }
                boostEnergyGauge.SetGaugeRatio(1.0f - (huffFramesRemaining / MAX_HUFF_FRAMES));

            } else {
                // A drop in the gauge starts or extends a drain streak. framesSinceBoostDrain > 0
                // means the previous tick did not drain, so a new streak begins with the drain
                // color and a zeroed count. For example, three draining ticks in a row leave
                // lastDrainLength at 3 and the label "(-3)", which stays until the next streak
                // starts.
                if (boostGauge < lastBoostGauge) {
                    if (framesSinceBoostDrain > 0) {
                        boostEnergyGauge.SetGaugeColor(BOOST_DRAIN_COLOR);
                        lastDrainLength = 0;
                    }
                    framesSinceBoostDrain = 0;
                    lastDrainLength += 1;
                } else {
                    // The no-drain color is set only on the first non-draining tick after a drain.
                    if (framesSinceBoostDrain == 0) {
                        boostEnergyGauge.SetGaugeColor(BOOST_NODRAIN_COLOR);
                    }
                    framesSinceBoostDrain += 1;
                }

                // lastBoostGauge still holds the previous tick's value here, because it is
                // overwritten at the end of this branch.
                string displayText = $"<color=black>{(int)lastBoostGauge}</color>";
                if (lastDrainLength > 0) {
                    displayText += $" <color=black>(-{lastDrainLength})</color>";
                }

                boostEnergyGauge.text = displayText;
                boostEnergyGauge.SetGaugeRatio(boostGauge / MAX_BOOST_GAUGE);

                // The recharge bar reads empty whenever the energy gauge is exactly 240; otherwise
                // a recharge progress of 50, for example, shows as half.
                float boostRechargeRatio = boostGauge == MAX_BOOST_GAUGE ? 0f : boostRecharge / MAX_BOOST_RECHARGE;
                boostRechargeGauge.SetGaugeRatio(boostRechargeRatio);
                lastBoostGauge = boostGauge;
            }
        }

        /// <summary>
        /// Thresholds on CurrentDiameterCm: below 50 gives 5, below 500 gives 6, below 1000 gives
        /// 7, and anything else gives 8. For example, 499.9 gives 6 and 500 gives 7.
        /// </summary>
        public int ComputeMaxGachas() {
            float diameter = gameplay.CurrentDiameterCm();
            if (diameter < 50) {
                return 5;
            } else if (diameter < 500) {
                return 6;
            } else if (diameter < 1000) {
                return 7;
            } else {
                return 8;
            }
        }

        /// <summary>
        /// Only the four boost and gacha gauges are drawn here, and nothing at all while
        /// ShouldShowBoostGauge returns false.
        /// </summary>
        public void OnGUI() {
            if (!gameplay.ShouldShowBoostGauge()) {
                return;
            }
            gachaGauge.OnGUI();
            gachaTimerGauge.OnGUI();
            boostEnergyGauge.OnGUI();
            boostRechargeGauge.OnGUI();
        }
    }
}
