/*
 * Hosts the device driver platform: the constructor builds a configuration step holding a
 * free-text list of static controller addresses and wires the device object's callbacks. When a
 * save or that step finishes without errors, the first time a thread-pool job links the static
 * addresses, starts discovery and waits up to ten seconds for every connection to report a fan and
 * any expected light before calling onEnd; later applies only relink the static addresses. Found
 * devices are wrapped as paired fans or lights under a lock on event_LinksDone.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
//
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
//
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.Devices;
//
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.RensaNo.Platform
{
    public class Platform : CPLLCSDKPlatform
    {
        private const String DRIVER_ID = "ba2d0013-1e90-40fb-b882-2e9191452007";

        /// <summary>
        /// Shared by every instance and passed to the base constructor; its URL also feeds the
        /// configuration step.
        /// </summary>
        private static SOLNOTEC.BaseClass.SOLNOTECBaseDevice thisDevice = new SOLNOTEC.BaseClass.SOLNOTECBaseDevice()
        {
            Name = "RensaNo",
            URL = "https://www.rensano.com/getfile/1300-c-ss-bafonebridge-en_-_hubbell-product-catalog-download.pdf"
        };
        /// <summary>
        /// bLinkedAll makes background linking start only once per instance; bLinksTerminated is
        /// set after the wait so later device additions call onEnd themselves.
        /// </summary>
        private Boolean bLinkedAll = false;
        private Boolean bLinksTerminated = false;

        private readonly SOLNOTECRensaNo rensaNo = new SOLNOTECRensaNo();
        /// <summary>
        /// Set once every connection is complete; it also serves as the lock guarding
        /// bLinksTerminated and paired-device creation.
        /// </summary>
        private readonly ManualResetEvent event_LinksDone = new ManualResetEvent(false);

        public override void Dispose()
        {
            onConsole?.Invoke("Platform.Dispose()");

            rensaNo.Dispose();
            event_LinksDone.Dispose();

            base.Dispose();
        }

        protected override void handleDebug()
        {
            onConsole?.Invoke("Platform.handleDebug()");

            base.handleDebug();
            // Passed after the base handling, so the device object's tracing follows the current
            // console delegate.
            rensaNo.setConsole(onConsole);
        }

        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, thisDevice, DRIVER_ID, "5.0.0.0")
        {
            try
            {
                setDDC();
                setRensaNo();
            }
            catch (Exception exc)
            {
                onException("Platform.Platform()", exc);
            }
        }

        private void setDDC()
        {
            onConsole?.Invoke("Platform.setDDC()");

            configurationManager(new CPLLCIO(getConfigurations(), getConfigurationArgs()));

            // Configuration tracing is hooked up only if debugging is on at construction.
            if (isDebugging())
                configurationManager().onConsole = toConsole;

            configurationManager().onException = new Action<String, Exception>(this.onException);

            configurationManager().addStep("RensaNo Controllers");
            configurationManager().addLM(thisDevice.URL);
            configurationManager().addString("Static IP Addresses", "Static IP Addresses<br>The IP Addresses of RensaNo Controllers", "A space or comma seperated list of IP Addresses of RensaNo Controllers", "", false, false);

            CPLLCIO.fillIn(configurationManager().Args.Definition.Items);

            ConfigurationController = new DelegateDataDrivenConfigurationController(configurationManager().Args,
                                                   new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems),
                                                   null,
                                                   null
                                                   );

            configurationManager().ConfigurationController = ConfigurationController;
        }

        private void setRensaNo()
        {
            onConsole?.Invoke("Platform.setRensaNo()");

            rensaNo.onException      = new Action<String, Exception>(this.onException);
            rensaNo.onError          = new Action<String>(onError);
            rensaNo.onInvalidAddress = new Action(invalidIPAddress);
            rensaNo.onAdd            = new Action<SOLNOTECBaseDevice>(onDeviceAdd);
            rensaNo.onUpdate         = new Action<SOLNOTECBaseDevice>(this.onUpdate);
            rensaNo.setConsole(onConsole);
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, String stepId, IDictionary<String, DriverEntityValue?> values)
        {
            onConsole?.Invoke(String.Format("Platform.ApplyConfigurationItems() {{id={0}; action={1}; step={2}", DRIVER_ID, action, stepId));

            try
            {
                // The files step is answered with null without reaching the base handler.
                if (stepId == FILES_STEP)
                    return null;

                base.ApplyConfigurationItems(action, stepId, values);
                // Linking starts only when a whole save finishes, or the controller step finishes,
                // and the base handler left no errors.
                if ((action == DataDrivenConfigurationController.ApplyConfigurationAction.SaveFinished || (action == DataDrivenConfigurationController.ApplyConfigurationAction.StepFinished && stepId == "RensaNo Controllers")) && getErrors().Count == 0)
                {
                    if (!bLinkedAll)
                    {
                        bLinkedAll = true;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.execApplyConfigurationItems));
                    }
                    else
                        linkStaticAddresses();
                }
            }
            catch (Exception exc)
            {
                onException("Platform.ApplyConfigurationItems()", exc);
            }

            return handleApplyConfigurationItemsReturn();
        }

        //called from a dynamic thread
        private void startLinks()
        {
            onConsole?.Invoke("Platform.startLinks()");

            try
            {
                linkStaticAddresses();

                rensaNo.Link(3);
                checkLinksDone();

                // On timeout it only logs and carries on, so onEnd is called whether or not every
                // link completed.
                if (!event_LinksDone.WaitOne(10000))
                    onConsole?.Invoke(String.Format("Platform.startLinks() WaitOne() {0}:times out after {1} secs", DRIVER_ID, 10));

                // Taken under the same lock as onDeviceAdd; from here on each device whose
                // connection becomes complete calls onEnd itself.
                lock (event_LinksDone)
                {
                    bLinksTerminated = true;
                    onEnd();
                }
            }
            catch (Exception exc)
            {
                onException("Platform.startLinks()", exc);
            }
        }

        private void linkStaticAddresses()
        {
            onConsole?.Invoke("Platform.linkStaticAddresses()");

            // Commas, semicolons and spaces all separate entries and empty pieces are dropped,
            // e.g. "a, b;;c" links a, b and c on the default port.
            foreach (String ip in configurationManager().getString("Static IP Addresses").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                rensaNo.Link(ip.Trim(), SOLNOTECRensaNo.defaultPort);
        }

        //
        // A found RensaNo device.
        //
        private void onDeviceAdd(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke("Platform.onDeviceAdd() {id=" + device.ID + "; name=" + device.Name);

            try
            {
                lock (event_LinksDone)
                {
                    // Devices rejected by filterPairedDevice are skipped; anything neither a fan
                    // nor a light is dropped below.
                    if (filterPairedDevice(device))
                        return;

                    IPlatformExtension paired = null;
                    RensaNoConnection connection = null;

                    if(device is RensaNoFan fan)
                    {
                        paired = new CPLLCSDKPairedFan(this, fan, isDebugging());
                        connection = fan.Owner;
                    }
                    else if(device is RensaNoLight light)
                    {
                        paired = new CPLLCSDKPairedLight(this, light, isDebugging());
                        connection = light.Owner;
                    }

                    if (paired is null)
                        return;

                    establishPairedDevice(paired, device, paired.UxCategory);

                    if (bLinksTerminated && isLinkComplete(connection))
                        onEnd();
                }

                // Checked outside the lock, after the new device may have completed its
                // connection.
                checkLinksDone();
            }
            catch (Exception exc)
            {
                onException("Platform.onDeviceAdd()", exc);
            }
        }

        private void checkLinksDone()
        {
            onConsole?.Invoke("Platform.checkLinksDone()");

            // All returns true for an empty sequence, so with no connections the event is set at
            // once.
            if(rensaNo.Connections.All(delegate(RensaNoConnection c)
            {
                return isLinkComplete(c);
            }))
            {
                event_LinksDone.Set();
            }
        }

        private static Boolean isLinkComplete(RensaNoConnection c)
        {
            if (c?.Fan is null)
                return false;

            // A connection is complete once it has a fan and, if it reports a light or uplight, a
            // light too; the == true tests make a null property count as no light.
            Boolean hasLights = (c.Properties.hasLight == true || c.Properties.hasUplight == true);

            return((c.Light != null) || (!hasLights));
        }

        private void execApplyConfigurationItems(Object state)
        {
            // The state argument is unused; this only adapts startLinks to WaitCallback.
            startLinks();
        }
    }
}
