using System.Net;
using SelmeTro;
using SelmeTro.SysCfg;
using SelmeTro.TermianlEqtInfo;
using Xunit;

namespace SelmeTro.Tests
{
    public class TerminalRulesTests
    {
        [Fact]
        public void ContactTriggerRoundsTheKilobytesPerSecondUpForTheBurstDelay()
        {
            using var t = new TestTerminal();
            CSysAutoCtl savedCtl = CommFunction.autoCtl;
            CommFunction.autoCtl = new CSysAutoCtl();
            string dir = Path.Combine(Path.GetTempPath(), "trg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The file's content is irrelevant; only its size and bit rate feed the delay.
                File.WriteAllBytes(Path.Combine(dir, "a.mp3"), new byte[1500]);
                // TrgMode bit 1: no STC first. 100 kbit/s is 12500 B/s, so 13 KB/s once rounded
                // up, and 16384 / 13 = 1260 ms after each burst.
                CTrgContactContext trg = new CTrgContactContext
                {
                    TrgMode = 2, MsgType = 1, PlayMode = TrgPlayMode.SequenceRelease, Vol = 20,
                    GrpIP = IPAddress.Parse("238.255.5.2"), GrpPort = 45610, NetAudioPri = 5
                };
                trg.TuneList.Add(new CAudioFileInfo { Name = Path.Combine(dir, "a.mp3"), BitRate = "100kbps" });
                trg.OutTerminalList.Add(new CGrpEqtInfo(0x0102, "T1", IPAddress.Loopback, 27270, 1, 0, 0x03));

                CTrgExecute exe = new CTrgExecute(trg, IPAddress.Loopback);
                exe.ExecuteTrgTask();
                Thread rtcpThread = exe.trgRtcpThread;
                Assert.True(exe.trgTxThread.Join(20000));
                // The delay is read only after both threads have run; this join result is not
                // asserted.
                rtcpThread.Join(5000);

                // 16384 / 13 = 1260.3, truncated to 1260. Without rounding up, 16384 / 12 would
                // give 1365.
                Assert.Equal(1260, exe.trg_eatch_pkt_delay_time);
            }
            finally
            {
                Directory.Delete(dir, true);
                CommFunction.autoCtl = savedCtl;
            }
        }
    }
}
