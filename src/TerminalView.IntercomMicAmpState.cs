/*
 * Decodes status packets from three kinds of terminal, those whose records carry internetMic,
 * rmMic or ampCfg data, into the CTerminalInfo record kept for each device. Each decoder reads a
 * 16-bit little-endian mask at bytes 19 and 20, then walks the optional blocks from offset 21 in
 * mask-bit order, moving a cursor j past each block that is present, so the if-blocks must stay in
 * packet order. PacketHasBytes guards each block, and a short packet ends the update early while
 * keeping the fields already written. Trigger-list additions and the one-time GetSpecifyTrgInfo
 * load run through the page's Dispatcher, while all other fields are written on whichever thread
 * calls the decoder. A fixed trailer with version/ID data and group IDs follows the optional
 * blocks.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelmeTro
{
    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalView : Page
    {
        /// <summary>
        /// Applies one status packet from a terminal whose record carries internetMic data. Mask
        /// bits 0x01 to 0x40 select, in order, the state byte, network/prompt settings, name,
        /// volume/tone, address data, lifetime and trigger config. The version/ID trailer and group
        /// IDs follow these blocks. Each field is assigned only when the received value differs
        /// from the stored one.
        /// </summary>
        private void UpdateIntercomTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            int i;
            // Optional blocks start right after the two mask bytes, so a packet with mask 0 has
            // its trailer at offset 21.
            int j = 21;

            // A record without internetMic data has nowhere to hold the prompt and volume fields
            // below, so the device entry is removed through DetSpecifyEqtInfo and the packet is
            // dropped.
            if (tinfo.internetMic == null)
            {
                //删除不支持的设备类型
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }

            // Without both mask bytes nothing can be decoded, and returning here leaves the record
            // untouched.
            if (!PacketHasBytes(rbuf, 19, 2))
            {
                return;
            }
            // Bytes 0x05, 0x00 give mask 0x0005, so only the state and name blocks are present and
            // every other block is skipped.
            i = rbuf[19] | (rbuf[20] << 8);
            if ((i & 0x01) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 1))
                {
                    return;
                }
                // Only bit 0x0010 is compared. When the received byte differs from WorkState on
                // that bit, one log line is written, chosen by the bit currently in WorkState:
                // eqt_sdonline if it is set, eqt_sdofflie if it is clear.
                if ((tinfo.WorkState & 0x0010) != (rbuf[j] & 0x0010))
                {
                    if ((tinfo.WorkState & 0x0010) > 0)
                    {
                        CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_sdonline") as string + " '.");
                    }
                    else
                    {
                        CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_sdofflie") as string + " '.");
                    }
                }
                // The state block is one byte and is consumed whether or not a line was logged.
                j++;
            }

            if ((i & 0x02) > 0)
            {
                // Four bytes in order: DHCP control, DHCP save, server selection and the prompt
                // configuration byte.
                if (!PacketHasBytes(rbuf, j, 4))
                {
                    return;
                }
                if (tinfo.CfgDHCPCtl != rbuf[j])
                {
                    tinfo.CfgDHCPCtl = rbuf[j];
                }
                j++;
                if (tinfo.CfgDHCPSave != rbuf[j])
                {
                    tinfo.CfgDHCPSave = rbuf[j];
                }
                j++;
                if (tinfo.CfgServerSel != rbuf[j])
                {
                    tinfo.CfgServerSel = rbuf[j];
                }
                j++;
                // The seven prompt flags are recomputed from PromptCfg only when that byte
                // changes, so they always match it. Bits 0x01 to 0x40 map in order to
                // PagingPromptPush, PagingPromptPickup, Calling, Called, CallNotAck, CallBusy and
                // CallingCanel. For example, 0x05 sets PagingPromptPush and Calling and clears the
                // other five.
                if (tinfo.internetMic.PromptCfg != rbuf[j])
                {
                    tinfo.internetMic.PromptCfg = rbuf[j];
                    if ((tinfo.internetMic.PromptCfg & 0x01) > 0)
                    {
                        tinfo.internetMic.PagingPromptPush = true;
                    }
                    else
                    {
                        tinfo.internetMic.PagingPromptPush = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x02) > 0)
                    {
                        tinfo.internetMic.PagingPromptPickup = true;
                    }
                    else
                    {
                        tinfo.internetMic.PagingPromptPickup = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x04) > 0)
                    {
                        tinfo.internetMic.Calling = true;
                    }
                    else
                    {
                        tinfo.internetMic.Calling = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x08) > 0)
                    {
                        tinfo.internetMic.Called = true;
                    }
                    else
                    {
                        tinfo.internetMic.Called = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x10) > 0)
                    {
                        tinfo.internetMic.CallNotAck = true;
                    }
                    else
                    {
                        tinfo.internetMic.CallNotAck = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x20) > 0)
                    {
                        tinfo.internetMic.CallBusy = true;
                    }
                    else
                    {
                        tinfo.internetMic.CallBusy = false;
                    }
                    if ((tinfo.internetMic.PromptCfg & 0x40) > 0)
                    {
                        tinfo.internetMic.CallingCanel = true;
                    }
                    else
                    {
                        tinfo.internetMic.CallingCanel = false;
                    }
                }
                j++;
            }

            if ((i & 0x04) > 0)
            {
                // The name is a fixed 12-byte field whether or not the text fills it.
                if (!PacketHasBytes(rbuf, j, 12))
                {
                    return;
                }
                // Decoded with the system default encoding. Split('\0') keeps the text before the
                // first NUL, and since Split always returns at least one element, sname[0] exists
                // even when the field holds no NUL.
                String[] sname = Encoding.Default.GetString(rbuf, j, 12).Split('\0');

                if (tinfo.EqtName == null || sname[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = sname[0];
                }

                j += 12;
            }

            if ((i & 0x08) > 0)
            {
                // Seven bytes in order: device volume, bass level, bass frequency, treble level,
                // treble frequency, call/paging mic volume and call speaker volume.
                if (!PacketHasBytes(rbuf, j, 7))
                {
                    return;
                }
                if (tinfo.EqtVolume != rbuf[j])
                {
                    tinfo.EqtVolume = rbuf[j];
                }
                j++;
                if (tinfo.internetMic.Bass_vol != rbuf[j])
                {
                    tinfo.internetMic.Bass_vol = rbuf[j];
                }
                j++;
                if (tinfo.EqBassf != rbuf[j])
                {
                    tinfo.EqBassf = rbuf[j];
                }
                j++;
                if (tinfo.internetMic.Treb_vol != rbuf[j])
                {
                    // The treble level is stored signed, so a received 0xFE becomes -2.
                    tinfo.internetMic.Treb_vol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.EqTrebf != rbuf[j])
                {
                    tinfo.EqTrebf = rbuf[j];
                }
                j++;
                if (tinfo.internetMic.CallOrPagingMicVolume != rbuf[j])
                {
                    tinfo.internetMic.CallOrPagingMicVolume = rbuf[j];
                }
                j++;
                if (tinfo.internetMic.CallSpVolume != rbuf[j])
                {
                    tinfo.internetMic.CallSpVolume = rbuf[j];
                }
                j++;
            }

            if ((i & 0x10) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 20))
                {
                    return;
                }
                // j is passed by value, so the helper cannot move the cursor; the 20 bytes are
                // skipped on the next line.
                sGetEqtIpAdr(tinfo, rbuf, j);
                j += 20;
            }

            if ((i & 0x20) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 1))
                {
                    return;
                }
                // The lifetime byte is stored exactly as received.
                if (tinfo.EqtLifeTime != rbuf[j])
                {
                    tinfo.EqtLifeTime = rbuf[j];
                }
                j++;
            }

            if ((i & 0x40) > 0)
            {
                // Fourteen bytes cover the fixed part: trigger mode 1, delay 2, message type 1,
                // play mode 1, volume 1, group IP 4, group port 2, network audio priority 1 and
                // the count of selected devices 1.
                if (!PacketHasBytes(rbuf, j, 14))
                {
                    return;
                }
                // Global tune parameters
                tinfo.trgCfg[0].TrgMode = rbuf[j++];
                // The operands of | are evaluated left to right, so the first j++ reads the low
                // byte and the second reads the high byte. Bytes 0x2C, 0x01 give 300.
                tinfo.trgCfg[0].DelayTime = (ushort)(rbuf[j++] | (rbuf[j++] << 8));
                // Delays above 300 are capped. Bytes 0xF4, 0x01 decode to 500 and are stored as
                // 300.
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }

                tinfo.trgCfg[0].MsgType = rbuf[j++];

                tinfo.trgCfg[0].PlayMode = rbuf[j++];

                tinfo.trgCfg[0].Vol = rbuf[j++];

                // The four bytes are joined with dots in packet order and parsed back into an
                // IPAddress. Each byte is 0 to 255, so the string always has a valid IPv4 form.
                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[j++] + "." + rbuf[j++] + "." + rbuf[j++] + "." + rbuf[j++]);
                // The port is little-endian, read in the same low-then-high order as the delay.
                tinfo.trgCfg[0].GrpPort = (ushort)(rbuf[j++] | (rbuf[j++] << 8));
                tinfo.trgCfg[0].NetAudioPri = rbuf[j++];

                tinfo.trgCfg[0].SelEqtIdQt = rbuf[j++];

                // The tune count byte follows SelEqtIdQt three-byte device entries; with
                // SelEqtIdQt 2 it sits at j + 6, and with 0 at j itself. Both that byte and the
                // tune indexes it counts are checked before either list is touched, so a truncated
                // list changes neither.
                int tuneQtOffset = j + tinfo.trgCfg[0].SelEqtIdQt * 3;
                if (!PacketHasBytes(rbuf, tuneQtOffset, 1) || !PacketHasBytes(rbuf, tuneQtOffset + 1, rbuf[tuneQtOffset]))
                {
                    return;
                }

                //塞入选中终端的ID和类型
                bool bEqtInArry;
                byte ntype;
                ushort eqtid;

                for (int k = 0; k < tinfo.trgCfg[0].SelEqtIdQt; k++)
                {
                    // Each entry is a little-endian 16-bit device ID followed by a type byte.
                    // Bytes 0x34, 0x12, 0x02 give ID 0x1234 of type 2.
                    eqtid = (ushort)(rbuf[j + (k * 3)] | (rbuf[j + 1 + (k * 3)] << 8));
                    ntype = rbuf[j + 2 + (k * 3)];
                    bEqtInArry = true;

                    // Duplicates are found by ID alone, so an ID already listed with another type
                    // is neither added again nor updated.
                    for (int m = 0; m < tinfo.trgCfg[0].EqtIdList.Count; m++)
                    {
                        if (tinfo.trgCfg[0].EqtIdList[m].EqtIndex == eqtid)
                        {
                            bEqtInArry = false;
                            break;
                        }
                    }
                    if (bEqtInArry)
                    {
                        CEqtIndex eqti = new CEqtIndex(eqtid, ntype);
                        // Invoke at Send priority runs the add synchronously on the Dispatcher's
                        // thread. The loop resumes only once the item is in the list, so later
                        // entries in the same packet see earlier ones in the duplicate check.
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            tinfo.trgCfg[0].EqtIdList.Add(eqti);
                        }));
                    }
                }
                // Moves the cursor past the device entries to the tune count byte validated above.
                j += tinfo.trgCfg[0].SelEqtIdQt * 3;

                //塞入选中音频文件
                tinfo.trgCfg[0].SelTuneIndexQt = rbuf[j++];
                // Each following byte is one tune index. Indexes already in TuenIndexList are
                // skipped, and this method only adds entries, never removes them.
                for (int k = 0; k < tinfo.trgCfg[0].SelTuneIndexQt; k++)
                {
                    bEqtInArry = true;
                    for (int m = 0; m < tinfo.trgCfg[0].TuenIndexList.Count; m++)
                    {
                        if (tinfo.trgCfg[0].TuenIndexList[m].TuneIndex == rbuf[j + k])
                        {
                            bEqtInArry = false;
                            break;
                        }
                    }

                    if (bEqtInArry)
                    {
                        CIntercomTuneIndex eqti = new CIntercomTuneIndex(rbuf[j + k]);
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            tinfo.trgCfg[0].TuenIndexList.Add(eqti);
                        }));
                    }
                }

                tinfo.trgCfg[0].strMac = tinfo.EqtMac;
                j += tinfo.trgCfg[0].SelTuneIndexQt;

                // alreadyUpFlag makes the load run once per record: the first trigger block loads
                // the stored trigger info and parses its tune list, and later packets only refresh
                // the fields above.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    // GetSpecifyTrgInfo receives tinfo by ref. Because the lambda captures tinfo,
                    // any object it assigns is the one the rest of this method writes to,
                    // including the flag set below.
                    Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                    {
                        //读取对应终端的触发码对应模式信息
                        XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                        CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                        //设置上线标志
                        tinfo.trgCfg[0].alreadyUpFlag = true;
                    }));
                }
            }

            // The trailer is read whatever the mask was. Its fourteen bytes go to GetVerAndEqtID,
            // which also gets j by value, so the cursor is advanced here.
            if (!PacketHasBytes(rbuf, j, 14))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, j);
            j += 14;

            // Three bytes: a one-byte user group ID and a little-endian 16-bit mic group ID.
            if (!PacketHasBytes(rbuf, j, 3))
            {
                return;
            }
            if (tinfo.UserGrpId != rbuf[j])
            {
                tinfo.UserGrpId = rbuf[j];
            }
            j++;
            // Bytes 0x10, 0x00 give mic group 16, and the value is written only when it differs.
            if (tinfo.MicGrpId != (rbuf[j] | (rbuf[j + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[j] | (rbuf[j + 1] << 8);
            }
        }

        /// <summary>
        /// Decodes the same layout in the same order as UpdateIntercomTerminalSt, for records
        /// carrying rmMic data instead. The only layout difference is the volume block, which is
        /// one byte longer.
        /// </summary>
        private void UpdateMicTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            int i;
            // As in the intercom decoder, optional blocks start right after the mask bytes.
            int j = 21;

            // A record without rmMic data cannot take the prompt and volume fields, so its device
            // entry is removed and the packet ignored.
            if (tinfo.rmMic == null)
            {
                //删除不支持的设备类型
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }

            if (!PacketHasBytes(rbuf, 19, 2))
            {
                return;
            }
            // The mask bits have the same meaning as in the intercom decoder.
            i = rbuf[19] | (rbuf[20] << 8);
            if ((i & 0x01) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 1))
                {
                    return;
                }
                // The same bit-0x0010 comparison and log choice as the intercom decoder, driven by
                // WorkState's current bit.
                if ((tinfo.WorkState & 0x0010) != (rbuf[j] & 0x0010))
                {
                    if ((tinfo.WorkState & 0x0010) > 0)
                    {
                        CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_sdonline") as string + " '.");
                    }
                    else
                    {
                        CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_sdofflie") as string + " '.");
                    }
                }
                j++;
            }
            if ((i & 0x02) > 0)
            {
                // Four bytes: DHCP control, DHCP save, server selection and prompt configuration.
                if (!PacketHasBytes(rbuf, j, 4))
                {
                    return;
                }
                if (tinfo.CfgDHCPCtl != rbuf[j])
                {
                    tinfo.CfgDHCPCtl = rbuf[j];
                }
                j++;
                if (tinfo.CfgDHCPSave != rbuf[j])
                {
                    tinfo.CfgDHCPSave = rbuf[j];
                }
                j++;
                if (tinfo.CfgServerSel != rbuf[j])
                {
                    tinfo.CfgServerSel = rbuf[j];
                }
                j++;
                // The prompt flags are recomputed only on a change, with the same bit order 0x01
                // to 0x40 as the intercom decoder.
                if (tinfo.rmMic.PromptCfg != rbuf[j])
                {
                    tinfo.rmMic.PromptCfg = rbuf[j];
                    if ((tinfo.rmMic.PromptCfg & 0x01) > 0)
                    {
                        tinfo.rmMic.PagingPromptPush = true;
                    }
                    else
                    {
                        tinfo.rmMic.PagingPromptPush = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x02) > 0)
                    {
                        tinfo.rmMic.PagingPromptPickup = true;
                    }
                    else
                    {
                        tinfo.rmMic.PagingPromptPickup = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x04) > 0)
                    {
                        tinfo.rmMic.Calling = true;
                    }
                    else
                    {
                        tinfo.rmMic.Calling = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x08) > 0)
                    {
                        tinfo.rmMic.Called = true;
                    }
                    else
                    {
                        tinfo.rmMic.Called = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x10) > 0)
                    {
                        tinfo.rmMic.CallNotAck = true;
                    }
                    else
                    {
                        tinfo.rmMic.CallNotAck = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x20) > 0)
                    {
                        tinfo.rmMic.CallBusy = true;
                    }
                    else
                    {
                        tinfo.rmMic.CallBusy = false;
                    }
                    if ((tinfo.rmMic.PromptCfg & 0x40) > 0)
                    {
                        tinfo.rmMic.CallingCanel = true;
                    }
                    else
                    {
                        tinfo.rmMic.CallingCanel = false;
                    }
                }
                j++;
            }

            if ((i & 0x04) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 12))
                {
                    return;
                }
                // Decodes the 12-byte name and keeps the text before the first NUL.
                String[] sname = Encoding.Default.GetString(rbuf, j, 12).Split('\0');

                if (tinfo.EqtName == null || sname[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = sname[0];
                }

                j += 12;
            }

            if ((i & 0x08) > 0)
            {
                // The mic volume block is 8 bytes, one more than the intercom's. No field holds
                // the eighth byte, so it is skipped.
                if (!PacketHasBytes(rbuf, j, 8))
                {
                    return;
                }
                if (tinfo.EqtVolume != rbuf[j])
                {
                    tinfo.EqtVolume = rbuf[j];
                }
                j++;
                if (tinfo.rmMic.Bass_vol != rbuf[j])
                {
                    tinfo.rmMic.Bass_vol = rbuf[j];
                }
                j++;
                if (tinfo.EqBassf != rbuf[j])
                {
                    tinfo.EqBassf = rbuf[j];
                }
                j++;
                if (tinfo.rmMic.Treb_vol != rbuf[j])
                {
                    // A signed treble level, so 0x80 is stored as -128.
                    tinfo.rmMic.Treb_vol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.EqTrebf != rbuf[j])
                {
                    tinfo.EqTrebf = rbuf[j];
                }
                j++;
                if (tinfo.rmMic.CallOrPagingMicVolume != rbuf[j])
                {
                    tinfo.rmMic.CallOrPagingMicVolume = rbuf[j];
                }
                j++;
                if (tinfo.rmMic.CallSpVolume != rbuf[j])
                {
                    tinfo.rmMic.CallSpVolume = rbuf[j];
                }
                j++;

                j++;
            }

            if ((i & 0x10) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 20))
                {
                    return;
                }
                // Twenty bytes of address data. The helper gets j by value, so the cursor is moved
                // on the next line.
                sGetEqtIpAdr(tinfo, rbuf, j);
                j += 20;
            }

            if ((i & 0x20) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 1))
                {
                    return;
                }
                if (tinfo.EqtLifeTime != rbuf[j])
                {
                    tinfo.EqtLifeTime = rbuf[j];
                }
                j++;
            }

            if ((i & 0x40) > 0)
            {
                // The same 14-byte fixed trigger part as the intercom decoder, ending with the
                // selected-device count.
                if (!PacketHasBytes(rbuf, j, 14))
                {
                    return;
                }
                // Global tune parameters
                tinfo.trgCfg[0].TrgMode = rbuf[j++];
                // The low byte is read first; delays above 300 are capped just below.
                tinfo.trgCfg[0].DelayTime = (ushort)(rbuf[j++] | (rbuf[j++] << 8));
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }

                tinfo.trgCfg[0].MsgType = rbuf[j++];

                tinfo.trgCfg[0].PlayMode = rbuf[j++];

                tinfo.trgCfg[0].Vol = rbuf[j++];

                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[j++] + "." + rbuf[j++] + "." + rbuf[j++] + "." + rbuf[j++]);
                tinfo.trgCfg[0].GrpPort = (ushort)(rbuf[j++] | (rbuf[j++] << 8));
                tinfo.trgCfg[0].NetAudioPri = rbuf[j++];

                tinfo.trgCfg[0].SelEqtIdQt = rbuf[j++];

                // Validates the tune count byte and its indexes before either list is modified, as
                // in the intercom decoder.
                int tuneQtOffset = j + tinfo.trgCfg[0].SelEqtIdQt * 3;
                if (!PacketHasBytes(rbuf, tuneQtOffset, 1) || !PacketHasBytes(rbuf, tuneQtOffset + 1, rbuf[tuneQtOffset]))
                {
                    return;
                }

                //塞入选中终端的ID和类型
                bool bEqtInArry;
                byte ntype;
                ushort eqtid;

                for (int k = 0; k < tinfo.trgCfg[0].SelEqtIdQt; k++)
                {
                    // A 16-bit little-endian device ID followed by a type byte, three bytes per
                    // entry.
                    eqtid = (ushort)(rbuf[j + (k * 3)] | (rbuf[j + 1 + (k * 3)] << 8));
                    ntype = rbuf[j + 2 + (k * 3)];
                    bEqtInArry = true;

                    // The duplicate check compares IDs only.
                    for (int m = 0; m < tinfo.trgCfg[0].EqtIdList.Count; m++)
                    {
                        if (tinfo.trgCfg[0].EqtIdList[m].EqtIndex == eqtid)
                        {
                            bEqtInArry = false;
                            break;
                        }
                    }
                    if (bEqtInArry)
                    {
                        CEqtIndex eqti = new CEqtIndex(eqtid, ntype);
                        // Runs the add synchronously on the Dispatcher's thread, so the next
                        // entry's duplicate check sees it.
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            tinfo.trgCfg[0].EqtIdList.Add(eqti);
                        }));
                    }
                }
                j += tinfo.trgCfg[0].SelEqtIdQt * 3;

                //塞入选中音频文件
                tinfo.trgCfg[0].SelTuneIndexQt = rbuf[j++];
                // Tune indexes not yet in TuenIndexList are appended, one byte each.
                for (int k = 0; k < tinfo.trgCfg[0].SelTuneIndexQt; k++)
                {
                    bEqtInArry = true;
                    for (int m = 0; m < tinfo.trgCfg[0].TuenIndexList.Count; m++)
                    {
                        if (tinfo.trgCfg[0].TuenIndexList[m].TuneIndex == rbuf[j + k])
                        {
                            bEqtInArry = false;
                            break;
                        }
                    }

                    if (bEqtInArry)
                    {
                        CIntercomTuneIndex eqti = new CIntercomTuneIndex(rbuf[j + k]);
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            tinfo.trgCfg[0].TuenIndexList.Add(eqti);
                        }));
                    }
                }

                tinfo.trgCfg[0].strMac = tinfo.EqtMac;
                j += tinfo.trgCfg[0].SelTuneIndexQt;
                // Loads stored trigger info and parses the tune list only on the first trigger
                // block for this record.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                    {
                        //设置音频文件数组
                        XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                        CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                        //设置上线标志
                        tinfo.trgCfg[0].alreadyUpFlag = true;
                    }));
                }
            }

            // The fixed 14-byte version/ID trailer, read whatever mask bits were set.
            if (!PacketHasBytes(rbuf, j, 14))
            {
                return;
            }
            GetVerAndEqtID(tinfo, rbuf, j);
            j += 14;

            // Three bytes: user group ID, then the 16-bit little-endian mic group ID.
            if (!PacketHasBytes(rbuf, j, 3))
            {
                return;
            }
            if (tinfo.UserGrpId != rbuf[j])
            {
                tinfo.UserGrpId = rbuf[j];
            }
            j++;
            if (tinfo.MicGrpId != (rbuf[j] | (rbuf[j + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[j] | (rbuf[j + 1] << 8);
            }
        }

        /// <summary>
        /// Decodes amplifier status with its own mask assignment. 0x0001 is work audio, 0x0002
        /// status, 0x0004 tone/delay/priority, 0x0008 address, 0x0010 name, 0x0020 lifetime, 0x0040
        /// network and detection settings, and 0x0080 trigger config without device or tune lists.
        /// Its trailer is 16 bytes and includes a monitor device ID.
        /// </summary>
        private void UpdateAmpTerminalSt(CTerminalInfo tinfo, byte[] rbuf)
        {
            int i;
            int j = 21;

            // A record without ampCfg data cannot hold the amplifier fields, so its device entry
            // is removed and the packet ignored.
            if (tinfo.ampCfg == null)
            {
                //删除不支持的设备类型
                DetSpecifyEqtInfo(tinfo.EqtMac);
                return;
            }

            if (!PacketHasBytes(rbuf, 19, 2))
            {
                return;
            }
            // This mask uses different bits for the same blocks than the mic decoders, so the two
            // layouts must not be mixed.
            i = rbuf[19] | (rbuf[20] << 8);

            // The audio text comes from bits 5 to 8 of the stored WorkState, not from the packet,
            // whose byte is only skipped. For example, WorkState 0x0060 gives (0x60 >> 5) & 0x0F =
            // 3 and so hang_cfg_eqt_audio_l01. Values 5 to 15 fall through to cfg_eqt_audio_n.
            if ((i & 0x0001) > 0)
            {
                int n;

                n = (tinfo.WorkState >> 5) & 0x0F;

                if (n == 0)
                {
                    // FindResource throws when a key is missing, unlike the TryFindResource calls
                    // used for log text elsewhere.
                    tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_st_idle") as string;
                }
                else if (n == 1)
                {
                    tinfo.StrWorkAudio = FindResource("amp_cfg_eqt_audio_p") as string;
                }
                else if (n == 2)
                {
                    tinfo.StrWorkAudio = FindResource("amp_cfg_eqt_audio_r") as string;
                }
                else if (n == 3)
                {
                    tinfo.StrWorkAudio = FindResource("hang_cfg_eqt_audio_l01") as string;
                }
                else if (n == 4)
                {
                    tinfo.StrWorkAudio = FindResource("hang_cfg_eqt_audio_l02") as string;
                }
                else
                {
                    tinfo.StrWorkAudio = FindResource("cfg_eqt_audio_n") as string;
                }
                // No length check comes before this skip. A packet that ends here fails the next
                // block's check or the trailer check instead.
                j++;
            }

            if ((i & 0x0002) > 0)
            {
                string sstr = null;

                // Six bytes: amplifier state, power state, zone state, temperature and a two-byte
                // power value.
                if (!PacketHasBytes(rbuf, j, 6))
                {
                    return;
                }
                // Each of the three state bytes writes a log line only when it changes. sstr
                // carries the localized state text into that line.
                if (tinfo.ampCfg.AmpSt != rbuf[j])
                {
                    tinfo.ampCfg.AmpSt = rbuf[j];
                    // Any nonzero AmpSt is taken as the fault state.
                    if (tinfo.ampCfg.AmpSt > 0)
                    {
                        //故障
                        tinfo.ampCfg.StrAmpSt = Properties.Settings.Default.strAmpStF;
                        sstr = TryFindResource("eqt_stfault") as string;
                    }
                    else
                    {
                        //正常
                        tinfo.ampCfg.StrAmpSt = Properties.Settings.Default.strAmpStNormal;
                        sstr = TryFindResource("eqt_stnormal") as string;
                    }

                    CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_ampst") as string + " => ' " + sstr + " '.");
                }
                j++;
                if (tinfo.ampCfg.PowerSt != rbuf[j])
                {
                    tinfo.ampCfg.PowerSt = rbuf[j];
                    // Bit 0x01 gives the AC supply state and bit 0x02 the DC supply state. Both
                    // texts are recomputed and both logged whenever the byte changes, even if only
                    // one bit moved. For example, 0x02 gives AC normal and DC strDcPowerOk.
                    if ((tinfo.ampCfg.PowerSt & 0x01) > 0)
                    {
                        //故障
                        tinfo.ampCfg.StrAcSt = Properties.Settings.Default.strAcPowerError;
                        sstr = TryFindResource("eqt_stfault") as string;
                    }
                    else
                    {
                        //正常
                        tinfo.ampCfg.StrAcSt = Properties.Settings.Default.strAcPowerNormal;
                        sstr = TryFindResource("eqt_stnormal") as string;
                    }
                    CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_acst") as string + " => ' " + sstr + " '.");

                    if ((tinfo.ampCfg.PowerSt & 0x02) > 0)
                    {
                        //正常
                        tinfo.ampCfg.StrDcSt = Properties.Settings.Default.strDcPowerOk;
                        sstr = TryFindResource("eqt_stnormal") as string;
                    }
                    else
                    {
                        //无
                        tinfo.ampCfg.StrDcSt = Properties.Settings.Default.strDcPowerN;
                        sstr = TryFindResource("eqt_dcstnone") as string;
                    }
                    CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_dcst") as string + " => ' " + sstr + " '.");
                }
                j++;
                if (tinfo.ampCfg.ZoneSt != rbuf[j])
                {
                    tinfo.ampCfg.ZoneSt = rbuf[j];
                    // ZoneSt 2 selects the open text and 1 the short text. Every other value, 0
                    // included, maps to the normal text.
                    if (tinfo.ampCfg.ZoneSt == 2)
                    {
                        //开路
                        tinfo.ampCfg.StrZoneSt = Properties.Settings.Default.strZoneOpen;
                        sstr = TryFindResource("eqt_spopen") as string;
                    }
                    else if (tinfo.ampCfg.ZoneSt == 1)
                    {
                        //短路
                        tinfo.ampCfg.StrZoneSt = Properties.Settings.Default.strZoneShort;
                        sstr = TryFindResource("eqt_spshort") as string;
                    }
                    else
                    {
                        //正常
                        tinfo.ampCfg.StrZoneSt = Properties.Settings.Default.strZoneNormal;
                        sstr = TryFindResource("eqt_stnormal") as string;
                    }
                    CCommParameter.LogInstance.WriteLog(tinfo.EqtName + "  MAC = ' " + tinfo.EqtMac + " ' " + TryFindResource("eqt_spst") as string + " => ' " + sstr + " '.");
                }
                j++;

                // Temperature is signed, so 0xF6 is stored as -10.
                if (tinfo.ampCfg.Amp_temp != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Amp_temp = (sbyte)rbuf[j];
                }

                j++;
                // Power is little-endian: 0xE8, 0x03 give 1000.
                if (tinfo.ampCfg.Amp_power != (ushort)(rbuf[j] | (rbuf[j + 1] << 8)))
                {
                    tinfo.ampCfg.Amp_power = (ushort)(rbuf[j] | (rbuf[j + 1] << 8));
                }

                j += 2;
            }

            if ((i & 0x0004) > 0)
            {
                // Twenty-two bytes: five bass levels, five treble levels, volume with bass and
                // treble frequencies, four no-audio delays, four source priorities and channel
                // selection.
                if (!PacketHasBytes(rbuf, j, 22))
                {
                    return;
                }
                if (tinfo.ampCfg.Bass_nvol != rbuf[j])
                {
                    tinfo.ampCfg.Bass_nvol = rbuf[j];
                }
                j++;
                // From here the levels are read as signed bytes, so 0xFD becomes -3.
                if (tinfo.ampCfg.Bass_pmvol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Bass_pmvol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Bass_bmvol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Bass_bmvol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Bass_l1vol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Bass_l1vol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Bass_l2vol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Bass_l2vol = (sbyte)rbuf[j];
                }
                j++;

                if (tinfo.ampCfg.Treb_nvol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Treb_nvol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Treb_pmvol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Treb_pmvol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Treb_bmvol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Treb_bmvol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Treb_l1vol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Treb_l1vol = (sbyte)rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.Treb_l2vol != (sbyte)rbuf[j])
                {
                    tinfo.ampCfg.Treb_l2vol = (sbyte)rbuf[j];
                }
                j++;

                // These are the shared CTerminalInfo volume and EQ fields that the mic decoders
                // also fill, placed after the ten tone levels in this layout.
                if (tinfo.EqtVolume != rbuf[j])
                {
                    tinfo.EqtVolume = rbuf[j];
                }
                j++;
                if (tinfo.EqBassf != rbuf[j])
                {
                    tinfo.EqBassf = rbuf[j];
                }
                j++;
                if (tinfo.EqTrebf != rbuf[j])
                {
                    tinfo.EqTrebf = rbuf[j];
                }
                j++;

                // Four no-audio delay bytes follow, one per source, stored as received.
                if (tinfo.ampCfg.CfgNoneAudioDelayPM != rbuf[j])
                {
                    tinfo.ampCfg.CfgNoneAudioDelayPM = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgNoneAudioDelayBM != rbuf[j])
                {
                    tinfo.ampCfg.CfgNoneAudioDelayBM = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgNoneAudioDelayL1 != rbuf[j])
                {
                    tinfo.ampCfg.CfgNoneAudioDelayL1 = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgNoneAudioDelayL2 != rbuf[j])
                {
                    tinfo.ampCfg.CfgNoneAudioDelayL2 = rbuf[j];
                }
                j++;


                // Four source priority bytes, one per source, stored as received.
                if (tinfo.ampCfg.CfgPMicPri != rbuf[j])
                {
                    tinfo.ampCfg.CfgPMicPri = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgBMicPri != rbuf[j])
                {
                    tinfo.ampCfg.CfgBMicPri = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgBLine01Pri != rbuf[j])
                {
                    tinfo.ampCfg.CfgBLine01Pri = rbuf[j];
                }
                j++;
                if (tinfo.ampCfg.CfgBLine02Pri != rbuf[j])
                {
                    tinfo.ampCfg.CfgBLine02Pri = rbuf[j];
                }
                j++;

                // The channel selection is the last byte of the 22-byte block.
                if (tinfo.CfgChSel != rbuf[j])
                {
                    tinfo.CfgChSel = rbuf[j];
                }
                j++;
            }

            if ((i & 0x0008) > 0)
            {
                // Address data is read at this point in the amplifier layout, before the name
                // rather than after the volume block.
                if (!PacketHasBytes(rbuf, j, 20))
                {
                    return;
                }
                //设置设备当前IP地址, 子网掩码地址与网关地址
                sGetEqtIpAdr(tinfo, rbuf, j);
                j += 20;
            }

            if ((i & 0x0010) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 12))
                {
                    return;
                }
                // Decodes the 12-byte name, keeping the text before the first NUL.
                String[] sname = Encoding.Default.GetString(rbuf, j, 12).Split('\0');

                if (tinfo.EqtName == null || sname[0] != tinfo.EqtName)
                {
                    tinfo.EqtName = sname[0];
                }

                j += 12;
            }

            if ((i & 0x0020) > 0)
            {
                if (!PacketHasBytes(rbuf, j, 1))
                {
                    return;
                }
                if (tinfo.EqtLifeTime != rbuf[j])
                {
                    tinfo.EqtLifeTime = rbuf[j];
                }
                j++;
            }

            if ((i & 0x0040) > 0)
            {
                // Seven bytes: server selection, DHCP save and DHCP control, in the reverse of the
                // mic decoders' order, then zone error range, zone detection, network/local
                // priority control and amplifier detection.
                if (!PacketHasBytes(rbuf, j, 7))
                {
                    return;
                }
                if (tinfo.CfgServerSel != rbuf[j])
                {
                    tinfo.CfgServerSel = rbuf[j];
                }
                j++;
                if (tinfo.CfgDHCPSave != rbuf[j])
                {
                    tinfo.CfgDHCPSave = rbuf[j];
                }
                j++;
                if (tinfo.CfgDHCPCtl != rbuf[j])
                {
                    tinfo.CfgDHCPCtl = rbuf[j];
                }

                j++;

                if (tinfo.ampCfg.CfgZonErrorRange != rbuf[j])
                {
                    tinfo.ampCfg.CfgZonErrorRange = rbuf[j];

                    // Values above 5 are capped at 5. The raw byte is what gets compared, so a
                    // packet repeating 9 differs from the stored 5 and is capped again.
                    if (tinfo.ampCfg.CfgZonErrorRange > 5)
                    {
                        tinfo.ampCfg.CfgZonErrorRange = 5;
                    }
                }
                j++;
                // Any nonzero byte enables zone detection.
                if (tinfo.ampCfg.bCfgZoneDetEnable != (rbuf[j] > 0 ? true : false))
                {
                    tinfo.ampCfg.bCfgZoneDetEnable = rbuf[j] > 0 ? true : false;
                }
                j++;

                if (tinfo.ampCfg.CfgNetLocalPriCtl != rbuf[j])
                {
                    tinfo.ampCfg.CfgNetLocalPriCtl = rbuf[j];
                    // Only 0 and 1 are kept; any larger value, such as 2, becomes 0.
                    if (tinfo.ampCfg.CfgNetLocalPriCtl > 1)
                    {
                        tinfo.ampCfg.CfgNetLocalPriCtl = 0;
                    }
                }
                j++;


                // Together these branches set the flag to rbuf[j] > 0, writing it only when it
                // changes.
                if (tinfo.ampCfg.bCfgAmpDetEnable && rbuf[j] == 0)
                {
                    tinfo.ampCfg.bCfgAmpDetEnable = false;
                }
                else if (!tinfo.ampCfg.bCfgAmpDetEnable && rbuf[j] > 0)
                {
                    tinfo.ampCfg.bCfgAmpDetEnable = true;
                }
                j++;
            }

            if ((i & 0x0080) > 0)
            {
                // Thirteen bytes: the same fixed trigger fields as the intercom block, minus the
                // device count, because this block carries no device or tune lists.
                if (!PacketHasBytes(rbuf, j, 13))
                {
                    return;
                }
                // Global tune parameters
                tinfo.trgCfg[0].TrgMode = rbuf[j++];

                // Here the bytes are read with explicit offsets and the cursor is moved
                // afterwards, instead of with j++.
                tinfo.trgCfg[0].DelayTime = (ushort)(rbuf[j] | (rbuf[j + 1] << 8));
                if (tinfo.trgCfg[0].DelayTime > 300)
                {
                    tinfo.trgCfg[0].DelayTime = 300;
                }
                j += 2;

                tinfo.trgCfg[0].MsgType = rbuf[j++];
                // A message type above 5 is reset to 1, so 7 becomes 1.
                if (tinfo.trgCfg[0].MsgType > 5)
                {
                    tinfo.trgCfg[0].MsgType = 1;
                }

                tinfo.trgCfg[0].PlayMode = rbuf[j++];
                // A play mode above 4 is reset to 0.
                if (tinfo.trgCfg[0].PlayMode > 4)
                {
                    tinfo.trgCfg[0].PlayMode = 0;
                }

                tinfo.trgCfg[0].Vol = rbuf[j++];

                // The four address bytes are joined with dots in packet order and parsed.
                tinfo.trgCfg[0].GrpIP = IPAddress.Parse(rbuf[j] + "." + rbuf[j + 1] + "." + rbuf[j + 2] + "." + rbuf[j + 3]);
                j += 4;
                tinfo.trgCfg[0].GrpPort = (ushort)(rbuf[j] | (rbuf[j + 1] << 8));
                j += 2;

                tinfo.trgCfg[0].NetAudioPri = rbuf[j++];
                tinfo.trgCfg[0].strMac = tinfo.EqtMac;

                // On the first trigger block only, loads the stored trigger info and parses its
                // tune list, then sets the flag so later packets skip this step.
                if (!tinfo.trgCfg[0].alreadyUpFlag)
                {
                    Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                    {
                        //设置音频文件数组
                        XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
                        CommFunction.ParseAudioFile(tinfo.trgCfg[0].TuneList, 0);
                        //设置上线标志
                        tinfo.trgCfg[0].alreadyUpFlag = true;
                    }));
                }
            }

            if (!PacketHasBytes(rbuf, j, 14))
            {
                return;
            }
            // GetVerAndEqtID reads the first 14 trailer bytes. The amplifier trailer has two more,
            // which hold the monitor device ID.
            GetVerAndEqtID(tinfo, rbuf, j);

            // On an array, Count() returns its length. The ID is read only when both bytes exist;
            // with j at 40, the length must be at least 56.
            if (rbuf.Count() >= (j + 16))
            {

                tinfo.MonitorEqtId = rbuf[j + 14] | (rbuf[j + 15] << 8);
            }

            // The cursor always moves by 16, so if the monitor bytes were missing, the group check
            // below fails and the method returns.
            j += 16;

            // Three bytes: user group ID, then the 16-bit little-endian mic group ID.
            if (!PacketHasBytes(rbuf, j, 3))
            {
                return;
            }
            if (tinfo.UserGrpId != rbuf[j])
            {
                tinfo.UserGrpId = rbuf[j];
            }
            j++;
            if (tinfo.MicGrpId != (rbuf[j] | (rbuf[j + 1] << 8)))
            {
                tinfo.MicGrpId = rbuf[j] | (rbuf[j + 1] << 8);
            }
        }

        /// <summary>
        /// Returns true only when buf holds count bytes starting at offset. Writing the test as
        /// offset &lt;= Length - count avoids the overflow that offset + count could reach. With
        /// Length 30, offset 21 and count 12 it gives 21 &lt;= 18, which is false. A count of zero
        /// passes for any offset up to Length.
        /// </summary>
        private static bool PacketHasBytes(byte[] buf, int offset, int count)
        {
            return buf != null && offset >= 0 && count >= 0 && offset <= buf.Length - count;
        }
    }
}
