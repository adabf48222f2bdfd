/*
 * Runs a small DHCP server for terminals: Start binds a UDP socket and starts a background thread
 * that receives each datagram, hands it to ProcessPacket and sends back whatever reply it builds.
 * ProcessPacket checks the BOOTP header and magic cookie and parses the options. Under leaseLock
 * it drops expired leases, then either offers an address chosen by SelectAddress or acknowledges a
 * request, keeping leases in a dictionary keyed by MAC. BuildReply assembles the BOOTREPLY with a
 * fixed option set, padded to at least 300 bytes. Acknowledgements bump LeaseVersion for pollers;
 * Stop closes the socket to end the thread and keeps the leases for a later Start.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SelmeTro.SelmeTroDHCP
{
    /// <summary>
    /// DHCP租约（一个终端分配到的地址）
    /// </summary>
    internal class CDhcpLease
    {
        /// <summary>
        /// 客户端MAC，12位大写十六进制，如 "465444010203"
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// Compared throughout the server as a big-endian uint through AddrToUint.
        /// </summary>
        public IPAddress IpAddress { get; set; }
        /// <summary>
        /// 到期时间；只OFFER未ACK的地址短时保留
        /// </summary>
        public DateTime Expires { get; set; }
        /// <summary>
        /// true: 已ACK；false: 只发了OFFER
        /// </summary>
        public bool Bound { get; set; }
    }

    /// <summary>
    /// 内置DHCP服务器：给终端分配地址（RFC 2131/2132）。
    /// It listens on UDP port 67 of BindAddress (the adapter address by default), answers
    /// DISCOVER with OFFER and REQUEST with ACK from the pool StartAddress .. x.x.x.254; a MAC
    /// keeps its address while its lease lasts. Other messages, and REQUESTs it cannot
    /// acknowledge, get no answer. Options sent: 53 message type, 54 server id, 51 lease time,
    /// 1 subnet mask, 3 router, 6 DNS (when set). Replies go to a client that already has an
    /// address (ciaddr) directly, and otherwise by broadcast to port 68.
    /// Usage: new CDhcpServer(adapterIp, startIp) { SubnetMask = .., ... }; Start(); ...
    /// Stop(). LeaseVersion counts each address acknowledged, so a timer can poll it.
    /// </summary>
    public class CDhcpServer : IDisposable
    {
        #region DHCP常量
        private const int DHCP_SERVER_PORT = 67;
        private const int DHCP_CLIENT_PORT = 68;

        private const byte BOOTREQUEST = 1;
        private const byte BOOTREPLY = 2;
        /// <summary>
        /// Written and compared as a big-endian uint at offset 236, so on the wire it is the byte
        /// sequence 99, 130, 83, 99.
        /// </summary>
        private const uint DHCP_MAGIC_COOKIE = 0x63825363;

        private const byte DHCPDISCOVER = 1;
        private const byte DHCPOFFER = 2;
        private const byte DHCPREQUEST = 3;
        private const byte DHCPACK = 5;

        private const byte OPT_PAD = 0;
        private const byte OPT_SUBNET_MASK = 1;
        private const byte OPT_ROUTER = 3;
        private const byte OPT_DNS = 6;
        private const byte OPT_REQUESTED_IP = 50;
        private const byte OPT_LEASE_TIME = 51;
        private const byte OPT_MESSAGE_TYPE = 53;
        private const byte OPT_SERVER_ID = 54;
        private const byte OPT_END = 255;

        /// <summary>
        /// BOOTP固定部分长度（到magic cookie之前）
        /// </summary>
        private const int BOOTP_FIXED_LEN = 236;
        /// <summary>
        /// 回复包最小长度（BOOTP要求300字节）
        /// </summary>
        private const int BOOTP_MIN_LEN = 300;
        /// <summary>
        /// 租期（秒）：一天
        /// </summary>
        private const uint LEASE_SECONDS = 86400;
        /// <summary>
        /// OFFER后等待REQUEST的保留时间（秒）
        /// </summary>
        private const int OFFER_HOLD_SECONDS = 60;
        #endregion

        /// <summary>
        /// ProcessPacket holds this across expiry cleanup, address selection and the lease update,
        /// so each message sees and leaves a consistent table.
        /// </summary>
        private readonly object leaseLock = new object();
        /// <summary>
        /// MAC -> 租约
        /// </summary>
        private readonly Dictionary<string, CDhcpLease> leases = new Dictionary<string, CDhcpLease>();

        /// <summary>
        /// Set by Start and cleared by Stop; ReceiveThread works on its own copy taken at thread
        /// start, and Stop closing that instance is what ends a blocking Receive.
        /// </summary>
        private UdpClient udpServer = null;
        private Thread rxThread = null;
        /// <summary>
        /// volatile because Stop, on another thread, clears it while ReceiveThread loops on it.
        /// </summary>
        private volatile bool runFlag = false;
        /// <summary>
        /// Incremented with Interlocked on the receive thread and read through VolatileRead in
        /// LeaseVersion.
        /// </summary>
        private int leaseVersion = 0;

        /// <summary>
        /// 服务器地址（网卡地址），作为选项54发送；也是默认的绑定地址
        /// </summary>
        public IPAddress ServerAddress { get; private set; }
        /// <summary>
        /// 地址池起始地址
        /// </summary>
        public IPAddress StartAddress { get; private set; }
        /// <summary>
        /// 地址池大小
        /// </summary>
        public int PoolSize { get; private set; }

        /// <summary>
        /// 绑定地址，默认等于ServerAddress（"0.0.0.0" 表示所有网卡）
        /// </summary>
        public IPAddress BindAddress { get; set; }
        /// <summary>
        /// 子网掩码（选项1），默认 255.255.255.0
        /// </summary>
        public IPAddress SubnetMask { get; set; }
        /// <summary>
        /// 网关（选项3），默认为服务器地址；null 不发送
        /// </summary>
        public IPAddress Router { get; set; }
        /// <summary>
        /// DNS（选项6），null 不发送
        /// </summary>
        public IPAddress Dns { get; set; }
        /// <summary>
        /// 服务器名称，写入BOOTP sname字段（最多63字节）；null 不写
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 只服务MAC以此大写十六进制前缀开头的客户端（如 "465444"）；null或空表示全部
        /// </summary>
        public string ClientMacFilter { get; set; }
        /// <summary>
        /// 服务器/客户端端口（默认67/68）
        /// </summary>
        public int ServerPort { get; set; }
        public int ClientPort { get; set; }
        /// <summary>
        /// 广播回复的目的地址，默认 255.255.255.255
        /// </summary>
        public IPAddress BroadcastAddress { get; set; }

        /// <summary>
        /// 正在运行
        /// </summary>
        public bool IsRunning
        {
            get { return runFlag; }
        }

        /// <summary>
        /// Start失败时的异常
        /// </summary>
        public Exception LastError { get; private set; }

        /// <summary>
        /// 每次ACK加1，刷新定时器比较此值判断是否要刷新
        /// </summary>
        public int LeaseVersion
        {
            get { return Thread.VolatileRead(ref leaseVersion); }
        }


        /// <summary>
        /// 创建DHCP服务器
        /// </summary>
        /// <param name="serverAdapterIp">本机网卡地址（服务器标识及绑定地址）</param>
        /// <param name="startAddress">地址池起始地址；地址池到本网段（按掩码255.255.255.0）的 .254 为止</param>
        public CDhcpServer(IPAddress serverAdapterIp, IPAddress startAddress)
        {
            if (serverAdapterIp == null || serverAdapterIp.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("IPv4 server address required", "serverAdapterIp");
            }
            if (startAddress == null || startAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("IPv4 start address required", "startAddress");
            }

            ServerAddress = serverAdapterIp;
            StartAddress = startAddress;
            // The pool runs from the start address's last octet to .254 whatever SubnetMask says:
            // a start of .100 gives 254 - 100 + 1 = 155 addresses; a last octet of 255 would give
            // 0, and Math.Max keeps it at 1.
            PoolSize = Math.Max(254 - startAddress.GetAddressBytes()[3] + 1, 1);

            // BindAddress and ServerPort are read only when Start binds; SubnetMask, Router, Dns,
            // ClientPort and the other settings are read on every message, so setters after Start
            // affect later replies.
            BindAddress = serverAdapterIp;
            SubnetMask = IPAddress.Parse("255.255.255.0");
            Router = serverAdapterIp;
            Dns = null;
            ServerPort = DHCP_SERVER_PORT;
            ClientPort = DHCP_CLIENT_PORT;
            BroadcastAddress = IPAddress.Broadcast;
        }

        #region 启动/停止
        /// <summary>
        /// 打开UDP端口并启动服务线程；端口打不开时返回false（LastError保存原因）
        /// </summary>
        public bool Start()
        {
            // A second Start while running keeps the existing socket and thread and reports
            // success.
            if (runFlag)
            {
                return true;
            }
            LastError = null;
            try
            {
                // No ReuseAddress: if another DHCP server already holds the port, Start fails
                // instead of sharing it.
                UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
                udp.EnableBroadcast = true;
                // A null BindAddress falls back to ServerAddress; any failure here lands in
                // LastError and Start returns false with runFlag still false.
                udp.Client.Bind(new IPEndPoint(BindAddress ?? ServerAddress, ServerPort));
                udpServer = udp;
            }
            catch (Exception ex)
            {
                LastError = ex;
                return false;
            }

            // runFlag must be set before the thread starts, otherwise ReceiveThread's loop
            // condition is false on entry and the thread exits at once.
            runFlag = true;
            rxThread = new Thread(ReceiveThread);
            rxThread.IsBackground = true;
            rxThread.Name = "DHCP server";
            rxThread.Start();
            return true;
        }

        /// <summary>
        /// 停止服务（关闭端口，等待服务线程结束）；租约保留，再次Start后继续使用
        /// </summary>
        public void Stop()
        {
            // Clearing runFlag first makes ReceiveThread treat the exception from the closed
            // socket as shutdown rather than a passing error.
            runFlag = false;
            UdpClient udp = udpServer;
            udpServer = null;
            if (udp != null)
            {
                try
                {
                    udp.Close();
                }
                catch
                {
                }
            }
            Thread t = rxThread;
            rxThread = null;
            // No join when Stop runs on the receive thread itself, which would wait on itself;
            // otherwise the wait is bounded to 2 seconds.
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join(2000);
            }
        }

        public void Dispose()
        {
            Stop();
        }
        #endregion

        #region 租约

        /// <summary>
        /// Called at the start of each processed message, so expiry is applied lazily rather than
        /// by a timer; unacknowledged offers and bound leases past Expires alike are dropped. Keys
        /// are gathered first because a Dictionary cannot be changed while it is enumerated.
        /// </summary>
        private void RemoveExpired()
        {
            DateTime now = DateTime.Now;
            List<string> old = new List<string>();
            foreach (KeyValuePair<string, CDhcpLease> kv in leases)
            {
                if (kv.Value.Expires <= now)
                {
                    old.Add(kv.Key);
                }
            }
            foreach (string k in old)
            {
                leases.Remove(k);
            }
        }

        private bool InPool(uint addr)
        {
            uint start = AddrToUint(StartAddress);
            return addr >= start && addr < start + (uint)PoolSize && IsUsableAddress(addr);
        }

        /// <summary>
        /// 排除服务器自己、网段地址和广播地址
        /// </summary>
        private bool IsUsableAddress(uint addr)
        {
            // The server's own address is never handed out even when it falls inside the pool.
            if (addr == AddrToUint(ServerAddress))
            {
                return false;
            }
            uint mask = AddrToUint(SubnetMask);
            if (mask != 0xFFFFFFFF && mask != 0xFFFFFFFE)
            {
                uint host = addr & ~mask;
                if (host == 0 || host == ~mask)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Linear scan of every lease, offered or bound, so an address held for another MAC's
        /// pending OFFER counts as taken; exceptMac lets a client keep or re-request its own
        /// address.
        /// </summary>
        private bool AddressTaken(uint addr, string exceptMac)
        {
            foreach (CDhcpLease l in leases.Values)
            {
                if (l.MacAddress != exceptMac && AddrToUint(l.IpAddress) == addr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 为MAC选地址：已有租约 > 客户端要求的地址 > 池中第一个空闲地址；没有空闲返回0
        /// </summary>
        private uint SelectAddress(string mac, uint requested)
        {
            // An existing lease wins even over a different requested address, so a MAC keeps its
            // address as long as its lease lives.
            CDhcpLease cur;
            if (leases.TryGetValue(mac, out cur))
            {
                return AddrToUint(cur.IpAddress);
            }
            if (requested != 0 && InPool(requested) && !AddressTaken(requested, mac))
            {
                return requested;
            }
            // First fit from the start address upward: at most PoolSize probes, each one a scan of
            // all leases.
            uint start = AddrToUint(StartAddress);
            for (uint i = 0; i < (uint)PoolSize; i++)
            {
                uint a = start + i;
                if (IsUsableAddress(a) && !AddressTaken(a, mac))
                {
                    return a;
                }
            }
            return 0;
        }
        #endregion

        #region 收发
        private void ReceiveThread()
        {
            // Copied once so Stop nulling the field does not change this loop; closing this same
            // instance is what breaks Receive.
            UdpClient udp = udpServer;
            while (runFlag && udp != null)
            {
                try
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] rx = udp.Receive(ref remote);
                    byte[] reply;
                    IPEndPoint dest;
                    CDhcpLease changed;
                    bool answer = ProcessPacket(rx, out reply, out dest, out changed);
                    // The lease is counted before the reply goes out, so a terminal that has its
                    // ACK is already in LeaseVersion.
                    if (changed != null)
                    {
                        Interlocked.Increment(ref leaseVersion);
                    }
                    if (answer)
                    {
                        // A failing send drops only this reply; the catch blocks below keep the
                        // loop going while runFlag is set.
                        udp.Send(reply, reply.Length, dest);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Receive or Send on the socket that Stop has closed.
                    break;
                }
                catch (SocketException)
                {
                    // Closed by Stop, or an ICMP error from an earlier send: go on while running.
                    if (!runFlag)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // A malformed packet must not stop the server.
                }
            }
        }

        /// <summary>
        /// 处理一个DHCP请求包。
        /// Returns true with the reply and where to send it; 'changed' is the lease that was
        /// acknowledged (null if none).
        /// </summary>
        private bool ProcessPacket(byte[] rx, out byte[] reply, out IPEndPoint dest, out CDhcpLease changed)
        {
            reply = null;
            dest = null;
            changed = null;

            // Needs at least the 236-byte fixed part plus the 4-byte cookie, and only op 1
            // (BOOTREQUEST) is handled, so replies from other servers on the segment are ignored.
            if (rx == null || rx.Length < BOOTP_FIXED_LEN + 4 || rx[0] != BOOTREQUEST)
            {
                return false;
            }
            // htype 1 (Ethernet), hlen 6
            if (rx[1] != 1 || rx[2] != 6)
            {
                return false;
            }
            if (ReadUInt32(rx, BOOTP_FIXED_LEN) != DHCP_MAGIC_COOKIE)
            {
                return false;
            }

            // Options start right after the cookie, at offset 240.
            Dictionary<byte, byte[]> options = ParseOptions(rx, BOOTP_FIXED_LEN + 4);
            byte[] typeOpt;
            if (!options.TryGetValue(OPT_MESSAGE_TYPE, out typeOpt) || typeOpt.Length < 1)
            {
                return false;
            }
            byte msgType = typeOpt[0];

            // chaddr begins at offset 28; its first 6 bytes become the 12-character uppercase hex
            // key for leases and the filter, e.g. bytes 00 1A 2B 3C 4D 5E give "001A2B3C4D5E".
            string mac = MacToString(rx, 28);
            // The prefix match is ordinal, so the filter has to be uppercase hex to match
            // MacToString's output.
            if (!string.IsNullOrEmpty(ClientMacFilter) && !mac.StartsWith(ClientMacFilter, StringComparison.Ordinal))
            {
                return false;
            }

            // ciaddr at offset 12 is non-zero when the client already uses an address, as in a
            // renewal; it serves as the fallback requested address and picks a unicast
            // destination.
            uint ciaddr = ReadUInt32(rx, 12);

            uint requested = 0;
            byte[] opt;
            // Options 50 and 54 are taken only when exactly 4 bytes long; otherwise their value
            // stays 0, meaning absent.
            if (options.TryGetValue(OPT_REQUESTED_IP, out opt) && opt.Length == 4)
            {
                requested = ReadUInt32(opt, 0);
            }
            uint serverId = 0;
            if (options.TryGetValue(OPT_SERVER_ID, out opt) && opt.Length == 4)
            {
                serverId = ReadUInt32(opt, 0);
            }

            byte replyType;
            uint yiaddr = 0;

            lock (leaseLock)
            {
                // Expiry runs before the lookup, so an expired lease is handled exactly like no
                // lease.
                RemoveExpired();
                CDhcpLease lease;
                leases.TryGetValue(mac, out lease);

                switch (msgType)
                {
                    case DHCPDISCOVER:
                        yiaddr = SelectAddress(mac, requested);
                        if (yiaddr == 0)
                        {
                            return false;   //地址池已满
                        }
                        // A MAC with a bound lease keeps its Bound flag and one-day expiry on a
                        // new DISCOVER; only unbound entries get the 60-second hold renewed.
                        if (lease == null)
                        {
                            lease = new CDhcpLease();
                            lease.MacAddress = mac;
                            lease.Bound = false;
                            leases[mac] = lease;
                        }
                        lease.IpAddress = UintToAddr(yiaddr);
                        if (!lease.Bound)
                        {
                            lease.Expires = DateTime.Now.AddSeconds(OFFER_HOLD_SECONDS);
                        }
                        replyType = DHCPOFFER;
                        break;

                    case DHCPREQUEST:
                        // serverId 0 means option 54 is absent, as in renewal REQUESTs, and such
                        // requests are accepted.
                        if (serverId != 0 && serverId != AddrToUint(ServerAddress))
                        {
                            // The client took another server's offer.
                            return false;
                        }
                        // Option 50 takes precedence over ciaddr; a REQUEST with neither names no
                        // address and is ignored.
                        uint want = requested != 0 ? requested : ciaddr;
                        if (want == 0)
                        {
                            return false;
                        }
                        bool ok;
                        // With a lease, only its own address is acknowledged, e.g. a lease at .100
                        // and a request for .101 gets no answer; without one, any free, usable
                        // pool address is accepted.
                        if (lease != null)
                        {
                            ok = AddrToUint(lease.IpAddress) == want;
                        }
                        else
                        {
                            ok = InPool(want) && !AddressTaken(want, mac);
                        }
                        if (!ok)
                        {
                            // Not this MAC's address, or not a free one of the pool: no answer.
                            return false;
                        }
                        if (lease == null)
                        {
                            lease = new CDhcpLease();
                            lease.MacAddress = mac;
                            leases[mac] = lease;
                        }
                        lease.IpAddress = UintToAddr(want);
                        lease.Bound = true;
                        // The ACK makes the entry bound and gives it the full one-day lease in
                        // place of the 60-second offer hold.
                        lease.Expires = DateTime.Now.AddSeconds(LEASE_SECONDS);
                        yiaddr = want;
                        replyType = DHCPACK;
                        changed = lease;
                        break;

                    default:
                        return false;
                }
            }

            // Built outside the lock; it reads only the received packet and the configuration
            // properties.
            reply = BuildReply(rx, replyType, yiaddr);

            // 回复目的地 (RFC 2131 4.1)
            if (ciaddr != 0)
            {
                // A client that already has an address gets a unicast reply to that address on
                // ClientPort.
                dest = new IPEndPoint(UintToAddr(ciaddr), ClientPort);
            }
            else
            {
                // Without ARP control the new address cannot be reached yet, so OFFER/ACK go by
                // broadcast whether or not the client set the broadcast flag.
                dest = new IPEndPoint(BroadcastAddress, ClientPort);
            }
            return true;
        }

        /// <summary>
        /// 生成回复包
        /// </summary>
        private byte[] BuildReply(byte[] rx, byte replyType, uint yiaddr)
        {
            // Options go out in a fixed order, and every reply, OFFER or ACK, states the one-day
            // lease time even though an unbound offer is only held for 60 seconds.
            List<byte> opts = new List<byte>();
            AddOption(opts, OPT_MESSAGE_TYPE, new byte[] { replyType });
            AddOption(opts, OPT_SERVER_ID, ServerAddress.GetAddressBytes());
            AddOption(opts, OPT_LEASE_TIME, UInt32Bytes(LEASE_SECONDS));
            AddOption(opts, OPT_SUBNET_MASK, SubnetMask.GetAddressBytes());
            if (Router != null)
            {
                AddOption(opts, OPT_ROUTER, Router.GetAddressBytes());
            }
            if (Dns != null)
            {
                AddOption(opts, OPT_DNS, Dns.GetAddressBytes());
            }
            opts.Add(OPT_END);

            // Example: with router and DNS the options take 3 + 6 + 6 + 6 + 6 + 6 = 33 bytes plus
            // END = 34, giving 236 + 4 + 34 = 274, so the reply is padded with zeros to 300.
            int len = Math.Max(BOOTP_FIXED_LEN + 4 + opts.Count, BOOTP_MIN_LEN);
            byte[] tx = new byte[len];
            tx[0] = BOOTREPLY;
            tx[1] = rx[1];                                  //htype
            tx[2] = rx[2];                                  //hlen
            tx[3] = 0;                                      //hops
            // xid is echoed so the client can match the reply to its request; flags are echoed
            // too, and ciaddr is left 0.
            Array.Copy(rx, 4, tx, 4, 4);                    //xid
            // secs = 0
            tx[10] = rx[10];                                //flags
            tx[11] = rx[11];
            WriteUInt32(tx, 16, yiaddr);                    //yiaddr
            Array.Copy(ServerAddress.GetAddressBytes(), 0, tx, 20, 4);   //siaddr
            // The whole 16-byte chaddr is copied back, not only the 6 bytes used as the lease key.
            Array.Copy(rx, 28, tx, 28, 16);                 //chaddr
            if (!string.IsNullOrEmpty(ServerName))
            {
                byte[] sname = Encoding.ASCII.GetBytes(ServerName);
                // sname is a 64-byte field; copying at most 63 bytes leaves the zeroed last byte
                // as its terminator.
                Array.Copy(sname, 0, tx, 44, Math.Min(sname.Length, 63));
            }
            WriteUInt32(tx, BOOTP_FIXED_LEN, DHCP_MAGIC_COOKIE);
            // Everything after END stays zero and serves as padding up to the minimum length.
            opts.CopyTo(tx, BOOTP_FIXED_LEN + 4);
            return tx;
        }

        private static void AddOption(List<byte> opts, byte code, byte[] data)
        {
            opts.Add(code);
            // The length is one byte, so data must be at most 255 bytes; every caller here passes
            // 1 or 4.
            opts.Add((byte)data.Length);
            opts.AddRange(data);
        }

        /// <summary>
        /// 解析选项区（不处理选项52的file/sname重载，终端不使用）
        /// </summary>
        private static Dictionary<byte, byte[]> ParseOptions(byte[] buf, int offset)
        {
            // Parsing stops at END, at a missing length byte or at an option that would run past
            // the buffer, keeping what was read so far; PAD bytes are skipped with no length byte.
            Dictionary<byte, byte[]> opts = new Dictionary<byte, byte[]>();
            int i = offset;
            while (i < buf.Length)
            {
                byte code = buf[i++];
                if (code == OPT_PAD)
                {
                    continue;
                }
                if (code == OPT_END || i >= buf.Length)
                {
                    break;
                }
                int len = buf[i++];
                if (i + len > buf.Length)
                {
                    break;
                }
                byte[] data = new byte[len];
                Array.Copy(buf, i, data, 0, len);
                // When a code repeats, its first occurrence wins.
                if (!opts.ContainsKey(code))
                {
                    opts[code] = data;
                }
                i += len;
            }
            return opts;
        }
        #endregion

        #region 工具函数
        private static string MacToString(byte[] buf, int offset)
        {
            StringBuilder sb = new StringBuilder(12);
            for (int i = 0; i < 6; i++)
            {
                sb.Append(buf[offset + i].ToString("X2"));
            }
            return sb.ToString();
        }

        private static uint ReadUInt32(byte[] buf, int offset)
        {
            return ((uint)buf[offset] << 24) | ((uint)buf[offset + 1] << 16) | ((uint)buf[offset + 2] << 8) | buf[offset + 3];
        }

        private static void WriteUInt32(byte[] buf, int offset, uint v)
        {
            buf[offset] = (byte)(v >> 24);
            buf[offset + 1] = (byte)(v >> 16);
            buf[offset + 2] = (byte)(v >> 8);
            buf[offset + 3] = (byte)v;
        }

        private static byte[] UInt32Bytes(uint v)
        {
            byte[] b = new byte[4];
            WriteUInt32(b, 0, v);
            return b;
        }

        private static uint AddrToUint(IPAddress ip)
        {
            // Reads the first four address bytes, so it fits IPv4 addresses; the constructor
            // rejects other families for ServerAddress and StartAddress.
            return ReadUInt32(ip.GetAddressBytes(), 0);
        }

        private static IPAddress UintToAddr(uint v)
        {
            return new IPAddress(UInt32Bytes(v));
        }
        #endregion
    }
}
