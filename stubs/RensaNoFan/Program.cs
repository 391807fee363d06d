// Stand-in for a RensaNo fan, written from the driver's RensaNoProtocol: runs one fan from the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace FanStandIn
{
    /// <summary>
    /// dotnet run --project stubs/RensaNoFan -- [port] [--name N] [--mac M] [--model M] [--bind A] [--no-mdns] [--no-light]
    /// </summary>
    internal static class Program
    {
        const string Usage =
            "usage: RensaNoFan [port] [--name NAME] [--mac MAC] [--model MODEL] [--bind ADDRESS] [--no-mdns] [--no-light]\n" +
            "  port defaults to 31415, bind address to 127.0.0.1\n" +
            "  stdin lines: 'set FIELD VALUE' (the fan changes by itself), 'drop' (close connections), 'state', 'quit'\n" +
            "  runs until Ctrl+C, 'quit' or the end of stdin (stdin from /dev/null is not watched)";

        static readonly Dictionary<int, string> fieldNames = new Dictionary<int, string>()
        {
            { FanServer.FieldFanMode, "fan mode" }, { FanServer.FieldReverse, "reverse" }, { FanServer.FieldSpeedPercent, "speed %" },
            { FanServer.FieldSpeed, "speed" }, { FanServer.FieldAutoComfort, "auto comfort" }, { FanServer.FieldComfortIdealTemperature, "comfort ideal temperature" },
            { FanServer.FieldMotionSense, "motion sense" }, { FanServer.FieldReturnToAuto, "return to auto" }, { FanServer.FieldWhoosh, "whoosh" },
            { FanServer.FieldTargetRpm, "target rpm" }, { FanServer.FieldCurrentRpm, "current rpm" }, { FanServer.FieldEco, "eco" },
            { FanServer.FieldLightMode, "light mode" }, { FanServer.FieldBrightness, "brightness %" }, { FanServer.FieldColorTemperature, "colour temperature" },
            { FanServer.FieldWarmestColorTemperature, "warmest" }, { FanServer.FieldCoolestColorTemperature, "coolest" },
            { FanServer.FieldTemperature, "temperature /100" }, { FanServer.FieldHumidity, "humidity /100" },
            { FanServer.FieldLedIndicators, "led indicators" }, { FanServer.FieldBeep, "beep" }
        };

        public static int Main(string[] args)
        {
            int port = FanServer.DefaultPort;
            string name = "RensaNo Fan";
            string mac = "20:F8:5E:00:00:01";
            string model = null;
            string bind = "127.0.0.1";
            bool mdns = true;
            bool light = true;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                bool hasValue = i + 1 < args.Length;
                if (arg == "--name" && hasValue) name = args[++i];
                else if (arg == "--mac" && hasValue) mac = args[++i];
                else if (arg == "--model" && hasValue) model = args[++i];
                else if (arg == "--bind" && hasValue) bind = args[++i];
                else if (arg == "--no-mdns") mdns = false;
                else if (arg == "--no-light") light = false;
                else if (!arg.StartsWith("-") && int.TryParse(arg, out port)) { }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            using (FanServer fan = new FanServer(port, name, mac))
            {
                fan.BindAddress = bind;
                fan.EnableMdns = mdns;
                fan.HasLight = light;
                if (model != null)
                    fan.Set(FanServer.FieldModel, model);

                fan.Log += text => Print(text);
                fan.QueryReceived += () => Print("query, answered with the whole state");
                fan.CommandReceived += (field, value) => Print(string.Format("command field {0} ({1}) = {2}", field, Describe(field), value));

                ManualResetEvent done = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
                using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; done.Set(); });

                fan.Start();

                if (!StdinIsNull())
                {
                    Thread input = new Thread(() => ReadInput(fan, done)) { IsBackground = true, Name = "RensaNoFan stdin" };
                    input.Start();
                }

                done.WaitOne();
                Print("stopping");
            }
            return 0;
        }

        static void ReadInput(FanServer fan, ManualResetEvent done)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int field;
                long value;
                try
                {
                    if (words.Length == 0)
                        continue;
                    if (words[0] == "quit")
                        break;
                    if (words[0] == "drop")
                        fan.DropClients();
                    else if (words[0] == "state")
                        PrintState(fan);
                    else if (words[0] == "set" && words.Length == 3 && int.TryParse(words[1], out field) && long.TryParse(words[2], out value))
                        fan.Set(field, value);
                    else if (words[0] == "set" && words.Length >= 3 && int.TryParse(words[1], out field))
                        fan.Set(field, string.Join(" ", words, 2, words.Length - 2));
                    else
                        Print("commands: set FIELD VALUE, drop, state, quit");
                }
                catch (ArgumentException e)
                {
                    Print(e.Message);
                }
            }
            done.Set();
        }

        static void PrintState(FanServer fan)
        {
            Print(string.Format("{0} model {1} mac {2} uuid {3} api {4} port {5} clients {6} light {7}",
                fan.Name, fan.Model, fan.Mac, fan.Uuid, fan.ApiVersion, fan.Port, fan.ClientCount, fan.HasLight));
            foreach (KeyValuePair<int, string> item in fieldNames)
                Print(string.Format("  {0} ({1}) = {2}", item.Key, item.Value, fan.Get(item.Key)));
        }

        static string Describe(int field)
        {
            string name;
            return fieldNames.TryGetValue(field, out name) ? name : "unknown";
        }

        // stdin from /dev/null (a background job) ends at once and is not a reason to stop
        static bool StdinIsNull()
        {
            try
            {
                return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void Print(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }
    }
}
