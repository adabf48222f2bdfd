using System.Net;
using System.Net.Sockets;
using SelmeTro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeTro.Tests
{
    /// <summary>
    /// A terminal of the test's own: it joins a multicast group on 127.0.0.1 and reads what the
    /// program sends there. It also points the program's group socket at that group, on loopback.
    /// Runs only inside the test run's network namespace (test.sh).
    /// </summary>
    public sealed class TestTerminal : IDisposable
    {
        static int nextGroup = 1;
        public readonly IPEndPoint Group;
        readonly UdpClient rx;

        public TestTerminal(bool pointProgramAtIt = true)
        {
            Group = new IPEndPoint(IPAddress.Parse("239.255.77." + nextGroup++), 41000 + nextGroup);
            rx = Join(Group);
            if (pointProgramAtIt)
            {
                UseLoopbackAdapter();
                CCommParameter.grpEP = Group;
                CCommParameter.gGrpFullDuplex = Sender();
            }
        }

        /// <summary>
        /// A socket that joins a group on loopback and reads from it. It binds the group address
        /// itself, not the wildcard: the program binds its RTP sockets to adapter:port, and Linux
        /// refuses that next to a wildcard socket on the same port that does not reuse addresses.
        /// </summary>
        public static UdpClient Join(IPEndPoint group)
        {
            UdpClient c = new UdpClient(group);
            c.JoinMulticastGroup(group.Address, IPAddress.Loopback);
            c.Client.ReceiveTimeout = 3000;
            return c;
        }

        /// <summary>A sending socket on loopback, as the program's group socket is on its adapter.</summary>
        public static UdpClient Sender()
        {
            UdpClient s = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            s.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            s.MulticastLoopback = true;
            return s;
        }

        /// <summary>The program's chosen adapter is 127.0.0.1.</summary>
        public static void UseLoopbackAdapter()
        {
            CCommParameter.netPar.netCard.adapterInformation.Clear();
            CCommParameter.netPar.netCard.adapterInformation.Add(new CAdapInfo { ip = "127.0.0.1", mask = "255.0.0.0" });
            CCommParameter.netPar.chooseAdatpter = 0;
        }

        public byte[] Receive()
        {
            IPEndPoint from = null;
            return rx.Receive(ref from);
        }

        /// <summary>Every frame that arrives until none comes for the given time.</summary>
        public List<byte[]> ReceiveAll(int quietMs = 500)
        {
            List<byte[]> frames = ReadAll(rx, quietMs);
            rx.Client.ReceiveTimeout = 3000;
            return frames;
        }

        /// <summary>Every frame that arrives on a socket until none comes for the given time.</summary>
        public static List<byte[]> ReadAll(UdpClient c, int quietMs = 500)
        {
            List<byte[]> frames = new List<byte[]>();
            IPEndPoint from = null;
            c.Client.ReceiveTimeout = quietMs;
            try
            {
                while (true)
                {
                    frames.Add(c.Receive(ref from));
                }
            }
            catch (SocketException)
            {
            }
            return frames;
        }

        public void Dispose()
        {
            rx.Dispose();
        }
    }
}
