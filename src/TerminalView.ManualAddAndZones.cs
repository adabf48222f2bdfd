/*
 * Lets the operator add a terminal record by hand and edit a terminal's zone selection in a
 * separate window. ManualToolAddTermianl fills a CTerminalInfo with fixed defaults and a name that
 * depend on the type. It loads trigger settings from XML on the UI dispatcher, then appends the
 * record to terminalStList and updates the total label. A double-click finds the selected terminal
 * in CommFunction.terminalGroup and opens an ExZoneSelWd for it. When that window closes,
 * UserSelZoneEndCallBackFn compares the terminal's zone status with the snapshot kept in the
 * shared fields UseZoneSelSelinfo and UserZoneSel, and writes it through XmlOperation if it
 * changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using NPOI.HSSF.UserModel;
using System.Windows.Threading;
using System.Net;
using size_t = System.UInt32;
using byte_t = System.Byte;

using CSCore;
using System.Threading;

using System.Net.Sockets;
using SelmeTro.Terminal;


namespace SelmeTro
{
    /// <summary>
    /// Interaction logic for TerminalView.xaml
    /// </summary>
    public partial class TerminalView : Page
    {
        /// <summary>
        /// The int value of type picks the branch, and exType only picks the name for types 12 and
        /// 17. An unmatched type, or type 17 with an unmatched exType, returns before the Add, so
        /// the list, the label and the log stay unchanged.
        /// </summary>
        public void ManualToolAddTermianl(eSysEqtType type,eSysEqtType exType )
        {
            // Declared outside the loop because the dispatcher lambda below captures it.
            int i;
            //终端参数设置
            CTerminalInfo tinfo = new CTerminalInfo(type, exType);
            tinfo.StrWorkAudio = this.TryFindResource("cfg_eqt_audio_st_idle") as string;
            // Number of trigger entries set up after the type branch; it stays 1 except for type
            // 15, which raises it to the fire channel count.
            int fireReNameCtn = 1;

            // Numbering follows the list size, so with 4 terminals listed the new one gets number
            // 5.
            tinfo.EqtNum = terminalStList.Count + 1;
            tinfo.EqtType = (int)type; //设备类型
            tinfo.WorkState = 1;
            tinfo.EqtStateStr = global::SelmeTro.Properties.Settings.Default.strTerminalOnline;//在线状态  
            tinfo.SdcardState = global::SelmeTro.Properties.Settings.Default.strSdCardNone;
            // Both bytes are written as decimal text, so number 300 gives high byte 1 and low byte
            // 44, which is "66:88:66:88:1:44".
            tinfo.EqtMac = "66:88:66:88:" + ((byte)(tinfo.EqtNum >> 8)).ToString() + ":" + ((byte)tinfo.EqtNum).ToString();
            tinfo.EqtLifeTime = 4;
            tinfo.EqtPriority = 0;
            tinfo.EqtIpAdr = IPAddress.Parse("192.168." + "0" + "."
                + ((byte)tinfo.EqtNum).ToString()); //设置IP地址
            tinfo.EqtSubMask = IPAddress.Parse("255.255.255.0");//子网掩码
            tinfo.EqtGatway = IPAddress.Parse("192.168." + "0" + "." + "1");//网关
            tinfo.EqtGrpAdr = IPAddress.Parse("0.0.0.0"); //所在组地址
            // Each terminal gets its own group port, so number 5 gives 20005.
            tinfo.EqtGrpPort = 20000 + tinfo.EqtNum;  //所在组端口
            tinfo.EqtVolume = 68; //音量
            tinfo.CfgServerSel = 1;
            tinfo.CfgDHCPSave = 0;
            tinfo.CfgDHCPCtl = 0;
            tinfo.EqtVolume = 68;
            tinfo.EqBassf = 60;
            tinfo.EqTrebf = 10;
            //设备条目为音箱
            if (tinfo.EqtType == 11)
            {

                // TryFindResource returns null for a missing key, and concatenation treats null as
                // empty, so the name then falls back to the bare number.
                tinfo.EqtName = TryFindResource("m_add_Cobinet_name") as string + tinfo.EqtNum.ToString();
                tinfo.ampCfg.ZoneSt = 0;
                tinfo.ampCfg.StrZoneSt = global::SelmeTro.Properties.Settings.Default.strZoneNormal;
                tinfo.ampCfg.PowerSt = 0;
                tinfo.ampCfg.StrDcSt = global::SelmeTro.Properties.Settings.Default.strDcPowerN;
                tinfo.ampCfg.StrAcSt = global::SelmeTro.Properties.Settings.Default.strAcPowerNormal;
                tinfo.ampCfg.AmpSt = 0;
                tinfo.ampCfg.StrAmpSt = global::SelmeTro.Properties.Settings.Default.strAmpStNormal;
                tinfo.ampCfg.Amp_temp = 26;
                tinfo.ampCfg.Amp_power = 120;
                tinfo.ampCfg.Bass_nvol = 7;
                tinfo.ampCfg.Bass_pmvol = 7;
                tinfo.ampCfg.Bass_bmvol = 7;
                tinfo.ampCfg.Bass_l1vol = 7;
                tinfo.ampCfg.Bass_l2vol = 7;

                tinfo.ampCfg.Treb_nvol = 7;
                tinfo.ampCfg.Treb_pmvol = 7;
                tinfo.ampCfg.Treb_bmvol = 7;
                tinfo.ampCfg.Treb_l1vol = 7;
                tinfo.ampCfg.Treb_l2vol = 7;

                tinfo.ampCfg.CfgNoneAudioDelayPM = 4;
                tinfo.ampCfg.CfgNoneAudioDelayBM = 4;
                tinfo.ampCfg.CfgNoneAudioDelayL1 = 4;
                tinfo.ampCfg.CfgNoneAudioDelayL2 = 4;
                tinfo.ampCfg.CfgZonErrorRange = 4;
                //设置音频状态是待机
                tinfo.StrWorkAudio = this.FindResource("cfg_eqt_audio_st_idle") as string;
                tinfo.ampCfg.CfgNetLocalPriCtl = 1;
                tinfo.ampCfg.bCfgAmpDetEnable = false;

            }
            //设备条目：壁挂
            else if (tinfo.EqtType == 12)
            {
                // Any exType other than the three listed gets the smallpos name, so this branch
                // never returns early.
                if (exType == eSysEqtType.TYPE_SYSTEM_SERVER02)
                    tinfo.EqtName = TryFindResource("m_add_Horn_name") as string + tinfo.EqtNum.ToString();

                else if (exType == eSysEqtType.TYPE_SYSTEM_SERVER01)
                    tinfo.EqtName = TryFindResource("m_add_WallP_name") as string + tinfo.EqtNum.ToString();

                else if (exType == eSysEqtType.TYPE_SYSTEM_SERVER03)
                    tinfo.EqtName = TryFindResource("m_add_yizhu_name") as string + tinfo.EqtNum.ToString();

                else
                    tinfo.EqtName = TryFindResource("m_add_smallpos_name") as string + tinfo.EqtNum.ToString();

                tinfo.smaCfg.Bass_vol = 0;
                tinfo.smaCfg.Treb_vol = 0;
            }
            else if (tinfo.EqtType == 13)
            {
                // This type overrides the shared EQ and volume defaults set above (60, 10, 68)
                // with zero.
                tinfo.EqtName = TryFindResource("m_add_wall_name") as string + tinfo.EqtNum.ToString(); ;
                tinfo.wallCfg.CfgNetLoaclPri = 0;
                tinfo.wallCfg.Bass_nvol = 0;
                tinfo.wallCfg.Bass_mvol = 0;
                tinfo.wallCfg.Bass_lvol = 0;
                tinfo.wallCfg.Treb_nvol = 0;
                tinfo.wallCfg.Treb_mvol = 0;
                tinfo.wallCfg.Treb_lvol = 0;
                tinfo.EqBassf = 0;
                tinfo.EqTrebf = 0;
                tinfo.EqtVolume = 0;
                tinfo.wallCfg.Mic_delay = 0;
                tinfo.wallCfg.Line_delay = 0;
                //设置音频状态是待机
                tinfo.StrWorkAudio = this.FindResource("cfg_eqt_audio_st_idle") as string;
                tinfo.wallCfg.MicPri   = 0;
                tinfo.wallCfg.LinePri = 0;
            }
            //设备条目： 对讲机
            else if (tinfo.EqtType == 9)
            {
                // Types 9 and 10 set the same defaults, on internetMic and rmMic respectively.
                tinfo.EqtName = TryFindResource("m_add_intercom_name") as string + tinfo.EqtNum.ToString(); ;
                tinfo.internetMic.PromptCfg = 0;
                tinfo.internetMic.PagingPromptPush = false;
                tinfo.internetMic.PagingPromptPickup = false;
                tinfo.internetMic.Calling = false;
                tinfo.internetMic.Called = false;
                tinfo.internetMic.CallNotAck = false;
                tinfo.internetMic.CallBusy = false;
                tinfo.internetMic.CallingCanel = false;
                tinfo.internetMic.Bass_vol = 0;
                tinfo.internetMic.Treb_vol = 0;
                tinfo.internetMic.CallOrPagingMicVolume = 1;
                tinfo.internetMic.CallSpVolume = 1;
            }
            //设备条目： 话筒
            else if (tinfo.EqtType == 10)
            {
                tinfo.EqtName = TryFindResource("m_add_rm_name") as string + tinfo.EqtNum.ToString(); ;
                tinfo.rmMic.PromptCfg = 0;
                tinfo.rmMic.PagingPromptPush = false;
                tinfo.rmMic.PagingPromptPickup = false;
                tinfo.rmMic.Calling = false;
                tinfo.rmMic.Called = false;
                tinfo.rmMic.CallNotAck = false;
                tinfo.rmMic.CallBusy = false;
                tinfo.rmMic.CallingCanel = false;
                tinfo.rmMic.Bass_vol = 0;
                tinfo.rmMic.Treb_vol = 0;
                tinfo.rmMic.CallOrPagingMicVolume = 1;
                tinfo.rmMic.CallSpVolume = 1;
            }
            //设备条目： 控制面板
            else if (tinfo.EqtType == 14)
            {
                tinfo.EqtName = TryFindResource("m_add_panel_name") as string + tinfo.EqtNum.ToString(); ;
                tinfo.panelCfg.Bass_vol = 0;
                tinfo.panelCfg.Treb_vol = 0;
                tinfo.panelCfg.CallPagingOrMicGain = 1;
                tinfo.panelCfg.CallSpGain = 1;
                tinfo.panelCfg.RtpIp =     IPAddress.Parse("0.0.0.0");
                tinfo.panelCfg.RtpPort =       0;
                tinfo.panelCfg.EmcDestEqtId = 0;
                tinfo.panelCfg.BusinessDestEqtId = 0;
                tinfo.panelCfg.CustomKeyWorkMode = 0;
            }
            //设备条目： 编码器
            else if (tinfo.EqtType == 16)
            {
                // Encoder defaults: a start time of 8:8:8 and an end time of 8:8:18, with RTP sent
                // to port 28168.
                tinfo.EqtName = TryFindResource("m_add_encode_name") as string + tinfo.EqtNum.ToString(); ;
                tinfo.encodeCfg.SamplingWorkMode = 0;
                tinfo.encodeCfg.  AtoNoSignalDelay = 3;
                tinfo.encodeCfg.TimingExeMode = 0;
                tinfo.encodeCfg.WeekSel = 0;
                tinfo.encodeCfg.StartHour = 8;
                tinfo.encodeCfg.StartMinute = 8;
                tinfo.encodeCfg.StartSecond = 8;
                tinfo.encodeCfg.EndHour = 8;
                tinfo.encodeCfg.EndMinute = 8;
                tinfo.encodeCfg.EndSecond = 18;
                tinfo.encodeCfg.RtpIp = IPAddress.Parse("0.0.0.0");
                tinfo.encodeCfg.RtpPort = 28168;
                tinfo.encodeCfg.SamplingRate = 1;
                tinfo.encodeCfg.SamplingGain = 0;
                tinfo.encodeCfg.EncodeFormat = 1;
                // The time strings are built from the numbers without zero padding, so they read
                // "8:8:8" and "8:8:18".
                tinfo.encodeCfg.StrStrupTime = tinfo.encodeCfg.StartHour.ToString() + ":" + tinfo.encodeCfg.StartMinute.ToString()
                    + ":" + tinfo.encodeCfg.StartSecond.ToString();
                tinfo.encodeCfg.StrStopTime = tinfo.encodeCfg.EndHour.ToString() + ":" + tinfo.encodeCfg.EndMinute.ToString()
                    + ":" + tinfo.encodeCfg.EndSecond.ToString();
            }
            else if (tinfo.EqtType == 15)
            {
                tinfo.EqtName = TryFindResource("m_add_fire_name") as string + tinfo.EqtNum.ToString();
             
                // The fire panel is set up with 16 channels.
                tinfo.faCfg.fireInterfaceSt = 0;
                tinfo.faCfg.fireChCtn = 16;

                // Adds normal-state image entries until the list holds fireChCtn items; if it
                // already holds 16 or more, nothing is added or removed.
                while (tinfo.faCfg.strFireChSt.Count < tinfo.faCfg.fireChCtn)
                {
                    CImgPatch genericObjects = new CImgPatch();
                    genericObjects.StrImgPath = global::SelmeTro.Properties.Settings.Default.strTrgNormal;
                    tinfo.faCfg.strFireChSt.Add(genericObjects);
                }
                // Makes the trigger loop below set up 16 entries, so trgCfg must have at least
                // that many.
                fireReNameCtn = tinfo.faCfg.fireChCtn;
            }
            else if (tinfo.EqtType == 17)
            {
                // An exType of 0 (compared as int) is treated like SERVER02 and gets the plain
                // decoder name.
                if ((int)exType == 0 || exType == eSysEqtType.TYPE_SYSTEM_SERVER02)
                {
                    tinfo.EqtName = TryFindResource("m_add_decoder") as string + tinfo.EqtNum.ToString();

                }
                else if (exType == eSysEqtType.TYPE_SYSTEM_SERVER01)
                {
                    tinfo.EqtName = TryFindResource("m_add_decoderz") as string + tinfo.EqtNum.ToString();

                }
                else if (exType == eSysEqtType.TYPE_SYSTEM_SERVER03)
                {
                    tinfo.EqtName = TryFindResource("m_add_decoderf") as string + tinfo.EqtNum.ToString();
                }
                else
                {
                    // An unmatched decoder variant leaves without creating a terminal.
                    return;
                }
            }
            else if (tinfo.EqtType == 19)
            {
                tinfo.EqtName = TryFindResource("m_add_powermi") as string + tinfo.EqtNum.ToString();

            }
            else if (tinfo.EqtType == 18)
            {
                tinfo.EqtName = TryFindResource("m_add_phonei") as string + tinfo.EqtNum.ToString();

            }
            else
                return;

            // Type 18 leaves trgCfg as it is; every other accepted type sets up fireReNameCtn
            // entries.
            if (tinfo.EqtType != 18)
            {
                // i is advanced at the end of the body; Dispatcher.Invoke is synchronous, so the
                // lambda reads i before the increment.
                for (i = 0; i < fireReNameCtn; )
                {
                    tinfo.trgCfg[i].TrgMode = 19;
                    tinfo.trgCfg[i].DelayTime = 10;
                    tinfo.trgCfg[i].MsgType = 1;
                    tinfo.trgCfg[i].PlayMode = 0;
                    tinfo.trgCfg[i].PlayMode = 0;
                    tinfo.trgCfg[i].Vol = 64;
                    tinfo.trgCfg[i].GrpIP = IPAddress.Parse("0.0.0.0");
                    tinfo.trgCfg[i].GrpPort = 0;
                    tinfo.trgCfg[i].NetAudioPri = 0;
                    tinfo.trgCfg[i].RelayOutSt = true;
                    tinfo.trgCfg[i].strMac = tinfo.EqtMac;

                    // Only entries not yet loaded are read from XML, so stored values for that
                    // trigger can replace the defaults just set.
                    if (!tinfo.trgCfg[i].alreadyUpFlag)
                    {
                        // Invoke blocks until the lambda has run on the UI thread at Send
                        // priority, so tinfo is fully loaded before it is added to the list.
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {

                            // Trigger numbers passed here are 1-based. tinfo is captured, so if
                            // the ref call replaces the object, the rest of the method, including
                            // the Add, uses the new one.
                            XmlOperation.GetSpecifyTrgInfo((byte)(i + 1), ref tinfo);
                            CommFunction.ParseAudioFile(tinfo.trgCfg[i].TuneList, 0);
                            // Prevents a second load of this entry.
                            tinfo.trgCfg[i].alreadyUpFlag = true;
                        }));
                    }
                    i++;
                }

            }
            //终端状态
            tinfo.VerInfo = "0.1";
            // Fixed values, identical for every terminal added this way.
            tinfo.McuID =   "112233445566778899aabbCC";
            tinfo.EqtCtn = 0;
            //设备信息入链表
            terminalStList.Add(tinfo);
            // Shows the new total after the Add.
            lbTermalTotalCtl.Content = terminalStList.Count.ToString();
            
            #region 添加终端信息到服务日志记录
            // Logging runs only when enabled; the line reads "[ user ] <lowercased resource text>
            // => <name>.".
            if (CCommParameter.enableRecLogFlag)
            {
                string strappend = (TryFindResource("terminal_sft_addterminalitem") as string).ToLower() + " => " + tinfo.EqtName + ".";
                // The user name is taken from curUsers at CurUserIndex, so that index must be
                // valid whenever logging is on.
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + strappend);
            }
            #endregion
        }


		/// <summary>
		/// Runs from the window's close handler after it has put back that window's selection and
		/// snapshot. It compares the snapshot with the terminal's current ZoneSelStatuse.
		/// </summary>
		private void UserSelZoneEndCallBackFn( object obj )
		{
            #region 用户选择分区 状态发生变化，发送报文
            // Writes only on a change, so closing the window without changing anything does no XML
            // work.
            if (UserZoneSel != CommFunction.terminalGroup[UseZoneSelSelinfo.pPos].GrpTerminalInfo[UseZoneSelSelinfo.subPos].ZoneSelStatuse)
			{
                // Persists the terminal's current status as text, using the restored selection to
                // locate the terminal.
                XmlOperation.ModifyAttribute(UseZoneSelSelinfo, CommFunction.terminalGroup[UseZoneSelSelinfo.pPos].GrpTerminalInfo[UseZoneSelSelinfo.subPos].ZoneSelStatuse.ToString(), 6);
			}
            #endregion
        }

        //双击终端弹出参数设置窗体
        private void tvSysGroupCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A new selection object is created for each double-click. Each window restores its
            // own selection and snapshot into the shared fields before the close callback runs.
            UseZoneSelSelinfo = new CSelParentOrSubNode();
            // 查找选中的终端
            LookforSelGroupAndSubTerminal(ref UseZoneSelSelinfo);
            // Opens the window only when subFlag is set on the selection; otherwise the
            // double-click does nothing.
            if(UseZoneSelSelinfo.subFlag == true )
			{
                ExZoneSelWd newwnd = new ExZoneSelWd();
                // Per-window copy of the selection, kept for the close handler.
                var wndSelInfo = UseZoneSelSelinfo;
                // Zone status when the window opens, kept as this window's comparison baseline.
                var wndZoneSel = CommFunction.terminalGroup[UseZoneSelSelinfo.pPos].GrpTerminalInfo[UseZoneSelSelinfo.subPos].ZoneSelStatuse;
                // Puts this window's copies back into the shared fields before calling the
                // callback, so the comparison uses this terminal even if a later double-click
                // replaced the fields.
                newwnd.ClosedUseSelZoneWndEventMsg += (m, evm) => { UseZoneSelSelinfo = wndSelInfo; UserZoneSel = wndZoneSel; this.UserSelZoneEndCallBackFn(m); };
                // Keeps the shared fields matching the terminal just opened while its window is
                // showing.
                UserZoneSel = CommFunction.terminalGroup[UseZoneSelSelinfo.pPos].GrpTerminalInfo[UseZoneSelSelinfo.subPos].ZoneSelStatuse;
                newwnd.InitUIWindow(CommFunction.terminalGroup[UseZoneSelSelinfo.pPos].GrpTerminalInfo[UseZoneSelSelinfo.subPos]);
                // Show is non-modal and returns at once, so several windows can be open together.
                newwnd.Show();
                newwnd.ClosedUseSelZoneWndEventMsg -= (m, evm) => { this.UserSelZoneEndCallBackFn(m); };
            }

        }

        /// <summary>
        /// Signature for a handler that takes a terminal record and a received byte buffer.
        /// </summary>
        private delegate void eqtStateUdpPro(CTerminalInfo obj, byte[] rbuf);

    }
}
