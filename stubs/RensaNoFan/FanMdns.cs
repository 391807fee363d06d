// Stand-in for a RensaNo fan, written from the driver's RensaNoProtocol: the fan's mDNS answer to discovery.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FanStandIn
{
    /// <summary>
    /// answers PTR queries for _api._tcp.local on 224.0.0.251:5353 with PTR, SRV, TXT and A records
    /// </summary>
    internal sealed class FanMdns
    {
        internal const string Service = "_api._tcp.local";

        const int MdnsPort = 5353;
        const ushort TypeA = 1;
        const ushort TypePtr = 12;
        const ushort TypeTxt = 16;
        const ushort TypeSrv = 33;
        const ushort TypeAny = 255;
        const ushort ClassIn = 1;
        const ushort CacheFlush = 0x8000;
        const uint HostTtl = 120;
        const uint ServiceTtl = 4500;

        static readonly IPAddress group = IPAddress.Parse("224.0.0.251");

        readonly FanServer fan;
        volatile UdpClient udp;

        internal FanMdns(FanServer fan)
        {
            this.fan = fan;
        }

        internal void Start()
        {
            // the group is joined on the interface of the advertised address, loopback for any 127.x
            IPAddress local = IPAddress.Parse(fan.AdvertisedAddress);
            if (IPAddress.IsLoopback(local))
                local = IPAddress.Loopback;

            udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.ExclusiveAddressUse = false;
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, MdnsPort));
            udp.JoinMulticastGroup(group, local);
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
            udp.MulticastLoopback = true;

            UdpClient current = udp;
            Thread thread = new Thread(() => ReceiveLoop(current)) { IsBackground = true, Name = "RensaNoFan mdns " + fan.Port };
            thread.Start();
            fan.Note(string.Format("mdns answering {0} on {1}:{2} (interface {3})", Service, group, MdnsPort, local));
        }

        internal void Stop()
        {
            udp?.Close();
            udp = null;
        }

        void ReceiveLoop(UdpClient current)
        {
            while (true)
            {
                IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = current.Receive(ref source);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (udp != current)
                        return;
                    continue;
                }

                try
                {
                    bool unicast;
                    if (!AsksForService(data, out unicast))
                        continue;

                    byte[] answer = Answer(data[0], data[1]);
                    current.Send(answer, answer.Length, new IPEndPoint(group, MdnsPort));
                    // a one-shot querier (not on 5353) or a QU question also hears it directly
                    if (unicast || source.Port != MdnsPort)
                        current.Send(answer, answer.Length, source);
                    fan.Note(string.Format("mdns query from {0}, answered {1}", source, unicast || source.Port != MdnsPort ? "to the group and directly" : "to the group"));
                }
                catch (Exception e)
                {
                    fan.Note("mdns: " + e.Message);
                }
            }
        }

        // a query (not a response) with a PTR or ANY question for the service
        static bool AsksForService(byte[] data, out bool unicast)
        {
            unicast = false;
            if (data.Length < 12 || (data[2] & 0x80) != 0)
                return false;

            bool asked = false;
            int index = 12;
            int count = (data[4] << 8) | data[5];
            for (int question = 0; question < count && index < data.Length; question++)
            {
                string name = ReadName(data, ref index);
                if (index + 4 > data.Length)
                    return false;
                int type = (data[index] << 8) | data[index + 1];
                int klass = (data[index + 2] << 8) | data[index + 3];
                index += 4;

                if ((type == TypePtr || type == TypeAny) && string.Equals(name.TrimEnd('.'), Service, StringComparison.OrdinalIgnoreCase))
                {
                    asked = true;
                    unicast |= (klass & 0x8000) != 0;
                }
            }
            return asked;
        }

        static string ReadName(byte[] data, ref int index)
        {
            List<string> labels = new List<string>();
            int pointer = index;
            bool followed = false;
            for (int step = 0; step < 128 && pointer < data.Length; step++)
            {
                int length = data[pointer];
                if (length == 0)
                {
                    pointer++;
                    break;
                }
                if ((length & 0xc0) == 0xc0)
                {
                    if (pointer + 1 >= data.Length)
                        break;
                    if (!followed)
                        index = pointer + 2;
                    followed = true;
                    pointer = ((length & 0x3f) << 8) | data[pointer + 1];
                    continue;
                }
                if (pointer + 1 + length > data.Length)
                    break;
                labels.Add(Encoding.UTF8.GetString(data, pointer + 1, length));
                pointer += length + 1;
            }
            if (!followed)
                index = pointer;
            return string.Join(".", labels);
        }

        // PTR, then SRV, TXT and A as additional records
        byte[] Answer(byte idHigh, byte idLow)
        {
            string instance = Label(fan.Name) + "." + Service;
            string host = "RensaNo-" + fan.Mac.Replace(":", string.Empty).Replace("-", string.Empty) + ".local";

            List<byte> packet = new List<byte>() { idHigh, idLow, 0x84, 0x00, 0, 0, 0, 1, 0, 0, 0, 3 };

            List<byte> ptr = new List<byte>();
            WriteName(ptr, instance);
            Record(packet, Service, TypePtr, ClassIn, ServiceTtl, ptr);

            List<byte> srv = new List<byte>() { 0, 0, 0, 0, (byte)(fan.Port >> 8), (byte)fan.Port };
            WriteName(srv, host);
            Record(packet, instance, TypeSrv, ClassIn | CacheFlush, HostTtl, srv);

            List<byte> txt = new List<byte>();
            foreach (string entry in new string[] { "version=" + fan.ApiVersion, "fanName=" + fan.Name, "deviceModel=" + fan.Model, "uuid=" + fan.Uuid })
            {
                byte[] bytes = Encoding.UTF8.GetBytes(entry);
                int length = Math.Min(bytes.Length, 255);
                txt.Add((byte)length);
                for (int i = 0; i < length; i++)
                    txt.Add(bytes[i]);
            }
            Record(packet, instance, TypeTxt, ClassIn | CacheFlush, ServiceTtl, txt);

            Record(packet, host, TypeA, ClassIn | CacheFlush, HostTtl, new List<byte>(IPAddress.Parse(fan.AdvertisedAddress).GetAddressBytes()));

            return packet.ToArray();
        }

        static void Record(List<byte> packet, string owner, ushort type, int klass, uint ttl, List<byte> rdata)
        {
            WriteName(packet, owner);
            packet.Add((byte)(type >> 8));
            packet.Add((byte)type);
            packet.Add((byte)(klass >> 8));
            packet.Add((byte)klass);
            packet.Add((byte)(ttl >> 24));
            packet.Add((byte)(ttl >> 16));
            packet.Add((byte)(ttl >> 8));
            packet.Add((byte)ttl);
            packet.Add((byte)(rdata.Count >> 8));
            packet.Add((byte)rdata.Count);
            packet.AddRange(rdata);
        }

        static void WriteName(List<byte> target, string name)
        {
            foreach (string label in name.Split('.'))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(label);
                target.Add((byte)bytes.Length);
                target.AddRange(bytes);
            }
            target.Add(0);
        }

        // the instance name as one DNS label
        static string Label(string name)
        {
            string label = string.IsNullOrEmpty(name) ? "RensaNo" : name.Replace('.', ' ');
            while (Encoding.UTF8.GetByteCount(label) > 63)
                label = label.Substring(0, label.Length - 1);
            return label;
        }
    }
}
