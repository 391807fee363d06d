using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    /// <summary> Tests that share loopback ports, mDNS or the flag folders run alone, one at a time. </summary>
    [Xunit.CollectionDefinition("network", DisableParallelization = true)]
    public class NetworkCollection
    {
    }

    /// <summary> The driver keeps its flags under /user/Data/ThirdParty: the tests remove what they made there. </summary>
    static class FlagFolders
    {
        /// <summary>
        /// Runs once when the test assembly loads, before any test. It records the first of the
        /// folders that does not exist yet.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Clean()
        {
            string[] folders = { "/user", SOLNOTEC.License.SOLNOTECLicensePaths.cRoot };
            string made = folders.FirstOrDefault(f => !System.IO.Directory.Exists(f));
            // Only the recorded folder is deleted, with everything below it. A folder that was
            // already there is left in place.
            System.AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                lock (TestPlatform.live) TestPlatform.live.ForEach(p => p.Dispose());   // no licence left to write its entry
                if (made != null && System.IO.Directory.Exists(made))
                    System.IO.Directory.Delete(made, true);
            };
        }
    }

    /// <summary>
    /// A driver author's platform for the SDK's paired devices: pairs a device, publishes it and
    /// hands on its updates, the way a product's platform does.
    /// </summary>
    public class TestPlatform : CPLLCSDKPlatform
    {
        /// <summary>
        /// Every platform ever built, so exit can dispose any a test left open. Guarded by a lock,
        /// as tests build platforms on several threads.
        /// </summary>
        internal static readonly System.Collections.Generic.List<TestPlatform> live = new System.Collections.Generic.List<TestPlatform>();

        /// <summary>
        /// Each platform gets its own new temp folder for its data.
        /// </summary>
        public TestPlatform() : this(System.IO.Directory.CreateTempSubdirectory("solnotec-test").FullName)
        {
        }

        TestPlatform(string data) : this(new DriverControllerCreationArgs(data))
        {
        }

        TestPlatform(DriverControllerCreationArgs args)
            : base(args, DriverImplementationResources.FromCreationArgs(args, typeof(TestPlatform)),
                new SOLNOTECBaseDevice { Name = "Test" }, "test", "1.0.0.0")
        {
            lock (live) live.Add(this);
        }

        /// <summary> Pairs the device, publishes it and applies its configuration defaults, as the host does. </summary>
        public T Pair<T>(T paired, SOLNOTECBaseDevice device) where T : CPLLCSDKPlatformExtension
        {
            establishPairedDevice(paired, device, paired.UxCategory);
            onEnd();
            DriverHost.ApplyDefaults(paired.ConfigurationController);
            return paired;
        }

        /// <summary> The device changed by itself: the platform hands it on. </summary>
        public void Changed(SOLNOTECBaseDevice device)
        {
            onUpdate(device);
        }
    }
}
