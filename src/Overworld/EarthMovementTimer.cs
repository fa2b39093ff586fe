/*
 * Runs an on-screen stopwatch for flights across the overworld Earth. Overworld start builds a
 * hidden label. A planet change to the EARCH star kind that is not marked fastest enters a waiting
 * flight mode, shows 0.000 and sets earth movement speed to 70, while any other change hides the
 * label and restores 140. EndFlyingWait starts the clock, Update redraws the elapsed seconds each
 * frame only while the mode is TIMER_ON, and EndTimer freezes the reading, puts the mission name
 * above it and flies to the left planet.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PMod.UI;

namespace PMod.Overworld
{
    internal class EarthMovementTimer : SingletonMonoBehaviour<EarthMovementTimer>
    {
        private StartsMover startsMover;
        private Text timerText;
        private DateTime timerStartTime;
        private UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        private EARTH_MVT_MODE currentMode = EARTH_MVT_MODE.INACTIVE;
        /// <summary>
        /// Set by EndTimer so that the first planet change after it only clears this flag, leaving
        /// the mode TIMER_COMPLETED and the final time on screen.
        /// </summary>
        private bool timerJustEnded = false;

        public EarthMovementTimer()
        {
            String id = GetType().ToString();

            eventBus.On<StartsMover>(STARTS_MOVER_EVENT.OVERWORLD_START, id, 0, OnOverworldStart);
            eventBus.On<PlanetChangeEventData>(PLANET_CHANGE_EVENT.OVERWORLD_PLANET_CHANGE, id, 0, OnOverworldPlanetChange);
        }   

        public bool IsFlyingBeforeTimer()
        {
            return currentMode == EARTH_MVT_MODE.FLYING_BEFORE_TIMER;
        }

        public bool IsRunning()
        {
            return currentMode == EARTH_MVT_MODE.TIMER_ON;
        }

        public void Update()
        {
            if (timerText != null && IsRunning())
            {
                // Elapsed time comes from wall-clock DateTime.Now, so the count does not depend on
                // frame rate; the label is null until OnOverworldStart has run.
                timerText.text = FormatTimeSpan(DateTime.Now - timerStartTime);
            }
        }

        public void EndFlyingWait()
        {
            currentMode = EARTH_MVT_MODE.TIMER_ON;
            timerStartTime = DateTime.Now;
        }

        public void EndTimer(DefineEnum.GAMEINFO_MIS mission)
        {
            timerJustEnded = true;
            currentMode = EARTH_MVT_MODE.TIMER_COMPLETED;
            // Relies on OnOverworldStart having created the label. The frozen time stays because
            // Update stops rewriting the text once the mode leaves TIMER_ON, giving for example
            // the mission name, a newline, then 12.345.
            timerText.text = PModStrings.GetLocalMissionName(mission) + "\n" + timerText.text;

            if (startsMover != null)
            {
                startsMover.FlyToLeftPlanet();
            }
        }

        private void OnOverworldStart(StartsMover startsMover)
        {
            this.startsMover = startsMover;
            timerText = ui.CreateOverworldText();
            timerText.fontSize = 30;
            timerText.alignment = TextAnchor.LowerLeft;
            timerText.transform.position = ui.GetOverworldPosition(0, 0.75f);
            timerText.verticalOverflow = VerticalWrapMode.Overflow;
            timerText.gameObject.SetActive(false);
        }

        private void OnOverworldPlanetChange(PlanetChangeEventData data) {
            if (timerJustEnded)
            {
                timerJustEnded = false;
            }
            else if (data.starKind == StartsMover.STAR_KIND.EARCH && !data.fastest)
            {
                currentMode = EARTH_MVT_MODE.FLYING_BEFORE_TIMER;
                timerText.gameObject.SetActive(true);
                overworld.SetEarthMovementSpeed(70);
                timerText.text = FormatTimeSpan(TimeSpan.Zero);
            }
            else
            {
                currentMode = EARTH_MVT_MODE.INACTIVE;
                timerText.gameObject.SetActive(false);
                overworld.SetEarthMovementSpeed(140);
            }
        }

        private String FormatTimeSpan(TimeSpan span)
        {
            // Whole seconds are not split into minutes, so 83.4567 seconds shows as 83.457.
            return span.TotalSeconds.ToString("F3");
        }
    }
}
