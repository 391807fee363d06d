/*
 * Exposes an open/close/stop device's transitionOpen and transitionClose times as two numeric
 * attributes, shown in seconds and stored in milliseconds. Both attribute methods do nothing
 * unless the device is a SOLNOTECBaseDeviceOpenCloseStop and Settings.promptTransition is set. The
 * class reserves no child ids and adds no properties or UI.
 */
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITransitions : CPLLCSDKExtensionUIBase
    {



        /// <summary>
        /// Attribute key built from Id; with Id 7 it is "B7TimeUp", and the down key is
        /// "B7TimeDown".
        /// </summary>
        private string acBackupTimeUp
        {
            get { return string.Format("B{0}TimeUp", Id); }
        }

        private string acBackupTimeDown
        {
            get { return string.Format("B{0}TimeDown", Id); }
        }

        public const int totalIDs = 0;

        public CPLLCSDKExtensionUITransitions(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings,
                                            int id, bool isList = false)
        {
            Owner = owner;
            Device = device;
            Settings = settings;
            setType( settings.coverType );

            instanceIndex = id;
            instanceList = isList;

            Prefix = "transitions";
        }

        #region IDispose
        public override void Dispose()
        {
            onConsole?.Invoke($"{Id}_{Name} Disposing");
        }
        #endregion

        //-----------------------------------------------------------------------------
        #region SIMPL_UI

        //---------------
        public override void establishAttributes()
        {
            onConsole?.Invoke( string.Format("{0}_{1} establishAttributes {2}", Id, Name, Settings.promptTransition ));

            if( !(Device is SOLNOTECBaseDeviceOpenCloseStop)
                || !Settings.promptTransition)
            {
                return;
            }

            SOLNOTECBaseDeviceOpenCloseStop openCloseStop = Device as SOLNOTECBaseDeviceOpenCloseStop;

            // Milliseconds are shown as whole seconds: 15500 ms appears as 15, because the integer
            // cast truncates the fraction.
            Owner.nd.addNumber( acBackupTimeUp, string.Empty, "Up transitions to Stop", (int)(openCloseStop.transitionOpen / 1000) );
            Owner.nd.addNumber( acBackupTimeDown, string.Empty, "Down transitions to Stop", (int)(openCloseStop.transitionClose / 1000) );
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke( string.Format("{0}_{1} retrieveAttributes {2}", Id, Name, Settings.promptTransition ));

            if( !(Device is SOLNOTECBaseDeviceOpenCloseStop)
               || !Settings.promptTransition )
            {
                return;
            }
                      
            SOLNOTECBaseDeviceOpenCloseStop openCloseStop = Device as SOLNOTECBaseDeviceOpenCloseStop;

            // Entered seconds are multiplied back to milliseconds, so a value of 20 becomes 20000;
            // a stored 15500 returns as 15000 after a save.
            openCloseStop.transitionOpen = Owner.nd.getLong( acBackupTimeUp ) * 1000;
            openCloseStop.transitionClose = Owner.nd.getLong( acBackupTimeDown ) * 1000;          
        }

        public override void establishProperties()
        {
            onConsole?.Invoke( Id + "_" + Name + " create_properties" );        
        }
        #endregion
    }
}
