/*
 * Runs the page's built-in DHCP server, filters and drags the terminal list, opens the terminal
 * configuration window, plays and stops trigger tasks, and shows or hides the page's panels.
 * StartupDHCPServer builds the server and either opens it at once or sets the delay flags that the
 * one-second refresh timer acts on. The timer then reopens it after an adapter change, retries a
 * failed start, and asks terminals for their configuration when the lease version moves.
 * dhcpServer, delayOpenDHCPServerFlag and delayOpenDHCPServerCtn are shared by these methods, and
 * the counter serves both the delayed open and the retry. Trigger messages come in on a receive
 * thread and are marshalled onto the UI thread, where runTrg's lists are checked and changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SelmeTro.Properties;
using SelmeTro.SelmeTroDHCP;
using SelmeTro.Terminal;
using SelmeTro.TerminalConfig;
using SelmeTro.UserProgramTiming;

namespace SelmeTro
{
    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// 内置DHCP服务器，终端列表过滤/拖拽/配置窗口，触发任务，面板显示隐藏
    /// </summary>
    public partial class TerminalView : Page
    {
        //终端列表拖拽起点
        private Point listDragStartPoint;
        //在线/离线过滤视图（不用默认视图，其它窗口也绑定terminalStList）
        private ListCollectionView terminalFilterView;
        //DHCP租约变化计数
        private int dhcpLeaseVersion;
        //DHCP启动失败只提示一次
        private bool dhcpErrorShowFlag;
        //信息列表标题行高度
        private GridLength infoTitleHight = GridLength.Auto;

        #region DHCP服务器
        /// <summary>
        /// 启动DHCP服务器。网卡参数（掩码）还没有给到时（构造函数里调用时），延时由刷新定时器打开。
        /// </summary>
        public void StartupDHCPServer()
        {
            // With DHCP disabled the call returns before stopping anything, so turning DHCP off
            // has to call StopDHCPServer itself, as the checkbox handler does.
            if (!dhcpEnableFlag)
            {
                return;
            }

            // Stopping first also clears the delay flag and counter, so an earlier pending delayed
            // open cannot fire for the old parameters.
            StopDHCPServer();

            // Without the adapter's mask the subnet check waits for OpenDHCPServer.
            dhcpServer = CreateDhcpServer(localSubMask != null);
            // A null result was already reported by CreateDhcpServer; with dhcpServer null and the
            // delay flag cleared, the timer tick does nothing until StartupDHCPServer is called
            // again.
            if (dhcpServer == null)
            {
                return;
            }

            // Cleared so that the next start failure is shown once more.
            dhcpErrorShowFlag = false;
            if (localSubMask == null)
            {
                // MainWindow gives the adapter's mask and DNS only after the page is built; the
                // refresh timer opens the server once they are there, or after OTCTN_VALUE ticks.
                delayOpenDHCPServerFlag = true;
                delayOpenDHCPServerCtn = 0;
                return;
            }

            // The server built above only checked the parameters; OpenDHCPServer stops it and
            // builds, with the subnet check, the one it actually starts.
            OpenDHCPServer();
        }

        /// <summary>
        /// 停止DHCP服务器
        /// </summary>
        public void StopDHCPServer()
        {
            delayOpenDHCPServerFlag = false;
            delayOpenDHCPServerCtn = 0;

            // The field is cleared before Stop, so every later tick returns early at its null
            // check.
            CDhcpServer server = dhcpServer;
            dhcpServer = null;
            if (server != null)
            {
                // Read before Stop so the log line is written only when a running server was
                // really stopped.
                bool runFlag = server.IsRunning;
                server.Stop();
                if (runFlag && CCommParameter.enableRecLogFlag)
                {
                    CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] DHCP server stopped.");
                }
            }
        }

        /// <summary>
        /// 打开或关闭DHCP刷新定时器（每秒：延时打开服务器，网卡改变后重启，租约变化后刷新终端列表）
        /// </summary>
        public void StartUpDHCPRefreshTimer(bool enable)
        {
            // The timer is created once with a one-second interval and then reused, so repeated
            // enabling never attaches a second Tick handler.
            if (enable)
            {
                if (dhcpRefrashTimer == null)
                {
                    dhcpRefrashTimer = new DispatcherTimer();
                    dhcpRefrashTimer.Interval = new TimeSpan(0, 0, 1);
                    dhcpRefrashTimer.Tick += new EventHandler(DhcpRefrashTimer_Tick);
                }

                if (!dhcpRefrashTimer.IsEnabled)
                {
                    dhcpRefrashTimer.Start();
                }
            }
            else
            {
                // Disabling only stops the timer; the object and its handler stay for the next
                // enable.
                if (dhcpRefrashTimer != null && dhcpRefrashTimer.IsEnabled)
                {
                    dhcpRefrashTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Each case returns, so one tick takes at most one action, in this order: delayed open,
        /// adapter change, retry of a failed start, lease change.
        /// </summary>
        private void DhcpRefrashTimer_Tick(object sender, EventArgs e)
        {
            if (!dhcpEnableFlag)
            {
                return;
            }

            //延时打开
            if (delayOpenDHCPServerFlag)
            {
                if ((localSubMask != null) || (++delayOpenDHCPServerCtn >= OTCTN_VALUE))
                {
                    delayOpenDHCPServerFlag = false;
                    delayOpenDHCPServerCtn = 0;
                    OpenDHCPServer();
                }
                return;
            }

            // Null here means creation failed or the server was stopped, so there is nothing to
            // watch.
            if (dhcpServer == null)
            {
                return;
            }

            //网卡改变，在新地址上重新打开
            if ((localIPadr != null) && !localIPadr.Equals(dhcpServer.ServerAddress))
            {
                // Rebuilding also checks the start address against the new subnet; if that fails
                // dhcpServer becomes null and later ticks stop here.
                OpenDHCPServer();
                return;
            }

            //端口被占用等，每OTCTN_VALUE秒再试
            if (!dhcpServer.IsRunning)
            {
                // OpenDHCPServer keeps a server whose Start failed, so this branch retries it
                // every OTCTN_VALUE ticks; the counter is zero here because the delayed-open path
                // and StopDHCPServer reset it.
                if (++delayOpenDHCPServerCtn >= OTCTN_VALUE)
                {
                    delayOpenDHCPServerCtn = 0;
                    OpenDHCPServer();
                }
                return;
            }

            //有终端拿到（或释放）地址：重新获取终端配置，刷新终端列表
            int ver = dhcpServer.LeaseVersion;
            // OpenDHCPServer seeds dhcpLeaseVersion from the new server, so only a lease change
            // after the start sends the command.
            if (ver != dhcpLeaseVersion)
            {
                dhcpLeaseVersion = ver;
                CCommParameter.SendCtlCmd(eGrpCmd.CMD_GET_CFG_CMD, 0);
            }
        }

        /// <summary>
        /// 用当前参数建立（不启动）DHCP服务器；参数不对时返回null并提示
        /// </summary>
        private CDhcpServer CreateDhcpServer(bool subnetCheck)
        {
            // The server address must be a non-loopback IPv4 address; otherwise no server is
            // built.
            IPAddress serverIp = localIPadr;
            if ((serverIp == null) || (serverIp.AddressFamily != AddressFamily.InterNetwork) || IPAddress.IsLoopback(serverIp))
            {
                DhcpInfoDisplay("DHCP: no network adapter.");
                return null;
            }

            IPAddress startIp;
            // The start address must parse as IPv4, or the server is not built and the text is
            // shown in the info list.
            if (!IPAddress.TryParse(dhcpStartIpAdr, out startIp) || (startIp.AddressFamily != AddressFamily.InterNetwork))
            {
                DhcpInfoDisplay("DHCP: start address '" + dhcpStartIpAdr + "' is not valid.");
                return null;
            }

            IPAddress mask;
            // IPAddress.TryParse returns false for a null localSubMask, so an unknown mask falls
            // back to 255.255.255.0.
            if (!IPAddress.TryParse(localSubMask, out mask) || (mask.AddressFamily != AddressFamily.InterNetwork))
            {
                mask = IPAddress.Parse("255.255.255.0");
            }

            if (subnetCheck && !DhcpSameSubnet(serverIp, startIp, mask))
            {
                DhcpInfoDisplay("DHCP: start address " + startIp.ToString() + " is not in the subnet of " + serverIp.ToString() + ".");
                return null;
            }

            // The server is returned without being started; OpenDHCPServer starts it.
            CDhcpServer server = new CDhcpServer(serverIp, startIp);
            server.SubnetMask = mask;
            server.ServerName = strLocalServerName;
            //只给终端分配地址
            server.ClientMacFilter = strFTDMacFlag;
            // dhcpServerFlag selects between binding to the address in enableAllNetCardInputIpAdr
            // and binding to the server's own address.
            server.BindAddress = dhcpServerFlag ? IPAddress.Parse(enableAllNetCardInputIpAdr) : serverIp;

            IPAddress dns;
            // DNS is set only when dnsIp holds a valid IPv4 address; otherwise the server gets no
            // Dns value.
            if (!string.IsNullOrEmpty(dnsIp) && IPAddress.TryParse(dnsIp, out dns) && (dns.AddressFamily == AddressFamily.InterNetwork))
            {
                server.Dns = dns;
            }

            //网关用所选网卡的网关（同一网段时）
            if ((CCommParameter.netPar != null) && (CCommParameter.netPar.netCard.adapterInformation.Count > CCommParameter.netPar.chooseAdatpter))
            {
                // The gateway is read only when chooseAdatpter indexes into the adapter list. A
                // gateway that does not parse, is not IPv4 or lies outside the server's subnet
                // leaves Router unset.
                IPAddress gateway;
                if (IPAddress.TryParse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].Gateway, out gateway)
                    && (gateway.AddressFamily == AddressFamily.InterNetwork) && DhcpSameSubnet(serverIp, gateway, mask))
                {
                    server.Router = gateway;
                }
            }

            return server;
        }

        /// <summary>
        /// 按当前参数（重新）打开DHCP服务器
        /// </summary>
        private void OpenDHCPServer()
        {
            // The previous server is stopped before its replacement is built, so two servers are
            // never left running side by side.
            CDhcpServer old = dhcpServer;
            if (old != null)
            {
                old.Stop();
            }

            // If creation fails here dhcpServer becomes null, and the timer takes no further
            // action until StartupDHCPServer runs again.
            dhcpServer = CreateDhcpServer(true);
            if (dhcpServer == null)
            {
                return;
            }

            // Seeded before Start, so a new server alone does not cause a configuration request on
            // the next tick.
            dhcpLeaseVersion = dhcpServer.LeaseVersion;
            // A failed Start leaves dhcpServer set but not running, and the timer tick retries it.
            if (dhcpServer.Start())
            {
                dhcpErrorShowFlag = false;
                if (CCommParameter.enableRecLogFlag)
                {
                    CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] DHCP server started: " +
                        dhcpServer.StartAddress.ToString() + " - " + dhcpServer.PoolSize.ToString() + " ( " + dhcpServer.ServerAddress.ToString() + " )");
                }
            }
            else
            {
                // During a run of failed retries the error appears only once; a successful start
                // or StartupDHCPServer clears the flag.
                if (!dhcpErrorShowFlag)
                {
                    dhcpErrorShowFlag = true;
                    DhcpInfoDisplay("DHCP: " + ((dhcpServer.LastError != null) ? dhcpServer.LastError.Message : "start failed") + ".");
                }
            }
        }

        private static bool DhcpSameSubnet(IPAddress a, IPAddress b, IPAddress mask)
        {
            byte[] ab = a.GetAddressBytes();
            byte[] bb = b.GetAddressBytes();
            byte[] mb = mask.GetAddressBytes();
            for (int i = 0; i < 4; i++)
            {
                if ((ab[i] & mb[i]) != (bb[i] & mb[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void DhcpInfoDisplay(string str)
        {
            // The message is written to the log regardless of enableRecLogFlag.
            strInfoDisplay.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + str);
            rightPopMenuEnableControl();
            CCommParameter.LogInstance.WriteLog(str);
        }

        /// <summary>
        /// DHCP使能（起始地址只在关闭时可改）
        /// </summary>
        private void chboxDhcpEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so an indeterminate state takes the disable branch.
            if (chboxDhcpEnableCtl.IsChecked == true)
            {
                IPAddress startIp;
                string str = tboxDhcpStartIpCtl.Text.Trim();
                // The four-part test is needed because IPAddress.TryParse also accepts short
                // forms, for example "10.1" parses as 10.0.0.1.
                if (!IPAddress.TryParse(str, out startIp) || (startIp.AddressFamily != AddressFamily.InterNetwork) || (str.Split('.').Length != 4))
                {
                    MessageBox.Show("DHCP: start address '" + str + "' is not valid.", this.TryFindResource("pangel_TIPS") as string,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    chboxDhcpEnableCtl.IsChecked = false;
                    return;
                }

                // The text box is overwritten with the parsed address's own text, so the saved
                // value and the display match.
                dhcpStartIpAdr = startIp.ToString();
                tboxDhcpStartIpCtl.Text = dhcpStartIpAdr;
                dhcpEnableFlag = true;
                tboxDhcpStartIpCtl.IsEnabled = false;

                // The server is started before the timer, so the first tick already sees the delay
                // flags that StartupDHCPServer set.
                StartupDHCPServer();
                StartUpDHCPRefreshTimer(true);
            }
            else
            {
                // The flag is cleared first so that no tick acts between stopping the timer and
                // stopping the server.
                dhcpEnableFlag = false;
                StartUpDHCPRefreshTimer(false);
                StopDHCPServer();
                tboxDhcpStartIpCtl.IsEnabled = true;
            }

            // Both branches save the current start address, enable flag and dhcpServerFlag.
            XmlOperation.DhcpAddNodeAndSave(dhcpStartIpAdr, dhcpEnableFlag, dhcpServerFlag);
        }

        /// <summary>
        /// DHCP栏显示/隐藏
        /// </summary>
        private void labDhcpDispCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Row 2 toggles between dhcpCtlHight and zero height.
            if (dhcpDisplaySt == eListDspSt.TERMINALLIST_HIDLE)
            {
                dhcpDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
                gdViewTerminalCtl.RowDefinitions[2].Height = dhcpCtlHight;
            }
            else
            {
                dhcpDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                gdViewTerminalCtl.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }
        #endregion

        #region 终端列表：过滤，拖拽，配置窗口
        /// <summary>
        /// 终端显示过滤：全部/在线/离线（RefrechTerminalState以null参数调用）
        /// </summary>
        private void cbTerminalDisplayCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard covers calls made while these controls are not yet set; the arguments are
            // never read, so a null call works.
            if ((cbTerminalDisplayCtl == null) || (lstViewEqtInfoList == null))
            {
                return;
            }

            eTerminalFilterMode mode = eTerminalFilterMode.TERMINALLIST_ALL;
            // The combo index is cast directly to eTerminalFilterMode, so the combo items must
            // follow the enum's order. Any other index shows all terminals.
            if ((cbTerminalDisplayCtl.SelectedIndex >= 0) && (cbTerminalDisplayCtl.SelectedIndex <= (int)eTerminalFilterMode.TERMINALLIST_OFFLINE))
            {
                mode = (eTerminalFilterMode)cbTerminalDisplayCtl.SelectedIndex;
            }

            if (mode == eTerminalFilterMode.TERMINALLIST_ALL)
            {
                // The full list is bound directly; the filter view is kept for the next switch.
                if (lstViewEqtInfoList.ItemsSource != terminalStList)
                {
                    lstViewEqtInfoList.ItemsSource = terminalStList;
                }
                return;
            }

            // The view is built once. Live filtering on EqtState moves a terminal between the
            // online and offline views when its state changes, without a manual refresh.
            if (terminalFilterView == null)
            {
                terminalFilterView = new ListCollectionView(terminalStList);
                terminalFilterView.LiveFilteringProperties.Add("EqtState");
                terminalFilterView.IsLiveFiltering = true;
            }

            // Setting Filter refreshes the view; the lambda captures the mode chosen on this call.
            terminalFilterView.Filter = (object obj) =>
            {
                CTerminalInfo tinfo = obj as CTerminalInfo;
                if (tinfo == null)
                {
                    return false;
                }
                // Any state other than EN_TERMINAL_OFFLINE counts as online.
                bool offline = (tinfo.EqtState == (UInt16)eEquipmentState.EN_TERMINAL_OFFLINE);
                return (mode == eTerminalFilterMode.TERMINALLIST_ONLINE) ? !offline : offline;
            };

            if (lstViewEqtInfoList.ItemsSource != terminalFilterView)
            {
                lstViewEqtInfoList.ItemsSource = terminalFilterView;
            }
        }

        /// <summary>
        /// 按下终端行时准备拖拽（拖到分组树上加入分组）
        /// </summary>
        private void lstViewEqtInfoList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so a press on the header, the scroll bar or empty space never starts
            // a drag.
            listViewStartupDropFlag = false;

            Visual src = e.OriginalSource as Visual;
            if ((src == null) || (Utils.FindVisualParent<ListViewItem>(src) == null))
            {
                return;
            }

            // The point is taken relative to the list, as in MouseMove.
            listDragStartPoint = e.GetPosition(lstViewEqtInfoList);
            listViewStartupDropFlag = true;
        }

        private void lstViewEqtInfoList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            listViewStartupDropFlag = false;
        }

        /// <summary>
        /// 拖拽所选终端；ownMoveFlag让分组树的Drop接收
        /// </summary>
        private void lstViewEqtInfoList_MouseMove(object sender, MouseEventArgs e)
        {
            if (!listViewStartupDropFlag)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                listViewStartupDropFlag = false;
                return;
            }

            Point pt = e.GetPosition(lstViewEqtInfoList);
            // A drag starts only when the pointer has moved at least the system minimum drag
            // distance on either axis.
            if ((Math.Abs(pt.X - listDragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance) &&
                (Math.Abs(pt.Y - listDragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            // Cleared before the drag starts, so one press starts at most one drag.
            listViewStartupDropFlag = false;
            if (lstViewEqtInfoList.SelectedItems.Count == 0)
            {
                return;
            }

            // The drag data is a copy of the rows selected when the drag starts.
            ObservableCollection<CTerminalInfo> dragTerminal = new ObservableCollection<CTerminalInfo>();
            foreach (CTerminalInfo item in lstViewEqtInfoList.SelectedItems)
            {
                dragTerminal.Add(item);
            }

            // DoDragDrop blocks until a drop or a cancel, so ownMoveFlag is true only for that
            // time; finally clears it even if the drag throws.
            ownMoveFlag = true;
            try
            {
                DragDrop.DoDragDrop(lstViewEqtInfoList, dragTerminal, DragDropEffects.Copy);
            }
            finally
            {
                ownMoveFlag = false;
            }
        }

        /// <summary>
        /// 双击终端（或右键菜单“配置”）打开终端参数配置窗口
        /// </summary>
        private void lstViewEqtInfoList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A call with a null e skips the row test.
            if (e != null)
            {
                // Only a double-click on a row opens the window, not one on the header or the scroll bar.
                Visual src = e.OriginalSource as Visual;
                if ((src == null) || (Utils.FindVisualParent<ListViewItem>(src) == null))
                {
                    return;
                }
            }

            // A user with no right to change terminal configuration gets no window and no message.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelMdfTerminalCfg == 0)
            {
                return;
            }

            CTerminalInfo tinfo = lstViewEqtInfoList.SelectedItem as CTerminalInfo;
            if (tinfo == null)
            {
                MessageBox.Show(this.TryFindResource("panel_selonetermianlp") as String, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // eqtCfg is non-null only while the dialog is open, so a second request brings it to
            // the front.
            if (eqtCfg != null)
            {
                eqtCfg.Activate();
                return;
            }

            eqtCfg = new EqtCfgWnd();
            eqtCfg.Owner = Window.GetWindow(this);
            eqtCfg.GetSystTerminalHandlerMsg += EqtCfgSelTerminalCallBack;
            eqtCfg.MdfEqtIdHandlerMsg += EqtCfgMdfEqtIdCallBack;
            // The handlers are removed and the field cleared in finally, so the next request
            // builds a new window even if InitWndParameter or the dialog throws.
            try
            {
                eqtCfg.InitWndParameter(tinfo, terminalStList);
                eqtCfg.ShowDialog();
            }
            finally
            {
                eqtCfg.GetSystTerminalHandlerMsg -= EqtCfgSelTerminalCallBack;
                eqtCfg.MdfEqtIdHandlerMsg -= EqtCfgMdfEqtIdCallBack;
                eqtCfg = null;
            }
        }

        /// <summary>
        /// 配置窗口要选择终端：打开终端列表，把选择结果交回配置窗口
        /// </summary>
        private void EqtCfgSelTerminalCallBack(object parameter, EventArgs e)
        {
            CIntercomDestEqtPar destPar = parameter as CIntercomDestEqtPar;
            // Callbacks arriving with no open window, or with a parameter of another type, are
            // ignored.
            if ((eqtCfg == null) || (destPar == null))
            {
                return;
            }

            // The local copy is what the lambda captures, so the result goes to the window that
            // asked for it.
            EqtCfgWnd cfgWnd = eqtCfg;
            SystemTerminalList sysEqtWind = new SystemTerminalList(terminalStList, destPar, true);
            sysEqtWind.Owner = cfgWnd;
            EventHandler selHandler = (object evn, EventArgs msg) =>
            {
                cfgWnd.GetTerminalInfoCallBack((ObservableCollection<CTerminalInfo>)evn, destPar);
            };
            // The handler is attached only around the modal ShowDialog; the selected terminals go
            // back to the configuration window together with destPar.
            sysEqtWind.userSelectedTerminalInfoMsg += selHandler;
            sysEqtWind.ShowDialog();
            sysEqtWind.userSelectedTerminalInfoMsg -= selHandler;
        }

        /// <summary>
        /// 配置窗口修改终端ID：检查新ID是否已被其它终端使用
        /// </summary>
        private void EqtCfgMdfEqtIdCallBack(object parameter, EventArgs e)
        {
            CDetEqtIdPar idPar = parameter as CDetEqtIdPar;
            if (idPar == null)
            {
                return;
            }

            // The scan covers every terminal in the list, including the one being edited, so its
            // own current ID also counts as used.
            idPar.alreadyBeingFlag = false;
            foreach (CTerminalInfo item in terminalStList)
            {
                if (item.EqtNum == idPar.eqt_id)
                {
                    idPar.alreadyBeingFlag = true;
                    break;
                }
            }
        }
        #endregion

        #region 节目单
        /// <summary>
        /// 从XML加载的节目单请求删除自己
        /// </summary>
        public void RemoveSelSpecifyNetTask(int taskid)
        {
            // Removes the task by going through DelNetTask.
            DelNetTask(taskid);
        }
        #endregion

        #region 触发（消防/短路输入）
        /// <summary>
        /// 触发点状态：消防接口只在通道触发时调用（ctn为通道）；其它终端每次触发消息都调用（ctn为0），
        /// rbuf[11]的0x04为触发。触发时把该触发点的任务交给runTrg播放，释放时（MsgType为1）停止。
        /// </summary>
        public void TrgActiveProcess(CTerminalInfo tinfo, int ctn, string strMacID, byte[] rbuf)
        {
            // ctn must index trgCfg, and runTrg must exist.
            if ((tinfo == null) || (tinfo.trgCfg == null) || (ctn < 0) || (ctn >= tinfo.trgCfg.Count) || (runTrg == null))
            {
                return;
            }

            bool activeFlag = true;
            if (tinfo.EqtType != (byte)eSysEqtType.SYSTEM_CHIEF_F)
            {
                // The fire interface counts as active on every call; other terminals test bit 0x04
                // of rbuf[11]. For example, 0x06 is a trigger and 0x02 is a release.
                activeFlag = (rbuf != null) && (rbuf.Length > 11) && ((rbuf[11] & 0x04) > 0);
            }

            CTrgContactContext trg = tinfo.trgCfg[ctn];
            // Trigger points are numbered from 1, so channel 0 is point 1.
            int trgPoint = ctn + 1;

            // runTrg's lists and its timer belong to the UI thread; this runs on the receive thread.
            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)delegate ()
            {
                // Invoke is synchronous, so the receive thread waits until the lists have been
                // updated.
                if (activeFlag)
                {
                    // A point that is still waiting out its delay or still playing ignores
                    // repeated trigger messages.
                    if (TrgTaskAlive(strMacID, trgPoint))
                    {
                        return;
                    }

                    // Entries for this point that have ended are removed first, so the lists hold
                    // at most one entry for it.
                    TrgTaskClearEnd(strMacID, trgPoint);

                    // trg is the configuration entry itself, stamped with the terminal and the
                    // point before it is handed to runTrg.
                    trg.strMac = strMacID;
                    trg.trgPoint = trgPoint;
                    runTrg.AddTrgTask(trg);

                    // A trigger started at once stays in trgTemp; take it out so the delay timer
                    // does not run it a second time.
                    if (trg.DelayTime <= 2)
                    {
                        runTrg.trgTemp.Remove(trg);
                    }

                    //需要复位的触发
                    if (((trg.TrgMode & 0x08) > 0) && (btnRstTrgCtl.IsVisible == false))
                    {
                        // Bit 0x08 of TrgMode marks a trigger that needs a manual reset; the
                        // button stays visible until sRestFire hides it.
                        btnRstTrgCtl.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // A release stops the task only when MsgType is 1 and that point is running;
                    // any other release leaves the task playing.
                    if ((trg.MsgType == 1) && runTrg.SpecifyTrgAlreadyRun(strMacID, trgPoint))
                    {
                        runTrg.StopSpecifyTrgTask(strMacID, trgPoint);
                    }
                }
            });
        }

        /// <summary>
        /// 该触发点是否在等待延时或在播放
        /// </summary>
        private bool TrgTaskAlive(string strMac, int trgPoint)
        {
            // Only entries with a delay longer than 2 count as waiting, matching the threshold at
            // which TrgActiveProcess removes immediate ones.
            foreach (CTrgContactContext item in runTrg.trgTemp)
            {
                if ((item.strMac == strMac) && (item.trgPoint == trgPoint) && (item.DelayTime > 2))
                {
                    return true;
                }
            }

            foreach (CTrgExecute item in runTrg.exeTrg)
            {
                // An executing entry is alive while either its RTP flag or its RTCP flag is set.
                if ((item.exeTrg.strMac == strMac) && (item.exeTrg.trgPoint == trgPoint) && (item.rtpTrgRunningFlag || item.rtcpTrgRunningFlag))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 去掉该触发点已结束的任务
        /// </summary>
        private void TrgTaskClearEnd(string strMac, int trgPoint)
        {
            // The loops run backwards so that RemoveAt does not skip entries. They run only after
            // TrgTaskAlive found nothing alive, so every match here has ended.
            for (int i = runTrg.trgTemp.Count - 1; i >= 0; i--)
            {
                if ((runTrg.trgTemp[i].strMac == strMac) && (runTrg.trgTemp[i].trgPoint == trgPoint))
                {
                    runTrg.trgTemp.RemoveAt(i);
                }
            }

            for (int i = runTrg.exeTrg.Count - 1; i >= 0; i--)
            {
                if ((runTrg.exeTrg[i].exeTrg.strMac == strMac) && (runTrg.exeTrg[i].exeTrg.trgPoint == trgPoint))
                {
                    runTrg.exeTrg.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 复位：停止所有触发任务，隐藏复位按钮（收到复位帧"6c"时也调用）
        /// </summary>
        public void sRestFire()
        {
            // Invoke lets the receive thread call this as well as the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)delegate ()
            {
                if (runTrg != null)
                {
                    runTrg.StopCurRunningTrgTask();
                }

                if (btnRstTrgCtl.Visibility != Visibility.Collapsed)
                {
                    btnRstTrgCtl.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// 复位按钮：向终端发复位帧，并复位本机触发状态
        /// </summary>
        private void btnRstTrgCtl_Click(object sender, RoutedEventArgs e)
        {
            // Sends GRP_STREAM_STOP to the terminals first, then resets the local trigger state
            // and the button.
            CommFunction.PacketAndSendTrgCmd(eServerCmd.GRP_STREAM_STOP, RtpPayloadType.PCMU, null, null, null, null);
            sRestFire();

            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("trg_reset_p1"));
        }
        #endregion

        #region 信息列表及面板显示/隐藏
        /// <summary>
        /// 定时任务执行状态显示在信息列表中
        /// </summary>
        public void ErrorInfoDisplayListBox(CTimingProgramExeSt runningst)
        {
            // A null status is ignored.
            if (runningst == null)
            {
                return;
            }

            // pesE indexes the resource keys in XmlOperation.strMsg; a value out of range adds
            // only the time and the program name.
            int st = (int)runningst.pesE;
            string strInfo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  [ " + runningst.programName + " ]  ";

            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)delegate ()
            {
                if ((st >= 0) && (st < XmlOperation.strMsg.Length))
                {
                    strInfo += this.TryFindResource(XmlOperation.strMsg[st]) as string;
                }
                strInfoDisplay.Add(strInfo);
                // The newest line is selected and scrolled into view.
                lboxErrorInfoCtl.SelectedIndex = strInfoDisplay.Count - 1;
                lboxErrorInfoCtl.ScrollIntoView(lboxErrorInfoCtl.SelectedItem);
                rightPopMenuEnableControl();
            });
        }

        /// <summary>
        /// 信息列表（RowDefinitions[4],[5]）显示/隐藏
        /// </summary>
        public void ShowOrHidleTaskInfo()
        {
            if (terminalHightDisaplaySt == eListDspSt.TERMINALLIST_NORMAL)
            {
                terminalHightDisaplaySt = eListDspSt.TERMINALLIST_HIDLE;
                // The title row's current height is saved before it is collapsed and restored from
                // it later; it starts as Auto.
                infoTitleHight = gdViewTerminalCtl.RowDefinitions[4].Height;
                gdViewTerminalCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                gdViewTerminalCtl.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
                lboxErrorInfoCtl.Visibility = Visibility.Hidden;
            }
            else
            {
                terminalHightDisaplaySt = eListDspSt.TERMINALLIST_NORMAL;
                gdViewTerminalCtl.RowDefinitions[4].Height = infoTitleHight;
                gdViewTerminalCtl.RowDefinitions[5].Height = terminalListHight;
                lboxErrorInfoCtl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 终端列表（列0-2）显示/隐藏；图标在列3
        /// </summary>
        private void latTerminalListDispCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hiding collapses columns 0 to 2. Showing restores columns 1 and 2 only while the
            // group panel is in the normal state, so a hidden group panel stays hidden.
            if (gdViewTerminalCtl.ColumnDefinitions[0].Width.Value > 0)
            {
                terminalDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                gdViewTerminalCtl.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
                gdViewTerminalCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                gdViewTerminalCtl.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                latTerminalListDispCtl.Content = "/Image/hidlelist.ico";
            }
            else
            {
                terminalDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
                gdViewTerminalCtl.ColumnDefinitions[0].Width = terminalListWidth;
                if (groupAndPlayerDisplaySt == eListDspSt.TERMINALLIST_NORMAL)
                {
                    gdViewTerminalCtl.ColumnDefinitions[1].Width = groupListWidth;
                    gdViewTerminalCtl.ColumnDefinitions[2].Width = groupListIconWidth;
                }
                latTerminalListDispCtl.Content = "/Image/displaylist.ico";
            }
        }

        /// <summary>
        /// 分组及节目单（列1-5）显示/隐藏；图标在列0
        /// </summary>
        private void latGroupAndPlayerDispCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hiding leaves netPlayDisplaySt unchanged, so showing the group panel again restores
            // the program list only if it was open before.
            if (gdViewTerminalCtl.ColumnDefinitions[1].Width.Value > 0)
            {
                groupAndPlayerDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                for (int i = 1; i <= 5; i++)
                {
                    gdViewTerminalCtl.ColumnDefinitions[i].Width = new GridLength(0, GridUnitType.Pixel);
                }
                latGroupAndPlayerDispCtl.Content = "/Image/displaylist.ico";
            }
            else
            {
                groupAndPlayerDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
                gdViewTerminalCtl.ColumnDefinitions[1].Width = groupListWidth;
                gdViewTerminalCtl.ColumnDefinitions[2].Width = groupListIconWidth;
                if (netPlayDisplaySt == eListDspSt.TERMINALLIST_NORMAL)
                {
                    NetPlayListDisplay(true);
                }
                latGroupAndPlayerDispCtl.Content = "/Image/hidlelist.ico";
            }
        }

        /// <summary>
        /// 节目单列表（列3-5）显示/隐藏；图标在列2
        /// </summary>
        private void labNetPlayListDispCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The program list's state is toggled from column 4's current width.
            NetPlayListDisplay(gdViewTerminalCtl.ColumnDefinitions[4].Width.Value <= 0);
        }

        /// <summary>
        /// 节目单列表关闭图标（列5）
        /// </summary>
        private void labNetPlayListCloseCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NetPlayListDisplay(false);
        }

        /// <summary>
        /// Sets all three program-list columns together with the state and the icon, so the columns
        /// and the state stay in step.
        /// </summary>
        private void NetPlayListDisplay(bool displayFlag)
        {
            if (displayFlag)
            {
                netPlayDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
                gdViewTerminalCtl.ColumnDefinitions[3].Width = netPlayListDisHildeIconWidth;
                gdViewTerminalCtl.ColumnDefinitions[4].Width = netPlayListWidth;
                gdViewTerminalCtl.ColumnDefinitions[5].Width = netPlayListCloseIconWidth;
                labNetPlayListDispCtl.Content = "/Image/hidlelist.ico";
            }
            else
            {
                netPlayDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                gdViewTerminalCtl.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
                gdViewTerminalCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);
                gdViewTerminalCtl.ColumnDefinitions[5].Width = new GridLength(0, GridUnitType.Pixel);
                labNetPlayListDispCtl.Content = "/Image/displaylist.ico";
            }
        }
        #endregion
    }
}
