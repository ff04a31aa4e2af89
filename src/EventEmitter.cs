using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace util {
    /// <summary>
    /// Named events with listeners that take one data argument.
    /// </summary>
    interface IEventEmitter<T> {
        void on(string eventName, Action<T> listener);
        void once(string eventName, Action<T> listener);
        void emit(string eventName, T data);
        Task emitAsync(string eventName, T data);
        void removeListener(string eventName, Action<T> listener);
        void removeAllListener(string eventName);
        bool hasListeners(string eventName);
    }

    /// <summary>
    /// Keeps each event's listeners in the order they were added. A listener added with once is
    /// dropped before its first call.
    /// </summary>
    class EventEmitter<T> : IEventEmitter<T> {
        private class Entry {
            public Action<T> listener;
            public bool once;
        }

        private readonly Dictionary<string, List<Entry>> events = new Dictionary<string, List<Entry>>();

        public void on(string eventName, Action<T> listener) {
            add(eventName, listener, false);
        }

        public void once(string eventName, Action<T> listener) {
            add(eventName, listener, true);
        }

        private void add(string eventName, Action<T> listener, bool once) {
            lock (events) {
                if (!events.TryGetValue(eventName, out List<Entry> entries)) {
                    entries = new List<Entry>();
                    events[eventName] = entries;
                }
                entries.Add(new Entry { listener = listener, once = once });
            }
        }

        public void emit(string eventName, T data) {
            Entry[] toCall;
            lock (events) {
                if (!events.TryGetValue(eventName, out List<Entry> entries)) return;
                toCall = entries.ToArray();
                entries.RemoveAll(e => e.once);
            }
            foreach (Entry e in toCall) {
                e.listener(data);
            }
        }

        public Task emitAsync(string eventName, T data) {
            return Task.Run(() => emit(eventName, data));
        }

        public void removeListener(string eventName, Action<T> listener) {
            lock (events) {
                if (events.TryGetValue(eventName, out List<Entry> entries)) {
                    int i = entries.FindIndex(e => e.listener == listener);
                    if (i >= 0) entries.RemoveAt(i);
                }
            }
        }

        public void removeAllListener(string eventName) {
            lock (events) {
                events.Remove(eventName);
            }
        }

        public bool hasListeners(string eventName) {
            lock (events) {
                return events.TryGetValue(eventName, out List<Entry> entries) && entries.Count > 0;
            }
        }
    }
}
