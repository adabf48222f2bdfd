/*
 * Holds the bindable records for microphone function keys, microphone and phone-interface groups,
 * terminal number and zone pairs, SD-card tune indexes and status image paths. Every property
 * setter goes through SetField, so bound views refresh only on a real change. Collection members
 * start as empty collections. Assigning one raises a change only for a different instance, while
 * adding to the current one is reported by the collection's own events.
 */
using System.Collections.ObjectModel;
using System.Net;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro
{
    /// <summary>
    /// 话放功能键配置
    /// </summary>
    public class CSystCfgFn : CNotifyObject
    {
        //使能状态
        private byte m_FnEnableState;
        public byte FnEnableState { get { return m_FnEnableState; } set { SetField(ref m_FnEnableState, value); } }
        //功能键名称
        private string m_FnName;
        public string FnName { get { return m_FnName; } set { SetField(ref m_FnName, value); } }
        //功能类型（TerminalFuncType）
        private byte m_FnType;
        public byte FnType { get { return m_FnType; } set { SetField(ref m_FnType, value); } }
        //播放模式（PlayFunctionMode）
        private byte m_FnPlayMode;
        public byte FnPlayMode { get { return m_FnPlayMode; } set { SetField(ref m_FnPlayMode, value); } }
        //优先级
        private byte m_FnPri;
        public byte FnPri { get { return m_FnPri; } set { SetField(ref m_FnPri, value); } }
        //音量
        private byte m_FnVol;
        public byte FnVol { get { return m_FnVol; } set { SetField(ref m_FnVol, value); } }
        //组播地址
        private IPAddress m_FnGIp;
        /// <summary>
        /// IPAddress compares by address, so assigning a new instance with the same address raises
        /// nothing.
        /// </summary>
        public IPAddress FnGIp { get { return m_FnGIp; } set { SetField(ref m_FnGIp, value); } }
        //组播端口
        private int m_FnGPort;
        public int FnGPort { get { return m_FnGPort; } set { SetField(ref m_FnGPort, value); } }
        //功能键正在执行
        private bool m_CurFkRunFlag;
        public bool CurFkRunFlag { get { return m_CurFkRunFlag; } set { SetField(ref m_CurFkRunFlag, value); } }
        //曲目列表
        private ObservableCollection<CAudioFileInfo> m_TuneList = new ObservableCollection<CAudioFileInfo>();
        /// <summary>
        /// Replacing the list raises a change only for a different instance; bindings to the old
        /// collection keep showing it until they rebind.
        /// </summary>
        public ObservableCollection<CAudioFileInfo> TuneList { get { return m_TuneList; } set { SetField(ref m_TuneList, value); } }
        //输出终端列表
        private ObservableCollection<CGrpEqtInfo> m_OutTerminalList = new ObservableCollection<CGrpEqtInfo>();
        public ObservableCollection<CGrpEqtInfo> OutTerminalList { get { return m_OutTerminalList; } set { SetField(ref m_OutTerminalList, value); } }
        //输出终端编号
        private ObservableCollection<CEqtIndex> m_EqtIdList = new ObservableCollection<CEqtIndex>();
        public ObservableCollection<CEqtIndex> EqtIdList { get { return m_EqtIdList; } set { SetField(ref m_EqtIdList, value); } }
        //终端SD卡曲目序号
        private ObservableCollection<CIntercomTuneIndex> m_TuneIndexList = new ObservableCollection<CIntercomTuneIndex>();
        public ObservableCollection<CIntercomTuneIndex> TuneIndexList { get { return m_TuneIndexList; } set { SetField(ref m_TuneIndexList, value); } }
    }

    /// <summary>
    /// 话放分组：名称及组内终端
    /// </summary>
    public class CSystCfgMicGrp : CNotifyObject
    {
        //分组名称
        private string m_GrpName;
        /// <summary>
        /// GrpName starts null and the member list starts empty.
        /// </summary>
        public string GrpName { get { return m_GrpName; } set { SetField(ref m_GrpName, value); } }
        //组内终端
        private ObservableCollection<CEqtIndex> m_GrpEqtIdList = new ObservableCollection<CEqtIndex>();
        public ObservableCollection<CEqtIndex> GrpEqtIdList { get { return m_GrpEqtIdList; } set { SetField(ref m_GrpEqtIdList, value); } }
    }

    /// <summary>
    /// 电话接口分组：名称及组内终端（成员与话放分组相同）
    /// </summary>
    public class CSystCfgPIGrp : CSystCfgMicGrp
    {
    }

    /// <summary>
    /// 终端编号及其输出分区
    /// </summary>
    public class CEqtIndex : CNotifyObject
    {
        /// <summary>
        /// Writes the fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public CEqtIndex(ushort eqtIndex, byte outZone)
        {
            m_EqtIndex = eqtIndex;
            m_EqtOutZoneStatuse = outZone;
        }

        //终端编号
        private ushort m_EqtIndex;
        public ushort EqtIndex { get { return m_EqtIndex; } set { SetField(ref m_EqtIndex, value); } }
        //输出分区（位掩码）
        private byte m_EqtOutZoneStatuse;
        /// <summary>
        /// As a byte it holds eight zone bits.
        /// </summary>
        public byte EqtOutZoneStatuse { get { return m_EqtOutZoneStatuse; } set { SetField(ref m_EqtOutZoneStatuse, value); } }
    }

    /// <summary>
    /// 终端SD卡中的曲目：序号及文件名
    /// </summary>
    public class CIntercomTuneIndex : CNotifyObject
    {
        /// <summary>
        /// Only the index is given; FileName stays null until set.
        /// </summary>
        public CIntercomTuneIndex(byte tuneIndex)
        {
            m_TuneIndex = tuneIndex;
        }

        //曲目序号
        private byte m_TuneIndex;
        public byte TuneIndex { get { return m_TuneIndex; } set { SetField(ref m_TuneIndex, value); } }
        //文件名
        private string m_FileName;
        public string FileName { get { return m_FileName; } set { SetField(ref m_FileName, value); } }
    }

    /// <summary>
    /// 状态图片路径（列表中一项的图标）
    /// </summary>
    public class CImgPatch : CNotifyObject
    {
        //图片路径
        private string m_StrImgPath;
        /// <summary>
        /// Only the path text is stored here; nothing in this class loads or checks the image.
        /// </summary>
        public string StrImgPath { get { return m_StrImgPath; } set { SetField(ref m_StrImgPath, value); } }
    }
}
