/*
 * Registers and reads back the per-device option attributes that decide whether a control offers
 * click, tile-only, auto, auto-seconds, a maximum and feedback-only behaviour, and copies the
 * results into the shared settings object. The constructor stores owner, device and settings and
 * takes the Type from settings.coverType. establishAttributes creates only the attributes whose
 * prompt flag is set. retrieveAttributes must run afterwards with the same Type so the name
 * builders match the stored keys. Other code sees the outcome only through the has*, max and
 * useOnlyFeedback fields on Settings.
 */
#region	Using Statement
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
#endregion

namespace SOLNOTEC.SDK.Extension
{
    #region	Using CPLLCSDKExtensionUIBase
    public class CPLLCSDKExtensionUIPrompts : CPLLCSDKExtensionUIBase
    {
        #region	Constants
        /// <summary>
        /// Zero, since this extension creates no child controls of its own.
        /// </summary>
        public const int totalIDs = 0;
        #endregion

        #region	Constructors
        public CPLLCSDKExtensionUIPrompts(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, bool isList = false)
        {
            this.Owner = owner;
            this.Device = device;
            this.Settings = settings;
            this.setType(settings.coverType);
            this.instanceIndex = id;
            // isList picks which attribute layout establishAttributes uses; it defaults to false.
            this.instanceList = isList;

            this.Prefix = "UI";
        }
        #endregion

        /// <summary>
        /// Each attribute key is built from Type, so a Type of Fan gives PrmtFanClick; the same
        /// Type must be in place for both establishAttributes and retrieveAttributes.
        /// </summary>
        string attrC()
        {
            return string.Format("Prmt{0}Click", this.Type);
        }

        string attrA()
        {
            return string.Format("Prmt{0}Auto", this.Type);
        }

        string attrAS()
        {
            return string.Format("Prmt{0}AutoSeconds", this.Type);
        }

        string attrAM()
        {
            return string.Format("Prmt{0}Max", this.Type);
        }

        string attrF()
        {
            return string.Format("Prmt{0}FeedbackOnly", this.Type);
        }

        string attrTO()
        {
            return string.Format("Prmt{0}TileOnly", this.Type);
        }

        #region	PRIVATE / PUBLIC Methods
        // Called when unloading the extension.
        public override void Dispose()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " is being disposed.");
        }

        public override void establishAttributes()
        {
            this.onConsole?.Invoke($"{this.Id} {this.Name} establishAttributes hasAttributes ({this.instanceList}).");

            // In list mode the group text is the control's Name plus a description, and no
            // tile-only attribute is offered; otherwise the group is LIST, with feedback placed
            // under ADVANCED.
            if (this.instanceList)
            {
                if (this.Settings.promptClick) { this.Owner.nd.addBoolean(this.attrC(), this.Name + " Offers Click.", "Offers Click.", this.Settings.defClick, true, false); }

                if (this.Settings.promptAuto) { this.Owner.nd.addBoolean(this.attrA(), this.Name + " Offers Auto.", "Offers Auto.", false, true, false); }
                if (this.Settings.promptAutoSeconds) { this.Owner.nd.addBoolean(this.attrAS(), this.Name + " Offers Auto Seconds.", "Offers Auto Seconds.", false, true, false); }
                // The maximum is offered only alongside auto, seeded from the current Settings.max
                // truncated to int.
                if (this.Settings.promptAuto) { this.Owner.nd.addNumber(this.attrAM(), this.Name + " maximum value.", "maximum value.", (int)this.Settings.max, 1, 0, true, false); }

                if (this.Settings.promptFeedback) { this.Owner.nd.addBoolean(this.attrF(), this.Name + " Uses Feedback Only.", "Uses Feedback Only.", this.Settings.defFeedback, true, false); }

            }
            else
            {
                if (this.Settings.promptClick) { this.Owner.nd.addBoolean(this.attrC(), "LIST", "Offers Click.", this.Settings.defClick, true, false); }
                if (this.Settings.promptTileOnly) { this.Owner.nd.addBoolean(this.attrTO(), "LIST", "Offers Tile Only.", this.Settings.defTileOnly, true, false); }

                if (this.Settings.promptAuto) { this.Owner.nd.addBoolean(this.attrA(), "LIST", "Offers Auto.", false, true, false); }
                if (this.Settings.promptAutoSeconds) { this.Owner.nd.addBoolean(this.attrAS(), "LIST", "Offers Auto Seconds.", false, true, false); }
                if (this.Settings.promptAuto) { this.Owner.nd.addNumber(this.attrAM(), "LIST", "maximum value.", (int)this.Settings.max, 1, 0, true, false); }

                if (this.Settings.promptFeedback) { this.Owner.nd.addBoolean(this.attrF(), "ADVANCED", "Uses Feedback Only.", this.Settings.defFeedback, true, false); }
            }
        }

        public override void retrieveAttributes()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI retrieveAttributes.");

            // When a prompt is off its key was never created, so the default is used instead; for
            // example promptClick false with defClick true gives hasClick true.
            this.Settings.hasClick = this.Settings.promptClick ? this.Owner.nd.getBool(this.attrC()) : this.Settings.defClick;
            this.Settings.hasTileOnly = this.Settings.promptTileOnly ? this.Owner.nd.getBool(this.attrTO()) : this.Settings.defTileOnly;

            this.Settings.hasAuto = this.Owner.nd.getBool(this.attrA());
            // Auto seconds needs both the prompt and a stored true; with the prompt off it is
            // false rather than a default.
            this.Settings.hasAutoSeconds = this.Settings.promptAutoSeconds && this.Owner.nd.getBool(this.attrAS());
            // Math.Max keeps max at 1 or more, so a stored 0 or negative value becomes 1; without
            // promptAuto the existing max is left untouched.
            if (this.Settings.promptAuto) { this.Settings.max = Math.Max(1, this.Owner.nd.getLong(this.attrAM())); }

            this.Settings.useOnlyFeedback = this.Settings.promptFeedback ? this.Owner.nd.getBool(this.attrF()) : this.Settings.defFeedback;
        }

        // Called from extension constructor.  Establishes available properties.  Define variables and functions as a property in Crestron Neo; use extension's "Prefix" to define group as a property or function.
        public override void establishProperties()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI establishProperties.");
        }
        #endregion
    }
    #endregion
}
