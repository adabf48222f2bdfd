/*
 * Runs the login step. LoadingUser fills the shared user list from the configuration file and
 * decides which user to preselect and whether to skip the window; the overridden ShowDialog then
 * either returns at once or shows the window. A successful login sets CLogonInfo.CurUserIndex to
 * an index into that list and closes with true. LoadingUser must be called before ShowDialog,
 * because ShowDialog reads the users and autoLoginIndex that LoadingUser sets. When a user logs in
 * with the box ticked, SaveRemember clears the remember flag on every other user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelmeTro.SysCfg;

namespace SelmeTro.login
{
    /// <summary>
    /// UserLogin.xaml 的交互逻辑
    /// 用户登录：从 UserInfoCfg.xml 加载用户到 CLogonInfo.curUsers，校验密码后设置 CLogonInfo.CurUserIndex，
    /// 登录成功 ShowDialog 返回 true，取消返回 false。
    /// </summary>
    public partial class UserLogin : Window
    {
        /// <summary>
        /// 用户列表（CLogonInfo.curUsers）
        /// </summary>
        private ObservableCollection<CUserInfo> users;

        /// <summary>
        /// 不显示登录界面直接登录的用户索引，-1 表示需要显示登录界面
        /// </summary>
        private int autoLoginIndex = -1;

        public UserLogin()
        {
            InitializeComponent();
            // The user name is usually preselected, so the caret starts in the password box.
            Loaded += (s, e) => pboxUserCodeCtl.Focus();
        }

        /// <summary>
        /// 加载用户
        /// </summary>
        /// <param name="ulist">用户列表，登录后 CLogonInfo.CurUserIndex 为其中的索引</param>
        /// <param name="autoLogin">软件重启时的自动登录信息 [0]:用户名,[1]:密码；null 为正常登录</param>
        public void LoadingUser(ObservableCollection<CUserInfo> ulist, List<string> autoLogin)
        {
            // The list object is filled in place by GetUserCfgInfo, so callers holding the same
            // collection see the loaded users.
            users = (ulist == null) ? CLogonInfo.curUsers : ulist;

            // 系统自动控制参数（自动登录标志 AutoRun 等），主界面加载时也要用到
            if (CommFunction.autoCtl == null)
            {
                try
                {
                    // This is read once per process. On failure a default object is stored so that
                    // the AutoRun check below and the main window never find it null.
                    CSysAutoCtl ctl = new CSysAutoCtl();
                    XmlOperation.GetSystemAutoCfgInfo(ref ctl);
                    CommFunction.autoCtl = ctl;
                }
                catch (Exception)
                {
                    CommFunction.autoCtl = new CSysAutoCtl();
                }
            }

            try
            {
                // A read error is shown but the window carries on with whatever the list already
                // holds.
                XmlOperation.GetUserCfgInfo(ref users);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The names are added in list order, so the combo box's SelectedIndex is directly an
            // index into users.
            cbUserNameCtl.Items.Clear();
            foreach (CUserInfo u in users)
            {
                cbUserNameCtl.Items.Add(u.UserName);
            }

            int remIndex = FindRememberedUser();

            // 软件重启：用户名和密码均匹配时直接登录，否则显示该用户的登录界面
            if ((autoLogin != null) && (autoLogin.Count > 0))
            {
                // A restart entry without a password is checked as an empty password.
                string pwd = (autoLogin.Count > 1) ? autoLogin[1] : string.Empty;
                for (int i = 0; i < users.Count; i++)
                {
                    if (users[i].UserName == autoLogin[0])
                    {
                        if (CheckUserCode(i, pwd))
                        {
                            autoLoginIndex = i;
                        }
                        // The user is preselected even when the password check failed, so the
                        // window opens on that user instead of logging in.
                        remIndex = i;
                        break;
                    }
                }
            }
            // 开机自动登录：使用记住密码的用户
            else if ((CommFunction.autoCtl != null) && (CommFunction.autoCtl.AutoRun > 0) && (remIndex >= 0))
            {
                autoLoginIndex = remIndex;
            }

            if (users.Count > 0)
            {
                // With no remembered user the first entry is chosen; with an empty list nothing is
                // selected and ShowDialog returns false.
                cbUserNameCtl.SelectedIndex = (remIndex >= 0) ? remIndex : 0;
            }
        }

        /// <summary>
        /// 需要自动登录时不显示窗口直接返回 true；没有可登录的用户时返回 false
        /// </summary>
        public new bool? ShowDialog()
        {
            if ((users != null) && (autoLoginIndex >= 0) && (autoLoginIndex < users.Count))
            {
                CLogonInfo.CurUserIndex = autoLoginIndex;
                // 窗口未显示，关闭以将其移出应用程序窗口列表
                this.Close();
                return true;
            }

            // If LoadingUser was never called, users is null and the window closes returning
            // false.
            if ((users == null) || (users.Count == 0))
            {
                this.Close();
                return false;
            }

            return base.ShowDialog();
        }

        /// <summary>
        /// 第一个记住密码的用户索引，没有则返回 -1
        /// </summary>
        private int FindRememberedUser()
        {
            // Only the first flagged user counts if the file holds more than one.
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].Remember > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 校验密码，未设置密码（null）与空密码等同
        /// </summary>
        private bool CheckUserCode(int index, string code)
        {
            // For example, a stored null password and an entered empty string both become "" and
            // match.
            string userCode = users[index].UserCode ?? string.Empty;
            return userCode == (code ?? string.Empty);
        }

        /// <summary>
        /// 保存记住密码标志：只保留一个记住密码的用户
        /// </summary>
        private void SaveRemember(int index, bool remember)
        {
            // For example, with flags [1,0,0] and user 2 logging in with the box ticked, user 0 is
            // set to 0, user 1 is skipped and user 2 is set to 1. Unticking only clears the chosen
            // user.
            for (int i = 0; i < users.Count; i++)
            {
                byte newval;
                if (i == index)
                {
                    newval = (byte)(remember ? 1 : 0);
                }
                else if (remember && (users[i].Remember > 0))
                {
                    newval = 0;
                }
                else
                {
                    continue;
                }

                if (users[i].Remember != newval)
                {
                    users[i].Remember = newval;
                    try
                    {
                        // A failed write is ignored so the login still succeeds; the in-memory
                        // flag stays changed.
                        XmlOperation.MdfSpeicfyUserAttributeCfg(newval.ToString(), XmlOperation.strUserInfoCfg[1], users[i].UserName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void UserLogon()
        {
            int index = cbUserNameCtl.SelectedIndex;
            if ((index < 0) || (index >= users.Count))
            {
                MessageBox.Show("Please select a user.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                cbUserNameCtl.Focus();
                return;
            }

            // A wrong password clears the box and leaves the window open for another try.
            if (!CheckUserCode(index, pboxUserCodeCtl.Password))
            {
                MessageBox.Show("Wrong password.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                pboxUserCodeCtl.Clear();
                pboxUserCodeCtl.Focus();
                return;
            }

            // The index is stored before DialogResult is set, because setting DialogResult closes
            // the window and ends ShowDialog.
            SaveRemember(index, chboxRememberCtl.IsChecked == true);
            CLogonInfo.CurUserIndex = index;
            this.DialogResult = true;
        }

        private void cbUserNameCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = cbUserNameCtl.SelectedIndex;
            if ((users != null) && (index >= 0) && (index < users.Count) && (users[index].Remember > 0))
            {
                // A remembered user gets the stored password filled in. Any other user, or no
                // selection, gets an empty box, so one user's password is never carried over to
                // another.
                pboxUserCodeCtl.Password = users[index].UserCode ?? string.Empty;
                chboxRememberCtl.IsChecked = true;
            }
            else
            {
                pboxUserCodeCtl.Clear();
                chboxRememberCtl.IsChecked = false;
            }
            pboxUserCodeCtl.Focus();
        }

        private void pboxUserCodeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits from the password box just as the login button does.
            if (e.Key == Key.Enter)
            {
                UserLogon();
                return;
            }

            // 密码只能为数字（与高级设置的密码输入一致）
            if ((e.Key != Key.Tab) && (e.Key != Key.Escape))
            {
                CommFunction.KeyInputSpaceDet(e);
            }
        }

        private void btnLoginCtl_Click(object sender, RoutedEventArgs e)
        {
            UserLogon();
        }
    }
}
