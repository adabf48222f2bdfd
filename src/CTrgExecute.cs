/*
 * Plays a list of audio files as an RTP stream to a multicast group, and listens on a companion
 * RTCP port for feedback. ExecuteTrgTask checks the group address and lists, then starts two
 * threads. The RTP thread sends start commands and streams each tune in timed bursts. Depending on
 * the play mode it then switches tune, or sends stop commands and closes its socket. The RTCP
 * thread listens on the group port plus one until its flag is cleared. The two running flags are
 * shared by these threads and the callers of StopCurRunTask and DetSpIdIncludeTask, and the RTP
 * stop path clears both.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Management;


namespace SelmeTro
{
    public class CTrgExecute
    {
        /// <summary>
        /// Cycles from 0 to OutTerminalList.Count - 1 as the RTCP thread receives feedback outside
        /// the packet-count thresholds; the RTP thread resets it to 0 at the start of each tune.
        /// </summary>
        public int dymic_ctn = 0;
        /// <summary>
        /// Payload type of the current tune: MP3 for a .mp3 extension in any letter case, WAV for
        /// every other file.
        /// </summary>
        public RtpPayloadType audio_type;

        private RtpPacket rtpPacket;


        /// <summary>
        /// Bytes read from the file per RTP packet; a read shorter than this marks the end of the
        /// file and ends the burst loop.
        /// </summary>
        private readonly int packetLen = 1024;

        /// <summary>
        /// Advanced by 160 before each packet and never reset, so it keeps rising across tunes.
        /// </summary>
        private int rtpTimestamp;

        /// <summary>
        /// RTP报文序列号，占16位，每包加1
        /// </summary>
        private int sqn;
        /// <summary>
        /// Multicast RTP socket; the RTP thread recreates it for each tune, bound to localIP on
        /// GrpPort, and closes it on the stop path.
        /// </summary>
        public UdpClient trgRtp;

        /// <summary>
        /// Index into TuneList of the tune being played; TrgGetPlayModeControl moves it between
        /// tunes.
        /// </summary>
        public int TuneIndex;

        public Thread trgTxThread;

        public IPAddress localIP;
        public IPEndPoint trgRtpEndPoint;
        /// <summary>
        /// Raw file bytes for one packet; the RTP thread declares a local txBuf of its own for the
        /// finished RTP packet, so inside that method the two names refer to different arrays.
        /// </summary>
        private byte[] txBuf;

        /// <summary>
        /// Copy of the first RTP packet the thread sent, kept only when that stream is not MP3;
        /// DetSpIdIncludeTask resends it.
        /// </summary>
        public byte[] reissueBagBuf;

        /// <summary>
        /// Created, bound to GrpPort + 1 and closed by the RTCP thread, so it stays null until that
        /// thread has started.
        /// </summary>
        public UdpClient trgRtcp;
        public Thread trgRtcpThread;
        public IPEndPoint trgRctpEndPoint;

        /// <summary>
        /// Set to 0 when the task starts and whenever the RTCP thread receives a datagram of at
        /// least stream_min_len bytes.
        /// </summary>
        private int trgOfflineTimeCtn { get; set; }
        /// <summary>
        /// Clearing this ends streaming: the RTP thread checks it after each burst and between
        /// tunes, and its stop path then also clears rtcpTrgRunningFlag.
        /// </summary>
        public bool rtpTrgRunningFlag;
        public bool rtcpTrgRunningFlag;
        /// <summary>
        /// Milliseconds slept between bursts, derived from the current tune's bit rate in the RTP
        /// thread.
        /// </summary>
        public int trg_eatch_pkt_delay_time;


        /// <summary>
        /// Milliseconds waited after start commands are sent, and before the kept packet is resent.
        /// </summary>
        public int eqtch_fpkt_delay_const = 800;
        /// <summary>
        /// Packets in the first burst of the thread; every later burst, including those of later
        /// tunes, sends secondfPktCtn packets.
        /// </summary>
        private readonly int firstfPktCtn = 24;
        private readonly int secondfPktCtn = 16;
        /// <summary>
        /// Trigger context supplying the group address and port, tunes, output terminals and play
        /// mode.
        /// </summary>
        public CTrgContactContext exeTrg;




        /// <summary>
        /// Sequence numbers start at 100 and the timestamp at 0; sockets and threads are created
        /// only later, by ExecuteTrgTask and the threads it starts.
        /// </summary>
        public CTrgExecute(CTrgContactContext trg, IPAddress ipadr)
        {
            localIP = ipadr;
            exeTrg = trg;
            rtpTimestamp = 0;
            sqn = 100;
            rtpPacket = new RtpPacket();
        }




        /// <summary>
        /// Packs each output terminal as three bytes: tID low byte, tID high byte, then
        /// ZoneSelStatuse. For example tID 0x0102 with status 1 gives 02 01 01; an empty list gives
        /// an empty array.
        /// </summary>
        public byte[] TrgStartupOutputTerminalIdList()
        {
            byte[] tidBuf = new byte[exeTrg.OutTerminalList.Count * 3];

            for (int i = 0; i < exeTrg.OutTerminalList.Count; i++)
            {
                tidBuf[i * 3] = (byte)(exeTrg.OutTerminalList[i].tID >> 0);
                tidBuf[i * 3 + 1] = (byte)(exeTrg.OutTerminalList[i].tID >> 8);
                tidBuf[i * 3 + 2] = exeTrg.OutTerminalList[i].ZoneSelStatuse;
            }

            return tidBuf;
        }



        /// <summary>
        /// Two bytes per terminal, tID low byte then high byte, without the zone status that the
        /// start list carries.
        /// </summary>
        private byte[] TrgStopGetOutputTerminalIdList()
        {
            byte[] tidBuf = new byte[exeTrg.OutTerminalList.Count * 2];

            for (int i = 0; i < exeTrg.OutTerminalList.Count; i++)
            {
                tidBuf[i * 2] = (byte)(exeTrg.OutTerminalList[i].tID >> 0);
                tidBuf[i * 2 + 1] = (byte)(exeTrg.OutTerminalList[i].tID >> 8);
            }

            return tidBuf;
        }




        /// <summary>
        /// If any check below fails, no thread starts and the method returns having at most sent
        /// the pre-start commands.
        /// </summary>
        public void ExecuteTrgTask()
        {
            byte[] ipBuf = exeTrg.GrpIP.GetAddressBytes();
            // When bit 0x02 of TrgMode is clear, the STC command is sent twice (the do-while runs
            // once for each count from 2 down to 1), then the caller is blocked for
            // eqtch_fpkt_delay_const milliseconds.
            if ((exeTrg.TrgMode & 0x02) == 0)
            {
                int ctn = 2;
                do
                {
                    CommFunction.PacketAndSendTrgCmd(eServerCmd.GRP_STREAM_STC, RtpPayloadType.PCMU, trgRtcp, trgRctpEndPoint, exeTrg, null);
                }
                while (--ctn > 0);
                System.Threading.Thread.Sleep(eqtch_fpkt_delay_const);
            }
            // Streaming starts only for an IPv4 address whose first byte is 224 to 238, a port of
            // at least 1000, and at least one tune and one output terminal.
            if (ipBuf.Count() == 4)
            {
                if ((ipBuf[0] >= 224) && (ipBuf[0] <= 238) && (exeTrg.GrpPort >= 1000))
                {
                    if ((exeTrg.TuneList.Count > 0) && (exeTrg.OutTerminalList.Count > 0))
                    {
                        if (trgTxThread != null)
                        {
                            trgTxThread = null;
                        }
                        // Both threads run independently, and ExecuteTrgTask returns without
                        // waiting for either.
                        trgTxThread = new Thread(() => TrgRtpPlayTaskThread());
                        trgTxThread.Start();

                        if (trgRtcpThread != null)
                        {
                            trgRtcpThread = null;
                        }
                        trgRtcpThread = new Thread(() => TrgRtcpPlayTaskThread());
                        trgRtcpThread.Start();
                    }
                }
            }

            trgOfflineTimeCtn = 0;
        }

        /// <summary>
        /// Returns true when the task should stop after the current tune, and false to go on with
        /// the TuneIndex it leaves. The Sequence modes advance the index: with three tunes and
        /// TuneIndex 2, Sequence wraps to 0 and continues, while SequenceRelease stops.
        /// SingleRepeat returns true and so stops. SingleRelease leaves the index alone, so the
        /// same tune plays again. Any other mode picks a random index and never stops.
        /// </summary>
        private bool TrgGetPlayModeControl()
        {
            if ((exeTrg.PlayMode == TrgPlayMode.Sequence) || (exeTrg.PlayMode == TrgPlayMode.SequenceRelease))
            {
                if (++TuneIndex >= exeTrg.TuneList.Count)
                {
                    TuneIndex = exeTrg.TuneList.Count;
                    if (exeTrg.PlayMode == TrgPlayMode.SequenceRelease)
                    {
                        return true;
                    }
                    else
                    {
                        TuneIndex = 0;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (exeTrg.PlayMode == TrgPlayMode.SingleRepeat)
            {
                return true;
            }
            else if (exeTrg.PlayMode == TrgPlayMode.SingleRelease)
            {
                return false;
            }
            else
            {
                Random rdmIndex = new Random();
                TuneIndex = rdmIndex.Next(0, exeTrg.TuneList.Count);
                if (TuneIndex >= exeTrg.TuneList.Count)
                {
                    TuneIndex = 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Each outer pass plays one tune: derive the burst delay, send the start command twice,
        /// wait, open the file, bind a fresh socket, stream in bursts, then stop or switch tune.
        /// Any exception clears rtpTrgRunningFlag and leads into the stop path. This includes the
        /// ThreadInterruptedException raised when StopCurRunTask interrupts a sleep.
        /// </summary>
        private void TrgRtpPlayTaskThread()
        {
            // True only until the first packet of the thread is sent and never reset between
            // tunes, so the 24-packet burst and the kept packet belong to the first tune only.
            bool txBagFirstFlag = true;
            int remainderDataLen = 0;
            int packetCtn = this.firstfPktCtn;
            this.rtpTrgRunningFlag = true;
            this.TuneIndex = 0;
            while ((this.exeTrg.TuneList.Count > 0) && this.rtpTrgRunningFlag)
            {
                try
                {
                    int fbitrate;
                    int fsize;

                    byte[] txBuf;
                    string file1Name = this.exeTrg.TuneList[this.TuneIndex].Name;
                    string bitRate = null;
                    // Keeps only the digits of BitRate, so "128kbps" becomes 128. With no digits
                    // fbitrate stays 0, the division below throws, and the catch ends the task.
                    char[] temBit = new char[exeTrg.TuneList[TuneIndex].BitRate.Length];
                    temBit = exeTrg.TuneList[TuneIndex].BitRate.ToCharArray();
                    for (int i = 0; i < exeTrg.TuneList[TuneIndex].BitRate.Length; i++)
                    {
                        if ((temBit[i] >= '0') && (temBit[i] <= '9'))
                        {
                            bitRate += temBit[i];
                        }
                    }
                    int.TryParse(bitRate, out fbitrate);
                    // Bytes per millisecond, rounded up: 128 kbit/s gives 128 * 1000 >> 3 = 16000
                    // bytes per second and fsize 16.
                    int valueBal = fbitrate * 1000 >> 3;
                    fsize = valueBal / 1000;
                    if ((valueBal % 1000) > 0)
                    {
                        fsize++;
                    }
                    // 16384 bytes is one burst of 16 packets of 1024 bytes, so this is the burst's
                    // playing time in milliseconds: 16384 / 16 = 1024. For 320 kbit/s, fsize is 40
                    // and 16384 / 40 = 409 remainder 24. That remainder exceeds 20, so the delay
                    // becomes 408.
                    this.trg_eatch_pkt_delay_time = 16384 / fsize;
                    if ((16384 % fsize) > (fsize >> 1))
                    {
                        this.trg_eatch_pkt_delay_time--;
                    }

                    string fileExt = Path.GetExtension(file1Name).TrimStart('.').ToUpper();
                    if (fileExt == "MP3")
                    {
                        this.audio_type = RtpPayloadType.MP3;
                    }
                    else
                    {
                        this.audio_type = RtpPayloadType.WAV;
                    }


                    this.txBuf = new byte[this.packetLen];
                    int TaskCtn = 2;
                    do
                    {
                        CommFunction.PacketAndSendTrgCmd(eServerCmd.GRP_STREAM_TTS, this.audio_type, null, null, this.exeTrg, TrgStartupOutputTerminalIdList());
                    }
                    while (--TaskCtn > 0);
                    // Restarts the RTCP feedback counter for the new tune.
                    this.dymic_ctn = 0;
                    System.Threading.Thread.Sleep(eqtch_fpkt_delay_const);


                    // FileMode.Open throws when the file is missing, and the catch then ends the
                    // whole task rather than moving to the next tune.
                    using (FileStream fsMp3 = new FileStream(file1Name, FileMode.Open, FileAccess.Read))
                    {
                        {
                            if (this.trgRctpEndPoint != null)
                            {
                                this.trgRctpEndPoint = null;
                            }
                            // The RTCP endpoint is the group port plus one, matching the port the
                            // RTCP thread binds.
                            this.trgRctpEndPoint = new IPEndPoint(exeTrg.GrpIP, exeTrg.GrpPort + 1);
                            
                            if (this.trgRtpEndPoint != null)
                            {
                                this.trgRtpEndPoint = null;
                            }
                            this.trgRtpEndPoint = new IPEndPoint(exeTrg.GrpIP, exeTrg.GrpPort);
                            
                            // The previous tune's socket is closed first, so the new one can bind
                            // the same local port.
                            if (this.trgRtp != null)
                            {
                                this.trgRtp.Close();
                                this.trgRtp = null;
                            }
                            this.trgRtp = new UdpClient(AddressFamily.InterNetwork);
                            // ReuseAddress is set before the bind, so another task on the same
                            // port does not fail it. The socket is bound again for every tune,
                            // after the last tune's socket is closed.
                            this.trgRtp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            this.trgRtp.Client.Bind(new IPEndPoint(this.localIP, exeTrg.GrpPort));
                            this.trgRtp.Ttl = 128;
                            this.trgRtp.MulticastLoopback = false;
                            // Joins the group on the interface of localIP, the same address the
                            // socket is bound to.
                            this.trgRtp.JoinMulticastGroup(exeTrg.GrpIP, localIP);

                            fsMp3.Seek(0L, SeekOrigin.Begin);
                            #region circular default sending
                            do
                            {
                                //launch first packet more send
                                if (txBagFirstFlag)
                                {
                                    packetCtn = this.firstfPktCtn;
                                }
                                else
                                {
                                    packetCtn = this.secondfPktCtn;
                                }

                                for (; packetCtn > 0; packetCtn--)
                                {
                                    //read mp3 data of fixed length from the file to be sent
                                    remainderDataLen = fsMp3.Read(this.txBuf, 0, this.packetLen);
                                    // Advances by 160 for every packet, whatever the number of
                                    // bytes read or the payload type.
                                    this.rtpTimestamp += 160;
                                    //package rtp data
                                    txBuf = this.rtpPacket.TakekRtpPacket(this.audio_type, this.sqn++, this.rtpTimestamp, this.txBuf, remainderDataLen);
                                    // Sends the local RTP packet buffer, whose length comes from
                                    // TakekRtpPacket, to the group on GrpPort.
                                    this.trgRtp.Send(txBuf, txBuf.Length, this.trgRtpEndPoint);

                                    //keep the first complete rtp packet of a non-mp3 stream for reissuing
                                    if (txBagFirstFlag)
                                    {
                                        txBagFirstFlag = false;
                                        if (this.audio_type != RtpPayloadType.MP3)
                                        {
                                            this.reissueBagBuf = new byte[txBuf.Length];
                                            Array.Copy(txBuf, this.reissueBagBuf, txBuf.Length);
                                        }
                                    }
                                }
                                // One pause per burst, not per packet. The loop ends after a burst
                                // whose last read returned fewer than packetLen bytes, or once the
                                // flag is cleared.
                                System.Threading.Thread.Sleep(this.trg_eatch_pkt_delay_time);
                            }
                            while ((remainderDataLen >= this.packetLen) && this.rtpTrgRunningFlag);
                            #endregion
                        }
                    }
                }
                catch
                {
                    // Any failure, from a missing file to a bind error or an interrupted sleep,
                    // ends the task through the stop path below.
                    this.rtpTrgRunningFlag = false;
                }
                #region end task or the next scheduled tasks execution
                // Because of short-circuit evaluation, TrgGetPlayModeControl runs only while the
                // flag is still set, so a stopped task does not move TuneIndex.
                if (!rtpTrgRunningFlag || this.TrgGetPlayModeControl())
                {
                    {
                        int TaskCtn = 2;
                        do
                        {
                            // The stop command is sent twice with two-byte terminal ids; trgRtp is
                            // still null here when the failure came before the first socket was
                            // created.
                            CommFunction.PacketAndSendTrgCmd(eServerCmd.SYSTEM_TRG_STOP_TRG, this.audio_type, this.trgRtp, this.trgRctpEndPoint, this.exeTrg, TrgStopGetOutputTerminalIdList());
                        }
                        while (--TaskCtn > 0);
                        if (this.trgRtp != null)
                        {
                            if (exeTrg != null)
                            {
                                // After a failed bind the group was never joined.
                                try { this.trgRtp.DropMulticastGroup(exeTrg.GrpIP); } catch { }
                            }
                            this.trgRtp.Close();
                            this.trgRtp = null;
                            this.trgRtpEndPoint = null;
                        }
                        // Clearing rtcpTrgRunningFlag ends the RTCP thread's polling loop, and
                        // that thread then closes its own socket.
                        this.rtcpTrgRunningFlag = false;
                        this.rtpTrgRunningFlag = false;
                    }
                    return;
                }
                else
                {
                    // The switch-tune command is sent four times, then the outer loop plays the
                    // tune at the new TuneIndex.
                    int TaskCtn = 4;
                    do
                    {
                        CommFunction.PacketAndSendSwitchTuneCmd(this.exeTrg, this.audio_type, this.trgRtp, this.trgRctpEndPoint);
                    }
                    while (--TaskCtn > 0);
                }
                #endregion
            }
        }

        /// <summary>
        /// Receives on GrpPort + 1 until rtcpTrgRunningFlag is cleared, polling Available and
        /// sleeping 2 ms when nothing is waiting. Any exception ends the loop silently. The finally
        /// block always clears the flag, closes the socket and clears trgRtcpThread.
        /// </summary>
        private void TrgRtcpPlayTaskThread()
        {
            this.rtcpTrgRunningFlag = true;

            IPEndPoint rtcpRemote = new IPEndPoint(exeTrg.GrpIP, exeTrg.GrpPort + 1);
            try
            {
                this.trgRtcp = new UdpClient(AddressFamily.InterNetwork);
                this.trgRtcp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.trgRtcp.Client.Bind(new IPEndPoint(this.localIP, exeTrg.GrpPort + 1));
                this.trgRtcp.Ttl = 128;
                this.trgRtcp.MulticastLoopback = false;
                this.trgRtcp.JoinMulticastGroup(exeTrg.GrpIP, this.localIP);

                while (this.rtcpTrgRunningFlag)
                {
                    if (this.trgRtcp.Available > 0)
                    {
                        byte[] rxBuf = new byte[this.trgRtcp.Available];
                        // Receive replaces rtcpRemote with the sender's address.
                        rxBuf = this.trgRtcp.Receive(ref rtcpRemote);
                        if (rxBuf.Length >= CommFunction.stream_min_len)
                        {
                            {
                                this.trgOfflineTimeCtn = 0;
                                // Only datagrams with the fixed values in bytes 0, 1 and 3 are
                                // inspected further, but any datagram of at least stream_min_len
                                // bytes has already reset the offline counter.
                                if ((rxBuf[0] == 90) && (rxBuf[1] == 165) && (5 == rxBuf[3]))
                                {
                                    // A count above stream_h_pkt_ctn or below stream_l_pkt_ctn
                                    // advances dymic_ctn by one, wrapping at the terminal count:
                                    // with three terminals it goes 0, 1, 2, 0.
                                    if (rxBuf[CommFunction.stream_offset] > CommFunction.stream_h_pkt_ctn)
                                    {
                                        if (++this.dymic_ctn >= exeTrg.OutTerminalList.Count)
                                        {
                                            this.dymic_ctn = 0;
                                        }
                                    }
                                    else if (rxBuf[CommFunction.stream_offset] < CommFunction.stream_l_pkt_ctn)
                                    {
                                        if (++this.dymic_ctn >= exeTrg.OutTerminalList.Count)
                                        {
                                            this.dymic_ctn = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(2);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                this.rtcpTrgRunningFlag = false;
                if (this.trgRtcp != null)
                {
                    if (exeTrg != null)
                    {
                        // After a failed bind the group was never joined.
                        try { this.trgRtcp.DropMulticastGroup(exeTrg.GrpIP); } catch { }
                    }
                    this.trgRtcp.Close();
                    this.trgRtcp = null;
                }
                this.trgRtcpThread = null;
            }
        }

        /// <summary>
        /// Stops and joins the worker threads only while their flags are set, then clears both
        /// flags. The RTP thread is woken, not aborted, so that it still sends the stop command
        /// and releases its socket.
        /// </summary>
        public void StopCurRunTask()
        {
            if (this.rtpTrgRunningFlag)
            {
                this.rtpTrgRunningFlag = false;
                // Interrupt wakes the thread from its Sleep with ThreadInterruptedException, which
                // its catch turns into the stop path; Join then waits for that path to finish.
                this.trgTxThread.Interrupt();
                this.trgTxThread.Join();
                this.trgTxThread = null;
            }
            this.rtpTrgRunningFlag = false;

            if (this.rtcpTrgRunningFlag)
            {
                this.trgRtcpThread.Interrupt();
                this.trgRtcpThread.Abort();
                this.trgRtcpThread.Join();
                this.trgRtcpThread = null;
            }

            this.rtcpTrgRunningFlag = false;
        }

        /// <summary>
        /// While streaming, finds the first output terminal whose tID equals id and sends the start
        /// command with only that terminal's three-byte record. For a non-MP3 stream it then waits
        /// 800 ms and resends the kept first packet to the group, logging any error from that
        /// resend. An unknown id or a stopped task sends nothing.
        /// </summary>
        public void DetSpIdIncludeTask(int id)
        {
            if (this.rtpTrgRunningFlag)
            {
                for (int i = 0; i < exeTrg.OutTerminalList.Count; i++)
                {
                    if (id == exeTrg.OutTerminalList[i].tID)
                    {
                        byte[] tidBuf = new byte[3];
                        tidBuf[0] = (byte)(id >> 0);
                        tidBuf[1] = (byte)(id >> 8);
                        tidBuf[2] = exeTrg.OutTerminalList[i].ZoneSelStatuse;

                        int taskCtn = 2;
                        do
                        {
                            CommFunction.PacketAndSendTrgCmd(eServerCmd.GRP_STREAM_TTS, this.audio_type, null, null, exeTrg, tidBuf);
                        }
                        while (--taskCtn > 0);
                        if (this.audio_type != RtpPayloadType.MP3)
                        {
                            try
                            {
                                System.Threading.Thread.Sleep(eqtch_fpkt_delay_const);
                                this.trgRtp.Send(this.reissueBagBuf, this.reissueBagBuf.Length, this.trgRtpEndPoint);
                            }
                            catch (Exception e) { SelmeTro.WavToMp3.CreateLogFiles cpgLog = new SelmeTro.WavToMp3.CreateLogFiles(); cpgLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, e.ToString() + " " + e.StackTrace + "  " + e.Source); }
                        }
                        break;
                    }
                }
            }
        }

        public bool DetTrgTaskWorkStatus()
        {
            return this.rtpTrgRunningFlag;
        }
    }


}
