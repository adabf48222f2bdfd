using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelmeTro;
using SelmeTro.SysCfg;
using SelmeTro.TermianlEqtInfo;
using SelmeTro.UserProgramTiming;
using Xunit;

namespace SelmeTro.Tests
{
    public class TimingTests
    {
        [Fact]
        public void FileProgramStreamsItsFilesInPlayOrderThenSendsItsStopFrame()
        {
            using var terminal = new TestTerminal();
            IPEndPoint rtpGroup = new IPEndPoint(IPAddress.Parse("239.255.78.1"), 42100);
            using UdpClient rtpRx = TestTerminal.Join(rtpGroup);
            using UdpClient ctlRx = TestTerminal.Join(new IPEndPoint(rtpGroup.Address, rtpGroup.Port + 1));
            if (CommFunction.autoCtl == null)
            {
                // As UserLogin sets it up at the program's start (the start frame carries its ID).
                CommFunction.autoCtl = new CSysAutoCtl();
            }

            string dir = Path.Combine(Path.GetTempPath(), "timingtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            byte[] first = new byte[1500];
            byte[] second = new byte[700];
            new Random(1).NextBytes(first);
            new Random(2).NextBytes(second);
            File.WriteAllBytes(Path.Combine(dir, "first.mp3"), first);
            File.WriteAllBytes(Path.Combine(dir, "second.wav"), second);

            try
            {
                // A program as TimingView builds it (file source, play the list once) with the
                // song details ParseAudioFile fills in, and one output terminal.
                CUserTimingContext program = new CUserTimingContext();
                program.ProgramName = "timing test";
                program.SIndex = 0;
                program.PlayMode = 1;
                program.ExeMode = 2;
                program.AudioPri = 200;
                program.Vol = 80;
                program.GrpIP = rtpGroup.Address;
                program.GrpPort = rtpGroup.Port;
                program.PlaySongList.Add(new CAudioFileInfo { Name = Path.Combine(dir, "first.mp3"), BitRate = "128kbps", Size = "1500" });
                program.PlaySongList.Add(new CAudioFileInfo { Name = Path.Combine(dir, "second.wav"), BitRate = "128kbps", Size = "700" });
                program.OutTerminalList.Add(new CGrpEqtInfo(0x0102, "t", IPAddress.Loopback, 1000, 0, 0, 0x03));

                // Set up the way ProgramProcess.ProgramStartupDet sets up a due program.
                ManualResetEventSlim stopped = new ManualResetEventSlim();
                TimingProgramPara exe = new TimingProgramPara();
                exe.exeStHandlerMsg += st =>
                {
                    if (st.pesE == ProgramExeStEnum.PROGRAM_STOP)
                        stopped.Set();
                };
                program.UserTimingContextCopye(exe.userTContext);
                exe.programName = program.ProgramName;
                exe.localIP = IPAddress.Loopback;
                exe.runningSt.manualOrAutoProgram = 0;
                // StartUpCurProgramTask checks the lists, reports PROGRAM_RUNNING, sets
                // programRtcpRunFlag and starts UserTimingRtcpThread, which starts the file
                // thread. Its device branch builds a DispatcherTimer, which this runtime cannot
                // load, so the method cannot be compiled here and the test starts that thread
                // itself.
                exe.runningSt.pesE = ProgramExeStEnum.PROGRAM_RUNNING;
                exe.programRtcpRunFlag = true;
                MethodInfo rtcpThread = typeof(TimingProgramPara).GetMethod("UserTimingRtcpThread", BindingFlags.NonPublic | BindingFlags.Instance);
                Thread rtcp = new Thread(() => rtcpThread.Invoke(exe, null));
                rtcp.Start();

                Assert.True(stopped.Wait(15000));
                Assert.True(rtcp.Join(3000));

                // Start frames on the program's group: 4 calls x 2 sends per file, naming the RTP
                // group, its ports, priority, volume, the file's type and the terminal.
                List<byte[]> starts = terminal.ReceiveAll();
                Assert.Equal(16, starts.Count);
                byte[] s = starts[0];
                Assert.Equal(new byte[] { 0x5a, 0xa5, 0, CCommParameter.serverGrpNumber, 0, 0, 4, 4, (byte)eServerCmd.AUDIO_STREAM_STARTUP_MARK, 1, 0, 239, 255, 78, 1, 0x74, 0xa4, 0x75, 0xa4 }, s.Take(19).ToArray());
                Assert.Equal(new byte[] { 200 }, s.Skip(25).Take(1).ToArray());
                Assert.Equal(new byte[] { 80, (byte)RtpPayloadType.MP3, 0, 0x02, 0x01, 0x03 }, s.Skip(28).ToArray());
                Assert.All(starts.Take(8), f => Assert.Equal((byte)RtpPayloadType.MP3, f[29]));
                Assert.All(starts.Skip(8), f => Assert.Equal((byte)RtpPayloadType.WAV, f[29]));

                // RTP on the program's group: both files, in list order, 1024 bytes per packet.
                List<byte[]> rtp = TestTerminal.ReadAll(rtpRx);
                Assert.Equal(new byte[] { 103, 103, 104 }, rtp.Select(p => (byte)(p[1] & 0x7f)).ToArray());
                Assert.Equal(first.Concat(second).ToArray(), rtp.SelectMany(p => p.Skip(12)).ToArray());

                // Control port GrpPort+1: the switch-tune frames after the first file, then the
                // stop frame (sent 4 times) naming the terminal.
                List<byte[]> ctl = TestTerminal.ReadAll(ctlRx);
                Assert.Equal(8, ctl.Count);
                Assert.All(ctl.Take(4), f => Assert.Equal(new byte[] { 0x5a, 0xa5, 4, 9, 0x27, 0x27 }, f.Take(6).ToArray()));
                byte[] stop = ctl[4];
                Assert.Equal(28, stop.Length);
                Assert.Equal(new byte[] { 0x5a, 0xa5, 0, CCommParameter.serverGrpNumber, 0, 0, 4, 4, (byte)eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, 1, 0 }, stop.Take(11).ToArray());
                Assert.Equal(new byte[] { 0x02, 0x01, 0 }, stop.Skip(25).ToArray());
                Assert.All(ctl.Skip(4), f => Assert.Equal(stop, f));

                // A Stop that comes before the control thread reaches its loop has already
                // cleared the flag: the thread ends and no file is streamed.
                exe.programRtcpRunFlag = false;
                Thread stoppedEarly = new Thread(() => rtcpThread.Invoke(exe, null));
                stoppedEarly.Start();
                Assert.True(stoppedEarly.Join(3000));
                Assert.Empty(TestTerminal.ReadAll(rtpRx));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SchedulerCatchesUpOverALateTickButNotOverALongGap()
        {
            TestTerminal.UseLoopbackAdapter();
            // The constructor starts a DispatcherTimer, which this runtime cannot load, so the
            // scheduler is set up as its constructor and field initializers set it up.
            ProgramProcess pp = (ProgramProcess)RuntimeHelpers.GetUninitializedObject(typeof(ProgramProcess));
            foreach (string name in new[] { "exeProgram", "exeProgramBuf", "exeEndProgramBuf", "programPara" })
            {
                FieldInfo f = typeof(ProgramProcess).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                f.SetValue(pp, Activator.CreateInstance(f.FieldType));
            }
            SetField(pp, "TIM_MDF", 1);
            SetField(pp, "MAX_CATCH_UP", 5);
            SetField(pp, "synlock", new object());

            while (DateTime.Now.Millisecond > 500)
                Thread.Sleep(10);
            DateTime now = DateTime.Now;
            // Daily programs: one due 2 s ago (a late tick still starts it), one due 30 min ago.
            foreach (int ago in new[] { 2, 1800 })
            {
                CUserTimingContext c = new CUserTimingContext();
                c.ProgramName = "due " + ago;
                c.ExeMode = 1;
                c.StrStartupTime = now.AddSeconds(-ago).ToString("HH:mm:ss");
                pp.exeProgram.Add(c);
            }

            // The last tick was an hour ago: only the current second is checked.
            SetField(pp, "lastTimes", (int)(now.AddSeconds(1 - 3600).TimeOfDay.TotalSeconds));
            pp.ProgramStartupDet(null, EventArgs.Empty);
            Assert.Empty(pp.programPara);

            // The last tick was 4 s ago: the program due 2 s ago starts. Its start needs WPF, so
            // it is seen in programPara, which gets it before it starts.
            SetField(pp, "lastTimes", (int)(now.AddSeconds(1 - 4).TimeOfDay.TotalSeconds));
            Assert.ThrowsAny<Exception>(() => pp.ProgramStartupDet(null, EventArgs.Empty));
            Assert.Equal(new[] { "due 2" }, pp.programPara.Select(p => p.programName));
        }

        static void SetField(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }
    }
}
