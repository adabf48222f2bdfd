using System.Net;
using System.Net.Sockets;
using SelmeTro;
using SelmeTro.SysCfg;
using SelmeTro.TermianlEqtInfo;
using Xunit;

namespace SelmeTro.Tests
{
    public class TerminalPageTests
    {
        /// <summary>A contact that plays one 128 kbit/s tune once to one output terminal.</summary>
        static CTrgContactContext OneTuneTrigger(IPAddress grp, int port, string file, int terminalId)
        {
            CTrgContactContext trg = new CTrgContactContext
            {
                PlayMode = TrgPlayMode.SequenceRelease, Vol = 20, GrpIP = grp, GrpPort = port, NetAudioPri = 5
            };
            trg.TuneList.Add(new CAudioFileInfo { Name = file, BitRate = "128kbps" });
            trg.OutTerminalList.Add(new CGrpEqtInfo(terminalId, "T" + terminalId, IPAddress.Loopback, 27270, 1, 0, 0x03));
            return trg;
        }

        [Fact]
        public void ContactTriggerSendsStartFrameToTheGroupBothTunesAsRtpOneAfterTheOtherAndStopFrame()
        {
            using var t = new TestTerminal();
            // As UserLogin sets it up at the program's start (server id 0).
            CSysAutoCtl savedCtl = CommFunction.autoCtl;
            CommFunction.autoCtl = new CSysAutoCtl();
            byte sg = CCommParameter.serverGrpNumber;
            // The trigger's group must lie in 224..238 (CTrgExecute.ExecuteTrgTask); it is the test's own.
            IPAddress grp = IPAddress.Parse("238.255.5.1");
            const int port = 45600;
            string dir = Path.Combine(Path.GetTempPath(), "trg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                byte[] tune1 = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
                byte[] tune2 = Enumerable.Range(0, 2100).Select(i => (byte)(255 - i)).ToArray();
                File.WriteAllBytes(Path.Combine(dir, "a.mp3"), tune1);
                File.WriteAllBytes(Path.Combine(dir, "b.mp3"), tune2);

                // trgCfg[0] as a terminal's status report (group, mode, volume, priority) and
                // GetSpecifyTrgInfo + ParseAudioFile (tunes, output terminals) leave it.
                CTrgContactContext trg = new CTrgContactContext
                {
                    TrgMode = 0, DelayTime = 0, MsgType = 1, PlayMode = TrgPlayMode.SequenceRelease,
                    Vol = 20, GrpIP = grp, GrpPort = port, NetAudioPri = 5
                };
                trg.TuneList.Add(new CAudioFileInfo { Name = Path.Combine(dir, "a.mp3"), BitRate = "128kbps" });
                trg.TuneList.Add(new CAudioFileInfo { Name = Path.Combine(dir, "b.mp3"), BitRate = "128kbps" });
                trg.OutTerminalList.Add(new CGrpEqtInfo(0x0102, "T1", IPAddress.Loopback, 27270, 1, 0, 0x03));
                // TrgActiveProcess names the contact, then CTrgProcess.AddTrgTask (delay <= 2 s)
                // runs it on the page's local address.
                trg.strMac = "00:11:22:33:44:55";
                trg.trgPoint = 1;

                using UdpClient rtp = TestTerminal.Join(new IPEndPoint(grp, port));
                using UdpClient rtcp = TestTerminal.Join(new IPEndPoint(grp, port + 1));
                CTrgExecute exe = new CTrgExecute(trg, IPAddress.Loopback);
                exe.ExecuteTrgTask();
                Thread rtcpThread = exe.trgRtcpThread;
                Assert.True(exe.trgTxThread.Join(20000));
                rtcpThread.Join(5000);

                // 0x5A 0xA5, from server, server group, [7]=1 [8]=0xA0, 1 record, group IP/port/port+1,
                // priority, serverID+port, volume, payload type MP3, then id 0x0102 and its zone.
                byte[] start =
                {
                    0x5A, 0xA5, 0, sg, 0, 0, 0, 1, 0xA0, 1, 0, 238, 255, 5, 1, 0x20, 0xB2, 0x21, 0xB2,
                    0, 0, 0, 0, 0, 0, 5, 0x20, 0xB2, 20, (byte)RtpPayloadType.MP3, 0, 0x02, 0x01, 0x03
                };
                List<byte[]> groupFrames = t.ReceiveAll();
                Assert.Equal(4, groupFrames.Count(f => f.SequenceEqual(start)));

                List<byte[]> packets = TestTerminal.ReadAll(rtp);
                Assert.All(packets, p => Assert.Equal((byte)RtpPayloadType.MP3, p[1]));
                Assert.Equal(tune1.Concat(tune2), packets.SelectMany(p => p.Skip(12)));

                byte[] stop = { 0x5A, 0xA5, 0, sg, 0, 0, 0, 1, 0xA1, 1, 0, 238, 255, 5, 1, 0x20, 0xB2, 0x21, 0xB2, 0, 0, 0, 0, 0, 0, 5, 0x02, 0x01 };
                Assert.Equal(stop, TestTerminal.ReadAll(rtcp).Last());
            }
            finally
            {
                Directory.Delete(dir, true);
                CommFunction.autoCtl = savedCtl;
            }
        }

        [Fact]
        public void ContactTriggerStoppedWhileItsTunePlaysSendsTheStopFrameAndReleasesItsSocket()
        {
            using var t = new TestTerminal();
            CSysAutoCtl savedCtl = CommFunction.autoCtl;
            CommFunction.autoCtl = new CSysAutoCtl();
            IPAddress grp = IPAddress.Parse("238.255.5.2");
            const int port = 45610;
            string file = Path.Combine(Path.GetTempPath(), "trg-" + Guid.NewGuid().ToString("N") + ".mp3");
            // About twelve seconds of audio at 128 kbit/s.
            File.WriteAllBytes(file, new byte[200000]);
            try
            {
                CTrgContactContext trg = OneTuneTrigger(grp, port, file, 0x0102);
                using UdpClient rtcp = TestTerminal.Join(new IPEndPoint(grp, port + 1));
                CTrgExecute exe = new CTrgExecute(trg, IPAddress.Loopback);
                exe.ExecuteTrgTask();
                Thread.Sleep(1500);

                // MainWindow's close stops each running trigger so.
                exe.StopCurRunTask();

                Assert.Null(exe.trgRtp);
                Assert.Equal(0xA1, TestTerminal.ReadAll(rtcp).Last()[8]);
            }
            finally
            {
                File.Delete(file);
                CommFunction.autoCtl = savedCtl;
            }
        }

        [Fact]
        public void ContactTriggerWhoseAdapterAddressIsGoneEndsAndClosesItsSockets()
        {
            using var t = new TestTerminal();
            CSysAutoCtl savedCtl = CommFunction.autoCtl;
            CommFunction.autoCtl = new CSysAutoCtl();
            string file = Path.Combine(Path.GetTempPath(), "trg-" + Guid.NewGuid().ToString("N") + ".mp3");
            File.WriteAllBytes(file, new byte[3000]);
            try
            {
                CTrgContactContext trg = OneTuneTrigger(IPAddress.Parse("238.255.5.4"), 45630, file, 0x0102);
                // The chosen adapter's address, no longer on this machine: both binds fail.
                CTrgExecute exe = new CTrgExecute(trg, IPAddress.Parse("192.0.2.1"));
                exe.ExecuteTrgTask();
                Thread rtcpThread = exe.trgRtcpThread;
                Assert.True(exe.trgTxThread.Join(20000));
                // The RTCP thread may have ended, and let go of itself, before it was read.
                rtcpThread?.Join(5000);

                Assert.Null(exe.trgRtp);
                Assert.Null(exe.trgRtcp);
            }
            finally
            {
                File.Delete(file);
                CommFunction.autoCtl = savedCtl;
            }
        }

        [Fact]
        public void TwoContactsTriggeredTogetherOnOneGroupPortBothStreamTheirTunes()
        {
            using var t = new TestTerminal();
            CSysAutoCtl savedCtl = CommFunction.autoCtl;
            CommFunction.autoCtl = new CSysAutoCtl();
            IPAddress grp = IPAddress.Parse("238.255.5.3");
            const int port = 45620;
            string dir = Path.Combine(Path.GetTempPath(), "trg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using UdpClient rtp = TestTerminal.Join(new IPEndPoint(grp, port));
                List<CTrgExecute> exes = new List<CTrgExecute>();
                for (byte i = 1; i <= 2; i++)
                {
                    string file = Path.Combine(dir, i + ".mp3");
                    File.WriteAllBytes(file, Enumerable.Repeat(i, 3000).ToArray());
                    exes.Add(new CTrgExecute(OneTuneTrigger(grp, port, file, i), IPAddress.Loopback));
                    exes[i - 1].ExecuteTrgTask();
                }
                Assert.All(exes, e => Assert.True(e.trgTxThread.Join(20000)));

                byte[] audio = TestTerminal.ReadAll(rtp).SelectMany(p => p.Skip(12)).ToArray();
                Assert.Equal(3000, audio.Count(b => b == 1));
                Assert.Equal(3000, audio.Count(b => b == 2));
            }
            finally
            {
                Directory.Delete(dir, true);
                CommFunction.autoCtl = savedCtl;
            }
        }
    }
}
