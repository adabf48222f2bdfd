/*
 * Lets an operator maintain the user list and, for each user after the first, the set of terminals
 * that user manages. The user ListView is bound directly to the collection passed in. Selecting a
 * user reveals three grid rows of terminal controls, which stay collapsed to zero height when
 * nothing is selected. Every change to a user's terminal set (the all-terminal flag, adding,
 * removing or clearing terminals) is written to XML at once and sets a page-wide pending flag. The
 * configuration command is sent only from the apply button, or when the selection leaves a user
 * whose changes are still pending.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.SharpZipLib.Zip;
using SelmeTro.login;
using SelmeTro.Terminal;

namespace SelmeTro.Other
{
    /// <summary>
    /// UerManagement.xaml 的交互逻辑
    /// </summary>
    public partial class UerManagement : Page
    {
        /// <summary>
        /// Original heights of grid rows 3, 4 and 5, saved by the constructor so that selecting a
        /// user can restore rows that were collapsed to 0.
        /// </summary>
        GridLength[] tpHight;
        private ObservableCollection<CUserInfo> userInfo;
        /// <summary>
        /// Full terminal list, handed to the SystemTerminalList picker when terminals are added to
        /// a user.
        /// </summary>
        private ObservableCollection<CTerminalInfo> tStList;

        /// <summary>
        ///  管控终端修改标志
        /// </summary>
        private bool tManagerMdfFlag;

        public UerManagement(ObservableCollection<CUserInfo> uinfo, ObservableCollection<CTerminalInfo> tSL)
        {
            InitializeComponent();
            tStList = tSL;
            this.tpHight = new GridLength[3];
            this.userInfo = uinfo;
            lstViewSysUserList.ItemsSource = this.userInfo;
            // With a single user, the delete menu starts disabled; deletion also refuses index 0.
            if (userInfo.Count == 1)
                pmentDeluserCtl.IsEnabled = false;
            // Any AutoRun value above 0 counts as enabled.
            checkBoxAutoLogin.IsChecked = (CommFunction.autoCtl.AutoRun > 0) ? true : false;
            // The heights must be saved before the three rows are collapsed below, or the restored
            // heights would be 0.
            tpHight[0] = gdTerminalCtlDisplay.RowDefinitions[3].Height;
            tpHight[1] = gdTerminalCtlDisplay.RowDefinitions[4].Height;
            tpHight[2] = gdTerminalCtlDisplay.RowDefinitions[5].Height;
            gdTerminalCtlDisplay.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
            gdTerminalCtlDisplay.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
            gdTerminalCtlDisplay.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
        }

        public void EditSelUser()
        {
            if (lstViewSysUserList.SelectedIndex != -1)
            {
                CUserInfo cc;
                cc = lstViewSysUserList.SelectedItem as CUserInfo;
                // The log line indexes CLogonInfo.curUsers, so at least one entry is required even
                // when logging is off.
                if ((cc != null) && (CLogonInfo.curUsers.Count() > 0))
                {
                    if (CCommParameter.enableRecLogFlag)
                        CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_userseedm1") as string) + " ' " + CLogonInfo.curUsers[lstViewSysUserList.SelectedIndex].UserName + " ' " + (this.TryFindResource("panel_userseedm2") as string));
                    UserPermissionMdf prmDlg = new UserPermissionMdf();
                    // The dialog receives both the user object and its list position.
                    prmDlg.InitWndParameter(cc, lstViewSysUserList.SelectedIndex);
                    prmDlg.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show(this.TryFindResource("panel_usernoselp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
            }
        }
        private void lstViewSysUserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditSelUser();
        }

        private void lstViewSysUserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes still pending for the user being left are sent for that user before the
            // page-wide flag can be taken over by the next one.
            if (tManagerMdfFlag && e.RemovedItems.Count > 0)
            {
                int prevIndex = userInfo.IndexOf(e.RemovedItems[0] as CUserInfo);
                tManagerMdfFlag = false;
                // IndexOf returns -1 when the user being left was just deleted, and 0 for the
                // first user. In both cases nothing is sent, but the flag has already been
                // cleared, so those changes are dropped.
                if (prevIndex > 0)
                    CommFunction.SynMicTerminalManagerCfgCmd(null, eServerCmd.GRP_STREAM_TAUDIO, (byte)prevIndex);
            }
            if (lstViewSysUserList.SelectedIndex >= 0)
            {
                gdTerminalCtlDisplay.RowDefinitions[3].Height = tpHight[0];
                gdTerminalCtlDisplay.RowDefinitions[4].Height = tpHight[1];
                gdTerminalCtlDisplay.RowDefinitions[5].Height = tpHight[2];

                // The first user always manages all terminals. The all-terminal box is forced on
                // and locked, the terminal list is unbound, and apply stays disabled.
                if (lstViewSysUserList.SelectedIndex == 0)
                {
                    btnMicManegerTerminalAppCfg.IsEnabled = false;
                    checkAllTerminal.IsChecked = true;
                    checkAllTerminal.IsEnabled = false;
                    lstMangerTerminalList.IsEnabled = false;
                    lstMangerTerminalList.ItemsSource = null;
                    lbUserMtTotal.Content = "";
                }
                else
                {
                    btnMicManegerTerminalAppCfg.IsEnabled = true;
                    checkAllTerminal.IsChecked = userInfo[lstViewSysUserList.SelectedIndex].AllTerminal;
                    checkAllTerminal.IsEnabled = true;
                    // A checked all-terminal box disables the list and leaves it unbound.
                    // Otherwise the list is bound straight to SelTerminal, so list positions match
                    // SelTerminal indices.
                    lstMangerTerminalList.IsEnabled = (checkAllTerminal.IsChecked == true) ? false : true;
                    lstMangerTerminalList.ItemsSource = (userInfo[lstViewSysUserList.SelectedIndex].AllTerminal) ? null : userInfo[lstViewSysUserList.SelectedIndex].SelTerminal;

                    if (userInfo[lstViewSysUserList.SelectedIndex].AllTerminal)
                        lbUserMtTotal.Content = "";
                    else
                        lbUserMtTotal.Content = " - " + userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count;
                }
            }
            else
            {
                // With no selection, the terminal rows collapse again and the apply button is
                // disabled.
                btnMicManegerTerminalAppCfg.IsEnabled = false;
                gdTerminalCtlDisplay.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
                gdTerminalCtlDisplay.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                gdTerminalCtlDisplay.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
                lbUserMtTotal.Content = "";
                lstMangerTerminalList.ItemsSource = null;
            }
            // Runs after ItemsSource is reassigned, so the remove-all menu reflects the newly
            // shown list.
            UIMangerTerminalList();
        }
        private void lstMangerTerminalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deleting a terminal is possible only while one is selected.
            pmenuDelCtl.IsEnabled = (lstMangerTerminalList.SelectedIndex < 0) ? false : true;
        }
        /// <summary>
        /// 添加或删除用户
        /// </summary>
        /// <param name="addFlag"></param>
        public void AddOrSubbUser(bool addFlag)
        {
            // Log text starts with the name of the logged-in user who makes the change.
            string prm = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] ";
            CUserInfo cc;
            if (addFlag)    //添加
            {
                cc = new CUserInfo();
                // Receives the count before the add, which is the index the new user will have.
                cc.SpecifyNormaluser(this.userInfo.Count);
                this.userInfo.Add(cc);
                // The XML entry is written with the new user's position, Count - 1, after the
                // in-memory add.
                XmlOperation.AddAuser(cc, this.userInfo.Count - 1);
                // After an add there are at least two users, so deletion is possible again.
                pmentDeluserCtl.IsEnabled = true;
                prm += (this.TryFindResource("panel_userLogadduser1Msg") as string) + " { " + cc.UserName + " } " + (this.TryFindResource("panel_userLogadduser2Msg") as string);
                CCommParameter.LogInstance.WriteLog(prm);
            }
            else
            {
                if (lstViewSysUserList.SelectedIndex != -1)
                {
                    // The first user can never be deleted; it gets a warning and the method
                    // returns.
                    if (lstViewSysUserList.SelectedIndex != 0)
                    {
                        if (MessageBox.Show(this.TryFindResource("panel_userdeluserg") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            prm += (this.TryFindResource("panel_userLogsubbuser1Msg") as string) + " { " + userInfo[lstViewSysUserList.SelectedIndex].UserName + " } ";
                            // The name is read from the collection before RemoveAt, so the XML
                            // entry is deleted first.
                            XmlOperation.DelSpecifyUser(userInfo[lstViewSysUserList.SelectedIndex].UserName);
                            // userInfo is CLogonInfo.curUsers, so the current user's index moves
                            // down with the entries after the removed one.
                            if (CLogonInfo.CurUserIndex > lstViewSysUserList.SelectedIndex)
                                CLogonInfo.CurUserIndex--;
                            // Removing the selected item fires SelectionChanged with the removed
                            // user in RemovedItems.
                            this.userInfo.RemoveAt(lstViewSysUserList.SelectedIndex);
                            CCommParameter.LogInstance.WriteLog(prm);
                            // Moves the selection to the last remaining user.
                            lstViewSysUserList.SelectedIndex = userInfo.Count - 1;
                        }
                    }
                    else
                    {
                        MessageBox.Show(this.TryFindResource("panel_userdelmp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (this.userInfo.Count < 1)
                    {
                        pmentDeluserCtl.IsEnabled = false;
                    }
                }
                else
                {
                    MessageBox.Show(this.TryFindResource("panel_usernoselp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                }
            }
        }

        private void pmenuAdduserCtl_Click(object sender, RoutedEventArgs e)
        {
            AddOrSubbUser(true);
        }

        private void pmentDeluserCtl_Click(object sender, RoutedEventArgs e)
        {
            AddOrSubbUser(false);
        }

        private void pmentUReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection fires SelectionChanged with index -1. This collapses the
            // terminal rows and sends any pending changes for the user being left.
            lstViewSysUserList.SelectedItem = null;
        }

        private void pmentEdituserCtl_Click(object sender, RoutedEventArgs e)
        {
            EditSelUser();
        }
        /// <summary>
        /// 终端自动登录配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBoxAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            // The setting is applied whether or not logging is enabled; only the log entry depends
            // on enableRecLogFlag.
            CommFunction.AotuLoginCfg(checkBoxAutoLogin);
            if (CCommParameter.enableRecLogFlag)
            {
                // The log entry records the acting user, whether auto-login is now on or off, and
                // a fixed suffix from resources.
                string loginfo = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] ";
                if (true == checkBoxAutoLogin.IsChecked)
                {
                    loginfo += (this.TryFindResource("panel_autologenabl") as string);
                }
                else
                {
                    loginfo += (this.TryFindResource("panel_autologdisable") as string);
                }
                loginfo += (" [ " + (this.TryFindResource("panel_rptimeautoRuncfg") as string) + " ]");
                CCommParameter.LogInstance.WriteLog(loginfo);
            }
        }
        /// <summary>
        /// 管理员管理终端
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkAllTerminal_Click(object sender, RoutedEventArgs e)
        {
            // The box is locked for the first user and hidden when nothing is selected, so
            // SelectedIndex here refers to a user after the first.
            bool flag = (true == checkAllTerminal.IsChecked) ? true : false;
            lstMangerTerminalList.IsEnabled = (flag == true) ? false : true;
            userInfo[lstViewSysUserList.SelectedIndex].AllTerminal = flag;
            // Marks the change as pending; it is sent only by apply or when the selection moves
            // away.
            tManagerMdfFlag = true;
            if (flag)
            {
                lstMangerTerminalList.ItemsSource = null;
            }
            else
            {
                lstMangerTerminalList.ItemsSource = userInfo[lstViewSysUserList.SelectedIndex].SelTerminal;
            }
            if (userInfo[lstViewSysUserList.SelectedIndex].AllTerminal)
                lbUserMtTotal.Content = "";
            else
                lbUserMtTotal.Content = " - " + userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count;
            UIMangerTerminalList();
            // Persists the flag as "1" or "0" under the attribute name in strUserInfoCfg[11] for
            // this user's name.
            XmlOperation.MdfSpeicfyUserAttributeCfg((flag == true) ? "1" : "0", XmlOperation.strUserInfoCfg[11], userInfo[lstViewSysUserList.SelectedIndex].UserName);
        }
        /// <summary>
        /// Merges terminals chosen in the picker into the selected user's SelTerminal. A terminal
        /// is skipped when its EqtNum equals an existing EqtID. Example: existing IDs {5}, picked
        /// {5, 7, 7}. 5 is skipped, the first 7 is added, and the second 7 then matches it and is
        /// skipped.
        /// </summary>
        public void addTerminalCallBack(ObservableCollection<CTerminalInfo> stctn)
        {
            bool mdf = false;
            foreach (CTerminalInfo tstID in stctn)
            {
                bool flag = true;
                for (int i = 0; i < userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count; i++)
                {
                    // Each new entry joins SelTerminal immediately, so later items in the same
                    // batch are checked against it as well.
                    if (tstID.EqtNum == userInfo[lstViewSysUserList.SelectedIndex].SelTerminal[i].EqtID)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    CUserMangerTerminal tsf = new CUserMangerTerminal();
                    tsf.EqtID = tstID.EqtNum;
                    tsf.IpAdr = tstID.EqtIpAdr;
                    tsf.ExEqtType = tstID.EqtExType;
                    tsf.EqtType = tstID.EqtType;
                    // The icon string is derived from the type fields set above, so it must be
                    // assigned after them.
                    tsf.StrEqtType = XmlOperation.BassedTypeGetIcon(tsf);
                    tsf.StrName = tstID.EqtName;
                    userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Add(tsf);
                    mdf = true;
                }
            }
            // The count, flag and XML are touched only if at least one terminal was actually
            // added.
            if (mdf)
            {
                tManagerMdfFlag = true;
                if (userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count > 0)
                    lbUserMtTotal.Content = " - " + userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count;
                else
                    lbUserMtTotal.Content = "";
                UIMangerTerminalList();
                // Writes the user's whole SelTerminal to XML.
                XmlOperation.MdfSpecifyUserT(userInfo[lstViewSysUserList.SelectedIndex]);
            }
        }
        private void pmenuAddCtl_Click(object sender, RoutedEventArgs e)
        {
            SystemTerminalList sd = new SystemTerminalList(tStList);

            // The picker runs modally; this handler is called during ShowDialog with the chosen
            // collection passed as the sender.
            sd.userSelectedTerminalInfoMsg += new EventHandler((object evn, EventArgs msg) =>
            {
                addTerminalCallBack((ObservableCollection<CTerminalInfo>)evn);
            });
            sd.ShowDialog();
            sd.userSelectedTerminalInfoMsg -= new EventHandler((object evn, EventArgs msg) =>
            {
                addTerminalCallBack((ObservableCollection<CTerminalInfo>)evn);
            });
        }

        private void UIMangerTerminalList()
        {
            // An unbound list (all-terminal mode) has 0 items, which disables remove-all.
            pmenuRemoveAllCtl.IsEnabled = (lstMangerTerminalList.Items.Count > 0) ? true : false;
        }
        /// <summary>
        /// The Delete key removes the selected terminal, the same as the delete menu and
        /// double-click.
        /// </summary>
        private void lstMangerTerminalList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (lstMangerTerminalList.SelectedIndex >= 0)
                {
                    // Because the list is bound directly to SelTerminal, its selected index is
                    // also the SelTerminal index to remove.
                    userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.RemoveAt(lstMangerTerminalList.SelectedIndex);
                    tManagerMdfFlag = true;
                    UIMangerTerminalList();
                    XmlOperation.MdfSpecifyUserT(userInfo[lstViewSysUserList.SelectedIndex]);
                }
            }
        }

        private void pmenuDelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lstMangerTerminalList.SelectedIndex >= 0)
            {
                // Removes from the bound collection, then marks the change pending and saves the
                // user's terminals to XML.
                userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.RemoveAt(lstMangerTerminalList.SelectedIndex);
                tManagerMdfFlag = true;
                UIMangerTerminalList();
                XmlOperation.MdfSpecifyUserT(userInfo[lstViewSysUserList.SelectedIndex]);
            }
        }

        private void pmenuRemoveAllCtl_Click(object sender, RoutedEventArgs e)
        {
            // An empty set is left alone, so no pending flag is set and no XML write happens.
            if (userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Count > 0)
            {
                userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.Clear();
                tManagerMdfFlag = true;
                // Only this removal path clears the count label.
                lbUserMtTotal.Content = "";
                UIMangerTerminalList();
                XmlOperation.MdfSpecifyUserT(userInfo[lstViewSysUserList.SelectedIndex]);
            }
        }

        private void lstMangerTerminalList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lstMangerTerminalList.SelectedIndex >= 0)
            {
                // Double-clicking a terminal removes it immediately, with no confirmation.
                userInfo[lstViewSysUserList.SelectedIndex].SelTerminal.RemoveAt(lstMangerTerminalList.SelectedIndex);
                tManagerMdfFlag = true;
                UIMangerTerminalList();
                XmlOperation.MdfSpecifyUserT(userInfo[lstViewSysUserList.SelectedIndex]);
            }
        }

        /// <summary>
        /// 管理终端配置下发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMicManegerTerminalAppCfg_Click(object sender, RoutedEventArgs e)
        {
            // A command is sent only when there are pending changes and the selected user is not
            // the first. Any other case, including no selection, shows a message instead.
            if (tManagerMdfFlag && lstViewSysUserList.SelectedIndex > 0)
            {
                // The flag is cleared before sending, so a later selection change will not send
                // the same changes again.
                tManagerMdfFlag = false;
                CommFunction.SynMicTerminalManagerCfgCmd(null, eServerCmd.GRP_STREAM_TAUDIO, (byte)lstViewSysUserList.SelectedIndex);
            }
            else
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void pmenuReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection fires lstMangerTerminalList_SelectionChanged, which disables
            // the delete menu.
            lstMangerTerminalList.SelectedItem = null;
        }
    }
    /// <summary>
    /// 固件下发参数
    /// </summary>
    public class CFirmwareDwPara
    {
        /// <summary>
        /// Plain field holder with no behaviour of its own; this page does not read or write it.
        /// </summary>
        public CTerminalInfo tun;
        public byte[] buffer;
        public long flen;
        public int len;
        public int pktNu;
        public uint crc32;
        public eServerCmd cmdType;
    }
}
