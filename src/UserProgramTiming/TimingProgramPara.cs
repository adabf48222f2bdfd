/*
 * Runs one scheduled broadcast task: it checks the task's audio source, then streams either local
 * MP3/WAV files or live captured sound as RTP packets to a multicast group, and sends start,
 * switch and stop control packets for the listed terminals. StartUpCurProgramTask validates the
 * source and starts a control thread; that thread opens a socket on the group port plus one and
 * then starts the sending thread, which is the file loop for source 0 or the capture setup for
 * other sources. For capture, the sound library's DataAvailable callback cuts the stream into
 * fixed-size packets using alternating buffers, and a 2-second timer stops the task after ten
 * ticks with no data. Stop sends the stop command, clears the two run flags that end the loops,
 * joins the sending thread and closes the sending socket. The sequence number and RTP timestamp
 * fields are shared by both sending paths and are only reset in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SelmeTro.Media;
using SelmeTro.UserProgramTiming;
using SelmeTro.WavToMp3;
using CSCore;
namespace SelmeTro.UserProgramTiming
{
    /// <summary>
    /// 用户定时任务执行结构体
    /// </summary>
    /// 
    public class TimingProgramPara
    {
        /// <summary>
        /// Sending socket for the audio stream and for the stop and switch packets; created by the
        /// file loop or the capture setup, and closed by the file loop's finish path, by the
        /// capture callback on error, or by Stop.
        /// </summary>
        public UdpClient timeTxRtp = null;
        /// <summary>
        /// Status object passed to exeStHandlerMsg on every change; the same instance is reused for
        /// the whole lifetime of this object.
        /// </summary>
        public CTimingProgramExeSt runningSt = null;
        /// <summary>
        /// Task settings: source kind in SIndex (0 files, 1 capture device, other values loopback
        /// of an output device), group address and port, terminals, play list and play mode.
        /// </summary>
        public CUserTimingContext userTContext = null;
        private CAudioCapRec audioCap { get; set; }//声音采样设备属性
        /// <summary>
        /// Position in PlaySongList of the tune being streamed; moved by TimeGetPlayControl between
        /// tunes.
        /// </summary>
        public int TuneIndex = 0;
        public Thread programTxThread = null;
        /// <summary>
        /// Local interface used for every bind and multicast join; must be set before
        /// StartUpCurProgramTask is called.
        /// </summary>
        public IPAddress localIP = null;
        /// <summary>
        /// Control socket owned by the RTCP thread, bound to the group port plus one.
        /// </summary>
        public UdpClient timeRtcp = null;
        /// <summary>
        /// While true the RTCP thread keeps polling; the file loop's finish path and Stop clear it.
        /// </summary>
        public bool programRtcpRunFlag;
        /// <summary>
        /// Milliseconds slept between packet batches in the file loop, derived from the tune's
        /// bitrate.
        /// </summary>
        public int eatch_pkt_delayTime;
        public Thread programRtcpThread = null;
        public byte[] rtcpRxBuf;
        /// <summary>
        /// Payload bytes read from a file for each RTP packet.
        /// </summary>
        private readonly int file_pkt_len = 1024;
        /// <summary>
        /// Milliseconds waited after the startup commands before the first audio packet.
        /// </summary>
        public readonly int eqtch_fpkt_delay_const = 900;
        public IPEndPoint tRtpEndPoint = null;
        public IPEndPoint tRtcpEndPoint = null;
        /// <summary>
        /// Cleared by Stop or by the finish path, so the file loop ends after its current batch.
        /// </summary>
        private bool rtpPPRunningFlag = false;     //Rtp发送线程运行标记
        public string programName = null;
        /// <summary>
        /// Advanced by 160 per packet in both sending paths; kept across tunes and task runs.
        /// </summary>
        private int rtpTimestamp = 0;
        public event ProgramExeStHandlerMsg exeStHandlerMsg = null;//定时任务状态消息代理相应事件
        /// <summary>
        /// Starts at 100 and rises by one per packet sent; kept across tunes and task runs.
        /// </summary>
        private int sqn = 100;    //rtp包序号
        /// <summary>
        /// Set when capture starts so the first completed packet goes through takePcmPacket and is
        /// copied into reissueBagBuf.
        /// </summary>
        private bool writeHeadFlag = false;
        /// <summary>
        /// Sent in the startup and switch packets: MP3 or WAV per tune, PCMA for capture.
        /// </summary>
        public RtpPayloadType audio_type;
        public int dymic_ctn;
        public CSampleFormat sampleFmt = null;
        /// <summary>
        /// ctn, len and ptr hold the capture callback's state: bytes copied to complete a packet,
        /// the last read count, and bytes already in the buffer being filled.
        /// </summary>
        private int ctn = 0;
        private int len = 0;
        private int ptr = 0;
        /// <summary>
        /// 0 means samepleBuf1 is being filled, 1 means samepleBuf2.
        /// </summary>
        private int which_buf = 0;
        /// <summary>
        /// Buffers of samplePktLen bytes each, allocated in UserTimingExecuteCapThread; the third
        /// holds an extra full packet when one read spans more than the rest of the current packet
        /// plus one more.
        /// </summary>
        byte[] samepleBuf1 = null;
        byte[] samepleBuf2 = null;
        byte[] samepleBuf3 = null;

        /// <summary>
        /// The first batch of a tune sends more packets than later batches; see the read loop in
        /// UserTimingExecuteTuneThread.
        /// </summary>
        private readonly int firstfPktCtn = 24;//1024 * 24 = 24K
        private readonly int secondfPktCtn = 16; //1024 * 16 = 16K
        // 头包个数为40，自动采集的没有
        private RtpPacket rtpPacket = null;
        private byte[] byteData = null;
        private byte[] txBuf = null;
        /// <summary>
        /// Overwritten with the first packet of each WAV tune and with a packet from the first
        /// capture step.
        /// </summary>
        public byte[] reissueBagBuf = null;  //跟发buf
        // No "= null": the initializer makes the constructor load the timer type (WPF).
        private DispatcherTimer timerProgramOvertimeTimer;
        /// <summary>
        /// Counts overtime-timer ticks since captured data last arrived; reset by the capture
        /// callback.
        /// </summary>
        private int timeProgramTimeCtn = 0;
        public delegate void ProgramExeStHandlerMsg(CTimingProgramExeSt st);//定时任务状态变化消息代理函数
        /// <summary>
        /// Sets up the reusable RTP packer and file read buffer and queries the device lists on
        /// CAudioCapRec; sequence number and timestamp start here and are not reset on later runs.
        /// </summary>
        public TimingProgramPara()
        {

            timeTxRtp = null;
            runningSt = new CTimingProgramExeSt();
            userTContext = new CUserTimingContext();
            programTxThread = null;
            programRtcpThread = null;
            CAudioCapRec.getInputDevice(); //获取采集音频设备列表
            CAudioCapRec.getOutputDevice();  //获取输出音频渲染设备列表
            rtpPacket = new RtpPacket();
            byteData = new byte[file_pkt_len];
            rtpTimestamp = 0;
            sqn = 100;
        }
        /// <summary>
        /// 启动定时任务
        /// </summary>
        public void StartUpCurProgramTask()
        {
            // Status starts at PROGRAM_STOP as a marker: each failed check below replaces it with
            // a reason, so a value still equal to STOP afterwards means the source passed.
            runningSt.programName = userTContext.ProgramName;  //获取定时任务名字
            runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;
            // File source needs at least one tune and one terminal; the play list is checked
            // first, so an empty play list is reported even when terminals are also missing.
            if (userTContext.SIndex == 0) //是本地音源文件 本地音源设备已经检测不用判断
            {
                if (userTContext.PlaySongList.Count == 0)     //播放的歌曲为零
                {
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_TUNE;
                }
                else if (userTContext.OutTerminalList.Count == 0)//输出终端列表为空
                {
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_TERMINAL;
                }
            }
            else if (userTContext.SIndex == 1)   //1采集设备
            {
                // This source requires at least one render device, and SourceDevDscIndex must be
                // inside the capture device list and not -1.
                if (CAudioCapRec.RenderDevices.Count > 0)
                {
                    if (userTContext.SourceDevDscIndex >= CAudioCapRec.CapDevices.Count)
                    {
                        runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                    }
                    else if (userTContext.SourceDevDscIndex == -1)
                    {
                        runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                    }
                }
                else
                {
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                }
            }
            else //  2 渲染设备
            {
                // Loopback source: the index must be inside the render device list and not -1.
                if (CAudioCapRec.RenderDevices.Count > 0)
                {
                    if (userTContext.SourceDevDscIndex >= CAudioCapRec.RenderDevices.Count) //任务绑定设备超出当前设备数量，则暂停
                    {
                        runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                    }
                    else if (userTContext.SourceDevDscIndex == -1)
                    {
                        runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                    }
                }
                else
                {
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_NONE_DEV;
                }
            }
            // On a failed check the failure status is reported and no thread or timer starts.
            // exeStHandlerMsg is raised here without a null check, so a handler must be attached
            // before this call.
            if (runningSt.pesE != ProgramExeStEnum.PROGRAM_STOP)
            {
                exeStHandlerMsg(runningSt);
                return;

            }
            else
                runningSt.pesE = ProgramExeStEnum.PROGRAM_RUNNING;  //设置运行状态为运行
            exeStHandlerMsg(runningSt);
            // The flag is set before the control thread starts, so both its loop and its check
            // before starting the sending thread see true.
            programRtcpRunFlag = true;
            programRtcpThread = new Thread(() => UserTimingRtcpThread());//定时任务处理线程
            programRtcpThread.Start();
            // Capture sources only: a DispatcherTimer ticks every 2 seconds on the dispatcher of
            // the calling thread; ten ticks without captured data, about 20 seconds, end the task
            // in TimerProgramOverTimeCallBackFn.
            if (userTContext.SIndex > 0)
            {
                timeProgramTimeCtn = 0;
                timerProgramOvertimeTimer = new DispatcherTimer();
                timerProgramOvertimeTimer.Tick += new EventHandler(TimerProgramOverTimeCallBackFn);
                timerProgramOvertimeTimer.Interval = new TimeSpan(0, 0, 0, 2); //2S
                timerProgramOvertimeTimer.Start();
            }
        }

        /// <summary>
        /// Writes the four dotted-decimal parts of an IPv4 address into buf at pos through pos + 3,
        /// in written order; text that does not split into four numeric parts throws.
        /// </summary>
        private void IpaddressToByte(IPAddress ipadr, ref byte[] buf, int pos)
        {
            int index;
            index = pos;
            string[] ad = ipadr.ToString().Split('.');
            buf[index] = (byte)int.Parse(ad[0]);
            index++;
            buf[index] = (byte)int.Parse(ad[1]);
            index++;
            buf[index] = (byte)int.Parse(ad[2]);
            index++;
            buf[index] = (byte)int.Parse(ad[3]);
            index++;
            return;
        }
        /// <summary>
        /// Builds the stop list: two bytes per terminal, low byte of tID first. For tID 0x0102 the
        /// entry is 02 01.
        /// </summary>
        private byte[] StopGetEqtIdList()
        {
            byte[] tmpbuf = new byte[userTContext.OutTerminalList.Count << 1];
            for (int t = 0; t < userTContext.OutTerminalList.Count; t++)
            {
                tmpbuf[t << 1] = (byte)(userTContext.OutTerminalList[t].tID);
                tmpbuf[(t << 1) + 1] = (byte)(userTContext.OutTerminalList[t].tID >> 8);
            }
            return tmpbuf;
        }

        /// <summary>
        /// Builds the startup list: three bytes per terminal, tID low byte, tID high byte, then the
        /// zone selection status.
        /// </summary>
        private byte[] GetTerminalIdList()
        {
            byte[] tmpbuf;
            tmpbuf = new byte[userTContext.OutTerminalList.Count * 3];
            for (int t = 0; t < userTContext.OutTerminalList.Count; t++)
            {
                tmpbuf[t * 3] = (byte)(userTContext.OutTerminalList[t].tID);
                tmpbuf[t * 3 + 1] = (byte)(userTContext.OutTerminalList[t].tID >> 8);
                tmpbuf[t * 3 + 2] = (byte)(userTContext.OutTerminalList[t].ZoneSelStatuse);
            }
            return tmpbuf;
        }
        /// <summary>
        /// Splits a terminal list into packets of at most 1400 bytes. Startup packets carry a
        /// 31-byte header and 3-byte entries, 456 per full packet; stop packets carry 2-byte
        /// entries, 687 per full packet, with 26 bytes of overhead of which 25 are header. Example:
        /// 10 terminals at startup give 30 list bytes, 30 + 31 = 61, so one 61-byte packet with
        /// count 10 and the list copied at offset 31.
        /// </summary>
        public void TimePacketAndSendStartupPlayCmd(eServerCmd cmd, byte[] eqt_num_array) //包启动播放命令，借用串口缓存，串口打开过则进行音频流控制，只到网络异常后启动
        {
            int i, sendRepeat, packetCount, packetIndex;
            int clen = eqt_num_array.Count<byte>();
            int packetLen, terminalCount, ptr;
            int entryBytesPerPacket;
            if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                entryBytesPerPacket = 1368;
            else
                entryBytesPerPacket = 1374;

            // Packet count is list length plus overhead divided by 1400, rounded up; an empty list
            // still yields one packet that carries only the header and a count of 0.
            packetCount = (clen + (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK ? 31 : 26)) / 1400;
            if ((clen + (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK ? 31 : 26)) % 1400 > 0)
                packetCount += 1;
            for (packetIndex = 0; packetIndex < packetCount; packetIndex++)
            {
                i = 0;
                if (packetIndex + 1 == packetCount)
                {
                    // The last packet holds the rest of the list plus overhead; earlier packets
                    // are full. For stop with 10 terminals: 20 - 0 + 26 = 46 bytes, count (46 -
                    // 26) >> 1 = 10, list copied at offset 25, so the final byte stays 0.
                    packetLen = clen - packetIndex * entryBytesPerPacket + (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK ? 31 : 26);
                }
                else
                {
                    packetLen = 1400;
                }
                Byte[] rbuf = new Byte[packetLen];
                // Fixed 9-byte prefix: sync bytes 0x5a 0xa5, the server group number in byte 3,
                // and the command code in byte 8.
                rbuf[i++] = 0x5a;
                rbuf[i++] = 0xa5;
                rbuf[i++] = 0;
                rbuf[i++] = CCommParameter.serverGrpNumber;
                rbuf[i++] = 0;
                rbuf[i++] = 0;
                rbuf[i++] = 4;
                rbuf[i++] = 4;
                rbuf[i++] = (byte)cmd;
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                    terminalCount = (packetLen - 31) / 3;
                else
                    terminalCount = (packetLen - 26) >> 1;

                rbuf[i++] = (byte)terminalCount; // 终端数量       1个终端分配2个字节 
                rbuf[i++] = (byte)(terminalCount >> 8); // 终端数量
                IpaddressToByte(userTContext.GrpIP, ref rbuf, i);         //播放音乐组地址     4个字节
                i = i + 4;
                // Data port GrpPort then control port GrpPort + 1, each low byte first; in the
                // last shift + binds before >>, so it takes the high byte of GrpPort + 1.
                rbuf[i++] = (byte)(userTContext.GrpPort);    //2个字节端口号   1
                rbuf[i++] = (byte)(userTContext.GrpPort >> 8);    //2个字节端口号   1
                rbuf[i++] = (byte)(userTContext.GrpPort + 1);      //2个字节端口号   2
                rbuf[i++] = (byte)(userTContext.GrpPort + 1 >> 8);    //2个字节端口号   2
                rbuf[i++] = (byte)(0); //音频流boost
                rbuf[i++] = (byte)(0);
                rbuf[i++] = (byte)(0);
                rbuf[i++] = (byte)(0);
                rbuf[i++] = (byte)(0);
                rbuf[i++] = (byte)(0);
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                {
                    //音频参数
                    rbuf[i++] = (byte)(userTContext.AudioPri);
                    // Stream identifier is serverID plus the group port, low byte first; the
                    // switch-tune packet repeats the same value.
                    rbuf[i++] = (byte)(CommFunction.autoCtl.serverID + userTContext.GrpPort);
                    rbuf[i++] = (byte)((CommFunction.autoCtl.serverID + userTContext.GrpPort) >> 8);
                    rbuf[i++] = (byte)userTContext.Vol;
                    rbuf[i++] = (byte)this.audio_type;
                    rbuf[i++] = 0;
                }
                // Copy length covers the whole entries counted for this packet; the source offset
                // steps by the per-packet entry bytes.
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                    ptr = terminalCount * 3;
                else
                    ptr = terminalCount << 1;
                Array.Copy(eqt_num_array, entryBytesPerPacket * packetIndex, rbuf, i, ptr);
                // Startup packets go through the shared group socket to grpEP, two copies per
                // call, and send errors are ignored. Callers make this call four times, so each
                // startup packet goes out eight times.
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK) //启动播放时发送2次
                {
                    try
                    {
                        {
                            sendRepeat = 2;
                            do
                            {
                                CCommParameter.gGrpFullDuplex.Send(rbuf, rbuf.Length, CCommParameter.grpEP);
                            } while (--sendRepeat > 0);
                        }
                    }
                    catch
                    {
                    }
                }
                else // 发送停止包
                {
                    try
                    {
                        // Stop packets go through the task's own socket to the control endpoint;
                        // while that socket does not exist nothing is sent and nothing is logged.
                        if (timeTxRtp != null)
                        {
                            timeTxRtp.Send(rbuf, rbuf.Length, this.tRtcpEndPoint);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Send failures are logged together with the current user and task name.
                        string logString = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ]  - task name = < " + userTContext.ProgramName + " > socket = null ";
                        CreateLogFiles log3 = new CreateLogFiles();
                        log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source + " => " + logString);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the 9-byte switch-tune packet with the stream identifier and current audio_type to
        /// the control endpoint; returns at once when CCommParameter.gGrpTxBufList is null, and
        /// sends nothing without a socket or endpoint.
        /// </summary>
        public void PacketAndSendSwitchTuneCmd()   //包切歌命令
        {
            int i = 0;
            if (CCommParameter.gGrpTxBufList == null)
                return;
            Byte[] rbuf = new Byte[9];
            rbuf[i++] = 0x5a;
            rbuf[i++] = 0xa5;
            rbuf[i++] = 0x4;
            rbuf[i++] = 9;
            rbuf[i++] = 0x27;
            rbuf[i++] = 0x27;
            rbuf[i++] = (byte)(CommFunction.autoCtl.serverID + userTContext.GrpPort);
            rbuf[i++] = (byte)((CommFunction.autoCtl.serverID + userTContext.GrpPort) >> 8);
            rbuf[i++] = (byte)(this.audio_type);

            try
            {
                if (timeTxRtp != null && tRtcpEndPoint != null)
                {
                    timeTxRtp.Send(rbuf, rbuf.Length, tRtcpEndPoint);
                }
            }
            catch (Exception ex)
            {
                string logString = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ]  - task name = < " + userTContext.ProgramName + " > socket = null ";
                CreateLogFiles log3 = new CreateLogFiles();
                log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source + " => " + logString);
            }
        }
        /// <summary>
        /// 定时任务播放歌曲列表
        /// </summary>
        /// <returns>true 播放列表播放完毕，返回false </returns>
        private bool TimeGetPlayControl()
        {
            // Picks the next tune and returns true when the task should finish. Modes 0 and 1 step
            // forward: at the end mode 1 finishes with TuneIndex left at Count and mode 0 wraps to
            // 0; with 3 tunes in mode 0, index 2 becomes 3 and wraps to 0. Mode 3 finishes after
            // one tune, mode 2 keeps the same index, and any other mode picks a random index.
            if (userTContext.PlayMode == 0 || userTContext.PlayMode == 1) // 顺序播放或列表循环播放
            {
                TuneIndex++;
                if (TuneIndex >= userTContext.PlaySongList.Count)
                {
                    TuneIndex = userTContext.PlaySongList.Count;
                    if (userTContext.PlayMode == 1)
                    {
                        return true;
                    }
                    else
                    {
                        TuneIndex = 0;
                        return false;
                    }

                }

                return false;//未播放列表播放完毕
            }
            //单曲播放
            else if (userTContext.PlayMode == 3)
            {
                return true;
            }
            //单曲循环
            else if (userTContext.PlayMode == 2)
                return false;
            // 随机播放
            else
            {
                System.Random ro = new Random();
                // Random.Next excludes its upper bound, so the index stays below Count; with an
                // empty list it returns 0 and the check keeps 0.
                TuneIndex = ro.Next(0, userTContext.PlaySongList.Count);
                if (TuneIndex >= userTContext.PlaySongList.Count)
                    TuneIndex = 0;
                return false;
            }
        }

        /// <summary>
        /// 定时任务执行线程
        /// </summary>
        private void UserTimingExecuteTuneThread()
        {
            // The run flag is set before socket setup so Stop can clear it at any point; the tune
            // loop tests it before each tune and after each batch.
            this.rtpPPRunningFlag = true;


            int j = 0;
            this.TuneIndex = 0;
            #region//终端广播与组播呼叫
            try
            {
                if (tRtcpEndPoint != null)
                {
                    tRtcpEndPoint = null;
                }
                // Audio packets go to GrpPort and control packets to GrpPort + 1 of the group
                // address. The socket is bound to localIP:GrpPort with address reuse, while the
                // control thread binds the same address at port + 1.
                this.tRtcpEndPoint = new IPEndPoint(this.userTContext.GrpIP, this.userTContext.GrpPort + 1);
                if (tRtpEndPoint != null)
                {
                    tRtpEndPoint = null;
                }
                this.tRtpEndPoint = new IPEndPoint(this.userTContext.GrpIP, this.userTContext.GrpPort);
                //下行udp音频组播建立
                if (timeTxRtp != null)
                {
                    timeTxRtp = null;
                }
                this.timeTxRtp = new UdpClient(AddressFamily.InterNetwork);
                this.timeTxRtp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.timeTxRtp.Client.Bind((EndPoint)new IPEndPoint(this.localIP, this.userTContext.GrpPort));
                // TTL 128 lets packets cross routers; loopback off keeps this host from receiving
                // its own stream.
                this.timeTxRtp.Ttl = (short)128;
                this.timeTxRtp.MulticastLoopback = false;
                this.timeTxRtp.JoinMulticastGroup(this.userTContext.GrpIP, localIP);
            }
            catch (Exception ex)
            {
                // On setup failure the socket and data endpoint are cleared, the error is logged
                // and the thread returns with its run flag cleared; the control thread is not told
                // to stop here and keeps running until programRtcpRunFlag is cleared.
                if (timeTxRtp != null)
                {
                    if (userTContext != null)
                    {
                        // Joining is the last setup step, so the group may not be joined.
                        try { timeTxRtp.DropMulticastGroup(userTContext.GrpIP); } catch { }
                    }
                    timeTxRtp.Close();
                    timeTxRtp = null;
                }
                if (tRtpEndPoint != null)
                {
                    tRtpEndPoint = null;
                }

                CreateLogFiles log3 = new CreateLogFiles();
                log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                rtpPPRunningFlag = false;
                return;
            }
            #endregion
            // One pass per tune. A pass ends when the file is read out, when Stop clears the run
            // flag, or when an exception is logged; after each pass TimeGetPlayControl decides
            // whether to finish or continue.
            while (this.rtpPPRunningFlag && this.userTContext.PlaySongList.Count > 0)
            {
                try
                {
                    bool firstPktFlag = true;
                    int bitRateKbps;
                    int fileSize;
                    int txPktCtn = 0;
                    int pktCtn = 0;
                    int pkt_size = 0;
                    long len = 0;
                    // The play-list name is the file path opened below; its last three characters
                    // pick the payload type, so any name not ending in MP3, in any case, is sent
                    // as WAV.
                    string filename = this.userTContext.PlaySongList[TuneIndex].Name;
                    if (filename.Substring(filename.Length - 3, 3).ToUpper() == "MP3") //判断是菜单歌曲类型 
                        audio_type = RtpPayloadType.MP3;
                    else
                        audio_type = RtpPayloadType.WAV;
                    dymic_ctn = 0;

                    // Four startup calls, each sending two copies, then a 900 ms pause before
                    // audio starts.
                    j = 4;                              //开始播放的时候 至少发三次广播
                    do
                    {
                        TimePacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, GetTerminalIdList());
                    } while (--j > 0);

                    //启动广播后延迟900ms
                    Thread.Sleep(eqtch_fpkt_delay_const);
                    string bitRateDigits = null;
                    // Keeps only the digits of the bitrate text. For example, "128kbps" gives 128.
                    // Text without digits leaves bitRateKbps at 0.
                    char[] bitRateCh = new char[userTContext.PlaySongList[TuneIndex].BitRate.Length];
                    bitRateCh = this.userTContext.PlaySongList[TuneIndex].BitRate.ToCharArray();   //[0]一般都是> = '1' && <= '9'

                    for (int j1 = 0; j1 < this.userTContext.PlaySongList[TuneIndex].BitRate.Length; j1++)
                    {
                        if (bitRateCh[j1] >= '0' && bitRateCh[j1] <= '9')
                            bitRateDigits = bitRateDigits + bitRateCh[j1].ToString();
                    }

                    int.TryParse(bitRateDigits, out bitRateKbps);       //字符转整数,主要目的是获取比特率
                    // pktCtn is kbps * 1000 / 8192 rounded down, plus one when kbps is not a
                    // multiple of 1024: 128 gives 128000 >> 13 = 15, then 16.
                    pktCtn = bitRateKbps * 1000 >> 13;   //比特率除以8 得出每秒包数量 进而得出每秒拷贝的文件长度
                    int.TryParse(this.userTContext.PlaySongList[TuneIndex].Size, out fileSize);  //获取音乐文件单位为byte
                    if (bitRateKbps % this.file_pkt_len > 0)
                        pktCtn++;
                    // Packets per batch period: kbps divided by 8, plus one when the remainder is
                    // above 4. 128 gives 16, 130 gives 16, 133 gives 17.
                    txPktCtn = bitRateKbps >> 3;                        //8个数据包一个包头
                    if ((bitRateKbps & 7) > 4)
                        txPktCtn++;

                    // Batch delay in ms is 16384 divided by that count, one less when not exact:
                    // 16 gives 1024 ms, so 16 packets of 1024 bytes (131072 bits) go out per 1.024
                    // s, which is 128 kbit/s; 17 gives 963, lowered to 962. A count of 0, from a
                    // bitrate below 5 or with no digits, makes this division throw, and the catch
                    // below logs it.
                    eatch_pkt_delayTime = (16 * 1024) / txPktCtn;

                    if (((16 * 1024) % txPktCtn) > 0)
                        eatch_pkt_delayTime--;

                    // The stream is disposed in finally whether the batch loop ends normally or
                    // throws.
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    try
                    {
                        fs.Seek(0, SeekOrigin.Begin);
                        do
                        {
                            // The first batch is 24 packets so the terminals can buffer ahead;
                            // each later batch is 16 packets.
                            if (firstPktFlag)
                            {
                                pkt_size = firstfPktCtn;
                            }
                            else
                            {
                                pkt_size = secondfPktCtn;
                            }
                            while (pkt_size-- > 0) //最开始发送了24个包，作用是为了线路传输时提前缓存
                            {
                                // A read shorter than 1024 bytes marks the end of the file: that
                                // packet is still sent, then both loops stop. When the file length
                                // is a multiple of 1024, the last read returns 0 and a packet with
                                // an empty payload is sent.
                                len = fs.Read(byteData, 0, file_pkt_len);
                                // The timestamp rises by 160 per packet whatever the payload
                                // length.
                                rtpTimestamp = rtpTimestamp + 160;
                                this.txBuf = this.rtpPacket.TakekRtpPacket(this.audio_type == RtpPayloadType.MP3 ? RtpPayloadType.VOICE_MAIN_SPEAK_MP3 : RtpPayloadType.VOICE_MAIN_SPEAK_WAV, sqn++, this.rtpTimestamp, this.byteData, (int)len);
                                this.timeTxRtp.Send(this.txBuf, this.txBuf.Length, this.tRtpEndPoint);
                                // Only for the first packet of each tune: for WAV the sent packet
                                // is copied into reissueBagBuf.
                                if (firstPktFlag)
                                {
                                    firstPktFlag = false;
                                    if (this.audio_type != RtpPayloadType.MP3)  //对非Mp3格式传输进行的处理
                                    {
                                        reissueBagBuf = (byte[])this.txBuf.Clone();
                                    }
                                }
                                if (len < this.file_pkt_len)                //调试 真正的结束
                                    break;
                            }
                            // One delay per batch, including after the first 24-packet batch.
                            Thread.Sleep(eatch_pkt_delayTime);

                        } while (len >= this.file_pkt_len && this.rtpPPRunningFlag);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CreateLogFiles log3 = new CreateLogFiles();
                    log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }
                #region//音频流中断成功或超时处理
                //停止广播  /*关闭发送组播socket*/

                if (!rtpPPRunningFlag || TimeGetPlayControl()) //播放列表中任务执行结束 检查该任务是否为循环任务>0 = 不循环任务
                {
                        if (userTContext != null)
                        {
                            j = 4;
                            do
                            {

                                TimePacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, StopGetEqtIdList());
                            } while (--j > 0);
                        }
                        this.programRtcpRunFlag = false;
                        if (timeTxRtp!=null)
                        {
                          if (userTContext!=null)
                            {
                                timeTxRtp.DropMulticastGroup(userTContext.GrpIP);
                            }
                            timeTxRtp.Close();
                            timeTxRtp = null;
                        }
                        this.tRtpEndPoint = null;
                    this.rtpPPRunningFlag = false;
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;
                    if (exeStHandlerMsg != null)
                        exeStHandlerMsg(runningSt);    //更新状态
                    break;
                }
                #endregion
                //中短终端主机取消广播义务，只能通过组播方式发出命令
                //发送切歌命令
                j = 4;
                // When the task continues, the switch-tune packet goes out four times, then the
                // next pass sends fresh startup commands for the tune at the new TuneIndex.
                do
                {
                    PacketAndSendSwitchTuneCmd();
                } while (--j > 0);
            }

        }

        /// <summary>
        /// 获取到音频类型的事件，通过这个方法来设置采集流的转码过程，同时包装RtP进行发送
        /// </summary>
        private void TimeReceiveSampleCapsCallBack(object sender, CSCore.SoundIn.DataAvailableEventArgs e)
        {
            // Every converted chunk is appended to the buffer being filled; each time that buffer
            // reaches samplePktLen bytes it is sent as one RTP packet and filling moves to the
            // other buffer at the leftover position.
            try
            {
                bool last_flag = false;
                // The read buffer is two packet lengths, so a single read is never longer than two
                // packets.
                byte[] sbuf = new byte[sampleFmt.samplePktLen << 1];
                while ((len = audioCap.convertedSource.Read(sbuf, 0, sbuf.Length)) > 0)
                {

                    // Any arriving data restarts the overtime count kept by the 2-second timer.
                    this.timeProgramTimeCtn = 0;
                    #region 采集交换Buffer设计 发送缓冲区大小2倍包长度 => ch_buf1 - ch_buf2 - ch_buf3 - 复制最后字段 => buf1 - buf2 - buf3 - 复制最后字段
                    if (which_buf == 0)                                       //采集到1号交换缓冲区，填满了发送2号且正在发送2号，那么不应该同时发送
                    {
                        // The chunk does not complete the packet, so it is appended and ptr
                        // advances.
                        if (ptr + len < sampleFmt.samplePktLen)              // 有效数据量没超过包的长度, 增加缓存
                        {
                            Array.Copy(sbuf, 0, samepleBuf1, ptr, len);
                            ptr += len;
                        }
                        else                                                    //至少填满一个包长度的数据
                        {
                            // Worked example with samplePktLen 1000, ptr 300 and len 2000: ctn 700
                            // completes buffer 1, the leftover 1300 exceeds a packet, so ptr
                            // becomes 300, buffer 3 gets bytes 700 to 1699 and buffer 2 starts
                            // with bytes 1700 to 1999. Buffer 1 is sent, then buffer 3, and
                            // filling continues in buffer 2 at 300.
                            ctn = sampleFmt.samplePktLen - ptr;          //ctn 为输入数据偏移量ptr 后面未添加的数据大小，
                            Array.Copy(sbuf, 0, samepleBuf1, ptr, ctn);       //添加ctn长度的数据
                            if (ptr + len > sampleFmt.samplePktLen)           //ptr+len 是总的数据量伸出超过包大小，
                            {
                                ptr = len - ctn;
                                if (ptr > sampleFmt.samplePktLen)         //特实长度需要再从头发送
                                {
                                    ptr -= sampleFmt.samplePktLen;
                                    Array.Copy(sbuf, (int)(ctn + sampleFmt.samplePktLen), samepleBuf2, 0, ptr > sampleFmt.samplePktLen ? sampleFmt.samplePktLen : ptr);
                                    Array.Copy(sbuf, ctn, samepleBuf3, 0, sampleFmt.samplePktLen);
                                    last_flag = true;
                                }
                                else
                                {
                                    Array.Copy(sbuf, ctn, samepleBuf2, 0, ptr);
                                }
                                //buffer 满了之后交换缓冲区编号
                            }
                            else
                            {
                                // The chunk ended exactly on the packet boundary, so the next
                                // buffer starts empty.
                                ptr = 0;
                            }
                            which_buf = 1;
                            // Only the first completed packet after capture starts goes through
                            // takePcmPacket before it is sent.
                            if (writeHeadFlag)
                            {
                                audioCap.takePcmPacket(ref samepleBuf1, sampleFmt);
                            }
                            // When recording is enabled, packets are written to the WAV file in
                            // send order, buffer 1 before buffer 3.
                            if (userTContext.fmt.enable_rec_flag)
                            {
                                audioCap.WavFilesWrite(samepleBuf1, sampleFmt.samplePktLen);
                                if (last_flag)
                                {
                                    audioCap.WavFilesWrite(samepleBuf3, sampleFmt.samplePktLen);
                                }
                            }
                            //开始发送来自1通道的数据包
                            rtpTimestamp = rtpTimestamp + 160;      //发送频率，以RTP时间基计数 timeOffset
                            txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.VOICE_MAIN_SPEAK_RAW, sqn++, rtpTimestamp, samepleBuf1, sampleFmt.samplePktLen); //发送一个包
                            timeTxRtp.Send(txBuf, txBuf.Length, tRtpEndPoint);
                            // The extra full packet from a long read is sent right after buffer 1,
                            // keeping stream order: buffer 1, buffer 3, then buffer 2 later.
                            if (last_flag)
                            {
                                last_flag = false;
                                rtpTimestamp = rtpTimestamp + 160;
                                txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.VOICE_MAIN_SPEAK_RAW, sqn++, rtpTimestamp, samepleBuf3, sampleFmt.samplePktLen); //发送一个包
                                timeTxRtp.Send(txBuf, txBuf.Length, tRtpEndPoint);
                            }
                            // reissueBagBuf gets a copy of the last packet sent in this step,
                            // which is the buffer 3 packet when one went out.
                            if (writeHeadFlag)
                            {
                                writeHeadFlag = false;
                                reissueBagBuf = (byte[])this.txBuf.Clone();
                            }
                        }
                    }
                    else
                    {
                        // Same steps with the roles of buffers 1 and 2 swapped, without the
                        // takePcmPacket call or the reissueBagBuf copy.
                        if (ptr + len < sampleFmt.samplePktLen)
                        {
                            Array.Copy(sbuf, 0, samepleBuf2, ptr, len);
                            ptr += len;
                        }
                        else                                                //填满了2号通道的包长度大小
                        {
                            ctn = sampleFmt.samplePktLen - ptr;      //1通道buf2通道即将写入总的长度
                            Array.Copy(sbuf, 0, samepleBuf2, ptr, ctn);     //拷贝数据
                            // An exactly full packet also enters this branch, where ptr becomes
                            // len - ctn = 0, the same result as the reset path.
                            if (ptr + len >= sampleFmt.samplePktLen)        //环形缓存拷贝越界
                            {
                                ptr = len - ctn;
                                if (ptr > sampleFmt.samplePktLen)
                                {
                                    ptr -= sampleFmt.samplePktLen;
                                    Array.Copy(sbuf, (int)(ctn + sampleFmt.samplePktLen), samepleBuf1, 0, ptr > sampleFmt.samplePktLen ? sampleFmt.samplePktLen : ptr);
                                    Array.Copy(sbuf, ctn, samepleBuf3, 0, sampleFmt.samplePktLen);
                                    last_flag = true;
                                }
                                else
                                {
                                    Array.Copy(sbuf, ctn, samepleBuf1, 0, ptr);
                                }
                            }
                            else
                            {
                                ptr = 0;
                            }
                            which_buf = 0;
                            // Recording in this branch is gated by audioCap.enableRecFlag.
                            if (audioCap.enableRecFlag)
                            {
                                audioCap.WavFilesWrite(samepleBuf2, sampleFmt.samplePktLen);
                                if (last_flag)
                                {
                                    audioCap.WavFilesWrite(samepleBuf3, sampleFmt.samplePktLen);
                                }
                            }
                            //开始发送来自2通道的数据包
                            rtpTimestamp = rtpTimestamp + 160;
                            txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.VOICE_MAIN_SPEAK_RAW, sqn++, rtpTimestamp, samepleBuf2, sampleFmt.samplePktLen); //发送一个包
                            timeTxRtp.Send(txBuf, txBuf.Length, tRtpEndPoint);
                            if (last_flag)
                            {
                                last_flag = false;
                                rtpTimestamp = rtpTimestamp + 160;
                                txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.VOICE_MAIN_SPEAK_RAW, sqn++, rtpTimestamp, samepleBuf3, sampleFmt.samplePktLen); //发送一个包
                                timeTxRtp.Send(txBuf, txBuf.Length, tRtpEndPoint);
                            }

                        }
                    }
                    #endregion

                }
            }
            catch (Exception ex)
            {
                // Any error stops capture and leaves and closes the sending socket; the task
                // status is not changed here, so the still-running overtime timer later stops the
                // task and reports it.
                CreateLogFiles log4 = new CreateLogFiles();
                log4.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                audioCap.stopCapSample();
                if (timeTxRtp != null)
                {
                    timeTxRtp.DropMulticastGroup(userTContext.GrpIP);
                    timeTxRtp.Close();
                    timeTxRtp = null;
                }
                if (tRtpEndPoint != null)
                {
                    tRtpEndPoint = null;
                }
            }
        }
        // 定时任务开始后采集设备执行
        private void UserTimingExecuteCapThread()
        {
            // Sends the startup commands with PCMA as the audio type, waits 900 ms, opens the
            // sending socket, then starts capture; buffers and counters must be ready before
            // capSample because the callback uses them from its first call.
            int j = 0;
            if (audioCap == null)
                audioCap = new CAudioCapRec();
            if (sampleFmt == null)
                sampleFmt = new CSampleFormat();
            // sampleFmt now refers to the task's own format object, so its samplePktLen sets the
            // capture buffer size.
            sampleFmt = this.userTContext.fmt;
            j = 4;                              //开始播放的时候 至少发三次广播
            dymic_ctn = 0;
            audio_type = RtpPayloadType.PCMA;
            do
            {
                TimePacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, GetTerminalIdList());
            } while (--j > 0);
            Thread.Sleep(eqtch_fpkt_delay_const);                  //开始包个数发送的更长一些，关键在这个延时

            // Handlers are attached before the socket exists, but data only flows after capSample
            // below.
            audioCap.DataAvailable += TimeReceiveSampleCapsCallBack;
            audioCap.Stopped += TimeStopSampleCapsCallBack;
            sampleFmt.enable_rec_flag = userTContext.fmt.enable_rec_flag;

            if (tRtcpEndPoint != null)
                tRtcpEndPoint = null;
            tRtcpEndPoint = new IPEndPoint(userTContext.GrpIP, userTContext.GrpPort + 1);
            tRtpEndPoint = new IPEndPoint(userTContext.GrpIP, userTContext.GrpPort);
            try
            {
                timeTxRtp = new UdpClient(AddressFamily.InterNetwork);
                timeTxRtp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                timeTxRtp.Client.Bind((EndPoint)new IPEndPoint(localIP, userTContext.GrpPort));
                timeTxRtp.Ttl = (short)128;
                timeTxRtp.MulticastLoopback = false;
                timeTxRtp.JoinMulticastGroup(userTContext.GrpIP, localIP);
            }
            catch (Exception ex)
            {
                // On socket failure the thread returns before capture starts; the startup commands
                // already sent are not followed by a stop here.
                if (timeTxRtp != null)
                {
                    timeTxRtp.Close();
                    timeTxRtp = null;
                }
                CreateLogFiles log3 = new CreateLogFiles();
                log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                return;
            }
            this.writeHeadFlag = true;    //采样发送的时候需要将前几个包按一定规则发送,这是该标记的作用

            samepleBuf1 = new byte[sampleFmt.samplePktLen];
            samepleBuf2 = new byte[sampleFmt.samplePktLen];
            samepleBuf3 = new byte[sampleFmt.samplePktLen];
            ctn = 0;
            ptr = 0;
            which_buf = 0;
            // Source 1 captures from CapDevices; any other source records the output of the chosen
            // render device in loopback mode. Both use SourceDevDscIndex as checked in
            // StartUpCurProgramTask.
            this.audioCap.capSample(this.userTContext.SIndex == 1 ? CAudioCapRec.CapDevices[this.userTContext.SourceDevDscIndex] : CAudioCapRec.RenderDevices[this.userTContext.SourceDevDscIndex], this.userTContext.SIndex == 1 ? ECaptureMode.Capture : ECaptureMode.LoopbackCapture, sampleFmt);
        }
        /// <summary>
        /// 采集结束事件响应，未实现内容
        /// </summary>
        private void TimeStopSampleCapsCallBack(object sender, CSCore.SoundIn.RecordingStoppedEventArgs e)
        {

        }
        public void TimerProgramOfflineCallBackFn(object sender, EventArgs e)//定时器响应函数
        {

        }
        /// <summary>
        /// 采集音频设备突然拔掉时恢复采集执行
        /// </summary>
        public void TimerProgramOverTimeCallBackFn(object sender, EventArgs e)//定时器响应函数
        {
                // Counts 2-second ticks; the capture callback resets it, so ten ticks in a row
                // without data, about 20 seconds, stop the task, log it and report PROGRAM_STOP.
                timeProgramTimeCtn++;
                if (timeProgramTimeCtn >= 10)
                {
                    CreateLogFiles log3 = new CreateLogFiles();
                    log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory,"Timing task [ " + userTContext.ProgramName + " ] :Sound card work is abnormal or long time no playback." );
                    timeProgramTimeCtn = 0;
                    Stop();
                    runningSt.programName = userTContext.ProgramName;
                    runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;
                    if (exeStHandlerMsg != null)
                        exeStHandlerMsg(runningSt);    //更新状态
                }
        }

        private void UserTimingRtcpThread()
        {
            // Receive overwrites this endpoint with each sender's address.
            IPEndPoint tmpP2PEndPoint = new IPEndPoint(userTContext.GrpIP, userTContext.GrpPort + 1);
            try
            {
                // The control socket is set up before the sending thread starts; if setup throws,
                // no sending thread starts and finally closes the socket.
                timeRtcp = new UdpClient(AddressFamily.InterNetwork);
                timeRtcp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                timeRtcp.Client.Bind((EndPoint)new IPEndPoint(localIP, userTContext.GrpPort + 1));
                timeRtcp.Ttl = (short)128;
                timeRtcp.MulticastLoopback = false;
                timeRtcp.JoinMulticastGroup(userTContext.GrpIP, localIP);
                // The sending thread is not started when Stop has already cleared the flag.
                if (programRtcpRunFlag)
                {
                    if (userTContext.SIndex == 0)
                    {
                        programTxThread = new Thread(() => UserTimingExecuteTuneThread());//定时任务处理线程
                    }
                    else
                    {
                        programTxThread = new Thread(() => UserTimingExecuteCapThread());//定时任务处理线程
                    }

                    programTxThread.Start();
                }

                // The flag is set before this thread starts, so a Stop that clears it at any time
                // ends the loop.
                while (programRtcpRunFlag)
                {
                    // Polling without blocking lets the loop end within about 2 ms of the flag
                    // being cleared; a blocking Receive would wait for the next packet.
                    if (timeRtcp.Available > 0)
                    {
                        byte[] tmpReceiveRtcpBuf;
                        tmpReceiveRtcpBuf = new byte[this.timeRtcp.Available];
                        tmpReceiveRtcpBuf = this.timeRtcp.Receive(ref tmpP2PEndPoint);
                        // Packets are dropped when shorter than stream_min_len, without the 0x5a
                        // 0xa5 prefix, with byte 2 other than 1 or 2, when the current user has
                        // AllTerminal set, or when byte 3 is 0 or differs from the server group
                        // number.
                        if (tmpReceiveRtcpBuf.Length < CommFunction.stream_min_len //接收到的数据长度不足
                        || //包头内容不满足要求
                  tmpReceiveRtcpBuf[0] != 0x5a
                  || tmpReceiveRtcpBuf[1] != 0xa5
                  || (tmpReceiveRtcpBuf[2] != 0x01 && tmpReceiveRtcpBuf[2] != 0x02)
                  || //终端方组
                  (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].AllTerminal
                    || tmpReceiveRtcpBuf[3] == 0
                    || tmpReceiveRtcpBuf[3] != CCommParameter.serverGrpNumber))
                            continue;    //数据部合理的包，丢弃
                    }
                    else
                    {
                        Thread.Sleep(2);//无包等待以免过度消耗CPU
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogFiles log3 = new CreateLogFiles();
                log3.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
            }
            finally
            {

                // The socket is closed on every exit path, and the thread clears its own field
                // last.
                if (timeRtcp != null)
                {
                    if (userTContext != null)
                    {
                        // After a failed bind the group was never joined.
                        try { timeRtcp.DropMulticastGroup(userTContext.GrpIP); } catch { }
                    }
                    timeRtcp.Close();
                    timeRtcp = null;
                }
            }
            programRtcpThread = null;
        }
        public void Stop()
        {

            // Stops the task from any state: sends the stop command four times (only while the
            // sending socket exists), clears the file loop's flag, stops capture and the overtime
            // timer, ends the control loop, then interrupts, aborts and joins the sending thread
            // before leaving the group and closing the socket.
            int j;
            j = 4;
            do
            {

                TimePacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, StopGetEqtIdList());
            } while (--j > 0);
            rtpPPRunningFlag = false;

            // The timer is only stopped here when a capture object exists, which
            // UserTimingExecuteCapThread creates.
            if (audioCap != null)
            {
                audioCap.stopCapSample();
                if (timerProgramOvertimeTimer != null)
                {
                    timerProgramOvertimeTimer.Stop();
                    timerProgramOvertimeTimer.Tick -= TimerProgramOverTimeCallBackFn;
                    timerProgramOvertimeTimer = null;
                }
            }
            programRtcpRunFlag = false;   //对方恢复终端呼叫           
            // Interrupt wakes the thread from Thread.Sleep, and Join waits until it has ended, so
            // the socket below is not closed under a running send loop.
            if (programTxThread != null)
            {
                programTxThread.Interrupt();
                programTxThread.Abort();
                programTxThread.Join();
                programTxThread = null;
            }

            // The socket may already be null when the file loop's finish path or the capture error
            // path closed it.
            if (timeTxRtp != null)
            {
                if (userTContext != null)
                {
                    timeTxRtp.DropMulticastGroup(userTContext.GrpIP);
                }
                timeTxRtp.Close();
                timeTxRtp = null;
            }
            if (tRtpEndPoint != null)
                tRtpEndPoint = null;
            if (tRtcpEndPoint != null)
                tRtcpEndPoint = null;
        }
    }
}
