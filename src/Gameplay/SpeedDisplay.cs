/*
 * Draws two on-screen gauges for turning rate: one for the katamari's velocity direction and one
 * for the direction from prince to katamari in the horizontal plane. On each physics tick, through
 * event bus subscriptions made in the constructor, it measures how far each angle changed since
 * the previous tick. It keeps the last ten changes and shows their average against a 6-degree full
 * scale. OnPhysicsStart resets the histories, and OnGUI draws the gauges only when the gameplay
 * says the turn gauge should show.
 */
using System;
using System.Collections.Generic;
using PMod.Simulation;
using UnityEngine;
using PMod.UI;

namespace PMod.Gameplay {
    internal class SpeedDisplay : SingletonMonoBehaviour<SpeedDisplay> {
        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private static SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        /// <summary>
        /// This is the full-scale value for both gauges: an average change of 3 degrees per tick
        /// fills half of one.
        /// </summary>
        const float MAX_TURN_ANGLE = 6;
        /// <summary>
        /// The number of per-tick changes that are averaged.
        /// </summary>
        const float MAX_HISTORY_LEN = 10;
        private readonly Color INDICATOR_COLOR = new Color(0.9f, 0.4f, 0.4f, 1);
        private readonly Color BOOST_DRAIN_COLOR = new Color(1, 0.6f, 0.6f, 1);
        private readonly Color BOOST_NODRAIN_COLOR = new Color(0.6f, 0.6f, 1, 1);
        private readonly Color HUFF_COLOR = new Color(0, 0, 0, 1);
        private readonly Color BOOST_RECHARGE_COLOR = new Color(0.1f, 1, 0.1f, 1);
        LinkedList<float> lastFacingSpeeds;
        float lastFacingAngle;
        LinkedList<float> lastVelSpeeds;
        float lastVelAngle;
        GuiGauge velocityAngleGauge;
        GuiGauge facingAngleGauge;

        /// <summary>
        /// Subscribing here means the gauges update on every physics event without any other code
        /// driving them.
        /// </summary>
        public SpeedDisplay() {
            InitGauges();
            string subscriberName = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, subscriberName, 0, OnPhysicsStart);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, subscriberName, 0, OnPhysicsTick);
        }

        private void InitGauges() {
            // Sizes are fixed from the screen once, at construction: a quarter of its width,
            // centred, each gauge 5% high, the velocity gauge 80% of the way down and the facing
            // gauge right below it.
            float width = Screen.width * 0.25f;
            float height = Screen.height * 0.05f;
            float xOffs = Screen.width * 0.5f - width / 2;
            float yOffs = Screen.height * 0.8f;
            Rect velocityRect = new Rect(xOffs, yOffs, width, height);
            Rect facingRect = new Rect(xOffs, yOffs + height, width, height);
            velocityAngleGauge = new GuiGauge(velocityRect, BOOST_DRAIN_COLOR, true, ORIGIN_KIND.ZERO);
            facingAngleGauge = new GuiGauge(facingRect, BOOST_DRAIN_COLOR, true, ORIGIN_KIND.ZERO);
            velocityAngleGauge.fontSize = Screen.height / 25;
            facingAngleGauge.fontSize = Screen.height / 25;
        }

        private void OnPhysicsStart() {
            // The histories must exist before the first tick, which reads and appends to them.
            lastFacingSpeeds = new LinkedList<float>();
            lastFacingAngle = 0;
            lastVelSpeeds = new LinkedList<float>();
            lastVelAngle = 0;
        }

        private float CurrentVelAngle() {
            Vector3 vel = gameplay.CurrentObservedVelocity();
            // Vector2.Angle gives an unsigned 0 to 180 degree angle from +x, so mirrored headings
            // such as 45 and -45 degrees read the same.
            return Vector2.Angle(Vector2.right, new Vector2(vel.x, vel.z));
        }

        private float CurrentFacingAngle() {
            Vector3 pos = gWork.player[0].katamari.transform.position;
            Vector3 oujiPos = gWork.player[0].objOuji.transform.position;
            // The prince is lowered to the katamari's height so that only the horizontal offset
            // counts.
            Vector3 flatProjectOuji = new Vector3(oujiPos.x, pos.y, oujiPos.z);
            return XzAngle(pos - flatProjectOuji);
        }

        private float XzAngle(Vector3 vec) {
            return Vector2.Angle(Vector2.right, new Vector2(vec.x, vec.z));
        }

        private void OnPhysicsTick() {
            // Calculate velocity angle
            float currVelAngle = CurrentVelAngle();
            // The attempt's first tick has no previous heading, so it counts as no turn.
            float currVelDiff = lastVelSpeeds.Count == 0 ? 0 : Math.Abs(currVelAngle - lastVelAngle);
            lastVelAngle = currVelAngle;
            lastVelSpeeds.AddLast(currVelDiff);

            // Calculate facing angle
            float currAngle = CurrentFacingAngle();
            float currDiff = lastFacingSpeeds.Count == 0 ? 0 : Math.Abs(currAngle - lastFacingAngle);
            lastFacingAngle = currAngle;
            lastFacingSpeeds.AddLast(currDiff);

            // One check trims both lists, because each gets exactly one entry per tick and both
            // were reset together.
            if (lastVelSpeeds.Count > MAX_HISTORY_LEN) {
                lastVelSpeeds.RemoveFirst();
                lastFacingSpeeds.RemoveFirst();
            }

            float avgVel = 0;
            foreach (var v in lastVelSpeeds) {
                avgVel += v;
            }
            // Each list has just gained an entry, so the count is at least 1 here.
            avgVel /= lastVelSpeeds.Count;

            float avgAngle = 0;
            foreach (var v in lastFacingSpeeds) {
                avgAngle += v;
            }
            avgAngle /= lastFacingSpeeds.Count;

            // Recent changes of 2, 4 and 6 degrees average to 4, which gives a ratio of 4/6, about
            // 0.67.
            velocityAngleGauge.SetGaugeRatio(avgVel / MAX_TURN_ANGLE);
            facingAngleGauge.SetGaugeRatio(avgAngle / MAX_TURN_ANGLE);

            // Rich-text colour tags wrap the average, which is shown to two decimals.
            velocityAngleGauge.text = $"<color=black>katamari turn: {avgVel.ToString("F2")}</color>";
            facingAngleGauge.text = $"<color=black>prince turn: {avgAngle.ToString("F2")}</color>";
        }

        public void OnGUI() {
            // Drawing reuses the values set on the last tick; nothing is recalculated here.
            if (!gameplay.ShouldShowTurnGauge()) {
                return;
            }
            velocityAngleGauge.OnGUI();
            facingAngleGauge.OnGUI();
        }
    }
}
