/*
 * Each On overload ties an event enum to the handler type its payload needs and passes the handler
 * to Add, which keeps one priority-sorted list per event in the shared subscriptions map. Each
 * Emit overload reads that list through Subscribers and calls each handler in order, casting it
 * back from Delegate to Action or Action<T>. A handler that throws stops the rest of that emit,
 * because the loops do not catch. Adding an event member needs no change here; a new payload type
 * needs its own enum and matching On and Emit overloads.
 */
using System;
using System.Collections.Generic;

namespace PMod {
    /// <summary>
    /// Publish/subscribe between the mod's parts. Each event enum carries one payload type. A
    /// subscriber id holds one registration per event: registering again replaces it. Higher
    /// priorities run first; equal priorities run in registration order.
    /// </summary>
    public class EventBus : SingletonMonoBehaviour<EventBus> {
        /// <summary>
        /// One registration, keyed by id within its event; the handler is kept as a plain Delegate
        /// and cast back to its exact type when the event is emitted.
        /// </summary>
        private class Subscription {
            public string id;
            public int priority;
            public Delegate handler;
        }

        /// <summary>
        /// Keys are boxed enum values, and enum equality compares the type as well as the number,
        /// so members of different event enums with equal numbers never share a list.
        /// </summary>
        private Dictionary<Enum, List<Subscription>> subscriptions = new Dictionary<Enum, List<Subscription>>();

        /// <summary>
        /// Accepts any enum and handler type, so T must match the payload the event's Emit overload
        /// sends, or the cast in Dispatch throws InvalidCastException on emit.
        /// </summary>
        public void On<T>(Enum evt, string id, int priority, Action<T> handler) { Add(evt, id, priority, handler); }

        public void On(VOID_EVENT evt, string id, int priority, Action handler) { Add(evt, id, priority, handler); }
        /// <summary>
        /// The overloads without a priority register at 0.
        /// </summary>
        public void On(VOID_EVENT evt, string id, Action handler) { Add(evt, id, 0, handler); }
        public void On(PAUSE_MENU_EVENT evt, string id, int priority, Action<PauseMenu> handler) { Add(evt, id, priority, handler); }
        public void On(PAUSE_MENU_EVENT evt, string id, Action<PauseMenu> handler) { Add(evt, id, 0, handler); }
        public void On(STARTS_MOVER_EVENT evt, string id, int priority, Action<StartsMover> handler) { Add(evt, id, priority, handler); }
        public void On(STARTS_MOVER_EVENT evt, string id, Action<StartsMover> handler) { Add(evt, id, 0, handler); }
        public void On(PLANET_CHANGE_EVENT evt, string id, int priority, Action<PlanetChangeEventData> handler) { Add(evt, id, priority, handler); }
        public void On(PLANET_CHANGE_EVENT evt, string id, Action<PlanetChangeEventData> handler) { Add(evt, id, 0, handler); }
        public void On(RUN_ID_EVENT evt, string id, int priority, Action<RunID> handler) { Add(evt, id, priority, handler); }
        public void On(RUN_ID_EVENT evt, string id, Action<RunID> handler) { Add(evt, id, 0, handler); }
        public void On(STRING_EVENT evt, string id, int priority, Action<StringEventData> handler) { Add(evt, id, priority, handler); }
        public void On(STRING_EVENT evt, string id, Action<StringEventData> handler) { Add(evt, id, 0, handler); }
        public void On(EARCH_OBJECT_EVENT evt, string id, int priority, Action<EarchObject> handler) { Add(evt, id, priority, handler); }
        public void On(EARCH_OBJECT_EVENT evt, string id, Action<EarchObject> handler) { Add(evt, id, 0, handler); }
        public void On(MOD_OPTIONS_EVENT evt, string id, int priority, Action<Save.ModOptionsSaveData> handler) { Add(evt, id, priority, handler); }
        public void On(MOD_OPTIONS_EVENT evt, string id, Action<Save.ModOptionsSaveData> handler) { Add(evt, id, 0, handler); }

        /// <summary>
        /// VOID_EVENT handlers must be Action; one added through On&lt;T&gt; fails this cast.
        /// </summary>
        public void Emit(VOID_EVENT evt) {
            foreach (var sub in Subscribers(evt)) {
                ((Action)sub.handler)();
            }
        }

        public void Emit(PAUSE_MENU_EVENT evt, PauseMenu payload) { Dispatch(evt, payload); }
        public void Emit(STARTS_MOVER_EVENT evt, StartsMover payload) { Dispatch(evt, payload); }
        public void Emit(PLANET_CHANGE_EVENT evt, PlanetChangeEventData payload) { Dispatch(evt, payload); }
        public void Emit(RUN_ID_EVENT evt, RunID payload) { Dispatch(evt, payload); }
        public void Emit(STRING_EVENT evt, StringEventData payload) { Dispatch(evt, payload); }
        public void Emit(EARCH_OBJECT_EVENT evt, EarchObject payload) { Dispatch(evt, payload); }
        public void Emit(MOD_OPTIONS_EVENT evt, Save.ModOptionsSaveData payload) { Dispatch(evt, payload); }

        /// <summary>
        /// Every payload-carrying Emit overload ends here, so its handler type is fixed at compile
        /// time.
        /// </summary>
        private void Dispatch<T>(Enum evt, T payload) {
            foreach (var sub in Subscribers(evt)) {
                ((Action<T>)sub.handler)(payload);
            }
        }

        private void Add(Enum evt, string id, int priority, Delegate handler) {
            if (!subscriptions.TryGetValue(evt, out var list)) {
                list = new List<Subscription>();
                subscriptions[evt] = list;
            }
            // Re-registering an id drops its old entry first, so the same id re-added at an equal
            // priority moves to the end of that group.
            list.RemoveAll(sub => sub.id == id);
            // Inserted after every subscriber of equal or higher priority.
            int index = list.FindIndex(sub => sub.priority < priority);
            // Example: priorities [5, 0, 0]; adding 3 finds index 1, giving [5, 3, 0, 0]; adding 0
            // finds no lower priority, gets -1, and appends.
            list.Insert(index < 0 ? list.Count : index, new Subscription { id = id, priority = priority, handler = handler });
        }

        // A snapshot, so handlers may subscribe while the event is being emitted.
        private Subscription[] Subscribers(Enum evt) {
            // An event with no subscribers gives an empty array, so Emit does nothing.
            return subscriptions.TryGetValue(evt, out var list) ? list.ToArray() : new Subscription[0];
        }
    }
}
