/*
 * Turns terminal status frames, received as byte arrays, into updates of the page's terminal list,
 * the log and trigger tasks. Trigger notifications are logged as reset events, or compared with
 * stored per-channel fire bitmasks and single trigger bits to start or stop trigger tasks and
 * switch icons. Heartbeat frames can make streaming network tasks resend their startup command to
 * the sending terminal. They then either refresh the matching list entry field by field or build a
 * new entry and request its configuration. Entries are matched by the MAC text built from the
 * frame. List changes and button visibility are passed through the page's Dispatcher.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelmeTro.Properties;
using SelmeTro.WavToMp3;
using Microsoft.Win32;

namespace SelmeTro
{
    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalView : Page
    {
        /// <summary>
        /// Handles a trigger or reset notification frame. Byte 7 selects the kind: 0 or 2 is a
        /// reset event that is only logged, and 3 is a trigger state report matched to a terminal
        /// by the MAC in bytes 12–17.
        /// </summary>
        public void TerminalNotifyTriggerInfo(byte[] rbuf)
        {
            if ((rbuf[7] == 0) || (rbuf[7] == 2))
            {
                try
                {
                    string strEvt;
                    // The order of the two marker bytes tells the two reset events apart, and only
                    // the first also calls sRestFire. Any other pair returns from the whole method
                    // without writing a log line.
                    if ((rbuf[8] == '6') && (rbuf[9] == 'c'))
                    {
                        sRestFire();
                        strEvt = " > " + TryFindResource("trg_reset_p1");
                    }
                    else if ((rbuf[8] == 'c') && (rbuf[9] == '6'))
                    {
                        strEvt = " > " + TryFindResource("trg_reset_p2");
                    }
                    else
                        return;

                    string strLog = TryFindResource("trg_active_p1") as string + " = [ ";

                    string strName = "none";
                    string strMac = "none";
                    // Frames shorter than 28 bytes still log, but with "none" as the name and the
                    // MAC.
                    if (rbuf.Length >= 28)
                    {
                        // The name is 12 bytes in the system default encoding, cut at the first
                        // NUL. A name filling all 12 bytes is kept whole.
                        strName = System.Text.Encoding.Default.GetString(rbuf, 10, 12).Split('\0')[0];
                        strMac = rbuf[22].ToString("X2") + ":" + rbuf[23].ToString("X2") + ":" + rbuf[24].ToString("X2") + ":" + rbuf[25].ToString("X2") + ":" + rbuf[26].ToString("X2") + ":" + rbuf[27].ToString("X2");
                    }
                    strLog = strLog + strName + " ] < MAC - " + strMac + strEvt;

                    CCommParameter.LogInstance.WriteLog(strLog);
                }
                catch (Exception ex)
                {
                    // Errors while building or writing the log line go to an error log under the
                    // application base directory and are not passed to the caller.
                    CreateLogFiles objLog = new CreateLogFiles();
                    objLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " +
                                                                           ex.StackTrace + "  " +
                                                                           ex.Source);
                }

            }
            // Bytes 12–17 hold the MAC, so anything shorter than 18 bytes cannot be matched to a
            // terminal.
            if (rbuf.Length < 18)
                return;
            if (rbuf[7] == 3)
            {
                string strMacID = rbuf[12].ToString("X2") + ":" +
                            rbuf[13].ToString("X2") + ":" +
                            rbuf[14].ToString("X2") + ":" +
                            rbuf[15].ToString("X2") + ":" +
                            rbuf[16].ToString("X2") + ":" +
                            rbuf[17].ToString("X2");


                // Only the first entry with this MAC is handled, because the code after the type
                // branch returns.
                foreach (CTerminalInfo tinfo in terminalStList)
                {
                    if (tinfo.EqtMac == strMacID)
                    {
                        if (tinfo.EqtType == (byte)eSysEqtType.SYSTEM_CHIEF_F)
                        {
                            // The frame counts only if its terminal number (bytes 8–9,
                            // little-endian) and channel count (byte 18) both match the stored
                            // entry. Otherwise the stored bitmask and the per-channel icons stay
                            // as they are.
                            if ((tinfo.EqtNum == (rbuf[8] | rbuf[9] << 8)) && (tinfo.faCfg.fireChCtn == rbuf[18]))
                            {
                                // Little-endian 32-bit bitmask with one bit per input channel. For
                                // example, bytes 5,0,0,0 give 5, so channels 1 and 3 are active.
                                int type = rbuf[19] | rbuf[20] << 8 | rbuf[21] << 16 | rbuf[22] << 24;
                                if (tinfo.faCfg.fireInterfaceSt != type)
                                {
                                    // Walks each channel below fireChCtn and acts only where the
                                    // stored bit and the new bit differ. For example, stored
                                    // 0b0101 and new 0b0110 differ in bits 0 and 1: channel 1 is
                                    // cleared and channel 2 becomes active.
                                    for (int ctn = 0; ctn < tinfo.faCfg.fireChCtn; ctn++)
                                    {
                                        if ((tinfo.faCfg.fireInterfaceSt & (1 << ctn)) != (type & (1 << ctn)))
                                        {
                                            try
                                            {
                                                string trgLog = (TryFindResource("trg_active_p1") as string) + " = [ " + (tinfo.EqtName) +
                                                                  " ] < MAC - " + tinfo.EqtMac + " > ' " + TryFindResource("trg_active_p2") + (ctn + 1) + " ' ";
                                                // A set bit marks the channel active: it switches to
                                                // the active image and starts trigger handling for
                                                // that channel index.
                                                if ((type & (1 << ctn)) > 0)
                                                {
                                                    tinfo.faCfg.strFireChSt[ctn].StrImgPath = Settings.Default.strTrgActive;
                                                    trgLog += (TryFindResource("trg_active_p3")) as string;
                                                    TrgActiveProcess(tinfo, ctn, strMacID, rbuf);
                                                }
                                                else
                                                {
                                                    trgLog += (TryFindResource("trg_active_p4")) as string;
                                                    // The image is written only when it is not already
                                                    // the normal one.
                                                    if (Settings.Default.strTrgNormal != tinfo.faCfg.strFireChSt[ctn].StrImgPath)
                                                    {
                                                        tinfo.faCfg.strFireChSt[ctn].StrImgPath =
                                                            Settings.Default.strTrgNormal;
                                                    }
                                                    // For a channel whose trigger config has MsgType 1,
                                                    // clearing the input stops that channel's running
                                                    // trigger task. runTrg numbers channels from 1, so
                                                    // ctn 0 is channel 1.
                                                    if (tinfo.trgCfg[ctn].MsgType == 1)
                                                    {
                                                        if (runTrg.SpecifyTrgAlreadyRun(strMacID, ctn + 1))
                                                        {
                                                            runTrg.StopSpecifyTrgTask(strMacID, ctn + 1);
                                                        }
                                                    }
                                                }
                                                CCommParameter.LogInstance.WriteLog(trgLog);
                                            }
                                            catch (Exception ex)
                                            {
                                                CreateLogFiles objLog = new CreateLogFiles();
                                                objLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " +
                                                                                                    ex.StackTrace + "  " +
                                                                                                    ex.Source);
                                            }
                                        }
                                    }
                                    // Stored after the loop so the next frame is compared against
                                    // this one, and each change is logged and acted on once.
                                    tinfo.faCfg.fireInterfaceSt = type;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Terminals other than the fire type have one trigger. Bit 0x04 of
                                // the status byte (byte 11) decides whether the log says active or
                                // cleared.
                                string trgLog = (TryFindResource("trg_active_p1") as string) + " = [ " + (tinfo.EqtName) +
                                                                  " ] < MAC - " + tinfo.EqtMac + " > ' " + TryFindResource("trg_active_p2") + "' ";
                                if ((rbuf[11] & 0x04) > 0)
                                {
                                    trgLog += (TryFindResource("trg_active_p3")) as string;

                                }
                                else
                                {
                                    trgLog += (TryFindResource("trg_active_p4")) as string;
                                }
                                CCommParameter.LogInstance.WriteLog(trgLog);
                            }
                            catch (Exception ex)
                            {
                                CreateLogFiles objLog = new CreateLogFiles();
                                objLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " +
                                                                                    ex.StackTrace + "  " +
                                                                                    ex.Source);
                            }


                            // Runs on every matching frame with channel 0, whether bit 0x04 is set
                            // or clear and whether anything changed.
                            TrgActiveProcess(tinfo, 0, strMacID, rbuf);
                        }

                        // Applies to both branches: the online state and icon are updated only
                        // when the status byte differs from the stored WorkState.
                        if (tinfo.WorkState != rbuf[11])
                        {
                            tinfo.EqtState = 1;
                            lock (tinfo.EqtStateStr)
                            {
                                // Bit 0x04 takes precedence over 0x02. For example, status 0x06
                                // shows the fire icon, 0x02 the working icon and 0x00 the online
                                // icon.
                                if ((rbuf[11] & 0x04) == 0)
                                {
                                    if ((rbuf[11] & 0x02) > 0)
                                    {
                                        tinfo.EqtStateStr = "/Image/terminalwork.ico";
                                    }
                                    else
                                    {
                                        tinfo.EqtStateStr = "/Image/terminalonline.ico";
                                    }
                                }
                                else
                                {
                                    tinfo.EqtStateStr = "/Image/terminal_fire.ico";
                                }
                            }
                                        tinfo.WorkState = rbuf[11];

                        }
                        // Stops after the first terminal with a matching MAC.
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Handles a heartbeat frame (byte 7 = 0xCC) from one terminal. The terminal number is in
        /// bytes 8–9 and the MAC in bytes 20–25. Known MACs are refreshed in place, unknown ones
        /// become new entries.
        /// </summary>
        public void TerminalTimeLiveUpdate(byte[] rbuf)
        {
            if (rbuf.Length < 26)
                return;
            // Start of the status fields. From here each field is read at ptr, and ptr is moved
            // past it.
            int ptr = 12;
            // Little-endian terminal number. For example, bytes 0x05,0x01 give 0x0105 = 261.
            int WlEqtNum = rbuf[8] | rbuf[9] << 8;

            string strMacID = rbuf[20].ToString("X2") + ":" +
                        rbuf[21].ToString("X2") + ":" +
                        rbuf[22].ToString("X2") + ":" +
                        rbuf[23].ToString("X2") + ":" +
                        rbuf[24].ToString("X2") + ":" +
                        rbuf[25].ToString("X2");
            if (rbuf[7] == 0xCC)
            {
                // Byte 53 is read only when the frame reaches it. Shorter frames skip the
                // streaming step and are stopped by the 58-byte check below.
                if (rbuf.Length >= 54)
                {
                    if (rbuf[53] > 0)//this is RTP paly is runniog...
                    {
                        // Only tasks whose RTP playback flag is set are considered. In each one,
                        // the terminal is found by number in that task's terminal list.
                        for (int i = 0; i < netTaskList.Count; i++)
                        {
                            if (netTaskList[i].rtpPRunningFlag)
                            {
                                for (int j = 0; j < netTaskList[i].comParam.ternminalList.Count; j++)
                                {
                                    if (WlEqtNum == netTaskList[i].comParam.ternminalList[j].eqtNum)
                                    {
                                        // Three-byte payload: terminal number low byte, high byte,
                                        // then the selected zone. For example, terminal 261 in
                                        // zone 2 gives {0x05, 0x01, 0x02}.
                                        byte[] tmp = new byte[3];
                                        tmp[0] = (byte)WlEqtNum;
                                        tmp[1] = (byte)(WlEqtNum >> 8);
                                        tmp[2] = (byte)(netTaskList[i].comParam.ternminalList[j].selZone);

                                        if ((netTaskList[i].comParam.ternminalList[j].eqtType == (byte)eSysEqtType.SYSTEM_SPK) &&
                                          (netTaskList[i].comParam.ternminalList[j].eqtTypeEx == (byte)eSysEqtExtType.SYSTEM_CHIEF_FILE))
                                        {
                                            tmp[2] = (byte)(netTaskList[i].comParam.ternminalList[j].selZone);
                                        }
                                        // The startup mark command is sent four times in a row.
                                        // The do-while runs its body before testing the count.
                                        int temp = 4;
                                        do
                                        {
                                            netTaskList[i].PacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, tmp);
                                            temp--;
                                        } while (temp > 0);

                                        // For streams that are not MP3 and have a stored reissue
                                        // buffer, the code waits the task's per-terminal delay and
                                        // then sends that buffer twice to the task's RTP endpoint.
                                        // Thread.Sleep blocks the calling thread once for each
                                        // matching task.
                                        if ((netTaskList[i].audio_type != RtpPayloadType.MP3) && (netTaskList[i].reissueBagBuf != null))
                                        {
                                            Thread.Sleep(netTaskList[i].eqtch_fpkt_delay_const);
                                            temp = 2;
                                            do
                                            {
                                                netTaskList[i].comParam.playRtpTx.Send(netTaskList[i].reissueBagBuf, netTaskList[i].reissueBagBuf.Length, netTaskList[i].comParam.ipEndRtpPoint);
                                                temp--;
                                            } while (temp > 0);
                                        }
                                        // Leaves only this task's terminal search. The outer loop
                                        // goes on to the other tasks, so a terminal listed in
                                        // several streaming tasks is restarted in each.
                                        break;
                                    }
                                }
                            }
                        }
                        // These timing and trigger checks are keyed by terminal number and run
                        // only when byte 53 is nonzero.
                        if (tviewBuf != null)
                        {
                            tviewBuf.RunTimingDet(WlEqtNum);
                        }
                        if (runTrg.exeTrg.Count > 0)
                        {
                            for (int i = 0; i < runTrg.exeTrg.Count; i++)
                            {
                                runTrg.exeTrg[i].DetSpIdIncludeTask(WlEqtNum);
                            }
                        } 
                        // The button is read on the UI thread, and Invoke waits for the delegate.
                        // Fire info is sent only while the reset button is visible.
                        this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                        {
                            if (btnRstTrgCtl.IsVisible == true)
                            {
                                CommFunction.TxFireInfo();
                            }
                        }));
                    }

                }
                // Offsets for an existing entry: 12 status, 13 priority, 14–17 IP, 18–19 port,
                // 20–25 skipped, 26 volume, 27–38 name, 39–40 version, 41–54 skipped, 55 user
                // group, 56–57 mic group. The last byte read is 57, so at least 58 bytes are
                // required.
                if (rbuf.Length < 58)
                    return;
                for (int i = 0; i < terminalStList.Count; i++)
                {
                    if (terminalStList[i].EqtMac == strMacID)
                    {
                        // Every heartbeat from this MAC resets EqtCtn to 0 and marks the entry
                        // online.
                        terminalStList[i].EqtCtn = 0;
                        terminalStList[i].EqtState = 1;

                        if (terminalStList[i].WorkState != rbuf[ptr])
                        {
                            // This test runs before WorkState is overwritten, so the config
                            // request depends on the previously stored status having bit 0 clear.
                            // New entries created below have bit 0 forced on, so their first
                            // status change sends no request. The request uses the stored number,
                            // which is updated from the frame further down.
                            if ((terminalStList[i].WorkState & 0x01) == 0)
                            {
                                CCommParameter.SendCtlCmd(eGrpCmd.CMD_GET_All_OR_SP_EQT_CFG, (UInt16)terminalStList[i].EqtNum);
                            }
                            terminalStList[i].WorkState = rbuf[ptr];
                            lock (terminalStList[i].EqtStateStr)
                            {
                                // The display string is chosen by terminal type first. Telephone,
                                // encoder and monitoring terminals use only bit 0x02 and ignore
                                // the action bit 0x04.
                                if (terminalStList[i].EqtType == (byte)eSysEqtType.SYSTEM_TEL)
                                {
                                    if ((terminalStList[i].WorkState & 0x02) > 0)
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strPhoneCallingw);
                                    }
                                    else
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strPhoneCalling);
                                    }
                                    // Bit 0x80 drives the PSTN line state separately from the call
                                    // state in bit 0x02.
                                    if ((terminalStList[i].WorkState & 0x80) > 0)
                                    {
                                        terminalStList[i].phoneInterfce.PstnLineState = (Settings.Default.strPhoneCalling);
                                    }
                                    else
                                    {
                                        terminalStList[i].phoneInterfce.PstnLineState = (Settings.Default.strPhoneCallE);
                                    }
                                }
                                else if (terminalStList[i].EqtType == (byte)eSysEqtType.SYSTEM_EN)
                                {
                                    if ((terminalStList[i].WorkState & 0x02) > 0)
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strEncoderW);
                                    }
                                    else
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strEncoderStop);
                                    }
                                }
                                else if (((terminalStList[i].EqtType == (byte)eSysEqtType.SYS_TYPE_SMA_B) && (terminalStList[i].smaCfg.MonitrolCfg > 0)) ||
                                    ((terminalStList[i].EqtType == (byte)eSysEqtType.SYSTEM_SPK) &&
                                    (terminalStList[i].EqtExType == (byte)eSysEqtExtType.SYSTEM_SPK_DECODER) &&
                                    (terminalStList[i].decoderCfg.MonitrolCfg > 0)))
                                {
                                    if ((terminalStList[i].WorkState & 0x02) > 0)
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strMonitroActive);
                                    }
                                    else
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strMonitroNormal);
                                    }
                                }
                                else if ((terminalStList[i].WorkState & 0x04) == 0)
                                {
                                    if ((terminalStList[i].WorkState & 0x02) > 0)
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strTerminalWork);
                                    }
                                    else
                                    {
                                        terminalStList[i].EqtStateStr = (Settings.Default.strTerminalOnline);
                                    }
                                    if (terminalStList[i].EqtType == (byte)eSysEqtType.SYSTEM_SPK)
                                    {
                                        // Audio source code taken from bit 5 upward of the status,
                                        // masked to four bits. For example, status 0x62 gives
                                        // (0x62 >> 5) & 0x0F = 3.
                                        int temp = (terminalStList[i].WorkState >> 5) & 0x0f;
                                        // For decoder and announce speakers: 0 shows idle, 3 shows
                                        // the audio_n text, and any other nonzero value shows the
                                        // mic-or-line text.
                                        if ((terminalStList[i].EqtExType == (byte)eSysEqtExtType.SYSTEM_SPK_DECODER) || (terminalStList[i].EqtExType == (byte)eSysEqtExtType.SYSTEM_SPK_ANNOUNCE_DT))
                                        {
                                            if (temp > 0)
                                            {
                                                if (temp == 3)
                                                {
                                                    terminalStList[i].StrWorkAudio = FindResource("cfg_eqt_audio_n") as string;
                                                }
                                                else
                                                {
                                                    terminalStList[i].StrWorkAudio = FindResource("decoder_micorline") as string;
                                                }
                                            }
                                            else
                                            {
                                                terminalStList[i].StrWorkAudio = FindResource("cfg_eqt_audio_st_idle") as string;
                                            }
                                        }
                                        else if (terminalStList[i].EqtExType == (byte)eSysEqtExtType.SYSTEM_SPK_CALL)
                                        {
                                            // For call speakers the codes are 0 idle, 1 line, 2
                                            // mic, and any other value the audio_n text.
                                            if (temp == 0)
                                            {
                                                terminalStList[i].StrWorkAudio = FindResource("cfg_eqt_audio_st_idle") as string;
                                            }
                                            else if (temp == 1)
                                            {
                                                terminalStList[i].StrWorkAudio = FindResource("eqt_cfg_eqt_audio_line") as string;
                                            }
                                            else if (temp == 2)
                                            {
                                                terminalStList[i].StrWorkAudio = FindResource("eqt_cfg_eqt_audio_mic") as string;
                                            }
                                            else
                                            {
                                                terminalStList[i].StrWorkAudio = FindResource("cfg_eqt_audio_n") as string;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Bit 0x04 set means an action state. If the first trigger's
                                    // mode has bit 0x08 and the terminal is not the fire type, the
                                    // reset button is made visible on the UI thread.
                                    terminalStList[i].EqtStateStr = (Settings.Default.strTerminalAction);
                                    if ((terminalStList[i].EqtType!=(byte)eSysEqtType.SYSTEM_CHIEF_F) && (terminalStList[i].trgCfg[0].TrgMode & 0x08) > 0)
                                    {
                                        this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                                        {
                                            if (btnRstTrgCtl.IsVisible == false)
                                            {
                                                btnRstTrgCtl.Visibility = Visibility.Visible;
                                            }
                                            
                                        }));
                                    }
                                }
                            }
                        }
                        // The SD card state follows bit 0x10 of the stored status on every
                        // heartbeat, not only when the status changes. It is written only when it
                        // differs.
                        if ((terminalStList[i].WorkState & 0x10) > 0)
                        {
                            if (terminalStList[i].SdcardState != (Settings.Default.strSdCardNormal))
                            {
                                terminalStList[i].SdcardState = (Settings.Default.strSdCardNormal);
                            }
                        }
                        else if (terminalStList[i].SdcardState != (Settings.Default.strSdCardNone))
                        {
                            terminalStList[i].SdcardState = (Settings.Default.strSdCardNone);
                        }

                        // Fallback for an entry whose state string was never set, for example when
                        // its status has not changed since it was created. Bit 0x02 picks working
                        // or online.
                        if ((terminalStList[i]).EqtStateStr == null)
                        {
                            if ((terminalStList[i].WorkState & 0x02) > 0)
                            {
                                if (terminalStList[i].EqtStateStr != (Settings.Default.strTerminalWork))
                                {
                                    terminalStList[i].EqtStateStr = (Settings.Default.strTerminalWork);
                                }
                            }
                            else if (terminalStList[i].EqtStateStr != (Settings.Default.strTerminalOnline))
                            {
                                terminalStList[i].EqtStateStr = (Settings.Default.strTerminalOnline);
                            }
                        }


                        // Byte 11 carries the extended type. MdfEqtType is called only when that
                        // value changes.
                        if (terminalStList[i].EqtExType != rbuf[11])
                        {
                            terminalStList[i].EqtExType = rbuf[11];
                            MdfEqtType(terminalStList[i]);
                        }
                        if (WlEqtNum != (terminalStList[i]).EqtNum)
                        {
                            terminalStList[i].EqtNum = WlEqtNum;
                        }

                        // Priority byte directly after the status byte.
                        if (terminalStList[i].EqtPriority != rbuf[ptr + 1])
                        {
                            terminalStList[i].EqtPriority = rbuf[ptr + 1];
                        }
                        ptr += 2;

                        string strBuf = rbuf[ptr] + "." + rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3];
                        if ((terminalStList[i].EqtIpAdr == null) || (strBuf != terminalStList[i].EqtIpAdr.ToString()))
                        {

                            terminalStList[i].EqtIpAdr = IPAddress.Parse(strBuf);
                        }
                        ptr += 4;
                        // Little-endian port from bytes 18–19, stored only when it changes.
                        if (((rbuf[ptr]) | (rbuf[ptr + 1]) << 8) != terminalStList[i].EqtPort)
                        {
                            terminalStList[i].EqtPort = (ushort)((rbuf[ptr]) | (rbuf[ptr + 1]) << 8);
                        }
                        // Moves from byte 18 to byte 26. The skipped range includes bytes 20–25,
                        // which were read above as the MAC.
                        ptr += 8;//port and subnetmask
                        if (terminalStList[i].EqtVolume != rbuf[ptr])
                        {
                            terminalStList[i].EqtVolume = rbuf[ptr];
                        }
                        ptr += 1;

                        // Name from bytes 27–38, default encoding, cut at the first NUL.
                        string[] sInfo = Encoding.Default.GetString(rbuf, ptr, 12).Split('\0');
                        if ((terminalStList[i].EqtName == null) || (terminalStList[i].EqtName != sInfo[0]))
                        {
                            terminalStList[i].EqtName = sInfo[0];
                        }
                        ptr += 12;

                        // The version is two decimal bytes joined by a dot. For example, 2 and 15
                        // give "2.15".
                        terminalStList[i].VerInfo = rbuf[ptr].ToString() + "." + (rbuf[ptr + 1].ToString());
                        // Moves from byte 39 to byte 55, past the version, the 12 bytes the
                        // new-entry path reads as McuID, and bytes 53–54, which include the
                        // playback flag read earlier.
                        ptr += 16;

                        if (terminalStList[i].UserGrpId != rbuf[ptr])
                        {
                            terminalStList[i].UserGrpId = rbuf[ptr];
                        }
                        ptr += 1;

                        // Little-endian mic group number from bytes 56–57.
                        if (terminalStList[i].MicGrpId != ((rbuf[ptr]) | (rbuf[ptr + 1]) << 8))
                        {
                            terminalStList[i].MicGrpId = ((rbuf[ptr]) | (rbuf[ptr + 1]) << 8);
                        }
                        terminalStList[i].EqtCtn = 0;
                        return;
                    }
                }
                // Unknown MAC: a new entry is created only when the type byte is at most
                // SYSTEM_MAX. Other frames are dropped without a log line.
                if (rbuf[10] <= (byte)eSysEqtType.SYSTEM_MAX)
                {
                    // Byte 10 gives the type and byte 11 the extended type. Both are passed to the
                    // constructor as eSysEqtType values.
                    CTerminalInfo terinfo = new CTerminalInfo((eSysEqtType)rbuf[10], (eSysEqtType)(rbuf[11]));
                    terinfo.EqtNum = WlEqtNum;
                    terinfo.WorkState = rbuf[ptr];
                    ptr++;

                    // Bit 0 is forced on for new entries. The refresh path above skips its config
                    // request while the stored status has this bit set.
                    terinfo.WorkState |= 1;
                    {
                        if (terinfo.EqtType == (byte)eSysEqtType.SYSTEM_TEL)
                        {
                            if ((terinfo.WorkState & 0x02) > 0)
                            {
                                terinfo.EqtStateStr = (Settings.Default.strPhoneCallingw);
                            }
                            else
                            {
                                terinfo.EqtStateStr = (Settings.Default.strPhoneCalling);
                            }
                        }
                        else if (terinfo.EqtType == (byte)eSysEqtType.SYSTEM_EN)
                        {
                            if ((terinfo.WorkState & 0x02) > 0)
                            {
                                terinfo.EqtStateStr = (Settings.Default.strEncoderW);
                            }
                            else
                            {
                                terinfo.EqtStateStr = (Settings.Default.strEncoderStop);
                            }
                        }
                        else if (((terinfo.EqtType == (byte)eSysEqtType.SYS_TYPE_SMA_B) && (terinfo.smaCfg.MonitrolCfg > 0)) ||
                            ((terinfo.EqtType == (byte)eSysEqtType.SYSTEM_SPK) &&
                            (terinfo.EqtExType == (byte)eSysEqtExtType.SYSTEM_SPK_DECODER) &&
                            (terinfo.decoderCfg.MonitrolCfg > 0)))
                        {
                            if ((terinfo.WorkState & 0x02) > 0)
                            {
                                terinfo.EqtStateStr = (Settings.Default.strMonitroActive);
                            }
                            else
                            {
                                terinfo.EqtStateStr = (Settings.Default.strMonitroNormal);
                            }
                        }
                        else
                        {
                            if ((terinfo.WorkState & 0x04) == 0)
                            {
                                if ((terinfo.WorkState & 0x02) > 0)
                                {
                                    terinfo.EqtStateStr = (Settings.Default.strTerminalWork);
                                }
                                else
                                {
                                    terinfo.EqtStateStr = (Settings.Default.strTerminalOnline);
                                }
                            }
                            else
                            {
                                terinfo.EqtStateStr = (Settings.Default.strTerminalAction);
                                if ((terinfo.EqtType!=(byte)eSysEqtType.SYSTEM_CHIEF_F) && (terinfo.trgCfg[0].TrgMode & 0x08) > 0)
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                                    {
                                        if (btnRstTrgCtl.IsVisible == false)
                                        {
                                            btnRstTrgCtl.Visibility = Visibility.Visible;
                                        }
                                    }));
                                }
                            }

                            // Only general terminals get an SD card state here. Telephone, encoder
                            // and monitor entries keep whatever the constructor set.
                            if ((terinfo.WorkState & 0x10) > 0)
                            {
                                terinfo.SdcardState = (Settings.Default.strSdCardNormal);
                            }
                            else
                            {
                                terinfo.SdcardState = (Settings.Default.strSdCardNone);
                            }
                        }
                    }

                    terinfo.EqtState = 1;
                    terinfo.EqtMac = strMacID;
                    // New entries start with a life time of 4. The refresh path above does not
                    // touch this field.
                    terinfo.EqtLifeTime = 4;
                    terinfo.EqtPriority = rbuf[ptr];
                    // Same offsets as the refresh path: priority at 13, IP at 14–17.
                    terinfo.EqtIpAdr = IPAddress.Parse(rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3] + "." + rbuf[ptr + 4]);
                    terinfo.EqtSubMask = IPAddress.Parse("255.255.255.0");
                    terinfo.EqtGatway = IPAddress.Parse(rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3] + "." + 1);
                    terinfo.EqtGrpAdr = IPAddress.Parse("0.0.0.0");
                    ptr += 5;
                    // Bytes 18–19, little-endian.
                    terinfo.EqtGrpPort = rbuf[ptr] | rbuf[ptr + 1] << 8;
                    // Same skip as the refresh path: from byte 18 to the volume at byte 26.
                    ptr += 8;
                    terinfo.EqtVolume = rbuf[ptr];
                    ptr += 1;
                    string[] sInfo = Encoding.Default.GetString(rbuf, ptr, 12).Split('\0');
                    terinfo.EqtName = sInfo[0];
                    ptr += 12;

                    // Amplifiers start with normal amp, DC, AC and zone status strings.
                    if (terinfo.EqtType == (byte)eSysEqtType.SYSTEM_AMP)
                    {
                        terinfo.ampCfg.StrAmpSt = (Settings.Default.strAmpStNormal);
                        terinfo.ampCfg.StrDcSt = (Settings.Default.strDcPowerN);
                        terinfo.ampCfg.StrAcSt = (Settings.Default.strAcPowerNormal);
                        terinfo.ampCfg.StrZoneSt = (Settings.Default.strZoneNormal);
                    }
                    else if (terinfo.EqtType == (byte)eSysEqtType.SYSTEM_CHIEF_F)
                    {
                        // Fire terminals start with 16 channels, all inactive, each with a normal
                        // image. A trigger frame must then carry 16 in byte 18 to be accepted, and
                        // each channel index it reports has an image entry.
                        terinfo.faCfg.fireChCtn = 16;
                        terinfo.faCfg.fireInterfaceSt = 0;
                        for (int i = 0; i < terinfo.faCfg.fireChCtn; i++)
                        {
                            CImgPatch tmp = new CImgPatch();
                            tmp.StrImgPath=Settings.Default.strTrgNormal;
                            terinfo.faCfg.strFireChSt.Add(tmp);
                        }


                    }

                    // Version at bytes 39–40.
                    terinfo.VerInfo = rbuf[ptr].ToString() + "." + (rbuf[ptr + 1].ToString());
                    ptr += 2;

                    // McuID is bytes 41–52 as 24 uppercase hex characters. The following step of
                    // 14 also skips bytes 53–54, landing on the user group at byte 55.
                    terinfo.McuID = rbuf[ptr].ToString("X2") + rbuf[ptr + 1].ToString("X2") + rbuf[ptr + 2].ToString("X2") + rbuf[ptr + 3].ToString("X2") +
                                      rbuf[ptr + 4].ToString("X2") + rbuf[ptr + 5].ToString("X2") + rbuf[ptr + 6].ToString("X2") + rbuf[ptr + 7].ToString("X2") +
                                      rbuf[ptr + 8].ToString("X2") + rbuf[ptr + 9].ToString("X2") + rbuf[ptr + 10].ToString("X2") + rbuf[ptr + 11].ToString("X2");
                    ptr += 14;

                    if (terinfo.UserGrpId != rbuf[ptr])
                    {
                        terinfo.UserGrpId = rbuf[ptr];
                    }
                    ptr += 1;

                    if (terinfo.MicGrpId != ((rbuf[ptr]) | (rbuf[ptr + 1]) << 8))
                    {
                        terinfo.MicGrpId = ((rbuf[ptr]) | (rbuf[ptr + 1]) << 8);
                    }
                    terinfo.EqtCtn = 0;
                    // The list addition and the total label update run through the page's
                    // Dispatcher. Invoke waits for them, so the entry is in the list before its
                    // config is requested.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                    {
                        terminalStList.Add(terinfo);
                        lbTermalTotalCtl.Content = terminalStList.Count.ToString();
                    }));
                    // Asks the new terminal for its configuration, then logs that it came online.
                    CCommParameter.SendCtlCmd(eGrpCmd.CMD_GET_All_OR_SP_EQT_CFG, (UInt16)terinfo.EqtNum);
                    CCommParameter.LogInstance.WriteLog((TryFindResource("eqt_newonlinest") as string) + " - " + terinfo.EqtName + "  MAC = ' " + strMacID + " '.");
                }
            }
        }


        private void UpdateServerTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        #region


        private void UpdateServer01TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer02TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer03TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer04TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer05TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer06TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {


        }
        private void UpdateServer07TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        private void UpdateServer08TerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
        }
        #endregion

        /// <summary>
        /// Reads 20 bytes from ptr: IP (4), port (2, little-endian), subnet mask (4), gateway (4),
        /// group address (4) and group port (2). Each field is written only when it is null or
        /// differs. ptr is passed by value, so the advances here do not reach the caller, which
        /// must skip the 20 bytes itself.
        /// </summary>
        private void sGetEqtIpAdr(CTerminalInfo tinfo, byte[] rbuf, int ptr)
        {
            string strBuf = rbuf[ptr] + "." + rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3];
            if ((tinfo.EqtIpAdr == null) || (strBuf != tinfo.EqtIpAdr.ToString()))
            {
                tinfo.EqtIpAdr = IPAddress.Parse(strBuf);
            }
            ptr += 4;
            if (((rbuf[ptr]) | (rbuf[ptr + 1]) << 8) != tinfo.EqtPort)
            {
                tinfo.EqtPort = (ushort)((rbuf[ptr]) | (rbuf[ptr + 1]) << 8);
            }
            ptr += 2;
            strBuf = rbuf[ptr] + "." + rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3];
            if ((tinfo.EqtSubMask == null) || (strBuf != tinfo.EqtSubMask.ToString()))
            {
                tinfo.EqtSubMask = IPAddress.Parse(strBuf);
            }
            ptr += 4;
            strBuf = rbuf[ptr] + "." + rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3];
            if ((tinfo.EqtGatway == null) || (strBuf != tinfo.EqtGatway.ToString()))
            {
                tinfo.EqtGatway = IPAddress.Parse(strBuf);
            }
            ptr += 4;
            strBuf = rbuf[ptr] + "." + rbuf[ptr + 1] + "." + rbuf[ptr + 2] + "." + rbuf[ptr + 3];
            if ((tinfo.EqtGrpAdr == null) || (strBuf != tinfo.EqtGrpAdr.ToString()))
            {
                tinfo.EqtGrpAdr = IPAddress.Parse(strBuf);
            }
            ptr += 4;
            if (((rbuf[ptr]) | (rbuf[ptr + 1]) << 8) != tinfo.EqtGrpPort)
            {
                tinfo.EqtGrpPort = (ushort)((rbuf[ptr]) | (rbuf[ptr + 1]) << 8);
            }
            ptr += 2;
        }
        /// <summary>
        /// Reads a two-byte version at ptr and a 12-byte ID at ptr+2, so it needs 14 bytes from
        /// ptr. Shorter buffers leave both fields unchanged.
        /// </summary>
        private void GetVerAndEqtID(CTerminalInfo tinfo, byte[] rbuf, int ptr)
        {
            if (rbuf.Count() >= (ptr + 14))
            {
                string strBuf = rbuf[ptr] + "." + rbuf[ptr + 1];
                if (tinfo.VerInfo != strBuf)
                {
                    tinfo.VerInfo = strBuf;
                }
                // Bytes ptr+2 to ptr+13 become 24 uppercase hex characters.
                tinfo.McuID = rbuf[ptr + 2].ToString("X2") + rbuf[ptr + 3].ToString("X2") + rbuf[ptr + 4].ToString("X2") + rbuf[ptr + 5].ToString("X2") +
                   rbuf[ptr + 6].ToString("X2") + rbuf[ptr + 7].ToString("X2") + rbuf[ptr + 8].ToString("X2") + rbuf[ptr + 9].ToString("X2") +
                   rbuf[ptr + 10].ToString("X2") + rbuf[ptr + 11].ToString("X2") + rbuf[ptr + 12].ToString("X2") + rbuf[ptr + 13].ToString("X2");
            }

        }
        /// <summary>
        /// Removes the first entry whose MAC matches. If nothing matches, the list is left
        /// unchanged.
        /// </summary>
        private void DetSpecifyEqtInfo(string strMac)
        {

            for (int i = 0; i < terminalStList.Count; i++)
            {
                if (terminalStList[i].EqtMac == strMac)
                {
                    // The removal runs on the UI thread. Invoke waits for it, so the method
                    // returns only after the entry is gone.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate()
                    {
                        terminalStList.RemoveAt(i);
                    }));
                    return;
                }
            }
        }

    }
}
