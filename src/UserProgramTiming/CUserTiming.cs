using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Controls;
using SelmeTro.Media;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro
{
    /// <summary>
    /// 定时任务: 任务ID, 名称, 启用状态, 节目列表, 任务树节点
    /// </summary>
    public class CUserTimingTask
    {
        /// <summary>
        /// 任务ID (the ID attribute of the TimingTask node, above 0)
        /// </summary>
        public int TaskId;

        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName;

        /// <summary>
        /// 任务状态: 0 停用, 1 启用
        /// </summary>
        public int TaskStatus;

        /// <summary>
        /// 任务下的节目列表
        /// </summary>
        public ObservableCollection<CUserTimingContext> TimingTask = new ObservableCollection<CUserTimingContext>();

        /// <summary>
        /// 任务在任务树中的节点
        /// </summary>
        public TreeViewItem TreeNode;

        /// <summary>
        /// 复制本任务到目标任务 (this is the source). Every program is copied into a new object.
        /// TreeNode is not copied: a tree item can sit in one tree only, so the caller gives the
        /// copy a node of its own.
        /// </summary>
        /// <param name="dst">目标任务</param>
        public void UserTimingTaskCopy(CUserTimingTask dst)
        {
            if (dst == null || dst == this)
            {
                return;
            }
            dst.TaskId = TaskId;
            dst.TaskName = TaskName;
            dst.TaskStatus = TaskStatus;
            if (dst.TimingTask == null)
            {
                dst.TimingTask = new ObservableCollection<CUserTimingContext>();
            }
            dst.TimingTask.Clear();
            if (TimingTask != null)
            {
                foreach (CUserTimingContext program in TimingTask)
                {
                    CUserTimingContext newProgram = new CUserTimingContext();
                    program.UserTimingContextCopye(newProgram);
                    dst.TimingTask.Add(newProgram);
                }
            }
        }
    }

    /// <summary>
    /// 定时节目: 起止时间, 执行方式, 音源, 播放列表, 输出终端, 组播地址, 音量, 采样格式
    /// The program list of a task is bound to a ListView (ExeStStr, ProgramName, StrStartupTime,
    /// StrStopTime, Vol) and rows change while shown, so the members are properties that raise
    /// PropertyChanged.
    /// </summary>
    public class CUserTimingContext : CNotifyObject
    {
        private string _ProgramName;
        private string _StrStartupTime;
        private string _StrStopTime;
        private int _StartupTime;
        private int _StopTimeFlag;
        private int _SIndex;
        private int _FilePosition;
        private IPAddress _TIpAdr;
        private int _TPort;
        private int _SourceDevDscIndex;
        private int _ExeMode;
        private int _WeekSel;
        private int _PlayMode;
        private IPAddress _GrpIP;
        private int _GrpPort;
        private int _AudioPri;
        private int _Vol;
        private int _TotalPlayTime;
        private int _RunningFlag;
        private string _ExeStStr;

        /// <summary>
        /// 节目名称
        /// </summary>
        public string ProgramName
        {
            get { return _ProgramName; }
            set { _ProgramName = value; OnPropertyChanged("ProgramName"); }
        }

        /// <summary>
        /// 开始时间 "HH:mm:ss"
        /// </summary>
        public string StrStartupTime
        {
            get { return _StrStartupTime; }
            set { _StrStartupTime = value; OnPropertyChanged("StrStartupTime"); }
        }

        /// <summary>
        /// 停止时间 "HH:mm:ss"
        /// </summary>
        public string StrStopTime
        {
            get { return _StrStopTime; }
            set { _StrStopTime = value; OnPropertyChanged("StrStopTime"); }
        }

        /// <summary>
        /// 开始时间, seconds since midnight (used to sort the programs)
        /// </summary>
        public int StartupTime
        {
            get { return _StartupTime; }
            set { _StartupTime = value; OnPropertyChanged("StartupTime"); }
        }

        /// <summary>
        /// 停止时间使能 (above 0: stop at StrStopTime)
        /// </summary>
        public int StopTimeFlag
        {
            get { return _StopTimeFlag; }
            set { _StopTimeFlag = value; OnPropertyChanged("StopTimeFlag"); }
        }

        /// <summary>
        /// 音源: 0 本地文件, 1 采集设备, 2 播放设备(回环)
        /// </summary>
        public int SIndex
        {
            get { return _SIndex; }
            set { _SIndex = value; OnPropertyChanged("SIndex"); }
        }

        /// <summary>
        /// 音源位置
        /// </summary>
        public int FilePosition
        {
            get { return _FilePosition; }
            set { _FilePosition = value; OnPropertyChanged("FilePosition"); }
        }

        /// <summary>
        /// 目标IP地址
        /// </summary>
        public IPAddress TIpAdr
        {
            get { return _TIpAdr; }
            set { _TIpAdr = value; OnPropertyChanged("TIpAdr"); }
        }

        /// <summary>
        /// 目标端口
        /// </summary>
        public int TPort
        {
            get { return _TPort; }
            set { _TPort = value; OnPropertyChanged("TPort"); }
        }

        /// <summary>
        /// 音源设备序号 (index into the capture or render device list)
        /// </summary>
        public int SourceDevDscIndex
        {
            get { return _SourceDevDscIndex; }
            set { _SourceDevDscIndex = value; OnPropertyChanged("SourceDevDscIndex"); }
        }

        /// <summary>
        /// 执行方式 0..3 (3: on the weekdays of WeekSel)
        /// </summary>
        public int ExeMode
        {
            get { return _ExeMode; }
            set { _ExeMode = value; OnPropertyChanged("ExeMode"); }
        }

        /// <summary>
        /// 星期选择: bit 0 Sunday, bits 1..6 Monday..Saturday
        /// </summary>
        public int WeekSel
        {
            get { return _WeekSel; }
            set { _WeekSel = value; OnPropertyChanged("WeekSel"); }
        }

        /// <summary>
        /// 播放模式 0..4 (eTimeTunePlayMode)
        /// </summary>
        public int PlayMode
        {
            get { return _PlayMode; }
            set { _PlayMode = value; OnPropertyChanged("PlayMode"); }
        }

        /// <summary>
        /// RTP组播地址
        /// </summary>
        public IPAddress GrpIP
        {
            get { return _GrpIP; }
            set { _GrpIP = value; OnPropertyChanged("GrpIP"); }
        }

        /// <summary>
        /// RTP组播端口 (RTCP uses GrpPort + 1)
        /// </summary>
        public int GrpPort
        {
            get { return _GrpPort; }
            set { _GrpPort = value; OnPropertyChanged("GrpPort"); }
        }

        /// <summary>
        /// 音频优先级 (sent as one byte)
        /// </summary>
        public int AudioPri
        {
            get { return _AudioPri; }
            set { _AudioPri = value; OnPropertyChanged("AudioPri"); }
        }

        /// <summary>
        /// 音量 0..100 (sent as one byte)
        /// </summary>
        public int Vol
        {
            get { return _Vol; }
            set { _Vol = value; OnPropertyChanged("Vol"); }
        }

        /// <summary>
        /// 播放列表总时长 (seconds)
        /// </summary>
        public int TotalPlayTime
        {
            get { return _TotalPlayTime; }
            set { _TotalPlayTime = value; OnPropertyChanged("TotalPlayTime"); }
        }

        /// <summary>
        /// 运行标志: 1 正在执行
        /// </summary>
        public int RunningFlag
        {
            get { return _RunningFlag; }
            set { _RunningFlag = value; OnPropertyChanged("RunningFlag"); }
        }

        /// <summary>
        /// 执行状态图标路径
        /// </summary>
        public string ExeStStr
        {
            get { return _ExeStStr; }
            set { _ExeStStr = value; OnPropertyChanged("ExeStStr"); }
        }

        /// <summary>
        /// 播放列表 (Name holds the file path)
        /// </summary>
        public ObservableCollection<CAudioFileInfo> PlaySongList = new ObservableCollection<CAudioFileInfo>();

        /// <summary>
        /// 输出终端列表
        /// </summary>
        public ObservableCollection<CGrpEqtInfo> OutTerminalList = new ObservableCollection<CGrpEqtInfo>();

        /// <summary>
        /// 采集音源的采样格式
        /// </summary>
        public CSampleFormat fmt = new CSampleFormat();

        /// <summary>
        /// 复制本节目到目标节目 (this is the source). The lists and the sample format are copied
        /// into dst's own objects, so later edits of either program do not change the other.
        /// </summary>
        /// <param name="dst">目标节目</param>
        public void UserTimingContextCopye(CUserTimingContext dst)
        {
            if (dst == null || dst == this)
            {
                return;
            }
            dst.ProgramName = ProgramName;
            dst.StrStartupTime = StrStartupTime;
            dst.StrStopTime = StrStopTime;
            dst.StartupTime = StartupTime;
            dst.StopTimeFlag = StopTimeFlag;
            dst.SIndex = SIndex;
            dst.FilePosition = FilePosition;
            dst.TIpAdr = TIpAdr;
            dst.TPort = TPort;
            dst.SourceDevDscIndex = SourceDevDscIndex;
            dst.ExeMode = ExeMode;
            dst.WeekSel = WeekSel;
            dst.PlayMode = PlayMode;
            dst.GrpIP = GrpIP;
            dst.GrpPort = GrpPort;
            dst.AudioPri = AudioPri;
            dst.Vol = Vol;
            dst.TotalPlayTime = TotalPlayTime;
            dst.RunningFlag = RunningFlag;
            dst.ExeStStr = ExeStStr;

            if (dst.fmt == null || dst.fmt == fmt)
            {
                dst.fmt = new CSampleFormat();
            }
            if (fmt != null)
            {
                dst.fmt.samplePreSec = fmt.samplePreSec;
                dst.fmt.bitSampleDeep = fmt.bitSampleDeep;
                dst.fmt.sampleChannel = fmt.sampleChannel;
                dst.fmt.samplePktLen = fmt.samplePktLen;
                dst.fmt.enable_rec_flag = fmt.enable_rec_flag;
            }

            if (dst.PlaySongList == null || dst.PlaySongList == PlaySongList)
            {
                dst.PlaySongList = new ObservableCollection<CAudioFileInfo>();
            }
            dst.PlaySongList.Clear();
            foreach (CAudioFileInfo song in PlaySongList)
            {
                CAudioFileInfo newSong = new CAudioFileInfo();
                song.AudioFileCopy(newSong);
                dst.PlaySongList.Add(newSong);
            }

            if (dst.OutTerminalList == null || dst.OutTerminalList == OutTerminalList)
            {
                dst.OutTerminalList = new ObservableCollection<CGrpEqtInfo>();
            }
            dst.OutTerminalList.Clear();
            foreach (CGrpEqtInfo terminal in OutTerminalList)
            {
                CGrpEqtInfo newTerminal = new CGrpEqtInfo();
                terminal.TerminalEqtInfoCopy(newTerminal);
                dst.OutTerminalList.Add(newTerminal);
            }
        }
    }
}
