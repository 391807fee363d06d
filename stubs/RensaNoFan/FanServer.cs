// Stand-in for a RensaNo fan, written from the driver's RensaNoProtocol: the fan's state and its TCP server.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FanStandIn
{
    /// <summary>
    /// One stand-in fan: keeps its state, answers queries and commits over TCP, and answers mDNS discovery.
    /// Numbers are the values on the wire: temperatures in hundredths of a degree C, humidity in hundredths of a percent.
    /// </summary>
    public sealed class FanServer : IDisposable
    {
        public const int DefaultPort = 31415;

        // identification, strings
        public const int FieldName = 1;
        public const int FieldModel = 2;
        public const int FieldFirmware = 7;
        public const int FieldMac = 8;
        public const int FieldUuid = 10;
        public const int FieldApiVersion = 13;
        public const int FieldIpAddress = 120;

        // fan, numbers
        public const int FieldFanMode = 43;
        public const int FieldReverse = 44;
        public const int FieldSpeedPercent = 45;
        public const int FieldSpeed = 46;
        public const int FieldAutoComfort = 47;
        public const int FieldComfortIdealTemperature = 48;
        public const int FieldMotionSense = 52;
        public const int FieldReturnToAuto = 54;
        public const int FieldWhoosh = 58;
        public const int FieldTargetRpm = 63;
        public const int FieldCurrentRpm = 64;
        public const int FieldEco = 65;

        // light, numbers
        public const int FieldLightMode = 68;
        public const int FieldBrightness = 69;
        public const int FieldColorTemperature = 71;
        public const int FieldWarmestColorTemperature = 78;
        public const int FieldCoolestColorTemperature = 79;

        // shared, numbers
        public const int FieldTemperature = 86;
        public const int FieldHumidity = 87;
        public const int FieldLedIndicators = 134;
        public const int FieldBeep = 135;

        // mode values
        public const long ModeOff = 0;
        public const long ModeOn = 1;
        public const long ModeAuto = 2;

        // nested messages of the state
        const int FieldFirmwareInfo = 16;
        const int FieldCapabilities = 17;

        const int MinSpeed = 1;
        const int MaxSpeed = 7;
        const int RpmPerSpeed = 30;

        static readonly HashSet<int> flagFields = new HashSet<int>() { 44, 47, 52, 54, 58, 65, 66, 74, 77, 85, 134, 135, 136 };
        static readonly HashSet<int> lightFields = new HashSet<int>() { 68, 69, 70, 71, 73, 74, 75, 77, 78, 79, 85 };
        static readonly HashSet<int> stringFields = new HashSet<int>() { FieldName, FieldModel, FieldFirmware, FieldMac, FieldUuid, FieldApiVersion, FieldIpAddress };

        /// <summary>a command the fan received: a field set to a value</summary>
        public event Action<int, long> CommandReceived;
        /// <summary>a query the fan received</summary>
        public event Action QueryReceived;
        /// <summary>notes on connections and discovery</summary>
        public event Action<string> Log;

        readonly object state = new object();
        readonly SortedDictionary<int, long> numbers = new SortedDictionary<int, long>();
        readonly Dictionary<int, string> strings = new Dictionary<int, string>();
        readonly List<KeyValuePair<int, long>> commands = new List<KeyValuePair<int, long>>();
        int queries;

        readonly object clientsLock = new object();
        readonly List<Client> clients = new List<Client>();
        TcpListener listener;
        FanMdns mdns;

        public FanServer(int port = DefaultPort, string name = "RensaNo Fan", string mac = "20:F8:5E:00:00:01")
        {
            Port = port;
            BindAddress = "127.0.0.1";
            EnableMdns = true;
            HasLight = true;
            HasComfort = true;

            mac = mac ?? string.Empty;
            strings[FieldName] = name;
            strings[FieldModel] = "RensaNo Stand-in";
            strings[FieldFirmware] = "3.1.0";
            strings[FieldMac] = mac;
            strings[FieldUuid] = "00000000-0000-4000-8000-" + mac.Replace(":", string.Empty).Replace("-", string.Empty).ToLowerInvariant().PadLeft(12, '0');
            strings[FieldApiVersion] = "5";

            numbers[FieldFanMode] = ModeOff;
            numbers[FieldReverse] = 0;
            numbers[FieldSpeed] = 3;
            numbers[FieldSpeedPercent] = PercentOf(3);
            numbers[FieldAutoComfort] = 0;
            numbers[FieldComfortIdealTemperature] = 2300;
            numbers[FieldMotionSense] = 0;
            numbers[FieldReturnToAuto] = 0;
            numbers[FieldWhoosh] = 0;
            numbers[FieldTargetRpm] = 3 * RpmPerSpeed;
            numbers[FieldCurrentRpm] = 0;
            numbers[FieldEco] = 0;
            numbers[FieldLightMode] = ModeOff;
            numbers[FieldBrightness] = 50;
            numbers[FieldColorTemperature] = 3000;
            numbers[FieldWarmestColorTemperature] = 2200;
            numbers[FieldCoolestColorTemperature] = 5000;
            numbers[FieldTemperature] = 2150;
            numbers[FieldHumidity] = 4500;
            numbers[FieldLedIndicators] = 1;
            numbers[FieldBeep] = 1;
        }

        #region settings and state

        /// <summary>TCP port; 0 picks a free one at Start and keeps it across restarts</summary>
        public int Port { get; set; }
        /// <summary>address the TCP server binds to, and the address mDNS advertises</summary>
        public string BindAddress { get; set; }
        /// <summary>answer mDNS discovery</summary>
        public bool EnableMdns { get; set; }
        /// <summary>capability: the fan has a (main) light</summary>
        public bool HasLight { get; set; }
        /// <summary>capability: the fan has auto comfort</summary>
        public bool HasComfort { get; set; }

        public string Name { get { return GetString(FieldName); } }
        public string Model { get { return GetString(FieldModel); } }
        public string Mac { get { return GetString(FieldMac); } }
        public string Uuid { get { return GetString(FieldUuid); } }
        public string ApiVersion { get { return GetString(FieldApiVersion); } }

        /// <summary>the address the fan reports and advertises</summary>
        public string AdvertisedAddress
        {
            get
            {
                IPAddress address;
                if (!IPAddress.TryParse(BindAddress, out address) || address.Equals(IPAddress.Any))
                    return "127.0.0.1";
                return address.ToString();
            }
        }

        public bool IsRunning
        {
            get { lock (clientsLock) return listener != null; }
        }

        public int ClientCount
        {
            get { lock (clientsLock) return clients.Count; }
        }

        public int QueryCount
        {
            get { lock (state) return queries; }
        }

        /// <summary>every command received so far, field and value, in order</summary>
        public List<KeyValuePair<int, long>> Commands
        {
            get { lock (state) return new List<KeyValuePair<int, long>>(commands); }
        }

        public void ClearCommands()
        {
            lock (state)
                commands.Clear();
        }

        /// <summary>current value of a number field</summary>
        public long Get(int field)
        {
            lock (state)
            {
                long value;
                if (!numbers.TryGetValue(field, out value))
                    throw new ArgumentException("the fan holds no number field " + field);
                return value;
            }
        }

        /// <summary>current value of a string field</summary>
        public string GetString(int field)
        {
            lock (state)
            {
                string value;
                return strings.TryGetValue(field, out value) ? value : null;
            }
        }

        /// <summary>
        /// the fan changes by itself: applies the value as a commit would and pushes the change to every client
        /// </summary>
        public void Set(int field, long value)
        {
            if (stringFields.Contains(field))
                throw new ArgumentException("a string field: " + field);
            List<int> changed;
            lock (state)
                changed = Apply(field, value);
            Push(changed);
        }

        /// <summary>
        /// the fan changes a string (name, model, firmware...) and pushes it to every client
        /// </summary>
        public void Set(int field, string value)
        {
            if (!stringFields.Contains(field))
                throw new ArgumentException("not a string field: " + field);
            lock (state)
                strings[field] = value;
            Push(new List<int>() { field });
        }

        // applies one value, returns the fields to report: the field itself and whatever followed from it
        List<int> Apply(int field, long value)
        {
            List<int> report = new List<int>();
            if (lightFields.Contains(field) && !HasLight)
                return report;

            if (field == FieldFanMode || field == FieldLightMode)
                value = Clamp(value, ModeOff, ModeAuto);
            else if (field == FieldSpeed)
                value = Clamp(value, MinSpeed, MaxSpeed);
            else if (field == FieldSpeedPercent || field == FieldBrightness)
                value = Clamp(value, 0, 100);
            else if (field == FieldColorTemperature)
                value = Clamp(value, numbers[FieldWarmestColorTemperature], numbers[FieldCoolestColorTemperature]);
            else if (flagFields.Contains(field))
                value = value != 0 ? 1 : 0;

            numbers[field] = value;
            report.Add(field);

            // what follows from the change
            if (field == FieldSpeed)
                Store(FieldSpeedPercent, PercentOf(value), report);
            if (field == FieldSpeedPercent)
                Store(FieldSpeed, Math.Max(MinSpeed, (value * MaxSpeed + 99) / 100), report);
            if (field == FieldFanMode || field == FieldSpeed || field == FieldSpeedPercent)
            {
                long target = numbers[FieldSpeed] * RpmPerSpeed;
                Store(FieldTargetRpm, target, report);
                Store(FieldCurrentRpm, numbers[FieldFanMode] == ModeOff ? 0 : target, report);
            }
            if (field == FieldWarmestColorTemperature || field == FieldCoolestColorTemperature)
                Store(FieldColorTemperature, Clamp(numbers[FieldColorTemperature], numbers[FieldWarmestColorTemperature], numbers[FieldCoolestColorTemperature]), report);

            return report;
        }

        void Store(int field, long value, List<int> report)
        {
            long old;
            if (numbers.TryGetValue(field, out old) && old == value)
                return;
            numbers[field] = value;
            if (!report.Contains(field))
                report.Add(field);
        }

        static long PercentOf(long speed)
        {
            return (speed * 100 + MaxSpeed / 2) / MaxSpeed;
        }

        static long Clamp(long value, long min, long max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        #endregion

        #region messages

        // the whole state, as the reply to a query
        byte[] StateMessage()
        {
            List<byte> body = new List<byte>();
            lock (state)
            {
                foreach (int field in new int[] { FieldName, FieldModel, FieldFirmware, FieldMac, FieldUuid, FieldApiVersion })
                    FanWire.WriteString(body, field, strings[field]);
                FanWire.WriteString(body, FieldIpAddress, AdvertisedAddress);

                List<byte> firmware = new List<byte>();
                FanWire.WriteString(firmware, 2, strings[FieldFirmware]);
                FanWire.WriteString(firmware, 4, strings[FieldMac]);
                FanWire.WriteBytes(body, FieldFirmwareInfo, firmware);

                List<byte> capabilities = new List<byte>();
                FanWire.WriteNumber(capabilities, 1, HasComfort ? 1 : 0);
                FanWire.WriteNumber(capabilities, 4, HasLight ? 1 : 0);
                FanWire.WriteBytes(body, FieldCapabilities, capabilities);

                foreach (KeyValuePair<int, long> item in numbers)
                {
                    if (HasLight || !lightFields.Contains(item.Key))
                        FanWire.WriteNumber(body, item.Key, item.Value);
                }
            }
            return Envelope(body);
        }

        // some fields, as the fan reports a change
        byte[] ChangeMessage(List<int> fields)
        {
            List<byte> body = new List<byte>();
            lock (state)
            {
                foreach (int field in fields)
                {
                    if (stringFields.Contains(field))
                        FanWire.WriteString(body, field, field == FieldIpAddress ? AdvertisedAddress : strings[field]);
                    else
                        FanWire.WriteNumber(body, field, numbers[field]);
                }
            }
            return Envelope(body);
        }

        // root 2 > 4 > 2 > properties, as RensaNoProtocol.Parse reads it
        static byte[] Envelope(List<byte> properties)
        {
            return FanWire.Frame(FanWire.Wrap(2, FanWire.Wrap(4, FanWire.Wrap(2, properties))));
        }

        // a frame from a client: a query (2 > 3) or a commit (2 > 2 > 3 > field = value)
        void Handle(Client client, byte[] frame)
        {
            try
            {
                ProtoReader root = new ProtoReader(frame, 0, frame.Length);
                int field, wireType;
                while (root.Next(out field, out wireType))
                {
                    if (field != 2 || wireType != 2)
                    {
                        root.Skip(wireType);
                        continue;
                    }

                    ProtoReader outer = root.Message();
                    while (outer.Next(out field, out wireType))
                    {
                        if (field == 3 && wireType == 2)
                        {
                            outer.Skip(wireType);
                            Query(client);
                        }
                        else if (field == 2 && wireType == 2)
                        {
                            ProtoReader commit = outer.Message();
                            while (commit.Next(out field, out wireType))
                            {
                                if (field == 3 && wireType == 2)
                                    Commit(commit.Message());
                                else
                                    commit.Skip(wireType);
                            }
                        }
                        else
                        {
                            outer.Skip(wireType);
                        }
                    }
                }
            }
            catch (FormatException e)
            {
                Note("malformed frame from " + client.Remote + ": " + e.Message);
            }
        }

        void Query(Client client)
        {
            lock (state)
                queries++;
            QueryReceived?.Invoke();
            client.Send(StateMessage());
        }

        void Commit(ProtoReader body)
        {
            int field, wireType;
            while (body.Next(out field, out wireType))
            {
                if (wireType != 0)
                {
                    body.Skip(wireType);
                    continue;
                }

                long value = (long)body.Varint();
                List<int> changed;
                lock (state)
                {
                    commands.Add(new KeyValuePair<int, long>(field, value));
                    changed = Apply(field, value);
                }
                CommandReceived?.Invoke(field, value);
                Push(changed);
            }
        }

        // sends changed fields to every client
        void Push(List<int> fields)
        {
            if (fields.Count == 0)
                return;
            byte[] message = ChangeMessage(fields);
            foreach (Client client in Clients())
                client.Send(message);
        }

        #endregion

        #region server

        public void Start()
        {
            lock (clientsLock)
            {
                if (listener != null)
                    return;

                listener = new TcpListener(IPAddress.Parse(BindAddress), Port);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;

                TcpListener current = listener;
                Thread thread = new Thread(() => AcceptLoop(current)) { IsBackground = true, Name = "RensaNoFan accept " + Port };
                thread.Start();
            }
            Note(string.Format("fan {0} ({1}) listening on {2}:{3}", Name, Mac, BindAddress, Port));

            if (EnableMdns)
            {
                try
                {
                    mdns = new FanMdns(this);
                    mdns.Start();
                }
                catch (Exception)
                {
                    Stop();
                    throw;
                }
            }
        }

        public void Stop()
        {
            TcpListener current;
            lock (clientsLock)
            {
                current = listener;
                listener = null;
            }
            if (current == null)
                return;

            current.Stop();
            mdns?.Stop();
            mdns = null;
            DropClients();
            Note(string.Format("fan {0} stopped", Name));
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>closes every client connection; the fan keeps listening</summary>
        public void DropClients()
        {
            foreach (Client client in Clients())
                client.Close();
        }

        List<Client> Clients()
        {
            lock (clientsLock)
                return new List<Client>(clients);
        }

        void AcceptLoop(TcpListener current)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = current.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;     // stopped
                }

                Client client = new Client(tcp);
                lock (clientsLock)
                    clients.Add(client);
                Note("client connected from " + client.Remote);

                Thread thread = new Thread(() => ReadLoop(client)) { IsBackground = true, Name = "RensaNoFan client " + client.Remote };
                thread.Start();
            }
        }

        void ReadLoop(Client client)
        {
            SlipReader reader = new SlipReader();
            byte[] buffer = new byte[1024];
            try
            {
                int count;
                while ((count = client.Stream.Read(buffer, 0, buffer.Length)) > 0)
                    reader.Process(buffer, count, frame => Handle(client, frame));
            }
            catch (Exception)
            {
                // connection closed
            }

            client.Close();
            lock (clientsLock)
                clients.Remove(client);
            Note("client disconnected from " + client.Remote);
        }

        internal void Note(string text)
        {
            Log?.Invoke(text);
        }

        // one TCP connection from the driver
        sealed class Client
        {
            readonly TcpClient tcp;
            readonly object sendLock = new object();

            internal Client(TcpClient tcp)
            {
                this.tcp = tcp;
                tcp.NoDelay = true;
                Stream = tcp.GetStream();
                Remote = tcp.Client.RemoteEndPoint.ToString();
            }

            internal NetworkStream Stream { get; private set; }
            internal string Remote { get; private set; }

            internal void Send(byte[] message)
            {
                try
                {
                    lock (sendLock)
                        Stream.Write(message, 0, message.Length);
                }
                catch (Exception)
                {
                    Close();
                }
            }

            internal void Close()
            {
                try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                tcp.Close();
            }
        }

        #endregion
    }
}
