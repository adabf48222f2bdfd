/*
 * Drives one network audio task inside a WPF control. It streams either local audio files or live
 * sound-card capture as RTP packets to the task's multicast group, and tells the listed terminals
 * to join, switch, pause or leave that stream. ServerPlayCtl checks the lists and then starts one
 * of two sender paths, each alongside ThreadNetTaskRTCP, which listens on the group port plus one.
 * Files go through ThreadNetTaskPlay; capture goes through ThreadCapTaskPlay and then
 * ReceiveSampleCapsCallBack. The UI thread and these workers share comParam (play state, track
 * index, seek position and sockets) and the flags rtpPRunningFlag and upOrDwTuneFlag, and workers
 * reach controls only through the Dispatcher. Stopping goes through AbortPlayThread, which sends
 * stop commands before closing sockets and resetting the UI. Tunes and terminals are each kept as
 * a pair of parallel collections, most edits are saved at once through XmlOperation under the task
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using SelmeTro.WavToMp3;
using SelmeTro.Media;
using System.IO;
using System.Management;
using Shell32;
using System.Diagnostics.Eventing.Reader;
using CSCore;
using Microsoft.Win32;


namespace SelmeTro
{
    /// <summary>
    /// 网络语音程序
    /// </summary>
    public partial class NetPlayer : UserControl
    {
        #region 基本定义 
        /// <summary>
        /// Control height in pixels when expanded. MaxCurWnd and btnExorNormal_Click use it when
        /// rows 2 to 6 get their saved heights back; NET_TASK_MINWDHIGH below is used when those
        /// rows are zeroed.
        /// </summary>
        private readonly int NET_TASK_WDHIGH = 280;
        private readonly int NET_TASK_MINWDHIGH = 106;
        /// <summary>
        /// Sender thread: runs ThreadNetTaskPlay for file playback or ThreadCapTaskPlay for
        /// capture. Several stop paths set it to null, and track switches interrupt it.
        /// </summary>
        private Thread threadNetTaskTx;
        /// <summary>
        /// Receiver thread running ThreadNetTaskRTCP; that method's finally block clears this
        /// reference.
        /// </summary>
        private Thread threadNetTaskRx;
        /// <summary>
        /// Watchdog count of 2-second netPlayTimeOverTimer ticks. Each chunk read in
        /// ReceiveSampleCapsCallBack resets it to 0, and OverTimeCallBackFn aborts the task when it
        /// reaches 10, about 20 seconds without capture data.
        /// </summary>
        private int netPlayTimeCtn;
        /// <summary>
        /// True while the terminals are muted; it selects the disabled volume icons and lets
        /// btVolCtl_Click restore playVolBak.
        /// </summary>
        private bool volMuteCtl;             //音量设静音控制标志位
        /// <summary>
        /// Chooses the play button image at the end of ServerPlayCtl. NETPLAYER_ICON_PLAYING is set
        /// whenever the task is paused or stopped, and NETPLAYER_ICON_PAUSE while it plays.
        /// </summary>
        private ePlayImageState playCtlIcon;
        public string curTime;
        public string totalTime;

        public eNetPlayWindState windSt;//窗体当前状态

        public int curProcessPos;

        /// <summary>
        /// Bytes of one second of the current file, expressed as whole packets of
        /// comParam.packetSize. PlayTimeDisplayCallBackFn adds this times packetSize, plus
        /// eatchSecPktCtnOver, to the progress slider each second.
        /// </summary>
        public int eatchSecPktCtn;
        /// <summary>
        /// Remainder of that per-second byte count after whole packets, so the slider advances by
        /// exactly bit rate × 1000 / 8 bytes per tick.
        /// </summary>
        public int eatchSecPktCtnOver;
        /// <summary>
        /// Seconds played in the current track. The display timer increments it, and a seek
        /// recomputes it from the slider.
        /// </summary>
        public int curPlayTime;

        public FileInfo fInfo;
        public CAudioFileInfo fileInfo;
        /// <summary>
        /// Heights of grid rows 2 to 6, saved in the constructor before any collapse, so expanding
        /// restores exactly what the XAML defined.
        /// </summary>
        private GridLength[] npHight;

        //语音采集相关参数
        private bool writeHeadFlag;
        /// <summary>
        /// Index into CAudioCapRec.CapDevices when source is 1, or into RenderDevices otherwise.
        /// SetAudioCapThread finds it by matching the chosen device text.
        /// </summary>
        private byte capEqtIndex;
        public RtpPayloadType audio_type;
        private AudioMeterModel audioMeter = null;
        /// <summary>
        /// These four carry state from one capture callback to the next, so one packet may be
        /// completed from bytes delivered by two callbacks. ThreadCapTaskPlay zeroes them before
        /// each capture session.
        /// </summary>
        private int ctn = 0;        //到达最大缓存的字节数量
        private int len = 0;        //读取字节数
        private int ptr = 0;        //缓冲指针偏移量
        private int which_buf = 0;//0 = buf1;1 = buf2;
        //音频处理buf及参数
        private byte[] samepleBuf1;
        /// <summary>
        /// samepleBuf1 above and samepleBuf2 take turns as the buffer being filled, each exactly
        /// samplePktLen bytes. samepleBuf3 holds one whole extra packet when a single read
        /// overfills both.
        /// </summary>
        private byte[] samepleBuf2;
        private byte[] samepleBuf3;

        /// <summary>
        /// Suffix " - &lt;bit rate text&gt; " added to the play time label; ThreadNetTaskPlay
        /// rebuilds it for each track.
        /// </summary>
        private string strBitsRate = null;
        /// <summary>
        /// Packet builder used only by the capture path; ThreadNetTaskPlay creates its own local
        /// RtpPacket.
        /// </summary>
        private RtpPacket rtpPacket = new RtpPacket();
        /// <summary>
        /// Last built capture packet. reissueBagBuf is filled from it by Array.Copy into a new
        /// array.
        /// </summary>
        private byte[] txBuf;
        /// <summary>
        /// Display texts of input devices and of output devices, rebuilt by GetCurEqtAudioDecDsc. A
        /// device's position here matches its position in CAudioCapRec.CapDevices or RenderDevices,
        /// which is how capEqtIndex and sourceIndex are found.
        /// </summary>
        private ObservableCollection<string> audioDevInDscList = new ObservableCollection<string>();
        private ObservableCollection<string> audioDevOutDscList = new ObservableCollection<string>();


        /// <summary>
        /// Run flag of the sender. ThreadNetTaskPlay loops while it is true, and clearing it from
        /// another thread ends playback after the current burst. It also gates the display timer
        /// and volume sends.
        /// </summary>
        public bool rtpPRunningFlag;
        /// <summary>
        /// Loop flag of ThreadNetTaskRTCP. AbortPlayThread clears it, and so does the end of
        /// ThreadNetTaskPlay when the RTCP socket exists.
        /// </summary>
        private bool rtcpPRunningFlag;
        /// <summary>
        /// Copy of the first RTP packet of the current stream: a non-MP3 file track, or the capture
        /// stream. It is resent to terminals added while playing, so they get that packet even
        /// though they joined late.
        /// </summary>
        public byte[] reissueBagBuf = null;

        /// <summary>
        /// Milliseconds slept between bursts of file packets, derived for each track from the bit
        /// rate in ThreadNetTaskPlay.
        /// </summary>
        private int eatch_pkt_delay_time = 0;
        /// <summary>
        /// Counter bumped by ThreadNetTaskRTCP for reports outside the packet-count range, wrapped
        /// at the terminal count. It is reset to 0 when a track or capture starts.
        /// </summary>
        private int dymic_ctn = 0;               //切歌或者WAV文件播放结束计数
        /// <summary>
        /// Set before the sender is interrupted for a manual track switch. The play loop then
        /// treats the resulting exception as no error and skips GetPlayControl, so the chosen
        /// tuneIndex is kept. It is cleared at the start of each track.
        /// </summary>
        private bool upOrDwTuneFlag = false;
        //语音流参数
        private int rtpTimestamp = 0;               //音频采样帧
        /// <summary>
        /// Capture-path RTP sequence number. It starts at 100 and keeps counting across capture
        /// sessions of this control.
        /// </summary>
        private int sqn=100;
        /// <summary>
        /// Parameters shared by the UI and worker threads: attributes, lists, play state, seek
        /// position and the sockets.
        /// </summary>
        public CNetPlayTaskParam comParam;
        /// <summary>
        /// Display names, index for index with comParam.tuneList, which holds the full paths. Every
        /// add, move or remove here changes both.
        /// </summary>
        public ObservableCollection<string> tuneNameList;
        /// <summary>
        /// One "name/ip/port/eqtNum/eqtType/eqtTypeEx/selZone" string per terminal, index for index
        /// with comParam.ternminalList. Field 3 is parsed back as the terminal number when commands
        /// are built.
        /// </summary>
        public ObservableCollection<string> terminalEqtList;

       

        /// <summary>
        /// Arms a drag of a tune after a left press. It is cleared on release, on leaving the list,
        /// and when the drag starts.
        /// </summary>
        private bool btnPushFlag;
        private CancellationTokenSource taskCancelCtl = new CancellationTokenSource();

        /// <summary>
        /// When true and fkPlayParameter is set, the end of playback raises
        /// FunctionKeyStopNetTaskMsg and returns without resetting this control's UI.
        /// </summary>
        public bool fnCreateFlag;

        /// <summary>
        /// Index of the tune list item under the cursor during a drag, -1 when none.
        /// listbTuneListCtl_Drop moves the dragged item there.
        /// </summary>
        private int ItemUnderDragCursor = -1;

        /// <summary>
        /// Arms a drag of an audio device text. A left press on the device list sets it, and the
        /// next mouse move clears it.
        /// </summary>
        private bool btnRightPushFlag;
        /// <summary>
        /// Snapshot of the selected tune names, taken before they are removed.
        /// </summary>
        List<string> dropContext = new List<string>();

        /// <summary>
        /// Milliseconds waited after sending start commands, before the first packet or a resent
        /// first packet, giving terminals time to join the group.
        /// </summary>
        public readonly int eqtch_fpkt_delay_const = 600;
        #endregion
        /// <summary>
        /// One-second UI timer for the play time and slider. It is created on the UI thread for
        /// each track and stopped when a track ends or the task stops.
        /// </summary>
        private DispatcherTimer netPlayTimeDisplayTimer = null;
        /// <summary>
        /// Two-second watchdog used only for capture tasks; see netPlayTimeCtn.
        /// </summary>
        private DispatcherTimer netPlayTimeOverTimer=null;

        //获取自定义事件关联回调函数句柄信息

        public CFnkeyPlayerParameter fkPlayParameter
        {
            get;
            set;
        }
        /// <summary>
        /// Capture and recording helper. ThreadCapTaskPlay connects its DataAvailable and Stopped
        /// events to the two capture callbacks in this class.
        /// </summary>
        private CAudioCapRec audioCap
        {
            get;
            set;
        }
        /// <summary>
        /// Events to the parent. RemoveSpeicyNetTaskMsg passes this control as sender.
        /// CallParentOpenTerminalWindMsg and FunctionKeyStopNetTaskMsg pass the task ID.
        /// ReleaseTerminalSelMsg passes nulls. SameEqtDetMsg passes a CSmaeEqtDetParameter, and its
        /// handler answers through alreadyBeingOtherTaskFlag.
        /// </summary>
        public event EventHandler RemoveSpeicyNetTaskMsg;
        public event EventHandler CallParentOpenTerminalWindMsg;
        public event EventHandler FunctionKeyStopNetTaskMsg;
        public event EventHandler ReleaseTerminalSelMsg;
        public event EventHandler SameEqtDetMsg;
        /// <summary>
        /// Shows the stored task name as title and creates fkPlayParameter only on the first call,
        /// so later calls keep the first terminal and index given.
        /// </summary>
        public void SetFnKeyPlayerSpecialParameter(string  nName, CTerminalInfo tn, byte index)
        {
            lbNetPlayTitlNameCtl.Content = comParam.attirbule.taskName;
            if (fkPlayParameter == null)
            {
                fkPlayParameter = new CFnkeyPlayerParameter(true, tn, index);
            }
        }



        //音频采集相关的定义
        #region 语音采集相关函数

        readonly int firstPktCtn = 24;
        /// <summary>
        /// With firstPktCtn above: the first burst of a track sends 24 packets and each later burst
        /// 16, each burst followed by eatch_pkt_delay_time of sleep.
        /// </summary>
        readonly int fafterPktCtn = 16;

        //音频输入音量设置
        private void RaiseVolume(ref byte[] buf, int size, double volMul, int uRepeat=1 )
        {

            // Scales 16-bit little-endian samples in place, applying volMul uRepeat times. Each
            // step reads two bytes, so size must be even and no more than buf.Length. For bytes
            // 0x10, 0xFF (sample -240) and volMul 2, the result -480 is written back as 0x20,
            // 0xFE.
            if (size <= 0) return;

            for (int i = 0; i < size; i += 2)
            {
                short sample = (short)buf[i + 1];

                sample = (short)(((int)buf[i]) | (((int)buf[i + 1]) << (8*1)));

                short j = sample;

                for (int k = 0; k < uRepeat; k++)
                {
                    j = (short)(j * volMul);
                    if (j < -32768) j = -32768;
                    else if (j > 32767) j = 32767;
                }

                sample = (short)(j & 0xffff);

                buf[i] = (byte)(sample & 0xff);
                buf[i + 1] = (byte)(sample >> 8);
            }
        }

        //语音采集回调
        void ReceiveSampleCapsCallBack(object sender, CSCore.SoundIn.DataAvailableEventArgs e)
        {
            // Each read pulls up to two packets' worth of converted audio into the current
            // ping-pong buffer. When that buffer reaches samplePktLen, it is sent as one PCMU RTP
            // packet and filling moves to the other buffer with the leftover bytes. Any exception
            // ends capture and closes the RTP socket.
            try
            {
                bool jump_toFlag = false;

                // Twice the packet length, so one read can complete the current buffer and still
                // fill a whole extra packet; the overflow branches handle that case.
                byte[] tempPacket = new byte[comParam.attirbule.fmt.samplePktLen * 2];

                // Loops until the converted source has no more data for this callback.
                while ((len = audioCap.convertedSource.Read(tempPacket, 0, tempPacket.Length)) > 0)
                {

                    bool sendFlags = false;

                    // Any captured data restarts the watchdog count that OverTimeCallBackFn
                    // checks.
                    netPlayTimeCtn = 0;

                    if (which_buf == 0)
                    {
                        // The read fits without completing samepleBuf1, so it is appended and no
                        // packet is sent.
                        if (ptr + len < comParam.attirbule.fmt.samplePktLen)
                        {
                            // While paused, the buffer is zeroed instead of filled, yet ptr still
                            // advances, so silent packets keep the same timing as real ones.
                            if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)
                            {
                                Array.Clear(samepleBuf1, 0, samepleBuf1.Length);
                            }
                            else
                            {
                                Array.Copy(tempPacket, 0, samepleBuf1, ptr, len);
                            }
                            ptr += len;
                        }
                        else
                        {
                            // The read completes samepleBuf1; ctn is how many bytes it still
                            // needed. Example with samplePktLen 320, ptr 200 and len 640: ctn is
                            // 120, leaving 520 bytes, more than one packet. So samepleBuf3 takes
                            // bytes 120 to 439, samepleBuf2 gets bytes 440 to 639, and ptr ends at
                            // 200.
                            ctn = comParam.attirbule.fmt.samplePktLen - ptr;

                            if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)
                            {
                                Array.Clear(samepleBuf1, 0, samepleBuf1.Length);
                            }
                            else
                            {
                                Array.Copy(tempPacket, 0, samepleBuf1, ptr, ctn);
                            }

                            // When the read exactly fills the buffer, the else branch below
                            // restarts the next buffer at 0.
                            if (ptr + len > comParam.attirbule.fmt.samplePktLen)//全满还有剩余
                            {
                                ptr = len - ctn;
                                // Leftover bigger than a packet. The first samplePktLen leftover
                                // bytes become the extra packet in samepleBuf3, sent right after
                                // samepleBuf1, and the rest starts samepleBuf2.
                                if (ptr > comParam.attirbule.fmt.samplePktLen)//两个buf都溢出
                                {
                                    ptr -= comParam.attirbule.fmt.samplePktLen;

                                    Array.Copy(tempPacket, ctn + comParam.attirbule.fmt.samplePktLen, samepleBuf2, 0, ptr > comParam.attirbule.fmt.samplePktLen ? comParam.attirbule.fmt.samplePktLen : ptr);
                                    Array.Copy(tempPacket, ctn, samepleBuf3, 0, comParam.attirbule.fmt.samplePktLen);

                                    jump_toFlag = true;

                                }
                                else
                                {
                                    // Leftover fits in samepleBuf2, which then continues filling
                                    // at ptr.
                                    Array.Copy(tempPacket, ctn, samepleBuf2, 0, ptr);
                                }
                            }
                            else
                            {
                                ptr = 0;//缓冲首指针从0开始
                            }

                            // Filling switches to samepleBuf2 before samepleBuf1 is sent, matching
                            // where the leftover was stored.
                            which_buf = 1;
                            // Only the first packet of a capture session is passed to
                            // takePcmPacket. which_buf starts at 0, so that packet always comes
                            // from samepleBuf1.
                            if (writeHeadFlag)
                            {
                                audioCap.takePcmPacket(ref samepleBuf1, comParam.attirbule.fmt);
                            }
                            // Recording writes packets in the order they are sent, so the extra
                            // packet follows samepleBuf1 in the WAV file.
                            if (audioCap.enableRecFlag)
                            {
                                audioCap.WavFilesWrite(samepleBuf1, comParam.attirbule.fmt.samplePktLen);
                                if (jump_toFlag)
                                {
                                    audioCap.WavFilesWrite(samepleBuf3, comParam.attirbule.fmt.samplePktLen);
                                }
                            }

                            // The timestamp rises by 160 per packet and the payload type is PCMU,
                            // whatever samplePktLen and format are set.
                            rtpTimestamp += 160;//set timestamp
                            txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.PCMU, sqn++, rtpTimestamp, samepleBuf1, comParam.attirbule.fmt.samplePktLen);
                            // sendFlags stays false here, so the level meter is refreshed only
                            // after samepleBuf2 packets, once every two packets.
                            sendFlags = false;
                            comParam.playRtpTx.Send(txBuf, txBuf.Length, comParam.ipEndRtpPoint);

                            if(jump_toFlag)
                            {
                                jump_toFlag = false;
                                rtpTimestamp += 160;//set timestamp
                                txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.PCMU, sqn++, rtpTimestamp, samepleBuf3, comParam.attirbule.fmt.samplePktLen);
                                comParam.playRtpTx.Send(txBuf, txBuf.Length, comParam.ipEndRtpPoint);
                               
                            }

                            if (writeHeadFlag)//首包用于终端用户初始化解码等操作
                            {
                                writeHeadFlag = false;
                                // The first packet goes into a new array, so later builds into
                                // txBuf do not change what GetUserSelTerminal and
                                // lboxTerminalListCtl_Drop resend to late terminals.
                                reissueBagBuf = new byte[txBuf.Length];
                                Array.Copy(txBuf, reissueBagBuf, txBuf.Length);
                            }
                        }
                    }
                    else if (ptr + len < comParam.attirbule.fmt.samplePktLen)
                    {
                        if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)
                        {
                            Array.Clear(samepleBuf2, 0, samepleBuf2.Length);
                        }
                        else
                        {
                            
                            Array.Copy(tempPacket, 0, samepleBuf2, ptr, len);
                        }
                        ptr += len;
                    }
                    else
                    {
                        ctn = comParam.attirbule.fmt.samplePktLen - ptr;

                        if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)
                        {
                            Array.Clear(samepleBuf2, 0, samepleBuf2.Length);
                        }
                        else
                        {
                            Array.Copy(tempPacket, 0, samepleBuf2, ptr, ctn);
                        }

                        // Entered only when the buffer is full or over. With an exact fill, ptr
                        // becomes 0 and the copy below moves zero bytes.
                        if (ptr + len >= comParam.attirbule.fmt.samplePktLen)//全满还有剩余
                        {
                            ptr = len - ctn;
                            if (ptr > comParam.attirbule.fmt.samplePktLen)//两个buf都溢出
                            {
                                ptr -= comParam.attirbule.fmt.samplePktLen;

                                Array.Copy(tempPacket, ctn + comParam.attirbule.fmt.samplePktLen, samepleBuf1, 0, ptr > comParam.attirbule.fmt.samplePktLen ? comParam.attirbule.fmt.samplePktLen : ptr);
                                Array.Copy(tempPacket, ctn, samepleBuf3, 0, comParam.attirbule.fmt.samplePktLen);

                                jump_toFlag = true;
                            }
                            else
                            {
                                Array.Copy(tempPacket, ctn, samepleBuf1, 0, ptr);
                            }
                        }
                        else
                        {
                            ptr = 0;//缓冲首指针从0开始
                        }

                        which_buf = 0;
                        if (audioCap.enableRecFlag)
                        {
                            audioCap.WavFilesWrite(samepleBuf2, comParam.attirbule.fmt.samplePktLen);
                            if (jump_toFlag)
                            {
                                audioCap.WavFilesWrite(samepleBuf3, comParam.attirbule.fmt.samplePktLen);
                            }
                        }

                        rtpTimestamp += 160;//set timestamp
                        txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.PCMU, sqn++, rtpTimestamp, samepleBuf2, comParam.attirbule.fmt.samplePktLen);
                        // Marks that a samepleBuf2 packet was sent, which lets the meter refresh
                        // at the end of this pass.
                        sendFlags = true;
                        comParam.playRtpTx.Send(txBuf, txBuf.Length, comParam.ipEndRtpPoint);

                        if (jump_toFlag)
                        {
                            jump_toFlag = false;
                            rtpTimestamp += 160;//set timestamp
                            txBuf = rtpPacket.TakekRtpPacket(RtpPayloadType.PCMU, sqn++, rtpTimestamp, samepleBuf3, comParam.attirbule.fmt.samplePktLen);
                            comParam.playRtpTx.Send(txBuf, txBuf.Length, comParam.ipEndRtpPoint);

                        }
                    }

                    if (sendFlags)
                    {
                        // pbarCtl is a UI control, so the peak value is set through the
                        // Dispatcher.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                        {
                            pbarCtl.Value = audioMeter.audioMeterInformation.PeakValue;
                        }));
                    }

                }

            }
            catch
            {
                // Any failure in the loop, including a send on a closed socket, stops capture,
                // leaves the multicast group and closes the RTP socket. rtpPRunningFlag and the
                // play state are not changed here.
                audioCap.stopCapSample();
                comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr);
                comParam.playRtpTx.Close();
                if (comParam.ipEndRtpPoint != null) { comParam.ipEndRtpPoint = null; }
                comParam.playRtpTx = null;
                threadNetTaskTx = null;
            }
        }
        //音频采集停止状态回调
        void StopSampleCapsCallBack(object sender, CSCore.SoundIn.RecordingStoppedEventArgs e)
        {
            // Runs when capture ends. It clears the meter, and forgets the sender thread only when
            // the task is no longer marked running.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                pbarCtl.Value = 0;
                if (!rtpPRunningFlag)
                {
                    threadNetTaskTx = null;
                }
            }));
        }
        #endregion
        /// <summary>
        /// Rebuilds the input list, the output list or both from CAudioCapRec, and puts the device
        /// for comParam.attirbule.sourceIndex in lboxSelAudioDevCtl. itemIndex gets bit 0 for
        /// inputs and bit 1 for outputs, 3 for both. Names not ending in ')' get "  ..." added. An
        /// index past the end shows the last device, -1 becomes 0, and no devices sets -1.
        /// </summary>
        private void GetCurEqtAudioDecDsc( ECaptureMode mode)
        {

            if (mode == ECaptureMode.Capture)
            {
                audioDevInDscList.Clear();
            }
            else if (mode == ECaptureMode.LoopbackCapture)
            {
                audioDevOutDscList.Clear();
            }
            else//除以上方式都需要清空对应list
            {
                audioDevInDscList.Clear();
                audioDevOutDscList.Clear();
            }
            // Cleared once, so in the combined mode both an input entry and an output entry end up
            // in it.
            lboxSelAudioDevCtl.Items.Clear();
            string temp = string.Empty;
            byte itemIndex = 0;
            if (mode == ECaptureMode.Capture)
            {
                itemIndex |= 1;
            }
            else if (mode == ECaptureMode.LoopbackCapture)
            {
                itemIndex |= (1 << 1);
            }
            else
            {
                itemIndex |= 0 + 1 + (1 << 1);//表示捕获被监控的声卡和扬声器
                
            }

            if ((itemIndex & 1) > 0)
            {
                CAudioCapRec.getInputDevice();
                //将被监控的声卡添加到选择声卡列表中
                foreach (var casp in CAudioCapRec.CapDevices)
                {
                    char[] charArray = casp.FriendlyName.ToCharArray();
                    if (charArray[charArray.Length - 1] != ')')
                    {
                        temp = casp.FriendlyName + "  ...";
                    }
                    else
                    {
                        temp = casp.FriendlyName;
                    }
                    audioDevInDscList.Add( temp);
                }
                //将被监控的声卡添加到选择声卡列表中
                if (audioDevInDscList.Count > 0)
                {
                    // sourceIndex is shared by both lists. An index beyond this list shows its
                    // last device without changing the stored index.
                    if (comParam.attirbule.sourceIndex >= audioDevInDscList.Count)
                    {
                        lboxSelAudioDevCtl.Items.Add(audioDevInDscList[audioDevInDscList.Count - 1]);
                    }
                    else
                    {
                        if(comParam.attirbule.sourceIndex ==-1)
                        {
                            comParam.attirbule.sourceIndex = 0;
                        }
                        lboxSelAudioDevCtl.Items.Add(audioDevInDscList[comParam.attirbule.sourceIndex]);
                    }
                }
                else
                {
                    comParam.attirbule.sourceIndex = -1;
                }
            }
            // Bit 1 set: scan render devices for loopback capture. This can overwrite the
            // sourceIndex the input scan just settled; with no outputs it becomes -1.
            if ((itemIndex & (1 << 1)) > 0)
            {
                CAudioCapRec.getOutputDevice();
                foreach (var casp in CAudioCapRec.RenderDevices)
                {
                    char[] charArray = casp.FriendlyName.ToCharArray();
                    if (charArray[charArray.Length - 1] != ')')
                    {
                        temp = casp.FriendlyName + "  ...";
                    }
                    else
                    {
                        temp = casp.FriendlyName;
                    }
                    audioDevOutDscList.Add(temp);
                }
                if (audioDevOutDscList.Count > 0)
                {
                    if (comParam.attirbule.sourceIndex >= audioDevOutDscList.Count)
                    {
                        lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[audioDevOutDscList.Count - 1]);
                    }
                    else
                    {
                        if (comParam.attirbule.sourceIndex == -1)
                        {
                            comParam.attirbule.sourceIndex = 0;
                        }
                        lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[comParam.attirbule.sourceIndex]);
                    }
                }
                else
                {
                    comParam.attirbule.sourceIndex = -1;
                }   
            }
            
        }

        //功能键播放器：无保存参数的任务
        public NetPlayer(int taskid) : this(taskid, null)
        {
        }

        /// <summary>
        /// Builds the control. When npParm is given, it copies the saved task into comParam and
        /// fills both display lists; with null it starts an empty task holding only the ID.
        /// InitializeComponent must run first, because row heights and controls are read right
        /// after it.
        /// </summary>
        public NetPlayer(int taskid, CNetPlayTaskParam npParm)
        {
            this.InitializeComponent();//组件初始化
            
            npHight = new GridLength[5];
            for (int i = 0; i < 5; i++)
            {
                // Grid rows 2 to 6 are the rows that collapsing hides and expanding restores.
                npHight[i] = gdNetPlayCtl.RowDefinitions[2 + i].Height;
            }

            comParam = new CNetPlayTaskParam();//创建通用参数对象

            comParam.attirbule.taskID = taskid;

            tuneNameList = new ObservableCollection<string>();

            terminalEqtList = new ObservableCollection<string>();

            audioCap = new CAudioCapRec();

            // Lists input and output devices once at creation; the right-click refresh items
            // rebuild one kind later.
            GetCurEqtAudioDecDsc( ECaptureMode.CaptureAndLoopback);

            listbTuneListCtl.ItemsSource = tuneNameList;
            lboxTerminalListCtl.ItemsSource = terminalEqtList;

            comParam.attirbule.taskName = null;
            
            lbNetPlayTitlNameCtl.Content = comParam.attirbule.taskName;

            playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;

            windSt = eNetPlayWindState.NETPLAYER_WDST_NORMAL;
            this.Height = NET_TASK_WDHIGH;
            //播放时间
            //当前播放时间
            curTime = "00:00:00";
            //播放时间+歌曲时间(获取后赋值)
            totalTime = " / 00:00:00";
            //播放时间控件显示
            lbPlayTime.Content += curTime + totalTime;
            //播放进度器不可见
            sdProcessCtl.IsEnabled = false;
            //终端音量控制
            lbVolValueCtl.Content = comParam.attirbule.playVol.ToString();
            //开启歌曲列表选项响应
            listbTuneListCtl.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(listbTuneListCtl_MouseLeftButtonDown), true);
            // handledEventsToo is true, so these handlers run even when the list box has already
            // marked the mouse event handled.
            lboxAudioDevListCtl.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(lboxAudioDevListCtl_MouseLeftButtonDown), true);

            dropContext = new List<string>();
            lboxTerminalListCtl.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(lboxTerminalListCtl_MouseRightButtonDown), true);
            listbTuneListCtl.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(listbTuneListCtl_MouseRightButtonDown), true);

            //语音流参数
            rtpTimestamp = 0;               //音频采样帧

            lbVolValueCtlDsp.Visibility = System.Windows.Visibility.Hidden;
            // npParm is null for function-key players, which keep the defaults and the ID.
            if (npParm != null)//初始化音频数据
            {

                comParam.attirbule.source = npParm.attirbule.source;
                comParam.attirbule.sourceIndex = npParm.attirbule.sourceIndex;

                // Restores the selected capture device before SelSourceSel binds the device list
                // for that source.
                AddSelAudioDevIndex();

                if (comParam.attirbule.source > 0)
                {
                    AudioSourceDisplayCtl(false);
                }
                else
                {
                    AudioSourceDisplayCtl(true);
                }
                SelSourceSel();
                comParam.attirbule.fmt.samplePreSec = npParm.attirbule.fmt.samplePreSec;
                comParam.attirbule.fmt.bitSampleDeep = npParm.attirbule.fmt.bitSampleDeep;
                comParam.attirbule.fmt.sampleChannel = npParm.attirbule.fmt.sampleChannel;
                comParam.attirbule.fmt.samplePktLen = npParm.attirbule.fmt.samplePktLen;
                comParam.attirbule.isExpanded = npParm.attirbule.isExpanded;
                comParam.attirbule.fmt.enable_rec_flag = npParm.attirbule.fmt.enable_rec_flag;
                //优先级及错误检查控制
                if ((npParm.attirbule.audioPriorty) > 255)
                {
                    comParam.attirbule.audioPriorty = 255;
                }
                else
                {
                    comParam.attirbule.audioPriorty = npParm.attirbule.audioPriorty;
                }
                //播放音量及播放模式
                comParam.attirbule.playVol = npParm.attirbule.playVol;
                comParam.attirbule.playVolBak = npParm.attirbule.playVolBak;//是否是静音状态控制
                comParam.attirbule.playMode = npParm.attirbule.playMode;
                // An unknown mode falls back to 0.
                if (comParam.attirbule.playMode > 4) { comParam.attirbule.playMode = 0; }

                //当前歌曲
                comParam.attirbule.tuneIndex = npParm.attirbule.tuneIndex;
                // An index past the end falls back to the last tune. An index equal to the count
                // passes here, and ThreadNetTaskPlay clamps it again before use.
                if (comParam.attirbule.tuneIndex > npParm.tuneList.Count)
                {
                    comParam.attirbule.tuneIndex = npParm.tuneList.Count - 1;
                }

                //歌曲及场地列表
                comParam.attirbule.taskName = npParm.attirbule.taskName;
                comParam.tuneList = npParm.tuneList;

                // Only the file name part of each path is shown; the full path stays in
                // comParam.tuneList at the same index.
                foreach (string s in npParm.tuneList)
                {
                    FileInfo finf = new FileInfo(s);
                    tuneNameList.Add(finf.Name);
                }

                comParam.ternminalList = npParm.ternminalList;
                for (int i = 0; i < npParm.ternminalList.Count; i++)
                {
                    // Same field order as AddTerminaToList; the command builders parse fields 3 to
                    // 6 back out of it.
                    string tstr = npParm.ternminalList[i].terminalName + "/" +
                                  npParm.ternminalList[i].ipAdr.ToString() + "/" +
                                  npParm.ternminalList[i].port.ToString() + "/" +
                                  npParm.ternminalList[i].eqtNum.ToString() + "/" +
                                  npParm.ternminalList[i].eqtType.ToString() + "/" +
                                  npParm.ternminalList[i].eqtTypeEx.ToString() + "/" +
                                  npParm.ternminalList[i].selZone.ToString();
                    terminalEqtList.Add(tstr);
                }
            }

        }

        /// <summary>
        /// Users with LevelCreatePlayer 0 get the tune menu items disabled; nothing in this class
        /// enables them again.
        /// </summary>
        private void listbTuneListCtl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //比较及初始化权限


            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                pmenuAddMusicCtl.IsEnabled = false;
                pmentSubbMusicCtl.IsEnabled = false;
                pmentRemovAllSongsCtl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same check for the terminal list menu.
        /// </summary>
        private void lboxTerminalListCtl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //比较及初始化权限


            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                pmenuListAddTerminalCtl.IsEnabled = false;
                pmentListSubbTerminalCtl.IsEnabled = false;
                pmentTerminalRemovAllCtl.IsEnabled = false;
            }
        }


        //单个任务创建参数加载
        public void NetTaskCtl_Loaded()
        {

            //终端音量控制
            sdVolCtl.Value = comParam.attirbule.playVol;
            //播放模式
            setPlayMode((eNePlayMode)comParam.attirbule.playMode);
            //标题名
            lbNetPlayTitlNameCtl.Content = comParam.attirbule.taskName;
            //优先级
            tboxPriorityCtl.Text = comParam.attirbule.audioPriorty.ToString();

        }
       
        /******************************************设备输音量控制******************************************/
        //控制终端输音量处理
        private void TerminalVolCtlProcess()
        {
            // Copies the slider into playVol and playVolBak, so a later unmute returns to this
            // value. A value of 0 switches to the mute icons; any other value ends mute only if it
            // was on. The value is saved as npAttirbue[3].
            comParam.attirbule.playVol = (int)sdVolCtl.Value;
            comParam.attirbule.playVolBak = comParam.attirbule.playVol;
            if (comParam.attirbule.playVol == 0)
            {
                volMuteCtl = true;
                //播放状态标志
               
                btnBdImageVolNCtl.Content = "icon/voldisablenormal.ico";
                btnBdImageVolMCtl.Content = "icon/voldisablemouse.ico";
            }
            else
            {
                if (volMuteCtl == true)
                {
                    volMuteCtl = false;
                    //播放状态标志
                    
                    btnBdImageVolNCtl.Content = "icon/volnormal.ico";
                    btnBdImageVolMCtl.Content = "icon/volmouse.ico";
                }
            }
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[3], comParam.attirbule.playVol.ToString());
        }
        //终端输音量控制操作完成后
        private void sdVolCtl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Same path as a mouse release, with a null event argument.
            sdVolCtl_MouseLeftButtonUp(sender, null);

        }
        //终端输音量控制
        private void sdVolCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without terminals. While a stream runs, the volume is sent twice to
            // every listed terminal.
            if (lboxTerminalListCtl.Items.Count > 0)
            {
                TerminalVolCtlProcess();

                if (rtpPRunningFlag)
                {
                    int repeat = 2;
                    do
                    {
                        CommFunction.SendTerminalVolControl((byte)comParam.attirbule.playVol, VolumeCtlGetTerminalIdList(), 1);
                     
                    } while (--repeat > 0);
                }
            }
        }
        //设备输入音量静音控制
        private void btVolCtl_Click(object sender, RoutedEventArgs e)
        {
            // The mute toggle acts only while the panel is collapsed; when expanded, the button
            // just redraws the icon from playVol. Muting saves playVol into playVolBak and sends
            // 0; unmuting sends playVolBak back.
            if (windSt != eNetPlayWindState.NETPLAYER_WDST_NORMAL)
            {
                if (volMuteCtl == true)
                {
                    volMuteCtl = false;
                    //播放状态标志
                  
                    btnBdImageVolNCtl.Content = "icon/volnormal.ico";
                    btnBdImageVolMCtl.Content = "icon/volmouse.ico";

                    comParam.attirbule.playVol = comParam.attirbule.playVolBak;
                }
                else
                {
                    volMuteCtl = true;
                    //播放状态标志
                   
                    btnBdImageVolNCtl.Content = "icon/voldisablenormal.ico";
                    btnBdImageVolMCtl.Content = "icon/voldisablemouse.ico";

                    comParam.attirbule.playVolBak = comParam.attirbule.playVol;
                    comParam.attirbule.playVol = 0;
                }
                CommFunction.SendTerminalVolControl((byte)comParam.attirbule.playVol,VolumeCtlGetTerminalIdList(), 1);
            }
            else
            {
                if(comParam.attirbule.playVol == 0)
                {
                  

                    btnBdImageVolNCtl.Content = "icon/voldisablenormal.ico";
                    btnBdImageVolMCtl.Content = "icon/voldisablemouse.ico";
                   
                }
                else
                {
                   

                    btnBdImageVolNCtl.Content = "icon/volnormal.ico";
                    btnBdImageVolMCtl.Content = "icon/volmouse.ico";
                }
            }
            // Slider and saved value follow whatever playVol is now.
            sdVolCtl.Value = (double)comParam.attirbule.playVol;
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[3], comParam.attirbule.playVol.ToString());
        }
        /****************************************播放控制线程控制****************************************/
        //开始或暂停
        public void ServerPlayCtl()
        {
            //判定是否获取到网卡信息
            if (CCommParameter.netPar.netCard.adapterInformation.Count == 0)//可以广播的网卡
            {
                // Start and pause both require at least one adapter able to broadcast.
                MessageBox.Show(this.TryFindResource("startup_invalidateneterr") as string,
                    this.TryFindResource("operation_errp") as string,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }


            //文件或终端空判定
            string strMessageCtl = null;
            // File source needs a non-empty tune list, and every source needs at least one
            // terminal.
            if (comParam.attirbule.source == 0 && tuneNameList.Count == 0)
            {
                strMessageCtl = this.TryFindResource("netplayer_tunenoneprompt") as string;
            }
            else if (terminalEqtList.Count <= 0)
            {
                strMessageCtl = this.TryFindResource("netplayer_terminalnoneprompt") as string;
            }
            else
            {
                if (comParam.attirbule.source == 0)
                {
                    if(listbTuneListCtl.SelectedIndex==-1)
                    {
                        listbTuneListCtl.SelectedIndex = 0;
                    }
                    //语音文件名是否能正常获取判定
                    if (!File.Exists(comParam.tuneList[listbTuneListCtl.SelectedIndex]))//语音文件路径不存在--当前选择索引
                    {
                        int invalidePath = 1;
                        int index = 0;
                        
                        for(index = listbTuneListCtl.SelectedIndex + 1; index < tuneNameList.Count; index++)
                        {
                            if (!File.Exists(comParam.tuneList[index]))
                            {
                                invalidePath++;
                            }
                            else
                            {
                                listbTuneListCtl.SelectedIndex = index;
                                break;
                            }
                        }

                        if (invalidePath == tuneNameList.Count)
                        {
                            strMessageCtl = this.TryFindResource("netplayer_tunepatheprompt") as string;
                        }
                        else if (listbTuneListCtl.SelectedIndex != index)
                        {
                            int upcount = tuneNameList.Count - invalidePath;
                            for (index = 0; index < upcount; index++)
                            {
                                if (!File.Exists(comParam.tuneList[index]))
                                {
                                    invalidePath++;
                                }
                                else
                                {
                                    listbTuneListCtl.SelectedIndex = index;
                                    break;
                                }
                            }
                        }
                        if (invalidePath == tuneNameList.Count)
                        {
                            strMessageCtl = this.TryFindResource("netplayer_tunepatheprompt") as string;
                        }
                    }
                }
               
            }
            //播放控制消息提示
            if (strMessageCtl != null)
            {
                MessageBox.Show(strMessageCtl,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Playing becomes paused. Input capture (source 1) cannot pause and returns. Loopback
            // capture pauses by sending zeroed packets, without a pause command.
            if (comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) //当前为播放状态
            {
                if (comParam.attirbule.source == 1)
                { return; }
               
                playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;

                comParam.playSt = eNetPlayState.NETPLAYER_PAUSE;

                // Files announce pause and resume to terminals, twice each, over the RTCP socket.
                if (comParam.attirbule.source == 0)
                {
                    int repeat = 2;
                    do
                    {
                        SendPauseCmd( true);
                    } while (--repeat > 0);
                }
            }
            else if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE) //当前为暂停状态
            {
                playCtlIcon = ePlayImageState.NETPLAYER_ICON_PAUSE;

                comParam.playSt = eNetPlayState.NETPLAYER_PLAYING;

                if (comParam.attirbule.source == 0)
                {
                    int repeat = 2;
                    do
                    {
                        SendPauseCmd( false);
                    } while (--repeat > 0);
                }

            }
            else//网络播放停止状态
            {
                // From stop, files start the play and RTCP threads, while capture first needs a
                // device.
                if (comParam.attirbule.source == 0)
                {
                    SetPlayIconStartupPlayThread();

                }
                else
                {
                    if (comParam.attirbule.sourceIndex == -1)
                    {
                        MessageBox.Show(this.TryFindResource("netplayer_sounderror") as string,
                            this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    SetAudioCapThread();
                }
                playCtlIcon = ePlayImageState.NETPLAYER_ICON_PAUSE;
                comParam.playSt = eNetPlayState.NETPLAYER_PLAYING;
                // Records the selected tune as the one playing.
                comParam.attirbule.tuneIndex = listbTuneListCtl.SelectedIndex;//命令行动态添加首次播放时置为当前选择的语音文件索引
            }

            // When paused, the button shows the pausing image; while playing, the playing image.
            if (playCtlIcon == ePlayImageState.NETPLAYER_ICON_PLAYING)
            {
                //播放赋值
                btnBdImagePlayNCtl.Content = "/icon/pausing.ico";
            }
            else
            {
                btnBdImagePlayNCtl.Content = "icon/playing.ico";
            }
        }
        /// <summary>
        /// Public entry so other code can start or pause this task the same way as the button.
        /// </summary>
        public void StartUpCurPlayWork() {
            ServerPlayCtl();
        }
        private void btnPlayOrPause_Click(object sender, RoutedEventArgs e)
        {
            ServerPlayCtl();
        }
        //切换语音文件
        private void UpandDownTuneProcess()
        {
            // Saves the index first (npAttirbue[1]). While a stream is active, the sender is
            // interrupted with upOrDwTuneFlag set: its current sleep throws, the catch treats that
            // as no error, and the loop plays tuneIndex next. When stopped, only the labels and
            // selection move.
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[1], comParam.attirbule.tuneIndex.ToString());

            if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) || //当前为播放状态
                (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)) //当前为暂停状态
            {
                upOrDwTuneFlag = true;
                if(threadNetTaskTx!=null)
                {
                    threadNetTaskTx.Interrupt();
                }
            }
            else
            {
                lbPlayTime.Content = "";
                lbTuneName.Content = tuneNameList[comParam.attirbule.tuneIndex];
                listbTuneListCtl.SelectedIndex = comParam.attirbule.tuneIndex;
                listbTuneListCtl.Focus();
            }
        }

        //回退
        private void btnUpTune_Click(object sender, RoutedEventArgs e)
        {
            // Steps back with wrap to the last tune; an empty list gives -1.
            comParam.attirbule.tuneIndex--;
            if ((comParam.attirbule.tuneIndex >= comParam.tuneList.Count) ||
                (comParam.attirbule.tuneIndex < 0))
            {
                comParam.attirbule.tuneIndex = comParam.tuneList.Count - 1;
            }
            UpandDownTuneProcess();
        }
        private void btnNextTune_Click(object sender, RoutedEventArgs e)
        {
            // Steps forward with wrap to 0.
            comParam.attirbule.tuneIndex++;
            if (comParam.attirbule.tuneIndex >= comParam.tuneList.Count)
            {
                comParam.attirbule.tuneIndex = 0;
            }
            UpandDownTuneProcess();
        }
        /**********************************播放控制***********************************/
        /*
         * 当前语音文件播放结束按播放模式处理：
         * 列表播放
         * 单曲播放
         * 顺序播放
         * 循环播放
         * 随机播放
         */
        //是否对当前任务执行停止操作

        public void StopCurrentPlayingTask()
        {
            // Only an active task is stopped and its index saved. The source, advanced and
            // priority controls are re-enabled in every case.
            if ((comParam.playSt == eNetPlayState.NETPLAYER_PAUSE) || //当前为暂停状态
                (comParam.playSt == eNetPlayState.NETPLAYER_PLAYING)) //当前为播放状态
            {
                btnBdImagePlayNCtl.Content = "/icon/playnormal.ico";
                playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;
                comParam.playSt = eNetPlayState.NETPLAYER_STOP;

                AbortPlayThread();
                XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[1], comParam.attirbule.tuneIndex.ToString());
            }
            cboxSelSourceCtl.IsEnabled = true;
            btnGrpParamiterAdvCfg.IsEnabled = true;
            tboxPriorityCtl.IsEnabled = true;
        }
        private void btnStopTune_Click(object sender, RoutedEventArgs e)
        {

            StopCurrentPlayingTask();             
        }
        //任务面板收放控制
        public void MixCurWnd(bool foceExe)
        {
            // Collapses when forced or when the saved state says expanded, then saves isExpanded 0
            // (npAttirbue[13]).
            if (foceExe || comParam.attirbule.isExpanded > 0)
            {

                windSt = eNetPlayWindState.NETPLAYER_WDST_MIN;
                lbVolValueCtlDsp.Visibility = System.Windows.Visibility.Visible;

                //设置当前窗体的控件的行隐藏属性
                for (int i = 0; i < 5; i++)
                {
                    gdNetPlayCtl.RowDefinitions[2 + i].Height = new GridLength(0, GridUnitType.Pixel);
                }
                this.Height =  NET_TASK_MINWDHIGH;
                labExorNormal.Content = "/icon/down.ico";
                comParam.attirbule.isExpanded = 0;
                XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[13], comParam.attirbule.isExpanded.ToString());
            }
        }
        public void MaxCurWnd(bool foceExe)
        {
            // Expands when forced or when saved as collapsed, restoring the row heights saved in
            // the constructor.
            if (foceExe || comParam.attirbule.isExpanded==0)
            {
                windSt = eNetPlayWindState.NETPLAYER_WDST_NORMAL;
                lbVolValueCtlDsp.Visibility = System.Windows.Visibility.Hidden;
                //设置当前窗体的控件的行隐藏属性
                for (int i = 0; i < 5; i++)
                {
                    gdNetPlayCtl.RowDefinitions[2 + i].Height = npHight[i];
                }
                this.Height = NET_TASK_WDHIGH;
                labExorNormal.Content = "/icon/up.ico";
                comParam.attirbule.isExpanded = 1;
                XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[13], comParam.attirbule.isExpanded.ToString());
            }
        }

        private void btnExorNormal_Click(object sender, RoutedEventArgs e)
        {
            // Toggles on windSt rather than isExpanded, and saves the new state afterwards.
            if (windSt == eNetPlayWindState.NETPLAYER_WDST_NORMAL)
            {
                windSt = eNetPlayWindState.NETPLAYER_WDST_MIN;
                lbVolValueCtlDsp.Visibility = System.Windows.Visibility.Visible;

                //设置当前窗体的控件的行隐藏属性
                for (int i = 0; i < 5; i++)
                {
                    gdNetPlayCtl.RowDefinitions[2 + i].Height = new GridLength(0, GridUnitType.Pixel);
                }
                this.Height = NET_TASK_MINWDHIGH;
                labExorNormal.Content = "/icon/down.ico";
                comParam.attirbule.isExpanded = 0;
            }
            else
            {
                windSt = eNetPlayWindState.NETPLAYER_WDST_NORMAL;
                lbVolValueCtlDsp.Visibility = System.Windows.Visibility.Hidden;
                //设置当前窗体的控件的行隐藏属性
                for (int i = 0; i < 5; i++)
                {
                    gdNetPlayCtl.RowDefinitions[2 + i].Height = npHight[i];
                }
                this.Height = NET_TASK_WDHIGH;
                labExorNormal.Content = "/icon/up.ico";
                comParam.attirbule.isExpanded = 1;
            }
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[13], comParam.attirbule.isExpanded.ToString());
        }
        //删除指定网络语音程序
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only users allowed to create players may remove one. Removal itself is left to the
            // parent through the event, after an optional log line.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string,
                        this.TryFindResource("panel_logdlgprompt") as string,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                return;
            }
            //交由父窗口删除
            if (RemoveSpeicyNetTaskMsg != null)
            {
                if (CCommParameter.enableRecLogFlag)
                {
                    string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " +
                        this.TryFindResource("panel_rmplaytask") + " [ " +
                        this.TryFindResource("panel_netplaylogname") + " = " + comParam.attirbule.taskName + " ]";
                    CCommParameter.LogInstance.WriteLog(str);
                }
                RemoveSpeicyNetTaskMsg(this, e);
            }

        }
        private void btnAddTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            if (CallParentOpenTerminalWindMsg != null)
            {
                // The boxed task ID is passed as sender, so the parent knows which task the chosen
                // terminals are for.
                CallParentOpenTerminalWindMsg((System.Object)comParam.attirbule.taskID, e);
            }
        }

        private void pmentReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lboxTerminalListCtl.SelectedIndex != -1)
            {
                lboxTerminalListCtl.SelectedIndex = -1;
            }
            
        }

        /******************************************播放列表及场地列表管理******************************************/
        public void GetUserSelTerminal(ObservableCollection<CTerminalInfo> items)
        {
            bool existFlag;
          
            // Three bytes per terminal: number low byte, high byte, zone. The whole array is sent,
            // so skipped terminals leave zero triples at its end.
            byte[] pktBuf = new byte[items.Count * 3];
            int index = 0;
            foreach (CTerminalInfo ts in items)
            {
                existFlag = false;
               
                // A terminal counts as already listed when its IP address matches;
                // lboxTerminalListCtl_Drop compares terminal numbers instead.
                foreach (CNetPlayTerminalList s in comParam.ternminalList)
                {
                    if (object.Equals(s.ipAdr, ts.EqtIpAdr))
                    {
                        existFlag = true;
                        break;
                    }
                }
                //终端已添加在播放列表中并且提示设置为允许多任务
                if (!existFlag)
                {

                    
                        //判定目标终端是否被其他播放任务添加，如存在判定是否允许多任务，如允许则添加，如不允许则弹框确认
                        if ((CommFunction.autoCtl.eqtAddToMulTaskPrompt > 0) && (SameEqtDetMsg != null))
                        {
                            // The flag is reset before each query and read back right after the
                            // synchronous event call. When no prompt is configured, it keeps its
                            // previous value.
                            alreadyBeingOtherTaskFlag = false;
                            CSmaeEqtDetParameter setp = new CSmaeEqtDetParameter(comParam.attirbule.taskID,ts.EqtNum);
                            SameEqtDetMsg(setp, null);
                        }
                        if (!alreadyBeingOtherTaskFlag)
                        {
                            pktBuf[index++] = (byte)(ts.EqtNum);
                            pktBuf[index++] = (byte)(ts.EqtNum >> 8);
                            pktBuf[index++] = (byte)(ts.SelZone);
                            AddTerminaToList(ts);
                        }
                    
                }

            }

            // Only newly added terminals get the start command, twice, and only while the task is
            // playing or paused.
            if (index > 0)
            {
                if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) || (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE))
                {
                    int repeat = 2;
                    do
                    {
                        PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, pktBuf);
                    } while (--repeat > 0);

                    // After a 600 ms wait on the calling thread, new terminals get the saved first
                    // packet twice; MP3 streams skip this.
                    if (audio_type != RtpPayloadType.MP3 && reissueBagBuf != null)
                    {
                        Thread.Sleep(eqtch_fpkt_delay_const);
                        repeat = 2;
                        do
                        {
                            comParam.playRtpTx.Send(reissueBagBuf, reissueBagBuf.Length, comParam.ipEndRtpPoint);
                        } while (--repeat > 0);

                    }
                }
            }
        }
        //添加歌曲
        private void AddMusicFiles()
        {
            //弹出打开文件对话框
            OpenFileDialog openFd = new OpenFileDialog();
            openFd.Filter = "audio files |*.mp3;*.wav;*.ogg";
            openFd.Multiselect = true;//初始化为多选择模式

            // SafeFileNames and FileNames come in the same order, so the two lists stay aligned.
            // The list is saved even when the dialog is cancelled.
            if (openFd.ShowDialog() == true)//打开多个文件，只用一个for
            {
                foreach (string s in openFd.SafeFileNames)//先添加短名字
                {
                    tuneNameList.Add(s);
                }
                foreach (string s in openFd.FileNames)//再添加路径名字
                {
                    comParam.tuneList.Add(s);
                }
            }
            XmlOperation.NetPlayMdfTuneList(comParam.attirbule.taskID, comParam.tuneList);
        }
        //播放列表选择变化:提前选中语音文件
        //选择播放的文件名称
        private void listbTuneListCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While a stream is active, tuneIndex is owned by the play loop, which also moves the
            // selection, so selection changes are ignored. When stopped, the selection becomes the
            // next tune to play.
            if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING)||//当前为播放状态
                (comParam.playSt==eNetPlayState.NETPLAYER_PAUSE))//当前为暂停状态
            {
                
            }
            else
            {
                comParam.attirbule.tuneIndex = listbTuneListCtl.SelectedIndex;
            }
        }
        //播放列表双击操作处理
        private void listbTuneListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Users without LevelCreatePlayer can neither add nor switch tunes by double-click.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                return;
            }


            // A double-click on no item opens the file dialog. On an item it switches to that tune
            // while active, or starts playback when stopped.
            if (listbTuneListCtl.SelectedIndex == -1)//任意空白区域，空白区域执行添加操作
            {
                AddMusicFiles();
            }
            else
            {
                if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING)
               || (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE))
                {
                    // Double-clicking the tune already playing does nothing.
                    if (comParam.attirbule.tuneIndex == listbTuneListCtl.SelectedIndex)
                    {
                        return;
                    }

                    comParam.attirbule.tuneIndex = listbTuneListCtl.SelectedIndex;//任意文件，在条件允许的情况下替换
                    upOrDwTuneFlag = true;
                    if (threadNetTaskTx != null)
                    {
                        threadNetTaskTx.Interrupt();
                    }
                }
                else
                {
                    ServerPlayCtl();
                }
            }

        }
      

        //播放列表删除操作
        private void listbTuneListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes all selected tunes through the menu handler.
            if ((e.Key == Key.Delete) &&(listbTuneListCtl.SelectedIndex!=-1))
            {
                pmentSubbMusicCtl_Click(null, null);
                
            }
        }
        /**********************************播放控制线程*****************************/
        public void PlayTimeDisplayCallBackFn(Object sender, EventArgs e)
        {
            // Each tick adds one second of bytes to the slider and shows curPlayTime as hours,
            // minutes and seconds; 3725 seconds shows 01:02:05. When the task no longer runs, the
            // timer stops itself and is dropped.
            if (rtpPRunningFlag)
            {
                sdProcessCtl.Value += eatchSecPktCtn * comParam.packetSize + eatchSecPktCtnOver;
                curPlayTime++;
                lbPlayTime.Content = String.Format("{0:D2}:{1:D2}:{2:D2}", curPlayTime / 3600, (curPlayTime / 60) % 60, curPlayTime % 60) + " / " + fileInfo.TotalPlayTime + strBitsRate;
            }
            else
            {
                netPlayTimeDisplayTimer.Stop();
                netPlayTimeDisplayTimer.Tick -= new EventHandler(PlayTimeDisplayCallBackFn);
                netPlayTimeDisplayTimer = null;
            }
        }
        //获取播放控制
        private bool GetPlayControl()
        {
            // Returns true when playback should end after the current track. Modes 0 and 1 advance
            // the index: at the end, mode 1 ends (index left at the count, clamped at the next
            // start) and mode 0 wraps to 0. Mode 3 ends after one track, mode 2 repeats the same
            // index, and any other mode picks a random index below the count.
            if ((comParam.attirbule.playMode == 0) || (comParam.attirbule.playMode == 1))
            {
                comParam.attirbule.tuneIndex++;
                if (comParam.attirbule.tuneIndex >= comParam.tuneList.Count)
                {
                    comParam.attirbule.tuneIndex = comParam.tuneList.Count;//预防list 为0
                    if (comParam.attirbule.playMode == 1)
                    {
                        return true;
                    }
                    else
                    {
                        comParam.attirbule.tuneIndex = 0;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (comParam.attirbule.playMode == 3) //当前为单曲播放模式
                {
                    return true;
                }
                else if (comParam.attirbule.playMode == 2) //当前为单循环播放模式
                {
                    return false;
                }
                else
                {
                    // The exclusive upper bound keeps the result below the count. The check below
                    // also covers an empty list, where Next(0, 0) returns 0.
                    Random rnd = new Random();
                    comParam.attirbule.tuneIndex = rnd.Next(0, comParam.tuneList.Count);
                    if (comParam.attirbule.tuneIndex >= comParam.tuneList.Count)
                    {
                        comParam.attirbule.tuneIndex = 0;
                    }
                    return false;
                }
            }
        }
        /*更新播放器UI参数*/
        private void UpdataPlayerUI()
        {
            // Must run on the UI thread because it sets controls; AbortPlayThread calls it
            // directly.
            rtpPRunningFlag = false;
            lbPlayTime.Content = "";
            sdProcessCtl.Value = 0;
            sdProcessCtl.IsEnabled = false;
            btnBdImagePlayNCtl.Content = "icon/playnormal.ico";
            playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;
            comParam.playSt = eNetPlayState.NETPLAYER_STOP;
            cboxSelSourceCtl.IsEnabled = true;
            btnGrpParamiterAdvCfg.IsEnabled = true;
            tboxPriorityCtl.IsEnabled = true;
        }

        //播放控制
        /*
         工作线程主体:1.本地音频文件传送
         */
        public void ThreadNetTaskPlay()
        {
            // Per-track sender loop for file playback. After joining the group, it clamps
            // tuneIndex, reads the file's shell details, derives packet timing from the bit rate,
            // sends start commands and waits 600 ms. It then streams the file in bursts, applying
            // seeks and pause. At track end, GetPlayControl or a manual switch picks the next
            // track; otherwise stop commands go out and sockets close. eixstFlag says the track
            // could be streamed; generalerrorflag says the UI must be reset on exit.
            bool eixstFlag = true;
            bool generalerrorflag = false;
            RtpPacket rtpPacket = new RtpPacket();

            // Net count of unplayable tracks: +1 for each missing file, and -1 (not below 0) for
            // each found one. When it equals the list size, every entry has failed in turn and the
            // task stops.
            int invalidePlayFileCtn = 0;

            if (fileInfo != null) { fileInfo = null; }

            if (netPlayTimeDisplayTimer != null)
            {
                netPlayTimeDisplayTimer = null;
            }

            fileInfo = new CAudioFileInfo();

            try
            {

                // RTCP commands go to the group port plus one; RTP goes to the group port.
                if (comParam.ipEndRtcpPoint != null) { comParam.ipEndRtcpPoint = null; }
                comParam.ipEndRtcpPoint = new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort + 1);

                if (comParam.ipEndRtpPoint != null) { comParam.ipEndRtpPoint = null; }
                comParam.ipEndRtpPoint = new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort);

                if (comParam.playRtpTx != null) { comParam.playRtpTx = null; }
                // Bound to the local adapter address on the group port, with TTL 128, and joined
                // to the group on that adapter.
                comParam.playRtpTx = new UdpClient(AddressFamily.InterNetwork);
                //多个实例绑定同一个端口
                comParam.playRtpTx.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                comParam.playRtpTx.Client.Bind(new IPEndPoint(comParam.localIpAdr, comParam.attirbule.grpPort));
                comParam.playRtpTx.Ttl = 128;
                comParam.playRtpTx.MulticastLoopback = false;//网络播放本地应当不响应任何语音流
                comParam.playRtpTx.JoinMulticastGroup(comParam.attirbule.grpAdr, comParam.localIpAdr);


            }
            catch (Exception err)/* 控件未加载时，数据解析为空值异常处理*/
            {

                if (comParam.playRtpTx != null)
                {
                    // Joining is the last step above, so the group may not be joined; a failed
                    // drop must not keep the socket from closing.
                    try { comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr); } catch { }
                    comParam.playRtpTx.Close();
                    comParam.playRtpTx = null;
                }
                CreateLogFiles log = new CreateLogFiles();
                log.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, err.ToString() + " " + err.StackTrace + "  " + err.Source);
                rtpPRunningFlag = false;
                return;
            }

            // One pass per track. Each pass ends by stopping the task or by moving tuneIndex to
            // the next entry.
            while (rtpPRunningFlag)
            {
                try
                {
                    upOrDwTuneFlag = false;
                    // Clamps an index at or past the end. With an empty list this gives -1; the
                    // lookup throws, and the catch counts it as an error while eixstFlag is still
                    // true.
                    if (comParam.attirbule.tuneIndex >= comParam.tuneList.Count)
                    {
                        comParam.attirbule.tuneIndex = comParam.tuneList.Count - 1;
                    }
                    string playPath = comParam.tuneList[comParam.attirbule.tuneIndex];
                    // Kept so that a file found unplayable below counts as a missing one.
                    int lastInvalidCtn = invalidePlayFileCtn;
                    eixstFlag = File.Exists(comParam.tuneList[comParam.attirbule.tuneIndex]);
                    if(!eixstFlag)
                    {
                        invalidePlayFileCtn++;
                    }
                    else if(invalidePlayFileCtn >0)
                    {
                        invalidePlayFileCtn--;
                    }
                    string curFileInfo = null;

                    // Details come from the file's shell folder. Columns 0, 1, 2, 6, 14, 27, 28
                    // and 29 are copied into the fields named beside them; of these, only Name,
                    // Size, TotalPlayTime and BitRate are read elsewhere in this class.
                    Folder folder = new ShellClass().NameSpace(Path.GetDirectoryName(playPath));
                    FolderItem item = folder.ParseName(Path.GetFileName(playPath));

                    for (int i = 0; i < 30; i++)
                    {
                        if ((i == 0) || (i == 1) || (i == 2) || (i == 6) || (i == 14) || (i == 27) || (i == 28) || (i == 29))
                        {
                            curFileInfo = folder.GetDetailsOf(item, i);
                            if (i == 0) fileInfo.Name = curFileInfo;
                            if (i == 1) fileInfo.Size = curFileInfo;
                            if (i == 2) fileInfo.Type = curFileInfo;
                            if (i == 6) fileInfo.Artists = curFileInfo;
                            if (i == 14) fileInfo.Album = curFileInfo;
                            if (i == 27) fileInfo.TotalPlayTime = curFileInfo;
                            if (i == 28) fileInfo.BitRate = curFileInfo;
                            if (i == 29) fileInfo.ProtectedState = curFileInfo;
                        }
                    }




                    // Files whose bit-rate text has 5 characters or fewer are not streamed and
                    // count as missing files. The pass then goes straight to the end-of-track
                    // handling.
                    if (fileInfo.BitRate.Length > 5)
                    {
                        // The type is taken from the file's extension.
                        // Any extension other than MP3 is sent as the WAV payload type.
                        if ((Path.GetExtension(playPath).ToUpper()) == ".MP3")
                        {
                            audio_type = RtpPayloadType.MP3;
                        }
                        else
                        {
                            audio_type = RtpPayloadType.WAV;
                        }
                        if (fInfo != null) { fInfo = null; }
                        fInfo = new FileInfo(playPath);
                        string fullFilename = fInfo.ToString();
                        // One packet of file bytes per RTP payload.
                        byte[] fileBuf = new byte[comParam.packetSize];
                        byte[] udpPkt;
                        bool firstPkt = true;
                        // ctnExt is this track's sequence number, starting at 100, and timeStamp
                        // rises by 160 per packet from 0; both restart each track.
                        int ctnExt = 100;
                        int timeStamp = 0;
                        int countCtl = 0;
                        int rcounter;
                        string bitsRatestr = null;

                        int tbyte_bs;

                        char[] rateBuf = new char[fileInfo.BitRate.Length];

                        strBitsRate = " - " + fileInfo.BitRate + " ";

                        rateBuf = fileInfo.BitRate.ToCharArray();

                        // Keeps only the digits of the bit-rate text, so "128kbps" would give 128
                        // kbit/s. TryParse leaves 0 when nothing parses.
                        for (int i = 0; i < fileInfo.BitRate.Length; i++)
                        {
                            if ((rateBuf[i] >= '0') && (rateBuf[i] <= '9'))
                            {
                                bitsRatestr += rateBuf[i].ToString();
                            }
                        }

                        int.TryParse(bitsRatestr, out tbyte_bs);

                        eatchSecPktCtnOver = 0;
                        // Bytes per second are kbit/s × 1000 / 8. At 128 kbit/s that is 16000; if
                        // packetSize were 1000, eatchSecPktCtn would be 16 and the remainder 0.
                        eatchSecPktCtn = (tbyte_bs * 1000 / 8) / comParam.packetSize;
                        eatchSecPktCtnOver = ((tbyte_bs * 1000 / 8) % comParam.packetSize);

                        int dmt_bs = tbyte_bs * 1000 >> 3;

                        // pps is bytes per second in thousands, rounded up, and the delay is 16384
                        // / pps ms. 16384 equals 16 packets of 1024 bytes, so with such packets
                        // the sleep matches the play time of one later burst. At 128 kbit/s, pps
                        // is 16 and the delay 1024 ms. A bit rate of 0 makes pps 0, and the
                        // division throws into the catch below.
                        int pps = dmt_bs / 1000;
                        if (dmt_bs % 1000 > 0) { pps++; }

                        eatch_pkt_delay_time = 16384 / pps;

                        // A remainder above half of pps takes one more millisecond off. At 192
                        // kbit/s, pps is 24, 16384 / 24 is 682 remainder 16, and 16 > 12 gives
                        // 681.
                        if (16384 % pps > pps >> 1) { eatch_pkt_delay_time--; }     

                        // Slider maximum: the size text minus its last three characters is parsed
                        // as a decimal and multiplied by packetSize; a failed parse leaves 0.
                        decimal tmp;
                        //totalLength

                        decimal.TryParse(fileInfo.Size.Substring(0, fileInfo.Size.Length - 3), out tmp);


                        tmp *= comParam.packetSize;
                        int totalLength = (int)tmp;
                        #region 重复发送启播信令，确保切歌流程正常
                        // Start commands go four times to every listed terminal before each track,
                        // carrying this track's payload type.
                        rcounter = 4;
                        do
                        {
                            PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, GetTerminalIdAndSelZoneList());
                        } while (--rcounter > 0);
                        #endregion

                        dymic_ctn = 0;
                        //延时与终端建立UDP通道('MRD')

                        Thread.Sleep(eqtch_fpkt_delay_const);

                        // The timer is created inside this UI-thread call, so its ticks run on the
                        // UI thread. BeginInvoke lets streaming start without waiting for it.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                        {
                            sdProcessCtl.Value = 0;
                            sdProcessCtl.Minimum = 0;
                            sdProcessCtl.Maximum = totalLength;
                            curProcessPos = 0;
                            curPlayTime = 0;
                            lbPlayTime.Content = "00:00:00" + " / " + fileInfo.TotalPlayTime + strBitsRate;
                            lbTuneName.Content = fileInfo.Name;
                            netPlayTimeDisplayTimer = new DispatcherTimer();


                            netPlayTimeDisplayTimer.Tick += new EventHandler(PlayTimeDisplayCallBackFn);
                            netPlayTimeDisplayTimer.Interval = new TimeSpan(0, 0, 0, 1);
                            netPlayTimeDisplayTimer.Start();
                            sdProcessCtl.IsEnabled = true;
                        }));

                        // Drops any seek left over from the previous track.
                        comParam.dropPosValue = -1;

                        using (FileStream fs = new FileStream(fullFilename, FileMode.Open, FileAccess.Read))
                        {
                            fs.Seek(0, SeekOrigin.Begin);

                            do
                            {
                                // A seek set from the UI thread is applied between bursts.
                                // PlayDragProcess has already rounded the position down to a
                                // packet boundary; -1 means no seek is pending.
                                if (comParam.dropPosValue >= 0)
                                {
                                    fs.Seek(comParam.dropPosValue, SeekOrigin.Begin);
                                    curProcessPos = comParam.dropPosValue ;
                                    comParam.dropPosValue = -1;
                                    this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                    {
                                        sdProcessCtl.Value = curProcessPos ;

                                        // Play time from the seek position: bytes × 8 / (kbit/s ×
                                        // 1000). Position 160000 at 128 kbit/s gives 10 seconds.
                                        curPlayTime = (int)(sdProcessCtl.Value * 8)/(tbyte_bs* 1000) ;
                                        lbPlayTime.Content = String.Format("{0:D2}:{1:D2}:{2:D2}", curPlayTime / 3600, (curPlayTime / 60) % 60, (curPlayTime % 60)) + " / " + fileInfo.TotalPlayTime;//
                                    }));

                                }

                                // Burst size is 24 packets on the first pass through a track and
                                // 16 afterwards.
                                int ct = firstPktCtn;

                                if (!firstPkt)
                                {
                                    ct = fafterPktCtn;
                                }
                                while (ct > 0)
                                {

                                    // A read shorter than packetSize, including 0 at the end,
                                    // still goes out as a shorter packet and ends the track.
                                    countCtl = fs.Read(fileBuf, 0, comParam.packetSize);
                                    timeStamp += 160;


                                    udpPkt = rtpPacket.TakekRtpPacket(audio_type, ctnExt++, timeStamp, fileBuf, countCtl);
                                    comParam.playRtpTx.Send(udpPkt, udpPkt.Length, comParam.ipEndRtpPoint);
                                    ct--;
                                    // Only the first packet of a non-MP3 track is saved for late
                                    // terminals; MP3 tracks keep whatever was saved before.
                                    if (firstPkt)
                                    {
                                        firstPkt = false;

                                        if (audio_type != RtpPayloadType.MP3)//首次播放缓存buf
                                        {
                                            reissueBagBuf = new byte[udpPkt.Length];
                                            Array.Copy(udpPkt, reissueBagBuf, udpPkt.Length);
                                        }
                                    }
                                    // End of file: the display timer is stopped from this thread,
                                    // with any failure ignored, and the UI shows the full length
                                    // before the burst loop exits.
                                    if (countCtl < comParam.packetSize)//界面设置为播放结束
                                    {
                                        try
                                        {
                                            if (netPlayTimeDisplayTimer != null)
                                            {
                                                netPlayTimeDisplayTimer.Stop();
                                                netPlayTimeDisplayTimer.Tick -= new EventHandler(PlayTimeDisplayCallBackFn);
                                                netPlayTimeDisplayTimer = null;
                                            }
                                        }
                                        catch { }
                                        #region 显示播放完成
                                        this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                                            {
                                                sdProcessCtl.Value = totalLength;
                                                lbPlayTime.Content = fileInfo.TotalPlayTime + " / " + fileInfo.TotalPlayTime;
                                            }));
                                        #endregion
                                        break;
                                    }

                                }

                                //以一定的延时发送暂停控制帧
                                if (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE)//当前为暂停状态
                                {
                                    Array.Clear(fileBuf, 0, comParam.packetSize);
                                    countCtl = comParam.packetSize;
                                    netPlayTimeDisplayTimer.Stop();
                                    do
                                    {
                                        timeStamp += 160;

                                        udpPkt = rtpPacket.TakekRtpPacket(audio_type == RtpPayloadType.MP3 ? RtpPayloadType.PCMU : RtpPayloadType.PCMA, ctnExt++, timeStamp, fileBuf, countCtl);
                                        comParam.playRtpTx.Send(udpPkt, udpPkt.Length, comParam.ipEndRtpPoint);

                                        Thread.Sleep(eatch_pkt_delay_time);

                                    } while (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE);
                                    netPlayTimeDisplayTimer.Start();
                                }
                                else//正常播放延时
                                {
                                    Thread.Sleep(eatch_pkt_delay_time);
                                }


                            } while ((countCtl >= comParam.packetSize) && (rtpPRunningFlag == true));

                        }
                    }
                    else
                    {
                        // Counted as missing, a list of such files, or one of them in repeat-one
                        // mode, ends the task instead of looping with no pause.
                        eixstFlag = false;
                        // lastInvalidCtn + 1 also undoes the decrement made above for a file that
                        // exists, so an unplayable file counts like a missing one. Example: from
                        // 2, an existing file first lowers it to 1, then this sets it to 3.
                        invalidePlayFileCtn = lastInvalidCtn + 1;
                    }

                }
                catch
                {
                    // A missing file is not an error; it is skipped below.
                    if(!upOrDwTuneFlag && eixstFlag)
                    {
                        generalerrorflag = true;
                    }
                }

                // Stops the display timer so the next track creates a fresh one.
                if (netPlayTimeDisplayTimer != null)
                {
                    netPlayTimeDisplayTimer.Stop();
                    netPlayTimeDisplayTimer.Tick -= new EventHandler(PlayTimeDisplayCallBackFn);
                    netPlayTimeDisplayTimer = null;
                }

                try
                {
                    // The task ends when there is an error, every listed file is missing, a stop
                    // request, or when GetPlayControl reports that the play mode is finished. A
                    // manual track switch skips GetPlayControl, so the tuneIndex chosen by the
                    // user is kept.
                    if (generalerrorflag || (!eixstFlag && comParam.tuneList.Count == invalidePlayFileCtn) || !rtpPRunningFlag || (!upOrDwTuneFlag && GetPlayControl()))//一次播放结束 
                    {
                        #region 封装语音过滤命令,确保关闭所有终端的组播通道
                        // Stop commands go four times over the RTCP socket to every listed
                        // terminal, before the sockets close.
                        int rcounter = 4;
                        do
                        {
                            PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, StopTerminalIdAndSelZoneList());
                        } while (--rcounter > 0);
                        #endregion

                        if (comParam.playRtpTx != null)
                        {
                            comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr);
                            comParam.playRtpTx.Close();
                        }
                        comParam.playRtpTx = null;

                        // Lets ThreadNetTaskRTCP leave its loop and close the RTCP socket.
                        if (comParam.playRtcpFullduplex != null)
                        {
                            rtcpPRunningFlag = false;

                        }
                        //以下操作为功能键启播放任务决定是否在播放终止后切换为顶部常规容器显示
                        if ((fkPlayParameter != null) && fnCreateFlag)
                        {
                            if (FunctionKeyStopNetTaskMsg != null)
                            {
                                rtpPRunningFlag = false;
                                threadNetTaskTx = null;
                                FunctionKeyStopNetTaskMsg((System.Object)comParam.attirbule.taskID, null);
                            }
                            return;//停止播放 
                        }
                        // Makes the code after the loop reset the UI, even for a normal end.
                        generalerrorflag = true;
                        break;
                    }

                    // Continuing: terminals are told about the track change over the RTCP socket,
                    // and the list selection follows tuneIndex before the next pass reads it.
                    PacketAndSendSwitchTuneCmd();

                    this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                    {
                        listbTuneListCtl.SelectedIndex = comParam.attirbule.tuneIndex;
                    }));
                }
                catch
                {
                }
                if (!eixstFlag)
                {
                    // When every listed file is missing the task has already ended above; this
                    // break is reached only if that stop path threw. Otherwise, rtpPRunningFlag
                    // is kept on so playback continues with the next entry.
                    if (comParam.tuneList.Count == invalidePlayFileCtn)//列表中的音频文件路径均为空
                    {
                        break;
                    }
                    else//重新开始播放歌曲列表
                    {
                        rtpPRunningFlag = true;
                    }
                }
             
            }//播放控制主体   

            //退出播放复位socket通道
            try
            {
                // Closes the RTP socket if a path above left it open.
                if (comParam.playRtpTx != null)
                {
                    comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr);
                    comParam.playRtpTx.Close();
                    comParam.playRtpTx = null;
                }
                if (comParam.ipEndRtpPoint != null)
                {
                    comParam.ipEndRtpPoint = null;
                }
            }
            catch { }


            // Resets controls through a synchronous Invoke, so the state is STOP before this
            // thread ends.
            if (generalerrorflag)
            {
                if ((rtpPRunningFlag) || (!eixstFlag) || generalerrorflag)
                {
                    rtpPRunningFlag = false;
                    //更新播放器界面
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                    {
                        lbPlayTime.Content = "";
                        sdProcessCtl.Value = 0;
                        sdProcessCtl.IsEnabled = false;
                        btnBdImagePlayNCtl.Content = "icon/playnormal.ico";
                        playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;
                        comParam.playSt = eNetPlayState.NETPLAYER_STOP;
                        cboxSelSourceCtl.IsEnabled = true;
                        btnGrpParamiterAdvCfg.IsEnabled = true;
                        tboxPriorityCtl.IsEnabled = true;
                    }));
                }
            }

        }
        //语音文件播放完毕，在延长时间后中断播放任务
        public void OverTimeCallBackFn(Object sender, EventArgs e)
        {
            // Ticks every 2 s. Ten ticks without a capture chunk, about 20 s, abort the task and
            // log it.
            if (++netPlayTimeCtn >= 10)
            {
                netPlayTimeCtn = 0;
                AbortPlayThread();
                CreateLogFiles log = new CreateLogFiles();
                log.ErrorLog(AppDomain.CurrentDomain.BaseDirectory,
                    "Temporary playback task [ " + comParam.attirbule.taskName + " ] :Sound card work is abnormal or long time no playback.");
            }
        }

        //semple 线程任务:
        private void ThreadCapTaskPlay()
        {
            #region 播放启动初始化
            // Starts capture streaming and then returns; packets are sent later from
            // ReceiveSampleCapsCallBack. Start commands go twice, followed by the 600 ms wait,
            // before the task's RTP socket exists.
            dymic_ctn = 0;
            audio_type = RtpPayloadType.PCMU;
            int currcout = 2;
            do
            {
                PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, GetTerminalIdAndSelZoneList());
            } while (--currcout > 0) ;

            Thread.Sleep(eqtch_fpkt_delay_const);


            #endregion
            #region 初始化捕获参数回调函数
            // Removing the handlers first keeps repeated starts from adding them twice.
            audioCap.DataAvailable -= new EventHandler<CSCore.SoundIn.DataAvailableEventArgs>(ReceiveSampleCapsCallBack);
            audioCap.Stopped -= new EventHandler<CSCore.SoundIn.RecordingStoppedEventArgs>(StopSampleCapsCallBack);
            audioCap.DataAvailable += new EventHandler<CSCore.SoundIn.DataAvailableEventArgs>(ReceiveSampleCapsCallBack);
            audioCap.Stopped += new EventHandler<CSCore.SoundIn.RecordingStoppedEventArgs>(StopSampleCapsCallBack);
            #endregion

            #region 初始化通讯参数

            if (comParam.ipEndRtcpPoint != null) { comParam.ipEndRtcpPoint = null; }
            comParam.ipEndRtcpPoint = new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort + 1);

            // RTP socket set up like the file path: bound to the local adapter on the group port,
            // TTL 128, no loopback, joined to the group.
            comParam.ipEndRtpPoint = new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort);

            comParam.playRtpTx = new UdpClient(AddressFamily.InterNetwork);
            comParam.playRtpTx.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            comParam.playRtpTx.Client.Bind(new IPEndPoint(comParam.localIpAdr, comParam.attirbule.grpPort));
            comParam.playRtpTx.Ttl = 128;
            comParam.playRtpTx.MulticastLoopback = false;
            comParam.playRtpTx.JoinMulticastGroup(comParam.attirbule.grpAdr, comParam.localIpAdr);
            #endregion
            // Flags and ping-pong state must be set before capSample, because callbacks may start
            // as soon as capture begins. Buffers are sized from the current format, so format
            // changes apply from the next start.
            writeHeadFlag = true;
            rtpPRunningFlag = true;
            samepleBuf1 = new byte[comParam.attirbule.fmt.samplePktLen];
            samepleBuf2 = new byte[comParam.attirbule.fmt.samplePktLen];
            samepleBuf3 = new byte[comParam.attirbule.fmt.samplePktLen];
            ctn = 0;
            ptr = 0;
            which_buf = 0;
            #region 开启语音采集
            try
            {
                // Source 1 captures from an input device; any other source loops back an output
                // device, both at capEqtIndex. A failure is only logged, and the play state stays
                // as SetAudioCapThread set it.
                audioMeter = new AudioMeterModel(comParam.attirbule.source == 1 ? CAudioCapRec.CapDevices[capEqtIndex] : CAudioCapRec.RenderDevices[capEqtIndex]);
                audioCap.capSample(comParam.attirbule.source == 1 ? CAudioCapRec.CapDevices[capEqtIndex] : CAudioCapRec.RenderDevices[capEqtIndex], comParam.attirbule.source == 1 ? ECaptureMode.Capture : ECaptureMode.LoopbackCapture, comParam.attirbule.fmt);
            }
            catch
            {
                CCommParameter.LogInstance.WriteLog(" [ " + this.TryFindResource("netplayer_startupTadkError") + " ]");
            }
            #endregion
        }

        //线程：Tx工作线程--RTCP
        public void ThreadNetTaskRTCP()
        {
            // Receives on the group port plus one and handles two kinds of packets. Reports only
            // change dymic_ctn. Stop notices remove that terminal from both lists and end the task
            // when the last one leaves. It polls Available and sleeps 2 ms when idle, so Receive
            // never blocks and a cleared rtcpPRunningFlag is seen quickly. SendPauseCmd,
            // PacketAndSendSwitchTuneCmd and stop commands also send through this socket.
            rtcpPRunningFlag = true;
            IPEndPoint curEp = new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort + 1);
            try
            {
                comParam.playRtcpFullduplex = new UdpClient(AddressFamily.InterNetwork);
                comParam.playRtcpFullduplex.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                comParam.playRtcpFullduplex.Client.Bind(new IPEndPoint(comParam.localIpAdr, comParam.attirbule.grpPort + 1));
                comParam.playRtcpFullduplex.Ttl = 128;
                comParam.playRtcpFullduplex.MulticastLoopback = false;
                comParam.playRtcpFullduplex.JoinMulticastGroup(comParam.attirbule.grpAdr, comParam.localIpAdr);

                while (rtcpPRunningFlag)
                {
                    if (comParam.playRtcpFullduplex.Available > 0)
                    {
                        // The allocated array is replaced by the datagram Receive returns.
                        byte[] revBuf = new byte[comParam.playRtcpFullduplex.Available];
                        revBuf = comParam.playRtcpFullduplex.Receive(ref curEp);

                        // Packets shorter than stream_min_len, or without the two head bytes, are
                        // ignored.
                        if (revBuf.Length < CommFunction.stream_min_len)//必须为是个字节
                        {
                            continue;
                        }
                        if ((revBuf[0] != (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_H) ||
                            (revBuf[1] != (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_L))
                        {
                            continue;
                        }

                        if ((byte)eServerCmd.AUDIO_STREAM_RTCP_MARK == revBuf[(int)CommFunction.stream_type])
                        {
                            // Reports with a packet count outside the stream_l_pkt_ctn to
                            // stream_h_pkt_ctn range advance dymic_ctn, which wraps to 0 at the
                            // terminal count; every branch then continues.
                            if (revBuf[CommFunction.stream_offset] > CommFunction.stream_h_pkt_ctn)
                            {
                                if (++dymic_ctn >= comParam.ternminalList.Count)
                                {
                                    dymic_ctn = 0;
                                    continue;
                                }
                            }
                            else if (revBuf[CommFunction.stream_offset] < CommFunction.stream_l_pkt_ctn)
                            {
                                if (++dymic_ctn >= comParam.ternminalList.Count)
                                {
                                    dymic_ctn = 0;
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if ((byte)eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK == revBuf[(int)CommFunction.stream_type])
                        {
                            //终端退出播放组：从场地列表中移除
                            int eqtNumber = (ushort)(revBuf[9] | (revBuf[10] << 8));
                            // Terminal number, little-endian from bytes 9 and 10: 0x2C and 0x01
                            // give 300. An unknown number is ignored.
                            int index = 0;
                            while (index < comParam.ternminalList.Count)
                            {
                                if (comParam.ternminalList[index].eqtNum == eqtNumber)
                                {
                                    break;
                                }
                                index++;
                            }
                            if (index == comParam.ternminalList.Count)
                            {
                                continue;
                            }
                            // comParam.ternminalList changes on this thread and terminalEqtList on
                            // the UI thread, since it feeds the list box. The same index fits both
                            // because they are kept parallel.
                            comParam.ternminalList.RemoveAt(index);
                            bool exitThreadFlag = false;
                            // Invoke is synchronous, so exitThreadFlag is already set when it is
                            // checked below.
                            this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                            {
                                terminalEqtList.RemoveAt(index);
                                if (terminalEqtList.Count == 0)
                                {
                                    StopCurrentPlayingTask();
                                    XmlOperation.NetPlayMdfTerminalList(comParam.attirbule.taskID, terminalEqtList);
                                    exitThreadFlag = true;
                                    return;
                                }
                                XmlOperation.NetPlayMdfTerminalList(comParam.attirbule.taskID, terminalEqtList);
                            }));
                            if (exitThreadFlag)
                            {
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        Thread.Sleep(2);
                        continue;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The socket is always dropped and closed here, so the stop and pause commands
                // become no-ops after the thread ends. After a failed bind the group was never
                // joined, so a failed drop is ignored.
                if (comParam.playRtcpFullduplex != null)
                {
                    try { comParam.playRtcpFullduplex.DropMulticastGroup(comParam.attirbule.grpAdr); } catch { }
                    comParam.playRtcpFullduplex.Close();
                }
                comParam.playRtcpFullduplex = null;
                comParam.ipEndRtcpPoint = null;
                threadNetTaskRx = null;
            }
        }

        //中断播放任务
        public void AbortPlayThread()
        {

            // Stops the sender and sockets only while running. Stop commands go out four times
            // first, while the RTCP socket still exists. File playback interrupts, aborts and
            // joins the play thread, which blocks the caller until it ends; capture stops the
            // sound card. Timers and UI are reset in every case.
            if (rtpPRunningFlag)
            {
                if (threadNetTaskTx != null)
                {

                    int repeat = 4;
                    do
                    {
                        PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, StopTerminalIdAndSelZoneList());
                    } while (--repeat > 0);

                    // Cleared before aborting, so the play loop does not start another pass.
                    rtpPRunningFlag = false;
                    if (comParam.attirbule.source == 0)
                    {
                        upOrDwTuneFlag = false;
                        threadNetTaskTx.Interrupt();
                        threadNetTaskTx.Abort();
                        threadNetTaskTx.Join();
                        threadNetTaskTx = null;
                        try
                        {
                            if (comParam.playRtpTx != null)
                            {
                                comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr);
                                comParam.playRtpTx.Close();
                                comParam.playRtpTx = null;
                            }
                            if (comParam.ipEndRtpPoint != null)
                            {
                                comParam.ipEndRtpPoint = null;
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // Capture stops at the sound card; the RTP socket is closed here because
                        // no play loop will do it.
                        audioCap.stopCapSample();
                        if (comParam.playRtpTx != null)
                        {
                            comParam.playRtpTx.DropMulticastGroup(comParam.attirbule.grpAdr);
                            comParam.playRtpTx.Close();
                            comParam.playRtpTx = null;
                        }
                        if (comParam.ipEndRtpPoint != null)
                        {
                            comParam.ipEndRtpPoint = null;
                        }
                    }
                }

                UpdataPlayerUI();

                if ((comParam.playSt == eNetPlayState.NETPLAYER_PAUSE) || //当前为暂停状态
                    (comParam.playSt == eNetPlayState.NETPLAYER_PLAYING)) //当前为播放状态
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                    {
                        btnBdImagePlayNCtl.Content = "icon/playnormal.ico";
                        cboxSelSourceCtl.IsEnabled = true;
                        btnGrpParamiterAdvCfg.IsEnabled = true;
                        tboxPriorityCtl.IsEnabled = true;
                    }));
                    playCtlIcon = ePlayImageState.NETPLAYER_ICON_PLAYING;
                    comParam.playSt = eNetPlayState.NETPLAYER_STOP;
                    XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[1], comParam.attirbule.tuneIndex.ToString());
                }
            }

            //更新播放器界面
            rtcpPRunningFlag = false;
          
            // Timers are stopped and detached with failures ignored, so a repeated call finds them
            // null.
            if (netPlayTimeDisplayTimer != null)
            {
                try
                {
                    netPlayTimeDisplayTimer.Stop();
                    netPlayTimeDisplayTimer.Tick -= new EventHandler(PlayTimeDisplayCallBackFn);
                    netPlayTimeDisplayTimer = null;
                }
                catch { }
            }
            if (netPlayTimeOverTimer != null)
            {
                try
                {
                    netPlayTimeOverTimer.Stop();
                    netPlayTimeOverTimer.Tick -= new EventHandler(OverTimeCallBackFn);
                    netPlayTimeOverTimer = null;
                }
                catch { }
            }

            // Synchronous. It leaves the last tune name on the label and clears time, slider and
            // meter.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                lbPlayTime.Content = "";

                if (fileInfo != null)
                {
                    lbTuneName.Content = fileInfo.Name;
                }
                else
                {
                    lbTuneName.Content = "";
                }
                sdProcessCtl.Value = 0;
                sdProcessCtl.IsEnabled = false;

                pbarCtl.Value = 0;
                cboxSelSourceCtl.IsEnabled = true;
                btnGrpParamiterAdvCfg.IsEnabled = true;
                tboxPriorityCtl.IsEnabled = true;
            }));
        }

        /*****************封装启播相关命令包*****************/
        //封装语音过滤命令
        private byte[] StopTerminalIdAndSelZoneList()
        {
            // Two bytes per listed terminal, little-endian from field 3 of its display string: 300
            // becomes 0x2C, 0x01, and text that does not parse gives 0. Used for stop commands to
            // every terminal.
            byte[] eqt_num_array = new byte[lboxTerminalListCtl.Items.Count<<1];

            for (int i = 0; i < lboxTerminalListCtl.Items.Count; i++)
            {
                int eqtnumber = 0;

                if (!int.TryParse(lboxTerminalListCtl.Items[i].ToString().Split('/')[3], out eqtnumber)) { eqtnumber = 0; }
                eqt_num_array[(i << 1)] = (byte)eqtnumber;
                eqt_num_array[(i << 1) + 1] = (byte)(eqtnumber >> 8);
               
                
            }
            return eqt_num_array;
        }

        //获取终端ID值及选区数据内容
        private byte[] GetTerminalIdAndSelZoneList()
        {
            
   
            // Three bytes per listed terminal for start commands: number low byte, high byte, then
            // zone. Only terminals whose type and extended type match the T18_1_SFT_CTL constants
            // send the zone in field 6, or T_MAX_PW_IMAGE_MAX if it does not parse; all others
            // send T_DEFAULT.
            byte[] eqt_num_array = new byte[lboxTerminalListCtl.Items.Count * 3];

            for (int i = 0; i < lboxTerminalListCtl.Items.Count; i++)
            {
                

                string[] tIdAndTypeStrBuf = lboxTerminalListCtl.Items[i].ToString().Split('/');

                byte selZone = (byte)eTerminalImageState.T_DEFAULT;

                int eqtnumber,pretype,extype;

                if (!int.TryParse(tIdAndTypeStrBuf[3], out eqtnumber)) { eqtnumber = 0; }
                if (!int.TryParse(tIdAndTypeStrBuf[4], out pretype)) { pretype = 0; }
                 if (!int.TryParse(tIdAndTypeStrBuf[5], out extype)) { extype = 0; }
                /*大功放1区域，其他都作用365扩展*/
                if ((pretype == T18_1_SFT_CTL.CONST_TML_TYPE) && (extype == T18_1_SFT_CTL.CONST_TML_TYPE_EX))//再次判定
                {                    
                   if(!byte.TryParse(tIdAndTypeStrBuf[6], out selZone))
                   { selZone = (byte)eTerminalImageState.T_MAX_PW_IMAGE_MAX; }                
                }              

                eqt_num_array[i * 3] = (byte)eqtnumber;
                eqt_num_array[(i * 3) + 1] = (byte)(eqtnumber >> 8);
                eqt_num_array[(i * 3) + 2] = selZone;
                        
            }
            return eqt_num_array;
        }

        //获取播放终端列表
        private ushort[] VolumeCtlGetTerminalIdList()
        {
            // Terminal numbers for volume commands, 0 where field 3 does not parse as a ushort.
            ushort[] eqtNumbers = new ushort[lboxTerminalListCtl.Items.Count];
            ushort eqtnumber;

            for (int i = 0; i < lboxTerminalListCtl.Items.Count; i++)
            {

                if (!ushort.TryParse(lboxTerminalListCtl.Items[i].ToString().Split('/')[3],out eqtnumber)) { 
                    eqtnumber = 0; }

                eqtNumbers[i] = eqtnumber;
            }
            return eqtNumbers;
        }
        //封装启动节目命令
        /*启动节目包结构-封包出栈
        */
        public void PacketAndSendStartupPlayCmd( eServerCmd cmd,byte[] eqt_num_array)
        {
            // Splits the entries over packets of at most 1400 bytes. A start packet has a 31-byte
            // header and 3-byte entries, at most 1368 bytes of them; a stop packet counts 26
            // header bytes and 2-byte entries, at most 1374. Example: 500 start entries are 1500
            // bytes, and 1531 / 1400 rounds up to 2 packets. The first carries 456 entries, the
            // second is 163 bytes with 44. An empty list still sends one header-only packet.
            int cmdBaseLen;
            int ptr;//存储偏移量
            if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
            {
                cmdBaseLen = 1368;//1400-31
            }
            else
            {
                cmdBaseLen = 1374;
            }
            // Count() on an array is the LINQ extension and returns its Length.
            int totalCount = eqt_num_array.Count();
            int pkt_ctn = ((totalCount + ((cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK) ? 31 : 26)) / 1400);
            if (((totalCount + ((cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK) ? 31 : 26)) % 1400) > 0)
            {
                pkt_ctn++;
            }

            int i,packetSize,offset;

            for (i = 0; i < pkt_ctn; i++)
            {
                
                ptr = 0;

                if ((i + 1) == pkt_ctn)//不足一个按抄送最后一个算
                {
                    packetSize = (totalCount - (i * cmdBaseLen)) + ((cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK) ? 31 : 26);
                }
                else
                {
                    packetSize = 1400;
                }



                byte[] startCmdBuf = new byte[packetSize];
                startCmdBuf[ptr++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_H;
                startCmdBuf[ptr++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_L;
                startCmdBuf[ptr++] = (byte)0;//from server
                startCmdBuf[ptr++] = CCommParameter.serverGrpNumber;//组编号
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 4;//设备地址
                startCmdBuf[ptr++] = 4;//设备地址
                // Header: two head bytes, sender 0, server group number, two zeros, two fixed
                // address bytes and the command byte.
                startCmdBuf[ptr++] = (byte)cmd;


                /*以下10个字节需要注意放置的位置*/
                int offlen;
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                {
                    // Entry count for the length field, derived back from the packet size: (1400 −
                    // 31) / 3 = 456 for a full start packet.
                    offlen = (packetSize - 31) / 3;
                }
                else
                {
                    offlen = (packetSize - 26) / 2;
                }
                startCmdBuf[ptr++] = (byte)offlen;//扩展命令包长度
                startCmdBuf[ptr++] = (byte)(offlen >> 8);

                /*后续十个字节位置固定：网络播放端IP地址，从B5开始按每3个字节区分*/
                CommFunction.IpaddressToByte(comParam.attirbule.grpAdr, ref startCmdBuf, ptr);
                // Group address, then RTP port and RTCP port (group port plus one), each port low
                // byte first.
                ptr += 4;//IP地址偏移4位

                /* IP地址长度为4字节，目的端口组为2个字节要与RTCP组区分*/
                startCmdBuf[ptr++] = (byte)comParam.attirbule .grpPort;
                startCmdBuf[ptr++] = (byte)((comParam.attirbule.grpPort) >> 8);
                startCmdBuf[ptr++] = (byte)(comParam.attirbule.grpPort + 1);//增1为RTCP端口
                startCmdBuf[ptr++] = (byte)((comParam.attirbule.grpPort + 1) >> 8);

                //累计10个字节
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                startCmdBuf[ptr++] = 0;
                
                
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)//启播指令包
                {
                    // The priority text box belongs to the UI thread, and this method also runs on
                    // the play thread, so the value is read through its Dispatcher. Text that is
                    // not a number sends 0, and numbers wrap to one byte: 300 gives 44.
                    startCmdBuf[ptr] = (byte)tboxPriorityCtl.Dispatcher.Invoke(DispatcherPriority.Send, new Func<byte>(() => {
                        int prity;
                        if (!int.TryParse(tboxPriorityCtl.Text, out prity))
                        {
                            return (byte)0;
                        }
                        return (byte)prity;
                        }));
                    ptr++;
                    //累计11个字节
                    startCmdBuf[ptr++] = (byte)(CommFunction.autoCtl.serverID + comParam.attirbule.taskID);
                    startCmdBuf[ptr++] = (byte)((CommFunction.autoCtl.serverID + comParam.attirbule.taskID) >> 8);
                    startCmdBuf[ptr++] = (byte)(comParam.attirbule.playVol);
                    /* type-gain-ext */
                    startCmdBuf[ptr++] = (byte)audio_type;
                    startCmdBuf[ptr++] = 0;
                }

                /*协议组*/
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                {
                    offset = offlen * 3;
                }
                else
                {
                    offset = offlen * 2;
                }
                // Entries for packet i start at i × cmdBaseLen in the source array and fill the
                // rest of the packet.
                Array.Copy(eqt_num_array, (cmdBaseLen * i), startCmdBuf, ptr, offset);

                //发送控制广播命令
                if (cmd == eServerCmd.AUDIO_STREAM_STARTUP_MARK)
                {
                    try
                    {
                        int rcounter = 2;
                        do
                        {
                            // Start commands go twice through the shared group socket to
                            // CCommParameter.grpEP, so each repetition by a caller sends two
                            // copies. Send errors are ignored.
                            CCommParameter.gGrpFullDuplex.Send(startCmdBuf, startCmdBuf.Length, CCommParameter.grpEP);
                        } while (--rcounter > 0);
                        
                    }
                    catch 
                    {

                    }
                 
                }
                else
                {
                    try
                    {
                        // Stop commands go to this task's RTCP endpoint and are skipped while its
                        // socket is null. Failures are logged with the user and task name.
                        if (comParam.playRtcpFullduplex != null)
                        {
                            comParam.playRtcpFullduplex.Send(startCmdBuf, startCmdBuf.Length, comParam.ipEndRtcpPoint);
                        }
                    }
                    catch
                    {
                        string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] - <" + comParam.attirbule.taskName + " > socket = null ";//***
                        CCommParameter.LogInstance.WriteLog(str);
                    }
                }
            }
        }
        //封装更新语音包格式命令
        public void PacketAndSendSwitchTuneCmd()
        {
            // Fixed 13-byte switch-track command: the header with type bytes 4 and 9, two bytes of
            // 39, the stream ID low byte first, and the new payload type.
            int offset = 0;//buf插入偏移量
            int ctn = 4;
            byte[] startCmdBuf = new byte[13];
            startCmdBuf[offset++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_H;
            startCmdBuf[offset++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_L;
            startCmdBuf[offset++] = (byte)0;//from server
            startCmdBuf[offset++] = CCommParameter.serverGrpNumber;//组编号
            startCmdBuf[offset++] = (byte)0;//1-255:强制停止用户延时--127<-恢复编辑--128<-恢复查看--129<-恢复浏览
            startCmdBuf[offset++] = (byte)0;
            startCmdBuf[offset++] = (byte)4;//类型
            startCmdBuf[offset++] = (byte)9;//类型

            startCmdBuf[offset++] = (byte)(39);
            startCmdBuf[offset++] = (byte)(39);
            startCmdBuf[offset++] = (byte)(CommFunction.autoCtl.serverID + comParam.attirbule.taskID);
            startCmdBuf[offset++] = (byte)((CommFunction.autoCtl.serverID + comParam.attirbule.taskID) >> 8);
            /* type-ext */
            startCmdBuf[offset++] = (byte)audio_type;
            //发送切换歌曲指令
            try
            {
                do
                {
                    // Each of the four sends happens only while the RTCP socket exists.
                    if(comParam.playRtcpFullduplex!=null)
                    {
                        comParam.playRtcpFullduplex.Send(startCmdBuf, startCmdBuf.Length, comParam.ipEndRtcpPoint);
                    }
                  
                }while((--ctn) > 0);//手动切歌重复发送四次，防止终端文件不存在或者状态切换失败
            }
            catch
            {
                string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] - <" + comParam.attirbule.taskName + " > socket = null ";//***
                CCommParameter.LogInstance.WriteLog(str);
            }
        }

        public void SendPauseCmd(bool pauseFlag)
        {
            int offset = 0;//buf插入偏移量

            // 10-byte pause command. Byte 3 carries the current user's ID only when the user index
            // is not 0 and that user has AllTerminal, else 0. The last byte is 1 to pause and 0 to
            // resume.
            byte[] startCmdBuf = new byte[10];
            startCmdBuf[offset++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_H;
            startCmdBuf[offset++] = (byte)eBcastGrpCmdHead.CMD_STREAM_HEAD_L;
            startCmdBuf[offset++] = (byte)0;//from server
            startCmdBuf[offset++] = (byte)(CLogonInfo.CurUserIndex == 0 ? 0 : CLogonInfo.curUsers[CLogonInfo.CurUserIndex].AllTerminal ? CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserID : 0);
            startCmdBuf[offset++] = (byte)0;//from server
            startCmdBuf[offset++] = (byte)0;//from server
            startCmdBuf[offset++] = (byte)4;//类型
            startCmdBuf[offset++] = (byte)10;//类型

            startCmdBuf[offset++] = (byte)(51);
            startCmdBuf[offset++] = (byte)(!pauseFlag ? 0 : 1);
            //发送暂停指令
            try
            {
                if (comParam.playRtcpFullduplex != null)
                {
                    comParam.playRtcpFullduplex.Send(startCmdBuf, startCmdBuf.Length, comParam.ipEndRtcpPoint);
                }
            }
            catch
            {
                string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] - <" + comParam.attirbule.taskName + " > socket = null ";//***
                CCommParameter.LogInstance.WriteLog(str);
            }
        }
        //播放
        private void SetPlayIconStartupPlayThread()
        {
            // Starts file playback. An old sender still marked running is first interrupted,
            // aborted and joined. The source, advanced and priority controls stay locked until
            // stop.
            btnBdImagePlayNCtl.Content = "icon/pausenormal.ico";
            playCtlIcon = ePlayImageState.NETPLAYER_ICON_PAUSE;
            comParam.playSt = eNetPlayState.NETPLAYER_PLAYING;
            //播放线程清空
            if (threadNetTaskTx != null)
            {
                if (rtpPRunningFlag)
                {
                    threadNetTaskTx.Interrupt();
                    threadNetTaskTx.Abort();
                    threadNetTaskTx.Join();
                    threadNetTaskTx = null;
                }
                else
                {
                    threadNetTaskTx = null;
                }
            }
            cboxSelSourceCtl.IsEnabled = false;
            btnGrpParamiterAdvCfg.IsEnabled = false;
            tboxPriorityCtl.IsEnabled = false;
            // Must be set before Start, because ThreadNetTaskPlay loops only while it is true.
            rtpPRunningFlag = true;
            threadNetTaskTx = new Thread(() => { ThreadNetTaskPlay(); });
            threadNetTaskTx.Start();

            // A previous receiver reference is dropped without being stopped, and a new receiver
            // starts each time.
            if (threadNetTaskRx != null) { threadNetTaskRx = null; }
            threadNetTaskRx = new Thread(() => { ThreadNetTaskRTCP(); });
            threadNetTaskRx.Start();
        }

        private void SetAudioCapThread()
        {
            try
            {
                // The device is the first entry of the selected-device box, matched by text
                // against the current source's list; no match leaves index 0.
                if (comParam.attirbule.source == 1)
                {
                    lboxSelAudioDevCtl.SelectedIndex = 0;
                    string  str= lboxSelAudioDevCtl.SelectedItem.ToString();
                    capEqtIndex = 0;
                    for(byte i=0;i<audioDevInDscList.Count;i++)
                    {
                        if (str == audioDevInDscList[i])
                        {
                            capEqtIndex = i;
                            break;
                        }
                    }
                }
                else if(comParam.attirbule.source == 2)
                {
                    lboxSelAudioDevCtl.SelectedIndex = 0;
                    string str = lboxSelAudioDevCtl.SelectedItem.ToString();
                    capEqtIndex = 0;
                    for (byte i = 0; i < audioDevOutDscList.Count; i++)
                    {
                        if (str == audioDevOutDscList[i])
                        {
                            capEqtIndex = i;
                            break;
                        }
                    }
                }

                btnBdImagePlayNCtl.Content = "icon/pausenormal.ico";
                playCtlIcon = ePlayImageState.NETPLAYER_ICON_PAUSE;
                comParam.playSt = eNetPlayState.NETPLAYER_PLAYING;

                cboxSelSourceCtl.IsEnabled = false;
                btnGrpParamiterAdvCfg.IsEnabled = false;
                tboxPriorityCtl.IsEnabled = false;
                #region 声卡默认初始化
                audio_type = RtpPayloadType.PCMU;
                #endregion

                //播放线程清空
                if (threadNetTaskTx != null) { threadNetTaskTx = null; }
                // ThreadCapTaskPlay returns once capture is running, so this thread is
                // short-lived.
                threadNetTaskTx = new Thread(() => { ThreadCapTaskPlay(); });
                threadNetTaskTx.Start();

                #region 声卡溢出判定
                netPlayTimeCtn = 0;
                // Capture watchdog; see netPlayTimeCtn.
                netPlayTimeOverTimer = new DispatcherTimer();

                netPlayTimeOverTimer.Tick += new EventHandler(OverTimeCallBackFn);
                netPlayTimeOverTimer.Interval = new TimeSpan(0, 0, 0, 2); //2秒
                netPlayTimeOverTimer.Start();
                #endregion
                //RTCP线程
                threadNetTaskRx = new Thread(() => { ThreadNetTaskRTCP(); });
                threadNetTaskRx.Start();
            }
            catch { }
        }
        /***************播放模式控制***************/
        void btnPlayModeCtl_Initialized(object sender, EventArgs e)
        {
            // With no context menu, a right click does nothing; a left click opens btnPlayModeMenu
            // above the button.
            btnPlayModeCtl.ContextMenu = null;
        }
        //常规播放设置
        private void btnPlayModeCtl_Click(object sender, RoutedEventArgs e)
        {
            //菜单显示位置上下左右
            btnPlayModeMenu.PlacementTarget = btnPlayModeCtl;
            btnPlayModeMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            btnPlayModeMenu.IsOpen = true;
        }
        private void setPlayMode(eNePlayMode pm)
        {
            // Each mode sets its two icons and stores the mode. The default case also catches
            // RANDOM_PLAY and unknown values. The mode is saved as npAttirbue[2].
            switch (pm)
            {
                case eNePlayMode.ONE_SINGLE_PLAY:
                    {
                        //播放状态标志
                       btnBdImageModeNCtl.Content = "/icon/oneplayn.ico";
                       btnBdImageModeMCtl.Content = "/icon/oneplaym.ico";
                       comParam.attirbule.playMode = (byte)eNePlayMode.ONE_SINGLE_PLAY;
                    }
                    break;

                case eNePlayMode.ONE_REPEAT_PLAY:
                    {
                        //播放状态标志
                     
                        btnBdImageModeNCtl.Content = "/icon/onerepeatn.ico";
                        btnBdImageModeMCtl.Content = "/icon/onerepeatm.ico";
                        comParam.attirbule.playMode = (byte)eNePlayMode.ONE_REPEAT_PLAY;
                    }
                    break;
                case eNePlayMode.ORDER_PLAY:
                    {
                        btnBdImageModeNCtl.Content = "/icon/ordern.ico";
                        btnBdImageModeMCtl.Content = "/icon/orderm.ico";
                        comParam.attirbule.playMode = (byte)eNePlayMode.ORDER_PLAY;
                    }
                    break;

                case eNePlayMode.LIST_PLAY:
                    {
                        //播放状态标志
                        
                        btnBdImageModeNCtl.Content = "/icon/allrepeatn.ico";
                        btnBdImageModeMCtl.Content = "/icon/allrepeatm.ico";

                        comParam.attirbule.playMode = (byte)eNePlayMode.LIST_PLAY;
                    }
                    break;

                default:
                    {
                        btnBdImageModeNCtl.Content = "/icon/randomn.ico";
                        btnBdImageModeMCtl.Content = "/icon/randomm.ico";

                        comParam.attirbule.playMode = (byte)eNePlayMode.RANDOM_PLAY;

                    }
                    break;
            }
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[2], comParam.attirbule.playMode.ToString());
        }
        //单曲播放
        private void btnMenuItemOneTune_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(eNePlayMode.ONE_SINGLE_PLAY);
        }
        //单曲重复
        private void btnMenuItemOneRepeat_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(eNePlayMode.ONE_REPEAT_PLAY);
        }
        //排序播放
        private void btnMenuItemOrdr_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(eNePlayMode.ORDER_PLAY);
        }
        //列表播放
        private void btnMenuItemList_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(eNePlayMode.LIST_PLAY);
        }
        //随机播放
        private void btnMenuItemRandom_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(eNePlayMode.RANDOM_PLAY);
        }

        /*被拖拽表达进度条*/
        private void PlayDragProcess()
        {
            // Rounds the slider value down to a packet boundary and leaves it for the play loop,
            // which seeks there before its next burst. With packetSize 1024, 5000 becomes 4096.
            int vc = ((int)sdProcessCtl.Value);

            

            int xr = vc % comParam.packetSize;
           
            comParam.dropPosValue =vc - xr;
            
        }
        private void sdProcessCtl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            
            PlayDragProcess();
           
        }
        private void sdProcessCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            PlayDragProcess();
        }
        /*广播组高级模式参数配置*/
        private void btnGrpParamiterAdvCfg_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal. The handler copies address, port and format only when the
            // dialog raises userMdfMulParaMsg, and Parse throws on bad text inside it. Every value
            // is saved after the dialog closes, changed or not.
            NetTaskAdvCfg advcfg = new NetTaskAdvCfg(new IPEndPoint(comParam.attirbule.grpAdr, comParam.attirbule.grpPort), comParam.attirbule.fmt);//创建参数模式

            advcfg.userMdfMulParaMsg += new EventHandler((msg, evn) =>
            {
                comParam.attirbule.grpAdr = IPAddress.Parse(advcfg.tboxMulAdr.Text);
                comParam.attirbule.grpPort = Int32.Parse(advcfg.tboxMulPort.Text);
                comParam.attirbule.fmt.samplePreSec = advcfg.sampleFormat.samplePreSec;
                comParam.attirbule.fmt.bitSampleDeep = advcfg.sampleFormat.bitSampleDeep;
                comParam.attirbule.fmt.sampleChannel = advcfg.sampleFormat.sampleChannel;
                comParam.attirbule.fmt.samplePktLen = advcfg.sampleFormat.samplePktLen;
                comParam.attirbule.fmt.enable_rec_flag = advcfg.sampleFormat.enable_rec_flag;
            });//获取消息与回调方法绑定
            advcfg.ShowDialog();

            XmlOperation.NetPlayMdfAttributeIpEndP(comParam.attirbule.taskID, comParam.attirbule.grpAdr.ToString(), comParam.attirbule.grpPort.ToString());

            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[9], comParam.attirbule.fmt.samplePreSec.ToString());
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[10], comParam.attirbule.fmt.bitSampleDeep.ToString());
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[11], comParam.attirbule.fmt.sampleChannel.ToString());
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[12], comParam.attirbule.fmt.samplePktLen.ToString());
            XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[14], (comParam.attirbule.fmt.enable_rec_flag == true) ? "1" : "0");
        }

        /**********************************场地列表修改*********************************/

        //添加
        private void AddTerminaToList(CTerminalInfo tminfo)
        {
            // The display string is built before either list changes, so a failure while building
            // it leaves both unchanged. The terminal list is saved after each addition.
            CNetPlayTerminalList np = new CNetPlayTerminalList();
            np.ipAdr = tminfo.EqtIpAdr;
            np.port = tminfo.EqtPort;
            np.terminalName = tminfo.EqtName;
            np.eqtNum = tminfo.EqtNum;
            np.eqtType = tminfo.EqtType;
            np.eqtTypeEx = tminfo.EqtExType;
            np.selZone = tminfo.SelZone;
            try
            {
                string terminalstring;
           
                terminalstring = np.terminalName + "/" +
                                 np.ipAdr.ToString() + "/" +
                                 np.port.ToString() + "/" +
                                 np.eqtNum.ToString() + "/" +
                                 np.eqtType.ToString() + "/" +
                                 np.eqtTypeEx.ToString()+"/" +
                                 np.selZone.ToString();


                comParam.ternminalList.Add(np);
                terminalEqtList.Add(terminalstring);
                    
                XmlOperation.NetPlayMdfTerminalList(comParam.attirbule.taskID, terminalEqtList);
            }
            catch { }
        }
        //拖拽添加
        private void lboxTerminalListCtl_Drop(object sender, DragEventArgs e)
        {
            if(CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer ==0)
            {
                return;
            }
            // Only copy drops add terminals, and duplicates are found by terminal number in field
            // 3 of the display strings. The prompt and start-command steps match
            // GetUserSelTerminal, but the saved first packet goes out once.
            if (e.Effects == DragDropEffects.Copy)
            {
                ObservableCollection<CTerminalInfo> items = (ObservableCollection<CTerminalInfo>)e.Data.GetData(typeof(ObservableCollection<CTerminalInfo>));
                if (items == null)
                {
                    return;
                }
                bool existFlag;

                byte[] pktBuf = new byte[items.Count * 3];
                int index = 0;
                foreach (CTerminalInfo ts in items)
                {
                    existFlag = false;
                    for (int iter = 0; iter < terminalEqtList.Count; iter++)
                    {
                        if (int.Parse(terminalEqtList[iter].Split('/')[3]) == ts.EqtNum)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                    //终端已添加在播放列表中并且提示设置为允许多任务
                    if (!existFlag)
                    {
                        
                            //判定目标终端是否被其他播放任务添加，如存在判定是否允许多任务，如允许则添加，如不允许则弹框确认
                            if ((CommFunction.autoCtl.eqtAddToMulTaskPrompt > 0) && (SameEqtDetMsg != null))
                            {
                                alreadyBeingOtherTaskFlag = false;
                                CSmaeEqtDetParameter setp = new CSmaeEqtDetParameter(comParam.attirbule.taskID, ts.EqtNum);
                                SameEqtDetMsg(setp, null);
                            }
                            if (!alreadyBeingOtherTaskFlag)
                            {
                                pktBuf[index++] = (byte)(ts.EqtNum);
                                pktBuf[index++] = (byte)(ts.EqtNum >> 8);
                                pktBuf[index++] = ts.SelZone;
                                AddTerminaToList(ts);
                            }
                       
                    }
                }

                //拖拽添加终端到播放列表处理
                if (index > 0)
                {
                    if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) || (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE))
                    {
                        int repeat = 2;
                        do
                        {
                            PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, pktBuf);
                        } while (--repeat > 0);


                        if (audio_type != RtpPayloadType.MP3)
                        {
                            Thread.Sleep(eqtch_fpkt_delay_const);
                            if (reissueBagBuf != null)
                            {
                                comParam.playRtpTx.Send(reissueBagBuf, reissueBagBuf.Length, comParam.ipEndRtpPoint);
                            }
                        }
                    }
                }
                // The parent is told to release its selection after every copy drop, whether or
                // not anything was added.
                if (ReleaseTerminalSelMsg != null)
                {
                    ReleaseTerminalSelMsg(null, null);
                }
            }
        }

        /// <summary>
        /// Answer written by the SameEqtDetMsg handler; true keeps the terminal out of this task.
        /// </summary>
        public bool alreadyBeingOtherTaskFlag;

        private void RemoveTerminalFromListBoxAndXml(int selindex)
        {
            // Removes index selindex from both parallel lists and saves.
            comParam.ternminalList.RemoveAt(selindex);
            terminalEqtList.RemoveAt(selindex);//更新文件存储
            XmlOperation.NetPlayMdfTerminalList(comParam.attirbule.taskID, terminalEqtList);
        }

        private void NotifySelectionTerminalExitMulGroup()
        {
            // Three bytes are filled, but stop packets use 2-byte entries. With 3 bytes the packet
            // is 29 bytes with an entry count of 1, and only the low two bytes are copied.
            byte[] pktBuf = new byte[3];
            int selectedEqtNum = CommFunction.GetEqtId(lboxTerminalListCtl.Items[lboxTerminalListCtl.SelectedIndex].ToString());

            pktBuf[0] = (byte)(selectedEqtNum);
            pktBuf[1] = (byte)(selectedEqtNum >> 8);
            pktBuf[2] = (byte)(selectedEqtNum >> 16);

            // Removed from comParam.ternminalList first, while SelectedIndex still points at the
            // item; removing from terminalEqtList then changes the list box.
            comParam.ternminalList.RemoveAt(lboxTerminalListCtl.SelectedIndex);
            terminalEqtList.RemoveAt(lboxTerminalListCtl.SelectedIndex);//更新文件存储
            XmlOperation.NetPlayMdfTerminalList(comParam.attirbule.taskID, terminalEqtList);
            if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) || (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE))
            {
                int repeat = 2;
                do
                {
                    PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK,pktBuf);
                } while (--repeat > 0);
            }

            // Removing the last terminal stops the task.
            if (terminalEqtList.Count == 0)
            {
                StopCurrentPlayingTask();
            }
        }
        //删除
        private void lboxTerminalListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //比较及初始化权限


            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                return;
            }


            // On an item, the double-click removes it; on blank space, it opens the terminal
            // window.
            if (lboxTerminalListCtl.SelectedIndex != -1)//任意空白区域，空白区域执行添加操作
            {
                NotifySelectionTerminalExitMulGroup();
            }
            else
            {
                btnAddTerminalCtl_Click(null, null);
            }
        }
        private void lboxTerminalListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete) && (lboxTerminalListCtl.SelectedIndex != -1))
            {
                NotifySelectionTerminalExitMulGroup();
            }
        }
        //全部删除
        private void pmentTerminalRemovAllCtl_Click(object sender, RoutedEventArgs e)
        {
            if ((comParam.ternminalList.Count) > 0 && (MessageBox.Show(this.TryFindResource("panel_rmallprompt") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK))
            {
                bool existFlag = false;
                int selectedEqtNum;
                // Numbers are read from every display row before anything is removed, so the stop
                // command can name all of them.
                byte[] pktBuf = new byte[comParam.ternminalList.Count << 1];
               
                for (int i = 0; i < comParam.ternminalList.Count; i++)
                {
                    selectedEqtNum = CommFunction.GetEqtId(lboxTerminalListCtl.Items[i].ToString());
                    pktBuf[i << 1] = (byte)(selectedEqtNum);
                    pktBuf[(i << 1) + 1] = (byte)(selectedEqtNum >> 8);
                    
                    existFlag = true;
                }

                // No increment: each removal shifts the rest down, so index 0 is removed until the
                // list is empty.
                for (int i = 0; i < comParam.ternminalList.Count; )
                {
                    RemoveTerminalFromListBoxAndXml(i);
                }

                if (existFlag)
                {
                    if ((comParam.playSt == eNetPlayState.NETPLAYER_PLAYING) || (comParam.playSt == eNetPlayState.NETPLAYER_PAUSE))
                    {
                        int repeat = 2;
                        do
                        {
                            PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK, pktBuf);
                        } while (--repeat > 0);
                    }
                }
                // The task is stopped after the stop commands, whether or not it was active.
                StopCurrentPlayingTask();
            }
        }
        /**********************************播放列表修改*********************************/
        //拖拽
        private void listbTuneListCtl_Drop(object sender, DragEventArgs e)
        {
            
           
            // Moves the dragged tune to the row under the cursor in both lists. IndexOf finds the
            // first item with that name, so among duplicate names the first one moves. Inserting
            // after removal puts it exactly at ItemUnderDragCursor: moving row 1 to row 3 of five
            // ends at row 3.
            string name = (string)e.Data.GetData(typeof(string));
            if (name == null)
            {
                return;
            }

            int oldIndex = listbTuneListCtl.Items.IndexOf(name);

            if ((ItemUnderDragCursor == -1) || (ItemUnderDragCursor == oldIndex))
            {
                return;
            }

          
            int newIndex = ItemUnderDragCursor;

            //终端播放列表操作
            string file = comParam.tuneList[oldIndex];
            comParam.tuneList.RemoveAt(oldIndex);
            tuneNameList.RemoveAt(oldIndex);
            comParam.tuneList.Insert(newIndex, file);
            FileInfo fci = new FileInfo(file);
            tuneNameList.Insert(newIndex, fci.Name);
            listbTuneListCtl.SelectedIndex = newIndex;
            XmlOperation.NetPlayMdfTuneList(comParam.attirbule.taskID, comParam.tuneList);
        }
        //鼠标开始拖拽
        private void listbTuneListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts on the first move with the button held after a press. The flag is
            // cleared first so the drag starts once, and DoDragDrop returns only after the drop
            // ends.
            if (btnPushFlag)
            {
                if ((listbTuneListCtl.SelectedIndex != -1) && (e.LeftButton == MouseButtonState.Pressed))
                {
                    btnPushFlag = false;
                    string a = listbTuneListCtl.SelectedItem as string;

                    if (a != null) { DragDrop.DoDragDrop(listbTuneListCtl, a, DragDropEffects.Move); }
                }
            }
        }

        //获取鼠标下的播放列表项
        private ListBoxItem GetListViewItem(int index) //返回某一行
        {
            // Returns null until item containers exist, and for rows without one.
            if (listbTuneListCtl.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)//初始化状态生成容器状态判断
            {
                return null;
            }
            return listbTuneListCtl.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }
        //判定鼠标位于哪个位置
        private bool IsMouseOverListItem(Visual target)
        {
            // Compares the item's own bounds with the mouse position MouseUtilities returns for
            // that item.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);//获取指定区域的边框面积，rect边框区域

            Point mousePos = MouseUtilities.GetMousePosition(target);

            return bounds.Contains(mousePos);
        }
        //拖拽经过指定终端
        private void listbTuneListCtl_DragOver(object sender, DragEventArgs e)
        {
            // Only move drags are tracked, and the hovered row is also selected.
            ItemUnderDragCursor = -1;
            if (e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < listbTuneListCtl.Items.Count; ++i)
                {
                    //1先获取当前位置对应的listview
                    
                    ListBoxItem listViewItem = GetListViewItem(i);
                    //2判断是否和鼠标移动的位置匹配
                    if ((listViewItem != null) && IsMouseOverListItem(listViewItem))
                    {
                        ItemUnderDragCursor = i;
                        listbTuneListCtl.SelectedIndex = i;
                        break;
                    }

                 
                }
            }


        }
        //判定鼠标在拖拽时状态 
        private void listbTuneListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            btnPushFlag = true;
          
        }

        private void listbTuneListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
          
            btnPushFlag = false;
        }
        //鼠标离开组件区
        private void listbTuneListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            btnPushFlag = false;
        }



        /**********************************右击歌曲列表或场地列表菜单响应********************/
        //添加歌曲
        private void pmenuAddMusicCtl_Click(object sender, RoutedEventArgs e)
        {
            AddMusicFiles();
        }

        //删除歌曲
        private void pmentSubbMusicCtl_Click(object sender, RoutedEventArgs e)
        {
            bool removeFlag = false;

            int indexmf = 0;

            dropContext.Clear();
            foreach (string tmp in listbTuneListCtl.SelectedItems)
            {
                dropContext.Add(tmp);
            }

            // Each selected name removes the first matching entry from both lists. indexmf ends at
            // the position of the last removal, so only that position is compared with tuneIndex
            // below.
            for (int j = 0; j < dropContext.Count; j++)
            {

                //播放列表置包含此歌曲
                for (indexmf = 0; indexmf < tuneNameList.Count; indexmf++)
                {
                    if (dropContext[j] == tuneNameList[indexmf])
                    {
                        comParam.tuneList.RemoveAt(indexmf);
                        tuneNameList.RemoveAt(indexmf);
                        removeFlag = true;
                        break;
                    }
                }
            }
            if (removeFlag)
            {
                if (comParam.attirbule.tuneIndex == indexmf)//当前播放映射文件删除则强制停止播放任务
                {
                    StopCurrentPlayingTask();
                }
                XmlOperation.NetPlayMdfTuneList(comParam.attirbule.taskID, comParam.tuneList);//删除播放列表指定项
            }
        }

        //删除终端
        private void pmentListSubbTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            // Bounds check against both lists before the selected terminal is removed.
            if ((lboxTerminalListCtl.SelectedIndex >= 0) && (lboxTerminalListCtl.SelectedIndex < comParam.ternminalList.Count))
            {
                NotifySelectionTerminalExitMulGroup();
            }
        }
        //全部删除-默认当前播放中未包含删除文件操作

        private void pmentRemovAllSongsCtl_Click(object sender, RoutedEventArgs e)
        {
            if (tuneNameList.Count <= 0)
            {
                return;
            }
            // Playback stops before the lists are emptied, and each pass removes index 0 from
            // both.
            StopCurrentPlayingTask();
            for (int i = 0; i < tuneNameList.Count;)
            {
                comParam.tuneList.RemoveAt(i);
                tuneNameList.RemoveAt(i);
            }
            XmlOperation.NetPlayMdfTuneList(comParam.attirbule.taskID, comParam.tuneList);
        }
        //刷新复位选取
        private void pmentTuneReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            if (listbTuneListCtl.SelectedIndex != -1)
            {
                listbTuneListCtl.SelectedIndex = -1;
            } 
        }
        //显示或隐藏语音源捕获相关参数
        public void AudioSourceDisplayCtl(bool show)
        {


            // Hidden rather than Collapsed, so both groups keep their layout space.
            if (show)
            {

                btnUpTune.Visibility = System.Windows.Visibility.Visible;
                btnNextTune.Visibility = System.Windows.Visibility.Visible;
                sdProcessCtl.Visibility = System.Windows.Visibility.Visible;
                btnPlayModeCtl.Visibility = System.Windows.Visibility.Visible;


                listbTuneListCtl.Visibility = System.Windows.Visibility.Visible;
                lbPlayTime.Visibility = System.Windows.Visibility.Visible;
                lbTuneName.Visibility = System.Windows.Visibility.Visible;

                lbAudioInDevDscCtl.Visibility = System.Windows.Visibility.Hidden;
                lboxAudioDevListCtl.Visibility = System.Windows.Visibility.Hidden;
                lbSelAudioInDevDscCtl.Visibility = System.Windows.Visibility.Hidden;
                lboxSelAudioDevCtl.Visibility = System.Windows.Visibility.Hidden;
                spSoundCardLevelCtl.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                btnUpTune.Visibility = System.Windows.Visibility.Hidden;
                btnNextTune.Visibility = System.Windows.Visibility.Hidden;
                sdProcessCtl.Visibility = System.Windows.Visibility.Hidden;
                btnPlayModeCtl.Visibility = System.Windows.Visibility.Hidden;


                listbTuneListCtl.Visibility = System.Windows.Visibility.Hidden;
                lbPlayTime.Visibility = System.Windows.Visibility.Hidden;
                lbTuneName.Visibility = System.Windows.Visibility.Hidden;

                lbAudioInDevDscCtl.Visibility = System.Windows.Visibility.Visible;
                lboxAudioDevListCtl.Visibility = System.Windows.Visibility.Visible;
                lbSelAudioInDevDscCtl.Visibility = System.Windows.Visibility.Visible;
                lboxSelAudioDevCtl.Visibility = System.Windows.Visibility.Visible;
                spSoundCardLevelCtl.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public void SelSourceSel()
        {
            bool curIsInFlag = false;
            // Setting the combo box raises cboxSelSourceCtl_SelectionChanged, which calls back
            // here; the index then already matches, so the recursion stops.
            if (cboxSelSourceCtl.SelectedIndex != comParam.attirbule.source)
            {
                cboxSelSourceCtl.SelectedIndex = comParam.attirbule.source;
            }

            if (comParam.attirbule.source > 0)
            {
                // For capture sources, binds that kind's device list and shows the stored device,
                // clamping sourceIndex as GetCurEqtAudioDecDsc does. Only the refresh item for the
                // current kind stays enabled.
                lboxSelAudioDevCtl.Items.Clear();
                if (comParam.attirbule.source == 1)
                {
                    curIsInFlag = true;
                    lbSelAudioInDevDscCtl.Content = this.TryFindResource("panel_uprogramsourceseldev") as string;

                    lbAudioInDevDscCtl.Content = this.TryFindResource("panel_uprogramsourcedevlist") as string;
                    lboxAudioDevListCtl.ItemsSource = audioDevInDscList;

                    if (audioDevInDscList.Count > 0)
                    {
                        if (comParam.attirbule.sourceIndex >= audioDevInDscList.Count)
                        {
                            lboxSelAudioDevCtl.Items.Add(audioDevInDscList[audioDevInDscList.Count - 1]);
                        }
                        else
                        {
                            if (comParam.attirbule.sourceIndex == -1)
                            {
                                comParam.attirbule.sourceIndex = 0;
                            }
                            lboxSelAudioDevCtl.Items.Add(audioDevInDscList[comParam.attirbule.sourceIndex]);
                        }
                    }
                }
                else
                {
                    lbSelAudioInDevDscCtl.Content = this.TryFindResource("panel_uprogramsourceseldevO") as string;

                    lbAudioInDevDscCtl.Content = this.TryFindResource("panel_uprogramsourcedevlistO") as string;
                    lboxAudioDevListCtl.ItemsSource = audioDevOutDscList;

                    if (audioDevOutDscList.Count > 0)
                    {
                        if (comParam.attirbule.sourceIndex >= audioDevOutDscList.Count)
                        {
                            lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[audioDevOutDscList.Count - 1]);
                        }
                        else
                        {
                            if (comParam.attirbule.sourceIndex == -1)
                            {
                                comParam.attirbule.sourceIndex = 0;
                            }
                            lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[comParam.attirbule.sourceIndex]);
                        }
                    }
                }
                pmenuRefDevCtl.IsEnabled = curIsInFlag;
                pmenuRefOutDevCtl.IsEnabled = !curIsInFlag;
            }
        }
        private void cboxSelSourceCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            AudioSourceDisplayCtl(cboxSelSourceCtl.SelectedIndex == 0);
            // comParam is created only after InitializeComponent, so a selection change raised
            // before that finds it null. The source is saved as npAttirbue[7].
            if (comParam != null)
            {
                comParam.attirbule.source = cboxSelSourceCtl.SelectedIndex;
                SelSourceSel();
                XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[7], comParam.attirbule.source.ToString());
            }  
        }

        /*右键刷新输入设备*/
        private void pmenuRefDevCtl_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only the input device list.
            GetCurEqtAudioDecDsc(ECaptureMode.Capture);
        }
        /*添加音频采样设备*/
        public void AddSelAudioDevIndex()
        {
            // Same clamping of sourceIndex as GetCurEqtAudioDecDsc for the current source; an
            // empty list also clears the box.
            if(comParam.attirbule.source>0)
            {
                if (comParam.attirbule.source == 1)
                {
                    if (audioDevInDscList.Count > 0)
                    {
                        if (comParam.attirbule.sourceIndex >= audioDevInDscList.Count)
                        {
                            lboxSelAudioDevCtl.Items.Add(audioDevInDscList[audioDevInDscList.Count - 1]);
                        }
                        else
                        {
                            if (comParam.attirbule.sourceIndex == -1)
                            {
                                comParam.attirbule.sourceIndex = 0;
                            }
                            lboxSelAudioDevCtl.Items.Add(audioDevInDscList[comParam.attirbule.sourceIndex]);
                        }
                    }
                    else
                    {
                        comParam.attirbule.sourceIndex = -1;
                        lboxSelAudioDevCtl.Items.Clear();
                    }
                }
                else
                {
                    if (audioDevOutDscList.Count > 0)
                    {
                        if (comParam.attirbule.sourceIndex >= audioDevOutDscList.Count)
                        {
                            lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[audioDevOutDscList.Count - 1]);
                        }
                        else
                        {
                            if (comParam.attirbule.sourceIndex == -1)
                            {
                                comParam.attirbule.sourceIndex = 0;
                            }
                            lboxSelAudioDevCtl.Items.Add(audioDevOutDscList[comParam.attirbule.sourceIndex]);
                        }
                    }
                    else
                    {
                        comParam.attirbule.sourceIndex = -1;
                        lboxSelAudioDevCtl.Items.Clear();
                    }
                }
            }
        }
        /*对于选择音频采集设备添加拖拽*/
        private void lboxSelAudioDevCtl_Drop(object sender, DragEventArgs e)
        {
            // The dropped text replaces the selected device. sourceIndex becomes its position in
            // the current source's list, or -1 if absent, and is saved as npAttirbue[8]. Source 0
            // falls through to the output list.
            if (e.Effects == DragDropEffects.Move)
            {
                string name = e.Data.GetData(typeof(string)) as string;
                if (name == null)
                {
                    return;
                }
                //先清除原来
                lboxSelAudioDevCtl.Items.Clear();
                lboxSelAudioDevCtl.Items.Add(name);

                bool curIsInFlag = false;

                if (comParam.attirbule.source == 1)
                {
                    for (int i = 0; i < audioDevInDscList.Count; i++)
                    {
                        if (audioDevInDscList[i] == name)
                        {
                            comParam.attirbule.sourceIndex = i;
                            curIsInFlag = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < audioDevOutDscList.Count; i++)
                    {
                        if (audioDevOutDscList[i] == name)
                        {
                            comParam.attirbule.sourceIndex = i;
                            curIsInFlag = true;
                            break;
                        }
                    }
                }
                if (!curIsInFlag)
                {
                    comParam.attirbule.sourceIndex = -1;
                }
                XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[8], comParam.attirbule.sourceIndex.ToString());
            }
        }

  //判定鼠标在拖拽时状态 
        private void lboxAudioDevListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // The flag is cleared after any move, so a drag starts only if the button is still
            // held on the first move after the press.
            if (btnRightPushFlag)
            {
                if ((lboxAudioDevListCtl.SelectedIndex != -1) && (e.LeftButton == MouseButtonState.Pressed))
                {
                    string a = lboxAudioDevListCtl.SelectedItem as string;

                    if (a != null) { DragDrop.DoDragDrop(lboxAudioDevListCtl, a, DragDropEffects.Move); }
                }
            }
            btnRightPushFlag = false;

        }

        private void lboxAudioDevListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            btnRightPushFlag = true;
        }

        private void lboxAudioDevListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            btnRightPushFlag = false;
        }
        //鼠标离开组件区
        private void lboxAudioDevListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            btnRightPushFlag = false;
        }
        /*双击编辑任务名称*/
        private void lbNetPlayTitlNameCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Swaps the label for the edit box with all text selected; NetPlayTaskDet swaps back.
            lbNetPlayTitlNameCtl.Visibility = System.Windows.Visibility.Hidden;
            lbNetPlayTitlNameEditCtl.Visibility = System.Windows.Visibility.Visible;

            lbNetPlayTitlNameEditCtl.SelectAll();
        }



        private void NetPlayTaskDet()
        {
            // Empty text keeps the old name. A changed name is shown, stored and saved as
            // npAttirbue[0].
            if (lbNetPlayTitlNameEditCtl.Text != "")
            {
                if (lbNetPlayTitlNameEditCtl.Text != (lbNetPlayTitlNameCtl.Content as string))
                {
                    lbNetPlayTitlNameCtl.Content = lbNetPlayTitlNameEditCtl.Text as string;
                    comParam.attirbule.taskName = lbNetPlayTitlNameEditCtl.Text as string;
                    XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[0], lbNetPlayTitlNameEditCtl.Text);
                }
            }
            lbNetPlayTitlNameEditCtl.Visibility = System.Windows.Visibility.Hidden;
            lbNetPlayTitlNameCtl.Visibility = System.Windows.Visibility.Visible;
        }
        private void lbNetPlayTitlNameEditCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab commits the name and moves on to the priority box.
            if ((e.Key == Key.Enter) || (e.Key == Key.Tab))
            {
                NetPlayTaskDet();
                tboxPriorityCtl.SelectAll();
                tboxPriorityCtl.Focus();
            }
        }

        private void lbNetPlayTitlNameEditCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            NetPlayTaskDet();
        }
       //优先级控制
        private void netPlayAudioPriorityCtl()
        {
            int pri;
            // Keys are filtered by KeyInputSpaceDet, but pasted text is not, so text that is no
            // number restores the saved priority as an empty box does.
            if (int.TryParse(tboxPriorityCtl.Text, out pri))
            {
                // Only a changed value is stored and saved as npAttirbue[4]. No range check is
                // applied here; the start command sends the text box value as one byte.
                if (comParam.attirbule.audioPriorty != pri)
                {
                    comParam.attirbule.audioPriorty = pri;

                    XmlOperation.NetPlayMdfAttribute(comParam.attirbule.taskID, XmlOperation.npAttirbue[4], comParam.attirbule.audioPriorty.ToString());
                }
            }
            else
            {
                tboxPriorityCtl.Text = comParam.attirbule.audioPriorty.ToString();
            }
            // Moving focus makes LostFocus call this again; the value then matches, so nothing is
            // saved twice.
            btnPlayOrPause.Focus();
        }
        private void tboxPriorityCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Enter) || (e.Key == Key.Tab))
            {
                netPlayAudioPriorityCtl();
            }
        }
        private void tboxPriorityCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            netPlayAudioPriorityCtl();
        }

    

        /*右键框刷新音频输出设备*/
        private void pmenuRefOutDevCtl_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only the output device list.
            GetCurEqtAudioDecDsc(ECaptureMode.LoopbackCapture);
        }
    }
}
