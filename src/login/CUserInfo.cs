using System.Collections.ObjectModel;
using SelmeTro.Other;

namespace SelmeTro.login
{
    /// <summary>
    /// 用户信息: 用户名, 密码, 各项权限, 管控终端
    /// Stored in UserInfoCfg.xml (XmlOperation.GetUserCfgInfo / AddAuser / MdfSpecifyUserT).
    /// A Level* value above 0 grants the right; the matching StrLevel* holds the
    /// enabled/disabled display text. The user list is bound to a ListView, so the members are
    /// properties that raise PropertyChanged.
    /// </summary>
    public class CUserInfo : CNotifyObject
    {
        private string _UserName;
        private byte _Remember;
        private string _UserCode;
        private string _UserInCode;
        private string _UserCodeDisplay;
        private int _LevelMdfTerminalCfg;
        private int _LevelCreatePlayer;
        private int _LevelServerCfg;
        private int _LevelEditTimingProgram;
        private int _LevelEditLog;
        private int _LevelUser;
        private string _StrLevelMdfTerminalCfg;
        private string _StrLevelCreatePlayer;
        private string _StrLevelServerCfg;
        private string _StrLevelEditTimingProgram;
        private string _StrLevelEditLog;
        private bool _AllTerminal;
        private int _UserID;

        /// <summary>
        /// 用户名 (users are told apart by name in the XML file)
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; OnPropertyChanged("UserName"); }
        }

        /// <summary>
        /// 记住密码标志
        /// </summary>
        public byte Remember
        {
            get { return _Remember; }
            set { _Remember = value; OnPropertyChanged("Remember"); }
        }

        /// <summary>
        /// 登录密码 (plain text in memory; null means no password)
        /// </summary>
        public string UserCode
        {
            get { return _UserCode; }
            set { _UserCode = value; OnPropertyChanged("UserCode"); }
        }

        /// <summary>
        /// 第二密码 (the uttsi attribute; plain text in memory)
        /// </summary>
        public string UserInCode
        {
            get { return _UserInCode; }
            set { _UserInCode = value; OnPropertyChanged("UserInCode"); }
        }

        /// <summary>
        /// 密码显示文本 (mask shown instead of the password)
        /// </summary>
        public string UserCodeDisplay
        {
            get { return _UserCodeDisplay; }
            set { _UserCodeDisplay = value; OnPropertyChanged("UserCodeDisplay"); }
        }

        /// <summary>
        /// 修改终端配置权限
        /// </summary>
        public int LevelMdfTerminalCfg
        {
            get { return _LevelMdfTerminalCfg; }
            set { _LevelMdfTerminalCfg = value; OnPropertyChanged("LevelMdfTerminalCfg"); }
        }

        /// <summary>
        /// 创建/操作网络播放器权限
        /// </summary>
        public int LevelCreatePlayer
        {
            get { return _LevelCreatePlayer; }
            set { _LevelCreatePlayer = value; OnPropertyChanged("LevelCreatePlayer"); }
        }

        /// <summary>
        /// 服务器配置权限
        /// </summary>
        public int LevelServerCfg
        {
            get { return _LevelServerCfg; }
            set { _LevelServerCfg = value; OnPropertyChanged("LevelServerCfg"); }
        }

        /// <summary>
        /// 编辑定时节目权限
        /// </summary>
        public int LevelEditTimingProgram
        {
            get { return _LevelEditTimingProgram; }
            set { _LevelEditTimingProgram = value; OnPropertyChanged("LevelEditTimingProgram"); }
        }

        /// <summary>
        /// 编辑日志权限
        /// </summary>
        public int LevelEditLog
        {
            get { return _LevelEditLog; }
            set { _LevelEditLog = value; OnPropertyChanged("LevelEditLog"); }
        }

        /// <summary>
        /// 用户管理权限
        /// </summary>
        public int LevelUser
        {
            get { return _LevelUser; }
            set { _LevelUser = value; OnPropertyChanged("LevelUser"); }
        }

        public string StrLevelMdfTerminalCfg
        {
            get { return _StrLevelMdfTerminalCfg; }
            set { _StrLevelMdfTerminalCfg = value; OnPropertyChanged("StrLevelMdfTerminalCfg"); }
        }

        public string StrLevelCreatePlayer
        {
            get { return _StrLevelCreatePlayer; }
            set { _StrLevelCreatePlayer = value; OnPropertyChanged("StrLevelCreatePlayer"); }
        }

        public string StrLevelServerCfg
        {
            get { return _StrLevelServerCfg; }
            set { _StrLevelServerCfg = value; OnPropertyChanged("StrLevelServerCfg"); }
        }

        public string StrLevelEditTimingProgram
        {
            get { return _StrLevelEditTimingProgram; }
            set { _StrLevelEditTimingProgram = value; OnPropertyChanged("StrLevelEditTimingProgram"); }
        }

        public string StrLevelEditLog
        {
            get { return _StrLevelEditLog; }
            set { _StrLevelEditLog = value; OnPropertyChanged("StrLevelEditLog"); }
        }

        /// <summary>
        /// 管控全部终端 (when false only SelTerminal is managed)
        /// </summary>
        public bool AllTerminal
        {
            get { return _AllTerminal; }
            set { _AllTerminal = value; OnPropertyChanged("AllTerminal"); }
        }

        /// <summary>
        /// 用户ID (sent to the terminals as one byte)
        /// </summary>
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; OnPropertyChanged("UserID"); }
        }

        /// <summary>
        /// 管控终端列表
        /// </summary>
        public ObservableCollection<CUserMangerTerminal> SelTerminal { get; set; } = new ObservableCollection<CUserMangerTerminal>();

        /// <summary>
        /// 设为管理员: 指定名称, 全部权限, 管控全部终端, ID 0, 无密码
        /// </summary>
        /// <param name="name">用户名</param>
        public void SpecifyAdmin(string name)
        {
            SpecifyUser(name, 0, 1);
            AllTerminal = true;
        }

        /// <summary>
        /// 设为普通用户: named "User" + index with ID index, no rights, no managed terminal and no
        /// password, until the rights are given in the permission dialog.
        /// </summary>
        /// <param name="index">用户在列表中的位置 (the index it takes once added)</param>
        public void SpecifyNormaluser(int index)
        {
            SpecifyUser("User" + index.ToString(), index, 0);
            AllTerminal = false;
        }

        private void SpecifyUser(string name, int id, int level)
        {
            UserName = name;
            UserID = id;
            Remember = 0;
            UserCode = null;
            UserInCode = null;
            UserCodeDisplay = Properties.Settings.Default.strUserCode;
            LevelMdfTerminalCfg = level;
            LevelCreatePlayer = level;
            LevelServerCfg = level;
            LevelEditTimingProgram = level;
            LevelEditLog = level;
            LevelUser = level;
            string levelStr = level > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
            StrLevelMdfTerminalCfg = levelStr;
            StrLevelCreatePlayer = levelStr;
            StrLevelServerCfg = levelStr;
            StrLevelEditTimingProgram = levelStr;
            StrLevelEditLog = levelStr;
            SelTerminal.Clear();
        }
    }
}
