/*
 * Keeps a button list interlocked, so pressing one button raises a release event for the button
 * pressed before it and then raises its own press event. Each active button gets a one-based
 * press/release event pair. A single field holds the last pressed index. restore and setMode pick
 * a button again through the base list's lookup and press methods.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIListInterlock</c> extends CPLLCSDKExtensionUIButtonList to provide a Selectable Button List with Interlock UI and Control. 
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        /// <summary>
        /// Index of the button whose press event was raised last; it stays -1 until raisePressed or
        /// restore stores an index.
        /// </summary>
        private int _last = -1;

        #region Constructors

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string type, int id, string item, int number = cMaximum) : base(owner, type, id, item, number)
        {
            Prefix = "interlock";
            Example = "\"interlock\" : { \"item\" : \"HDMI_\", \"example\" : \"1\" }";
        }

        #endregion

        #region Properties

        private int lastPressed() { return _last; }
        private void lastPressed(int index) { _last = index; }

        #endregion

        #region Utilities

        /// <summary>
        /// Event names are one-based, so index 0 gives "press1" and "release1".
        /// </summary>
        private static string caPress(int x) { return string.Format("press{0}", (x + 1)); }

        private static string caRelease(int x) { return string.Format("release{0}", (x + 1)); }

        #endregion


        #region Common Properties

        public string Current
        {
            get { return getLabel(); }
        }

        #endregion

        #region Methods

        public void setMode(string mode)
        {
            onConsole?.Invoke(Id + " <" + Name + "> Set Mode: " + mode);
            CPLLCSDKExtensionUIButton item = find(mode);
            if (item != null) select(item);
        }

        public override void restore()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Restore, Last={2}, isActive={3}", Id, Name, Last, isActive));

            // Prefers the saved Last selection when the base list can still find it; otherwise it
            // falls back to the button at index 0, and does nothing if there is no such button.
            if (find(Last) != null) { pressAsNow(Last); lastPressed(Last); return; }

            CPLLCSDKExtensionUIButton item = Buttons.FirstOrDefault(x => x.Value.index == 0);

            if (item != null) { pressAsNow(item.Value.index); lastPressed(Last); }

        }

        public override void establishEvents()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Events");

            // Each event is removed before it is added again, so repeated calls do not stack
            // duplicates, and buttons not marked active end up with no events.
            foreach(CPLLCSDKExtensionUIButton item in Buttons)
            {
                int index = item.Value.index;

                removeEvent(caPress(index));
                removeEvent(caRelease(index));

                if (item.Value.active)
                {
                    addEvent(caPress(index), item.Value.text + " Active");
                    addEvent(caRelease(index), item.Value.text + " Inactive");
                }
            }

            hasEvent = true;
        }

        protected override void raisePressed(int index)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> raisePressed, last={2}, index={3}", Id, Name, lastPressed(), index));
            // Example: with index 2 last pressed, pressing index 4 raises "release3" then
            // "press5"; pressing index 2 again raises only "press3".
            if (lastPressed() != index && (find(lastPressed()) != null)) raiseEvent(caRelease(lastPressed()));
            raiseEvent(caPress(index));
            lastPressed(index);
        }


        #endregion
    }
}
