// Host example: does Crestron Home's part and no more. It creates the driver through its entry point, applies the
// installer's values (the fans' addresses), configures each paired device the platform publishes with its items'
// default values, then takes typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Runs the whole host session in order: it creates the driver, applies the address item,
        /// configures each published device, then reads commands until "quit" or end of input. It
        /// returns 0 on every path that reaches the end, whatever the configuration results were.
        /// </summary>
        public static int Main(string[] args)
        {
            string addresses = string.Join(" ", args);
            // The folder sits under the temp directory and keeps the same name on every run, so
            // whatever the driver writes there is still present on the next start; CreateDirectory
            // does nothing if the folder already exists.
            string data = Path.Combine(Path.GetTempPath(), "rensano-host");
            Directory.CreateDirectory(data);
            Directory.SetCurrentDirectory(data);   // the host runs the driver in its data folder (relative flag folders land there)

            // The cast throws InvalidCastException if the entry point returns any controller type
            // other than DispatchingDeviceController.
            DispatchingDeviceController controller = (DispatchingDeviceController)new SOLNOTECEntryPoint<Platform>()
                .CreateDriverControllerInstance(new DriverControllerCreationArgs(data));
            ReflectedAttributeDriverEntity platform = controller.Root.Entity;

            ConfigurationItemErrors errors = DriverHost.Apply(controller.Root.ConfigurationController,
                DataDrivenConfigurationController.ApplyConfigurationAction.SaveFinished, "RensaNo Controllers",
                new Dictionary<string, string> { { "Static IP Addresses", addresses } });
            // A null error object is read as success; otherwise only its message is shown.
            Console.WriteLine(errors == null ? "configured: " + addresses : "configuration error: " + errors.Message);

            // The wait's outcome is not checked, so the loop below configures whatever devices the
            // list holds at that moment, or none if it is still empty.
            DriverHost.WaitFor(() => platform.SubControllers.Count > 0, 15000);
            foreach (ConfigurableDriverEntity device in platform.SubControllers)
            {
                ConfigurationItemErrors deviceErrors = DriverHost.ApplyDefaults(device.ConfigurationController);
                Console.WriteLine("device " + device.ControllerId + (deviceErrors == null ? " configured" : " error: " + deviceErrors.Message));
            }
            Console.WriteLine("commands: devices | commands <device> | run <device> <command> [name=value ...] | quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries collapses repeated spaces, so a blank or all-space line gives
                // no words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    break;
                // Any exception a command raises is printed and the loop goes on. For example,
                // "run" with no device throws IndexOutOfRangeException, and an unknown device
                // throws KeyNotFoundException.
                try
                {
                    Execute(platform, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            platform.Dispose();
            return 0;
        }

        /// <summary>
        /// Dispatches on the first word. "commands" and "run" both read words[1] without checking
        /// it, so leaving out the device throws, and Main catches it.
        /// </summary>
        static void Execute(ReflectedAttributeDriverEntity platform, string[] words)
        {
            switch (words[0])
            {
                case "devices":
                    Print("platform", platform);
                    foreach (ConfigurableDriverEntity device in platform.SubControllers)
                        Print(device.ControllerId, device.Entity);
                    break;
                case "commands":
                    Console.WriteLine(string.Join(" ", Find(platform, words[1]).CommandNames.OrderBy(n => n)));
                    break;
                case "run":
                    // the command's name runs up to the first name=value word (names may hold spaces)
                    string command = string.Join(" ", words.Skip(2).TakeWhile(w => !w.Contains("=")));
                    // Each word from the first one holding '=' is split at its first '=' only, so
                    // "a=b=c" gives the key "a" with the value "b=c". Every later word must hold
                    // '=' too, or p[1] throws. A repeated name makes ToDictionary throw
                    // ArgumentException.
                    Dictionary<string, DriverEntityValue> parameters = words.Skip(2).SkipWhile(w => !w.Contains("="))
                        .Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => Parse(p[1]));
                    Console.WriteLine(DriverHost.Run(Find(platform, words[1]), command, parameters));
                    break;
                default:
                    Console.WriteLine("unknown command " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// The id "platform" is reserved for the root entity; any other id selects the first
        /// sub-controller whose ControllerId matches exactly.
        /// </summary>
        static BaseDriverEntity Find(ReflectedAttributeDriverEntity platform, string id)
        {
            if (id == "platform")
                return platform;
            ConfigurableDriverEntity device = platform.SubControllers.FirstOrDefault(d => d.ControllerId == id);
            if (device == null)
                throw new KeyNotFoundException("no device " + id);
            return device.Entity;
        }

        /// <summary>
        /// The order of the checks decides the type. "True" gives a bool, "3" gives a long, "3.5"
        /// or "1e3" gives a double, and "3,5" or "on" stays a string. Invariant culture keeps the
        /// decimal point fixed whatever the machine's locale.
        /// </summary>
        static DriverEntityValue Parse(string text)
        {
            if (bool.TryParse(text, out bool flag))
                return new DriverEntityValue(flag);
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                return new DriverEntityValue(number);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
                return new DriverEntityValue(real);
            return new DriverEntityValue(text);
        }

        /// <summary>
        /// Prints a bracketed header, then each property in key order, using the value's own
        /// ToString.
        /// </summary>
        static void Print(string id, BaseDriverEntity entity)
        {
            Console.WriteLine("[" + id + "]");
            foreach (KeyValuePair<string, DriverEntityValue> property in entity.GetState().PropertyValues.OrderBy(p => p.Key))
                Console.WriteLine("  " + property.Key + " = " + property.Value);
        }
    }
}
