/*
 * Exercises the switches the library reads from marker files, plus LicenseKey's own timing: the
 * grace period, key changes, ignoreLicense, the development-plus-force flag pair, a platform
 * passing licence changes on to a paired light, and the debug and Logging files. Flag creates or
 * deletes an empty marker file. Each test that sets a marker clears it again in a finally block,
 * so later tests start with no flags. Most checks go through DriverHost.WaitFor because the
 * library notices file and timer changes on its own schedule.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    // The licence, debug and log flags are files: these tests share the flag folders, so they run one at a time.
    [Collection("network")]
    public class LicenceTests
    {
        const string root = SOLNOTECLicensePaths.cRoot;
        static readonly Assembly tests = typeof(LicenceTests).Assembly;
        static readonly string dll = tests.GetName().Name;

        /// <summary>
        /// Creates the folder first so File.Delete below cannot fail on a missing directory;
        /// File.Delete on a missing file does nothing, so switching off an absent flag is harmless.
        /// </summary>
        static void Flag(string folder, string name, bool on)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            if (on) File.WriteAllText(path, string.Empty);
            else File.Delete(path);
        }

        [Fact]
        public void GraceEndsUnlicensedAndSaysSo()
        {
            // A grace of 1 must lapse inside the 5000 ms wait, while the 7200 used in a later test
            // keeps the key licensed for the whole of that test.
            using (LicenseKey key = new LicenseKey(tests, 1))
            {
                int told = 0;
                // The callback can fire off the test thread, so the count is bumped with
                // Interlocked; the end of grace must be reported exactly once.
                key.onLicensed = () => Interlocked.Increment(ref told);
                Assert.True(key.isLicensed);

                Assert.True(DriverHost.WaitFor(() => !key.isLicensed, 5000));
                Assert.Equal(1, told);
            }
        }

        [Fact]
        public void KeyThatDoesNotMatchStaysUnlicensedAfterGrace()
        {
            using (LicenseKey key = new LicenseKey(tests, 1))
            {
                // A key that does not match leaves only the grace period, and once that ends a
                // second non-matching key must not bring the licence back.
                key.Changed("0123-4567-89AB-CDEF");
                Assert.True(DriverHost.WaitFor(() => !key.isLicensed, 5000));

                key.Changed("FEDC-BA98-7654-3210");
                Assert.False(key.isLicensed);
            }
        }

        [Fact]
        public void ForceFlagInDevelopmentUnlicensesAtOnceAndIgnoreKeepsLicensed()
        {
            try
            {
                // Forcing takes both files: the development marker in the root and a force file
                // named after this test assembly, which unlicenses at once even with a 7200 grace.
                Flag(root, SOLNOTECLicensePaths.cDevelopment, true);
                Flag(SOLNOTECLicensePaths.cForce, dll, true);
                using (LicenseKey key = new LicenseKey(tests, 7200))
                    Assert.False(key.isLicensed);

                Flag(root, SOLNOTECLicensePaths.cDevelopment, false);
                using (LicenseKey key = new LicenseKey(tests, 7200))
                    Assert.True(key.isLicensed);   // the force flag counts only in development mode

                using (LicenseKey key = new LicenseKey(tests, 1))
                {
                    // ignoreLicense keeps the key licensed past its grace of 1; the 1500 ms sleep
                    // is longer than the time that grace needed to run out in the first test.
                    key.ignoreLicense();
                    Thread.Sleep(1500);
                    Assert.True(key.isLicensed);
                }
            }
            finally
            {
                // Cleared even when an assertion fails, so the shared flag folders hold no force
                // or development marker for the next test.
                Flag(root, SOLNOTECLicensePaths.cDevelopment, false);
                Flag(SOLNOTECLicensePaths.cForce, dll, false);
            }
        }

        [Fact]
        public void PlatformHandsLicenceChangeToPairedDevices()
        {
            // The force file here is named after the platform's assembly, not this test assembly,
            // so it targets the licence the platform holds for its paired devices.
            string driver = typeof(CPLLCSDKPlatform).Assembly.GetName().Name;
            TestPlatform platform = new TestPlatform();
            SOLNOTECLightDevice device = new SOLNOTECLightDevice { Name = "Hall", ID = "hall" };
            CPLLCSDKPairedLight light = platform.Pair(new CPLLCSDKPairedLight(platform, device), device);
            try
            {
                Assert.True(light.isLicensed);
                Flag(root, SOLNOTECLicensePaths.cDevelopment, true);
                Flag(SOLNOTECLicensePaths.cForce, driver, true);
                // The platform notices the flags on its own and passes the change to the light,
                // hence the polled wait rather than a direct check.
                Assert.True(DriverHost.WaitFor(() => !light.isLicensed, 5000));

                // Removing only the force file while development mode stays on must hand the
                // licence back.
                Flag(SOLNOTECLicensePaths.cForce, driver, false);
                Assert.True(DriverHost.WaitFor(() => light.isLicensed, 5000));
            }
            finally
            {
                Flag(root, SOLNOTECLicensePaths.cDevelopment, false);
                Flag(SOLNOTECLicensePaths.cForce, driver, false);
                platform.Dispose();
            }
        }

        [Fact]
        public void DebugFlagFileTurnsPlatformTestingOnAndOff()
        {
            string driver = typeof(CPLLCSDKPlatform).Assembly.GetName().Name;
            TestPlatform platform = new TestPlatform();
            try
            {
                Assert.False(platform.testing);
                // Debug mode is switched by a file in the general folder named after the platform
                // assembly; the platform must pick up both its creation and its removal within the
                // wait.
                Flag("general", driver, true);
                Assert.True(DriverHost.WaitFor(() => platform.testing, 5000));
                Flag("general", driver, false);
                Assert.True(DriverHost.WaitFor(() => !platform.testing, 5000));
            }
            finally
            {
                Flag("general", driver, false);
                platform.Dispose();
            }
        }

        [Fact]
        public void LoggerWritesToFileWhenLoggingIsPresent()
        {
            try
            {
                // An empty Logging file in the working folder turns file logging on, and the log
                // files land under User/log.
                File.WriteAllText("Logging", string.Empty);
                SOLNOTECLogger logger = new SOLNOTECLogger();
                logger.Start();
                logger.Log("fan linked");
                logger.Log("fan speed 5");

                // Writes are not immediate, so the test polls until the later message is on disk;
                // after Stop there must be exactly one log file, and it must hold the earlier
                // message too.
                Assert.True(DriverHost.WaitFor(() => Directory.Exists("User/log")
                    && Directory.GetFiles("User/log").Any(f => File.ReadAllText(f).Contains("fan speed 5")), 5000));
                logger.Stop();
                Assert.Contains("fan linked", File.ReadAllText(Directory.GetFiles("User/log").Single()));
            }
            finally
            {
                // Removes the switch and the whole User tree so a later run starts with no log
                // files and the Single check above still holds.
                File.Delete("Logging");
                if (Directory.Exists("User")) Directory.Delete("User", true);
            }
        }
    }
}
