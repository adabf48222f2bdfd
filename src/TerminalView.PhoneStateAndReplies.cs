/*
 * Handles status packets and command replies that terminals send to the TerminalView page. A state
 * packet is routed by its type byte at offset 7, and its six-byte MAC is looked up in
 * terminalStList. A MAC not yet in the list gets a new CTerminalInfo, which is appended on the UI
 * thread. The per-type parser in EqtStateUpPro, chosen by the terminal type byte, then refreshes
 * that terminal's fields; UpdatePhoneInterface is a parser of this kind. Acknowledgement packets
 * are matched against the MAC and packet number held in CCommParameter and set the event a sender
 * waits on. Mic group, manager and function-key packets rebuild the matching terminal's lists or
 * start and stop NetPlayer tasks through the Dispatcher.
 */
namespace SelmeTro
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Runtime.Remoting;
    using System.Windows.Threading;

    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalView : Page
    {
        /// <summary>
        /// Reads optional blocks whose presence is set by a 16-bit little-endian flag word at bytes
        /// 19-20; nx2 is a cursor that starts at 21 and grows by each present block's fixed size,
        /// so the blocks must be read in exactly this order. For example bytes 0x1C,0x00 give nx1 =
        /// 0x1C: bit 0x10 skips one byte (nx2 = 22), bit 0x08 reads the configuration block and
        /// later the 20-byte address block, and bit 0x04 reads the name.
        /// </summary>
        private void UpdatePhoneInterface(CTerminalInfo tinfo, byte[] rbuf)
        {
            int nx1;
            int nx2 = 21;

            // Without a phone interface object nothing here can be stored, so the MAC goes to
            // DetSpecifyEqtInfo and the rest of the packet is ignored.
            if (tinfo.phoneInterfce == null)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }

            nx1 = rbuf[19] + (rbuf[20] << 8);

            // Bit 0x10 marks one byte at offset 21 that this parser steps over without reading.
            if ((nx1 & 0x10) > 0)
                nx2++;

            if ((nx1 & 0x08) > 0)
            {
                // Each field is compared before it is assigned, so a property setter only runs
                // when the reported value differs; the same pattern repeats for every field below.
                if (tinfo.CfgServerSel != rbuf[nx2])
                {
                    tinfo.CfgServerSel = rbuf[nx2];
                }
                nx2++;

                if (tinfo.CfgDHCPCtl != rbuf[nx2])
                {
                    tinfo.CfgDHCPCtl = rbuf[nx2];
                }
                nx2++;

                if (tinfo.CfgDHCPSave != rbuf[nx2])
                {
                    tinfo.CfgDHCPSave = rbuf[nx2];
                }
                nx2++;

                if (tinfo.EqtLifeTime != rbuf[nx2])
                {
                    tinfo.EqtLifeTime = rbuf[nx2];
                }
                nx2++;

                // The user code joins four bytes, each printed in decimal with no padding, so its
                // length varies: bytes 1,2,3,4 give "1234" while 10,0,0,5 give "10005".
                String userCode = rbuf[nx2].ToString("d") + rbuf[nx2 + 1].ToString("d") + rbuf[nx2 + 2].ToString("d") + rbuf[nx2 + 3].ToString("d");
                if (tinfo.phoneInterfce.StrUserCode != userCode)
                {
                    tinfo.phoneInterfce.StrUserCode = userCode;
                }
                nx2 += 4;

                // The help number joins twelve bytes the same way; when every byte is a digit 0-9
                // it is a 12-character string.
                userCode = rbuf[nx2].ToString("d") + rbuf[nx2 + 1].ToString("d") + rbuf[nx2 + 2].ToString("d") + rbuf[nx2 + 3].ToString("d") + rbuf[nx2 + 4].ToString("d") + rbuf[nx2 + 5].ToString("d")
                    + rbuf[nx2 + 6].ToString("d") + rbuf[nx2 + 7].ToString("d") + rbuf[nx2 + 8].ToString("d") + rbuf[nx2 + 9].ToString("d") + rbuf[nx2 + 10].ToString("d") + rbuf[nx2 + 11].ToString("d");
                if (tinfo.phoneInterfce.StrHelpPhone != userCode)
                {
                    tinfo.phoneInterfce.StrHelpPhone = userCode;
                }
                nx2 += 12;


                if (tinfo.phoneInterfce.BuzzTimes != rbuf[nx2])
                {
                    tinfo.phoneInterfce.BuzzTimes = rbuf[nx2];
                }
                nx2++;

                // The four bytes are taken as an IPv4 address in the order received, e.g.
                // 192,168,1,10 gives 192.168.1.10.
                IPAddress ipadr = IPAddress.Parse(rbuf[nx2].ToString() + '.' + rbuf[nx2 + 1].ToString() + '.' + rbuf[nx2 + 2].ToString() + '.' + rbuf[nx2 + 3].ToString());
                if (tinfo.phoneInterfce.RtpAdr != ipadr)
                {
                    tinfo.phoneInterfce.RtpAdr = ipadr;
                }
                nx2 += 4;

                // Ports are little-endian 16-bit values: bytes 0x40,0x1F give 0x1F40 = 8000.
                if (tinfo.phoneInterfce.RtpPort != (rbuf[nx2] + (rbuf[nx2 + 1] << 8)))
                {
                    tinfo.phoneInterfce.RtpPort = rbuf[nx2] + (rbuf[nx2 + 1] << 8);
                }
                nx2 += 2;

                if (tinfo.phoneInterfce.RtcpPort != (rbuf[nx2] + (rbuf[nx2 + 1] << 8)))
                {
                    tinfo.phoneInterfce.RtcpPort = rbuf[nx2] + (rbuf[nx2 + 1] << 8);
                }
                nx2 += 2;

                if (tinfo.phoneInterfce.Sampling != rbuf[nx2])
                {
                    tinfo.phoneInterfce.Sampling = rbuf[nx2];
                }
                nx2++;
            }

            // The name field is a fixed 12 bytes, decoded with the system default code page and
            // cut at the first NUL ("AB\0\0..." gives "AB"); the cursor still moves the full 12
            // bytes.
            if ((nx1 & 4) > 0)
            {
                String eqtName = Encoding.Default.GetString(rbuf, nx2, 12);
                string[] strTmp = eqtName.Split('\0');
                if (tinfo.EqtName == null || strTmp[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = strTmp[0];
                }
                nx2 += 12;

            }

            if ((nx1 & 2) > 0)
            {
                if (tinfo.phoneInterfce.Bass_vol != rbuf[nx2])
                {
                    tinfo.phoneInterfce.Bass_vol = rbuf[nx2];
                }
                nx2++;

                if (tinfo.EqBassf != rbuf[nx2])
                {
                    tinfo.EqBassf = rbuf[nx2];
                }
                nx2++;

                // Treble volume is reinterpreted as signed, so byte 0xFE is stored as -2; the
                // other audio fields keep the raw byte value.
                if (tinfo.phoneInterfce.Treb_vol != (sbyte)rbuf[nx2])
                {
                    tinfo.phoneInterfce.Treb_vol = (sbyte)rbuf[nx2];
                }
                nx2++;

                if (tinfo.EqTrebf != rbuf[nx2])
                {
                    tinfo.EqTrebf = rbuf[nx2];
                }
                nx2++;

                if (tinfo.phoneInterfce.CallGain != rbuf[nx2])
                {
                    tinfo.phoneInterfce.CallGain = rbuf[nx2];
                }
                nx2++;

                if (tinfo.EqtVolume != rbuf[nx2])
                {
                    tinfo.EqtVolume = rbuf[nx2];
                }
                nx2++;

                if (tinfo.phoneInterfce.TerminalVol != rbuf[nx2])
                {
                    tinfo.phoneInterfce.TerminalVol = rbuf[nx2];
                }
                nx2++;

                if (tinfo.CfgChSel != rbuf[nx2])
                {
                    tinfo.CfgChSel = rbuf[nx2];
                }
                nx2++;
            }

            // The same 0x08 bit that gated the configuration block also gates this 20-byte address
            // block, which sGetEqtIpAdr reads starting at the current cursor.
            if ((nx1 & 8) > 0)
            {
                sGetEqtIpAdr(tinfo, rbuf, nx2);
                nx2 += 20;
            }
            // The 14-byte version/ID block, the one-byte user group and the 16-bit little-endian
            // mic group follow in every packet, whatever the flag bits.
            GetVerAndEqtID(tinfo, rbuf, nx2);
            nx2 += 14;

            if (tinfo.UserGrpId != rbuf[nx2])
            {
                tinfo.UserGrpId = rbuf[nx2];
            }
            nx2++;

            if (tinfo.MicGrpId != (rbuf[nx2] + (rbuf[nx2 + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[nx2] + (rbuf[nx2 + 1] << 8);
            }

        }

        /// <summary>
        /// 修改终端类型为升级类型
        /// </summary>
        public void MdfEqtType(CTerminalInfo einfo)
        {
            // Maps the main type plus extended type to a display name from the settings. Only Min
            // and Dec are mapped, and Dec extended types 0 and 2 share one name. Any other
            // combination leaves StrEqtType unchanged. It is called when a state packet reports a
            // changed extended type.
            if (einfo.EqtType == (int)eSysEqtType.Min)
            {
                if (einfo.EqtExType == 0)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtCellingsp;
                }
                else if (einfo.EqtExType == 1)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtwhsp;
                }
                else if (einfo.EqtExType == 2)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtHormsp;
                }

            }
            else if (einfo.EqtType == (int)eSysEqtType.Dec)
            {
                if (einfo.EqtExType == 0 || einfo.EqtExType == 2)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtDecoder;
                }
                else if (einfo.EqtExType == 1)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtDecoderz;
                }
                else if (einfo.EqtExType == 3)
                {
                    einfo.StrEqtType = Properties.Settings.Default.strEqtDecoderf;
                }

            }
        }
        /// <summary>
        /// 终端设备状态包Udp处理函数
        /// </summary>
        /// <param name="rbuf">数据包数据</param>
        public void TerminalUpdateEqtState(byte[] rbuf)
        {
            // Byte 7 selects the packet layout: heartbeats carry the MAC from offset 6, 0x01 state
            // packets carry it from offset 13, and types 0x8a, 0x06 and 0x99 go to
            // LoadSdCardAudioInfo. terminal_being records whether the MAC was already listed; it
            // decides whether the terminal is appended and a log line written.
            bool terminal_being = false;
            string strTmpMac = null;
            int wrIndex;
            // Byte 7 has to exist before it can be inspected.
            if (rbuf.Length < 8)
                return;
            if (rbuf[7] == (byte)ePrtclType.TCP_UDP_HEART)
            {
                // Heartbeats shorter than 12 bytes, or whose byte 8 is not below
                // EqtStateUpPro.Count, are dropped.
                if (rbuf.Length < 12 || rbuf[8] >= EqtStateUpPro.Count) //添加心跳包长度判断条件
                    return;
                wrIndex = 6;
            }
            else if (rbuf[7] == 0x01)
            {
                if (rbuf.Length < 22 || rbuf[10] >= EqtStateUpPro.Count)     //添加心跳包长度判断条件
                    return;
                wrIndex = 13;
            }
            else if (rbuf[7] == 0x8a || rbuf[7] == 0x06 || rbuf[7] == 0x99)
            {
                LoadSdCardAudioInfo(rbuf);
                return;
            }
            else
                return;
            CTerminalInfo terinfo = null;
            // The MAC is built as six upper-case hex pairs joined by colons, e.g.
            // 00:1A:2B:3C:4D:5E; lookup is an exact string match against EqtMac and stops at the
            // first hit.
            strTmpMac = rbuf[wrIndex].ToString("X2") + ":" + rbuf[wrIndex + 1].ToString("X2") + ":" +
                        rbuf[wrIndex + 2].ToString("X2") + ":" + rbuf[wrIndex + 3].ToString("X2") + ":" +
                        rbuf[wrIndex + 4].ToString("X2") + ":" + rbuf[wrIndex + 5].ToString("X2");

            foreach (CTerminalInfo fe in terminalStList)
            {
                if (fe.EqtMac == strTmpMac)
                {
                    terinfo = fe;
                    terminal_being = true;
                    break;
                }
            }

            if (rbuf[7] == 0x01)
            {
                // Bytes 19-20 form a little-endian flag word; only bit 0 is used here, to gate the
                // work-state update.
                int uHeartStatus = rbuf[19] | (rbuf[20] << 8);
                if (!terminal_being)
                {
                    terinfo = new CTerminalInfo((eSysEqtType)rbuf[10], (eSysEqtType)rbuf[11]);
                    terinfo.EqtMac = strTmpMac;
                    terinfo.EqtState = 1;
                    terinfo.EqtStateStr = Properties.Settings.Default.strTerminalOnline as String;
                    terinfo.SdcardState = Properties.Settings.Default.strSdCardNone as String;
                    terinfo.EqtCtn = 0;
                    if (terinfo.EqtType == (int)eSysEqtType.Amp)
                    {
                        terinfo.ampCfg.StrAmpSt = Properties.Settings.Default.strAmpStNormal as string;
                        terinfo.ampCfg.StrDcSt = Properties.Settings.Default.strDcPowerN as string;
                        terinfo.ampCfg.StrAcSt = Properties.Settings.Default.strAcPowerNormal as string;
                        terinfo.ampCfg.StrZoneSt = Properties.Settings.Default.strZoneNormal as string;
                    }
                }
                else
                {
                    // For a known terminal, a changed extended type also refreshes its display
                    // name through MdfEqtType.
                    if (terinfo.EqtExType != rbuf[11])
                    {
                        terinfo.EqtExType = rbuf[11];
                        MdfEqtType(terinfo);
                    }
                }

                // The terminal number is little-endian in bytes 8-9: 0x05,0x01 gives 261.
                terinfo.EqtNum = rbuf[8] + ((int)(rbuf[9]) << 8);

                if (terinfo.EqtPriority != rbuf[12])
                {
                    terinfo.EqtPriority = rbuf[12];
                }

                if ((uHeartStatus & 1) > 0)
                {
                    // Status strings are recomputed only when byte 21 differs from the stored work
                    // state, so repeated identical packets leave them as they are. Bit 0x10 of the
                    // work state sets the SD card text.
                    if (terinfo.WorkState != rbuf[21])
                    {
                        terinfo.EqtState = 1;
                        terinfo.WorkState = rbuf[21];
                        if ((terinfo.WorkState & 0x10) > 0)
                        {
                            terinfo.SdcardState = Properties.Settings.Default.strSdCardNormal as string;
                        }
                        else
                        {
                            terinfo.SdcardState = Properties.Settings.Default.strSdCardNone as string;
                        }


                        // With no status string yet, bit 0x02 alone picks working or online.
                        // Otherwise the text depends on the type: phone, encoder, a
                        // monitoring-configured mini or extended-type-2 decoder, then bit 0x04
                        // clear (normal) or set (action).
                        if (terinfo.EqtStateStr == null)
                        {
                            if ((terinfo.WorkState & 0x02) > 0)
                            {
                                terinfo.EqtStateStr = Properties.Settings.Default.strTerminalWork as String;
                            }
                            else
                            {
                                terinfo.EqtStateStr = Properties.Settings.Default.strTerminalOnline as String;
                            }

                        }
                        else
                        {
                            lock (terinfo.EqtStateStr)
                            {
                                if (terinfo.EqtType == (int)eSysEqtType.Phone)
                                {
                                    if ((terinfo.WorkState & 0x02) > 0)
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strPhoneCallingw as string;
                                    }
                                    else
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strPhoneCalling as string;
                                    }

                                    // For phones, bit 0x80 of the work state sets the PSTN line
                                    // text independently of the call text above.
                                    if ((terinfo.WorkState & 0x80) > 0)
                                    {
                                        terinfo.phoneInterfce.PstnLineState = Properties.Settings.Default.strPhoneCalling as string;
                                    }
                                    else
                                    {
                                        terinfo.phoneInterfce.PstnLineState = Properties.Settings.Default.strPhoneCallE as string;
                                    }
                                }
                                else if (terinfo.EqtType == (int)eSysEqtType.Enc)
                                {
                                    if ((terinfo.WorkState & 0x02) > 0)
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strEncoderW as string;
                                    }
                                    else
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strEncoderStop as string;
                                    }
                                }
                                else if ((terinfo.EqtType == (int)eSysEqtType.Min && terinfo.smaCfg.MonitrolCfg > 0)
                                            || (terinfo.EqtType == (int)eSysEqtType.Dec && terinfo.EqtExType == 2 && terinfo.decoderCfg.MonitrolCfg > 0))
                                {
                                    if ((terinfo.WorkState & 0x02) > 0)
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strMonitroActive as string;
                                    }
                                    else
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strMonitroNormal as string;
                                    }
                                }
                                else if ((terinfo.WorkState & 0x04) == 0)
                                {
                                    if ((terinfo.WorkState & 0x02) > 0)
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strTerminalWork as String;
                                    }
                                    else
                                    {
                                        terinfo.EqtStateStr = Properties.Settings.Default.strTerminalOnline as String;
                                    }

                                    if ((terinfo.EqtType == (int)eSysEqtType.Dec) && (terinfo.EqtExType == 1))
                                    {
                                        // For decoders of extended type 1, the work state shifted
                                        // right by five and masked with 0x0F gives the audio
                                        // channel. For example 0x42 gives 2, the mic text; values
                                        // of 3 and above all map to cfg_eqt_audio_n.
                                        int tmpAudioCh = (terinfo.WorkState >> 5) & 0x0f;
                                        if (tmpAudioCh == 0)
                                        {
                                            terinfo.StrWorkAudio = this.FindResource("cfg_eqt_audio_st_idle") as string;
                                        }
                                        else if (tmpAudioCh == 1)
                                        {
                                            terinfo.StrWorkAudio = this.FindResource("eqt_cfg_eqt_audio_line") as string;
                                        }
                                        else if (tmpAudioCh == 2)
                                        {
                                            terinfo.StrWorkAudio = this.FindResource("eqt_cfg_eqt_audio_mic") as string;
                                        }
                                        else
                                        {
                                            terinfo.StrWorkAudio = this.FindResource("cfg_eqt_audio_n") as string;
                                        }
                                    }
                                }
                                else
                                {
                                    // With bit 0x04 set, the terminal shows the action status. For
                                    // types other than 15 whose first trigger has mode bit 8, the
                                    // reset button is made visible; WPF controls must be touched
                                    // on their dispatcher thread, hence Invoke.
                                    terinfo.EqtStateStr = Properties.Settings.Default.strTerminalAction as String;
                                    if ((terinfo.EqtType != 15)
                                        && ((terinfo.trgCfg[0].TrgMode & 8) > 0))
                                    {
                                        this.Dispatcher.Invoke(DispatcherPriority.Send,
                                            new ThreadStart(() =>
                                            {
                                                if (btnRstTrgCtl.IsVisible == false)
                                                {
                                                    btnRstTrgCtl.Visibility = Visibility.Visible; //显示复位按钮
                                                }
                                            }));
                                    }
                                }
                            }

                        }
                    }
                }

                // The per-type parser chosen by byte 10 runs for every 0x01 packet, for new and
                // known terminals alike, before a new one is added to the list.
                EqtStateUpPro[(int)rbuf[10]](terinfo, rbuf);

                // Invoke is synchronous, so a new terminal is already in terminalStList, and the
                // total label updated, before the lines below run.
                this.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() =>
                    {
                        if (!terminal_being)
                        {
                            terminalStList.Add(terinfo);
                            lbTermalTotalCtl.Content = terminalStList.Count.ToString();//新添加设备后更新设备总数
                        }
                    }
                    ));
                // EqtCtn is reset to 0 on each 0x01 packet from this MAC.
                terinfo.EqtCtn = 0;
                if (!terminal_being)
                {
                    // 写日志
                    CCommParameter.LogInstance.WriteLog((this.TryFindResource("eqt_newonlinest") as String)
                        + " - " + terinfo.EqtName + "  MAC = ' " + strTmpMac + " '.");
                }
            }
            else if (rbuf[7] == (byte)ePrtclType.TCP_UDP_HEART)
            {
                // An unknown heartbeat sender is added at once with only its MAC set, so the group
                // parsing below has a terminal to fill.
                if (!terminal_being)
                {
                    // Byte 6 starts the MAC and byte 7 is the packet type, so neither is the
                    // terminal type; only a phone interface reports its groups in this packet.
                    terinfo = new CTerminalInfo(eSysEqtType.TYPE_PHONE_INTERFACE, 0);
                    terinfo.EqtMac = strTmpMac;
                    this.Dispatcher.Invoke(DispatcherPriority.Send,
                        new ThreadStart(() =>
                        {
                            terminalStList.Add(terinfo);
                            lbTermalTotalCtl.Content = terminalStList.Count.ToString();//新添加设备后更新设备总数
                        }
                    ));
                }

                // A group count of at most 6 sits at byte 16, with groups from byte 17. Each group
                // has a 12-byte NUL-padded name, one member-count byte (at most 200) and that many
                // little-endian 16-bit IDs. A member count of 2 followed by 0x03,0x00,0x07,0x00
                // gives IDs 3 and 7.
                wrIndex = 17;
                if (rbuf.Length > 16 && rbuf[16] <= 6)
                {
                    for (int i = 0; i < rbuf[16]; i++)
                    {
                        // The loop stops before reading a group whose name and count byte would
                        // run past the buffer.
                        if (wrIndex + 13 > rbuf.Length)
                            return;
                        bool f = true;
                        CSystCfgPIGrp gi = new CSystCfgPIGrp();
                        String eqtName = Encoding.Default.GetString(rbuf, wrIndex, 12);
                        string[] strTmp = eqtName.Split('\0');
                        if (gi.GrpName != strTmp[0])
                        {
                            gi.GrpName = strTmp[0];
                        }
                        wrIndex += 12;

                        foreach (CSystCfgPIGrp gc in terinfo.phoneInterfce.GrpParam)
                        {
                            if (gc.GrpName == gi.GrpName)
                            {
                                f = false;
                                break;
                            }
                        }

                        // The group is kept only when it is new, has at most 200 members and the
                        // buffer holds count × 2 bytes after the count byte.
                        if (f && rbuf[wrIndex] <= 200 && wrIndex + 1 + (rbuf[wrIndex] << 1) <= rbuf.Length)
                        {
                            int nx = wrIndex;
                            terinfo.phoneInterfce.GrpParam.Add(gi);
                            wrIndex += 1;
                            for (int j = 0; j < rbuf[nx]; j++)
                            {
                                // C# evaluates operands left to right, so the first post-increment
                                // reads the low byte and the second the high byte.
                                CEqtIndex ei = new CEqtIndex((UInt16)(rbuf[wrIndex++] + ((UInt16)rbuf[wrIndex++] << 8)), 1);
                                terinfo.phoneInterfce.GrpParam[i].GrpEqtIdList.Add(ei);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }



        /// <summary>
        ///  长连接服务器返回值处理函数
        /// </summary>
        /// <param name="rbuf"></param>
        public void OtherServerTerminalCfgUpdate(byte[] rbuf)
        {
            // Byte 7 selects the reply. 0x8b carries a MAC at bytes 8-13 and a 32-bit
            // little-endian packet number at 14-17; 0xfe carries a type byte at 8 and a MAC at
            // 9-14. A reply that matches what CCommParameter expects sets the corresponding event,
            // releasing the sender that waits on it.
            string str;
            int rbufIndex = 7;
            if (rbuf[rbufIndex] == 0x8b)
            {
                rbufIndex++;
                str = rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2") + ":"
                  + rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2") + ":"
                  + rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2");
                if (str == CCommParameter.strUpgradeAckMac)
                {
                    // Bytes 0x05,0x00,0x00,0x00 give packet number 5; only an exact match with
                    // gUpgradeAckPktNum sets the event, so acknowledgements for other packets are
                    // ignored.
                    UInt32 packetSeq = (UInt32)(rbuf[rbufIndex++] + (rbuf[rbufIndex++] << 8) + (rbuf[rbufIndex++] << 16) + (rbuf[rbufIndex] << 24));
                    if (CCommParameter.gUpgradeAckPktNum == packetSeq)
                    {
                        CCommParameter.gUdpFirmwareAckEvent.Set();
                    }
                }
            }
            else if (rbuf[rbufIndex] == 0xfe)
            {
                rbufIndex++;
                // The MAC is only read when the type byte equals synAckEqtType.
                if (rbuf[rbufIndex++] == CCommParameter.synAckEqtType)
                {
                    str = rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2") + ":"
                          + rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2") + ":"
                          + rbuf[rbufIndex++].ToString("X2") + ":" + rbuf[rbufIndex++].ToString("X2");
                    if (CCommParameter.strSynAckMac == str)
                    {
                        CCommParameter.gSynAckEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// 添加删除终端、修改ID、修改IP接口返回值处理
        /// </summary>
        /// <param name="rbuf"></param>
        public void OtherEqtCtlCmdUpdate(byte[] rbuf)
        {
            // Only ID/IP change replies are forwarded; any other command type is ignored here.
            if (rbuf[7] == (byte)eCmdType.MODFY_ID_AND_IP)
            {
                MdfIdAndIpAck(rbuf);
            }
        }

        /// <summary>
        /// //修改设备终端时响应处理函数
        /// </summary>
        /// <param name="rbuf">数据包 </param>
        public void MdfTerminalVol(byte[] rbuf)
        {

        }
        public void CheckZoneImp(byte[] rbuf)
        {
        }

        //终端设备会议模式更新
        public void UpdateIntercomRmMicGroupInfo(byte[] rbuf)
        {
            // Anything shorter than 16 bytes, or not a GET_FUN_PARAMETER reply with sub-command
            // 0x09 or 0x0a, is dropped. IntercomRmMicGroupInfo reads bytes 9-15 without checking
            // the length itself.
            if (rbuf.Length < 16 || rbuf[(int)ePakSite.cmdType] != (int)eCmdType.GET_FUN_PARAMETER
                || (rbuf[(int)ePakSite.subCmd] != 0x09 && rbuf[(int)ePakSite.subCmd] != 0x0a))
                return;

            IntercomRmMicGroupInfo(rbuf);
        }
        /// <summary>
        /// 终端功能按键返回包处理
        /// </summary>
        /// <param name="rbuf">接收数据</param>
        public void FunctionKeyInfo(byte[] rbuf)
        {
            // Function_Key packets go to IntercomRmFunctionKeyInfo. RESET_AMP packets carry the
            // key index in cmdSubType and the mic kind in the byte after cmdType.
            if (rbuf[(int)ePakSite.cmdType] == (int)eCmdType.Function_Key)
            {
                IntercomRmFunctionKeyInfo(rbuf);
            }
            else if (rbuf[(int)ePakSite.cmdType] == (int)eCmdType.RESET_AMP)
            {
                byte FnKeyIndex = rbuf[(int)ePakSite.cmdSubType];
                // 0x09 is an intercom mic's key, 10 a room mic's; both are handled below.
                if (rbuf[(int)ePakSite.cmdType + 1] == 0x09 || rbuf[(int)ePakSite.cmdType + 1] == 10)
                {
                    // The MAC is read from the MicSite offsets, and every listed terminal with
                    // that MAC is handled.
                    string strTmpMac = rbuf[(int)MicSite.id_mac_one].ToString("X2") + ":" + rbuf[(int)MicSite.id_mac_two].ToString("X2") + ":" +
                                rbuf[(int)MicSite.id_mac_three].ToString("X2") + ":" + rbuf[(int)MicSite.id_mac_four].ToString("X2") + ":" +
                                rbuf[(int)MicSite.id_mac_five].ToString("X2") + ":" + rbuf[(int)MicSite.id_mac_six].ToString("X2");
                    foreach (CTerminalInfo tinfo in terminalStList)
                    {
                        if (tinfo.EqtMac == strTmpMac)
                        {
                            //消除功能键
                            if (rbuf[(int)ePakSite.cmdType + 1] == 0x09)
                            {
                                // The index is bounds-checked first. A key that is disabled, is
                                // not type 4, or is already running goes to DelCurPlay; otherwise
                                // a player is created. Creating one sets CurFkRunFlag, so the next
                                // press of that key takes the DelCurPlay path.
                                if (FnKeyIndex < tinfo.internetMic.fnKey.Count)
                                {
                                    if (tinfo.internetMic.fnKey[FnKeyIndex].FnEnableState == 0
                                        || tinfo.internetMic.fnKey[FnKeyIndex].FnType != 4
                                        || FnKeyIndex >= tinfo.internetMic.fnKey.Count
                                        || tinfo.internetMic.fnKey[FnKeyIndex].CurFkRunFlag == true)
                                    {
                                        DelCurPlay(tinfo, tinfo.internetMic.fnKey[FnKeyIndex], FnKeyIndex);
                                    }
                                    else
                                    //创建能力覆盖功能
                                    //可以复用流程 必须增加判断条件
                                    {
                                        sFnKeyCreatePlayerAndExeIt(tinfo, tinfo.internetMic.fnKey[FnKeyIndex], FnKeyIndex);
                                    }
                                }
                            }
                            else if (rbuf[(int)ePakSite.cmdType + 1] == 10)
                            {
                                // On room mics, only an in-range, enabled type-4 key starts a
                                // player; any other index returns at once, and this path never
                                // stops a player.
                                if (FnKeyIndex >= tinfo.rmMic.fnKey.Count
                                    || tinfo.rmMic.fnKey[FnKeyIndex].FnEnableState == 0
                                    || tinfo.rmMic.fnKey[FnKeyIndex].FnType != 4)
                                {
                                    //消除功能键 
                                    return;
                                }
                                sFnKeyCreatePlayerAndExeIt(tinfo, tinfo.rmMic.fnKey[FnKeyIndex], FnKeyIndex); ;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 终端Sd卡文件及ISO文件更新数据处理函数
        /// </summary>
        /// <param name="rbuf"></param>
        public void SdCardFilesInfo(byte[] rbuf)
        {
        }
        /// <summary>
        /// 终端固件升级处理
        /// </summary>
        /// <param name="rbuf"></param>
        public void FirmwareUpgrad(byte[] rbuf)
        {


        }
        /// <summary>
        /// 修改终端ID、IP处理
        /// </summary>
        /// <param name="rbuf"></param>
        public void MdfIdAndIp(byte[] rbuf)
        {
            return;
        }
        /// <summary>
        /// 修改设备接口
        /// </summary>
        /// <param name="rbuf"></param>
        public void TerminalTimeingCmd(byte[] rbuf)
        {
        }
        /// <summary>
        /// 话筒管理员控制命令处理函数
        /// </summary>
        /// <param name="rbuf"></param>
        public void MicTerminalManagerCmd(byte[] rbuf)
        {
            // The MAC is at bytes 9-14; from byte 15 come a 16-bit group number, a 16-bit ID count
            // and then that many 16-bit IDs, all little-endian. Bytes
            // 0x02,0x00,0x01,0x00,0x0A,0x00 give group 2 with the single ID 10.
            int nx = 15;
            int idx = 9, cnt;
            string strTmpMac = rbuf[idx++].ToString("X2") + ":" + rbuf[idx++].ToString("X2") + ":" +
                        rbuf[idx++].ToString("X2") + ":" + rbuf[idx++].ToString("X2") + ":" +
                        rbuf[idx++].ToString("X2") + ":" + rbuf[idx].ToString("X2");
            foreach (CTerminalInfo tinfo in terminalStList)
            {
                if (tinfo.EqtMac != strTmpMac)
                    continue;
                if (nx + 4 > rbuf.Length)
                    return;
                int grpId = rbuf[nx] + (rbuf[nx + 1] << 8);
                nx += 2;
                if (grpId != tinfo.internetMic.micTmnMager.EqtGrpNum)
                {
                    tinfo.internetMic.micTmnMager.EqtGrpNum = grpId;
                }
                // The manager list is cleared before the ID length check, so a packet too short
                // for its IDs leaves the list empty.
                tinfo.internetMic.micTmnMager.tmnMager.Clear();
                cnt = rbuf[nx] + (rbuf[nx + 1] << 8);
                nx += 2;
                // Each ID takes two bytes, hence cnt shifted left by one.
                if (nx + (cnt << 1) > rbuf.Length)
                    return;
                if (cnt > 0)
                {
                    for (int i = 0; i < cnt; ++i)
                    {
                        CEqtIndex tmpidx = new CEqtIndex((UInt16)(rbuf[nx + (i << 1)] + (rbuf[nx + (i << 1) + 1] << 8)), 1);
                        tinfo.internetMic.micTmnMager.tmnMager.Add(tmpidx);
                    }
                }
            }
        }
        public void FirmwareUpgradeAck(byte[] rbuf)
        {
            // Same matching as the 0x8b reply above, but gated by the Firmware_Upgrade_Ack command
            // type: MAC at bytes 8-13, 32-bit little-endian packet number at bytes 14-17.
            if (rbuf[(int)ePakSite.cmdType] == (byte)eCmdType.Firmware_Upgrade_Ack)
            {
                int nx = 8;
                String str = rbuf[nx++].ToString("X2") + ":" + rbuf[nx++].ToString("X2") + ":"
                             + rbuf[nx++].ToString("X2") + ":" + rbuf[nx++].ToString("X2") + ":"
                             + rbuf[nx++].ToString("X2") + ":" + rbuf[nx++].ToString("X2");
                if (str == CCommParameter.strUpgradeAckMac)
                {
                    UInt32 packetSeq = (UInt32)(rbuf[nx++] + (rbuf[nx++] << 8) + (rbuf[nx++] << 16) + (rbuf[nx++] << 24));
                    if (CCommParameter.gUpgradeAckPktNum == packetSeq)
                    {
                        CCommParameter.gUdpFirmwareAckEvent.Set();
                    }

                }
            }
        }
        public void MdfIdAndIpAck(byte[] rbuf)
        {
            // Only the MAC at bytes 8-13 is compared, against strMdfIdAndIpAckMac; this reply has
            // no packet number.
            if (rbuf[(int)ePakSite.cmdType] == (byte)eCmdType.MODFY_ID_AND_IP)
            {
                int nx = 8;
                String str = rbuf[nx++].ToString("X2") + ":" + rbuf[nx++].ToString("X2") + ":"
                             + rbuf[nx++].ToString("X2") + ":" + rbuf[nx++].ToString("X2") + ":"
                             + rbuf[nx++].ToString("X2") + ":" + rbuf[nx].ToString("X2");
                if (str == CCommParameter.strMdfIdAndIpAckMac)
                {
                    CCommParameter.gUdpMdfIdAndIpAckEvent.Set();
                }
            }
        }
        /// <summary>
        /// 更新互动话机互动密钥组信息
        /// </summary>
        /// <param name="rbuf"></param>
        public void IntercomRmMicGroupInfo(byte[] rbuf)
        {
            // The MAC is at bytes 9-14. Byte 15 equal to 1 clears the terminal's group list first,
            // and any nonzero value means one group follows: a 12-byte name, a count byte and
            // count three-byte entries. So 1 starts a fresh list and other nonzero values append.
            // Type 9 fills internetMic and type 10 fills rmMic; the first matching MAC ends the
            // search.
            int nx = 15;
            int idx = 9;
            string strTmp, strTmpMac = rbuf[idx++].ToString("X2") + ":" + rbuf[idx++].ToString("X2") + ":" +
                        rbuf[idx++].ToString("X2") + ":" + rbuf[idx++].ToString("X2") + ":" +
                        rbuf[idx++].ToString("X2") + ":" + rbuf[idx].ToString("X2");

            foreach (CTerminalInfo tinfo in terminalStList)
            {
                if (tinfo.EqtMac == strTmpMac)
                {
                    if (tinfo.EqtType == 9)
                    {
                        if (rbuf[nx] == 1)
                        {
                            tinfo.internetMic.micGrp.Clear();
                        }

                        if (rbuf[nx++] > 0)
                        {

                            // The 12 name bytes plus the count byte must fit before anything is
                            // read.
                            if (nx + 13 > rbuf.Length)
                                return;
                            String eqtName = Encoding.Default.GetString(rbuf, nx, 12);
                            string[] strTmpArr = eqtName.Split('\0');
                            CSystCfgMicGrp cmgi = new CSystCfgMicGrp();
                            cmgi.GrpName = strTmpArr[0];
                            nx += 12;
                            int n = rbuf[nx++];//支持保存1000个组组
                            if (nx + n * 3 > rbuf.Length)
                                return;
                            for (int i = 0; i < n; i++)
                            {
                                // Each entry is a little-endian 16-bit ID followed by one extra
                                // byte: 0x0C,0x00,0x02 gives ID 12 with value 2.
                                CEqtIndex ci = new CEqtIndex((UInt16)(rbuf[nx + i * 3] + (rbuf[nx + i * 3 + 1] << 8)), rbuf[nx + i * 3 + 2]);//组播编号
                                cmgi.GrpEqtIdList.Add(ci);
                            }
                            tinfo.internetMic.micGrp.Add(cmgi);
                        }

                    }
                    else if (tinfo.EqtType == 10)
                    {
                        if (rbuf[nx] == 1)
                        {
                            tinfo.rmMic.micGrp.Clear();
                        }
                        if (rbuf[nx++] > 0)
                        {

                            // Same layout and checks as the type 9 branch, applied to rmMic.
                            if (nx + 13 > rbuf.Length)
                                return;
                            String eqtName = Encoding.Default.GetString(rbuf, nx, 12);
                            string[] strTmpArr = eqtName.Split('\0');
                            CSystCfgMicGrp cmgi = new CSystCfgMicGrp();
                            cmgi.GrpName = strTmpArr[0];
                            nx += 12;
                            int n = rbuf[nx++];//支持保存2个组组
                            if (nx + n * 3 > rbuf.Length)
                                return;
                            for (int i = 0; i < n; i++)
                            {
                                CEqtIndex ci = new CEqtIndex((UInt16)(rbuf[nx + i * 3] + (rbuf[nx + i * 3 + 1] << 8)), rbuf[nx + i * 3 + 2]);//组播编号
                                cmgi.GrpEqtIdList.Add(ci);
                            }
                            tinfo.rmMic.micGrp.Add(cmgi);
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// 消除当前优先级的广播
        /// </summary>
        /// <param name="ti"></param>
        /// <param name="fnKey"></param>
        /// <param name="index"></param>
        private void DelCurPlay(CTerminalInfo ti, CSystCfgFn fnKey, byte index)
        {


            // Runs on the dispatcher and scans netTaskList for players whose taskID equals the
            // terminal's EqtNum and that carry fkPlayParameter; only the first match is removed.
            this.Dispatcher.Invoke(DispatcherPriority.Send,
                new ThreadStart(() =>
                {
                    for (int i = 0; i < netTaskList.Count; i++)
                    {
                        // A pressed key that is running stops its own player; any other key stops
                        // the mic's running key player.
                        if (netTaskList[i].comParam.attirbule.taskID == ti.EqtNum && netTaskList[i].fkPlayParameter != null
                            && (!fnKey.CurFkRunFlag || netTaskList[i].fkPlayParameter.fkIndex == index))
                        {
                            DelNetTask(netTaskList[i].comParam.attirbule.taskID, netTaskList[i]);
                            break;
                        }
                    }
                    return;
                }));


        }
        /// <summary>
        /// 创建播放任务
        /// 根据功能键播放参数播放
        /// </summary>
        private void sFnKeyCreatePlayerAndExeIt(CTerminalInfo ti, CSystCfgFn fnKey, byte index)
        {
            // The task ID is the terminal's EqtNum, the same value DelCurPlay matches on. The
            // whole build runs on the dispatcher because the player is a UI element added to
            // spNetPlayList.
            int taskID = ti.EqtNum;
            this.Dispatcher.Invoke(DispatcherPriority.Send,
                new ThreadStart(() =>
                {
                    NetPlayer player = new NetPlayer(taskID);
                    // The flag is set before the player starts, so a later press of the same
                    // internet-mic key is routed to DelCurPlay.
                    fnKey.CurFkRunFlag = true;
                    player.comParam.attirbule.taskName = fnKey.FnName;
                    player.CallParentOpenTerminalWindMsg += (object msg, EventArgs evn) =>
                    {
                        CallbackPlayTaskOpenTerminalWind(msg);
                    };
                    player.fnCreateFlag = true;
                    player.ReleaseTerminalSelMsg += (object msg, EventArgs evn) =>
                    {
                        CallbackPlayClrTerminalSel();
                    };

                    // Packets are sent from the IP of the network adapter chosen in
                    // CCommParameter.
                    player.comParam.localIpAdr = IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip);//系统本机IP地址,网卡发包IP

                    player.comParam.attirbule.grpAdr = fnKey.FnGIp;
                    player.comParam.attirbule.grpPort = fnKey.FnGPort;
                    player.comParam.attirbule.playMode = fnKey.FnPlayMode;
                    // Play modes above 4 fall back to 0, so only 0-4 reach the player.
                    if (player.comParam.attirbule.playMode > 4)
                    {
                        player.comParam.attirbule.playMode = 0;
                    }

                    player.NetTaskCtl_Loaded(); 

                    // Source and source index are reset to 0 after loading and before
                    // AddSelAudioDevIndex. The display call then passes false when source is 1 and
                    // true otherwise.
                    player.comParam.attirbule.source = 0;
                    player.comParam.attirbule.sourceIndex = 0;
                    player.AddSelAudioDevIndex();
                    if (player.comParam.attirbule.source == 1)
                    {
                        player.AudioSourceDisplayCtl(false);
                    }
                    else
                    {
                        player.AudioSourceDisplayCtl(true);
                    }
                    player.SelSourceSel();


                    player.comParam.attirbule.audioPriorty = fnKey.FnPri;
                    player.comParam.attirbule.playVol = fnKey.FnVol;
                    player.comParam.attirbule.playVolBak = fnKey.FnVol;

                    player.comParam.attirbule.tuneIndex = 0;
                    // Tune paths are copied as given, and FileInfo.Name supplies the short form
                    // for tuneNameList: D:\music\bell.mp3 gives bell.mp3.
                    for (int i = 0; i < fnKey.TuneList.Count; i++)
                    {
                        player.comParam.tuneList.Add(fnKey.TuneList[i].Name);
                    }
                    foreach (string tmpstr in player.comParam.tuneList)
                    {
                        FileInfo fi = new FileInfo(tmpstr);
                        player.tuneNameList.Add(fi.Name);
                    }

                    for (int i = 0; i < fnKey.OutTerminalList.Count; i++)
                    {
                        CNetPlayTerminalList terlist = new CNetPlayTerminalList(fnKey.OutTerminalList[i].tName,
                            fnKey.OutTerminalList[i].tIP, fnKey.OutTerminalList[i].tPort, fnKey.OutTerminalList[i].tID,
                            fnKey.OutTerminalList[i].tType, fnKey.OutTerminalList[i].ExtType, fnKey.OutTerminalList[i].ZoneSelStatuse);
                        player.comParam.ternminalList.Add(terlist);
                    }
                    for (int i = 0; i < fnKey.OutTerminalList.Count; i++)
                    {
                        String outPushStr = fnKey.OutTerminalList[i].tName + "/" + fnKey.OutTerminalList[i].tIP.ToString() + "/" + fnKey.OutTerminalList[i].tPort.ToString()
                        + "/" + fnKey.OutTerminalList[i].tID.ToString() + "/" + fnKey.OutTerminalList[i].tType.ToString() +
                        "/" + fnKey.OutTerminalList[i].ExtType.ToString() + "/" + fnKey.OutTerminalList[i].ZoneSelStatuse.ToString();
                        player.terminalEqtList.Add(outPushStr);
                    }
                    // The remove event and the function-key stop event both end in DelNetTask for
                    // this player.
                    player.RemoveSpeicyNetTaskMsg += (object msg, EventArgs evn) =>
                    {
                        DelNetTask(player.comParam.attirbule.taskID, player);
                    };
                    spNetPlayList.Children.Add(player);

                    player.SetFnKeyPlayerSpecialParameter(player.comParam.attirbule.taskName, ti, index);
                    player.FunctionKeyStopNetTaskMsg += (object msg, EventArgs evn) =>
                    {
                        DelNetTask(player.comParam.attirbule.taskID, player);
                    };
                    // The events are wired and the player placed in the panel before it starts; it
                    // joins netTaskList and the task count afterwards, which is where DelCurPlay
                    // finds it.
                    player.StartUpCurPlayWork();

                    netTaskList.Add(player as NetPlayer);
                    labTaskCtnCtl.Content = netTaskList.Count.ToString();

                    return;
                }));

        }
    }
}
