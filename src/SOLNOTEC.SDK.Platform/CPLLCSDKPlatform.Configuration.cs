using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK;

namespace SOLNOTEC.SDK.Platform
{
    public partial class CPLLCSDKPlatform
    {
        #region Configuration Access

        /// <summary>
        /// Step the platform leaves to the files handling
        /// </summary>
        protected const string FILES_STEP = "FILES";

        /// <summary>
        /// Sets the Configuration IO Handler
        /// </summary>
        protected void configurationManager(CPLLCIO config)
        {
            // Replacing the IO handler does not carry its console hook over. handleDebug sets
            // _config.onConsole only when the debugging state next changes.
            _config = config;
        }

        /// <summary>
        /// Configuration IO Handler
        /// </summary>
        protected CPLLCIO configurationManager()
        {
            return _config;
        }

        /// <summary>
        /// Debugging
        /// </summary>
        protected bool isDebugging()
        {
            // Reflects the current state, which handleDebug can change at runtime.
            return testing;
        }

        /// <summary>
        /// Configuration Errors
        /// </summary>
        protected Dictionary<string, string> getErrors()
        {
            // Returns the live dictionary. ApplyConfigurationItems replaces it on every pass, so a
            // reference kept across passes goes stale.
            return _configErrors;
        }

        /// <summary>
        /// Configurations the IO Handler keeps
        /// </summary>
        protected Dictionary<string, ICPLLCAttribute> getConfigurations()
        {
            // This is the live dictionary, not a copy. Its "boxName" entry drives the platform's
            // licensing check.
            return _cplconfigs;
        }

        /// <summary>
        /// Configuration Arguments the IO Handler builds on
        /// </summary>
        protected DataDrivenConfigurationControllerArgs getConfigurationArgs()
        {
            return _dataArgs;
        }

        #endregion
    }
}
