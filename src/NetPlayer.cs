/*
 * Defines plain data holders for network playback tasks, function-key players and a terminal
 * selected within a task. CNetPlayTaskParam owns a CNetPlayGroupAttirbule with the group's play
 * settings, plus the tune and terminal lists and the sockets and endpoints used for streaming. A
 * new task starts stopped, with no sockets. The other classes only bundle the values passed to
 * their constructors.
 */
using CSCore;
using SelmeTro;
using System.Net.Sockets;
using System.Net;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SelmeTro {
    /*网络播放器参数类*/
    public class CNetPlayGroupAttirbule 
    {
        public int taskID;
        public string taskName; 
        public int tuneIndex; 
        public int playMode; 
        public int playVol; 
        public int workSt; 
        public int playVolBak; 
        public int audioPriorty;

        public IPAddress grpAdr; 
        public int grpPort;

        public int source; 
        public int sourceIndex;

        public int isExpanded;
        public Media.CSampleFormat fmt;
        public CNetPlayGroupAttirbule() 
        {
            taskID = 0;          
            taskName = null;
            tuneIndex = 0;
            playMode = 0; 
            // New tasks start at volume 68, and the backup volume starts equal to it.
            playVol = 68; 
            playVolBak = playVol;
            // The priority is copied from CommFunction when the object is built, so later changes
            // to that value do not reach existing tasks.
            audioPriorty = CommFunction.netPlayPri;

            grpAdr = null;  
            grpPort = 0; 

            source = 0; 
            sourceIndex = 0;

            isExpanded = 1;

            fmt = new Media.CSampleFormat();
        }
    }

    public class CNetPlayTaskParam
    {
        public CNetPlayGroupAttirbule attirbule;
        public ObservableCollection<string> tuneList;
        public ObservableCollection<CNetPlayTerminalList> ternminalList;
        public IPAddress localIpAdr;
        public int dropPosValue;
        public UdpClient playRtpTx;
        public UdpClient playRtcpFullduplex;
        public IPEndPoint ipEndRtcpPoint;
        public IPEndPoint ipEndRtpPoint;
        public eNetPlayState playSt;
        /// <summary>
        /// Fixed at 1024 for every instance, since a readonly field can only be set here or in a
        /// constructor.
        /// </summary>
        public readonly int packetSize = 1024;

        public CNetPlayTaskParam() 
        {
            attirbule = new CNetPlayGroupAttirbule();
            tuneList = new ObservableCollection<string>();
            ternminalList = new ObservableCollection<CNetPlayTerminalList>();
            localIpAdr = null;
            dropPosValue = 0;
            playRtpTx = null;
            playRtcpFullduplex = null;
            // Both sockets and both endpoints start null, so code that streams must create them
            // first.
            playSt = eNetPlayState.NETPLAYER_STOP;
        }
    }
    /*网络播放器参数类*/

    //保存功放面板的一个快捷键的相关参数
    public class CFnkeyPlayerParameter 
    {
        public bool fkCreateFlag;   //当前快捷键播放器的状态
        public CTerminalInfo fktmn; //快捷键所对应终端引用
        public byte fkIndex;        //快捷键的比特对应的功放面板的播放器
        public CFnkeyPlayerParameter(bool createType, CTerminalInfo tn, byte index) 
        {
            this.fkCreateFlag = createType;
            this.fktmn = tn;
            this.fkIndex = index;
        }
        /// <summary>
        /// The parameterless form leaves fkCreateFlag false, fktmn null and fkIndex 0.
        /// </summary>
        public CFnkeyPlayerParameter() 
        {
            
        }
    }
    public class CSmaeEqtDetParameter  
    {
        //保存当前组的ID号
        public int TaskId; 
        //当前被选中的终端Id  
        public int selEqtId;
        public CSmaeEqtDetParameter(int tid, int eid) {
            this.TaskId = tid;
            this.selEqtId = eid;
        }
    }
}
