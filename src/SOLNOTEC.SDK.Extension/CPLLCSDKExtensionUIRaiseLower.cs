/*
 * Adds a raise/lower control on top of the value extension, reusing its label and value properties
 * and adding a format string property. establishProperties and initializeUI call the base first
 * and then add the format, and createUI builds its own description with the format element
 * included. setFormat updates the cached format and republishes it.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Events;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using System;

namespace SOLNOTEC.SDK.Extension
{
    #region	Using CPLLCSDKExtensionUIBase
    public class CPLLCSDKExtensionUIRaiseLower<T> : CPLLCSDKExtensionUIValue<T>
    {
        #region	Constructors
        /// <summary>
        /// Passes RL to the base as the prefix; units and format default to null and %s.
        /// </summary>
        public CPLLCSDKExtensionUIRaiseLower(ICPLLCOwner owner, string type, int id, string units = null, string format = "%s") : base(owner, type, id, "RL")
        {
            this.Units =  units;
            this.Format = format;
        }

        #region	Object Access
        /// <summary>
        /// The Up initial value is always replaced, because the only constructor assigns Format.
        /// </summary>
        private string _format = "Up";
        public string Format
        {
            get
            {
                return this._format;
            }
            set
            {
                this._format = value;
            }
        }
        #endregion

        public string prFormat
        {
            get
            {
                return this.pr("Format");
            }
        }
        #endregion

        #region	PRIVATE / PUBLIC Methods
        // Called from extension constructor.  Establishes available properties.  Define variables and functions as a property in Crestron Neo; use extension's "Prefix" to define group as a property or function.
        public override void establishProperties()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI establishProperties.");
            base.establishProperties();

            base.addProperty<string>(this.prFormat);
        }

        // Called by UI join from console to populate Device value entered.
        public override string createUI(int indent = 15)
        {
            this.onConsole?.Invoke(String.Format("UI {0} {1} UI createUI ({2}).", this.Id, this.Name, indent));

            // The format element points at prFormat, the property registered in
            // establishProperties below the base properties.
            return CPLLCSDKUIX.uiBeginOfLine("RaiseLower", indent) +
                CPLLCSDKUIX.uiId(this.Id) +
                CPLLCSDKUIX.uiLabel(this.prLabel) +
                CPLLCSDKUIX.uiValue(this.prValue) +
                CPLLCSDKUIX.uiFormat(this.prFormat) +
                this.uiCommon() +
                CPLLCSDKUIX.uiEndofLine(true);
        }

        // Called to set join value.
        public override void initializeUI()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI initializeUI with value " + this.Format);
            // Base values are published first, then the format, so the format property shows the
            // constructor's value or the last setFormat value.
            base.initializeUI();
            this.setProperty<string>(this.prFormat, this.Format);
        }

        public void setFormat(string format)
        {
            this.onConsole?.Invoke($"{this.Id} {this.Name} UI setFormat with value {format}");
            // The cached format is updated before publishing so a later initializeUI repeats the
            // same string.
            this.Format = format;
            this.setProperty<string>(this.prFormat, this.Format);
        }
        #endregion
    }
    #endregion
}
