/*
 * A WPF user control that shows and edits one terminal's communication settings: name, id,
 * priority or priority source, life time, plus group and status indicators. InitCommUI must run
 * first; it keeps the terminal object in tBuf, binds the text boxes to it, and shows, hides or
 * presets controls by equipment type and extended mode. The key and focus handlers then check each
 * field through CommFunction helpers. Name changes and priority-source changes are sent to the
 * terminal's IP address and port as configuration commands. Return or Tab moves focus from name to
 * id, priority, life time and back to name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// Interaction logic for TermianlComm.xaml
    /// </summary>
    public partial class TermianlComm : UserControl
    {
        /// <summary>
        /// The terminal being edited, set by InitCommUI; every handler reads it, so InitCommUI has
        /// to run before any input event reaches the control.
        /// </summary>
        CTerminalInfo tBuf;
        /// <summary>
        /// Raised by EnableSwFoce with a CDetEqtIdPar as sender and null event args; after the call
        /// returns, its alreadyBeingFlag decides whether the new id is rejected as taken.
        /// </summary>
        public event System.EventHandler EqtIdChangedMsg;
        public TermianlComm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binds name, id and life time to tmn for every type, then picks which priority editor and
        /// status indicators apply to its EqtType and EqtExType.
        /// </summary>
        public void InitCommUI(CTerminalInfo tmn)
        {
            tBuf = tmn;
            tboxEqtNameCtl.DataContext = tBuf;
            tboxEqtIdCtl.DataContext = tBuf;
            tboxLifeTimeClt.DataContext = tBuf;
            // Input meters edit priority as a number in tboxPriCtl; the priority-source combo and
            // zone id label are hidden.
            if(tBuf.EqtType == EV_EQT_TYPE.et_inputMtr)
            {
                cboxSelPriOutputAudioCtl.Visibility = Visibility.Collapsed;
                lb8ZoneIdDisplay.Visibility = Visibility.Collapsed;
                tboxPriCtl.DataContext = tBuf;
            }
            else if ((tBuf.EqtType == EV_EQT_TYPE.et_amplifier) || (tBuf.EqtType == EV_EQT_TYPE.et_wallControl))
            {
                // The stored byte is used directly as the combo index, so the combo item order
                // must match the AMPLIFIER_PRI_CTL values.
                cboxSelPriOutputAudioCtl.SelectedIndex = (tBuf.EqtType == EV_EQT_TYPE.et_amplifier)?(int)tBuf.ampCfg.CfgNetLocalPriCtl : (int)tBuf.wallCfg.CfgNetLoaclPri;
                tboxPriCtl.Visibility = Visibility.Collapsed;
                lb8ZoneIdDisplay.Visibility = Visibility.Collapsed;
                
            }
            else if (tBuf.EqtType == EV_EQT_TYPE.et_decoder)
            {
                // A decoder in emn_aproctrl mode is laid out like an input meter; any other
                // decoder uses the combo and also hides the id display label.
                if (tBuf.EqtExType == EV_ExtendEqtModeNum.emn_aproctrl)
                {
                    cboxSelPriOutputAudioCtl.Visibility = Visibility.Collapsed;
                    lb8ZoneIdDisplay.Visibility = Visibility.Collapsed;
                    tboxPriCtl.DataContext = tBuf;
                    if (tBuf.EqtExType == EV_ExtendEqtModeNum.emn_ipsftconf)
                    {
                        tboxPriCtl.IsEnabled = false;
                    }
                }
                else 
                {
                    cboxSelPriOutputAudioCtl.SelectedIndex = (int)tBuf.decoderCfg.CfgNetLocalPriCtl;
                    tboxPriCtl.Visibility = Visibility.Collapsed;
                    laEqtIdDisplay.Visibility = Visibility.Collapsed;
                    // SD-card decoders hide the SD status image and its text.
                    if (tBuf.EqtExType == EV_ExtendEqtModeNum.emn_sdCard)
                    {
                        imageSdStCtl.Visibility = Visibility.Collapsed;
                        labSdStText.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // Any remaining type gets the numeric priority box, as input meters do.
                cboxSelPriOutputAudioCtl.Visibility = Visibility.Collapsed;
                tboxPriCtl.DataContext = tBuf;
                lb8ZoneIdDisplay.Visibility = Visibility.Collapsed;
            }

            // Group id labels are bound for every equipment type.
            lbUserGrpId.DataContext = tBuf;
            lbMicGrpId.DataContext = tBuf;

            // These types show SD status and never show the PSTN line text; a wall control in
            // SD-card mode instead hides SD status and locks the priority-source combo.
            if ((tBuf.EqtType == EV_EQT_TYPE.et_audioPlayer) || 
                (tBuf.EqtType == EV_EQT_TYPE.et_SafetyControl) || 
                (tBuf.EqtType == EV_EQT_TYPE.et_wallControl) || 
                (tBuf.EqtType == EV_EQT_TYPE.et_inputMtr) || 
                (tBuf.EqtType == EV_EQT_TYPE.et_decoder))
            {
                if (tBuf.EqtType == EV_EQT_TYPE.et_wallControl && tBuf.EqtExType == EV_ExtendEqtModeNum.emn_sdCard)
                {
                    imageSdStCtl.Visibility = Visibility.Collapsed;
                    labSdStText.Visibility = Visibility.Collapsed;
                    cboxSelPriOutputAudioCtl.IsEnabled = false;
                }
                else
                {
                    imageSdStCtl.DataContext = tBuf;
                }
                
                labPstnLineStText.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Other types hide SD status; a phone interface binds its PSTN line image to the
                // phoneInterfce sub-object rather than to tBuf itself.
                imageSdStCtl.Visibility = Visibility.Collapsed;
                labSdStText.Visibility = Visibility.Collapsed;
                if (tBuf.EqtType == EV_EQT_TYPE.et_phoneInterface)
                {
                    imagePstnLineStCtl.DataContext = tBuf.phoneInterfce;
                }
                else
                {
                    labPstnLineStText.Visibility = Visibility.Collapsed;
                    imagePstnLineStCtl.Visibility = Visibility.Collapsed;
                    imageSdStCtl.Visibility = Visibility.Collapsed;
                    labSdStText.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// On Return or Tab, empty text goes to EqtNameErrorPrompt with the current stored name;
        /// otherwise a changed name is saved and sent, and focus moves to the id box either way.
        /// </summary>
        private void tboxEqtNameCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (tboxEqtNameCtl.Text == "")
                {
                    CommFunction.EqtNameErrorPrompt(tboxEqtNameCtl, tBuf.EqtName, TryFindResource("cfg_eqt_name_p") as string);
                }
                else
                {
                    if (tBuf.EqtName != tboxEqtNameCtl.Text)
                    {
                        // Names are capped at 12 characters, e.g. a 15-character entry
                        // "ABCDEFGHIJKLMNO" is stored as "ABCDEFGHIJKL".
                        tBuf.EqtName = tboxEqtNameCtl.Text.Substring(0, (tboxEqtNameCtl.Text.Length > 12) ? 12 : tboxEqtNameCtl.Text.Length);
                        CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, (byte)TerminalOperateMode.tmn_opemd_modiName);
                    }
                    tboxEqtIdCtl.SelectAll();
                    tboxEqtIdCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Covers leaving the box without Return or Tab; when KeyDown has already stored a name of
        /// up to 12 characters, the texts match here and no second command is sent.
        /// </summary>
        private void tboxEqtNameCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tBuf.EqtName != tboxEqtNameCtl.Text)
            {
                if (string.IsNullOrEmpty(tboxEqtNameCtl.Text))
                {
                    CommFunction.EqtNameErrorPrompt(tboxEqtNameCtl, tBuf.EqtName, TryFindResource("cfg_eqt_name_p") as string);
                }
                else
                {

                    tBuf.EqtName = tboxEqtNameCtl.Text.Substring(0, (tboxEqtNameCtl.Text.Length > 12) ? 12 : tboxEqtNameCtl.Text.Length);
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, (byte)TerminalOperateMode.tmn_opemd_modiName);
                }
            }
        }
        /// <summary>
        /// Returns true when the id text is unchanged, or is changed, not taken and passes the
        /// range check; returns false after showing an error otherwise.
        /// </summary>
        private bool EnableSwFoce()
        {
            bool retFlag = true;
            int newCfgId;
            // Non-numeric text, e.g. "12a", fails to parse and is reported together with the
            // current EqtNum.
            if (!int.TryParse(tboxEqtIdCtl.Text, out newCfgId))
            {
                CommFunction.EqtIdInputErrorMessage(tboxEqtIdCtl, tBuf.EqtNum.ToString(), TryFindResource("cfg_eqt_id_num_error_p") as string);
                return false;
            }
            // An id equal to the current one skips the duplicate and range checks.
            if (newCfgId != tBuf.EqtNum)
            {
                CDetEqtIdPar tmp = new CDetEqtIdPar(tBuf.EqtType, newCfgId);
                // With no subscriber, alreadyBeingFlag keeps whatever value CDetEqtIdPar's
                // constructor gave it.
                if (EqtIdChangedMsg != null)
                    EqtIdChangedMsg(tmp, null);
                if (!tmp.alreadyBeingFlag)
                {
                    // The range helper receives both the text box and tBuf; e.g. "70000" parses
                    // and is not taken, but falls outside 0 to 65535 and is rejected.
                    if (!CommFunction.EqtInputRangeEqtIdDet(tboxEqtIdCtl, tBuf, 0, 65535))
                    {
                        CommFunction.EqtIdInputErrorMessage(tboxEqtIdCtl, tBuf.EqtNum.ToString(), TryFindResource("cfg_eqt_id_num_error_p") as string);
                        retFlag = false;
                    }
                }
                else
                {
                    CommFunction.EqtIdInputErrorMessage(tboxEqtIdCtl, tBuf.EqtNum.ToString(), TryFindResource("cfg_eqt_id_num_be_p") as string);
                    retFlag = false;
                }
            }
            return retFlag;
        }
        /// <summary>
        /// KeyInputSpaceDet sees every key first; focus moves on to priority only when the id is
        /// accepted.
        /// </summary>
        private void tboxEqtIdCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (EnableSwFoce())
                {
                    tboxPriCtl.SelectAll();
                    tboxPriCtl.Focus();
                }
            }
        }

        /// <summary>
        /// The result is ignored here; any error message comes from EnableSwFoce itself.
        /// </summary>
        private void tboxEqtIdCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            EnableSwFoce();
        }

        private void tboxPriCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                // Priority must be between 0 and 255; on failure the error message gets the stored
                // EqtPriority.
                if (!CommFunction.EqtInputRangePriDet(tboxPriCtl, tBuf, 0, 255))
                {
                    CommFunction.EqtPriInputErrorMessage(tboxPriCtl, tBuf.EqtPriority.ToString(), TryFindResource("cfg_eqt_pir_num_error_p") as string);
                }
                else
                {
                    tboxLifeTimeClt.SelectAll();
                    tboxLifeTimeClt.Focus();
                }
            }
        }

        private void tboxPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtInputRangePriDet(tboxPriCtl, tBuf, 0, 255);
        }

        /// <summary>
        /// Any combo index other than okCtlFromAd5700Touchpad counts as V54. The stored value
        /// changes only when it holds the opposite one of these two values, so a stored value that
        /// is neither is left as is and nothing is sent.
        /// </summary>
        void cboxSelPriDet()
        {
            bool sendFlag = false;
            if (cboxSelPriOutputAudioCtl.SelectedIndex == (int)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad)
            {
                if (tBuf.EqtType == EV_EQT_TYPE.et_amplifier)
                {
                    if (tBuf.ampCfg.CfgNetLocalPriCtl == (byte)AMPLIFIER_PRI_CTL.okCtlFromV54)
                    {
                        tBuf.ampCfg.CfgNetLocalPriCtl = (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad;
                        sendFlag = true;
                    }
                }
                else if (tBuf.EqtType == EV_EQT_TYPE.et_decoder)
                {
                    if (tBuf.decoderCfg.CfgNetLocalPriCtl == (byte)AMPLIFIER_PRI_CTL.okCtlFromV54)
                    {
                        tBuf.decoderCfg.CfgNetLocalPriCtl = (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad;
                        sendFlag = true;
                    }
                }
                else if (tBuf.EqtType == EV_EQT_TYPE.et_wallControl)
                {
                    if (tBuf.wallCfg.CfgNetLoaclPri == (byte)AMPLIFIER_PRI_CTL.okCtlFromV54)
                    {
                        tBuf.wallCfg.CfgNetLoaclPri = (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad;
                        sendFlag = true;
                    }

                }
            }
            else
            {
                if (tBuf.EqtType == EV_EQT_TYPE.et_amplifier)
                {
                    if (tBuf.ampCfg.CfgNetLocalPriCtl == (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad)
                    {
                        tBuf.ampCfg.CfgNetLocalPriCtl = (byte)AMPLIFIER_PRI_CTL.okCtlFromV54;
                        sendFlag = true;
                    }
                }
                else if (tBuf.EqtType == EV_EQT_TYPE.et_decoder)
                {
                    if (tBuf.decoderCfg.CfgNetLocalPriCtl == (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad)
                    {
                        tBuf.decoderCfg.CfgNetLocalPriCtl = (byte)AMPLIFIER_PRI_CTL.okCtlFromV54;
                        sendFlag = true;
                    }
                }
                else if (tBuf.EqtType == EV_EQT_TYPE.et_wallControl)
                {
                    if (tBuf.wallCfg.CfgNetLoaclPri == (byte)AMPLIFIER_PRI_CTL.okCtlFromAd5700Touchpad)
                    {
                        tBuf.wallCfg.CfgNetLoaclPri = (byte)AMPLIFIER_PRI_CTL.okCtlFromV54;
                        sendFlag = true;
                    }

                }
            }
            // The command goes out only on an actual change, so repeated calls with the same
            // selection send nothing.
            if (sendFlag)
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, (byte)TerminalOperateMode.tmn_opemd_nginSelPri);
            }
        }
        /// <summary>
        /// Return or Tab applies the selection, then moves on to life time.
        /// </summary>
        private void cboxSelPriOutputAudioCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                cboxSelPriDet();
                tboxLifeTimeClt.SelectAll();
                tboxLifeTimeClt.Focus();
            }
        }

        /// <summary>
        /// Closing the drop-down applies the selection; a later Return re-runs the check but sends
        /// nothing because the stored value already matches.
        /// </summary>
        private void cboxSelPriOutputAudioCtl_DropDownClosed(object sender, System.EventArgs e)
        {
            cboxSelPriDet();
        }

        private void tboxLifeTimeClt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                // Life time must be between 6 and 100; a valid value sends focus back to the name
                // box, closing the cycle.
                if (!CommFunction.EqtInputRangeLiveTimeDet(tboxLifeTimeClt, tBuf, 6, 100))
                {
                    CommFunction.DisplayLifeErrorInfoMessage(tboxLifeTimeClt, tBuf.EqtLifeTime.ToString(), TryFindResource("cfg_eqt_lifetime_error_p") as string);
                }
                else
                {
                    tboxEqtNameCtl.SelectAll();
                    tboxEqtNameCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Leaving the box runs the same 6 to 100 check without showing the error message.
        /// </summary>
        private void tboxLifeTimeClt_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtInputRangeLiveTimeDet(tboxLifeTimeClt, tBuf, 6, 100);
        }

    }
}
