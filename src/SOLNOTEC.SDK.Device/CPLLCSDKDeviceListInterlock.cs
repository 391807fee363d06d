/*
 * Makes a button-list device use an interlock list. newList builds a
 * CPLLCSDKExtensionUIListInterlock, and Current and setMode pass through to that list. If the list
 * is missing or of another type, Current returns an empty string and setMode does nothing.
 */
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        /// <summary>
        /// number defaults to the list extension's cMaximum and is passed unchanged to the base
        /// constructor.
        /// </summary>
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice device, string item, int number = CPLLCSDKExtensionUIButtonList.cMaximum)
            : base(owner, device, item, number)
        {
        }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            this.onConsole?.Invoke($"{this.Device.Name}: Is creating '{item}' with {number} items.");
            return new CPLLCSDKExtensionUIListInterlock(this.Owner, this.Settings.coverType, 100, item, number);
        }

        public string Current
        {
            get => (this._list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
        }

        public void setMode(string mode)
        {
            this.onConsole?.Invoke("CPLLCSDKDeviceListInterlock: Is asked to " + this.Device.Name + "' to " + mode);
            (this._list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
