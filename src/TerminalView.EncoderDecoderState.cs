/*
 * Decodes status reports from encoder and decoder terminals into a terminal's CTerminalInfo and
 * its encodeCfg or decoderCfg. Both parsers read a 16-bit little-endian section mask from bytes 19
 * and 20 and move a cursor, StPri, forward from byte 21. Each set bit means a block of fixed
 * layout follows, and an absent block takes no bytes, so every later block shifts forward. If the
 * per-type config object is missing, DetSpecifyEqtInfo is called with the terminal's MAC and the
 * report is not parsed. Most fields are compared first and assigned only on change. Length is
 * checked only in the encoder's terminal-list loop and before the decoder's monitor fields;
 * elsewhere, reading past the end throws IndexOutOfRangeException.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace SelmeTro
{
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    public partial class TerminalView : Page
    {

        /// <summary>
        /// Parses an encoder report section by section. Bit 0x01 is one skipped byte; 0x02 is a
        /// 36-byte network block (20 address, 12 name, four setting bytes); 0x04 holds volume and
        /// the monitor flag; 0x08 holds encoder settings and the output list. Version and group ids
        /// follow. With mask 0x0006, the network block starts at 21 and volume at 57.
        /// </summary>
        private void UpdateAudioEncode(CTerminalInfo tinfo, byte[] rbuf)
        {
            // Bytes 19 and 20 hold the mask, so section data begins at 21.
            int StPri = 21;
            string strRtpip;

            // With no encodeCfg there is nowhere to store encoder settings. DetSpecifyEqtInfo is
            // called with the MAC instead, and this report is left unparsed.
            if (null == tinfo.encodeCfg)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }

            // Low byte first: bytes 0x0A 0x00 give mask 10, which means sections 0x02 and 0x08.
            int StIP = rbuf[19] | (rbuf[20] << 8);
            // This section's single byte is not read; the cursor only steps over it so that later
            // offsets line up.
            if ((StIP & 0x01) > 0)
            {
                StPri++;
            }
            if ((StIP & 0x02) > 0)
            {
                // StPri is passed by value, so sGetEqtIpAdr cannot move it and the 20-byte address
                // block is skipped here.
                sGetEqtIpAdr(tinfo, rbuf, StPri);
                StPri += 20;

                // The 12-byte name is NUL-padded; splitting on '\0' keeps only the text before the
                // first NUL.
                string[] strTmp = CommFunction.byteToString2(rbuf, StPri, 12).Split('\0');
                if (tinfo.EqtName == null || strTmp[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = strTmp[0];
                }
                StPri += 12;

                if (tinfo.EqtLifeTime != rbuf[StPri])
                {
                    tinfo.EqtLifeTime = rbuf[StPri];
                }
                StPri++;

                if (tinfo.CfgServerSel != rbuf[StPri])
                {
                    tinfo.CfgServerSel = rbuf[StPri];
                }
                StPri++;
                // In this block DHCP-control comes before DHCP-save. The decoder's 0x40 section
                // reads them the other way round.
                if (tinfo.CfgDHCPCtl != rbuf[StPri])
                {
                    tinfo.CfgDHCPCtl = rbuf[StPri];
                }
                StPri++;

                if (tinfo.CfgDHCPSave != rbuf[StPri])
                {
                    tinfo.CfgDHCPSave = rbuf[StPri];
                }
                StPri++;
            }
            if ((StIP & 0x04) > 0)
            {
                // Two bytes: terminal volume, then a local-monitor flag that is true for any
                // nonzero byte.
                if (rbuf[StPri] != tinfo.EqtVolume)
                {
                    tinfo.EqtVolume = rbuf[StPri];
                }
                StPri++;
                if (rbuf[StPri] != (tinfo.encodeCfg.LocalMointor ? 1 : 0))
                {
                    tinfo.encodeCfg.LocalMointor = rbuf[StPri] > 0 ? true : false;
                }
                StPri++;


            }


            // Settings block: 14 single bytes, a 4-byte RTP address, a 2-byte port, a flag byte, a
            // 2-byte count, then 3 bytes per listed terminal.
            if ((StIP & 0x08) > 0)
            {
                if (tinfo.encodeCfg.SamplingWorkMode != rbuf[StPri])
                {
                    tinfo.encodeCfg.SamplingWorkMode = rbuf[StPri];
                }
                StPri++;

                // The stored value is clamped to 3..20, and the clamp runs only when the raw byte
                // differs from the stored value. For example, raw 1 is stored as 3.
                if (tinfo.encodeCfg.AtoNoSignalDelay != rbuf[StPri])
                {
                    tinfo.encodeCfg.AtoNoSignalDelay = rbuf[StPri];

                    if (tinfo.encodeCfg.AtoNoSignalDelay < 3)
                    {
                        tinfo.encodeCfg.AtoNoSignalDelay = 3;
                    }
                    if (tinfo.encodeCfg.AtoNoSignalDelay > 20)
                    {
                        tinfo.encodeCfg.AtoNoSignalDelay = 20;
                    }
                }
                StPri++;

                if (tinfo.encodeCfg.TimingExeMode != rbuf[StPri])
                {
                    tinfo.encodeCfg.TimingExeMode = rbuf[StPri];
                }
                StPri++;

                if (tinfo.encodeCfg.WeekSel != rbuf[StPri])
                {
                    tinfo.encodeCfg.WeekSel = rbuf[StPri];
                }
                StPri++;

                // The hour is capped at 23 and the minute and second at 59 before the time text is
                // rebuilt.
                if (tinfo.encodeCfg.StartHour != rbuf[StPri])
                {
                    tinfo.encodeCfg.StartHour = rbuf[StPri];
                    if (tinfo.encodeCfg.StartHour > 23)
                    {
                        tinfo.encodeCfg.StartHour = 23;
                    }
                }
                StPri++;

                if (tinfo.encodeCfg.StartMinute != rbuf[StPri])
                {
                    tinfo.encodeCfg.StartMinute = rbuf[StPri];
                    if (tinfo.encodeCfg.StartMinute > 59)
                    {
                        tinfo.encodeCfg.StartMinute = 59;
                    }
                }

                StPri++;

                if (tinfo.encodeCfg.StartSecond != rbuf[StPri])
                {
                    tinfo.encodeCfg.StartSecond = rbuf[StPri];
                    if (tinfo.encodeCfg.StartSecond > 59)
                    {
                        tinfo.encodeCfg.StartSecond = 59;
                    }
                }

                StPri++;

                // Built after all three start bytes are read and zero-padded; for example 9, 0 and
                // 5 give 09:00:05. It is reassigned only when the text changes.
                string strTime = tinfo.encodeCfg.StartHour.ToString("D2") + ":" + tinfo.encodeCfg.StartMinute.ToString("D2") + ":" + tinfo.encodeCfg.StartSecond.ToString("D2");
                if (tinfo.encodeCfg.StrStrupTime != strTime)
                {
                    tinfo.encodeCfg.StrStrupTime = strTime;
                }


                if (tinfo.encodeCfg.EndHour != rbuf[StPri])
                {
                    tinfo.encodeCfg.EndHour = rbuf[StPri];
                    if (tinfo.encodeCfg.EndHour > 23)
                    {
                        tinfo.encodeCfg.EndHour = 23;
                    }
                }
                StPri++;

                if (tinfo.encodeCfg.EndMinute != rbuf[StPri])
                {
                    tinfo.encodeCfg.EndMinute = rbuf[StPri];
                    if (tinfo.encodeCfg.EndMinute > 59)
                    {
                        tinfo.encodeCfg.EndMinute = 59;
                    }
                }
                StPri++;

                if (tinfo.encodeCfg.EndSecond != rbuf[StPri])
                {
                    tinfo.encodeCfg.EndSecond = rbuf[StPri];
                    if (tinfo.encodeCfg.EndSecond > 59)
                    {
                        tinfo.encodeCfg.EndSecond = 59;
                    }
                }
                StPri++;

                // The end time text is rebuilt the same way from the three end bytes.
                strTime = tinfo.encodeCfg.EndHour.ToString("D2") + ":" + tinfo.encodeCfg.EndMinute.ToString("D2") + ":" + tinfo.encodeCfg.EndSecond.ToString("D2");
                if (tinfo.encodeCfg.StrStopTime != strTime)
                {
                    tinfo.encodeCfg.StrStopTime = strTime;
                }

                if (rbuf[StPri] != tinfo.encodeCfg.SamplingRate)
                {
                    tinfo.encodeCfg.SamplingRate = rbuf[StPri];
                }
                StPri++;

                if (tinfo.encodeCfg.SamplingGain != rbuf[StPri])
                {
                    tinfo.encodeCfg.SamplingGain = rbuf[StPri];
                    // A reported zero gain is replaced by 1.
                    if (tinfo.encodeCfg.SamplingGain == 0)
                    {
                        tinfo.encodeCfg.SamplingGain = 1;
                    }
                }
                StPri++;

                if (tinfo.encodeCfg.EncodeFormat != rbuf[StPri])
                {
                    tinfo.encodeCfg.EncodeFormat = rbuf[StPri];
                }
                StPri++;

                if (tinfo.encodeCfg.OutVol != rbuf[StPri])
                {
                    tinfo.encodeCfg.OutVol = rbuf[StPri];
                }
                StPri++;
                // Formats four bytes as a dotted quad. IPAddress.Parse runs only when the stored
                // address is null or its text differs, so an unchanged address keeps its object.
                strRtpip = rbuf[StPri] + "." + rbuf[StPri + 1] + "." + rbuf[StPri + 2] + "." + rbuf[StPri + 3];
                if (tinfo.encodeCfg.RtpIp == null || strRtpip != tinfo.encodeCfg.RtpIp.ToString())
                {
                    tinfo.encodeCfg.RtpIp = IPAddress.Parse(strRtpip);
                }
                StPri += 4;

                // Little-endian port: bytes 0x90 0x1F give 8080.
                if ((ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8)) != tinfo.encodeCfg.RtpPort)
                {
                    tinfo.encodeCfg.RtpPort = (ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8));
                }
                StPri += 2;

                if ((tinfo.encodeCfg.SelAllEqtFlag ? 1 : 0) != (rbuf[StPri] > 0 ? 1 : 0))
                {
                    tinfo.encodeCfg.SelAllEqtFlag = rbuf[StPri] > 0 ? true : false;
                }
                StPri++;

                // Terminal count, low byte first. Any value above 300 other than 65535 is treated
                // as 0. A count of 65535 is kept, and then only the length check in the loop ends
                // the reading.
                int nCount = rbuf[StPri] | (rbuf[StPri + 1] << 8);
                if (nCount > 300 && nCount != 65535)
                {
                    nCount = 0;
                }
                StPri += 2;
                // Cleared even when the count is 0, so every report with this section replaces the
                // previous list.
                tinfo.encodeCfg.GrpEqtIdList.Clear();
                // Each entry is 3 bytes: a 16-bit id, low byte first, plus one more byte passed to
                // CEqtIndex. The loop stops when fewer than three bytes remain, so a count of 2
                // consumes 6 bytes.
                for (int i = 0; i < nCount && StPri + 2 < rbuf.Length; i++)
                {
                    var tmp2 = new CEqtIndex((UInt16)((rbuf[StPri]) | (rbuf[StPri + 1] << 8)), rbuf[StPri + 2]);
                    tinfo.encodeCfg.GrpEqtIdList.Add(tmp2);
                    StPri += 3;
                }
            }
            // Reuses strRtpip to build a two-part version such as 1.5 from two bytes. The StPri++
            // inside the expression plus the += 2 below move the cursor three bytes in all, so the
            // third byte goes unread.
            strRtpip = rbuf[StPri++] + "." + rbuf[StPri];
            if (tinfo.VerInfo != strRtpip)
            {
                tinfo.VerInfo = strRtpip;
            }
            StPri += 2;

            if (tinfo.UserGrpId != rbuf[StPri])
            {
                tinfo.UserGrpId = rbuf[StPri];
            }
            StPri++;
            // Mic group id is two bytes, low byte first.
            if (tinfo.MicGrpId != (rbuf[StPri] | (rbuf[StPri + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[StPri] | (rbuf[StPri + 1] << 8);
            }

            tinfo.EqtCtn = 0;

        }

        /// <summary>
        /// Parses a decoder report. Bit 0x01 is a skipped byte; 0x02 is 5 status bytes; 0x04 is 16
        /// audio bytes; 0x08 is a 20-byte address; 0x10 is a 12-byte name; 0x20 is 1 lifetime byte.
        /// Bit 0x40 is 11 bytes for POINT decoders and 9 for the rest. Bit 0x80 is 13 trigger
        /// bytes, or 14 for LDT. A type-dependent tail and group ids follow.
        /// </summary>
        private void UpdateAudioDecode(CTerminalInfo tinfo, byte[] rbuf)
        {
            int StPri = 21;

            if (null == tinfo.decoderCfg)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }
            int StIP = rbuf[19] | (rbuf[20] << 8);
            if ((StIP & 0x01) > 0)
            {
                // The work-audio code comes from WorkState bits 5..8, not from the buffer. For
                // example, WorkState 0x60 gives 3.
                int inet = (tinfo.WorkState >> 5) & 0xF;
                // FN and LDT decoders show idle for 0, cfg_eqt_audio_n for 3 and decoder_micorline
                // for any other value. POINT decoders map 0, 1 and 2 to idle, line and mic, and
                // anything else to cfg_eqt_audio_n. Other types keep their current text.
                if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_FN || tinfo.EqtExType == (int)TEqtExType.EEqtExType_LDT)
                {
                    if (inet > 0)
                    {
                        if (inet == 3)
                        {
                            tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_n") as string;
                        }
                        else
                        {
                            tinfo.StrWorkAudio = FindResource("decoder_micorline") as string;
                        }
                    }
                    else
                    {
                        tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_st_idle") as string;
                    }
                }
                else
                    if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_POINT)
                {
                    if (inet == 0)
                    {
                        tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_st_idle") as string;
                    }
                    else
                        if (inet == 1)
                    {
                        tinfo.StrWorkAudio = FindResource("eqt_cfg_eqt_audio_line") as string;
                    }
                    else
                        if (inet == 2)
                    {
                        tinfo.StrWorkAudio = FindResource("eqt_cfg_eqt_audio_mic") as string;
                    }
                    else
                    {
                        tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_n") as string;
                    }
                }
                // The section's byte in the buffer is skipped unread.
                StPri++;
            }
            if ((StIP & 0x02) > 0)
            {
                // The host and spare display strings are recomputed only when the raw amplifier
                // byte changes.
                if (tinfo.decoderCfg.AmpSt != rbuf[StPri])
                {
                    tinfo.decoderCfg.AmpSt = rbuf[StPri];
                    if ((tinfo.decoderCfg.AmpSt & 0x01) > 0)
                    {
                        tinfo.decoderCfg.StrHostAmpSt = Properties.Settings.Default.strAmpStF;
                    }
                    else
                    {
                        tinfo.decoderCfg.StrHostAmpSt = Properties.Settings.Default.strAmpStNormal;
                    }

                    if ((tinfo.decoderCfg.AmpSt & 0x02) > 0)
                    {
                        tinfo.decoderCfg.StrSpareAmpSt = Properties.Settings.Default.strAmpStF;

                    }
                    else
                    {
                        tinfo.decoderCfg.StrSpareAmpSt = Properties.Settings.Default.strAmpStNormal;

                    }

                }
                StPri++;
                if (tinfo.decoderCfg.PowerSt != rbuf[StPri])
                {
                    tinfo.decoderCfg.PowerSt = rbuf[StPri];
                    // Unlike the amplifier bits, a set power bit selects the normal or OK text.
                    if ((tinfo.decoderCfg.PowerSt & 0x01) > 0)
                    {
                        tinfo.decoderCfg.StrAcPowerSt = Properties.Settings.Default.strAcPowerNormal;

                    }
                    else
                    {
                        tinfo.decoderCfg.StrAcPowerSt = Properties.Settings.Default.strAcPowerError;

                    }

                    if ((tinfo.decoderCfg.PowerSt & 0x02) > 0)
                    {
                        tinfo.decoderCfg.StrDcPowerSt = Properties.Settings.Default.strDcPowerOk;

                    }
                    else
                    {
                        tinfo.decoderCfg.StrDcPowerSt = Properties.Settings.Default.strDcPowerN;

                    }
                }
                StPri++;

                // Two-byte zone word, low byte first. The eight zone images are refreshed only
                // when the word changes.
                if (tinfo.decoderCfg.ZoneSt != (ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8)))
                {
                    tinfo.decoderCfg.ZoneSt = (ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8));
                    for (int i = 0; i < 8; i++)
                    {
                        // i << 1 is 2i, so zone i sits in bits 2i and 2i+1. For example, 0x0009
                        // gives 1 for the first zone and 2 for the second.
                        byte zoneTmp = (byte)((tinfo.decoderCfg.ZoneSt >> (i << 1)) & 0x03);
                        if (zoneTmp == 2)
                        {
                            if (tinfo.decoderCfg.strZoneSt[i].StrImgPath != Properties.Settings.Default.strZoneOpen)//断路状态，常闭开路，常开闭合
                            {
                                tinfo.decoderCfg.strZoneSt[i].StrImgPath = Properties.Settings.Default.strZoneOpen;
                            }
                        }
                        else
                            if (zoneTmp == 1)
                        {
                            if (tinfo.decoderCfg.strZoneSt[i].StrImgPath != Properties.Settings.Default.strZoneShort)
                            {
                                tinfo.decoderCfg.strZoneSt[i].StrImgPath = Properties.Settings.Default.strZoneShort;
                            }
                        }
                        else
                        {
                            // Values 0 and 3 both end up here and show the normal image.
                            if (tinfo.decoderCfg.strZoneSt[i].StrImgPath != Properties.Settings.Default.strZoneNormal)
                            {
                                tinfo.decoderCfg.strZoneSt[i].StrImgPath = Properties.Settings.Default.strZoneNormal;
                            }
                        }
                    }
                }
                StPri += 2;
                if (tinfo.decoderCfg.ZoneRelayOutput != rbuf[StPri])
                {
                    tinfo.decoderCfg.ZoneRelayOutput = rbuf[StPri];
                    // The all-relay flag is true only for 0xFF. Each output bool then takes its
                    // own bit, with bit 0 for output 01.
                    tinfo.decoderCfg.ZoneRelayAll = tinfo.decoderCfg.ZoneRelayOutput == 0xFF ? true : false;
                    tinfo.decoderCfg.ZoneRelay01Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x01) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay02Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x02) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay03Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x04) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay04Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x08) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay05Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x10) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay06Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x20) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay07Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x40) > 0 ? true : false;
                    tinfo.decoderCfg.ZoneRelay08Out = (tinfo.decoderCfg.ZoneRelayOutput & 0x80) > 0 ? true : false;
                }
                StPri++;
            }
            if ((StIP & 0x04) > 0)
            {
                // Audio block: 16 single bytes in a fixed order, ending with CfgChSel.
                if (tinfo.decoderCfg.Bass_nvol != rbuf[StPri])
                {
                    tinfo.decoderCfg.Bass_nvol = rbuf[StPri];
                }
                StPri++;

                // The sbyte cast reinterprets the wire byte, so 0xFE compares and stores as -2.
                // Bass_nvol above is unsigned and needs no cast.
                if (tinfo.decoderCfg.Bass_mvol != (sbyte)rbuf[StPri])
                {
                    tinfo.decoderCfg.Bass_mvol = (sbyte)rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.Bass_lvol != (sbyte)rbuf[StPri])
                {
                    tinfo.decoderCfg.Bass_lvol = (sbyte)rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.Treb_nvol != (sbyte)rbuf[StPri])
                {
                    tinfo.decoderCfg.Treb_nvol = (sbyte)rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.Treb_mvol != (sbyte)rbuf[StPri])
                {
                    tinfo.decoderCfg.Treb_mvol = (sbyte)rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.Treb_lvol != (sbyte)rbuf[StPri])
                {
                    tinfo.decoderCfg.Treb_lvol = (sbyte)rbuf[StPri];
                }
                StPri++;

                // Volume, EqBassf and EqTrebf are stored on CTerminalInfo rather than decoderCfg,
                // even though they sit inside this block.
                if (tinfo.EqtVolume != rbuf[StPri])
                {
                    tinfo.EqtVolume = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.CallGain != rbuf[StPri])
                {
                    tinfo.decoderCfg.CallGain = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.CallSpGain != rbuf[StPri])
                {
                    tinfo.decoderCfg.CallSpGain = rbuf[StPri];
                }
                StPri++;

                if (tinfo.EqBassf != rbuf[StPri])
                {
                    tinfo.EqBassf = rbuf[StPri];
                }
                StPri++;

                if (tinfo.EqTrebf != rbuf[StPri])
                {
                    tinfo.EqTrebf = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.NoneMicAudioDelay != rbuf[StPri])
                {
                    tinfo.decoderCfg.NoneMicAudioDelay = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.NoneLineAudioDelay != rbuf[StPri])
                {
                    tinfo.decoderCfg.NoneLineAudioDelay = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.MicAudioPri != rbuf[StPri])
                {
                    tinfo.decoderCfg.MicAudioPri = rbuf[StPri];
                }
                StPri++;

                if (tinfo.decoderCfg.LineAudioPri != rbuf[StPri])
                {
                    tinfo.decoderCfg.LineAudioPri = rbuf[StPri];
                }
                StPri++;

                if (tinfo.CfgChSel != rbuf[StPri])
                {
                    tinfo.CfgChSel = rbuf[StPri];
                    // Values above 2 are stored as 0, leaving only 0..2.
                    if (tinfo.CfgChSel > 2)
                    {
                        tinfo.CfgChSel = 0;
                    }
                }
                StPri++;
            }
            if ((StIP & 0x08) > 0)
            {
                // StPri is passed by value, so the 20-byte address block is stepped over here.
                sGetEqtIpAdr(tinfo, rbuf, StPri);
                StPri += 20;
            }
            if ((StIP & 0x10) > 0)
            {
                // Decoded with Encoding.Default, whose code page depends on the runtime and
                // system, then cut at the first NUL.
                string[] strTmp = Encoding.Default.GetString(rbuf, StPri, 12).Split('\0');
                if (tinfo.EqtName == null || strTmp[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = strTmp[0];
                }
                StPri += 12;
            }
            if ((StIP & 0x20) > 0)
            {

                if (tinfo.EqtLifeTime != rbuf[StPri])
                {
                    tinfo.EqtLifeTime = rbuf[StPri];
                }
                StPri++;
            }
            if ((StIP & 0x40) > 0)
            {
                // Order here is server select, DHCP-save, then DHCP-control.
                if (tinfo.CfgServerSel != rbuf[StPri])
                {
                    tinfo.CfgServerSel = rbuf[StPri];
                }
                StPri++;

                if (tinfo.CfgDHCPSave != rbuf[StPri])
                {
                    tinfo.CfgDHCPSave = rbuf[StPri];
                }
                StPri++;

                if (tinfo.CfgDHCPCtl != rbuf[StPri])
                {
                    tinfo.CfgDHCPCtl = rbuf[StPri];
                }
                StPri++;
                // The rest of this block depends on type. POINT decoders carry 8 bytes of
                // function-key target data; all others carry 6 bytes of zone and amplifier
                // settings.
                if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_POINT)
                {
                    int port;
                    // C# evaluates operands left to right, so the first StPri++ reads the low byte
                    // and the second the high byte, advancing two bytes in all.
                    port = rbuf[StPri++] | (rbuf[StPri++] << 8);

                    if (port != tinfo.decoderCfg.fnKey.SelEqtId)
                    {
                        tinfo.decoderCfg.fnKey.SelEqtId = port;
                    }
                    // Same check as the encoder's RTP address: parse only when the stored value is
                    // null or its text differs.
                    string strRtpip = rbuf[StPri] + "." + rbuf[StPri + 1] + "." + rbuf[StPri + 2] + "." + rbuf[StPri + 3];
                    if (tinfo.decoderCfg.fnKey.GrpIpAdr == null || strRtpip != tinfo.decoderCfg.fnKey.GrpIpAdr.ToString())
                    {
                        tinfo.decoderCfg.fnKey.GrpIpAdr = IPAddress.Parse(strRtpip);
                    }
                    StPri += 4;

                    if ((ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8)) != tinfo.decoderCfg.fnKey.GrpPort)
                    {
                        tinfo.decoderCfg.fnKey.GrpPort = (ushort)(rbuf[StPri] | (rbuf[StPri + 1] << 8));
                    }
                    StPri += 2;
                }
                else
                {
                    if (tinfo.decoderCfg.CfgZone != rbuf[StPri])
                    {
                        tinfo.decoderCfg.CfgZone = rbuf[StPri];
                        tinfo.decoderCfg.Zone01Cfg = (tinfo.decoderCfg.CfgZone & 0x01) > 0 ? true : false;
                        tinfo.decoderCfg.Zone02Cfg = (tinfo.decoderCfg.CfgZone & 0x02) > 0 ? true : false;
                        tinfo.decoderCfg.Zone03Cfg = (tinfo.decoderCfg.CfgZone & 0x04) > 0 ? true : false;
                        tinfo.decoderCfg.Zone04Cfg = (tinfo.decoderCfg.CfgZone & 0x08) > 0 ? true : false;
                        tinfo.decoderCfg.Zone05Cfg = (tinfo.decoderCfg.CfgZone & 0x10) > 0 ? true : false;
                        tinfo.decoderCfg.Zone06Cfg = (tinfo.decoderCfg.CfgZone & 0x20) > 0 ? true : false;
                        tinfo.decoderCfg.Zone07Cfg = (tinfo.decoderCfg.CfgZone & 0x40) > 0 ? true : false;
                        tinfo.decoderCfg.Zone08Cfg = (tinfo.decoderCfg.CfgZone & 0x80) > 0 ? true : false;
                    }
                    StPri++;

                    if (tinfo.decoderCfg.CfgImpError != rbuf[StPri])
                    {
                        tinfo.decoderCfg.CfgImpError = rbuf[StPri];
                        // Impedance error is capped at 5.
                        if (tinfo.decoderCfg.CfgImpError > 5)
                        {
                            tinfo.decoderCfg.CfgImpError = 5;
                        }
                    }
                    StPri++;

                    if (tinfo.decoderCfg.CfgZoneDetSw != rbuf[StPri])
                    {
                        tinfo.decoderCfg.CfgZoneDetSw = rbuf[StPri];
                        tinfo.decoderCfg.Zone01DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x01) > 0 ? true : false;
                        tinfo.decoderCfg.Zone02DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x02) > 0 ? true : false;
                        tinfo.decoderCfg.Zone03DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x04) > 0 ? true : false;
                        tinfo.decoderCfg.Zone04DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x08) > 0 ? true : false;
                        tinfo.decoderCfg.Zone05DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x10) > 0 ? true : false;
                        tinfo.decoderCfg.Zone06DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x20) > 0 ? true : false;
                        tinfo.decoderCfg.Zone07DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x40) > 0 ? true : false;
                        tinfo.decoderCfg.Zone08DetCtl = (tinfo.decoderCfg.CfgZoneDetSw & 0x80) > 0 ? true : false;
                    }
                    StPri++;
                    if (tinfo.decoderCfg.CfgNetLocalPriCtl != rbuf[StPri])
                    {
                        tinfo.decoderCfg.CfgNetLocalPriCtl = rbuf[StPri];
                        // Only 0 and 1 are kept; anything larger becomes 0.
                        if (tinfo.decoderCfg.CfgNetLocalPriCtl > 1)
                        {
                            tinfo.decoderCfg.CfgNetLocalPriCtl = 0;
                        }
                    }
                    StPri++;
                    // Any nonzero byte turns the spare flag on. The setter runs only when the flag
                    // actually flips.
                    if (rbuf[StPri] > 0 && !tinfo.decoderCfg.CfgSpareAmp)
                    {
                        tinfo.decoderCfg.CfgSpareAmp = true;
                    }
                    else
                        if (rbuf[StPri] == 0 && tinfo.decoderCfg.CfgSpareAmp)
                    {
                        tinfo.decoderCfg.CfgSpareAmp = false;
                    }
                    StPri++;
                    if (tinfo.decoderCfg.CfgAmpDet != rbuf[StPri])
                    {
                        tinfo.decoderCfg.CfgAmpDet = rbuf[StPri];

                        // Bit 0 feeds host detection and bit 1 spare detection; other bits are
                        // ignored.
                        tinfo.decoderCfg.CfgHostAmpDet = (tinfo.decoderCfg.CfgAmpDet & 0x01) > 0 ? true : false;
                        tinfo.decoderCfg.CfgSpareAmpDet = (tinfo.decoderCfg.CfgAmpDet & 0x02) > 0 ? true : false;
                    }
                    StPri++;
                }
            }

            if ((StIP & 0x80) > 0)
            {
                // Trigger fields go to trgCfg[0] and, unlike the sections above, are assigned on
                // every report without a change check. Layout: mode 1, delay 2, message type 1,
                // play mode 1, volume 1, address 4, port 2, network priority 1, plus one zone byte
                // for LDT.
                tinfo.trgCfg[0].TrgMode = rbuf[StPri++];
                // The delay is little-endian and capped at 300.
                tinfo.trgCfg[0].DelayTime = rbuf[StPri] | (rbuf[StPri + 1] << 8);
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }

                StPri += 2;
                tinfo.trgCfg[0].MsgType = rbuf[StPri++];
                // Message types above 5 fall back to 1, and play modes above 4 fall back to 0.
                if (tinfo.trgCfg[0].MsgType > 5)
                    tinfo.trgCfg[0].MsgType = 1;


                tinfo.trgCfg[0].PlayMode = rbuf[StPri++];
                if (tinfo.trgCfg[0].PlayMode > 4)
                    tinfo.trgCfg[0].PlayMode = 0;

                tinfo.trgCfg[0].Vol = rbuf[StPri++];
                // Unlike the other address fields, this one is parsed on every report, so a new
                // IPAddress object is created each time.
                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[StPri] + "." + rbuf[StPri + 1] + "." + rbuf[StPri + 2] + "." + rbuf[StPri + 3]); StPri += 4;
                tinfo.trgCfg[0].GrpPort = rbuf[StPri] | (rbuf[StPri + 1] << 8); StPri += 2;
                tinfo.trgCfg[0].NetAudioPri = rbuf[StPri++];
                if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_LDT)
                {
                    // LDT decoders add an output mask. Bit 0 feeds Zone01OutSt through bit 7 for
                    // Zone08OutSt, and the bools are recomputed only when the mask changes.
                    if (tinfo.trgCfg[0].decoder8ZoneOutputSt != rbuf[StPri])
                    {
                        tinfo.trgCfg[0].decoder8ZoneOutputSt = rbuf[StPri];
                        tinfo.trgCfg[0].Zone01OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x01) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone02OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x02) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone03OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x04) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone04OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x08) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone05OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x10) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone06OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x20) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone07OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x40) > 0 ? true : false;
                        tinfo.trgCfg[0].Zone08OutSt = (tinfo.trgCfg[0].decoder8ZoneOutputSt & 0x80) > 0 ? true : false;
                    }
                    StPri++;
                }
                tinfo.trgCfg[0].strMac = tinfo.EqtMac;
                // The stored trigger data is loaded once per trgCfg[0] instance. Dispatcher.Invoke
                // runs the load on the page's dispatcher thread at Send priority and blocks this
                // thread until it finishes. It then sets alreadyUpFlag, so later reports skip the
                // load.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
                    {
                        // tinfo is a captured parameter passed by ref, so the next line reads
                        // whatever object tinfo refers to after this call.
                        XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                        CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                        tinfo.trgCfg[0].alreadyUpFlag = true;
                    }));
                }

            }
            // StPri is passed by value, so the bytes GetVerAndEqtID reads are skipped below: one
            // byte for POINT decoders, fourteen for the others.
            GetVerAndEqtID(tinfo, rbuf, StPri);
            if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_POINT)
            {
                StPri++;
            }
            else
            {
                StPri += 14;

                // Monitor fields are read only if at least five bytes remain from StPri (Count()
                // on an array is its length). Otherwise the cursor stays put and the group ids are
                // read right after the 14 bytes.
                if (rbuf.Count() >= StPri+5)
                {
                    UInt16 monitorId = (UInt16)(rbuf[StPri] | (rbuf[StPri + 1] << 8));
                    if (tinfo.MonitorEqtId != monitorId)
                    {
                        tinfo.MonitorEqtId = monitorId;
                    }
                    // FN decoders lay out monitor id (2), monitor setting (1) and source id (2),
                    // five bytes in all. LDT decoders skip the same five bytes. Other types leave
                    // the cursor at the monitor id.
                    if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_FN)
                    {
                        StPri += 2;
                        if (tinfo.decoderCfg.MonitrolCfg != rbuf[StPri])
                        {
                            tinfo.decoderCfg.MonitrolCfg = rbuf[StPri];
                            // A changed, nonzero monitor setting also rewrites the terminal's
                            // state text from WorkState bit 0x02. A change to 0 leaves that text
                            // alone.
                            if (tinfo.decoderCfg.MonitrolCfg > 0 && tinfo.EqtExType == (int)TEqtExType.EEqtExType_FN)
                            {
                                if ((tinfo.WorkState & 0x02) > 0)
                                {
                                    tinfo.EqtStateStr = Properties.Settings.Default.strMonitroActive;
                                }
                                else
                                {
                                    tinfo.EqtStateStr = Properties.Settings.Default.strMonitroNormal;
                                }
                            }
                        }
                        StPri++;
                        monitorId = (UInt16)(rbuf[StPri] | (rbuf[StPri + 1] << 8));
                        if (tinfo.decoderCfg.SrcMonitrolEqtId != monitorId)
                        {
                            tinfo.decoderCfg.SrcMonitrolEqtId = monitorId;
                        }
                        StPri += 2;
                    }
                    else
                        if (tinfo.EqtExType == (int)TEqtExType.EEqtExType_LDT)
                    {
                        StPri += 5;
                    }
                }
            }

            // User group is one byte and mic group two bytes, low byte first. These are the last
            // fields read.
            if (tinfo.UserGrpId != rbuf[StPri])
            {
                tinfo.UserGrpId = rbuf[StPri];
            }
            StPri++;
            if (tinfo.MicGrpId != (rbuf[StPri] | (rbuf[StPri + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[StPri] | (rbuf[StPri + 1] << 8);
            }
        }
    }
}
