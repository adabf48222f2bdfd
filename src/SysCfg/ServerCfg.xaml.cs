/*
 * Provides a WPF settings page for the server's network addresses, daily shutdown, restart and
 * check schedules, log switches and log backup rules. InitWndParameter is the entry point: it
 * creates and loads CommFunction.autoCtl when it is absent, fills the controls from it and from
 * CCommParameter.netPar, and starts a DispatcherTimer for each enabled schedule. The handlers read
 * autoCtl without a null check, so InitWndParameter must run first. Key and focus handlers
 * validate edits. Schedule and log settings are written at once to numbered XmlOperation slots,
 * while address changes are only flagged until Apply is clicked. The field shutdowOsSftRestartCall
 * routes time-dialog callbacks, and event subscribers report back through the public
 * taskUsedNetCard field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;

namespace SelmeTro.SysCfg
{
    /// <summary>
    /// TCP服务端参数配置窗口类
    /// </summary>
    public partial class ServerCfg : Page
    {
        #region DllImport User32 Kernel32 Advapi32
        /// <summary>
        /// Matches the Win32 TOKEN_PRIVILEGES layout with exactly one LUID_AND_ATTRIBUTES entry.
        /// Pack = 1 keeps the int count, the 64-bit LUID and the int attributes next to each other
        /// with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        /// <summary>
        /// Access rights, privilege attribute and privilege name used by DoExitWin to enable the
        /// shutdown privilege on this process's token before calling ExitWindowsEx.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0x00000000;  //注销
        internal const int EWX_REBOOT = 0x00000002;  //重启
        internal const int EWX_POWEROFF = 0x00000008;  //关闭电源
        internal const int EWX_SHUTDOWN = 0x00000001;  //关机

        /// <summary>
        /// Returns a pseudo-handle for the running process, which OpenProcessToken uses to open
        /// this process's own token.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// On success, writes the token handle opened with the requested access mask into phtok.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        /// <summary>
        /// A null host looks the privilege up on the local system, and the LUID is written through
        /// pluid straight into the struct field.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// With disall false the entries in newst are applied. A zero length and zero pointers mean
        /// the previous privilege state is not returned.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
           ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        /// <summary>
        /// flg takes one of the EWX_ constants, and rea is the reason code, passed as 0 by
        /// DoExitWin.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int flg, int rea);
        #endregion

        #region 任务调用相关操作事件
        /// <summary>
        /// 终端自动关机、定时重启
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;
        /// <summary>
        /// Raised when the selected adapter or the server work mode changes, so that subscribers
        /// can rebuild the network side from CCommParameter.netPar.
        /// </summary>
        public event EventHandler SysCfgReloadNetCardMsg;
        /// <summary>
        /// Raised with a null sender and null arguments after Apply has saved a changed server port
        /// or server address.
        /// </summary>
        public event EventHandler SysCfgReloadServerPortMsg;
        /// <summary>
        /// Raised before an adapter switch, and subscribers answer synchronously by setting
        /// taskUsedNetCard to 1 or 2.
        /// </summary>
        public event EventHandler SysCfgTaskWorkDetMsg;
        #endregion

        #region 全局参数定义
        /// <summary>
        /// 终端自动关机
        /// </summary>
        private DispatcherTimer poweroffTimer = null;

        /// <summary>
        /// 主机自动重启
        /// </summary>
        private DispatcherTimer osRestartTimer = null;

        /// <summary>
        /// 终端自动重启
        /// </summary>
        private DispatcherTimer sftRestartTimer = null;

        /// <summary>
        /// 终端定时巡检
        /// </summary>
        private DispatcherTimer sftTimingTimer = null;

        /// <summary>
        /// 网卡显示列表
        /// </summary>
        private ObservableCollection<string> cbDisplayItem = null;

        /// <summary>
        /// 所配参数修改标志变量
        /// </summary>
        private bool netParameterMdfFlag = false;

        /// <summary>
        /// 所配server参数修改标志变量
        /// </summary>
        private bool netServerParameterMdfFlag = false;

        /// <summary>
        /// server头口参数修改标志
        /// </summary>
        private bool netServerPortMdfFlag = false;

        /// <summary>
        /// server ip参数修改标志
        /// </summary>
        private bool netServerIpMdfFlag = false;

        /// <summary>
        /// 外部参数传递，标记调用者，取设置时刻时为 0：终端自动过点关闭 1：操作系统自动重启 2：终端自动重启 3：终端定时巡检
        /// </summary>
        private int shutdowOsSftRestartCall = 0;

        /// <summary>
        /// 任务占用网卡标志
        /// </summary>
        public int taskUsedNetCard = 0; //0 -- 1 -- 2 相应的表示空闲 -- 可更改 -- 不允许更改

        /// <summary>
        /// 网卡名称及IP地址Id
        /// </summary>
        public CAdapInformation netCard = null;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public ServerCfg()
        {
            // Only builds the controls; the values and timers come from InitWndParameter, which
            // the owner must call.
            InitializeComponent();
        }

        #region 公共函数定义区域
        /// <summary>
        /// 加载网卡名称到combox控件中去
        /// </summary>
        private void ReloadNetNameToCb()
        {
            if (netCard != null)
            {
                netCard = null;
            }
            // A new CAdapInformation is built on each call, so the list reflects the adapters
            // present now and not those seen at the previous load.
            netCard = new CAdapInformation();

            // The same collection is reused and cleared rather than replaced, so the combo box
            // keeps one ItemsSource instance across reloads.
            if (cbDisplayItem == null)
            {
                cbDisplayItem = new ObservableCollection<string>();
            }
            else
            {
                cbDisplayItem.Clear();
            }

            foreach (var it in netCard.adapterInformation)
            {
                // Each entry reads as "{Name: Mac} -- Ip", and its position matches the adapter's
                // index in adapterInformation.
                string displayName = "{" +  it.name + ": " + it.mac + "} -- " + it.ip;
                cbDisplayItem.Add(displayName);
            }
            cbCurAdapCtl.ItemsSource = cbDisplayItem;
            // The selection comes from the saved adapter index, which UsedSelectionNetCard keeps
            // in netPar.chooseAdatpter.
            cbCurAdapCtl.SelectedIndex = CCommParameter.netPar.chooseAdatpter;

            // The group address and port come from netPar and the server address and port from
            // autoCtl. The edit handlers compare the text boxes against these same sources to
            // detect a change.
            tbGrpIPAdrCtl.Text = CCommParameter.netPar.grpIPAdr.ToString();
            tbGrpPort.Text = CCommParameter.netPar.grpPort.ToString();
            tbServerIPAdrCtl.Text = CommFunction.autoCtl.serverIpAdr.ToString();
            tbserverPort.Text = CommFunction.autoCtl.serverPort.ToString();
            // With adapters present, the listen box shows the IP of the saved adapter index. With
            // none, it falls back to the strLoopAdr application setting.
            if (netCard.adapterInformation.Count > 0)
            {
                tbListenIPAdr.Text = netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip.ToString();
            }
            else
            {
                tbListenIPAdr.Text = Properties.Settings.Default.strLoopAdr;
            }
        }

        /// <summary>
        /// 初始化界面参数
        /// </summary>
        public void InitWndParameter()
        {
            // autoCtl is created and read from XML only when it does not exist yet, so calling
            // this again keeps the in-memory values.
            if (CommFunction.autoCtl == null)
            {
                CommFunction.autoCtl = new CSysAutoCtl();
                XmlOperation.GetSystemAutoCfgInfo(ref CommFunction.autoCtl);
            }

            //加载网卡名称，读取上面的服务器地址和端口
            ReloadNetNameToCb();

            // TimeLiveCtn is the saved value in seconds and lifeTimeCtn is kept in milliseconds, so
            // a saved 30 becomes 30000. Values outside 6..100 seconds fall back to 6.
            if (CommFunction.autoCtl.TimeLiveCtn < 6 || CommFunction.autoCtl.TimeLiveCtn > 100) //以秒为单位
            {
                CommFunction.autoCtl.TimeLiveCtn = 6;
            }
            CommFunction.lifeTimeCtn = CommFunction.autoCtl.TimeLiveCtn * 1000;
            tboxLifeTimeClt.Text = CommFunction.autoCtl.TimeLiveCtn.ToString();

            //关机、重启，基本操作
            tboxTimeOffClt.Text = CommFunction.autoCtl.StrShutdownTime;
            tboxRestartClt.Text = CommFunction.autoCtl.OsStrRestartTime;

            // Enable flags are bytes in which any value above 0 means on. While a schedule is on,
            // its time box and set button are disabled, so the time cannot change under a running
            // timer.
            bool tChk = CommFunction.autoCtl.TimeShutdownEnable > 0 ? true : false;
            checkAutoPowerOffEnable.IsChecked = tChk;
            tboxTimeOffClt.IsEnabled = !tChk;
            btnSetStopTimeCtl.IsEnabled = !tChk;

            // Same pattern for the host restart schedule.
            tChk = CommFunction.autoCtl.OsTimeRestartEnable > 0 ? true : false;
            checkAutoResetEnable.IsChecked = tChk;
            tboxRestartClt.IsEnabled = !tChk;
            btnSetRestartTimeCtl.IsEnabled = !tChk;

            // Same pattern for the terminal restart schedule.
            tChk = CommFunction.autoCtl.sftTimeResetEnable > 0 ? true : false;
            checkRestartUpSftClt.IsChecked = tChk;
            tboxTimeResetSftClt.Text = CommFunction.autoCtl.StrSftAutoResetTime;
            tboxTimeResetSftClt.IsEnabled = !tChk;
            btnSetSftResetTimeCtl.IsEnabled = !tChk;

            //服务端功能-头口参数配置
            chboxSameEqtIdSelOneCtl.IsChecked = CommFunction.autoCtl.eqtAddToMulTaskPrompt > 0 ? true : false;

            //终端巡检配置
            tboxTimingTime.Text = CommFunction.autoCtl.StrsftTimingTime;
            // An active check schedule also disables the manual check button, in addition to the
            // time box and the set button.
            checkTerminalTimingCtl.IsChecked = CommFunction.autoCtl.sftTimingEnable > 0 ? true : false;
            btnManulCheck.IsEnabled = CommFunction.autoCtl.sftTimingEnable > 0 ? false : true;
            tboxTimingTime.IsEnabled = (bool)checkTerminalTimingCtl.IsChecked ? false : true;  
            btnSetSftTimingCtl.IsEnabled = (bool)checkTerminalTimingCtl.IsChecked ? false : true;  

            //设置日志
            // The log switch is read back at start from its own Config.xml slot 5 (recenable).
            int recLogEnable = 0;
            XmlOperation.GetUserInfoCfgULAIndex(5, ref recLogEnable);
            // This global flag gates every WriteLog call made by the handlers on this page.
            CCommParameter.enableRecLogFlag = recLogEnable > 0 ? true : false;
            chboxEnableLogCtl.IsChecked = CCommParameter.enableRecLogFlag;

            //加载server保留配置  服务端配置参数添加
            for (int i = 0; i <= 128; i++)
            {
                // Builds 129 entries, for indices 0 through 128, so that the combo index equals
                // the stored sWorkMode value.
                StackPanel spSrvCenNode = new StackPanel();
                spSrvCenNode.Orientation = Orientation.Horizontal;
                Image imgSrvCenNode = new Image();
                imgSrvCenNode.Source = new BitmapImage(new Uri(@"/SysCfg/icon/server.ico", UriKind.Relative));
                imgSrvCenNode.Height = 24;
                Label labSrvCenNode = new Label();
                // Entry 0 gets the core label. Every other entry gets the second label plus the
                // index padded to three digits, for example 7 becomes "007" and 128 stays "128".
                if (i == 0)
                {
                    labSrvCenNode.Content = this.TryFindResource("panel_cserver_core") as string;
                }
                else
                {
                    labSrvCenNode.Content = (this.TryFindResource("panel_dserver_core") as string) + i.ToString("D3");
                }
                labSrvCenNode.VerticalContentAlignment = VerticalAlignment.Center;
                spSrvCenNode.Children.Add(imgSrvCenNode);
                spSrvCenNode.Children.Add(labSrvCenNode);
                this.cboxSerWorkMode.Items.Add(spSrvCenNode);
            }
            // Capping at 128 keeps the stored mode inside the 129 entries just added before it is
            // used as SelectedIndex.
            if (CommFunction.autoCtl.sWorkMode > 128)
            {
                CommFunction.autoCtl.sWorkMode = 128;
            }
            cboxSerWorkMode.SelectedIndex = CommFunction.autoCtl.sWorkMode;
            // The center network panel is shown only for modes above 0.
            spCenterNetParaCtl.Visibility = cboxSerWorkMode.SelectedIndex > 0 ? Visibility.Visible : Visibility.Hidden;

            #region 开启定时关机、重启、重启终端、定时巡检任务
            // Each enabled schedule is started with outputinfo false. That flag only affects
            // stopping, so a start message is still raised for each one.
            if (CommFunction.autoCtl.TimeShutdownEnable > 0)
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrShutdownTime, true, 0, false);
            }
            if (CommFunction.autoCtl.OsTimeRestartEnable > 0)
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.OsStrRestartTime, true, 1, false);
            }
            if (CommFunction.autoCtl.sftTimeResetEnable > 0)
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrSftAutoResetTime, true, 2, false);
            }
            if (CommFunction.autoCtl.sftTimingEnable > 0)
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrsftTimingTime, true, 3, false);
            }
            #endregion

            // Any value above 0 ticks the box for reporting timed-task results.
            chboxEnableTimingInfoCtl.IsChecked = CommFunction.autoCtl.ShowTimingExeInfo > 0 ? true : false; // 20170106 定时处置任务消息是否上报 添加

            #region 日志自动备份和清除配置 -- 20171108
            // logFilesBackAndClrCtl packs three settings into one byte. Bit 0 is the too-large
            // prompt, bit 1 is the handling mode and the high nibble is the size grade from 0 to
            // 4. For 0x23, grade = (0x23 >> 4) & 0x0F = 2, bit 1 is set and bit 0 is set.
            int grade = (CommFunction.autoCtl.logFilesBackAndClrCtl >> 4) & 0x0F;
            if (grade > 4)
            {
                grade = 4;
                // A grade above 4 is replaced while the low nibble is kept, so 0x61 becomes 0x01 |
                // 0x40 = 0x41. This changes memory only; the file gets it when a handler next
                // writes slot 15.
                CommFunction.autoCtl.logFilesBackAndClrCtl &= (Byte)0x0F;
                CommFunction.autoCtl.logFilesBackAndClrCtl |= (Byte)(grade << 4);
            }
            // Setting the size index to the stored grade means cbSizeSel_SelectionChanged finds no
            // difference and writes nothing.
            cbSizeSel.SelectedIndex = grade;
            // Bit 1 selects mode index 1, and a clear bit selects index 0.
            cbExModeSelSel.SelectedIndex = (CommFunction.autoCtl.logFilesBackAndClrCtl & 0x02) > 0 ? 1 : 0;
            // An empty backup path defaults, in memory only, to a back_logs folder under the
            // application's base directory.
            if (CommFunction.autoCtl.strBackupPath == "")
            {
                CommFunction.autoCtl.strBackupPath = AppDomain.CurrentDomain.BaseDirectory + @"back_logs\";
            }
            labBakPath.Content = CommFunction.autoCtl.strBackupPath;

            // With bit 0 clear, the size and mode panel is hidden and the prompt box is unticked.
            if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x1) == 0)
            {
                spLogTooLargeCtl.Visibility = Visibility.Hidden;
                chboxLogTooLargPropt.IsChecked = false;
            }
            // Mode 1 hides the backup path label and the browse button, and mode 0 shows them.
            if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x02) > 0)
            {
                labBakPath.Visibility = Visibility.Hidden;
                btnSelEmcDetEqt.Visibility = Visibility.Hidden;
            }
            else
            {
                labBakPath.Visibility = Visibility.Visible;
                btnSelEmcDetEqt.Visibility = Visibility.Visible;
            }
            // The prompt checkbox always ends up mirroring bit 0.
            chboxLogTooLargPropt.IsChecked = (CommFunction.autoCtl.logFilesBackAndClrCtl & 0x1) > 0;
            #endregion
        }

        /// <summary>
        /// 网卡切换时间检查，如果存在任务先提示是否可以删除
        /// </summary>
        private void cbCurAdapCtl_DropDownClosed(object sender, EventArgs e)
        {
            // Acts only when a different adapter was picked and netPar's own adapter list is not
            // empty. That list is separate from the netCard field rebuilt on this page.
            if (CCommParameter.netPar.chooseAdatpter != cbCurAdapCtl.SelectedIndex && CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                // Reset to 0 before the event. If no subscriber changes it, the switch goes ahead
                // without asking.
                taskUsedNetCard = 0;
                if (SysCfgTaskWorkDetMsg != null)
                {
                    SysCfgTaskWorkDetMsg(sender, e);
                }

                // A value of 1 lets the user choose. Answering No returns without raising the
                // reload event.
                if (taskUsedNetCard == 1)
                {
                    if (MessageBox.Show(this.TryFindResource("net_card_sel_netwp") as string,
                        this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                else if (taskUsedNetCard == 2)
                {
                    // A value of 2 means the switch is not allowed, so nothing else happens.
                    return;
                }

                // Reload subscribers act on the adapter now selected in the combo box.
                if (SysCfgReloadNetCardMsg != null)
                {
                    SysCfgReloadNetCardMsg(sender, e);
                }

                // This test can only be true if a SysCfgReloadNetCardMsg handler set the field to
                // 2, because a 2 from the first event already returned. In that case the previous
                // selection is restored.
                if (taskUsedNetCard == 2)
                {
                    cbCurAdapCtl.SelectedIndex = CCommParameter.netPar.chooseAdatpter;
                }
                else
                {
                    // Otherwise the adapter list and the address boxes are rebuilt.
                    ReloadNetNameToCb();
                }
            }
        }

        /// <summary>
        /// 激活选择的网卡
        /// </summary>
        public void UsedSelectionNetCard()
        {
            // The outgoing index is kept in befChooseIndex before the new selection replaces it.
            CCommParameter.netPar.befChooseIndex = CCommParameter.netPar.chooseAdatpter;
            CCommParameter.netPar.chooseAdatpter = cbCurAdapCtl.SelectedIndex;
            // With nothing selected (-1), index 0 is stored and the listen address box is left
            // unchanged.
            if(CCommParameter.netPar.chooseAdatpter == -1)
            {
                CCommParameter.netPar.chooseAdatpter = 0;
            }
            else
            {
                tbListenIPAdr.Text = CCommParameter.netPar.netCard.adapterInformation[(int)CCommParameter.netPar.chooseAdatpter].ip.ToString();
            }
            // The chosen index is persisted in slot 4 of the user configuration as a single byte.
            XmlOperation.MdfUserInfoULACfg(4, (byte)CCommParameter.netPar.chooseAdatpter); //所选择的网卡保存，放于配置文件
        }

        private void tbGrpIPAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key passes through the address key filter before the Return/Tab check.
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // IpAdrDet is given the current address and the error text, and only text that
                // passes is taken further.
                if (CommFunction.IpAdrDet(tbGrpIPAdrCtl, CCommParameter.netPar.grpIPAdr, this.FindResource("panel_uprogrammuladrerror") as string))
                {
                    // String forms are compared, so re-entering the same address sets no flag. A
                    // change is only held in netPar until Apply writes it.
                    if (CCommParameter.netPar.grpIPAdr.ToString() != tbGrpIPAdrCtl.Text)
                    {
                        CCommParameter.netPar.grpIPAdr = IPAddress.Parse(tbGrpIPAdrCtl.Text);
                        netParameterMdfFlag = true;
                    }
                    // Return or Tab moves to the group port, and the port handler moves back, so
                    // the two fields cycle.
                    tbGrpPort.SelectAll();
                    tbGrpPort.Focus();
                }
            }
        }

        private void tbGrpIPAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same validation and flagging when focus leaves, without moving focus.
            if (CommFunction.IpAdrDet(tbGrpIPAdrCtl, CCommParameter.netPar.grpIPAdr, this.FindResource("panel_uprogrammuladrerror") as string))
            {
                if (CCommParameter.netPar.grpIPAdr.ToString() != tbGrpIPAdrCtl.Text)
                {
                    CCommParameter.netPar.grpIPAdr = IPAddress.Parse(tbGrpIPAdrCtl.Text);
                    netParameterMdfFlag = true;
                }
            }
        }

        private void tbGrpPort_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // EqtPortDet checks the text against the current port string and shows the port
                // error text on failure.
                if (CommFunction.EqtPortDet(tbGrpPort, CCommParameter.netPar.grpPort.ToString(), this.FindResource("panel_uporterrp") as string))
                {
                    if (tbGrpPort.Text != CCommParameter.netPar.grpPort.ToString())
                    {
                        // Parsing happens only after validation has passed, and the value waits
                        // for Apply, like the address.
                        CCommParameter.netPar.grpPort = int.Parse(tbGrpPort.Text);
                        netParameterMdfFlag = true;
                    }
                    // Focus returns to the group address, which completes the two-field cycle.
                    tbGrpIPAdrCtl.SelectAll();
                    tbGrpIPAdrCtl.Focus();
                }
            }
        }

        private void tbGrpPort_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same check as the key path, without moving focus.
            if (CommFunction.EqtPortDet(tbGrpPort, CCommParameter.netPar.grpPort.ToString(), this.FindResource("panel_uporterrp") as string))
            {
                if (tbGrpPort.Text != CCommParameter.netPar.grpPort.ToString())
                {
                    CCommParameter.netPar.grpPort = int.Parse(tbGrpPort.Text);
                    netParameterMdfFlag = true;
                }
            }
        }

        private void tbserverPort_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // The server port is checked the same way, but a new value must also not already
                // be in use.
                if (CommFunction.EqtPortDet(tbserverPort, CommFunction.autoCtl.serverPort.ToString(), this.FindResource("panel_uporterrp") as string))
                {
                    if(tbserverPort.Text != CommFunction.autoCtl.serverPort.ToString())
                    {
                        // A port already in use is rejected with a message, and the box is reset
                        // to the saved port with focus kept there.
                        if (CCommParameter.netPar.PortInUser(int.Parse(tbserverPort.Text))) // 验证端口是否被使用
                        {
                            MessageBox.Show(this.TryFindResource("panel_tcpporterror") as string,
                                this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Stop);

                            tbserverPort.Text = CommFunction.autoCtl.serverPort.ToString();
                            tbserverPort.SelectAll();
                            tbserverPort.Focus();
                        }
                        else
                        {
                            // An accepted port sets the port flag and the general server flag.
                            // Apply uses the general flag to act and the port flag to write slot
                            // 19.
                            CommFunction.autoCtl.serverPort = int.Parse(tbserverPort.Text);
                            netServerPortMdfFlag = true;
                            netServerParameterMdfFlag = true;

                            // Focus moves to the server address, whose handler moves back to the
                            // port.
                            tbServerIPAdrCtl.SelectAll();
                            tbServerIPAdrCtl.Focus();
                        }
                    }
                }
            }
        }

        private void tbserverPort_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same check and in-use test as the key path, without moving focus on success.
            if (CommFunction.EqtPortDet(tbserverPort, CommFunction.autoCtl.serverPort.ToString(), this.FindResource("panel_uporterrp") as string))
            {
                if (tbserverPort.Text != CommFunction.autoCtl.serverPort.ToString())
                {
                    if (CCommParameter.netPar.PortInUser(int.Parse(tbserverPort.Text))) // 验证端口是否被使用
                    {
                        MessageBox.Show(this.TryFindResource("panel_tcpporterror") as string,
                            this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Stop);

                        tbserverPort.Text = CommFunction.autoCtl.serverPort.ToString();
                        tbserverPort.SelectAll();
                        tbserverPort.Focus();
                    }
                    else
                    {
                        CommFunction.autoCtl.serverPort = int.Parse(tbserverPort.Text);
                        netServerParameterMdfFlag = true;
                        netServerPortMdfFlag = true;
                    }
                }
            }
        }

        private void tbServerIPAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Same validation as the group address, applied to autoCtl.serverIpAdr.
                if (CommFunction.IpAdrDet(tbServerIPAdrCtl, CommFunction.autoCtl.serverIpAdr, this.FindResource("panel_uprogrammuladrerror") as string))
                {
                    if (CommFunction.autoCtl.serverIpAdr.ToString() != tbServerIPAdrCtl.Text)
                    {
                        // A changed address sets the general server flag and the address flag,
                        // which makes Apply write slot 20.
                        CommFunction.autoCtl.serverIpAdr = IPAddress.Parse(tbServerIPAdrCtl.Text);
                        netServerParameterMdfFlag = true;
                        netServerIpMdfFlag = true;
                    }
                    tbserverPort.SelectAll();
                    tbserverPort.Focus();
                }
            }
        }

        private void tbServerIPAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same as the key path, without moving focus.
            if (CommFunction.IpAdrDet(tbServerIPAdrCtl, CommFunction.autoCtl.serverIpAdr, this.FindResource("panel_uprogrammuladrerror") as string))
            {
                if (CommFunction.autoCtl.serverIpAdr.ToString() != tbServerIPAdrCtl.Text)
                {
                    CommFunction.autoCtl.serverIpAdr = IPAddress.Parse(tbServerIPAdrCtl.Text);
                    netServerIpMdfFlag = true;
                    netServerParameterMdfFlag = true;
                }
            }
        }
        #endregion

        #region 用户操作区域
        /// <summary>
        /// 点击重新加载网卡时进行操作
        /// </summary>
        private void btnReflashParCfg_Click(object sender, RoutedEventArgs e)
        {
            // Re-enumerates the adapters and refills the boxes from the in-memory values, which
            // already include accepted but unapplied edits.
            ReloadNetNameToCb();
        }

        /// <summary>
        /// 应用网络配置
        /// </summary>
        private void btnAppNetParCfg_Click(object sender, RoutedEventArgs e)
        {
            // tMark stays true only when nothing is pending, and then an information message is
            // shown instead of saving.
            bool tMark = true;
            if (netParameterMdfFlag)
            {
                // The flag is cleared before the write, and the group address and port are saved
                // together by one call.
                tMark = false;
                netParameterMdfFlag = false;
                XmlOperation.MdfUserInfoGrpIpAndPortCfg();
            }
            if (netServerParameterMdfFlag)
            {
                tMark = false;
                netServerParameterMdfFlag = false;
                // The port and the address are written to separate slots, each only if its own
                // flag is set. Both flags are cleared afterwards.
                if (netServerPortMdfFlag)
                {
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 19, CommFunction.autoCtl.serverPort.ToString());
                }
                if (netServerIpMdfFlag)
                {
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 20, CommFunction.autoCtl.serverIpAdr.ToString());
                }
                netServerPortMdfFlag = false;
                netServerIpMdfFlag = false;

                // Subscribers are notified whenever any server value changed, including when only
                // the address did.
                if (SysCfgReloadServerPortMsg != null)
                {
                    SysCfgReloadServerPortMsg(null, null); //重新加载监听端口、重启server
                }
            }

            if(tMark)
            {
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// 参数检测
        /// </summary>
        private bool sysCfgSnmpDataDet()
        {
            // An empty box is refilled with the saved value and reported as failure, so the caller
            // shows the lifetime error.
            if (tboxLifeTimeClt.Text != "")
            {
                // Accepted values run from 6 to 100 seconds, and a value outside that range keeps
                // focus in the box for correction.
                int tempVal = int.Parse(tboxLifeTimeClt.Text);
                if (tempVal < 6 || tempVal > 100)
                {
                    tboxLifeTimeClt.SelectAll();
                    tboxLifeTimeClt.Focus();
                    return false;
                }
                else
                {
                    // The comparison is in milliseconds, so entering 30 when 30000 is stored
                    // writes nothing and logs nothing.
                    if (CommFunction.lifeTimeCtn != tempVal * 1000)
                    {
                        CommFunction.lifeTimeCtn = tempVal * 1000;
                        CommFunction.autoCtl.TimeLiveCtn = tempVal;
                        // Slot 10 receives the value in seconds, while lifeTimeCtn keeps
                        // milliseconds.
                        XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 10, CommFunction.autoCtl.TimeLiveCtn.ToString());

                        // The change is logged as the user name, the parameter label and the new
                        // seconds value.
                        if (CCommParameter.enableRecLogFlag)
                        {
                            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ]  [ " +
                                this.TryFindResource("panel_logsNMP") + " = " + tempVal.ToString() + " ].");
                        }
                    }
                }
            }
            else
            {
                tboxLifeTimeClt.Text = CommFunction.autoCtl.TimeLiveCtn.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// SNMP Use Cfg
        /// </summary>
        private void tboxLifeTimeClt_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key passes through the space filter first.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // On failure the error is shown and focus stays in the box. On success focus moves
                // on to the shutdown time box.
                if (!sysCfgSnmpDataDet())
                {
                    MessageBox.Show(this.TryFindResource("cfg_server_lifetime_error_p") as string,
                        this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                tboxTimeOffClt.SelectAll();
                tboxTimeOffClt.Focus();
            }
        }

        private void tboxLifeTimeClt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box only shows the error; sysCfgSnmpDataDet has already handled focus
            // and restoring the value.
            if (!sysCfgSnmpDataDet())
            {
                MessageBox.Show(this.TryFindResource("cfg_server_lifetime_error_p") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }


        private void RebootSft()
        {
            // The current user's name and code are collected for the registry call.
            List<string> userPath = new List<string>();
            CRegOperation tReg = new CRegOperation(); //开机不弹出登录窗口
            userPath.Add(CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName);
            userPath.Add(CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserCode);
            // Stores the user so that the next start skips the logon window.
            tReg.SetNotDisplayLogonFlag(userPath);

            //标记终端通过重启服务器的方式关机
            CommFunction.sftAutoResetFlag = true;
            // sftAutoResetFlag is set before Shutdown is requested, so it is already true while
            // the application closes.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// 设置自动重启终端时刻
        /// </summary>
        private void btnSetSftResetTimeCtl_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives "time date". GetNewTime keeps only the part before the first
            // space.
            SetTimingTimeWind tTmpWind = new SetTimingTimeWind(CommFunction.autoCtl.StrSftAutoResetTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            // Set before the dialog opens so that GetNewTime stores the result as the terminal
            // restart time.
            shutdowOsSftRestartCall = 2;
            tTmpWind.timingChangedMsg += (object ob, EventArgs ev) => { GetNewTime(ob); };
            // ShowDialog blocks, so any timingChangedMsg callbacks arrive while the dialog is open
            // and before focus moves.
            tTmpWind.ShowDialog();
            tTmpWind.timingChangedMsg -= (object ob, EventArgs ev) => { GetNewTime(ob); };
            tboxTimeResetSftClt.SelectAll();
            tboxTimeResetSftClt.Focus();
        }

        /// <summary>
        /// 回车时取重新取值
        /// </summary>
        private void tboxTimeResetSftClt_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Tab commit. The LostFocus handler is then called with null
            // arguments, which it does not use.
            if (e.Key != Key.Return && e.Key != Key.Tab)
            {
                return;
            }

            tboxTimeResetSftClt_LostFocus(sender, null);
        }
        /// <summary>
        /// 获取新值到XML文档
        /// </summary>
        private void tboxTimeResetSftClt_LostFocus(object sender, RoutedEventArgs e)
        {
            // An invalid entry is reported and replaced with the current time by
            // GetNewlyTimeValue, and nothing is saved.
            if (GetNewlyTimeValue(tboxTimeResetSftClt))
            {
                if (CommFunction.autoCtl.StrSftAutoResetTime != tboxTimeResetSftClt.Text)
                {
                    // Only a changed time is written, to slot 12. A running timer is not
                    // rescheduled; the box is disabled while this schedule is on.
                    CommFunction.autoCtl.StrSftAutoResetTime = tboxTimeResetSftClt.Text;
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 12, CommFunction.autoCtl.StrSftAutoResetTime);
                }
            }
        }

        /// <summary>
        /// 设置终端是否使用了定时重启模式运行
        /// </summary>
        private void checkRestartUpSftClt_Click(object sender, RoutedEventArgs e)
        {
            // The tick state drives both the enabled state of the controls and whether the timer
            // starts or stops.
            bool tChk = (bool)checkRestartUpSftClt.IsChecked ? true : false;
            tboxTimeResetSftClt.IsEnabled = !tChk;
            btnSetSftResetTimeCtl.IsEnabled = !tChk;
            // outputinfo true means a cancel message is reported when the schedule is switched
            // off.
            StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrSftAutoResetTime, tChk, 2, true);
            CommFunction.autoCtl.sftTimeResetEnable = (byte)(tChk ? 1 : 0);
            if (CCommParameter.enableRecLogFlag)
            {
                // The log line reads "[ user ] enabled-or-disabled [ item ]".
                string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] ";
                if (tChk)
                {
                    tmpStr += this.TryFindResource("panel_autologenabl") as string;
                }
                else
                {
                    tmpStr += this.TryFindResource("panel_autologdisable") as string;
                }
                tmpStr += " [ " + this.TryFindResource("panel_sfttimeautoResetcfg") + " ]";
                CCommParameter.LogInstance.WriteLog(tmpStr);
            }
            // Slot 11 holds the terminal restart enable flag.
            XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 11, CommFunction.autoCtl.sftTimeResetEnable.ToString());
        }

        #region 关机、重启系统

        /// <summary>
        /// Enables the shutdown privilege on this process's token and then asks Windows to shut
        /// down or reboot according to flg.
        /// </summary>
        private static void DoExitWin(int flg)
        {
            bool ok;
            TokPriv1Luid tp;
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            // One privilege entry, marked enabled; its LUID is filled in by the next call.
            tp.Count = 1; tp.Luid = 0; tp.Attr = SE_PRIVILEGE_ENABLED;
            ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            // Reason code 0 is passed with the EWX flag supplied by the caller.
            ok = ExitWindowsEx(flg, 0);
        }

        /// <summary>
        /// 初始化计算机定时关机，打开此窗口时读取系统信息文件中的时间进行操作
        /// </summary>
        /// <param name="strTime">时间字符串，以冒号隔开</param>
        /// <param name="startupOrStop">true:启动; false:停止</param>
        /// <param name="sftOsShutdow">0:定时关机, 1:定时重启 2:定时重启终端 3:定时巡检</param>
        /// <param name="outputinfo">停止时是否输出提示信息</param>
        private void StartUpTimePowerOffOrRestart(string strTime, bool startupOrStop, int sftOsShutdow, bool outputinfo)
        {
            // The start path always builds a message, while the stop path builds one only when
            // outputinfo is true.
            string tstr = null;

            if (startupOrStop)
            {
                //将设置参数与系统时间进行判断是否需要马上执行
                string[] leftArry = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).Split(':');
                // For example, 14:05:30 gives 14*3600 + 5*60 + 30 = 50730.
                int leftTotalTime = System.Int32.Parse(leftArry[0]) * 3600 + Int32.Parse(leftArry[1]) * 60 + Int32.Parse(leftArry[2]);
                leftArry = strTime.Split(':');
                // strTime must hold three colon-separated integers, hours first.
                int rightTotalTime = System.Int32.Parse(leftArry[0]) * 3600 + System.Int32.Parse(leftArry[1]) * 60 + Int32.Parse(leftArry[2]);
                // A positive gap is the number of seconds until the set time today.
                int tgap = rightTotalTime - leftTotalTime;
                // When the configured second is the current second, a shutdown or restart runs
                // immediately and no timer is started. A check (3) starts its timer at zero, so
                // the first tick issues it at once and sets the daily interval.
                if (tgap == 0 && sftOsShutdow < 3)
                {
                    //执行操作
                    if (sftOsShutdow < 2)
                    {
                        DoExitWin(sftOsShutdow == 0 ? EWX_SHUTDOWN : EWX_REBOOT);
                    }
                    else
                    {
                        RebootSft();
                    }
                    return;
                }
                else if (tgap < 0)
                {
                    // A time already passed today is moved to tomorrow. At 23:00:00 (82800) with
                    // 01:30:00 (5400) set, the gap is 86400 - (82800 - 5400) = 9000 seconds.
                    tgap = 24 * 3600 - (leftTotalTime - rightTotalTime);
                }

                // The status text starts with the current date and time.
                tstr = DateTime.Now.ToString("yyyy-M-d H:m:s") + ": ";
                if (sftOsShutdow == 0)
                {
                    // An existing timer is stopped, given the new gap and restarted. Tick is
                    // subscribed only when the timer is created, so each timer has one handler.
                    if (poweroffTimer != null)
                    {
                        poweroffTimer.Stop(); //避免出现二次冲突，记录执行时间
                        poweroffTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }
                    else
                    {
                        poweroffTimer = new DispatcherTimer();
                        poweroffTimer.Tick += new EventHandler(PowerOffDetHandle);
                        poweroffTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }

                    poweroffTimer.Start();
                    tstr = tstr + (this.TryFindResource("panel_setshutdownp") as string);
                }
                else if (sftOsShutdow == 1)
                {
                    // Same reuse pattern for the host restart timer.
                    if (osRestartTimer != null)
                    {
                        osRestartTimer.Stop(); //避免出现二次冲突，记录执行时间
                        osRestartTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }
                    else
                    {
                        osRestartTimer = new DispatcherTimer();
                        osRestartTimer.Tick += new EventHandler(OsRestartDetHandle);
                        osRestartTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }

                    osRestartTimer.Start();
                    tstr = tstr + (this.TryFindResource("panel_setcancelrestartp") as string);
                }
                else if (sftOsShutdow == 2)
                {
                    // Same reuse pattern for the terminal restart timer.
                    if (sftRestartTimer != null)
                    {
                        sftRestartTimer.Stop(); //避免出现二次冲突，记录执行时间
                        sftRestartTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }
                    else
                    {
                        sftRestartTimer = new DispatcherTimer();
                        sftRestartTimer.Tick += new EventHandler(SftRestartDetHandle);
                        sftRestartTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }

                    sftRestartTimer.Start();
                    tstr = tstr + (this.TryFindResource("panel_setrestartpsft") as string);
                }
                else if(sftOsShutdow == 3) //终端定时巡检
                {
                    // Same reuse pattern for the check timer.
                    if (sftTimingTimer != null)
                    {
                        sftTimingTimer.Stop(); //避免出现二次冲突，记录执行时间
                        sftTimingTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }
                    else
                    {
                        sftTimingTimer = new DispatcherTimer();
                        sftTimingTimer.Tick += new EventHandler(SftTimingHandle);
                        sftTimingTimer.Interval = new TimeSpan(0, 0, 0, tgap);
                    }

                    sftTimingTimer.Start();
                    tstr = tstr + (this.TryFindResource("panel_setrestartpsftt") as string);
                }

                // The status text travels as the event sender with null arguments, and it is
                // raised on every start whatever outputinfo is.
                if (GetSystTerminalHandlerMsg != null)
                {
                    GetSystTerminalHandlerMsg(tstr, null);
                }
            }
            else
            {
                // Stopping keeps the timer object, so a later start reuses it with its Tick
                // handler.
                if (sftOsShutdow == 0)
                {
                    if (poweroffTimer != null)
                    {
                        poweroffTimer.Stop();
                    }
                    if (outputinfo)
                    {
                        // Cancel messages use the long date format followed by the cancel text.
                        tstr = DateTime.Now.ToString("D") + ": " + (this.TryFindResource("panel_setcancelshutdownp") as string);
                    }
                }
                else if (sftOsShutdow == 1)
                {
                    if (osRestartTimer != null)
                    {
                        osRestartTimer.Stop();
                    }
                    if (outputinfo)
                    {
                        tstr = DateTime.Now.ToString("D") + ": " + (this.TryFindResource("panel_setcancelrestartp") as string);
                    }
                }
                else if (sftOsShutdow == 2)
                {
                    if (sftRestartTimer != null)
                    {
                        sftRestartTimer.Stop();
                    }
                    if (outputinfo)
                    {
                        tstr = DateTime.Now.ToString("D") + ": " + (this.TryFindResource("panel_settrestartpsftcancel") as string);
                    }
                }
                else if(sftOsShutdow == 3)
                {
                    if (sftTimingTimer != null)
                    {
                        sftTimingTimer.Stop();
                    }
                    if (outputinfo)
                    {
                        tstr = DateTime.Now.ToString("D") + ": " + (this.TryFindResource("panel_settrestartpsfttcancel") as string);
                    }
                }

                // A stop is reported only when the caller asked for output.
                if (outputinfo && GetSystTerminalHandlerMsg != null)
                {
                    GetSystTerminalHandlerMsg(tstr, null);
                }
            }
        }

        /// <summary>
        /// 定时关机时刻，系统自动关机
        /// </summary>
        private void checkAutoPowerOffEnable_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the terminal restart checkbox, applied to the daily shutdown.
            bool tChk = (bool)checkAutoPowerOffEnable.IsChecked ? true : false;
            tboxTimeOffClt.IsEnabled = !tChk;
            btnSetStopTimeCtl.IsEnabled = !tChk;
            // outputinfo true, so that unticking reports the cancellation.
            StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrShutdownTime, tChk, 0, true);
            CommFunction.autoCtl.TimeShutdownEnable = (byte)(tChk ? 1 : 0);
            if (CCommParameter.enableRecLogFlag)
            {
                string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] ";
                if (tChk)
                {
                    tmpStr += this.TryFindResource("panel_autologenabl") as string;
                }
                else
                {
                    tmpStr += this.TryFindResource("panel_autologdisable") as string;
                }
                tmpStr += " [ " + this.TryFindResource("panel_rptimeautooffcfg") + " ]";
                CCommParameter.LogInstance.WriteLog(tmpStr);
            }
            // Slot 2 holds the shutdown enable flag.
            XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 2, CommFunction.autoCtl.TimeShutdownEnable.ToString());
        }

        public void PowerOffDetHandle(object sender, EventArgs e)
        {
            // The first tick waits until the set time; later ticks come a day apart.
            poweroffTimer.Interval = new TimeSpan(24, 0, 0);
            DoExitWin(EWX_SHUTDOWN);
        }

        public void OsRestartDetHandle(object sender, EventArgs e)
        {
            // The interval is set before the reboot request, so if the process keeps running the
            // next tick comes a day later.
            osRestartTimer.Interval = new TimeSpan(24, 0, 0);
            DoExitWin(EWX_REBOOT);
        }

        public void SftRestartDetHandle(object sender, EventArgs e)
        {
            // RebootSft ends the application, so this timer needs no daily interval.
            RebootSft();
        }

        public void SftTimingHandle(object sender, EventArgs e)
        {
            sftTimingTimer.Interval = new TimeSpan(24, 0, 0);
            // The check is issued with the current date, written year first whatever the
            // culture, and the configured check time.
            CommFunction.SynTerminalTimingCmd(DateTime.Now.ToString("yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture), CommFunction.autoCtl.StrsftTimingTime);
        }

        /// <summary>
        /// 判断时间是否正确
        /// </summary>
        private bool TimeValidaDet(string tstr, int space)
        {
            // Returns true to reject: a part that is not an integer, or one above the limit, gives
            // true. An in-range integer gives false.
            int tmpP;
            if (int.TryParse(tstr, out tmpP))
            {
                if (tmpP > space)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取新的时间
        /// </summary>
        private bool GetNewlyTimeValue(TextBox obj)
        {
            // For example, "12:30:45" splits into three parts that each pass, so true is returned;
            // "25:00:00" fails on the hour.
            string[] tTmpArry = obj.Text.Split(new char[] { ':' });
            bool tMark = false;
            // Any count other than three parts fails at once, and the loop exits on its first
            // pass.
            if (tTmpArry.Count() != 3)
            {
                tMark = true;
            }
            for (int i = 0; i < 3; i++)
            {
                if (tMark)
                {
                    break;
                }
                // Hours are limited to 23 and minutes and seconds to 59. The first part that fails
                // ends the loop.
                tMark = TimeValidaDet(tTmpArry[i], i == 0 ? 23 : 59);
            }
            if (tMark)
            {
                MessageBox.Show(this.FindResource("panel_utimevalidap") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                // A rejected entry is replaced with the current time and selected for correction,
                // and false is returned.
                obj.Text = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                obj.SelectAll();
                obj.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 时间修改
        /// </summary>
        private void tboxTimeOffClt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
            {
                return;
            }
            // After committing, focus moves to the host restart box, whose handler moves back, so
            // the two boxes cycle.
            tboxTimeOffClt_LostFocus(sender, null);
            tboxRestartClt.SelectAll();
            tboxRestartClt.Focus();
        }

        private void tboxTimeOffClt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (GetNewlyTimeValue(tboxTimeOffClt))
            {
                if (CommFunction.autoCtl.StrShutdownTime != tboxTimeOffClt.Text)
                {
                    CommFunction.autoCtl.StrShutdownTime = tboxTimeOffClt.Text;
                    // Slot 3 holds the shutdown time, written only when it changed.
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 3, CommFunction.autoCtl.StrShutdownTime);
                }
            }
        }

        /// <summary>
        /// 时间设置的回掉处理函数
        /// </summary>
        private void GetNewTime(object newtimes)
        {
            // newtimes is the dialog's "time date" text, and only the time before the first space
            // is used.
            string[] strArr = (newtimes as string).Split(' ');
            int tInx = 0;
            bool tMark = false;

            // shutdowOsSftRestartCall picks the target: 0 is the shutdown time (slot 3), 1 the
            // host restart (slot 5), 2 the terminal restart (slot 12), and any other value the
            // check time (slot 18).
            if (shutdowOsSftRestartCall == 0)
            {
                if (CommFunction.autoCtl.StrShutdownTime != strArr[0])
                {
                    tboxTimeOffClt.Text = strArr[0];
                    CommFunction.autoCtl.StrShutdownTime = strArr[0];
                    tInx = 3;
                    tMark = true;
                }
            }
            else if (shutdowOsSftRestartCall == 1)
            {
                if (CommFunction.autoCtl.OsStrRestartTime != strArr[0])
                {
                    tboxRestartClt.Text = strArr[0];
                    CommFunction.autoCtl.OsStrRestartTime = strArr[0];
                    tInx = 5;
                    tMark = true;
                }
            }
            else if (shutdowOsSftRestartCall == 2)
            {
                if (CommFunction.autoCtl.StrSftAutoResetTime != strArr[0])
                {
                    tboxTimeResetSftClt.Text = strArr[0];
                    CommFunction.autoCtl.StrSftAutoResetTime = strArr[0];
                    tInx = 12;
                    tMark = true;
                }
            }
            else
            { 
                if (CommFunction.autoCtl.StrsftTimingTime != strArr[0])
                {
                    tboxTimingTime.Text = strArr[0];
                    CommFunction.autoCtl.StrsftTimingTime = strArr[0];
                    tInx = 18;
                    tMark = true;
                }
            }
            // Nothing is written when the chosen time equals the stored one.
            if (tMark)
            {
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, tInx, strArr[0]);
            }
        }

        /// <summary>
        /// 设置自动关机时间
        /// </summary>
        private void btnSetStopTimeCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind tTmpWind = new SetTimingTimeWind(CommFunction.autoCtl.StrShutdownTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            // Routes the dialog result to the shutdown time.
            shutdowOsSftRestartCall = 0;
            tTmpWind.timingChangedMsg += (object ob, EventArgs ev) => { GetNewTime(ob); };
            tTmpWind.ShowDialog();
            tTmpWind.timingChangedMsg -= (object ob, EventArgs ev) => { GetNewTime(ob); };
            tboxTimeOffClt.SelectAll();
            tboxTimeOffClt.Focus();
        }
        #endregion

        #region 重启主机
        /// <summary>
        /// 定时主机重启
        /// </summary>
        private void checkAutoResetEnable_Click(object sender, RoutedEventArgs e)
        {
            bool tChk = (bool)checkAutoResetEnable.IsChecked ? true : false;
            tboxRestartClt.IsEnabled = !tChk;
            btnSetRestartTimeCtl.IsEnabled = !tChk;
            // Here the enable flag is stored before the timer is started or stopped. Slot 4
            // receives it afterwards.
            CommFunction.autoCtl.OsTimeRestartEnable = (byte)(tChk ? 1 : 0);
            StartUpTimePowerOffOrRestart(CommFunction.autoCtl.OsStrRestartTime, tChk, 1, true);
            if (CCommParameter.enableRecLogFlag)
            {
                string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] ";
                if (tChk)
                {
                    tmpStr += this.TryFindResource("panel_autologenabl") as string;
                }
                else
                {
                    tmpStr += this.TryFindResource("panel_autologdisable") as string;
                }
                tmpStr += " [ " + this.TryFindResource("panel_rptimerestartcfg") + " ]";
                CCommParameter.LogInstance.WriteLog(tmpStr);
            }
            XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 4, CommFunction.autoCtl.OsTimeRestartEnable.ToString());
        }

        /// <summary>
        /// 直接回车就取
        /// </summary>
        private void tboxRestartClt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
            {
                return;
            }
            // Committing moves focus to the shutdown box.
            tboxRestartClt_LostFocus(sender, null);
            tboxTimeOffClt.SelectAll();
            tboxTimeOffClt.Focus();
        }

        private void tboxRestartClt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (GetNewlyTimeValue(tboxRestartClt))
            {
                if (CommFunction.autoCtl.OsStrRestartTime != tboxRestartClt.Text)
                {
                    CommFunction.autoCtl.OsStrRestartTime = tboxRestartClt.Text;
                    // Slot 5 holds the host restart time, written only when it changed.
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 5, CommFunction.autoCtl.OsStrRestartTime);
                }
            }
        }

        private void btnSetRestartTimeCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind tTmpWind = new SetTimingTimeWind(CommFunction.autoCtl.OsStrRestartTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            // Routes the dialog result to the host restart time.
            shutdowOsSftRestartCall = 1;
            tTmpWind.timingChangedMsg += (object ob, EventArgs ev) => { GetNewTime(ob); };
            tTmpWind.ShowDialog();
            tTmpWind.timingChangedMsg -= (object ob, EventArgs ev) => { GetNewTime(ob); };
            tboxRestartClt.SelectAll();
            tboxRestartClt.Focus();
        }
        #endregion

        #region 日志设置
        private void chboxEnableLogCtl_Click(object sender, RoutedEventArgs e)
        {
            // The tick state becomes 1 or 0 for the user configuration.
            byte tChkVal = (byte)((bool)chboxEnableLogCtl.IsChecked ? 1 : 0);
            // Slot 5 (recenable) of the user configuration stores the log switch. The enable event
            // itself is logged only after logging is switched on.
            CCommParameter.enableRecLogFlag = tChkVal > 0 ? true : false;
            XmlOperation.MdfUserInfoULACfg(5, tChkVal);
            if (CCommParameter.enableRecLogFlag)
            {
                // Only enabling is logged, because logging is already off when the box is cleared.
                string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_setlogenable");
                CCommParameter.LogInstance.WriteLog(tmpStr);
            }
        }

        /// <summary>
        /// 是否输出定时任务执行情况信息
        /// </summary>
        private void chboxEnableTimingInfoCtl_Click(object sender, RoutedEventArgs e)
        {
            bool tMark = false;
            // The setting is written only when the box and the stored value disagree, so a click
            // that changes nothing writes nothing.
            if ((bool)chboxEnableTimingInfoCtl.IsChecked && CommFunction.autoCtl.ShowTimingExeInfo == 0)
            {
                CommFunction.autoCtl.ShowTimingExeInfo = 1;
                tMark = true;
            }
            else if (!(bool)chboxEnableTimingInfoCtl.IsChecked && CommFunction.autoCtl.ShowTimingExeInfo == 1)
            {
                CommFunction.autoCtl.ShowTimingExeInfo = 0;
                tMark = true;
            }
            if (tMark)
            {
                // Slot 9 holds the report switch, and the log line names the new state.
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 9, CommFunction.autoCtl.ShowTimingExeInfo.ToString());
                if(CCommParameter.enableRecLogFlag)
                {
                    string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (CommFunction.autoCtl.ShowTimingExeInfo == 1 ? (this.TryFindResource("panel_logshowtimginfo1") as string) :
                                        (this.TryFindResource("panel_logshowtimginfo2") as string)) + " " +
                                        this.TryFindResource("panel_logshowtimginfo") ;
                    CCommParameter.LogInstance.WriteLog(tmpStr);
                }
            }
        }
        #endregion

        #region 服务端配置文件参数配置
        /// <summary>
        /// 工作模式选择的改变
        /// </summary>
        private void cboxSerWorkMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) is ignored.
            if (cboxSerWorkMode.SelectedIndex != -1)
            {
                // The null check lets this handler run before the panel field has been assigned.
                if (spCenterNetParaCtl != null)
                {
                    spCenterNetParaCtl.Visibility = (cboxSerWorkMode.SelectedIndex > 0) ? Visibility.Visible : Visibility.Hidden;
                }
                // On a real change the mode is saved to slot 6 and the network reload event is
                // raised.
                if (CommFunction.autoCtl.sWorkMode != cboxSerWorkMode.SelectedIndex)
                {
                    CommFunction.autoCtl.sWorkMode = cboxSerWorkMode.SelectedIndex;
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 6, CommFunction.autoCtl.sWorkMode.ToString());

                    if (SysCfgReloadNetCardMsg != null)
                    {
                        SysCfgReloadNetCardMsg(sender, e);
                    }
                    // The group address is shown again after the reload handlers run, so that any
                    // value they set is displayed.
                    tbGrpIPAdrCtl.Text = CCommParameter.netPar.grpIPAdr.ToString();
                }
            }
        }
        #endregion

        #region 头口参数配置
        /// <summary>
        /// 添加相同终端编号时 选择一个终端，不提示
        /// </summary>
        private void chboxSameEqtIdSelOneCtl_Click(object sender, RoutedEventArgs e)
        {
            bool tMark = false;
            // Same compare-then-write pattern, storing the prompt setting for duplicate terminal
            // numbers in slot 13.
            if ((bool)chboxSameEqtIdSelOneCtl.IsChecked && CommFunction.autoCtl.eqtAddToMulTaskPrompt == 0)
            {
                CommFunction.autoCtl.eqtAddToMulTaskPrompt = 1;
                tMark = true;
            }
            else if (!(bool)chboxSameEqtIdSelOneCtl.IsChecked && CommFunction.autoCtl.eqtAddToMulTaskPrompt == 1)
            {
                CommFunction.autoCtl.eqtAddToMulTaskPrompt = 0;
                tMark = true;
            }
            if (tMark)
            {
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 13, CommFunction.autoCtl.eqtAddToMulTaskPrompt.ToString());
                if (CCommParameter.enableRecLogFlag)
                {
                    string tmpStr = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (CommFunction.autoCtl.eqtAddToMulTaskPrompt == 1 ? (this.TryFindResource("panel_logshowtimginfo1") as string) :
                                        (this.TryFindResource("panel_logshowtimginfo2") as string)) + " ‘ " +
                                        this.TryFindResource("panel_eqtaddtoonetaskp") + " ’";
                    CCommParameter.LogInstance.WriteLog(tmpStr);
                }
            }
        }
        #endregion

        #region 日志自动备份和清除配置 -- 20171108
        private void chboxLogTooLargPropt_Click(object sender, RoutedEventArgs e)
        {
            bool tMark = false;
            // Ticking sets bit 0, shows the size and mode panel, and sets the path controls from
            // bit 1.
            if ((bool)chboxLogTooLargPropt.IsChecked)
            {
                if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x1) == 0)
                {
                    CommFunction.autoCtl.logFilesBackAndClrCtl |= (Byte)0x1;

                    spLogTooLargeCtl.Visibility = Visibility.Visible;
                    if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x02) > 0)
                    {
                        labBakPath.Visibility = Visibility.Hidden;
                        btnSelEmcDetEqt.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        labBakPath.Visibility = Visibility.Visible;
                        btnSelEmcDetEqt.Visibility = Visibility.Visible;
                    }
                    tMark = true;
                }
            }
            else
            {
                if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x1) > 0)
                {
                    // Clears bit 0 by masking with the complement 0xFE; unchecked allows the
                    // negative int complement to convert to a byte.
                    CommFunction.autoCtl.logFilesBackAndClrCtl &= unchecked((Byte)(~0x1));
                    spLogTooLargeCtl.Visibility = Visibility.Hidden;
                    tMark = true;
                }
            }
            if(tMark)
            {
                // The whole packed byte is written to slot 15 whenever bit 0 changed.
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 15, CommFunction.autoCtl.logFilesBackAndClrCtl.ToString());
            }
        }

        private void cbSizeSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The stored grade sits in the high nibble.
            int grade = (CommFunction.autoCtl.logFilesBackAndClrCtl >> 4) & 0x0F;
            if (cbSizeSel.SelectedIndex != grade)
            {
                // The high nibble is replaced and the low bits are kept. For 0x23 with index 4
                // selected, the result is 0x03 | 0x40 = 0x43.
                CommFunction.autoCtl.logFilesBackAndClrCtl &= (Byte)0x0F;
                CommFunction.autoCtl.logFilesBackAndClrCtl |= (Byte)(cbSizeSel.SelectedIndex << 4);
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 15, CommFunction.autoCtl.logFilesBackAndClrCtl.ToString());
            }
        }

        private void cbExModeSelSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The current mode is read from bit 1.
            int grade = (CommFunction.autoCtl.logFilesBackAndClrCtl & 0x02) > 0 ? 1 : 0;
            if (cbExModeSelSel.SelectedIndex != grade)
            {
                if (cbExModeSelSel.SelectedIndex == 1)
                {
                    // Mode 1 sets bit 1 and hides the backup path controls.
                    CommFunction.autoCtl.logFilesBackAndClrCtl |= (Byte)0x02;
                    labBakPath.Visibility = Visibility.Hidden;
                    btnSelEmcDetEqt.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Mode 0 clears bit 1 and shows the path controls again.
                    CommFunction.autoCtl.logFilesBackAndClrCtl &= unchecked((Byte)(~0x02));
                    labBakPath.Visibility = Visibility.Visible;
                    btnSelEmcDetEqt.Visibility = Visibility.Visible;
                }
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 15, CommFunction.autoCtl.logFilesBackAndClrCtl.ToString());
            }
        }

        private void btnSelEmcDetEqt_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms folder browser from this WPF page.
            System.Windows.Forms.FolderBrowserDialog foldBr = new System.Windows.Forms.FolderBrowserDialog();
            // The prompt text comes from a resource with any "..." removed.
            foldBr.Description = (this.TryFindResource("btnTextWavToMp3InPath") as string).Replace("...", "");
            foldBr.ShowDialog();
            // A new dialog starts with an empty SelectedPath, so cancelling leaves it empty and
            // nothing is saved.
            if (foldBr.SelectedPath != string.Empty)
            {
                labBakPath.Content = foldBr.SelectedPath;
                CommFunction.autoCtl.strBackupPath = foldBr.SelectedPath;
                // The chosen folder goes to slot 16.
                XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 16, CommFunction.autoCtl.strBackupPath);
            }
        }
        #endregion

        #region 终端巡检
        /// <summary>
        /// 设置定时巡检时刻
        /// </summary>
        private void btnSetSftTimingCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind tTmpWind = new SetTimingTimeWind(CommFunction.autoCtl.StrsftTimingTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            // Routes the dialog result to the check time. Unlike the other set buttons, focus is
            // not moved afterwards.
            shutdowOsSftRestartCall = 3;
            tTmpWind.timingChangedMsg += (object ob, EventArgs ev) => { GetNewTime(ob); };
            tTmpWind.ShowDialog();
            tTmpWind.timingChangedMsg -= (object ob, EventArgs ev) => { GetNewTime(ob); };
        }

        /// <summary>
        /// 设置终端是否使用了定时巡检模式运行
        /// </summary>
        private void checkTerminalTimingCtl_Click(object sender, RoutedEventArgs e)
        {
            // While the check schedule is on, the manual check button, the time box and the set
            // button are all disabled.
            btnManulCheck.IsEnabled = (bool)checkTerminalTimingCtl.IsChecked ? false : true;
            tboxTimingTime.IsEnabled = (bool)checkTerminalTimingCtl.IsChecked ? false : true;
            btnSetSftTimingCtl.IsEnabled = (bool)checkTerminalTimingCtl.IsChecked ? false : true;
            // The enable flag is stored before the timer call and written to slot 17 afterwards.
            CommFunction.autoCtl.sftTimingEnable = (byte)((bool)checkTerminalTimingCtl.IsChecked ? 1 : 0);
            if ((bool)checkTerminalTimingCtl.IsChecked)
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrsftTimingTime, true, 3, true);
            }
            else
            {
                StartUpTimePowerOffOrRestart(CommFunction.autoCtl.StrsftTimingTime, false, 3, true);
            }
            XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 17, CommFunction.autoCtl.sftTimingEnable.ToString());
        }

        /// <summary>
        /// 巡检时间修改
        /// </summary>
        private void tboxTimingTime_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
            {
                return;
            }
            // Only Return and Tab commit, through the LostFocus handler with null arguments.
            tboxTimingTime_LostFocus(sender, null);
        }

        private void tboxTimingTime_LostFocus(object sender, RoutedEventArgs e)
        {
            if (GetNewlyTimeValue(tboxTimingTime))
            {
                if (CommFunction.autoCtl.StrsftTimingTime != tboxTimingTime.Text)
                {
                    CommFunction.autoCtl.StrsftTimingTime = tboxTimingTime.Text;
                    // Slot 18 holds the check time, written only when it changed.
                    XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 18, CommFunction.autoCtl.StrsftTimingTime);
                }
            }
        }

        /// <summary>
        /// 手动巡检
        /// </summary>
        private void btnManulCheck_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same command as a timer tick, using today's date and the configured check
            // time.
            CommFunction.SynTerminalTimingCmd(DateTime.Now.ToString("yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture), CommFunction.autoCtl.StrsftTimingTime);
        }
        #endregion.
        #endregion
    }
}
