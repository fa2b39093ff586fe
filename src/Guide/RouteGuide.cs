/*
 * Runs a route guide's steps one at a time and ties the guide to the physics lifecycle. RouteGuide
 * shows a step's hints, updates them on each call and moves on once the step completes, stopping
 * after the last step. RouteGuideManager listens for physics start, tick and stop. On the first
 * tick it builds a guide from gameplay's active guide data, then updates that guide on later
 * ticks.
 */
using System;
using System.Linq;
using PMod.Gameplay;

namespace PMod.Guide
{
    public class RouteGuide
    {
        RouteGuideData data;
        GuideStep activeStep;
        int activeStepGroupIdx;
        bool active = false;
        
        public RouteGuide(RouteGuideData data)
        {
            this.data = data;
        }

        public void Start(int initialStepGroupIdx=0) {
            // Indices at or past the step count are rejected here; a negative index passes this
            // check and fails at the indexer instead.
            if (data.steps.Count() <= initialStepGroupIdx) {
                throw new Exception($"illegal value of `initialStepGroupIdx`: {initialStepGroupIdx}");
            }
            activeStepGroupIdx = initialStepGroupIdx;
            activeStep = data.steps[initialStepGroupIdx];
            active = true;
            StartActiveStep();
        }

        public void Update() {
            if (!active) {
                return;
            }
            activeStep.Update();
            // Hints are updated before the completion check, so a completing step's hints still
            // process this tick.
            if (activeStep.IsComplete()) {
                AdvanceStep();
            }
        }

        public void Stop() {
            active = false;
            if (activeStep != null) {
                activeStep.Stop();
            }
        }
        
        void StartActiveStep() {
            activeStep.Start();
        }

        void AdvanceStep() {
            activeStep.Stop();
            int nextIdx = activeStepGroupIdx + 1;
            // After the last step, Stop marks the guide inactive, so later Update calls do
            // nothing.
            if (nextIdx == data.steps.Count()) {
                Stop();
            } else {
                activeStep = data.steps[nextIdx];
                activeStepGroupIdx = nextIdx;
                StartActiveStep();
            }
        }
    }

     class RouteGuideManager: SingletonMonoBehaviour<RouteGuideManager>
    {
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        bool didInit = false;
        bool triedInit = false;

        RouteGuide activeGuide;

        public RouteGuideManager()
        {
            string id = this.GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, id, 0, OnPhysicsStart);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_TICK, id, 0, OnPhysicsTick);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_STOP, id, 0, OnPhysicsStop);
        }

        /// <summary>
        /// triedInit is set before the lookup, so a missing guide is not looked up again on every
        /// tick.
        /// </summary>
        public void InitActiveGuide() {
            triedInit = true;
            var guideData = gameplay.ActiveGuideData();
            if (guideData == null) {
                return;
            }
            activeGuide = new RouteGuide(guideData.Value);
            activeGuide.Start(initialStepGroupIdx: 0);
            didInit = true;
        }

        void OnPhysicsStart() {
            triedInit = false;
            didInit = false;
        }

        void OnPhysicsStop() {
            triedInit = false;
            didInit = false;
            if (activeGuide != null)
            {
                activeGuide.Stop();
                activeGuide = null;
            }
        }

        public void OnPhysicsTick() {
            // There are three states: a failed attempt waits for the next physics start or stop,
            // no attempt yet builds the guide, and a built guide is updated.
            if (triedInit && !didInit) {
                return;
            } else if (!didInit) {
                InitActiveGuide();
            } else {
                activeGuide.Update();
            }
        }
    }
}
