/*
 * Parses binary frames from terminals and applies them to the shared terminal list or to the
 * device held in CommFunction.getInfoTerminal, runs two polling loops, and handles the page's
 * context menus. Frame handlers take the device MAC from bytes 9 to 14 and match it as a
 * colon-separated hex string. They make collection and XML changes through Dispatcher.Invoke,
 * which blocks the receiving thread until the UI thread has finished. Both polling loops run while
 * threadEqtOnlineDetRunFlag stays true. Menu handlers switch list selection modes, which are saved
 * through XmlOperation, pair monitoring devices and send volume changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using SelmeTro.TerminalConfig;
using System.Collections.ObjectModel;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using SelmeTro.Terminal;
using SelmeTro.Dev;
using SelmeTro.PaTask;
using System.Net;
using System.Windows.Threading;

namespace SelmeTro
{
    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalView: Page
    {
        /// <summary>
        /// 功能按键权限更新
        /// </summary>
        /// <param name="rbuf"></param>
        public void IntercomRmFunctionKeyInfo(byte[] rbuf)
        {
            // The frame must be at least 15 bytes long, byte 7 must be 0x89 and byte 8 must be
            // 0x09 or 0x0a, or the report is ignored. Byte 8 picks the key list.
            int tempPos = 7;
            if ((rbuf.Length < 15) || (rbuf[tempPos] != 0x89) || (rbuf[tempPos + 1] != 0x09 && rbuf[tempPos + 1] != 0x0a))
                return;

            // Bytes 9 to 14 become two upper-case hex digits each, joined by colons, so they can
            // be compared with EqtMac as a string.
            tempPos = 9;
            string m = rbuf[tempPos++].ToString("X2") + ":" + rbuf[tempPos++].ToString("X2") + ":"
                        + rbuf[tempPos++].ToString("X2") + ":" + rbuf[tempPos++].ToString("X2") + ":"
                        + rbuf[tempPos++].ToString("X2") + ":" + rbuf[tempPos].ToString("X2");

            // The key name is a fixed 12-byte field at bytes 17 to 28.
            tempPos = 17; byte byTmp;
            foreach (CTerminalInfo tinfo in terminalStList)
            {
                if (tinfo.EqtMac == m)
                {
                    // The name field ends at byte 28, so a frame shorter than 29 bytes has no
                    // complete name.
                    if (rbuf.Length < 29)
                        break;

                    // Decoded with the system default encoding and split on NUL, so fkStr[0] is
                    // the text before the first terminator.
                    string[] fkStr = Encoding.Default.GetString(rbuf, (int)tempPos, 12).Split('\0');
                    CSystCfgFn fk = new CSystCfgFn();

                    // Byte 16 is stored as the enable state and tested in the same expression. A
                    // disabled key (0) is never added.
                    if ((fk.FnEnableState = rbuf[16]) <= 0)
                        break;

                    // The fixed fields run from byte 29 to byte 38: type, play mode, four IP
                    // bytes, two port bytes, priority and volume. The variable lists after them
                    // are checked on their own.
                    if (rbuf.Length < 39)
                        break;

                    fk.FnName = fkStr[0];

                    tempPos = 29;
                    fk.FnType = (TerminalFuncType)rbuf[tempPos++];
                    fk.FnPlayMode = (PlayFunctionMode)rbuf[tempPos++];
                    // Four bytes in frame order give a dotted IPv4 address, for example
                    // 192,168,1,10 gives 192.168.1.10.
                    fk.FnGIp = IPAddress.Parse((rbuf[tempPos]).ToString() + "." + (rbuf[tempPos + 1]).ToString() + "."
                                                + (rbuf[tempPos + 2]).ToString() + "." + (rbuf[tempPos + 3]).ToString());
                    tempPos += 4;
                    // Little-endian port: bytes 0x50,0x1F give 0x1F50 = 8016.
                    fk.FnGPort = (ushort)(rbuf[tempPos] + (rbuf[tempPos + 1] << 8));
                    tempPos += 2;
                    fk.FnPri = rbuf[tempPos++];
                    fk.FnVol = rbuf[tempPos++];

                    int ctn = 0;
                    // Only the 0x09 frame carries a tune index list: one count byte, then that
                    // many one-byte indexes. The check makes sure the count byte and every index
                    // are inside the buffer before reading.
                    if (rbuf[8] == 0x09)
                    {
                        if ((tempPos >= rbuf.Length) || (tempPos + 1 + rbuf[tempPos] > rbuf.Length))
                            break;
                        ctn = rbuf[tempPos++];
                        for (int j = 0; j < ctn; j++)
                        {
                            CIntercomTuneIndex intercomTuneIndex = new CIntercomTuneIndex(rbuf[tempPos + j]);
                            fk.TuneIndexList.Add(intercomTuneIndex);
                        }
                        tempPos += ctn;
                    }

                    // Device list: one count byte, then 3 bytes per entry, a 16-bit little-endian
                    // ID and one more byte. For example, a count of 2 needs 7 bytes from tempPos.
                    if ((tempPos >= rbuf.Length) || (tempPos + 1 + rbuf[tempPos] * 3 > rbuf.Length))
                        break;
                    ctn = rbuf[tempPos++];
                    for (int j = 0; j < ctn; j++)
                    {
                        CEqtIndex eqtIndex = new CEqtIndex(((UInt16)(rbuf[tempPos + j * 3] + (rbuf[tempPos + 1 + j * 3] << 8))), rbuf[tempPos + 2 + j * 3]);
                        fk.EqtIdList.Add(eqtIndex);
                    }
                    //数量满的情况下不更新
                    bool result = false;

                    // Byte 15 is the capacity. The key is added only while the list is shorter
                    // than it, and ctn becomes the new count, which is the key's 1-based position
                    // passed to XmlOperation.
                    if (rbuf[8] == 0x09)
                    {
                        if (tinfo.internetMic.fnKey.Count < rbuf[15])
                        {
                            tinfo.internetMic.fnKey.Add(fk);
                            ctn = tinfo.internetMic.fnKey.Count;
                            result = true;
                        }
                    }
                    else
                    {
                        if (tinfo.rmMic.fnKey.Count < rbuf[15])
                        {
                            tinfo.rmMic.fnKey.Add(fk);
                            ctn = tinfo.rmMic.fnKey.Count;
                            result = true;
                        }
                    }
                    if (result == false)
                        break;

                    // Runs the XML call on the UI thread at Send priority and waits for it. fk is
                    // passed by ref, so the call can change the object already added to the list.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                          (ThreadStart)delegate ()
                          {
                              XmlOperation.FnKeyGetSpecifyFNInfo(tinfo.EqtMac, ctn, ref fk);
                          });

                    // Only the first terminal whose MAC matches is handled.
                    break;
                }
            }
            return;
        }

        /// <summary>
        /// 终端设备SD卡中音频信息解析
        /// </summary>
        /// <param name="rbuf"></param>
        public void LoadSdCardAudioInfo(byte[] rbuf)
        {
            // 16 bytes cover the header, the MAC and the byte at index 15 read below.
            if ((rbuf == null) || (rbuf.Length < 16))
                return;

            string eqtMac0 = null;
            eqtMac0 = rbuf[9].ToString("X2") + ":" + rbuf[10].ToString("X2") + ":" + rbuf[11].ToString("X2") + ":"
                                + rbuf[12].ToString("X2") + ":" + rbuf[13].ToString("X2") + ":" + rbuf[14].ToString("X2");
            // Commands 1, 2 and 153 carry SD file data. Commands 6, 22 and 138 are handled as
            // acknowledgements below.
            if ((rbuf[7] == 2) || (rbuf[7] == 1) || (rbuf[7] == 153))
            {
                int tempPos = 16; bool find = false;

                // File lists are taken only for the terminal currently held in getInfoTerminal.
                // Frames from other MACs are dropped.
                if (CommFunction.getInfoTerminal.EqtMac == eqtMac0)
                {
                    // Command 2 with 0xAA in byte 15 marks the end of a listing. Byte 8 chooses
                    // the list, 0 for music and anything else for prompts.
                    if ((rbuf[7] == 0x02) && (rbuf[15] == 0xAA))
                    {
                        if (rbuf[8] == 0)
                        {
                            CommFunction.getInfoTerminal.bGetSdCardMusicFilesOK = true;
                        }
                        else
                        {
                            CommFunction.getInfoTerminal.bGetSdCardPromptFilesOK = true;
                        }
                    }
                    else
                    {
                        // Byte 15 is the record count, and a count above 16 rejects the whole
                        // frame.
                        if ((rbuf.Length < 16) || (rbuf[15] > 16))
                            return;

                        // Each record holds a 2-byte bitrate, 2-byte seconds, a type byte, a
                        // name-length byte and the name. The check stops at the first record whose
                        // length byte or name would pass the end of the buffer, and records
                        // already parsed are kept.
                        for (int j = 0; j < rbuf[15]; j++)
                        {
                            if ((tempPos + 5 >= rbuf.Length) || (tempPos + 6 + rbuf[tempPos + 5] > rbuf.Length))
                                break;

                            CSdFilesInfo sdfiles = new CSdFilesInfo();
                            sdfiles.SdBitRate = (rbuf[tempPos] + (rbuf[tempPos + 1] << 8)).ToString() + "kbps";
                            tempPos += 2;
                            int mmss = (rbuf[tempPos] + (rbuf[tempPos + 1] << 8));

                            // Seconds become mm:ss, for example 125 gives 02:05. Minutes above 99
                            // simply print more digits.
                            sdfiles.SdPlayTimeLength = string.Format("{0:d2}:{1:d2}", (mmss / 60), ((mmss) % 60));
                            tempPos += 2;

                            // Type byte 0x65 gets the MP3 label, and any other value gets the WAV
                            // label.
                            if (rbuf[tempPos++] == 0x65)
                            {
                                sdfiles.SdFileType = SelmeTro.Properties.Settings.Default.strFileTypeMp3;
                            }
                            else
                            {
                                sdfiles.SdFileType = SelmeTro.Properties.Settings.Default.strFileTypeWav;
                            }
                            // Embedded NULs become spaces, and the result is the key used for
                            // duplicate checks.
                            sdfiles.SdFilesName = Encoding.Default.GetString(rbuf, tempPos + 1, rbuf[tempPos]).Replace('\0', ' ');
                            tempPos += rbuf[tempPos] + 1;

                            // find is reset for each record and cleared when a file of the same
                            // name is already in the target list, so a repeated name is not added
                            // twice.
                            find = true;
                            if (rbuf[8] == 0)
                            {
                                if (CommFunction.getInfoTerminal.sdFileMusicInfo.Count > 0)
                                {
                                    foreach (CSdFilesInfo t in CommFunction.getInfoTerminal.sdFileMusicInfo)
                                    {
                                        if (t.SdFilesName == sdfiles.SdFilesName)
                                        {
                                            find = false;
                                            break;
                                        }
                                    }
                                }
                                if (find == true)
                                {
                                    // The add runs on the dispatcher at ApplicationIdle priority.
                                    // Invoke waits for it, so the next record's duplicate scan
                                    // sees this entry.
                                    this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                                        (ThreadStart)delegate ()
                                        {
                                            CommFunction.getInfoTerminal.sdFileMusicInfo.Add(sdfiles);
                                        });
                                }
                            }
                            else
                            {
                                if (CommFunction.getInfoTerminal.sdFilePromptInfo.Count > 0)
                                {
                                    foreach (CSdFilesInfo t in CommFunction.getInfoTerminal.sdFilePromptInfo)
                                    {
                                        if (t.SdFilesName == sdfiles.SdFilesName)
                                        {
                                            find = false;
                                            break;
                                        }
                                    }
                                }
                                if (find == true)
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                                            (ThreadStart)delegate ()
                                            {
                                                CommFunction.getInfoTerminal.sdFilePromptInfo.Add(sdfiles);
                                            });
                                }
                            }
                        }
                    }
                }
            }
            else if (rbuf[7] == 0x06 || (rbuf[7] == 22 || rbuf[7] == 138))
            {
                // Bytes 15 to 18 are a little-endian 32-bit packet number, for example 01 02 00 00
                // gives 513. When both the MAC and the number match the expected ack, the waiting
                // event is set.
                if ((rbuf.Length >= 19) && (eqtMac0 == CCommParameter.strAckMac) && (CCommParameter.gAckPktNum == (rbuf[15] + (rbuf[16] << 8) + (rbuf[17] << 16) + (rbuf[18] << 24))))
                {
                    CCommParameter.gUdpAckEvent.Set();
                }
            }
        }

        /// <summary>
        /// Every lifeTimeCtn milliseconds, raises each terminal's EqtCtn on the UI thread. A
        /// terminal is marked offline when its counter reaches exactly 6, so with 1000 ms that
        /// takes about six periods without the counter being lowered. Because the test is ==, later
        /// counts do not mark or log it again.
        /// </summary>
        private void TerminalOnlineUpThread()
        {
            while (threadEqtOnlineDetRunFlag == true)
            {
                Thread.Sleep(CommFunction.lifeTimeCtn);


                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                           (ThreadStart)delegate ()
                           {


                               foreach (CTerminalInfo obj in terminalStList)
                               {
                                   if (++obj.EqtCtn == 6)
                                   {
                                       try
                                       {
                                           lock (obj.EqtStateStr)
                                           {
                                               // Clears only bit 0 of WorkState, for example 0x0005
                                               // becomes 0x0004. The other state bits are kept.
                                               obj.WorkState = (UInt16)(obj.WorkState & (~0x01));
                                               // Phone intercept units get the phone-call text,
                                               // which is also copied into the PSTN line state.
                                               // Every other type gets the generic offline text.
                                               if (obj.EqtType == (int)Terminal.eTerminalEqpType.PHONE_INTERCEPT)
                                               {
                                                   obj.EqtStateStr = SelmeTro.Properties.Settings.Default.strPhoneCallE;
                                                   obj.phoneInterfce.PstnLineState = obj.EqtStateStr;
                                               }
                                               else
                                               {
                                                   obj.EqtStateStr = SelmeTro.Properties.Settings.Default.strTerminalOff;
                                               }
                                               obj.EqtState = 0;

                                               // The log entry names the current user and the
                                               // terminal, with the localized offline text taken
                                               // from resources.
                                               string offlineInfo = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ]  => ' " + obj.EqtName
                                                                                            + " ' " + this.TryFindResource("eqt_offline_text") + ".";
                                               CCommParameter.LogInstance.WriteLog(offlineInfo);
                                           }
                                       }
                                       catch
                                       { }
                                   }
                               }
                           });
            }
        }

        /// <summary>
        /// Calls PaGrpKeepLive every 2 seconds while the same run flag as the offline loop stays
        /// true.
        /// </summary>
        private void GroupKeepLiveThread()
        {
            while (threadEqtOnlineDetRunFlag == true)
            {
                Thread.Sleep(2000);
                CommFunction.PaGrpKeepLive();
            }
        }
	/// <summary>
	/// Drops every offline terminal and returns true when the list ends up empty.
	/// </summary>
	public bool RefrechTerminalState()
        {
            for(int i =0 ; i<terminalStList.Count;i++)
            {
                if (terminalStList[i].EqtState == (UInt16)eEquipmentState.EN_TERMINAL_OFFLINE)
                {
                    terminalStList.RemoveAt(i);
                    // RemoveAt shifts the next item into slot i, so i is stepped back to avoid
                    // skipping it.
                    i--;
                }
            }
            // The count label, the cleared selection and the re-run display filter handler all
            // reflect the pruned list.
            lbTermalTotalCtl.Content = terminalStList.Count.ToString();
            if (CCommParameter.enableRecLogFlag)
            {
                string userUseFunInfo = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_displayReflasheqtMsg");
                CCommParameter.LogInstance.WriteLog(userUseFunInfo);
            }

            lstViewEqtInfoList.SelectedIndex = -1;

            cbTerminalDisplayCtl_SelectionChanged(null, null);
            if (terminalStList.Count == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 错误信息模块的右键菜单功能使能控制
        /// </summary>
        public void rightPopMenuEnableControl()
        {
            // Both clear items are enabled only while there is at least one message.
            bool isEnFlag = (strInfoDisplay.Count > 0) ? true : false;
            
            clearSpecifyInfo.IsEnabled = isEnFlag;
            cleanAllInfo.IsEnabled = isEnFlag;
        }
        /// <summary>
        /// 清理所有系统提示信息，右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cleanAllInfo_Click(object sender, RoutedEventArgs e)
        {
            strInfoDisplay.Clear();
            rightPopMenuEnableControl();
        }

        /// <summary>
        /// 清除所选择的消息提示信息，右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSpecifyInfo_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then nothing is removed.
            if (lboxErrorInfoCtl.SelectedIndex != -1)
                strInfoDisplay.RemoveAt(lboxErrorInfoCtl.SelectedIndex);
            rightPopMenuEnableControl();
        }
        /// <summary>
        /// 系统提问窗口，插件信息列表框双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lboxErrorInfoCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking removes the selected message through the same handler, with null
            // event arguments.
            clearSpecifyInfo_Click(sender, null);
            rightPopMenuEnableControl();
        }


        /// <summary>
        /// 终端界面选择模式控制接口
        ///     鼠标多选模式
        /// </summary>
        private void SelModeMouseMulSel(bool saveflag)
        {
            // Multiple mode lets each click toggle an item, and select-all is enabled. With
            // saveflag true, the mode name is written to the selection-mode config node.
            pmenuSelCtl.IsEnabled = true;
            terminalSelMode = Terminal.eTerminalSelectMode.MOUSE_MUL_SEL;
            pmenuSingleSelModeCtl.IsChecked = false;
            pmentMouseMulSelCtl.IsChecked = true;
            pmentKeyboardMulSelCtl.IsChecked = false;
            lstViewEqtInfoList.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
            if (saveflag == true)
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewEqtInfoList.SelectionMode.ToString());
        }

        /// <summary>
        /// 终端界面选择模式控制接口
        ///     键盘和鼠标多选模式
        /// </summary>
        private void SelModeKeyAndMouseMulSel(bool saveflag)
        {
            // Extended mode uses Ctrl and Shift for multi-select. Select-all stays enabled, and
            // the three menu check marks are set so only this mode is checked.
            pmenuSelCtl.IsEnabled = true;
            terminalSelMode = Terminal.eTerminalSelectMode.KEY_MOUSE_MUL;
            pmenuSingleSelModeCtl.IsChecked = false;
            pmentMouseMulSelCtl.IsChecked = false;
            pmentKeyboardMulSelCtl.IsChecked = true;
            lstViewEqtInfoList.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            if (saveflag == true)
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewEqtInfoList.SelectionMode.ToString());
        }

        /// <summary>
        /// 终端界面选择模式控制接口
        ///     鼠标单选模式
        /// </summary>
        private void SelModeMouseSingleSel(bool saveflag)
        {
            // In single mode the select-all menu is disabled, because only one item can be
            // selected.
            pmenuSelCtl.IsEnabled = false;
            terminalSelMode = Terminal.eTerminalSelectMode.SINGLE_SEL;
            pmenuSingleSelModeCtl.IsChecked = true;
            pmentMouseMulSelCtl.IsChecked = false;
            pmentKeyboardMulSelCtl.IsChecked = false;
            lstViewEqtInfoList.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            if (saveflag == true)
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewEqtInfoList.SelectionMode.ToString());
        }

        /// <summary>
        /// 选择模式菜单功能设置，单选模式
        /// </summary>
        private void pmenuSingleSelModeCtl_Click(object sender, RoutedEventArgs e)
        {
            // Choosing the mode that is already active does nothing, so the config is not
            // rewritten.
            if (terminalSelMode != Terminal.eTerminalSelectMode.SINGLE_SEL)
                SelModeMouseSingleSel(true);
        }

        /// <summary>
        /// 选择模式菜单功能设置，鼠标多选模式
        /// </summary>
        private void pmentMouseMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (terminalSelMode != Terminal.eTerminalSelectMode.MOUSE_MUL_SEL)
                SelModeMouseMulSel(true);
        }

        /// <summary>
        /// 选择模式菜单功能设置，键盘和鼠标多选模式
        /// </summary>
        private void pmentKeyboardMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (terminalSelMode != Terminal.eTerminalSelectMode.KEY_MOUSE_MUL)
                SelModeKeyAndMouseMulSel(true);
        }

        /// <summary>
        /// 功能菜单，选择全部终端设备
        /// </summary>
        private void pmenuSelCtl_Click(object sender, RoutedEventArgs e)
        {
            // SelectAll is called only when not every terminal is already selected.
            if(lstViewEqtInfoList.SelectedItems.Count!=terminalStList.Count)
                lstViewEqtInfoList.SelectAll();
        }

        /// <summary>
        /// 终端界面，刷新
        /// </summary>
        private void pmentReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            // Refresh only clears the current selection.
            lstViewEqtInfoList.SelectedIndex = -1;
        }

        private void pmentMontorCtl_Click(object sender, RoutedEventArgs e)
        {
            // The picker is modal. Its callback gets the chosen terminals as the sender, cast to a
            // collection, and runs before ShowDialog returns.
            SystemTerminalList TermialSelMonitorCtlWnd = new SystemTerminalList(terminalStList, true);
            TermialSelMonitorCtlWnd.userSelectedTerminalInfoMsg += (object evn, EventArgs msg) => TerminalViveSelMonitorCallback((ObservableCollection<CTerminalInfo>)evn);
            TermialSelMonitorCtlWnd.ShowDialog();
            TermialSelMonitorCtlWnd.userSelectedTerminalInfoMsg -= (object evn, EventArgs msg) => TerminalViveSelMonitorCallback((ObservableCollection<CTerminalInfo>)evn);
        }

        /// <summary>
        /// 终端界面监听设置
        /// </summary>
        private void TerminalViveSelMonitorCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty choice leaves all pairings unchanged.
            if (terminal.Count <= 0)
                return;

            foreach (CTerminalInfo mTer in terminal)
            {
                foreach (CTerminalInfo mytermial in lstViewEqtInfoList.SelectedItems)
                {
                    // Only SMA encoders, and AD boards whose EqtExType is 2, take part. Other
                    // selected items are passed over.
                    if ((mytermial.EqtType == (int)eTerminalEqpType.SMA_ENCODER) || ((mytermial.EqtType == (int)eTerminalEqpType.AD_BOARD) && (mytermial.EqtExType == 2)))
                    {
                        if (mytermial.EqtType == (int)eTerminalEqpType.SMA_ENCODER)
                        {
                            // Pairing needs monitoring turned on in the device config. The pair is
                            // skipped when the device already monitors this source or when the
                            // source is the device itself.
                            if (mytermial.smaCfg.MonitrolCfg > 0)
                            {
                                if ((mytermial.smaCfg.SrcMonitrolEqtId != mTer.EqtNum) && (mytermial.EqtNum != mTer.EqtNum))
                                {
                                    /*判断该编码器是否之前已经选择过了监听设备*/
                                    if (mytermial.smaCfg.SrcMonitrolEqtId > 0)
                                    {
                                        foreach (CTerminalInfo mt in terminalStList)
                                        {
                                            if (mt.EqtNum == mytermial.smaCfg.SrcMonitrolEqtId)
                                            {
                                                mt.MonitorEqtId = 0;
                                                CommFunction.SendEqtCfgCmd(mt, mt.EqtIpAdr, (int)mt.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                                break;
                                            }
                                        }
                                    }

                                    // The link is written both ways, device to source and source
                                    // to device, and each side gets its config with a 30 ms gap
                                    // between the two sends.
                                    mytermial.smaCfg.SrcMonitrolEqtId = mTer.EqtNum;
                                    mTer.MonitorEqtId = mytermial.EqtNum;
                                    CommFunction.SendEqtCfgCmd(mytermial, mytermial.EqtIpAdr, (int)mytermial.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                    Thread.Sleep(30);
                                    CommFunction.SendEqtCfgCmd(mTer, mTer.EqtIpAdr, (int)mTer.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                }
                                // Returns after the first selected device with monitoring on, even
                                // when nothing changed, so each call handles at most one pairing.
                                return;
                            }
                        }
                        else
                        {
                            // Same steps as the SMA branch, using decoderCfg for the AD board.
                            if (mytermial.decoderCfg.MonitrolCfg > 0)
                            {
                                if ((mytermial.decoderCfg.SrcMonitrolEqtId != mTer.EqtNum) && (mytermial.EqtNum != mTer.EqtNum))
                                {
                                    /*判断该解码器是否之前已经选择过了监听设备*/
                                    if (mytermial.decoderCfg.SrcMonitrolEqtId > 0)
                                    {
                                        foreach (CTerminalInfo mt in terminalStList)
                                        {
                                            if (mt.EqtNum == mytermial.decoderCfg.SrcMonitrolEqtId)
                                            {
                                                mt.MonitorEqtId = 0;
                                                CommFunction.SendEqtCfgCmd(mt, mt.EqtIpAdr, (int)mt.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                                break;
                                            }
                                        }
                                    }

                                    mytermial.decoderCfg.SrcMonitrolEqtId = mTer.EqtNum;
                                    mTer.MonitorEqtId = mytermial.EqtNum;
                                    CommFunction.SendEqtCfgCmd(mytermial, mytermial.EqtIpAdr, (int)mytermial.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                    Thread.Sleep(30);
                                    CommFunction.SendEqtCfgCmd(mTer, mTer.EqtIpAdr, (int)mTer.EqtPort, (int)eTerminalEqpType.MONITOR_TERMINAL);
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 编码器监听设备选择
        /// </summary>
        private void pmentLocalMontorCtl_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when encoderTemp is an ENCODER. It flips local monitoring, updates the
            // check mark, sends the config and then clears encoderTemp, so a second click does
            // nothing until it is set again.
            if (encoderTemp != null)
            {
                if (encoderTemp.EqtType == (int)eTerminalEqpType.ENCODER)
                {
                    if (encoderTemp.encodeCfg.LocalMointor)
                        encoderTemp.encodeCfg.LocalMointor = false;
                    else
                        encoderTemp.encodeCfg.LocalMointor = true;
                    pmentLocalMontorCtl.IsChecked = encoderTemp.encodeCfg.LocalMointor;
                    /*向监听设备发送配置信息*/
                    CommFunction.SendEqtCfgCmd(encoderTemp, encoderTemp.EqtIpAdr, (int)encoderTemp.EqtPort, (int)eTerminalEqpType.ENCODER);
                    encoderTemp = null;
                }
            }
        }

        /// <summary>
        /// 右键菜单项 -> 功能配置
        /// </summary>
        private void pmentCfgCtl_Click(object sender, RoutedEventArgs e)
        {
            // Opens configuration through the list's double-click handler, with null arguments.
            lstViewEqtInfoList_MouseDoubleClick(null, null);
        }
        /// <summary>
        /// 音量调节回调函数
        /// </summary>
        /// <param name="obj"></param>
        private void EqtVolCtlCallBack(object obj, CTerminalInfo eqt)
        {
            // Builds the channel part of the log text. For all terminals with numbers 3, 7 and 9
            // it gives " [3-7-9 ] ", and for one terminal numbered 5 it gives " [5 ] ".
            string mChStr = " [";
            SelmeTro.TerminalConfig.CEqtVolCtlBuf uservol = (obj as SelmeTro.TerminalConfig.CEqtVolCtlBuf);

            ushort[] eqts;
            if (uservol.allEqtFlag)
            {
                // In all-terminal mode every terminal's number goes into eqts and every local
                // volume is updated. Otherwise only the eqt passed in is updated, and its ID comes
                // from uservol.eqtID.
                eqts = new ushort[terminalStList.Count];
                for (int i = 0; i < terminalStList.Count; i++)
                {
                    eqts[i] = (ushort)terminalStList[i].EqtNum;
                    terminalStList[i].EqtVolume = uservol.curVolValue;
                    mChStr += ((i > 0) ? "-" : "") + terminalStList[i].EqtNum.ToString();
                }
                mChStr += " ] ";
            }
            else
            {
                eqts = new ushort[1];
                eqts[0] = (ushort)(uservol.eqtID);
                eqt.EqtVolume = uservol.curVolValue;
                mChStr += (uservol.eqtID.ToString()) + " ] ";
            }
            // One command carries the volume and every target number. The log line is written only
            // when logging is enabled.
            CommFunction.SendTerminalVolControl(uservol.curVolValue, eqts, 0x01);
            if (CCommParameter.enableRecLogFlag)
            {
                string userUseFunInfo = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("mdf_eqt_terminalvol")
                                            + mChStr + this.TryFindResource("mdf_eqt_terminalvolv") + ": " + uservol.curVolValue.ToString();
                CCommParameter.LogInstance.WriteLog(userUseFunInfo);
            }
        }

        /// <summary>
        /// Needs a selected terminal. It opens the modal volume window for SelectedItem, and the
        /// callback keeps that item to update its local volume.
        /// </summary>
        public void TermimalVolCtl()
        {
            if (lstViewEqtInfoList.SelectedIndex != -1)
            {
                CTerminalInfo eqtItem = lstViewEqtInfoList.SelectedItem as CTerminalInfo;
                SelmeTro.TerminalConfig.VolumeCtlWnd VolCtlWnd = new VolumeCtlWnd(eqtItem);

                VolCtlWnd.EqtVolumeCtlHandlerMsg += (object obj, EventArgs m) => EqtVolCtlCallBack(obj, eqtItem);

                VolCtlWnd.ShowDialog();
                VolCtlWnd.EqtVolumeCtlHandlerMsg -= (object obj, EventArgs m) => EqtVolCtlCallBack(obj, eqtItem);
            }
            else
            {
                // With no selection, a localized tip asks the user to pick a terminal.
                MessageBox.Show(this.TryFindResource("panel_selonetermianlp") as String, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The volume menu item uses the same path as TermimalVolCtl.
        /// </summary>
        private void pmenuVolCtl_Click(object sender, RoutedEventArgs e)
        {
            TermimalVolCtl();
        }

    }
}
