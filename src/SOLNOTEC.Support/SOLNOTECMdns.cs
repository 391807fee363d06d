/*
 * Browses the local network for instances of one DNS-SD service over multicast DNS. Browse resets
 * the per-browse maps and sends a PTR query three times through one socket. Meanwhile
 * HandleUdpBytes parses responses from both sockets into zone, host, port, TXT and address maps
 * under the shared lock. A zone is reported through EmitResult as soon as its SRV host and that
 * host's A record are known. Once the sockets close, each zone not yet reported is emitted with
 * whatever was gathered. seenEver limits each zone to one result per Browse, and Browse returns a
 * copy of the results.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace SOLNOTEC.Support {
    public class SOLNOTECMdns : IDisposable {
        public Action<string>           onConsole;
        public Action<string,Exception> onException;
        public Action<SOLNOTECMdnsService> onFound;

        private          string                 service;           // Service we're querying

        // Results from mDns query...
        private          HashSet<string>        zones;             // Zones we found that match our service
        private          Dictionary<string,string> zone2Host;      // Zone to host name map
        private          Dictionary<string,int>    zone2Port;      // Zone to port map
        private          Dictionary<string,string> host2Address;   // Host to ip address map
        private          Dictionary<string,string> zone2Address;   // Also zone to ip address map
        private          Dictionary<string,Dictionary<string,string>> zone2Txt; // Zone to Txt
        private          HashSet<string>           seenEver;       // Set of Zones we've found and told them we have
        private          List<SOLNOTECMdnsService>    results;

        private readonly object                mutex;             // Mutual exclusion for instance use
        /// <summary>
        /// Read by HandleUdpBytes to decide whether each received packet is traced.
        /// </summary>
        private          bool                  isTracing;

        public SOLNOTECMdns() : base() {
	        mutex     = new object();
	        isTracing = false;
        }

        public bool traceRx {
            get {
                return(isTracing);
            }
            set {
                 isTracing = value;
            }
        }

        /// <summary>
        /// Blocks the calling thread for about the given number of seconds, and values below 1
        /// count as 1. Exceptions are reported; because the returned list is filled only at the end
        /// of the try, a failure before that returns it empty.
        /// </summary>
        public List<SOLNOTECMdnsService> Browse(string service,int seconds=3) {
            onConsole?.Invoke($"SOLNOTECMdns::Browse <service:{service}> <seconds:{seconds}>...");

            SOLNOTECUdp       udp;
            SOLNOTECUdp       unicast;
            List<SOLNOTECMdnsService> results = new List<SOLNOTECMdnsService>();

            try {
                lock ( mutex ) {
                    // Fresh maps on each call keep results from carrying over between Browse
                    // calls, and all of them ignore case.
                    this.service   = SafeServiceName(service);
                    zones          = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    zone2Host      = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                    zone2Port      = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);
                    host2Address   = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                    zone2Address   = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                    zone2Txt       = new Dictionary<string,Dictionary<string,string>>(StringComparer.OrdinalIgnoreCase);

                    seenEver       = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    this.results   = new List<SOLNOTECMdnsService>();
                }

                // Build mDns query question packet...
                byte[] packet = MakeQuery(this.service);

                // Common addresses...
                IPEndPoint      multicast = new IPEndPoint(IPAddress.Parse(CPLLCIPAddress.cIPAddressMDNS),5353);

                // Prepare unicast responder...
                udp         = new SOLNOTECUdp(CPLLCIPAddress.cIPAddressMDNS,0,false,false,true,true);
                try {
                    // This second socket, on the mDNS port 5353, also feeds HandleUdpBytes; its
                    // errors go to HandleUdpError, which only traces them.
                    unicast     = new SOLNOTECUdp(CPLLCIPAddress.cIPAddressMDNS,5353,true,false,true,true);
                    try {
                        // The sending socket's received data goes to the same parser, and its
                        // errors go straight to onException.
                        udp.traceRx         = false;
                        udp.onException     = onException;
                        udp.onDataBytes     = HandleUdpBytes;
                        udp.Start();

                        unicast.traceRx     = false;
                        unicast.onException = HandleUdpError;
                        unicast.onDataBytes = HandleUdpBytes;
                        unicast.Start();

                        // The wait is split evenly across three sends; with the default 3 seconds
                        // each pause is 1000 ms, so listening lasts about 3 seconds from the first
                        // query.
                        int delay = Math.Max(1,seconds)*1000;
                        for ( int tries=0 ; tries < 3 ; tries++ ) {
                            udp.Send(packet,multicast);
                            Thread.Sleep(delay/3);
                        }
                    }
                    finally {
                        // Disposing both sockets ends listening before the final sweep, and the
                        // nested finally blocks release each socket even if the other's setup
                        // fails.
                        unicast.Dispose();
                    }
                }
                finally {
                    udp.Dispose();
                }

                // Results are all zones found for the service, whether fully resolved or not...
                lock ( mutex ) {
                    // Zones seen in PTR answers but never fully resolved are reported here with
                    // partial data; ToList fixes the selection before EmitResult adds to seenEver.
                    foreach ( string zone in zones.Where(IsNewZone).ToList() ) {
                        EmitResult(zone);
                    }
                    // Copied into the local list so the caller's list does not depend on the field
                    // that the next Browse replaces.
                    results.AddRange(this.results);
                }
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECMdns::Browse !!",exception);
            }

            onConsole?.Invoke($"SOLNOTECMdns::Browse <results:{results.Count}>...");
            return(results);
        }

        public void Dispose() {
            onConsole?.Invoke($"SOLNOTECMdns::Dispose...");
        }
        
        /// <summary>
        /// Appends ".local" when it is missing, after trimming spaces and trailing dots;
        /// "_http._tcp" and "_http._tcp.local." both become "_http._tcp.local".
        /// </summary>
        private static string SafeServiceName(string service) {
            string      normalized = (service ?? string.Empty).Trim().TrimEnd('.');
            return
            (
                normalized.EndsWith(".local",StringComparison.OrdinalIgnoreCase) == true ?
                normalized :
                $"{normalized}.local"
            );
        }

        /// <summary>
        /// Builds a one-question DNS query whose name is encoded as length-prefixed labels ending
        /// in a zero byte; for "_http._tcp.local" the labels are 5 "_http", 4 "_tcp" and 5 "local".
        /// </summary>
        private static byte[] MakeQuery(string service) {
            List<byte>  result = new List<byte> { 0x00,0x00,                    // Transaction ID
                                                  0x00,0x00,                    // Flags
                                                  0x00,0x01,                    // One question
                                                  0x00,0x00,0x00,0x00,          // No answers
                                                  0x00,0x00 };                  // No authority nor additional resource records
            foreach ( string label in service.Split('.') ) {
                byte[] encoded = Encoding.UTF8.GetBytes(label);
                result.Add((byte)encoded.Length);
                result.AddRange(encoded);
            }
            result.Add(0x00);                                                   // Terminate QNAME
            result.AddRange(new byte[] { 0x00,0x0c,                             // PTR requests
                                         0x80,0x01 });                          // flavored with the mDns bits
            return(result.ToArray());
        }

        /// <summary>
        /// Parses one received packet. After the 12-byte header it skips the questions, then reads
        /// answer, authority and additional records together, filling maps by record type. Packets
        /// shorter than a header or without the response bit are ignored, and nothing is recorded
        /// until a Browse has set the service.
        /// </summary>
        private void HandleUdpBytes(IPEndPoint source,byte[] data) {
            if ( traceRx == true ) {
                onConsole?.Invoke($"SOLNOTECMdns::HandleUdpBytes <length:{data.Length}> <source:{source}>...");
            }
            try {

                // Ignore junk and incoming queries...
                if ( data.Length < 12 || (data[2] & 0x80) == 0 ) {
                    return;
                }

                int index    = 12;

                // Skip all questions...
                ushort questionCount  = (ushort)((data[4] << 8) | data[5]);
                for ( int question=0 ; question < questionCount ; question++ ) {
                    ReadName(data,ref index);
                    // Each question name is followed by a 2-byte type and a 2-byte class.
                    index += 4;
                }

                // Parse remaining resource records...
                int    totalRecords  = ((data[6] << 8) | data[7]) +
                                       ((data[8] << 8) | data[9]) +
                                       ((data[10] << 8) | data[11]);

                lock ( mutex ) {
                    if ( service == null ) {
                        return;
                    }
                    // The loop also stops once fewer than 10 bytes remain at the record start, the
                    // size of the fixed type, class, TTL and length fields after each name.
                    for ( int record=0 ; record < totalRecords && index+10 <= data.Length ; record++ ) {
                        string owner            = ReadName(data,ref index);
                        ushort type             = (ushort)((data[index] << 8) | data[index+1]);
                        /// <summary>
                        /// Data length sits at bytes 8 and 9 after the name and type at bytes 0 and
                        /// 1; class and TTL are skipped.
                        /// </summary>
                        int dataLength          = (data[index+8] << 8) | data[index+9];
                        index                  += 10;
                        int dataIndex           = index;
                        /// <summary>
                        /// A record that claims more data than the packet holds ends parsing of
                        /// this packet, the completion check below included; maps already filled
                        /// are kept for later packets and for the final sweep in Browse.
                        /// </summary>
                        if ( dataIndex + dataLength > data.Length ) {
                            return;
                        }

                        switch ( type ) {
                            case 12 :       // PTR
                                // Only PTR answers for the queried service create zones, and the
                                // packet's source address is kept as a fallback address for that
                                // zone.
                                if ( owner.Equals(service,StringComparison.OrdinalIgnoreCase) == true ) {
                                    int pointer = dataIndex;
                                    string zone = ReadName(data,ref pointer);
                                    zones.Add(zone);
                                    zone2Address[zone] = source.Address.ToString();
                                }
                                break;
                            case 33 :       // SRV
                                // SRV data starts with a 2-byte priority and a 2-byte weight, then
                                // the 2-byte port at offset 4, then the target host name at offset
                                // 6.
                                int f   = dataIndex+6;          // Skip to where name goes...
                                zone2Port[owner] = (data[dataIndex+4] << 8) | data[dataIndex+5];
                                zone2Host[owner] = ReadName(data,ref f);
                                break;
                            case 16 :       // TXT
                                Dictionary<string,string> result = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                                // TXT data is a run of length-prefixed strings, each split at its
                                // first "=" into key and value. A string without "=" maps to an
                                // empty value, empty strings are skipped, and a length past the
                                // record end is clipped. "path=/api" gives key "path" and value
                                // "/api".
                                int             t = dataIndex;
                                while ( t < dataIndex+dataLength ) {
                                    // Make a pair for each field in the Txt record...
                                    byte    length = data[t++];
                                    string  field  = Encoding.UTF8.GetString(data,t,Math.Min(length,dataIndex+dataLength-t));
                                    int     equals = field.IndexOf('=');
                                    t += length;
                                    if ( field.Length == 0 ) {
                                        continue;
                                    }
                                    result[equals < 0 ? field : field.Substring(0,equals)] = (equals < 0 ? string.Empty : field.Substring(equals+1));
                                }
                                // A later TXT record for the same owner replaces the whole earlier
                                // dictionary.
                                zone2Txt[owner] = result;
                                break;
                            case 1 :        // A
                                // Only 4-byte IPv4 addresses are kept, keyed by the record owner,
                                // which is matched against the host names that SRV records name.
                                if ( dataLength == 4 ) {
                                    host2Address[owner] = new IPAddress(new byte[] {data[dataIndex],data[dataIndex+1],data[dataIndex+2],data[dataIndex+3]}).ToString();
                                }
                                break;
                        }
                        /// <summary>
                        /// Moves past the record's data whatever its type, so unknown types are
                        /// skipped.
                        /// </summary>
                        index   = dataIndex+dataLength;
                    }

                    // See if this call to HandleUdpBytes gave us what we were after...
                    foreach ( string zone in zones.Where(IsNewCompleteZone).ToList() ) {
                        // zone2Host[zone] cannot throw here because IsNewCompleteZone has already
                        // required that entry.
                        if ( host2Address.ContainsKey(zone2Host[zone]) == true ) {
                            EmitResult(zone);
                        }
                    }
                }
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECMbdns::HandleUdpBytes !!",exception);
            }
        }

        /// <summary>
        /// Builds a service entry from whatever is known for the zone. The address comes from the
        /// SRV host's A record when present and otherwise from the PTR sender; a missing host or
        /// address becomes an empty string and a missing port becomes 0. It marks the zone as seen
        /// and calls onFound, and both callers hold the lock, so onFound runs under it.
        /// </summary>
        private void EmitResult(string zone) {
            string                    host;
            string                    address;
            int                       port;
            Dictionary<string,string> txt;

            zone2Host.TryGetValue(zone,out host);
            zone2Port.TryGetValue(zone,out port);
            zone2Txt.TryGetValue(zone,out txt);

            if ( host == null || host2Address.TryGetValue(host,out address) == false ) {
                zone2Address.TryGetValue(zone,out address);
            }

            // Name strips ".<service>" from the zone, so zone "Office._ipp._tcp.local" with
            // service "_ipp._tcp.local" gives "Office".
            SOLNOTECMdnsService instance = new SOLNOTECMdnsService() {
                Name        = ( zone.EndsWith($".{service}",StringComparison.OrdinalIgnoreCase) == true ?
                              zone.Substring(0,zone.Length-service.Length-1) :
                              zone ),
                Service     = service,
                Host        = host ?? string.Empty,
                Address     = address ?? string.Empty,
                Port        = port,
            };
            // Without a TXT record the entry keeps its own empty dictionary.
            if ( txt != null ) {
                instance.Txt = txt;
            }

            seenEver.Add(zone);
            results.Add(instance);

            onConsole?.Invoke($"SOLNOTECMdns::EmitResult <instance:{instance}>...");

            // Notify listener (if any) with the resulting instance data...
            try {
                onFound?.Invoke(instance);
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECMdns::EmitResult !!",exception);
            }
        }

        /// <summary>
        /// Reads a DNS name as dot-joined labels, following compression pointers whose low 14 bits
        /// give an offset into the packet; bytes C0 0C point to offset 12. The caller's index moves
        /// past the terminating zero, or, once a pointer was followed, just past that first
        /// two-byte pointer. The 64-step cap ends pointer loops, and a label running past the
        /// packet ends reading with the labels gathered so far.
        /// </summary>
        private static string ReadName(byte[] data,ref int index) {
            List<string>    labels    = new List<string>();
            int             pointer   = index;
            bool            wasFollowed = false;

            // Allow reasonable number of attempts to prevent malformed packet hanging...
            for ( int attempt=0 ; attempt < 64 && pointer < data.Length ; attempt++ ) {
                byte    length = data[pointer];
                if ( length == 0 ) {
                    pointer++;
                    break;
                }
                if ( (length & 0xc0) == 0xc0 ) {    // Compression pointer...
                    if ( pointer+1 >= data.Length ) {
                        break;
                    }
                    if ( wasFollowed == false ) {
                        index = pointer+2;
                    }
                    wasFollowed = true;
                    pointer     = ((length & 0x3f) << 8) | data[pointer+1]; 
                }
                else {
                    if ( pointer+1+length > data.Length ) {
                        break;
                    }

                    labels.Add(Encoding.UTF8.GetString(data,pointer+1,length));
                    pointer += length+1;
                }
            }
            if ( wasFollowed == false ) {
                index = pointer;
            }
            return(string.Join(".",labels));
        }

        /// <summary>
        /// Errors from the second socket are traced only and never reach onException.
        /// </summary>
        private void HandleUdpError(string message,Exception exception) {
            onConsole?.Invoke($"SOLNOTECMdns::HandleUdpError :: {exception.Message}...");
        }

        private bool IsNewZone(string zone) {
            return(!seenEver.Contains(zone));
        }

        /// <summary>
        /// Requires an SRV host so the caller can look up its address; zones without one wait for
        /// the final sweep in Browse.
        /// </summary>
        private bool IsNewCompleteZone(string zone) {
            return(!seenEver.Contains(zone) && zone2Host.ContainsKey(zone));
        }
    }

    /// <summary>
    /// Result record for one found service instance; Txt starts as an empty case-insensitive
    /// dictionary, and ToString leaves out Service and Txt.
    /// </summary>
    public class SOLNOTECMdnsService {
        private string  name;
        private string  service;
        private string  host;
        private string  address;
        private int     port;
        private Dictionary<string,string> txt = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
    
        public SOLNOTECMdnsService() {
        }

        public string Name {
            get {
                return(name);
            }
            set {
                 name = value;
            }
        }

        public string Service {
            get {
                return(service);
            }
            set {
                 service = value;
            }
        }

        public string Host {
            get {
                return(host);
            }
            set {
                 host = value;
            }
        }

        public string Address {
            get {
                return(address);
            }
            set {
                 address = value;
            }
        }

        public int Port {
            get {
                return(port);
            }
            set {
                 port = value;
            }
        }

        public Dictionary<string,string> Txt {
            get {
                return(txt);
            }
            set {
                 txt = value;
            }
        }

        public override string ToString() {
            return($"[name:<{Name}> address:<{Address}> port:<{Port}> host:<{Host}>]");
        }
    }
}
