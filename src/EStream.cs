/*
 * Abstract Stream base that also implements IEventEmitter by forwarding every listener call to a
 * private EventEmitter, so subclasses implement the Stream members and callers register, fire and
 * remove listeners on the same object.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace util {
    abstract class EStream : Stream, IEventEmitter<object> {
        /// <summary>
        /// Created once in the constructor and never replaced, so listeners added through on or
        /// once stay attached for the stream's lifetime.
        /// </summary>
        private EventEmitter<object> ee;

        public EStream() {
            ee = new EventEmitter<object>();
        }

        public void on(string eventName, Action<object> listener) {
            ee.on(eventName, listener);
        }

        public void once(string eventName, Action<object> listener) {
            ee.once(eventName, listener);
        }

        public void emit(string eventName, object data) {
            ee.emit(eventName, data);
        }

        public Task emitAsync(string eventName, object data) {
            return ee.emitAsync(eventName, data);
        }

        public void removeListener(string eventName, Action<object> listener) {
            ee.removeListener(eventName, listener);
        }

        public void removeAllListener(string eventName) {
            ee.removeAllListener(eventName);
        }

        public bool hasListeners(string eventName) {
            return ee.hasListeners(eventName);
        }
    }
}
