/*
 * Decodes a terminal's status report bytes into its CTerminalInfo record. There is one decoder for
 * each of four report layouts, and all four share the same frame shape. Each decoder first needs
 * its layout's config object, then reads a little-endian 16-bit section mask from bytes 19 and 20.
 * It walks one cursor from byte 21 through the sections whose mask bits are set, calling
 * HasReportBytes before each section so that a short report ends the update early instead of
 * reading past the array. Trigger sections run a one-time lookup on the view's dispatcher for each
 * trigger entry, and each decoder, when enough bytes remain, ends with a 14-byte block for
 * GetVerAndEqtID followed by group identifiers.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Media.Animation;

namespace SelmeTro
{
    public partial class TerminalView
    {
        /// <summary>
        /// Decodes the speaker layout, whose kind byte at offset 11 picks a type label and whose
        /// bit 1 section carries the whole configuration and one trigger record.
        /// </summary>
        private void UpdateSmallpoxTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            // Byte 21 is the first byte after the fixed header. r_index is the single cursor that
            // each section advances by exactly the bytes it owns, so the sections must be read in
            // mask-bit order or every later field shifts.
            int r_index = 21;
            UInt16 r_sel;
            // Without smaCfg there is nowhere to keep the speaker fields, so the MAC goes to
            // DetSpecifyEqtInfo and nothing in this report is applied.
            if (tinfo.smaCfg == null)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }
            // Header bytes 0 to 20, including the kind byte at 11 and the mask at 19 and 20, must
            // all exist before any of them is read. A null or shorter buffer ends the update.
            if (!HasReportBytes(rbuf, 0, 21))
            {
                return;
            }
            // The type label is refreshed only when the kind byte changes. EqtExType is stored
            // before the switch, so an unrecognised kind ends this update, but a later report with
            // the same byte skips this block and is parsed as usual.
            if (tinfo.EqtExType != rbuf[11])
            {
                tinfo.EqtExType = rbuf[11];
                // Each of the three recognised kinds takes its label from application settings.
                switch ((eSysEqtType)rbuf[11])
                {
                    case eSysEqtType.TYPE_SYSTEM_SERVER:
                        tinfo.StrEqtType = SelmeTro.Properties.Settings.Default.strEqtCellingsp;
                        break;
                    case eSysEqtType.TYPE_SYSTEM_SERVER01:
                        tinfo.StrEqtType = SelmeTro.Properties.Settings.Default.strEqtwhsp;
                        break;
                    case eSysEqtType.TYPE_SYSTEM_SERVER02:
                        tinfo.StrEqtType = SelmeTro.Properties.Settings.Default.strEqtHormsp;
                        break;
                    default:
                        return;
                }
            }

            // Section mask, low byte first: bytes 0x03,0x00 give 0x0003, so the bit 0 and bit 1
            // sections both follow.
            r_sel = (UInt16)(rbuf[19] | (rbuf[20] << 8));
            // The bit 0 section is one byte that this layout does not decode. It is only stepped
            // over so that later offsets stay aligned.
            if ((r_sel & (1 << 0)) > 0)
            {
                r_index++;
            }
            // Bit 1 is 62 bytes: the 20-byte address block, the 12-byte name, ten one-byte
            // settings where the channel byte spans 8, then a 13-byte trigger record.
            if ((r_sel & (1 << 1)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 62))
                {
                    return;
                }
                // sGetEqtIpAdr is handed the address block at r_index, and the cursor then moves
                // past its 20 bytes.
                sGetEqtIpAdr(tinfo, rbuf, r_index);
                r_index += 20;
                // The name is a fixed 12-byte field padded with NULs. Splitting on the default
                // char keeps the text before the first NUL, so "Hall" followed by eight zero bytes
                // yields "Hall".
                string[] sArray = Encoding.Default.GetString(rbuf, r_index, 12).Split(new char[1]);
                if ((tinfo.EqtName == null)
                    || (sArray[0] != tinfo.EqtName))
                {
                    tinfo.EqtName = sArray[0];
                }
                r_index += 12;

                // From here on, each field is written only when it differs from the stored value,
                // so an unchanged report leaves the properties as they are.
                if (tinfo.EqtLifeTime != rbuf[r_index])
                {
                    tinfo.EqtLifeTime = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgServerSel != rbuf[r_index])
                {
                    tinfo.CfgServerSel = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgDHCPCtl != rbuf[r_index])
                {
                    tinfo.CfgDHCPCtl = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgDHCPSave != rbuf[r_index])
                {
                    tinfo.CfgDHCPSave = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqtVolume != rbuf[r_index])
                {
                    tinfo.EqtVolume = rbuf[r_index];
                }
                r_index++;

                if (tinfo.smaCfg.Bass_vol != rbuf[r_index])
                {
                    tinfo.smaCfg.Bass_vol = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqBassf != rbuf[r_index])
                {
                    tinfo.EqBassf = rbuf[r_index];
                }
                r_index++;

                // Treble is read as a signed byte, so 0xFE becomes -2. Bass just above is kept as
                // the raw unsigned byte.
                if (tinfo.smaCfg.Treb_vol != (sbyte)rbuf[r_index])
                {
                    tinfo.smaCfg.Treb_vol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqTrebf != rbuf[r_index])
                {
                    tinfo.EqTrebf = rbuf[r_index];
                }
                r_index++;

                // Channel values above 2 are reset to 0. The channel byte is followed by 7 bytes
                // that are not read, so the cursor advances 8.
                if (tinfo.CfgChSel != rbuf[r_index])
                {
                    tinfo.CfgChSel = rbuf[r_index];
                    if (tinfo.CfgChSel > 2)
                    {
                        tinfo.CfgChSel = 0;
                    }
                }
                r_index += 8;

                if (tinfo.trgCfg[0].TrgMode != rbuf[r_index])
                {
                    tinfo.trgCfg[0].TrgMode = rbuf[r_index];
                }
                r_index++;

                // The delay is a little-endian 16-bit value capped at 300. For example, 0x2C,0x01
                // gives 300 and is kept, while 0x2D,0x01 gives 301 and is stored as 300.
                if (tinfo.trgCfg[0].DelayTime != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
                {
                    tinfo.trgCfg[0].DelayTime = rbuf[r_index] | (rbuf[r_index + 1] << 8);
                    if (tinfo.trgCfg[0].DelayTime > 300)
                    {
                        tinfo.trgCfg[0].DelayTime = 300;
                    }
                }
                r_index += 2;

                // In this layout, message types above 1 are stored as 1.
                if (tinfo.trgCfg[0].MsgType != rbuf[r_index])
                {
                    tinfo.trgCfg[0].MsgType = rbuf[r_index];
                    if (tinfo.trgCfg[0].MsgType > 1)
                    {
                        tinfo.trgCfg[0].MsgType = 1;
                    }
                }
                r_index++;

                // Play modes above 4 fall back to 0.
                if (tinfo.trgCfg[0].PlayMode != rbuf[r_index])
                {
                    tinfo.trgCfg[0].PlayMode = rbuf[r_index];
                    if (tinfo.trgCfg[0].PlayMode > 4)
                    {
                        tinfo.trgCfg[0].PlayMode = 0;
                    }
                }
                r_index++;

                if (tinfo.trgCfg[0].Vol != rbuf[r_index])
                {
                    tinfo.trgCfg[0].Vol = rbuf[r_index];
                }
                r_index++;
                IPAddress newip = IPAddress.Parse(rbuf[r_index] + "." + rbuf[r_index + 1] + "."
                    + rbuf[r_index + 2] + "." + rbuf[r_index + 3]);
                if (tinfo.trgCfg[0].GrpIP != newip)
                {
                    tinfo.trgCfg[0].GrpIP = newip;
                }
                r_index += 4;
                // Group port, low byte first: 0x88,0x13 gives 5000.
                if (tinfo.trgCfg[0].GrpPort != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
                {
                    tinfo.trgCfg[0].GrpPort = rbuf[r_index] | (rbuf[r_index + 1] << 8);
                }
                r_index += 2;
                if (tinfo.trgCfg[0].NetAudioPri != rbuf[r_index])
                {
                    tinfo.trgCfg[0].NetAudioPri = rbuf[r_index];
                }
                r_index += 1;

                // The trigger record is tagged with the owning terminal's MAC before the one-time
                // lookup below reads it.
                if (tinfo.trgCfg[0].strMac != tinfo.EqtMac)
                {
                    tinfo.trgCfg[0].strMac = tinfo.EqtMac;
                }
                // The first time this record is filled, XmlOperation.GetSpecifyTrgInfo is called
                // for trigger number 1 and its TuneList is passed to ParseAudioFile on the view's
                // dispatcher. Dispatcher.Invoke waits for the delegate, and alreadyUpFlag is set
                // inside it so later reports skip the lookup.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send,
                     (ThreadStart)delegate()
                     {
                         XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                         CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                         tinfo.trgCfg[0].alreadyUpFlag = true;
                     });
                }
            }
            // The 14-byte version block goes to GetVerAndEqtID. If it is missing, the update ends
            // here, with the earlier sections already applied.
            if (!HasReportBytes(rbuf, r_index, 14))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, r_index);
            r_index += 14;

            // The 8-byte monitor block is optional: monitor id 2, monitor config 1, source id 2,
            // user group 1 and mic group 2. A report that ends right after the version block is
            // still handled.
            if (rbuf.Count() >= r_index + 8)
            {
                // Monitored terminal id, low byte first.
                r_sel = (UInt16)(rbuf[r_index] | (rbuf[r_index + 1] << 8));
                if (tinfo.MonitorEqtId != r_sel)
                {
                    tinfo.MonitorEqtId = r_sel;
                }
                r_index += 2;

                // The state text changes only when the monitor config changes to a nonzero value.
                // WorkState bit 1 then picks the active text over the normal one. A change to zero
                // leaves EqtStateStr as it was.
                if (tinfo.smaCfg.MonitrolCfg != rbuf[r_index])
                {
                    tinfo.smaCfg.MonitrolCfg = rbuf[r_index];
                    if (tinfo.smaCfg.MonitrolCfg > 0)
                    {
                        if ((tinfo.WorkState & (1 << 1)) > 0)
                        {
                            tinfo.EqtStateStr = SelmeTro.Properties.Settings.Default.strMonitroActive;
                        }
                        else
                        {
                            tinfo.EqtStateStr = SelmeTro.Properties.Settings.Default.strMonitroNormal;
                        }
                    }
                }
                r_index++;

                // Source terminal id, two bytes, low byte first.
                r_sel = (UInt16)(rbuf[r_index] | (rbuf[r_index + 1] << 8));
                if (tinfo.smaCfg.SrcMonitrolEqtId != r_sel)
                {
                    tinfo.smaCfg.SrcMonitrolEqtId = r_sel;
                }
                r_index += 2;

                if (tinfo.UserGrpId != rbuf[r_index])
                {
                    tinfo.UserGrpId = rbuf[r_index];
                }
                r_index++;

                // MicGrpId is 16 bits wide, low byte first, for example 0x01,0x02 gives 513.
                if (tinfo.MicGrpId != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
                {
                    tinfo.MicGrpId = rbuf[r_index] | (rbuf[r_index + 1] << 8);
                }
            }
        }

        /// <summary>
        /// Decodes the wall-mounted layout. Each section from bit 0 to bit 5 has its own length
        /// check, so any mix of sections can be present and parsing stops at the first one that is
        /// cut short.
        /// </summary>
        private void UpdateWallHangingTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            int r_index = 21;
            UInt16 r_sel;
            if (tinfo.wallCfg == null)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }
            if (!HasReportBytes(rbuf, 0, 21))
            {
                return;
            }
            // Section mask from bytes 19 and 20, low byte first.
            r_sel = (UInt16)(rbuf[19] | (rbuf[20] << 8));
            if ((r_sel & (1 << 0)) > 0)
            {
                // Bit 0 does not read the report byte. The audio-source label comes from bits 5 to
                // 8 of the stored WorkState. For example, WorkState 0x40 gives (0x40>>5)&0x0F = 2,
                // the line label, and codes 5 and above get the fallback label; the report byte is
                // still stepped over.
                switch ((tinfo.WorkState >> 5) & 0x0F)
                {
                    case 0x0:
                        // The `as string` cast yields null if the resource found under the key is
                        // not a string.
                        tinfo.StrWorkAudio
                        = this.FindResource("cfg_eqt_audio_st_idle") as string;
                        break;
                    case 0x1:
                        tinfo.StrWorkAudio
                        = this.FindResource("eqt_cfg_eqt_audio_mic") as string;
                        break;
                    case 0x2:
                        tinfo.StrWorkAudio
                        = this.FindResource("eqt_cfg_eqt_audio_line") as string;
                        break;
                    case 0x3:
                        tinfo.StrWorkAudio
                        = this.FindResource("hang_cfg_eqt_audio_bule") as string;
                        break;
                    case 0x04:
                        tinfo.StrWorkAudio
                        = this.FindResource("hang_cfg_eqt_audio_force100") as string;
                        break;
                    default:
                        tinfo.StrWorkAudio
                        = this.FindResource("cfg_eqt_audio_n") as string;
                        break;
                }
                r_index++;
            }
            // In this layout, bit 1 is only the 20-byte address block, not the whole configuration
            // as in the speaker layout.
            if ((r_sel & (1 << 1)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 20))
                {
                    return;
                }
                sGetEqtIpAdr(tinfo, rbuf, r_index);
                r_index += 20;
            }
            // Bit 2 is the 12-byte NUL-padded name, cut at the first NUL as in the other layouts.
            if ((r_sel & (1 << 2)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 12))
                {
                    return;
                }
                string[] sArray = Encoding.Default.GetString(rbuf, r_index, 12).Split(new char[1]);
                if ((tinfo.EqtName == null)
                    || (sArray[0] != tinfo.EqtName))
                {
                    tinfo.EqtName = sArray[0];
                }
                r_index += 12;
            }
            // Bit 3 is five one-byte network settings; the last one is the local network priority
            // kept on wallCfg.
            if ((r_sel & (1 << 3)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 5))
                {
                    return;
                }
                if (tinfo.EqtLifeTime != rbuf[r_index])
                {
                    tinfo.EqtLifeTime = rbuf[r_index];
                }
                r_index++;
                if (tinfo.CfgServerSel != rbuf[r_index])
                {
                    tinfo.CfgServerSel = rbuf[r_index];
                }
                r_index++;
                if (tinfo.CfgDHCPCtl != rbuf[r_index])
                {
                    tinfo.CfgDHCPCtl = rbuf[r_index];
                }
                r_index++;
                if (tinfo.CfgDHCPSave != rbuf[r_index])
                {
                    tinfo.CfgDHCPSave = rbuf[r_index];
                }
                r_index++;
                if (tinfo.wallCfg.CfgNetLoaclPri != rbuf[r_index])
                {
                    tinfo.wallCfg.CfgNetLoaclPri = rbuf[r_index];
                }
                r_index++;
            }
            // Bit 4 is 18 one-byte audio settings: four bass and four treble levels, bass and
            // treble frequencies, volume, three delays, three priorities and the channel. The
            // levels are signed except the first bass level.
            if ((r_sel & (1 << 4)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 18))
                {
                    return;
                }
                if (tinfo.wallCfg.Bass_nvol != rbuf[r_index])
                {
                    tinfo.wallCfg.Bass_nvol = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Bass_mvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Bass_mvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Bass_lvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Bass_lvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Bass_bvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Bass_bvol = (sbyte)rbuf[r_index];
                }
                r_index++;


                if (tinfo.wallCfg.Treb_nvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Treb_nvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Treb_mvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Treb_mvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Treb_lvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Treb_lvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Treb_bvol != (sbyte)rbuf[r_index])
                {
                    tinfo.wallCfg.Treb_bvol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqBassf != rbuf[r_index])
                {
                    tinfo.EqBassf = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqTrebf != rbuf[r_index])
                {
                    tinfo.EqTrebf = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqtVolume != rbuf[r_index])
                {
                    tinfo.EqtVolume = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Mic_delay != rbuf[r_index])
                {
                    tinfo.wallCfg.Mic_delay = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.Line_delay != rbuf[r_index])
                {
                    tinfo.wallCfg.Line_delay = rbuf[r_index];
                }
                r_index++;
                if (tinfo.wallCfg.Bule_delay != rbuf[r_index])
                {
                    tinfo.wallCfg.Bule_delay = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.MicPri != rbuf[r_index])
                {
                    tinfo.wallCfg.MicPri = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.LinePri != rbuf[r_index])
                {
                    tinfo.wallCfg.LinePri = rbuf[r_index];
                }
                r_index++;

                if (tinfo.wallCfg.BulePri != rbuf[r_index])
                {
                    tinfo.wallCfg.BulePri = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgChSel != rbuf[r_index])
                {
                    tinfo.CfgChSel = rbuf[r_index];
                }
                r_index++;
            }
            // Bit 5 is one 13-byte trigger record. Unlike the other sections, its fields are
            // written without comparing first, and post-increments move the cursor as each byte is
            // taken.
            if ((r_sel & (1 << 5)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 13))
                {
                    return;
                }
                tinfo.trgCfg[0].TrgMode = rbuf[r_index++];
                // Delay, low byte first, capped at 300.
                tinfo.trgCfg[0].DelayTime = rbuf[r_index] | (rbuf[r_index + 1] << 8);
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }
                r_index += 2;

                // In this layout, message types above 5 are replaced by 1.
                tinfo.trgCfg[0].MsgType = rbuf[r_index++];
                if (tinfo.trgCfg[0].MsgType > 5)
                {
                    tinfo.trgCfg[0].MsgType = 1;
                }

                // Play modes above 4 fall back to 0.
                tinfo.trgCfg[0].PlayMode = rbuf[r_index++];
                if (tinfo.trgCfg[0].PlayMode > 4)
                {
                    tinfo.trgCfg[0].PlayMode = 0;
                }

                tinfo.trgCfg[0].Vol = rbuf[r_index++];

                // C# evaluates operands left to right, so the four post-increments take the octets
                // in order and leave r_index 4 bytes further on.
                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[r_index++] + "." + rbuf[r_index++] + "."
                    + rbuf[r_index++] + "." + rbuf[r_index++]);
                // The same ordering applies here: the first post-increment reads the low byte and
                // the second the high byte.
                tinfo.trgCfg[0].GrpPort = rbuf[r_index++] | (rbuf[r_index++] << 8);

                tinfo.trgCfg[0].NetAudioPri = rbuf[r_index++];
                tinfo.trgCfg[0].strMac = tinfo.EqtMac;
                // One-time lookup for trigger number 1 on the dispatcher. alreadyUpFlag stops it
                // from running again on later reports.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send,
                     (ThreadStart)delegate()
                     {
                         XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                         CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                         tinfo.trgCfg[0].alreadyUpFlag = true;
                     });
                }
            }
            // The closing block is 19 bytes here: 14 for GetVerAndEqtID, a 2-byte monitor id, a
            // user group byte and a 2-byte mic group.
            if (!HasReportBytes(rbuf, r_index, 19))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, r_index);
            r_index += 14;

            // MonitorEqtId is assigned on every complete report, with no comparison first.
            r_sel = (UInt16)(rbuf[r_index] | (rbuf[r_index + 1] << 8));
            tinfo.MonitorEqtId = r_sel;
            r_index += 2;

            if (tinfo.UserGrpId != rbuf[r_index])
            {
                tinfo.UserGrpId = rbuf[r_index];
            }
            r_index++;
            // Mic group id, two bytes, low byte first.
            if (tinfo.MicGrpId != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[r_index] | (rbuf[r_index + 1] << 8);
            }
        }

        /// <summary>
        /// Decodes the intercom panel layout. Its bit 3 section carries an RTP endpoint and two
        /// destination terminal ids.
        /// </summary>
        private void UpdateIntercomPanelTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            int r_index = 21;
            UInt16 r_sel;
            if (tinfo.panelCfg == null)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }
            if (!HasReportBytes(rbuf, 0, 21))
            {
                return;
            }
            r_sel = (UInt16)(rbuf[19] | (rbuf[20] << 8));
            // A set bit 0 means one byte that is stepped over and not decoded.
            if ((r_sel & (1 << 0)) > 0)
            {
                r_index++;
            }
            // Bit 1 is 24 bytes: three one-byte network settings, the 20-byte address block, then
            // the lifetime byte.
            if ((r_sel & (1 << 1)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 24))
                {
                    return;
                }
                if (tinfo.CfgServerSel != rbuf[r_index])
                {
                    tinfo.CfgServerSel = rbuf[r_index];
                }
                r_index++;
                if (tinfo.CfgDHCPCtl != rbuf[r_index])
                {
                    tinfo.CfgDHCPCtl = rbuf[r_index];
                }
                r_index++;
                if (tinfo.CfgDHCPSave != rbuf[r_index])
                {
                    tinfo.CfgDHCPSave = rbuf[r_index];
                }
                r_index++;

                sGetEqtIpAdr(tinfo, rbuf, r_index);
                r_index += 20;

                if (tinfo.EqtLifeTime != rbuf[r_index])
                {
                    tinfo.EqtLifeTime = rbuf[r_index];
                }
                r_index++;

            }
            // Bit 2 is the 12-byte name, cut at the first NUL.
            if ((r_sel & (1 << 2)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 12))
                {
                    return;
                }
                string[] sArray = Encoding.Default.GetString(rbuf, r_index, 12).Split(new char[1]);
                if ((tinfo.EqtName == null)
                    || (sArray[0] != tinfo.EqtName))
                {
                    tinfo.EqtName = sArray[0];
                }
                r_index += 12;

            }
            // Bit 3 is 11 bytes: RTP address 4, RTP port 2, emergency destination id 2, custom key
            // mode 1 and business destination id 2.
            if ((r_sel & (1 << 3)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 11))
                {
                    return;
                }
                string sIp;
                sIp = rbuf[r_index] + "." + rbuf[r_index + 1] + "."
                    + rbuf[r_index + 2] + "." + rbuf[r_index + 3];
                // The RTP address is compared as text, so an identical address in a new report
                // keeps the stored IPAddress object. A null value means none has been stored yet.
                if ((tinfo.panelCfg.RtpIp == null)
                    || (sIp != tinfo.panelCfg.RtpIp.ToString()))
                {
                    tinfo.panelCfg.RtpIp = IPAddress.Parse(sIp);
                }
                r_index += 4;

                // Port, low byte first. The cast to UInt16 loses nothing, since two bytes span 0
                // to 65535.
                if ((rbuf[r_index] | (rbuf[r_index + 1] << 8)) != tinfo.panelCfg.RtpPort)
                {
                    tinfo.panelCfg.RtpPort = (UInt16)(rbuf[r_index]
                        | (rbuf[r_index + 1] << 8));
                }
                r_index += 2;

                if ((rbuf[r_index] | (rbuf[r_index + 1] << 8)) != tinfo.panelCfg.EmcDestEqtId)
                {
                    tinfo.panelCfg.EmcDestEqtId = rbuf[r_index]
                        | (rbuf[r_index + 1] << 8);
                }
                r_index += 2;

                if (tinfo.panelCfg.CustomKeyWorkMode != rbuf[r_index])
                {
                    tinfo.panelCfg.CustomKeyWorkMode = rbuf[r_index];
                }
                r_index++;


                if ((rbuf[r_index] | (rbuf[r_index + 1] << 8)) != tinfo.panelCfg.BusinessDestEqtId)
                {
                    tinfo.panelCfg.BusinessDestEqtId = rbuf[r_index]
                        | (rbuf[r_index + 1] << 8);
                }
                r_index += 2;
            }
            // Bit 4 is eight one-byte audio settings. Only treble is read as a signed byte; the
            // call gains and volume stay unsigned.
            if ((r_sel & (1 << 4)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 8))
                {
                    return;
                }
                if (tinfo.panelCfg.Bass_vol != rbuf[r_index])
                {
                    tinfo.panelCfg.Bass_vol = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqBassf != rbuf[r_index])
                {
                    tinfo.EqBassf = rbuf[r_index];
                }
                r_index++;

                if (tinfo.panelCfg.Treb_vol != (sbyte)rbuf[r_index])
                {
                    tinfo.panelCfg.Treb_vol = (sbyte)rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqTrebf != rbuf[r_index])
                {
                    tinfo.EqTrebf = rbuf[r_index];
                }
                r_index++;

                if (tinfo.panelCfg.CallPagingOrMicGain != rbuf[r_index])
                {
                    tinfo.panelCfg.CallPagingOrMicGain = rbuf[r_index];
                }
                r_index++;

                if (tinfo.panelCfg.CallSpGain != rbuf[r_index])
                {
                    tinfo.panelCfg.CallSpGain = rbuf[r_index];
                }
                r_index++;

                if (tinfo.EqtVolume != rbuf[r_index])
                {
                    tinfo.EqtVolume = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgChSel != rbuf[r_index])
                {
                    tinfo.CfgChSel = rbuf[r_index];
                }
                r_index++;
            }
            // 呼核终端的一键事务发送
            if ((r_sel & (1 << 5)) > 0)
            {
                // The trigger record has the same 13-byte layout as the wall-mounted one, with
                // fields written in order without comparing first.
                if (!HasReportBytes(rbuf, r_index, 13))
                {
                    return;
                }
                tinfo.trgCfg[0].TrgMode = rbuf[r_index++];
                tinfo.trgCfg[0].DelayTime = rbuf[r_index] | (rbuf[r_index + 1] << 8);
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }
                r_index += 2;

                tinfo.trgCfg[0].MsgType = rbuf[r_index++];
                // As in the wall-mounted layout, message types above 5 become 1.
                if (tinfo.trgCfg[0].MsgType > 5)
                {
                    tinfo.trgCfg[0].MsgType = 1;
                }

                tinfo.trgCfg[0].PlayMode = rbuf[r_index++];
                if (tinfo.trgCfg[0].PlayMode > 4)
                {
                    tinfo.trgCfg[0].PlayMode = 0;
                }

                tinfo.trgCfg[0].Vol = rbuf[r_index++];

                // Left-to-right evaluation makes the post-increments read the four octets in
                // order.
                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[r_index++] + "." + rbuf[r_index++] + "."
                    + rbuf[r_index++] + "." + rbuf[r_index++]);
                tinfo.trgCfg[0].GrpPort = rbuf[r_index++] | (rbuf[r_index++] << 8);

                tinfo.trgCfg[0].NetAudioPri = rbuf[r_index++];
                tinfo.trgCfg[0].strMac = tinfo.EqtMac;

                // One-time lookup for trigger number 1, guarded by alreadyUpFlag as in the other
                // layouts.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send,
                     (ThreadStart)delegate()
                     {
                         XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                         CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                         tinfo.trgCfg[0].alreadyUpFlag = true;
                     });
                }
            }
            // The closing block is 17 bytes here: 14 for GetVerAndEqtID, a user group byte and a
            // 2-byte mic group. This layout has no monitor id.
            if (!HasReportBytes(rbuf, r_index, 17))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, r_index);
            r_index += 14;

            if (tinfo.UserGrpId != rbuf[r_index])
            {
                tinfo.UserGrpId = rbuf[r_index];
            }
            r_index++;

            if (tinfo.MicGrpId != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[r_index] | (rbuf[r_index + 1] << 8);
            }
        }

        /// <summary>
        /// Decodes the fire alarm interface layout. Its trigger section holds one 13-byte record
        /// per channel, and the channel count comes from faCfg.
        /// </summary>
        private void UpdateFireAlarmInterface(CTerminalInfo tinfo, byte[] rbuf)
        {
            int r_index = 21;
            UInt16 r_sel;
            if (tinfo.faCfg == null)
            {
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }
            if (!HasReportBytes(rbuf, 0, 21))
            {
                return;
            }

            r_sel = (UInt16)(rbuf[19] | (rbuf[20] << 8));
            if ((r_sel & (1 << 0)) > 0)
            {
                r_index++;
            }
            // Bit 1 is the one-byte channel count, capped at 32.
            if ((r_sel & (1 << 1)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 1))
                {
                    return;
                }
                if (tinfo.faCfg.fireChCtn != rbuf[r_index])
                {
                    tinfo.faCfg.fireChCtn = rbuf[r_index];
                    if (tinfo.faCfg.fireChCtn > 32)
                    {
                        tinfo.faCfg.fireChCtn = 32;
                    }
                    // The status image list is padded with strTrgNormal entries until there is one
                    // per channel. It only grows: going from 2 to 4 channels adds two entries, and
                    // a later drop back to 2 leaves all four.
                    while (tinfo.faCfg.strFireChSt.Count < tinfo.faCfg.fireChCtn)
                    {
                        CImgPatch img = new CImgPatch();
                        img.StrImgPath = SelmeTro.Properties.Settings.Default.strTrgNormal;
                        tinfo.faCfg.strFireChSt.Add(img);
                    }
                }
                r_index++;
            }

            // Bit 2 is 36 bytes: the 20-byte address block, the 12-byte name, then lifetime,
            // server selection and two DHCP bytes.
            if ((r_sel & (1 << 2)) > 0)
            {
                if (!HasReportBytes(rbuf, r_index, 36))
                {
                    return;
                }
                sGetEqtIpAdr(tinfo, rbuf, r_index);
                r_index += 20;
                string[] sArray = Encoding.Default.GetString(rbuf, r_index, 12).Split(new char[1]);
                if ((tinfo.EqtName == null)
                    || (sArray[0] != tinfo.EqtName))
                {
                    tinfo.EqtName = sArray[0];
                }
                r_index += 12;

                if (tinfo.EqtLifeTime != rbuf[r_index])
                {
                    tinfo.EqtLifeTime = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgServerSel != rbuf[r_index])
                {
                    tinfo.CfgServerSel = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgDHCPCtl != rbuf[r_index])
                {
                    tinfo.CfgDHCPCtl = rbuf[r_index];
                }
                r_index++;

                if (tinfo.CfgDHCPSave != rbuf[r_index])
                {
                    tinfo.CfgDHCPSave = rbuf[r_index];
                }
                r_index++;
            }
            // Bit 3 uses the channel count stored on faCfg. That count comes from an earlier
            // report when bit 1 is absent from this one. With a count of 0, this section is empty
            // and consumes nothing.
            if ((r_sel & (1 << 3)) > 0)
            {
                int fireChCtn = (int)tinfo.faCfg.fireChCtn;
                if (!HasReportBytes(rbuf, r_index, 13 * fireChCtn))
                {
                    return;
                }
                // Only as many records as there are trigger entries are decoded, and the rest are
                // skipped. With 4 channels and 2 entries, 26 bytes are parsed and 26 skipped, so
                // the closing block stays aligned.
                int chCtn = Math.Min(fireChCtn, tinfo.trgCfg.Count());
                for (int tmp = 0; tmp < chCtn; tmp++)
                {
                    tinfo.trgCfg[tmp].TrgMode = rbuf[r_index++];
                    // The two post-increments read the low byte and then the high byte, so
                    // 0x0A,0x00 gives 10. Values above 300 are capped.
                    tinfo.trgCfg[tmp].DelayTime = rbuf[r_index++] | (rbuf[r_index++] << 8);
                    if (tinfo.trgCfg[tmp].DelayTime > 300)
                    {
                        tinfo.trgCfg[tmp].DelayTime = 300;
                    }

                    // For fire channels, message types above 1 are stored as 1.
                    tinfo.trgCfg[tmp].MsgType = rbuf[r_index++];
                    if (tinfo.trgCfg[tmp].MsgType > 1)
                    {
                        tinfo.trgCfg[tmp].MsgType = 1;
                    }

                    tinfo.trgCfg[tmp].PlayMode = rbuf[r_index++];
                    if (tinfo.trgCfg[tmp].PlayMode > 4)
                    {
                        tinfo.trgCfg[tmp].PlayMode = 0;
                    }

                    tinfo.trgCfg[tmp].Vol = rbuf[r_index++];

                    // Left-to-right evaluation takes the four group octets in order, then the port
                    // low byte first.
                    tinfo.trgCfg[tmp].GrpIP = IPAddress.Parse(rbuf[r_index++] + "." + rbuf[r_index++] + "."
                        + rbuf[r_index++] + "." + rbuf[r_index++]);
                    tinfo.trgCfg[tmp].GrpPort = rbuf[r_index++] | (rbuf[r_index++] << 8);

                    tinfo.trgCfg[tmp].NetAudioPri = rbuf[r_index++];
                    // Relay state follows bit 4 of the trigger mode: 0x10 or 0x13 gives true, and
                    // 0x03 gives false.
                    tinfo.trgCfg[tmp].RelayOutSt = ((tinfo.trgCfg[tmp].TrgMode
                        & (1 << 4)) > 0) ? 
                        true : false;
                    tinfo.trgCfg[tmp].strMac = tinfo.EqtMac;

                    // Dispatcher.Invoke runs the delegate synchronously, so the captured loop
                    // variable tmp still holds this channel's index. Trigger numbers passed to
                    // GetSpecifyTrgInfo start at 1, so channel 0 is passed as 1.
                    if (!tinfo.trgCfg[tmp].alreadyUpFlag)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Send,
                        (ThreadStart)delegate()
                        {
                            XmlOperation.GetSpecifyTrgInfo((byte)(tmp + 1), ref tinfo);
                            CommFunction.ParseAudioFile(tinfo.trgCfg[tmp].TuneList, 0);
                            tinfo.trgCfg[tmp].alreadyUpFlag = true;
                        });
                    }
                }
                r_index += 13 * (fireChCtn - chCtn);
            }
            // Closing block of 17 bytes: 14 for GetVerAndEqtID, a user group byte and a 2-byte mic
            // group.
            if (!HasReportBytes(rbuf, r_index, 17))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, r_index);
            r_index += 14;

            if (tinfo.UserGrpId != rbuf[r_index])
            {
                tinfo.UserGrpId = rbuf[r_index];
            }
            r_index++;

            if (tinfo.MicGrpId != (rbuf[r_index] | (rbuf[r_index + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[r_index] | (rbuf[r_index + 1] << 8);
            }
        }

        /// <summary>
        /// Returns whether count bytes are available from offset onward. A null buffer, a negative
        /// offset or a negative count gives false, and an offset past the end makes Length - offset
        /// negative, which fails for any count. The subtraction form avoids the int overflow that
        /// offset + count could reach. For example, with Length 40 and offset 21, a count of 19
        /// passes and 20 fails.
        /// </summary>
        private static bool HasReportBytes(byte[] rbuf, int offset, int count)
        {
            return rbuf != null && offset >= 0 && count >= 0
                && rbuf.Length - offset >= count;
        }
    }
}
