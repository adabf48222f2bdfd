/*
 * Edits the trigger-contact settings of one device held in a CTerminalInfo. InitParameterAndUpUI
 * copies each contact's settings from tBuf.trgCfg into the working list trgBuf, and the control
 * handlers then edit trgBuf at curContactIndex. sSetCurTrgValue pushes the selected contact into
 * the controls, and the up and down buttons move curContactIndex with wrap-around before calling
 * it again. A change to a contact's audio-file list or output-terminal list sets that contact's
 * bit in bTuneMdfFlag or bTerminalMdfFlag. btnAppTrgCfg_Click copies differing fields and flagged
 * lists back into tBuf, saves flagged lists to the XML store and sends the device a configuration
 * command when anything changed. InitParameterAndUpUI must run before any handler, since they all
 * index trgBuf.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// Interaction logic for FirePanel.xaml
    /// </summary>
    public partial class FirePanel : Page
    {
        /// <summary>
        /// Shared communication-settings control, re-initialised for each loaded device but added
        /// to spEqtComParam only once.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        /// <summary>
        /// Network-attributes control, reused the same way inside spTerminalNetAtbCtl.
        /// </summary>
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();

        /// <summary>
        /// Device being edited; its trgCfg entries change only when btnAppTrgCfg_Click runs. It
        /// stays null until InitParameterAndUpUI, which lets cbocTrgMsgCtl_SelectionChanged ignore
        /// selection changes raised before loading.
        /// </summary>
        CTerminalInfo tBuf;

        /// <summary>
        /// Index into trgBuf of the contact shown in the controls; as a byte, stepping below 0
        /// wraps to 255, which btnUpContact_Click relies on.
        /// </summary>
        byte curContactIndex;

        /// <summary>
        /// Working copies of each contact's settings, one per fire channel (tBuf.faCfg.fireChCtn
        /// entries), built from copies so edits leave tBuf untouched until applied.
        /// </summary>
        ObservableCollection<CTrgContactContext> trgBuf = null;

        /// <summary>
        /// Bitmask of contacts whose audio-file list changed: contact n sets bit 1 &lt;&lt; n, so
        /// contact 0 is 1 and contact 5 is 32. Cleared after each apply.
        /// </summary>
        int bTuneMdfFlag = 0;
        /// <summary>
        /// Same bit layout as bTuneMdfFlag, for the output-terminal lists.
        /// </summary>
        int bTerminalMdfFlag = 0;

        /// <summary>
        /// Row of the song list under the cursor during a drag, written by DragOver and read by
        /// Drop; -1 means no row.
        /// </summary>
        int trgItemUnderDragCursor = -1;
        /// <summary>
        /// True from a left-button press on the song list until the next move, release or leave;
        /// MouseMove starts a drag only while it is set.
        /// </summary>
        bool trgBtnPushFlag = false;

        private void sPopMenuTuneBtnEnable()
        {
            // Remove and Empty for audio files are enabled only while the current contact has at
            // least one file.
            bool enable = (trgBuf[curContactIndex].TuneList.Count > 0);

            pmenTrgAudioFileRemoveCtl.IsEnabled = enable;
            pmenTrgAudioFileEmptyCtl.IsEnabled = enable;
        }
        //输出终端
        private void sPopMenuTerminalBtnEnable()
        {
            // Delete and Empty for output terminals follow the current contact's terminal count
            // the same way.
            bool enable = (trgBuf[curContactIndex].OutTerminalList.Count > 0);

            pmenTrgDelEqtOutputTCtl.IsEnabled = enable;
            pmentTrgEqtEmptyCtl.IsEnabled = enable;
        }

        private void sBassMsgTypeUpUI()
        {
            // Message type index 0 leaves the dependent controls disabled; any other index enables
            // them.
            bool enable = (cbocTrgMsgCtl.SelectedIndex == 0) ? false : true;

            // A disabled trigger overrides the message type and disables everything below,
            // whatever type is chosen.
            if (trgEnableCtl.IsChecked == false)
            {
                enable = false;
                cbocTrgMsgCtl.IsEditable = false;
            }
            
            // The radio buttons, delay box and message-type box are not changed here.
            cboxPlayModeCtl.IsEnabled = enable;
            tboxTrgGrpAdrCtl.IsEnabled = enable;
            tboxTrgGrpPortCtl.IsEnabled = enable;
            tboxTrgOutPriCtl.IsEnabled = enable;
            tboxTrgOutVolCtl.IsEnabled = enable;
            
            ltviewTrgSongListCtl.IsEnabled = enable;
            ltviewTrgOutTerminalCtl.IsEnabled = enable;
        }

        private void sSetCurTrgValue()
        {
            // Bit value 1 is the enable flag. Bits 2, 4, 8 and 16 each pick one button of a pair:
            // clear checks Emergency, Short, Toggle and RelayClose; set checks Business, Open,
            // Momentary and RelayOpen. Example: TrgMode 5 (1+4) shows enabled, Emergency, Open,
            // Toggle, RelayClose and relay-out unchecked. Setting IsChecked in code raises no
            // Click, so loading does not write back.
            trgEnableCtl.IsChecked = ((trgBuf[curContactIndex].TrgMode & 1) > 0) ? true : false;

            bool val;

            val = ((trgBuf[curContactIndex].TrgMode & 2) > 0) ? true : false;
            radioBtnEmergencyCtl.IsChecked = (val == false) ? true : false;
            radioBtnBusinessCtl.IsChecked = (val == true) ? true : false;

            val = ((trgBuf[curContactIndex].TrgMode & 4) > 0) ? true : false;
            radioBtnActionShortCtl.IsChecked = (val == false) ? true : false;
            radioBtnActionOpenCtl.IsChecked = (val == true) ? true : false;

            val = ((trgBuf[curContactIndex].TrgMode & 8) > 0) ? true : false;
            radionBtnToggleCtl.IsChecked = (val == false) ? true : false;
            radionBtnMomentaryCtl.IsChecked = (val == true) ? true : false;

            val = ((trgBuf[curContactIndex].TrgMode & 16) > 0) ? true : false;
            radionBtnRelayOpenCtl.IsChecked = val;
            radionBtnRelayCloseCtl.IsChecked = (val == false) ? true : false;
            // Bit value 32 is the independent relay-out checkbox.
            checkRelayOutMode.IsChecked = ((trgBuf[curContactIndex].TrgMode & 32) > 0) ? true : false;

            trgDelayTimeEdit.Text = trgBuf[curContactIndex].DelayTime.ToString();

            // Setting the index raises SelectionChanged, whose handler finds the stored value
            // equal and does nothing.
            cbocTrgMsgCtl.SelectedIndex = trgBuf[curContactIndex].MsgType;

            cboxPlayModeCtl.SelectedIndex = trgBuf[curContactIndex].PlayMode;

            // The four text boxes get the current contact as DataContext instead of having their
            // text set here.
            tboxTrgGrpAdrCtl.DataContext = trgBuf[curContactIndex];
            tboxTrgGrpPortCtl.DataContext = trgBuf[curContactIndex];
            tboxTrgOutPriCtl.DataContext = trgBuf[curContactIndex];
            tboxTrgOutVolCtl.DataContext = trgBuf[curContactIndex];

            // The lists use the contact's ObservableCollections directly as ItemsSource, so adds,
            // removes and moves show without a refresh.
            ltviewTrgSongListCtl.ItemsSource = trgBuf[curContactIndex].TuneList;

            ltviewTrgOutTerminalCtl.ItemsSource = trgBuf[curContactIndex].OutTerminalList;

            sPopMenuTuneBtnEnable();

            sPopMenuTerminalBtnEnable();
            
            // Runs after both the enable box and the message type are set, since the enable state
            // is computed from both.
            sBassMsgTypeUpUI();

            // curContactIndex is zero-based and the label is one-based, so index 0 shows 1.
            labCurTrgNum.Content = ((int)(curContactIndex + 1)).ToString();
        }

        public FirePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each Click handler below writes one TrgMode bit of the current contact; the two buttons
        /// of a pair agree, e.g. RelayOpen checked and RelayClose unchecked both leave bit 16 set.
        /// </summary>
        private void radionBtnRelayOpenCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radionBtnRelayOpenCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode |= 16;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode &= ~16;
            }
        }

        private void radionBtnRelayCloseCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radionBtnRelayCloseCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode &= ~16;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode |= 16;
            }
        }

        /// <summary>
        /// Bit 32 simply follows the checkbox.
        /// </summary>
        private void checkRelayOutMode_Click(object sender, RoutedEventArgs e)
        {
            if (checkRelayOutMode.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode |= 32;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode &= ~32;
            }
        }

        /// <summary>
        /// Bit 1 also gates the dependent controls, so their enable state is recomputed after the
        /// write.
        /// </summary>
        private void trgEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            if (trgEnableCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode |= 1;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode &= ~1;
            }

            sBassMsgTypeUpUI();
        }

        /// <summary>
        /// Emergency checked clears bit value 2; business is the set state.
        /// </summary>
        private void radioBtnEmergencyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radioBtnEmergencyCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode &= ~2;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode |= 2;
            }
        }

        /// <summary>
        /// Short checked clears bit value 4; open is the set state.
        /// </summary>
        private void radioBtnActionShortCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radioBtnActionShortCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode &= ~4;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode |= 4;
            }
        }

        /// <summary>
        /// Toggle checked clears bit value 8; momentary is the set state.
        /// </summary>
        private void radionBtnToggleCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radionBtnToggleCtl.IsChecked == true)
            {
                trgBuf[curContactIndex].TrgMode &= ~8;
            }
            else
            {
                trgBuf[curContactIndex].TrgMode |= 8;
            }
        }

        /// <summary>
        /// Return or Tab commits the delay and moves focus to the group address, skipping it when
        /// disabled, since sBassMsgTypeUpUI never disables the delay box itself.
        /// </summary>
        private void trgDelayTimeEdit_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                // The validator gets the box, the stored delay as text and an error-message
                // resource; the text is parsed only after it accepts, so rejected input leaves
                // DelayTime unchanged.
                if (CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, trgBuf[curContactIndex].DelayTime.ToString(), 
                                                this.FindResource("amp_cfg_eqt_trg_delay_te") as string))
                {
                    trgBuf[curContactIndex].DelayTime = int.Parse(trgDelayTimeEdit.Text);

                    if ((bool)tboxTrgGrpAdrCtl.IsEnabled)
                    {
                        tboxTrgGrpAdrCtl.SelectAll();
                        tboxTrgGrpAdrCtl.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the box commits the same way as Return but moves no focus.
        /// </summary>
        private void trgDelayTimeEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, trgBuf[curContactIndex].DelayTime.ToString(),
                                            this.FindResource("amp_cfg_eqt_trg_delay_te") as string))
            {
                trgBuf[curContactIndex].DelayTime = int.Parse(trgDelayTimeEdit.Text);
            }
        }

        /// <summary>
        /// The tBuf check skips changes raised before InitParameterAndUpUI fills trgBuf, -1 occurs
        /// while nothing is selected, and the equality check skips the change raised when
        /// sSetCurTrgValue loads the stored value.
        /// </summary>
        private void cbocTrgMsgCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((tBuf != null) && (cbocTrgMsgCtl.SelectedIndex != -1)
                && (cbocTrgMsgCtl.SelectedIndex != trgBuf[curContactIndex].MsgType))
            {
                trgBuf[curContactIndex].MsgType = (byte)cbocTrgMsgCtl.SelectedIndex;

                sBassMsgTypeUpUI();
            }

            return;
        }

        /// <summary>
        /// Stores the selected play-mode index as a byte when it differs.
        /// </summary>
        private void cboxPlayModeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (trgBuf[curContactIndex].PlayMode != cboxPlayModeCtl.SelectedIndex)
            {
                trgBuf[curContactIndex].PlayMode = (byte)cboxPlayModeCtl.SelectedIndex;
            }

            return;
        }

        /// <summary>
        /// Group address: once validated the text becomes an IPAddress and focus moves on,
        /// continuing the Return/Tab chain delay, address, port, priority, volume and back to
        /// delay.
        /// </summary>
        private void tboxTrgGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, trgBuf[curContactIndex].GrpIP, this.FindResource("panel_utimevalidaipp") as string))
                {
                    trgBuf[curContactIndex].GrpIP = System.Net.IPAddress.Parse(tboxTrgGrpAdrCtl.Text);

                    tboxTrgGrpPortCtl.SelectAll();
                    tboxTrgGrpPortCtl.Focus();
                }
            }
        }
        /// <summary>
        /// Commits the address on focus loss without moving focus.
        /// </summary>
        private void tboxTrgGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, trgBuf[curContactIndex].GrpIP, this.FindResource("panel_utimevalidaipp") as string))
            {
                trgBuf[curContactIndex].GrpIP = System.Net.IPAddress.Parse(tboxTrgGrpAdrCtl.Text);
            }
        }

        /// <summary>
        /// Port field, checked by EqtPortDet; after commit focus moves to priority.
        /// </summary>
        private void tboxTrgGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (CommFunction.EqtPortDet(tboxTrgGrpPortCtl, trgBuf[curContactIndex].GrpPort.ToString(), this.FindResource("netplayer_advcfgportError") as string))
                {
                    trgBuf[curContactIndex].GrpPort = int.Parse(tboxTrgGrpPortCtl.Text);

                    tboxTrgOutPriCtl.SelectAll();
                    tboxTrgOutPriCtl.Focus();
                }
            }
        }
        private void tboxTrgGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommFunction.EqtPortDet(tboxTrgGrpPortCtl, trgBuf[curContactIndex].GrpPort.ToString(), this.FindResource("netplayer_advcfgportError") as string))
            {
                trgBuf[curContactIndex].GrpPort = int.Parse(tboxTrgGrpPortCtl.Text);
            }
        }

        /// <summary>
        /// Priority is stored as a byte; after commit focus moves to volume.
        /// </summary>
        private void tboxTrgOutPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (CommFunction.EqtPriDet(tboxTrgOutPriCtl, trgBuf[curContactIndex].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as string))
                {
                    trgBuf[curContactIndex].NetAudioPri = byte.Parse(tboxTrgOutPriCtl.Text);

                    tboxTrgOutVolCtl.SelectAll();
                    tboxTrgOutVolCtl.Focus();
                }
            }
        }
        private void tboxTrgOutPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommFunction.EqtPriDet(tboxTrgOutPriCtl, trgBuf[curContactIndex].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as string))
            {
                trgBuf[curContactIndex].NetAudioPri = byte.Parse(tboxTrgOutPriCtl.Text);
            }
        }
        /// <summary>
        /// Volume is stored as a byte; committing it closes the chain by returning focus to the
        /// delay box.
        /// </summary>
        private void tboxTrgOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (CommFunction.EqtVolDet(tboxTrgOutVolCtl, trgBuf[curContactIndex].Vol.ToString(), this.FindResource("panel_uvolerrp") as string))
                {
                    trgBuf[curContactIndex].Vol = byte.Parse(tboxTrgOutVolCtl.Text);

                    trgDelayTimeEdit.SelectAll();
                    trgDelayTimeEdit.Focus();
                }
            }
        }

        private void tboxTrgOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommFunction.EqtVolDet(tboxTrgOutVolCtl, trgBuf[curContactIndex].Vol.ToString(), this.FindResource("panel_uvolerrp") as string))
            {
                trgBuf[curContactIndex].Vol = byte.Parse(tboxTrgOutVolCtl.Text);
            }
        }

        private void btnUpContact_Click(object sender, RoutedEventArgs e)
        {
            // Decrementing byte 0 gives 255, which fails the range check and becomes the last
            // index: with 16 contacts, 0 goes to 15.
            curContactIndex--;
            if (curContactIndex >= trgBuf.Count)
            {
                curContactIndex = (byte)(trgBuf.Count - 1);
            }

            sSetCurTrgValue();
        }

        private void btnDwContact_Click(object sender, RoutedEventArgs e)
        {
            // With 16 contacts, index 15 becomes 16, equal to the count, so it wraps to 0.
            curContactIndex++;
            if (curContactIndex >= (byte)trgBuf.Count)
            {
                curContactIndex = (byte)0;
            }

            sSetCurTrgValue();
        }

        /// <summary>
        /// Writes the working copies back into tBuf field by field; mdf records scalar changes,
        /// while list changes are known only from the two bitmasks.
        /// </summary>
        private void btnAppTrgCfg_Click(object sender, RoutedEventArgs e)
        {
            bool mdf = false;

            // trgBuf was built from tBuf.trgCfg for the same indices, so cnt is valid for both.
            for (int cnt = 0; cnt < trgBuf.Count; cnt++)
            {
                if (trgBuf[cnt].TrgMode != tBuf.trgCfg[cnt].TrgMode)
                {
                    tBuf.trgCfg[cnt].TrgMode = trgBuf[cnt].TrgMode;
                    mdf = true;
                }
                if (trgBuf[cnt].DelayTime != tBuf.trgCfg[cnt].DelayTime)
                {
                    tBuf.trgCfg[cnt].DelayTime = trgBuf[cnt].DelayTime;
                    mdf = true;
                }
                if (trgBuf[cnt].MsgType != tBuf.trgCfg[cnt].MsgType)
                {
                    tBuf.trgCfg[cnt].MsgType = trgBuf[cnt].MsgType;
                    mdf = true;
                }
                if (trgBuf[cnt].PlayMode != tBuf.trgCfg[cnt].PlayMode)
                {
                    tBuf.trgCfg[cnt].PlayMode = trgBuf[cnt].PlayMode;
                    mdf = true;
                }
                // IPAddress does not overload !=, so this compares references; the working copy
                // shares tBuf's object until an edit parses a new one, and any such edit counts as
                // a change.
                if (trgBuf[cnt].GrpIP != tBuf.trgCfg[cnt].GrpIP)
                {
                    tBuf.trgCfg[cnt].GrpIP = trgBuf[cnt].GrpIP;
                    mdf = true;
                }
                if (trgBuf[cnt].GrpPort != tBuf.trgCfg[cnt].GrpPort)
                {
                    tBuf.trgCfg[cnt].GrpPort = trgBuf[cnt].GrpPort;
                    mdf = true;
                }
                if (trgBuf[cnt].NetAudioPri != tBuf.trgCfg[cnt].NetAudioPri)
                {
                    tBuf.trgCfg[cnt].NetAudioPri = trgBuf[cnt].NetAudioPri;
                    mdf = true;
                }
                if (trgBuf[cnt].Vol != tBuf.trgCfg[cnt].Vol)
                {
                    tBuf.trgCfg[cnt].Vol = trgBuf[cnt].Vol;
                    mdf = true;
                }
                // A flagged list is rebuilt in tBuf from new copies of each item, so the two lists
                // share no items afterwards, then saved to the XML store.
                if ((bTuneMdfFlag & (1 << cnt)) != 0)
                {
                    tBuf.trgCfg[cnt].TuneList.Clear();
                    for (int i = 0; i < trgBuf[cnt].TuneList.Count; i++)
                    {
                        CAudioFileInfo temp = new CAudioFileInfo();
                        trgBuf[cnt].TuneList[i].AudioFileCopy(temp);
                        tBuf.trgCfg[cnt].TuneList.Add(temp);
                    }

                    // Contact numbers passed to the XML store are one-based: index 0 is contact 1.
                    XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, (byte)(cnt + 1),
                                                        tBuf.trgCfg[cnt].TuneList, tBuf.trgCfg[cnt].OutTerminalList,
                                                        eXmlTrgMdfType.TUNE_LIST);
                }
                if ((bTerminalMdfFlag & (1 << cnt)) != 0)
                {
                    tBuf.trgCfg[cnt].OutTerminalList.Clear();
                    for (int i = 0; i < trgBuf[cnt].OutTerminalList.Count; i++)
                    {
                        CGrpEqtInfo temp = new CGrpEqtInfo();
                        trgBuf[cnt].OutTerminalList[i].TerminalEqtInfoCopy(temp);
                        tBuf.trgCfg[cnt].OutTerminalList.Add(temp);
                    }

                    XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, (byte)(cnt+1), 
                                                        tBuf.trgCfg[cnt].TuneList, tBuf.trgCfg[cnt].OutTerminalList, 
                                                        eXmlTrgMdfType.TERMINAL_LIST);
                }
            }

            // One command covers all contacts and is sent when any scalar field or any list
            // changed; otherwise an information message is shown instead.
            if (((bTuneMdfFlag != 0) || (bTerminalMdfFlag != 0)) || (mdf == true))
            {
                // The command goes to the device's stored IP address and port.
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 32);
            }
            else
            {
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, 
                            MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Both masks are cleared whether or not a command was sent.
            bTuneMdfFlag = 0;
            bTerminalMdfFlag = 0;
        }

        /// <summary>
        /// Loads a device into the page; must run before any handler, since they all index trgBuf
        /// and read tBuf.
        /// </summary>
        public void InitParameterAndUpUI(CTerminalInfo tbuf)
        {
            tBuf = tbuf;

            if (trgBuf != null)
            {
                trgBuf = null;
            }

            // Builds one working entry per fire channel, copying the scalars and copying each
            // audio file and output terminal into a new object so list edits do not reach tBuf
            // before apply.
            trgBuf = new ObservableCollection<CTrgContactContext>();
            for (int cnt = 0; cnt < tBuf.faCfg.fireChCtn; cnt++)
            {
                CTrgContactContext temp = new CTrgContactContext();
                temp.DelayTime = tBuf.trgCfg[cnt].DelayTime;
                temp.TrgMode = tBuf.trgCfg[cnt].TrgMode;
                temp.MsgType = tBuf.trgCfg[cnt].MsgType;
                temp.PlayMode = tBuf.trgCfg[cnt].PlayMode;
                temp.GrpIP = tBuf.trgCfg[cnt].GrpIP;
                temp.GrpPort = tBuf.trgCfg[cnt].GrpPort;
                temp.NetAudioPri = tBuf.trgCfg[cnt].NetAudioPri;
                temp.Vol = tBuf.trgCfg[cnt].Vol;

                for (int j = 0; j < tBuf.trgCfg[cnt].TuneList.Count; j++)
                {
                    CAudioFileInfo tempt = new CAudioFileInfo();
                    tBuf.trgCfg[cnt].TuneList[j].AudioFileCopy(tempt);
                    temp.TuneList.Add(tempt);
                }

                for (int j = 0; j < tBuf.trgCfg[cnt].OutTerminalList.Count; j++)
                {
                    CGrpEqtInfo termp = new CGrpEqtInfo();
                    tBuf.trgCfg[cnt].OutTerminalList[j].TerminalEqtInfoCopy(termp);
                    temp.OutTerminalList.Add(termp);
                }

                trgBuf.Add(temp);
            }

            // The shared child controls are re-initialised for each device but added to their
            // panels only on the first load, so repeated loads do not add them twice.
            tcomp.InitCommUI(tBuf);
            if (spEqtComParam.Children.Count == 0)
            {
                spEqtComParam.Children.Add(tcomp);
            }

            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }

            // This has to come after trgBuf is filled, since it indexes trgBuf[curContactIndex].
            // A newly loaded device starts at its first contact.
            curContactIndex = 0;
            sSetCurTrgValue();

            // Channels 1 to 16 are bound unconditionally; strFireChSt is indexed from 0, so
            // channel 1 uses entry 0.
            imageCh1St.DataContext = tBuf.faCfg.strFireChSt[0];
            imageCh2St.DataContext = tBuf.faCfg.strFireChSt[1];
            imageCh3St.DataContext = tBuf.faCfg.strFireChSt[2];
            imageCh4St.DataContext = tBuf.faCfg.strFireChSt[3];
            imageCh5St.DataContext = tBuf.faCfg.strFireChSt[4];
            imageCh6St.DataContext = tBuf.faCfg.strFireChSt[5];
            imageCh7St.DataContext = tBuf.faCfg.strFireChSt[6];
            imageCh8St.DataContext = tBuf.faCfg.strFireChSt[7];

            imageCh9St.DataContext = tBuf.faCfg.strFireChSt[8];
            imageCh10St.DataContext = tBuf.faCfg.strFireChSt[9];
            imageCh11St.DataContext = tBuf.faCfg.strFireChSt[10];
            imageCh12St.DataContext = tBuf.faCfg.strFireChSt[11];
            imageCh13St.DataContext = tBuf.faCfg.strFireChSt[12];
            imageCh14St.DataContext = tBuf.faCfg.strFireChSt[13];
            imageCh15St.DataContext = tBuf.faCfg.strFireChSt[14];
            imageCh16St.DataContext = tBuf.faCfg.strFireChSt[15];

            // A 16-channel panel hides the labels of channels 17 to 32; any other count shows them
            // and binds images for channels 17 to 32, so strFireChSt needs 32 entries in that
            // case.
            if (tBuf.faCfg.fireChCtn == 16)
            {
                labCh17.Visibility = System.Windows.Visibility.Hidden;
                labCh18.Visibility = System.Windows.Visibility.Hidden;
                labCh19.Visibility = System.Windows.Visibility.Hidden;
                labCh20.Visibility = System.Windows.Visibility.Hidden;
                labCh21.Visibility = System.Windows.Visibility.Hidden;
                labCh22.Visibility = System.Windows.Visibility.Hidden;
                labCh23.Visibility = System.Windows.Visibility.Hidden;
                labCh24.Visibility = System.Windows.Visibility.Hidden;
                labCh25.Visibility = System.Windows.Visibility.Hidden;
                labCh26.Visibility = System.Windows.Visibility.Hidden;
                labCh27.Visibility = System.Windows.Visibility.Hidden;
                labCh28.Visibility = System.Windows.Visibility.Hidden;
                labCh29.Visibility = System.Windows.Visibility.Hidden;
                labCh30.Visibility = System.Windows.Visibility.Hidden;
                labCh31.Visibility = System.Windows.Visibility.Hidden;
                labCh32.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // A page reused after a 16-channel panel shows the upper labels again.
                for (int ch = 17; ch <= 32; ch++)
                    ((Label)FindName("labCh" + ch)).Visibility = System.Windows.Visibility.Visible;
                imageCh17St.DataContext = tBuf.faCfg.strFireChSt[16];
                imageCh18St.DataContext = tBuf.faCfg.strFireChSt[17];
                imageCh19St.DataContext = tBuf.faCfg.strFireChSt[18];
                imageCh20St.DataContext = tBuf.faCfg.strFireChSt[19];
                imageCh21St.DataContext = tBuf.faCfg.strFireChSt[20];
                imageCh22St.DataContext = tBuf.faCfg.strFireChSt[21];
                imageCh23St.DataContext = tBuf.faCfg.strFireChSt[22];
                imageCh24St.DataContext = tBuf.faCfg.strFireChSt[23];

                imageCh25St.DataContext = tBuf.faCfg.strFireChSt[24];
                imageCh26St.DataContext = tBuf.faCfg.strFireChSt[25];
                imageCh27St.DataContext = tBuf.faCfg.strFireChSt[26];
                imageCh28St.DataContext = tBuf.faCfg.strFireChSt[27];
                imageCh29St.DataContext = tBuf.faCfg.strFireChSt[28];
                imageCh30St.DataContext = tBuf.faCfg.strFireChSt[29];
                imageCh31St.DataContext = tBuf.faCfg.strFireChSt[30];
                imageCh32St.DataContext = tBuf.faCfg.strFireChSt[31];
            }


            //ListView item 拖动监视
            ltviewTrgSongListCtl.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ltviewTrgSongListCtl_MouseLeftButtonDown), true);
        }

        /// <summary>
        /// Double-click with a row selected removes it; with no selection it opens the add-file
        /// dialog, whose handler ignores its event arguments, so null is passed.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                DelUserSelSong();
            }
            else
            {
                pmenuTrgAddAudioFileCtl_Click(sender, null);
            }
        }

        /// <summary>
        /// Removes the selected audio file of the current contact and flags its list; every caller
        /// checks SelectedIndex != -1 first.
        /// </summary>
        private void DelUserSelSong()
        {
            trgBuf[curContactIndex].TuneList.RemoveAt((int)ltviewTrgSongListCtl.SelectedIndex);
            bTuneMdfFlag |= (1 << curContactIndex);

            sPopMenuTuneBtnEnable();
        }

        /// <summary>
        /// Opens a multi-select dialog for mp3 and wav files and appends each chosen path as a new
        /// entry.
        /// </summary>
        private void pmenuTrgAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Filter = "audio files |*.mp3;*.wav;";
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
            {                
                // The count before adding is the index of the first new entry: with 3 files listed
                // and 2 chosen, the new ones land at 3 and 4, and 3 is passed to ParseAudioFile.
                int oldIndex = trgBuf[curContactIndex].TuneList.Count;

                foreach (string filename in dlg.FileNames)
                {
                    CAudioFileInfo temp = new CAudioFileInfo();
                    temp.Name = filename;

                    trgBuf[curContactIndex].TuneList.Add(temp);

                    bTuneMdfFlag |= (1 << curContactIndex);
                }

                CommFunction.ParseAudioFile(trgBuf[curContactIndex].TuneList, oldIndex);

                sPopMenuTuneBtnEnable();
            }
        }

        private void pmenTrgAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                DelUserSelSong();
            }
        }

        private void ltviewTrgSongListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete) && (ltviewTrgSongListCtl.SelectedIndex != -1))
            {
                DelUserSelSong();
            }
        }

        /// <summary>
        /// On an already empty list this returns without asking; otherwise the list is cleared only
        /// after the user confirms with OK.
        /// </summary>
        private void pmenTrgAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (trgBuf[curContactIndex].TuneList.Count <= 0)
            {
                return;
            }

            if (MessageBox.Show(this.FindResource("terminal_taskturninfop") as string, this.TryFindResource("pangel_TIPS") as string, 
                 MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                trgBuf[curContactIndex].TuneList.Clear();
                bTuneMdfFlag |= (1 << curContactIndex);

                sPopMenuTuneBtnEnable();
            }
        }

        /// <summary>
        /// Merges a set of chosen terminals into the current contact's output list, matching tID
        /// against EqtNum; an empty set returns at once.
        /// </summary>
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            if (terminal.Count <= 0)
            {
                return;
            }

            foreach (CTerminalInfo temp in terminal)
            {               
                bool find = false;
                for (int cnt = 0; cnt < trgBuf[curContactIndex].OutTerminalList.Count; cnt++)
                {
                    if (trgBuf[curContactIndex].OutTerminalList[cnt].tID == temp.EqtNum)
                    {
                        // For a terminal already listed, only EqtType 17 with EqtExType 1 has its
                        // zone selection updated, and the contact is flagged only when that value
                        // differs.
                        if ((temp.EqtType == 17) && (temp.EqtExType == 1))
                        {
                            if (trgBuf[curContactIndex].OutTerminalList[cnt].ZoneSelStatuse != temp.SelZone)
                            {
                                trgBuf[curContactIndex].OutTerminalList[cnt].ZoneSelStatuse = temp.SelZone;
                                bTerminalMdfFlag |= 1 << curContactIndex;
                            }
                        }

                        find = true;
                        break;
                    }
                }


                // Terminals not yet listed are appended with name, address, port, number, type and
                // zone selection copied, and each append flags the contact.
                if (!find)
                {
                    CGrpEqtInfo newTemp = new CGrpEqtInfo();
               
                    newTemp.tName = temp.EqtName;
                    newTemp.tIP = temp.EqtIpAdr;
                    newTemp.tPort = temp.EqtPort;
                    newTemp.tID = temp.EqtNum;
                    newTemp.tType = temp.EqtType;
                    newTemp.ZoneSelStatuse = temp.SelZone;

                    trgBuf[curContactIndex].OutTerminalList.Add(newTemp);

                    bTerminalMdfFlag |= 1 << curContactIndex;
                    sPopMenuTerminalBtnEnable();
                }
            }
        }

        /// <summary>
        /// Raised to request terminals to add; its sender is a CIntercomDestEqtPar request object
        /// rather than this page.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;

        /// <summary>
        /// Double-click with no selection requests terminals to add; on a selected row it removes
        /// that row.
        /// </summary>
        private void ltviewTrgOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewTrgOutTerminalCtl.SelectedIndex == -1)
            {
                pmenuTrgAddOutputTCtl_Click(sender, e);
            }
            else
            {
                trgBuf[curContactIndex].OutTerminalList.RemoveAt((int)ltviewTrgOutTerminalCtl.SelectedIndex);

                bTerminalMdfFlag |= 1 << curContactIndex;
                sPopMenuTerminalBtnEnable();
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; otherwise the request carries eqt_type 15 with
        /// enableFilter false.
        /// </summary>
        private void pmenuTrgAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar temp = new CIntercomDestEqtPar();

                temp.eqt_type = 15;
                temp.enableFilter = false;

                GetSystTerminalHandlerMsg.Invoke(temp, e);
            }
        }

        /// <summary>
        /// Only Delete acts; it reuses the menu handler, which ignores its event arguments.
        /// </summary>
        private void ltviewTrgOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }

            pmenTrgDelEqtOutputTCtl_Click(sender, null);
        }

        /// <summary>
        /// Removes the selected output terminal and flags the contact's list; with no selection
        /// nothing happens.
        /// </summary>
        private void pmenTrgDelEqtOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewTrgOutTerminalCtl.SelectedIndex != -1)
            {
                trgBuf[curContactIndex].OutTerminalList.RemoveAt((int)ltviewTrgOutTerminalCtl.SelectedIndex);

                bTerminalMdfFlag |= 1 << curContactIndex;
                sPopMenuTerminalBtnEnable();
            }
        }

        /// <summary>
        /// Same confirm-then-clear pattern as the audio-file Empty item, applied to output
        /// terminals.
        /// </summary>
        private void pmentTrgEqtEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (trgBuf[curContactIndex].OutTerminalList.Count <= 0)
            {
                return;
            }

            if (MessageBox.Show(this.FindResource("netplayer_rmallprompt") as string, this.TryFindResource("pangel_TIPS") as string, 
                 MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                trgBuf[curContactIndex].OutTerminalList.Clear();
                bTerminalMdfFlag |= 1 << curContactIndex;
                sPopMenuTerminalBtnEnable();
            }
        }

        /// <summary>
        /// Moves the dragged file to the row under the cursor. The change is written to the XML
        /// store at once and marked in bTuneMdfFlag, so Apply copies the new order into tBuf.
        /// </summary>
        private void ltviewTrgSongListCtl_Drop(object sender, DragEventArgs e)
        {
            // Only a CAudioFileInfo payload is handled; any other drop is ignored.
            CAudioFileInfo srcData = (CAudioFileInfo)e.Data.GetData(typeof(CAudioFileInfo));

            if (srcData == null)
            {
                return;
            }

            // The list's ItemsSource is the current contact's TuneList, so the item index is also
            // the TuneList index.
            int oldIndex = ltviewTrgSongListCtl.Items.IndexOf(srcData);

            // No row under the cursor, or a drop onto the dragged row itself, changes nothing.
            if ((trgItemUnderDragCursor == -1) ||
                (trgItemUnderDragCursor == oldIndex))
            {
                return;
            }

            int newIndex = trgItemUnderDragCursor;

            CAudioFileInfo temp = trgBuf[curContactIndex].TuneList[oldIndex];

            // Remove, then insert at the target index: dragging A from row 0 onto row 2 of A,B,C,D
            // gives B,C,A,D, and dragging D from row 3 onto row 1 gives A,D,B,C.
            trgBuf[curContactIndex].TuneList.RemoveAt(oldIndex);
            trgBuf[curContactIndex].TuneList.Insert(newIndex, temp);

            ltviewTrgSongListCtl.SelectedIndex = newIndex;
            bTuneMdfFlag |= (1 << curContactIndex);

            XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, (byte)(curContactIndex + 1),
                                                    trgBuf[curContactIndex].TuneList, null,
                                                    eXmlTrgMdfType.TUNE_LIST);
        }

        /// <summary>
        /// Resets the target to -1 on every call, so leaving all rows clears it, then records and
        /// selects the row under the cursor as feedback. Only Move drags are tracked, matching the
        /// effect MouseMove starts.
        /// </summary>
        private void ltviewTrgSongListCtl_DragOver(object sender, DragEventArgs e)
        {
          trgItemUnderDragCursor = -1;
          if (e.Effects == DragDropEffects.Move)
          {
              for (int i = 0; i < ltviewTrgSongListCtl.Items.Count; i++)
              {
                  ListBoxItem item = CommFunction.GetListViewItem(ltviewTrgSongListCtl, i);
                  if (item != null && CommFunction.IsMouseOverListItem(item))
                  {
                      trgItemUnderDragCursor = i;
                      ltviewTrgSongListCtl.SelectedIndex = i;
                      break;
                  }
              }
          }

          return;
        }

        /// <summary>
        /// Starts a move drag of the selected audio file when the press began on the list and the
        /// button is still down. DoDragDrop returns only when the drag ends, and the flag is then
        /// cleared, so one press starts at most one drag.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            if (trgBtnPushFlag && ltviewTrgSongListCtl.SelectedIndex != -1
                && e.LeftButton == MouseButtonState.Pressed)
            {
                CAudioFileInfo srcData = ltviewTrgSongListCtl.SelectedItem as CAudioFileInfo;
                if (srcData != null)
                { 
                    DragDrop.DoDragDrop(ltviewTrgSongListCtl, srcData, DragDropEffects.Move);
                }
            }
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Releasing the button cancels a pending drag start.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Registered in InitParameterAndUpUI with handledEventsToo set, because ListView marks
        /// this event handled when it selects a row and a plain handler would not run.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = true;
        }

        /// <summary>
        /// Leaving the list also cancels a pending drag start.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            trgBtnPushFlag = false;
        }
    }
}
