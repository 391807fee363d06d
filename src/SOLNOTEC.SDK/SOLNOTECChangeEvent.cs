/*
 * Turns a boolean state into two device events, one raised when the state becomes true and one
 * when it becomes false. Construction replaces any events of those names, Update raises only when
 * the value differs from the last one recorded, and Reset forgets that value so the next Update
 * raises again.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECChangeEvent
    {
        public Action<string> onConsole { get => (_device?.isTesting ?? true) ? _onConsole : null; set => _onConsole = value; } private Action<string> _onConsole;
        public Action<string, Exception> onException;

        readonly ICPLLCOwner _device;
        readonly string _nameTrue;
        readonly string _friendlyTrue;
        readonly string _nameFalse;
        readonly string _friendlyFalse;

        readonly object _sem = new object();
        /// <summary>
        /// Null until the first Update and again after Reset.
        /// </summary>
        bool? _last;

        public SOLNOTECChangeEvent(ICPLLCOwner owner, string trueName, string trueFriendly, string falseName, string falseFriendly)
        {
            _device = owner;
            _nameTrue = trueName;
            _friendlyTrue = trueFriendly;
            _nameFalse = falseName;
            _friendlyFalse = falseFriendly;
            establishEvents();
        }

        public override string ToString() => "Change:" + _nameTrue + "|" + _nameFalse;

        public void establishEvents()
        {
            onConsole?.Invoke("Change:" + _nameTrue + "->" + _nameFalse);
            try
            {
                // Existing events with these names are removed first so the new instances replace
                // them; any failure is reported through onException, not thrown.
                SOLNOTECEvent.Remove(_device, _nameTrue);
                SOLNOTECEvent.Remove(_device, _nameFalse);
                _device.Events[_nameTrue] = new SOLNOTECEvent(_device, _nameTrue, _friendlyTrue, true);
                _device.Events[_nameFalse] = new SOLNOTECEvent(_device, _nameFalse, _friendlyFalse, true);
            }
            catch (Exception e)
            {
                onException?.Invoke("Change->establishEvents()->EXCEPTION->?", e);
            }
        }
        public void Update(bool value)
        {
            onConsole?.Invoke(string.Format("Change:{0}->{1}", _nameTrue, value));
            bool? last;
            // Reading and storing in one lock means two concurrent Updates cannot both see the
            // same previous value; the trigger itself runs outside the lock.
            lock (_sem)
            {
                last = _last;
                _last = value;
            }

            // The first Update always raises: true, true, false raises the true event once, then
            // the false event.
            if (last.HasValue && (last.Value == value))
                return;

            var eventName = value ? _nameTrue : _nameFalse;
            if (_device.Events.ContainsKey(eventName))
                _device.Events[eventName].Trigger();
        }
        public void Reset()
        {
            onConsole?.Invoke("Change->Reset()->" + _nameTrue);
            lock (_sem)
                _last = null;
        }
    }
}
