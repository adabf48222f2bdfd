/*
 * Edits one user's name, password and six rights, then saves only the changed attributes to the
 * user configuration file before updating the in-memory CUserInfo. InitWndParameter must be called
 * first to load the user into the controls. The OK handler validates the name (non-empty and
 * unique in CLogonInfo.curUsers) and the password (two equal entries, digits only), and reads each
 * right as 1 or 0. Every file write locates the user by the old name, so the rename is written
 * last, and the object changes only after all writes succeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelmeTro.login
{
    /// <summary>
    /// UserPermissionMdf.xaml 的交互逻辑
    /// 用户编辑：用户名、密码及各项权限（CUserInfo.Level*），确认后写回用户对象并保存到 UserInfoCfg.xml。
    /// </summary>
    public partial class UserPermissionMdf : Window
    {
        /// <summary>
        /// 正在编辑的用户
        /// </summary>
        private CUserInfo user;

        /// <summary>
        /// 用户在列表中的位置，0 为管理员（权限不可修改）
        /// </summary>
        private int userIndex;

        public UserPermissionMdf()
        {
            InitializeComponent();

            // WPF throws if Owner is set to a window that has not been shown, so centring on the
            // main window happens only once it exists, is another window and has loaded.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow != this) && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>
        /// 初始化窗口参数
        /// </summary>
        /// <param name="uinfo">要编辑的用户</param>
        /// <param name="index">用户在列表中的位置</param>
        public void InitWndParameter(CUserInfo uinfo, int index)
        {
            user = uinfo;
            userIndex = index;
            if (user == null)
            {
                // Without a user there is nothing to save; btnOkCtl_Click also returns early in
                // that case.
                btnOkCtl.IsEnabled = false;
                return;
            }

            this.Title = "Edit user - " + user.UserName;
            tboxUserNameCtl.Text = user.UserName;
            // A user without a password (null) shows as two empty boxes, so leaving them empty
            // keeps the user without a password.
            pboxUserCodeCtl.Password = user.UserCode ?? string.Empty;
            pboxUserCodeSureCtl.Password = user.UserCode ?? string.Empty;

            chboxLevelMdfTerminalCfgCtl.IsChecked = user.LevelMdfTerminalCfg > 0;
            chboxLevelCreatePlayerCtl.IsChecked = user.LevelCreatePlayer > 0;
            chboxLevelServerCfgCtl.IsChecked = user.LevelServerCfg > 0;
            chboxLevelEditTimingProgramCtl.IsChecked = user.LevelEditTimingProgram > 0;
            chboxLevelEditLogCtl.IsChecked = user.LevelEditLog > 0;
            chboxLevelUserCtl.IsChecked = user.LevelUser > 0;

            // 第一个用户为管理员，始终拥有全部权限
            if (userIndex == 0)
            {
                // Forcing these boxes on and disabling them makes LevelValue read 1 for every
                // right. A stored 0 for the first user is therefore written back as 1 on OK.
                CheckBox[] chk = { chboxLevelMdfTerminalCfgCtl, chboxLevelCreatePlayerCtl, chboxLevelServerCfgCtl,
                                   chboxLevelEditTimingProgramCtl, chboxLevelEditLogCtl, chboxLevelUserCtl };
                foreach (CheckBox c in chk)
                {
                    c.IsChecked = true;
                    c.IsEnabled = false;
                }
            }

            tboxUserNameCtl.SelectAll();
            tboxUserNameCtl.Focus();
        }

        private static bool IsDigits(string str)
        {
            // An empty string has no characters and returns true, which lets a password be
            // removed; "123" passes and "12a" fails.
            foreach (char c in str)
            {
                if ((c < '0') || (c > '9'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 权限值有变化时写入配置文件，并更新用户对象
        /// </summary>
        private static byte LevelValue(CheckBox chk)
        {
            // Only a ticked box counts, so an unticked or indeterminate (null) state gives 0.
            return (byte)((chk.IsChecked == true) ? 1 : 0);
        }

        private void btnOkCtl_Click(object sender, RoutedEventArgs e)
        {
            if (user == null)
            {
                return;
            }

            // The name is trimmed, so "  Bob " is saved as "Bob" and an all-space name counts as
            // empty.
            string newName = tboxUserNameCtl.Text.Trim();
            if (newName.Length == 0)
            {
                MessageBox.Show("The user name cannot be empty.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                tboxUserNameCtl.Focus();
                return;
            }

            // 用户名在配置文件中作为用户标识，必须唯一
            foreach (CUserInfo u in CLogonInfo.curUsers)
            {
                // The reference comparison skips the edited user itself, so keeping the same name
                // is allowed. The comparison is case-sensitive, so "Admin" and "admin" can
                // coexist.
                if ((u != user) && (u.UserName == newName))
                {
                    MessageBox.Show("The user name already exists.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    tboxUserNameCtl.SelectAll();
                    tboxUserNameCtl.Focus();
                    return;
                }
            }

            string newCode = pboxUserCodeCtl.Password;
            if (newCode != pboxUserCodeSureCtl.Password)
            {
                MessageBox.Show("The passwords do not match.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                pboxUserCodeSureCtl.Clear();
                pboxUserCodeSureCtl.Focus();
                return;
            }
            // The match check runs first, so the digit check sees the single agreed password.
            if (!IsDigits(newCode))
            {
                MessageBox.Show("The password may contain digits only.", this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                pboxUserCodeCtl.Clear();
                pboxUserCodeSureCtl.Clear();
                pboxUserCodeCtl.Focus();
                return;
            }

            // The old name is kept because each attribute write below finds the user by it.
            string oldName = user.UserName;
            byte lMdfTerminalCfg = LevelValue(chboxLevelMdfTerminalCfgCtl);
            byte lCreatePlayer = LevelValue(chboxLevelCreatePlayerCtl);
            byte lServerCfg = LevelValue(chboxLevelServerCfgCtl);
            byte lEditTimingProgram = LevelValue(chboxLevelEditTimingProgramCtl);
            byte lEditLog = LevelValue(chboxLevelEditLogCtl);
            byte lUser = LevelValue(chboxLevelUserCtl);

            try
            {
                // 按原用户名修改各属性，最后修改用户名
                if (newCode != (user.UserCode ?? string.Empty))
                {
                    string enc = CCommAES.AesEncode(newCode);
                    // The password is written encoded by CCommAES.AesEncode; a null result is
                    // stored as an empty attribute.
                    XmlOperation.MdfSpeicfyUserAttributeCfg(enc ?? string.Empty, XmlOperation.strUserInfoCfg[3], oldName);
                }
                // Each byte is compared with the stored int, and only differing rights are
                // written.
                if (lMdfTerminalCfg != user.LevelMdfTerminalCfg)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lMdfTerminalCfg.ToString(), XmlOperation.strUserInfoCfg[5], oldName);
                if (lCreatePlayer != user.LevelCreatePlayer)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lCreatePlayer.ToString(), XmlOperation.strUserInfoCfg[6], oldName);
                if (lServerCfg != user.LevelServerCfg)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lServerCfg.ToString(), XmlOperation.strUserInfoCfg[7], oldName);
                if (lEditTimingProgram != user.LevelEditTimingProgram)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lEditTimingProgram.ToString(), XmlOperation.strUserInfoCfg[8], oldName);
                if (lEditLog != user.LevelEditLog)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lEditLog.ToString(), XmlOperation.strUserInfoCfg[9], oldName);
                if (lUser != user.LevelUser)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(lUser.ToString(), XmlOperation.strUserInfoCfg[10], oldName);
                // The rename comes last because writing it earlier would make the writes above
                // look up a name that no longer exists.
                if (newName != oldName)
                    XmlOperation.MdfSpeicfyUserAttributeCfg(newName, XmlOperation.strUserInfoCfg[2], oldName);
            }
            catch (Exception ex)
            {
                // If a write fails partway, the writes already made stay in the file. The user
                // object is left untouched and the window stays open.
                MessageBox.Show(ex.Message, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 更新用户对象
            user.UserName = newName;
            // An empty password is kept as null, which CheckUserCode treats the same as an empty
            // entry.
            user.UserCode = (newCode.Length > 0) ? newCode : null;
            user.LevelMdfTerminalCfg = lMdfTerminalCfg;
            user.StrLevelMdfTerminalCfg = lMdfTerminalCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            user.LevelCreatePlayer = lCreatePlayer;
            user.StrLevelCreatePlayer = lCreatePlayer > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            user.LevelServerCfg = lServerCfg;
            user.StrLevelServerCfg = lServerCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            user.LevelEditTimingProgram = lEditTimingProgram;
            user.StrLevelEditTimingProgram = lEditTimingProgram > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            user.LevelEditLog = lEditLog;
            user.StrLevelEditLog = lEditLog > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            // CUserInfo has no display text for this right, so only the value is set.
            user.LevelUser = lUser;

            // Setting DialogResult closes the window and makes ShowDialog return true to the
            // caller.
            this.DialogResult = true;
        }

        private void pboxUserCode_KeyDown(object sender, KeyEventArgs e)
        {
            // 密码只能为数字（与高级设置的密码输入一致）
            if ((e.Key != Key.Enter) && (e.Key != Key.Tab) && (e.Key != Key.Escape))
            {
                CommFunction.KeyInputSpaceDet(e);
            }
        }
    }
}
