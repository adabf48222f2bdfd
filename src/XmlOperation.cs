/*
 * Reads and rewrites the application's XML configuration files, all under one shared root element
 * name and located beneath the program directory. Most methods follow one pattern:
 * FileDetAndCreate makes sure the file exists (writing an empty root when it does not), the whole
 * file is loaded into a fresh XmlDocument, the root's children are walked by element name, ID,
 * Name, mac or position, and attributes are read or edited before the whole document is saved
 * back. No document is kept between calls, so each call sees exactly what the previous call saved.
 * Readers fill caller-supplied collections or ref parameters, and several of them index into
 * collections that must already be sized to the number of matching elements. The static string
 * arrays give both the XML attribute names and the index positions that writers and readers pair
 * up, so their order has to stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;
using SelmeTro.login;
using System.Collections.ObjectModel;
using SelmeTro.TermianlEqtInfo;
using SelmeTro.WavToMp3;
using SelmeTro.SysCfg;

///////////////////////////////////////////////////////////////////////////////////////////////////
// * 功能: xml配置文件读写操作类
// * 描述：完成对xml配置文件的读写修改等操作
///////////////////////////////////////////////////////////////////////////////////////////////////
namespace SelmeTro
{
    /// <summary>
    /// Static-only helper over several files, each held in a path fixed when the type is
    /// initialized from strAppPath plus application settings. usrCfgRootPath is shared by NetPlay
    /// tasks, the DhcpCfg element and terminal groups. operationCfgpath holds the window display
    /// mode. timingTaskCfgPath holds TimingTask elements with Program children. usrTrgCfgRootPath
    /// and usrFnKeyCfgRootPath are keyed by a mac attribute and get their lists from
    /// AddTuneAndTerminalServerFn. otherCfgPath holds the single InfoCfg element,
    /// sysAutoCfgRootPath the single Auto element, and uwerInfoRootPath the UserInfo elements.
    /// </summary>
    public class XmlOperation
    {
        #region 配置文件相关表格头的字段
        /// <summary>
        /// 系统日志表格头
        /// </summary>
        public static readonly string[] strExcelSysLogTableH =
        {
            "panel_logtime",
            "panel_logcontent"
        };

        /// <summary>
        /// 音频节目表格头
        /// </summary>
        public static readonly string[] strExcelTimingTerminalTableH =
        {
            "timingtaske_htitletunehid",
            "timingtaske_htitletunehen",
            "timingtaske_htitletuneheip",
            "timingtaske_htitletuneheid",
            "timingtaske_htitletunehet",
            "timingtaske_htitletuneheet",
            "timingtaske_htitletunehsz"
        };

        /// <summary>
        /// 定时任务音频列表表格头
        /// </summary>
        public static readonly string[] strExcelTimingTuneTableH =
        {
            "timingtaske_htitletunehid",
            "timingtaske_htitletunehtn",
        };


        /// <summary>
        /// 定时任务内容表格头
        /// </summary>
        public static readonly string[] strExcelTimingContextTableH = 
        { 
           "timingtaske_htitletaskn",  
           "timingtaske_htitlepn",  
           "timingtaske_htitleem",  
           "timingtaske_htitlest",  
           "timingtaske_htitleestopt",  
           "timingtaske_htitlestpt",  
           "timingtaske_htitleas",   
           "timingtaske_htitleadevi",  
           "timingtaske_htitlepm",    
           "timingtaske_htitlemip",    
           "timingtaske_htitlemport",   
           "timingtaske_htitlesmpr",   
           "timingtaske_htitlebw",    
           "timingtaske_htitlepri",    
           "timingtaske_htitlevol",     
           "timingtaske_htitletl",   
           "timingtaske_htitleot"     
        };
        #endregion

        /// <summary>
        /// 获取log日志
        /// </summary>
        public static readonly string[] strMsg = 
        {
            "panel_upaudiodevnone",
            "panel_upaudiotunenone",
            "panel_upaudioterminalnone",
            "panel_tpstop",
            "panel_tpexe"
        };

        /// <summary>
        /// 日志工作空间文件大小，单位兆(MB)
        /// In the order of ServerCfg's size combo items 100M, 200M, 500M, 1G, 2G.
        /// </summary>
        public static readonly int[] logFilesSize = 
        {
            100, 
            200, 
            500, 
            1000, 
            2000
        };

        #region================================================ 配置文件路径和内部字段表格 ================================================
        
        /// <summary>
        /// netplayCfg.xml文件内部节点字符串集合
        /// </summary>
        public static readonly string[] npAttirbue =
        {
            "Name",
            "Index",
            "Mode",
            "Volume",
            "Priorty",
            "Adr",
            "Port",
            "Source",
            "sIndex",
            "sFre",
            "sBIT",
            "sCH",
            "sDelay",
            "expanded",
            "rec"
        };

        /// <summary>
        /// NetPlayCfg对应的属性集合
        /// </summary>
        public static readonly string[] npTPAttirbue =
        {
            "Name",
            "startupT",
            "stopT",
            "sIndex",
            "filePos",
            "IpAdr",
            "Port",
            "DevDsc",
            "exeMode",
            "WeekSel",
            "playMode",
            "GrpIpAdr",
            "GrpPort",
            "Pri",
            "Vol",
            "tName",
            "tIP",
            "tPort",
            "tID",
            "runFlag",
            "enStopT",
            "sFre",
            "sBIT",
            "sCH",
            "sDelay",
            "expanded",
            "rec"
        };

        /// <summary>
        /// teminalCfg.xml文件内部节点字符串集合
        /// </summary>
        public static readonly string[] npTerminalAttirbue =
        {
            "Name",
            "IP",
            "Port",
            "EqtId",
            "EqtType",
            "tExType",
            "SelZone"
        };

        /// <summary>
        /// operationCfg.xml文件内部节点字符串集合
        /// </summary>
        public static readonly string terminalWindSelModeStr = "TerminalWindSelMode";

        /// <summary>
        /// 程序运行目录
        /// </summary>
        public static readonly string strAppPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// netplayCfg.xml文件路径,保存当前操作
        /// </summary>
        private static readonly string usrCfgRootPath = strAppPath + Properties.Settings.Default.netplaycfg;

        /// <summary>
        /// 配置文件的root节点
        /// </summary>
        private static readonly string usrCfgRoot = Properties.Settings.Default.xmlfileroot;

        /// <summary>
        /// 对于TerminalCgrCfg用到的字符串
        /// </summary>
        private static readonly string tGrpCfgName = Properties.Settings.Default.strUserTGrp;

        /// <summary>
        /// OperationCfg配置文件路径
        /// </summary>
        public static readonly string operationCfgpath = strAppPath + Properties.Settings.Default.strOpCfg;

        /// <summary>
        /// 系统定时工作配置文件TimingTaskCfg xml文件路径
        /// </summary>
        public static readonly string timingTaskCfgPath = strAppPath + Properties.Settings.Default.timgPath;

        /// <summary>
        /// 其它辅助配置，保存于系统配置目录下
        /// </summary>
        public static readonly string otherCfgPath = strAppPath + Properties.Settings.Default.strOtherCfgPath;

        /// <summary>
        /// 用户信息配置
        /// </summary>
        public static readonly string userInfoCfgStr = "InfoCfg";

        /// <summary>
        /// 系统辅助工具json格式信息配置进度传递对应的内部字符串及属性字符串
        /// </summary>
        public static readonly string[] strOtherCfg =
        {
            "lastSel",//上一次有效选择
            "language",//语言类型，默认中文，值0中文，值1英文（暂提供此选项）
            "grpip",//默认组播地址android
            "grpport",//默认组播端口号
            "adapterindex",//网卡索引
            "recenable"//录制使能
        };

        /// <summary>
        /// TrgCfgInfo.xml文件路径，用于存储用户个性化配置信息。
        /// 每台终端文件中，都包含一个EqtMac字段，用于关联终端，用户个性化配置信息格式如下：
        ///  <TrgInfo mac="192.168.29.6">
        ///   <Trg01 Nu="1"> 
        ///   <tuneList>
        ///     <Tune Name="XXX">
        ///    </tuneList> 
        ///    <terminalList> 
        ///     <Terminal Name="广播一" IP="203.0.113.1" Port="2007" EqtId="10" EqtType="8" tExType="1" SelZone="0"/> 
        ///   </terminalList> 
        ///  </Trg01> 
        /// </TrgInfo>
        /// </summary>
        private static readonly string usrTrgCfgRootPath = strAppPath + Properties.Settings.Default.strTrgCfgInfo;

        /// <summary>
        /// TrgCfgInfo.xml文件对应内容字符串
        /// </summary>
        public static readonly string[] strTrgCfg =
        {
            "TrgInfo",
            "mac",
            "TrgNu",
            "tuneList",
            "terminalList",
            "tuneName",
            "terminalName",
            "TrgAttribute"
        };

        /// <summary>
        /// FnKeyCfg.xml文件路径，用于存储用户个性化配置信息。
        /// 每台终端文件中，都包含一个EqtMac字段，用于关联终端，用户个性化配置信息格式如下：
        ///  <FnKeyInfo mac="192.168.29.6">
        ///   <Fn01 Nu="1">   
        ///   <tuneList>
        ///     <Tune Name="XXX">
        ///    </tuneList> 
        ///    <terminalList> 
        ///     <Terminal Name="广播一" IP="203.0.113.1" Port="2007" EqtId="10" EqtType="8" tExType="1" SelZone="0"/> 
        ///   </terminalList> 
        ///  </Fn01> 
        /// </FnKeyInfo>
        /// </summary>
        private static readonly string usrFnKeyCfgRootPath = strAppPath + Properties.Settings.Default.strFnKeyCfgInfo;

        /// <summary>
        /// FnKeyCfg.xml文件对应内容字符串
        /// </summary>
        public static readonly string[] strFnKeyCfg =
        {
            "FnKeyInfo",
            "mac",
            "FnKeyNu",
            "tuneList",
            "terminalList",
            "tuneName",
            "terminalName",
            "FnAttribute"
        };

        /// <summary>
        /// 系统自动控制配置文件路径
        /// </summary>
        private static readonly string sysAutoCfgRootPath = strAppPath + Properties.Settings.Default.strSysAutoCfg;

        /// <summary>
        /// 系统自动控制配置文件xml各字段字符串
        /// </summary>
        public static readonly string[] strAutoCfg =
        {
            "Auto",
            "run",
            "Shutdown",
            "ShutdownTime",
            "Restart",
            "RestartTime",
            "sWorkMode",
            "cenIP",
            "cenPort",
            "tmInfo",
            "lifeTCtn",
            "sftResetEnable",
            "sftResetTime",
            "addMulP",
            "displayctl",
            "logfc",
            "backpath",
            "sftTimingE",
            "stfTimingT",
            "serverPort",
            "serverIP",
            "sSt"
        };

        /// <summary>
        /// 用户配置文件路径
        /// </summary>
        private static readonly string uwerInfoRootPath = strAppPath + Properties.Settings.Default.strUserInfo;

        /// <summary>
        /// 用户配置文件字符串
        /// </summary>
        public static readonly string[] strUserInfoCfg =
        {
            "UserInfo",
            "Remember",
            "UserName",
            "utts",
            "uttsi",
            "lmdfterminalcfg",
            "lcreatplayer",
            "lservercfg",
            "ledittimeprogram",
            "leditlog",
            "Olevel",
            "allTerminal",
            "tList",
            "Terminal",
            "eqt",
            "ip",
            "id",
            "exType",
            "tname",
            "uID"
        };

        /// <summary>
        /// 帮助文件所在目录
        /// </summary>
        public static readonly string helpFolder = Properties.Settings.Default.strUserHelp;
        #endregion


        //////////////////////////////////////////////////////////////////////////
        //netplayCfg配置，包括播放节目音频配置文件
        //////////////////////////////////////////////////////////////////////////
        #region================================================= 播放节目控制CfgNetplayTaskCfg.xml配置文件 =================================================
        /// <summary>
        /// 判断当前路径下文件是否存在，如果不存在则新创建一个文件
        /// </summary>
        /// <param name="xmlpathfile">xml文件路径</param>
        /// <returns>true文件已经存在，false文件不存在</returns>
        public static bool FileDetAndCreate(string xmlpathfile)
        {
            // Returns true only when the file at xmlpathfile can be opened. Otherwise it writes a
            // new UTF-8 file holding just an empty usrCfgRoot element and returns false. Callers
            // that then Load the path therefore always get a parseable document, and a false
            // result tells them there is nothing in it to read. Any exception raised inside the
            // try, not only a missing file, takes the create branch.
            try
            {
                // The folder checked and created is strAppPath plus the root element name,
                // whatever file path was passed in. It is not derived from xmlpathfile.
                if (!Directory.Exists(XmlOperation.strAppPath + XmlOperation.usrCfgRoot))
                {
                    Directory.CreateDirectory(XmlOperation.strAppPath + XmlOperation.usrCfgRoot);
                }

                // FileInfo.ToString gives back the path as passed in. Opening it with
                // FileMode.Open throws FileNotFoundException when the file is absent, which is how
                // existence is tested here. The stream is closed at once so the caller's later
                // XmlDocument.Load can open the file.
                FileInfo fileinfo = new FileInfo(xmlpathfile);
                string str = fileinfo.ToString();
                new FileStream(str, System.IO.FileMode.Open).Close();
                return true;
            }

            catch
            {
                // XmlTextWriter creates or truncates the file. Only a start and end element are
                // written, so the file ends up holding one empty element named usrCfgRoot, which
                // every SelectSingleNode(usrCfgRoot) in this class expects as the root.
                XmlTextWriter xtw = new XmlTextWriter(xmlpathfile, System.Text.Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.WriteStartElement(XmlOperation.usrCfgRoot);
                xtw.WriteEndElement();
                // Close flushes the writer and releases the file handle before the caller loads
                // the same path.
                xtw.Close();
                return false;
            }
        }


        /// <summary>
        /// 新创建一个音频任务文件，并添加子节点
        /// </summary>
        /// <param name="id">任务ID</param>
        /// <param name="netPlayAttributeVal">传入属性值
        /// 索引0,N  play_name                        String
        /// 索引1, N 当前选中的音频文件索引           Int
        /// 索引2, N 播放模式 0单曲播放 1顺序播放 2随机播放	        Int
        /// 索引3, N 音量大小,0-100之间                   Int
        /// 索引4, N 优先级,数值范围1-255	           Int
        /// 索引5, N 组播地址                        string
        /// 索引6, N 组播端口                        Int
        /// 索引7, N 源头内容 来自WIN端音频和MIC      Int
        /// 索引8, N 源头索引  windows录音设备索引值   Int
        /// 索引9, N采样率
        /// 索引10,N采样位数
        /// 索引11,N通道数
        /// 索引12,N采样频率
        /// 索引13,N 在PC端是否展示文件列表
        /// 索引14，N 录制使能 0不使能 1使能
        /// </param>
        /// <param name="netPlayTuneListVal">传入音频列表字符串集合</param>
        /// <param name="netPlayTerminalListVal">传入终端列表字符串集合</param>
        public static void AddNetPlayNode(int id, List<string> netPlayAttributeVal, ObservableCollection<string> netPlayTuneListVal, List<string> netPlayTerminalListVal)
        {
            // The return value is ignored because a new task is appended whether or not the file
            // existed. The shape written is NetPlay(ID) > NetPlayGrp(15 attributes) > TuneList of
            // TuneName items and TerminalList of TerminalName items, which is the structure
            // GetAllNetPlayNode walks when it reads the tasks back.
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            // No check is made for an existing NetPlay with the same ID. A second one is simply
            // appended, and the ID-based editors and DelNetPlayNode then act on the first of them
            // in document order.
            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlElement networkInterface = xmlDoc.CreateElement("NetPlay");//任务根节点以NetPlay标记
            networkInterface.SetAttribute("ID", id.ToString());
            //一级ID;
            
            XmlElement rootNode = xmlDoc.CreateElement("NetPlayGrp");
            //二级属性
            for (int i = 0; i < XmlOperation.npAttirbue.Length; i++)
            {
                // netPlayAttributeVal[i] is paired with npAttirbue[i], so the list must hold at
                // least 15 values in the order given in the param doc, e.g. index 5 the group
                // address, 6 the port and 14 the record flag. A shorter list throws
                // ArgumentOutOfRangeException here, before anything is saved.
                rootNode.SetAttribute(XmlOperation.npAttirbue[i], netPlayAttributeVal[i]);
            }

            XmlElement tuneRootNode = xmlDoc.CreateElement("TuneList");
            /********************音频节目列表节点内容********************/
            for (int i = 0; i < netPlayTuneListVal.Count; i++)
            {
                // Each tune becomes one TuneName element. An empty collection still leaves an
                // empty TuneList, so both list elements always exist under NetPlayGrp for the
                // position-based readers.
                XmlElement networkOption = xmlDoc.CreateElement("TuneName");
                networkOption.SetAttribute("Name", netPlayTuneListVal[i]);
                tuneRootNode.AppendChild(networkOption);
            }

            rootNode.AppendChild(tuneRootNode);

            XmlElement terminalRootNode = xmlDoc.CreateElement("TerminalList");
            /********************音频节目终端播放列表节点内容********************/
            for (int i = 0; i < netPlayTerminalListVal.Count; i++)
            {
                XmlElement terminalOption = xmlDoc.CreateElement("TerminalName");
                // Each terminal string carries seven '/'-separated fields in npTerminalAttirbue
                // order: Name/IP/Port/EqtId/EqtType/tExType/SelZone. Extra fields are ignored, and
                // fewer than seven throws IndexOutOfRangeException at strsp[j]. A name containing
                // '/' shifts every later field by one.
                string[] strsp = netPlayTerminalListVal[i].Split('/');

                for (int j = 0; j < XmlOperation.npTerminalAttirbue.Length; j++)
                {
                    terminalOption.SetAttribute(XmlOperation.npTerminalAttirbue[j], strsp[j]);
                }
                terminalRootNode.AppendChild(terminalOption);
            }

            rootNode.AppendChild(terminalRootNode);

            networkInterface.AppendChild(rootNode);
            // The task is appended after the existing children of the root, so NetPlay order in
            // the file is creation order. That order is what GetAllNetPlayNode maps onto the
            // positions of its param collection.
            node.AppendChild(networkInterface);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }


        /// <summary>
        /// 删除音频任务时，直接删除任务节点下所有内容
        /// </summary>
        /// <param name="id">任务ID</param>
        public static void DelNetPlayNode(int id)
        {
            // False means the file has just been created empty, so there is no task to delete and
            // nothing is saved.
            if(!XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath))
            {
               return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            // Only direct children of the root are searched, and each must be an element. A
            // comment or text node casts to null, and the GetAttribute call below would then
            // throw.
            XmlNodeList nodelist = xmlDoc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            // IDs are compared as strings, so the stored attribute must be exactly id.ToString().
            // For example, an ID stored as "07" is not matched by 7.
            string strid = id.ToString();

            ///////////////////////////////////////////////////////////////////////////
            //找到需要删除的节点，移除
            foreach (var point in nodelist)
            {
                XmlElement root2 = point as XmlElement;
                if (root2.GetAttribute("ID") == strid)
                {
                    // Removing during the foreach works only because the loop breaks right after,
                    // so at most the first element with this ID goes. DhcpCfg and group elements
                    // in the same file carry no ID attribute; GetAttribute returns an empty string
                    // for them, which never equals a number.
                    root.RemoveChild(root2);
                    break;//找到最靠近顶部的根节点
                }
            }
            //保存修改
            xmlDoc.Save(usrCfgRootPath);
        }


        /// <summary>
        /// 获取所有音频命令任务列表，用于软件启动初始化读取
        /// </summary>
        public static void GetAllNetPlayNode(ref ObservableCollection<CNetPlayTaskParam> param)
        {
            // Startup loader. param is indexed and never added to: the p-th NetPlay element in
            // document order is written into param[p]. param therefore must already hold at least
            // GetSpecifyNodeCtn("NetPlay") entries with non-null attirbule, fmt, tuneList and
            // ternminalList members. Otherwise an index or null exception stops the load partway,
            // with earlier entries already filled.
            if(!FileDetAndCreate(XmlOperation.usrCfgRootPath))
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            int p = 0;

            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                // Elements other than NetPlay, such as DhcpCfg or terminal groups kept in the same
                // file, are skipped without advancing p.
                if (task.Name == "NetPlay")
                {
                    // int.Parse throws on a missing or non-numeric ID. Nothing here catches it, so
                    // the exception reaches the caller.
                    int id = int.Parse(task.GetAttribute("ID"));

                    param[p].attirbule.taskID = id;

                    //////////////////////////////////////////////////////////////////////////
                    //获取群组节点
                    var grpnodelist = task.ChildNodes[0] as XmlElement;

                    // task.ChildNodes[0] must be the NetPlayGrp element that AddNetPlayNode
                    // writes. The attributes are parsed by npAttirbue index: for example, index 5
                    // becomes the group IPAddress and index 14 becomes enable_rec_flag, where any
                    // integer above 0 counts as enabled.
                    param[p].attirbule.taskName = grpnodelist.GetAttribute(npAttirbue[0]);
                    param[p].attirbule.tuneIndex = int.Parse(grpnodelist.GetAttribute(npAttirbue[1]));
                    param[p].attirbule.playMode = int.Parse(grpnodelist.GetAttribute(npAttirbue[2]));
                    param[p].attirbule.playVol = int.Parse(grpnodelist.GetAttribute(npAttirbue[3]));
                    param[p].attirbule.audioPriorty = int.Parse(grpnodelist.GetAttribute(npAttirbue[4]));
                    param[p].attirbule.grpAdr = IPAddress.Parse(grpnodelist.GetAttribute(npAttirbue[5]));
                    param[p].attirbule.grpPort = int.Parse(grpnodelist.GetAttribute(npAttirbue[6]));
                    param[p].attirbule.source = int.Parse(grpnodelist.GetAttribute(npAttirbue[7]));
                    param[p].attirbule.sourceIndex = int.Parse(grpnodelist.GetAttribute(npAttirbue[8]));
                    param[p].attirbule.fmt.samplePreSec = int.Parse(grpnodelist.GetAttribute(npAttirbue[9]));
                    param[p].attirbule.fmt.bitSampleDeep = int.Parse(grpnodelist.GetAttribute(npAttirbue[10]));
                    param[p].attirbule.fmt.sampleChannel = int.Parse(grpnodelist.GetAttribute(npAttirbue[11]));
                    param[p].attirbule.fmt.samplePktLen = int.Parse(grpnodelist.GetAttribute(npAttirbue[12]));
                    param[p].attirbule.isExpanded = int.Parse(grpnodelist.GetAttribute(npAttirbue[13]));
                    param[p].attirbule.fmt.enable_rec_flag = int.Parse(grpnodelist.GetAttribute(npAttirbue[14])) > 0 ? true:false;

                    ///////////////////////////////////////////////////////////////////////////
                    //subnodelist[0]节点播放列表 subnodelist[1] 终端列表
                    XmlNodeList subnodelist = grpnodelist.ChildNodes;//取得所有根节点下所有子节点

                    // Both sub-lists are scanned, and each child is dispatched by its own element
                    // name rather than by which list holds it. This matters because
                    // NetPlayMdfTuneList and NetPlayMdfTerminalList re-append the list they
                    // rewrite, which can swap TuneList and TerminalList. TuneName children add a
                    // tune, and any other child is parsed as a terminal.
                    foreach (var ss in subnodelist[0])
                    {
                        var nodemsg = ss as XmlElement;
                        if(nodemsg.Name == "TuneName")
                        {
                            param[p].tuneList.Add(nodemsg.GetAttribute("Name"));
                        }
                        else
                        {
                            // Terminal fields are parsed in npTerminalAttirbue order. IP must
                            // parse as an address, the numeric fields as int, and SelZone as a
                            // byte (0–255), or the whole load throws.
                            CNetPlayTerminalList tListTemp = new CNetPlayTerminalList(nodemsg.GetAttribute(npTerminalAttirbue[0]),
                                IPAddress.Parse(nodemsg.GetAttribute(npTerminalAttirbue[1])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[2])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[3])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[4])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[5])),
                                byte.Parse(nodemsg.GetAttribute(npTerminalAttirbue[6])));

                            param[p].ternminalList.Add(tListTemp);
                        }
                    }

                    // Same dispatch for the second list. Tunes and terminals are appended to what
                    // the collections already hold, not put in place of it.
                    foreach (var ss in subnodelist[1])
                    {
                        var nodemsg = ss as XmlElement;
                        if (nodemsg.Name == "TuneName")
                        {
                            param[p].tuneList.Add(nodemsg.GetAttribute("Name"));
                        }
                        else
                        {
                            CNetPlayTerminalList tListTemp = new CNetPlayTerminalList(nodemsg.GetAttribute(npTerminalAttirbue[0]),
                                IPAddress.Parse(nodemsg.GetAttribute(npTerminalAttirbue[1])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[2])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[3])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[4])),
                                int.Parse(nodemsg.GetAttribute(npTerminalAttirbue[5])),
                                byte.Parse(nodemsg.GetAttribute(npTerminalAttirbue[6])));

                            param[p].ternminalList.Add(tListTemp);
                        }
                    }


                    ///////////////////////////////////////////////////////////////////////////

                    ++p;
                }
            }
        }

        
        /// <summary>
        /// 读取xml表格中，以当前指定节点为开始的个数
        /// </summary>
        /// <param name="rootSubStr">节点名称</param>
        /// <returns>节点个数，文件不存在时返回-1</returns>
        public static int GetSpecifyNodeCtn(string rootSubStr)
        {
            // Returns -1 only when the file did not exist, in which case it is created empty.
            // Otherwise it returns the number of direct root children whose element name equals
            // rootSubStr. For example, a file with two NetPlay elements and one DhcpCfg gives 2
            // for "NetPlay" and 0 for a name not present.
            int res = -1;

            if(FileDetAndCreate(XmlOperation.usrCfgRootPath))
            {
                res = 0;
                XmlDocument dc = new XmlDocument();
                dc.Load(XmlOperation.usrCfgRootPath);

                XmlNodeList TimingTask = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

                foreach (var nodelist in TimingTask)
                {
                    var task = nodelist as XmlElement;

                    if (task.Name == rootSubStr)
                    {
                        res++;
                    }
                }
            }

            return res;
        }
            

        /// <summary>
        /// 修改音频节目播放配置的指定属性
        /// </summary>
        /// <param name="id">任务ID</param>
        /// <param name="attributeStr">属性名称</param>
        /// <param name="attributeVal">新值</param>
        public static void NetPlayMdfAttribute(int id, string attributeStr, string attributeVal)
        {
            // Edits the NetPlayGrp element, which is the first child of the task, not the NetPlay
            // element itself. Only npAttirbue names are read back by GetAllNetPlayNode; any other
            // attributeStr is stored as a new attribute and ignored on load.
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);
            //数据加载
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = id.ToString();

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的节点
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                // Only the first matching ID is edited. When no task has this ID, the document is
                // saved unchanged.
                if (xroot.GetAttribute("ID") == strid)
                {
                    // Relies on NetPlayGrp being the first child, which holds for tasks written by
                    // AddNetPlayNode.
                    var rootNode = xroot.ChildNodes[0] as XmlElement;
                    rootNode.SetAttribute(attributeStr, attributeVal);
                    break;//找到最靠近顶部的根节点
                }
            }

            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }


        /// <summary>
        /// 修改音频文件播放时，音频ip地址和端口
        /// </summary>
        /// <param name="id">任务ID</param>
        /// <param name="attributeAdrVar">新IP地址</param>
        /// <param name="attributePortVal">新端口</param>
        public static void NetPlayMdfAttributeIpEndP(int id, string attributeAdrVar, string attributePortVal)
        {
            // Same lookup as NetPlayMdfAttribute, but it sets npAttirbue[5] (Adr) and [6] (Port)
            // together in one save. The values are stored as given, and GetAllNetPlayNode later
            // parses them with IPAddress.Parse and int.Parse, so an unparsable value makes the
            // next load throw.
            FileDetAndCreate(XmlOperation.usrCfgRootPath);
            //数据加载
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = id.ToString();

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的节点
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.GetAttribute("ID") == strid)
                {
                    var rootNode = xroot.ChildNodes[0] as XmlElement;
                    rootNode.SetAttribute(npAttirbue[5], attributeAdrVar);
                    rootNode.SetAttribute(npAttirbue[6], attributePortVal);
                    break;//找到最靠近顶部的根节点
                }
            }

            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }


        /// <summary>
        /// 修改音频节目中下面节点的文件列表，修改的是列表所有内容
        /// </summary>
        /// <param name="id">任务ID</param>
        /// <param name="tunelist">音频列表音频列表名称</param>
        public static void NetPlayMdfTuneList(int id, ObservableCollection<String> tunelist)
        {
            // Replaces the whole tune list of the task with this ID, leaving the terminal list and
            // the NetPlayGrp attributes as they were.
            FileDetAndCreate(XmlOperation.usrCfgRootPath);
            //数据加载
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = id.ToString();

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的节点
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.GetAttribute("ID") == strid)
                {
                    var rootNode = xroot.ChildNodes[0] as XmlElement;
                    XmlNodeList ChildChNodeList = rootNode.ChildNodes;//遍历子元素

                    // The list is found by name, trying child 0 and then child 1, because earlier
                    // edits can leave the two lists in either order.
                    XmlElement ChRootNode = ChildChNodeList[0] as XmlElement;
                    if (ChRootNode.Name != "TuneList")
                    {
                        ChRootNode = ChildChNodeList[1] as XmlElement;
                    }

                    // RemoveAll clears attributes as well as children. TuneList carries no
                    // attributes, so in effect only the old TuneName entries are dropped before
                    // they are rebuilt.
                    ChRootNode.RemoveAll();
                    /********************重新添加音频列表节点内容********************/

                    for (int i = 0; i < tunelist.Count; i++)
                    {
                        XmlElement networkOption = xmlDoc.CreateElement("TuneName");
                        networkOption.SetAttribute("Name", tunelist[i]);
                        ChRootNode.AppendChild(networkOption);
                    }

                    // Appending a node that is already a child moves it to the end of NetPlayGrp,
                    // so after this call TuneList is the last child. The readers cope with that
                    // because they check element names.
                    rootNode.AppendChild(ChRootNode);
                    break;//找到最靠近顶部的根节点
                }
            }

            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }


        /// <summary>
        /// 修改音频节目中下面节点的终端列表，修改的是列表所有内容
        /// </summary>
        /// <param name="id">任务ID</param>
        /// <param name="terminallist">终端列表名称</param>
        public static void NetPlayMdfTerminalList(int id, ObservableCollection<String> terminallist)
        {
            // Replaces the whole terminal list of the task with this ID. The same '/'-separated
            // seven-field format as AddNetPlayNode is expected for each string.
            FileDetAndCreate(XmlOperation.usrCfgRootPath);
            //数据加载
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = id.ToString();

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的节点
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.GetAttribute("ID") == strid)
                {
                    var rootNode = xroot.ChildNodes[0] as XmlElement;
                    XmlNodeList ChildChNodeList = rootNode.ChildNodes;//遍历子元素

                    // Finds TerminalList by name among the first two children, since either list
                    // can come first after earlier rewrites.
                    XmlElement ChRootNode = ChildChNodeList[0] as XmlElement;
                    if (ChRootNode.Name != "TerminalList")
                    {
                        ChRootNode = ChildChNodeList[1] as XmlElement;
                    }

                    ChRootNode.RemoveAll();
                    /********************重新添加终端列表节点内容********************/

                    for (int i = 0; i < terminallist.Count; i++)
                    {
                        XmlElement terminalOption = xmlDoc.CreateElement("TerminalName");
                        // Fewer than seven '/'-separated parts throws IndexOutOfRangeException.
                        // The exception leaves the file unsaved, even though the old entries were
                        // already removed from the in-memory copy.
                        string[] strsp = terminallist[i].Split('/');

                        for (int j = 0; j < XmlOperation.npTerminalAttirbue.Length; j++)
                        {
                            terminalOption.SetAttribute(XmlOperation.npTerminalAttirbue[j], strsp[j]);
                        }
                        ChRootNode.AppendChild(terminalOption);
                    }

                    // Moves the rebuilt TerminalList to the end of NetPlayGrp, so the order of the
                    // two lists flips whenever the other list was last.
                    rootNode.AppendChild(ChRootNode);
                    break;//找到最靠近顶部的根节点
                }
            }

            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }
        #endregion



        //////////////////////////////////////////////////////////////////////////
        //机顶盒Dhcp配置
        //////////////////////////////////////////////////////////////////////////
        #region================================================ 机顶盒Dhcp设置  XML文件 =================================================
        /// <summary>
        /// 向机顶盒DhcpCfg.xml文件中保存数据，用于初始化时加载显示
        /// </summary>
        public static void DhcpAddNodeAndSave(string startip, bool enablestate, bool dhcpserver)
        {
            // Upsert of the single DhcpCfg element kept in the same file as the NetPlay tasks. The
            // first DhcpCfg found is updated; otherwise a new one is appended. Booleans are stored
            // as "1" or "0".
            bool bfind = false;
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);
            XmlDocument dc = new XmlDocument();
            dc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList TimingTask = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == "DhcpCfg")
                {
                    task.SetAttribute("StartIp", startip);
                    task.SetAttribute("Enable", enablestate ? "1" : "0");
                    task.SetAttribute("dhcpS", dhcpserver ? "1" : "0");

                    bfind = true;
                    break;
                }
            }

            if (!bfind)
            {
                XmlNode node_ = dc.SelectSingleNode(XmlOperation.usrCfgRoot);
                XmlElement networkInterface_ = dc.CreateElement("DhcpCfg");

                networkInterface_.SetAttribute("StartIp", startip);
                networkInterface_.SetAttribute("Enable", enablestate ? "1" : "0");
                networkInterface_.SetAttribute("dhcpS", dhcpserver ? "1" : "0");

                node_.AppendChild(networkInterface_);
            }

            dc.Save(XmlOperation.usrCfgRootPath);
        }


        /// <summary>
        /// Copies the first DhcpCfg element into the ref arguments; when none exists they keep the
        /// caller's values. Enable and dhcpS become true for any integer other than 0, and false
        /// when the attribute is missing or not an integer. The document is saved back at the end
        /// even though nothing in it was changed.
        /// </summary>
        public static void DhcpCfgRead(ref string startip, ref bool enablestate, ref bool dhcpserver)
        {
            FileDetAndCreate(XmlOperation.usrCfgRootPath);
            XmlDocument dc = new XmlDocument();
            dc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList TimingTask = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == "DhcpCfg")
                {
                    startip = task.GetAttribute("StartIp");

                    int t = 0;
                    int.TryParse(task.GetAttribute("Enable"), out t);
                    if (t == 0)
                    {
                        enablestate = false;
                    }
                    else
                    {
                        enablestate = true;
                    }


                    // t is reused for the second flag, and TryParse sets it to 0 on failure, so
                    // the Enable result cannot carry over into dhcpserver.
                    int.TryParse(task.GetAttribute("dhcpS"), out t);
                    if (t == 0)
                    {
                        dhcpserver = false;
                    }
                    else
                    {
                        dhcpserver = true;
                    }

                    break;
                }
            }

            dc.Save(XmlOperation.usrCfgRootPath);
        }
        #endregion 


        //////////////////////////////////////////////////////////////////////////
        //终端分组节点XML文件 xml文件节点包含四部分内容解析
        /*
         * <NetPlayTask>                            根节点
	     *   <TerminalGrp>	                        -------->termianl分组
         *     <Terminal/>                          -------->指定终端信息
		 *     <Terminal/>         
        */
        //////////////////////////////////////////////////////////////////////////
        #region================================================ 终端分组TerminalCfgCfg.xml配置文件内容 =================================================
        /// <summary>
        /// 读取所有节点命令内容集合
        /// </summary>
        /// <param name="param">终端分组集合</param>
        public static void ReadAllTerminalGrpNode(ref ObservableCollection<CTerminalGroup> param)
        {
            // Like GetAllNetPlayNode, this fills existing entries rather than adding them. The
            // p-th element named tGrpCfgName fills param[p], so param needs at least
            // GetSpecifyNodeCtn(tGrpCfgName) entries, each with a GrpTerminalInfo list.
            if(!FileDetAndCreate(XmlOperation.usrCfgRootPath))
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNodeList usrGrp = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            int p = 0;
            foreach (var nodelist in usrGrp)
            {
                var grp = nodelist as XmlElement;

                if (grp.Name == tGrpCfgName)//每个Grp名称都是相同的
                {
                    //读取节点信息
                    param[p].GroupName = grp.GetAttribute("Name");//读取名字
                    // Every child of a group is treated as a terminal carrying the seven
                    // npTerminalAttirbue attributes. Terminals are appended to GrpTerminalInfo
                    // without clearing it first.
                    foreach(var tmnlist in grp.ChildNodes)//遍历所有
                    {
                        CGrpEqtInfo tmn = new CGrpEqtInfo();
                        XmlElement tmns = tmnlist as XmlElement;
                        tmn.tName = tmns.GetAttribute(npTerminalAttirbue[0]);
                        tmn.tIP = IPAddress.Parse(tmns.GetAttribute(npTerminalAttirbue[1]));
                        tmn.tPort = int.Parse(tmns.GetAttribute(npTerminalAttirbue[2]));
                        tmn.tID = int.Parse(tmns.GetAttribute(npTerminalAttirbue[3]));
                        tmn.tType = int.Parse(tmns.GetAttribute(npTerminalAttirbue[4]));
                        tmn.ExtType = int.Parse(tmns.GetAttribute(npTerminalAttirbue[5]));
                        // SelZone is parsed as a byte, so a stored value above 255 or a negative
                        // one throws and ends the load.
                        tmn.ZoneSelStatuse = byte.Parse(tmns.GetAttribute(npTerminalAttirbue[6]));
                        param[p].GrpTerminalInfo.Add(tmn);
                    }
                    ++p;
                }

            }
        }

        /// <summary>
        /// 新添加节点
        /// </summary>
        /// <param name="tgrp">分组对象</param>
        public static void AddTerminalGrpNode(CTerminalGroup tgrp)
        {
            // Appends a group element holding only its Name. Terminals are added one at a time
            // afterwards with AddTerminalGrpSubNode, and no check is made for a group with the
            // same name.
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            // The element name here is the literal "TerminalGrp", while the readers and editors
            // match tGrpCfgName from settings. The two must be equal for a new group to be found
            // again.
            XmlElement rootNode = xmlDoc.CreateElement("TerminalGrp");//分组内容
            rootNode.SetAttribute("Name", tgrp.GroupName);
            node.AppendChild(rootNode);


            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }

        /// <summary>
        /// 删除特定的分组节点
        /// </summary>
        /// <param name="specifyNodeName">分组名称</param>
        public static void RemoveTerminalGrpNode(string specifyNodeName)
        {
            // Removes the first root child whose Name attribute equals specifyNodeName. NetPlay
            // and DhcpCfg elements have no Name attribute, so only groups can match. A group is
            // identified by name alone, so with duplicate names only the first one goes.
            if(!XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath))
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            ///////////////////////////////////////////////////////////////////////////
            //找到需要删除的节点，移除
            foreach (var xnode in nodelist)
            {
                XmlElement xroot = xnode as XmlElement;
                if (xroot.GetAttribute("Name") == specifyNodeName)
                {
                    root.RemoveChild(xroot);
                    break;//找到最靠近顶部的根节点
                }
            }
            //保存修改
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }

        /// <summary>
        /// 添加终端分组下的具体信息
        /// </summary>
        /// <param name="tinfo">终端对象信息</param>
        /// <param name="offset">指定位置</param>
        public static void AddTerminalGrpSubNode(CGrpEqtInfo tinfo, int offset)
        {
            // offset is the zero-based position among group elements only, not among all root
            // children. Example: children NetPlay, group A, DhcpCfg, group B with offset 1 gives
            // this trace: A does not match and moves i to 1, then B matches and receives the new
            // Terminal. An offset past the last group adds nothing, but the file is still saved.
            FileDetAndCreate(XmlOperation.usrCfgRootPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点
            int i = 0;
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == tGrpCfgName)
                {
                    //根据Offset位置添加相关Node到此节点下
                    if (i == offset)
                    {
                        // Attributes are written from the CGrpEqtInfo fields in npTerminalAttirbue
                        // order, which is the order ReadAllTerminalGrpNode parses.
                        XmlElement terminalOption = xmlDoc.CreateElement("Terminal");
                        terminalOption.SetAttribute(npTerminalAttirbue[0], tinfo.tName);
                        terminalOption.SetAttribute(npTerminalAttirbue[1], tinfo.tIP.ToString());
                        terminalOption.SetAttribute(npTerminalAttirbue[2], tinfo.tPort.ToString());
                        terminalOption.SetAttribute(npTerminalAttirbue[3], tinfo.tID.ToString());
                        terminalOption.SetAttribute(npTerminalAttirbue[4], tinfo.tType.ToString());
                        terminalOption.SetAttribute(npTerminalAttirbue[5], tinfo.ExtType.ToString());
                        terminalOption.SetAttribute(npTerminalAttirbue[6], tinfo.ZoneSelStatuse.ToString());

                        task.AppendChild(terminalOption);
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            //保存修改
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }

        /// <summary>
        /// 删除终端信息
        /// </summary>
        /// <param name="tid">指定Id</param>
        /// <param name="grpoffset">分组偏移</param>
        public static void SubbTerminalGrpSubNode(string tid, int grpoffset)
        {
            // Finds the group at zero-based position grpoffset among group elements and removes
            // its first terminal whose EqtId attribute equals tid as a string. If that group has
            // no such terminal, later groups are not searched, because i has already moved past
            // grpoffset. The file is saved in every case.
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点
            int i = 0;
            bool bfind = false;
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == tGrpCfgName)
                {
                    //根据Offset位置找到分组
                    if (i == grpoffset)
                    {
                        // A foreach over an XmlElement enumerates its child nodes. The removal is
                        // followed at once by break, so enumeration does not continue over the
                        // changed list.
                        foreach(var tlist in task)
                        {
                            var ts = tlist as XmlElement;
                            if(ts.GetAttribute(npTerminalAttirbue[3]) == tid)
                            {
                                task.RemoveChild(ts);
                                bfind = true;
                                break;
                            }
                        }
                    }
                    i++;
                }
                if(bfind)
                {
                    break;
                }
            }

            //保存修改
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }

        /// <summary>
        /// 分组终端属性修改函数
        /// </summary>
        /// <param name="info">判断是否是父节点还是字节</param>
        /// <param name="newValue">新值</param>
        /// <param name="offset">要修改的终端属性索引</param>
        public static void ModifyAttribute(CSelParentOrSubNode info, string newValue, int offset)
        {
            ///////////////////////////////////////////////////////////////////////////
            //首先判断是父节点还是子节点
            XmlOperation.FileDetAndCreate(XmlOperation.usrCfgRootPath);
            // info.pPos picks the group by its zero-based position among group elements. With
            // pFlag the group's Name is replaced. Otherwise, with subFlag, the terminal at
            // zero-based position subPos gets attribute npTerminalAttirbue[offset], so offset must
            // be 0–6 (e.g. 1 for IP, 6 for SelZone). pFlag is tested first, so subFlag is ignored
            // when both are set.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.usrCfgRootPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点
            int i = 0;
            bool bfind = false;
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == tGrpCfgName)//检测根节点下符合条件的所有子节点
                {
                    //根据Offset位置找到分组
                    if (i == info.pPos)
                    {
                        if (info.pFlag)//修改父节点
                        {
                            task.SetAttribute("Name", newValue);
                            bfind = true;
                            break;
                        }
                        else if (info.subFlag)//修改子节点
                        {
                            int j = 0;
                            foreach(var sublist in task)
                            {
                                if(info.subPos == j)
                                {
                                    var s = sublist as XmlElement;
                                    s.SetAttribute(npTerminalAttirbue[offset], newValue);
                                    bfind = true;
                                    break;
                                }
                                j++;
                            }
                            if(bfind)
                            {
                                break;
                            }
                        }
                        else//没有找到控制节点，退出
                        {
                            // Neither flag is set, so the method returns before Save and nothing
                            // is written.
                            return;
                        }
                    }
                    else 
                    {
                        // i advances only on groups that do not match pPos. If the matched group
                        // has fewer than subPos+1 terminals, the next group also compares equal to
                        // pPos and is searched with the same subPos.
                        i++;
                    }
                }
                if (bfind)
                {
                    break;
                }
            }

            //保存终端配置信息节点
            xmlDoc.Save(XmlOperation.usrCfgRootPath);
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        //系统显示操作配置OperationCfg.xml
        //////////////////////////////////////////////////////////////////////////
        #region ================================================ 系统显示操作配置 operationCfg XML文件 =================================================

        public static void AddTerminalSelWindOperCfgNode()
        {
            // Unlike most writers here, this loads operationCfgpath without FileDetAndCreate, so
            // the file must already exist. It appends a TerminalWindSelMode element with Mode
            // "Extended" unconditionally. Calling it twice leaves two such elements;
            // GetTerminalSelWindOperCfgNode reads the first of them and
            // MdfTerminalSelWindOperCfgNode updates both.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(operationCfgpath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            //二级节点，展示模式
            XmlElement rootNode = xmlDoc.CreateElement(terminalWindSelModeStr);
            rootNode.SetAttribute("Mode", "Extended");

            node.AppendChild(rootNode);

            //保存新添加的根节点
            xmlDoc.Save(operationCfgpath);
        }

        /// <summary>
        /// Puts the Mode attribute of the first root child named key into newvalue. When no such
        /// child exists, newvalue keeps its incoming value. A matching element without Mode yields
        /// an empty string.
        /// </summary>
        public static void GetTerminalSelWindOperCfgNode(string key, ref string newvalue)
        {
            FileDetAndCreate(operationCfgpath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(operationCfgpath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = node.ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in node)
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == key)
                {
                    newvalue = msg.GetAttribute("Mode");
                    break;
                }
            }
        }

        /// <summary>
        /// 修改模式应用
        /// </summary>
        /// <param name="key">节点名称</param>
        /// <param name="newvalue">新模式</param>
        public static void MdfTerminalSelWindOperCfgNode(string key, string newvalue)
        {
            // There is no break, so every child named key gets the new Mode. When none exists
            // nothing is added, and the file is still saved.
            FileDetAndCreate(operationCfgpath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(operationCfgpath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = node.ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in node)
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == key)
                {
                    msg.SetAttribute("Mode",newvalue);
                }
            }

            xmlDoc.Save(operationCfgpath);
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        //系统定时工作配置文件：timingTaskCfg.xml
        //
        /*
         * <TimingTaskCfg>                   根节点
         *   <TimingTask>                    定时任务1简称
         *      <Program/>                   定时任务1播放节目
         *      <Program/>        
         *   <TimingTask>                    定时任务1简称
         *      <Program/>                   定时任务1播放节目
         *      <Program/>    
         * </TimingTaskCfg>                       
        */
        //////////////////////////////////////////////////////////////////////////

        #region================================================= 定时播放任务TimingTaskCfg.xml配置文件 =================================================

        /// <summary>
        /// 获取定时任务个数
        /// </summary>
        /// <returns>任务个数，文件不存在时返回-1</returns>
        public static int GetTimingTaskCtn()
        {
            // Same contract as GetSpecifyNodeCtn, but for TimingTask elements in
            // timingTaskCfgPath. It returns -1 when the file had to be created, otherwise the
            // count, which is the size GetTimingTaskContext needs its collection to have.
            int res = -1;

            if(FileDetAndCreate(timingTaskCfgPath))
            {
                res = 0;
                XmlDocument dc = new XmlDocument();
                dc.Load(timingTaskCfgPath);

                XmlNodeList TimingTask = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

                foreach (var nodelist in TimingTask)
                {
                    var task = nodelist as XmlElement;

                    if (task.Name == "TimingTask")
                    {
                        res++;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// 任务信息初始化时，读取所有任务类型
        /// </summary>
        /// <param name="ttask">定时播放任务Param</param>
        public static void GetTimingTaskContext(ref ObservableCollection<CUserTimingTask> ttask)
        {
            // Fills ttask[p] from the p-th TimingTask, so ttask must already be sized to
            // GetTimingTaskCtn(). Each Program becomes a CUserTimingContext appended to
            // TimingTask, and its tunes and terminals are then attached through TimingTask[t],
            // with t counting from 0. TimingTask therefore has to be empty on entry; otherwise the
            // lists attach to entries that were already there.
            if(!FileDetAndCreate(XmlOperation.timingTaskCfgPath))
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            int p = 0;

            /*加载Xml配置，并字符串解析到Param结构体*/
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == "TimingTask")
                {
                    ttask[p].TaskId = int.Parse(task.GetAttribute("ID"));
                    ttask[p].TaskName = task.GetAttribute("Name");
                    // Status holds "0" or "1" as written by AddTimingTask and
                    // MdfTimingTaskActiveState. int.Parse throws if it is missing.
                    ttask[p].TaskStatus = int.Parse(task.GetAttribute("Status"));

                    var nodechlist = task.ChildNodes;
                    int t = 0;
                    foreach (var nodechildlist in nodechlist)
                    {
                        var node = nodechildlist as XmlElement;
                        // Every child of a TimingTask is treated as a Program, and all attributes
                        // below are parsed. A missing attribute therefore throws and stops the
                        // load at that program.
                        CUserTimingContext project = new CUserTimingContext();
                        // The indexes follow npTPAttirbue. Entries 15–18 and 25 are neither read
                        // here nor written by AddTimingProgram. WeekSel must fit a byte, and
                        // enable_rec_flag is true for any value above 0.
                        project.ProgramName = node.GetAttribute(npTPAttirbue[0]);
                        project.StrStartupTime = node.GetAttribute(npTPAttirbue[1]);
                        project.StrStopTime = node.GetAttribute(npTPAttirbue[2]);
                        project.SIndex = int.Parse(node.GetAttribute(npTPAttirbue[3]));
                        project.FilePosition = int.Parse(node.GetAttribute(npTPAttirbue[4]));
                        project.TIpAdr = IPAddress.Parse(node.GetAttribute(npTPAttirbue[5]));
                        project.TPort = int.Parse(node.GetAttribute(npTPAttirbue[6]));
                        project.SourceDevDscIndex = int.Parse(node.GetAttribute(npTPAttirbue[7]));
                        project.ExeMode = int.Parse(node.GetAttribute(npTPAttirbue[8]));
                        project.WeekSel = byte.Parse(node.GetAttribute(npTPAttirbue[9]));
                        project.PlayMode = int.Parse(node.GetAttribute(npTPAttirbue[10]));
                        project.GrpIP = IPAddress.Parse(node.GetAttribute(npTPAttirbue[11]));
                        project.GrpPort = int.Parse(node.GetAttribute(npTPAttirbue[12]));
                        project.AudioPri = int.Parse(node.GetAttribute(npTPAttirbue[13]));
                        project.Vol = int.Parse(node.GetAttribute(npTPAttirbue[14]));
                        project.RunningFlag = int.Parse(node.GetAttribute(npTPAttirbue[19]));
                        project.StopTimeFlag = int.Parse(node.GetAttribute(npTPAttirbue[20]));
                        project.fmt.samplePreSec = int.Parse(node.GetAttribute(npTPAttirbue[21]));
                        project.fmt.bitSampleDeep = int.Parse(node.GetAttribute(npTPAttirbue[22]));
                        project.fmt.sampleChannel = int.Parse(node.GetAttribute(npTPAttirbue[23]));
                        project.fmt.samplePktLen = int.Parse(node.GetAttribute(npTPAttirbue[24]));
                        project.fmt.enable_rec_flag = int.Parse(node.GetAttribute(npTPAttirbue[26])) > 0 ? true:false;

                        ttask[p].TimingTask.Add(project);

                        var nodechlist2 = node.ChildNodes;/*罗列每一个节点返回结果*/

                        foreach (var twonode in nodechlist2)
                        {
                            var nextnode = twonode as XmlElement;

                            var n3 = nextnode.ChildNodes;
                            // Each list is recognized by its name. Every child of TuneList is
                            // taken as a tune by its Name attribute, and every child of
                            // TerminalList as a terminal whatever its element name. So both the
                            // items AddTimingProgram writes and the Terminal items
                            // MdfTimingProgramAttributeTerminal writes are read back.
                            if (nextnode.Name == "TuneList")
                            {
                                foreach (var subnode in n3)
                                {
                                    var sub = subnode as XmlElement;
                                    CAudioFileInfo audio = new CAudioFileInfo();
                                    audio.Name = sub.GetAttribute("Name");
                                    
                                    ttask[p].TimingTask[t].PlaySongList.Add(audio);
                                }
                            }
                            else if (nextnode.Name == "TerminalList")
                            {
                                foreach (var subnode in n3)
                                {
                                    var sub = subnode as XmlElement;
                                    CGrpEqtInfo tminfo = new CGrpEqtInfo();
                                    tminfo.tName = sub.GetAttribute(npTerminalAttirbue[0]);
                                    // IPAddress.Parse and int.Parse throw on malformed values, and
                                    // the exception is not caught here, so one bad terminal stops
                                    // the whole load.
                                    tminfo.tIP = IPAddress.Parse(sub.GetAttribute(npTerminalAttirbue[1]));
                                    tminfo.tPort = int.Parse(sub.GetAttribute(npTerminalAttirbue[2]));
                                    tminfo.tID = int.Parse(sub.GetAttribute(npTerminalAttirbue[3]));
                                    tminfo.tType = int.Parse(sub.GetAttribute(npTerminalAttirbue[4]));
                                    tminfo.ExtType = int.Parse(sub.GetAttribute(npTerminalAttirbue[5]));
                                    tminfo.ZoneSelStatuse = byte.Parse(sub.GetAttribute(npTerminalAttirbue[6]));
                                    ttask[p].TimingTask[t].OutTerminalList.Add(tminfo);
                                }
                            }
                        }
                        t++;
                    }
                    ++p;
                }
            }

        }

        /// <summary>
        /// 添加定时播放
        /// </summary>
        /// <param name="name">任务简称</param>
        /// <param name="id">任务ID</param>
        public static void AddTimingTask(string name, int id)
        {
            // Non-positive IDs are rejected before the file is touched. A new task has Status "0"
            // and no Program children. The ID is not checked for uniqueness, and the ID-based
            // methods below act on the first match.
            if(id <= 0)
            {
                return;
            }

            XmlOperation.FileDetAndCreate(XmlOperation.timingTaskCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlElement rootNode = xmlDoc.CreateElement("TimingTask");//任务根节点以TimingTask标记
            rootNode.SetAttribute("ID", id.ToString());
            rootNode.SetAttribute("Name", name);
            rootNode.SetAttribute("Status", "0");//“0”“1”    

            node.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
        }

        /// <summary>
        /// 修改任务
        /// </summary>
        /// <param name="newvalue">0，停用 1启用</param>
        /// <param name="taskid">要修改的任务ID</param>
        public static void MdfTimingTaskActiveState(int newvalue, int taskid)
        {
            // The file is saved only when a task with this ID exists, and the loop ends at the
            // first match. Any root child carrying this ID matches, whatever its element name.
            if(taskid <= 0)
            {
                return;
            }
            FileDetAndCreate(XmlOperation.timingTaskCfgPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的节点
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.GetAttribute("ID") == taskid.ToString())
                {
                    xroot.SetAttribute("Status", newvalue.ToString());
                    xmlDoc.Save(XmlOperation.timingTaskCfgPath);
                    break;//找到最靠近顶部的根节点
                }
            }
        }

        /// <summary>
        /// 删除定时任务
        /// </summary>
        /// <param name="id">要删除的任务ID</param>
        public static void SubbTimingTask(int id)
        {
            // Removes the whole TimingTask element, all its Program children included, for the
            // first root child whose ID matches. With no match the file is saved unchanged.
            if(id <= 0)
            {
                return;
            }

            FileDetAndCreate(XmlOperation.timingTaskCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlElement root = xmlDoc.DocumentElement;//获取根节点

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = id.ToString();
            ///////////////////////////////////////////////////////////////////////////
            //找到需要删除的节点，移除
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.GetAttribute("ID") == strid)
                {
                    root.RemoveChild(xroot);
                    break;//找到最靠近顶部的根节点
                }
            }

            //保存修改
            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
        }

        /// <summary>
        /// 添加节目
        /// </summary>
        /// <param name="pcontex">节目信息</param>
        /// <param name="taskid">节目所属的任务ID</param>
        public static void AddTimingProgram(CUserTimingContext pcontex, int taskid)
        {
            // Appends one Program to the first task whose ID matches taskid. When none matches,
            // the document is saved unchanged. taskid is not range-checked, so 0 simply finds
            // nothing unless some element carries ID "0".
            XmlOperation.FileDetAndCreate(XmlOperation.timingTaskCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            string strid = taskid.ToString();

            ///////////////////////////////////////////////////////////////////////////
            foreach (var point in nodelist)
            {
                XmlElement root = point as XmlElement;
                if (root.GetAttribute("ID") == strid)
                {
                    XmlElement comOption = xmlDoc.CreateElement("Program");

                    // Attribute positions mirror GetTimingTaskContext, which reads them back one
                    // for one. TIpAdr and GrpIP must be non-null, or ToString throws before
                    // anything is saved.
                    comOption.SetAttribute(npTPAttirbue[0], pcontex.ProgramName);
                    comOption.SetAttribute(npTPAttirbue[1], pcontex.StrStartupTime);
                    comOption.SetAttribute(npTPAttirbue[2], pcontex.StrStopTime);
                    comOption.SetAttribute(npTPAttirbue[3], pcontex.SIndex.ToString());
                    comOption.SetAttribute(npTPAttirbue[4], pcontex.FilePosition.ToString());
                    comOption.SetAttribute(npTPAttirbue[5], pcontex.TIpAdr.ToString());
                    comOption.SetAttribute(npTPAttirbue[6], pcontex.TPort.ToString());
                    comOption.SetAttribute(npTPAttirbue[7], pcontex.SourceDevDscIndex.ToString());
                    comOption.SetAttribute(npTPAttirbue[8], pcontex.ExeMode.ToString());
                    comOption.SetAttribute(npTPAttirbue[9], pcontex.WeekSel.ToString());
                    comOption.SetAttribute(npTPAttirbue[10], pcontex.PlayMode.ToString());
                    comOption.SetAttribute(npTPAttirbue[11], pcontex.GrpIP.ToString());
                    comOption.SetAttribute(npTPAttirbue[12], pcontex.GrpPort.ToString());
                    comOption.SetAttribute(npTPAttirbue[13], pcontex.AudioPri.ToString());
                    comOption.SetAttribute(npTPAttirbue[14], pcontex.Vol.ToString());
                    comOption.SetAttribute(npTPAttirbue[19], pcontex.RunningFlag.ToString());
                    comOption.SetAttribute(npTPAttirbue[20], pcontex.StopTimeFlag.ToString());
                    comOption.SetAttribute(npTPAttirbue[21], pcontex.fmt.samplePreSec.ToString());
                    comOption.SetAttribute(npTPAttirbue[22], pcontex.fmt.bitSampleDeep.ToString());
                    comOption.SetAttribute(npTPAttirbue[23], pcontex.fmt.sampleChannel.ToString());
                    comOption.SetAttribute(npTPAttirbue[24], pcontex.fmt.samplePktLen.ToString());
                    // Stored as "1" or "0"; the reader treats any value above 0 as enabled.
                    comOption.SetAttribute(npTPAttirbue[26], pcontex.fmt.enable_rec_flag?"1":"0");

                    var SongListNode = xmlDoc.CreateElement("TuneList");
                    
                    // PlaySongList order is kept. An empty list still produces an empty TuneList,
                    // so the program always has both list elements.
                    for(int i = 0;i < pcontex.PlaySongList.Count;i++)
                    {
                        var ssNode = xmlDoc.CreateElement("TuneName");
                        ssNode.SetAttribute("Name", pcontex.PlaySongList[i].Name);
                        
                        SongListNode.AppendChild(ssNode);
                    }

                    comOption.AppendChild(SongListNode);

                    var TerminalListNode = xmlDoc.CreateElement("TerminalList");

                    for(int i2 = 0;i2 < pcontex.OutTerminalList.Count;i2++)
                    {
                        // Each terminal item is created with the element name "TerminalList".
                        // GetTimingTaskContext reads TerminalList children without checking their
                        // names, so these items load back as terminals.
                        var DevDevice = xmlDoc.CreateElement("TerminalList");

                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[0], pcontex.OutTerminalList[i2].tName);
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[1], pcontex.OutTerminalList[i2].tIP.ToString());
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[2], pcontex.OutTerminalList[i2].tPort.ToString());
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[3], pcontex.OutTerminalList[i2].tID.ToString());
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[4], pcontex.OutTerminalList[i2].tType.ToString());
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[5], pcontex.OutTerminalList[i2].ExtType.ToString());
                        DevDevice.SetAttribute(XmlOperation.npTerminalAttirbue[6], pcontex.OutTerminalList[i2].ZoneSelStatuse.ToString());

                        TerminalListNode.AppendChild(DevDevice);
                    }
                    comOption.AppendChild(TerminalListNode);

                    // Programs are appended, so a program's position within its task, used as
                    // programpos by the editors below, is its creation order. That position shifts
                    // when RemoveTimingProgramAttribute deletes an earlier program.
                    root.AppendChild(comOption);
                    break;
                }
            }

            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
        }


        /// <summary>
        /// 修改影片属性
        /// </summary>
        /// <param name="outTerminalList">影片终端列表</param>
        /// <param name="tskid">工作ID</param>
        /// <param name="programpos">影片位置</param>
        public static void MdfTimingProgramAttributeTerminal(ObservableCollection<CGrpEqtInfo> outTerminalList, int tskid, int programpos)
        {
            // Finds the task by ID and then the program by zero-based position among all children
            // of that task, and replaces its TerminalList content with Terminal elements built
            // from outTerminalList. Save and return happen only after the rewrite; if no task,
            // program or TerminalList is found, nothing is written.
            FileDetAndCreate(XmlOperation.timingTaskCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点


            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的ProgramCfg节点
            foreach (var point in nodelist)
            {
                XmlElement root = point as XmlElement;
                if (root.GetAttribute("ID") == tskid.ToString())
                {
                    var rootsubelist = root.ChildNodes;
                    int offset = 0;
                    foreach (var nodelist2 in rootsubelist)
                    {
                        // offset stops advancing once it reaches programpos. So if the chosen
                        // program has no TerminalList, the following programs are examined as
                        // well, and the first one with a TerminalList gets rewritten.
                        if (offset != programpos)
                        {
                            offset++;
                            continue;
                        }
                        var rootsub = nodelist2 as XmlElement;
                        XmlNodeList rootlist = rootsub.ChildNodes;//遍历子元素

                        foreach (var tmpCh in rootlist)
                        {
                            XmlElement rC = tmpCh as XmlElement;

                            XmlNodeList CChlist = rC.ChildNodes;//遍历子元素
                            if (rC.Name != "TerminalList")
                            {
                                continue;
                            }
                            /********************重新添加终端列表节点内容********************/
                            rC.RemoveAll();
                            // The old children were dropped by RemoveAll just above. The list is
                            // rebuilt in outTerminalList order, and an empty collection leaves
                            // TerminalList empty.
                            foreach(var oVal in outTerminalList)
                            {
                                XmlElement terminalOption = xmlDoc.CreateElement("Terminal");
                                terminalOption.SetAttribute(npTerminalAttirbue[0], oVal.tName);
                                terminalOption.SetAttribute(npTerminalAttirbue[1], oVal.tIP.ToString());
                                terminalOption.SetAttribute(npTerminalAttirbue[2], oVal.tPort.ToString());
                                terminalOption.SetAttribute(npTerminalAttirbue[3], oVal.tID.ToString());
                                terminalOption.SetAttribute(npTerminalAttirbue[4], oVal.tType.ToString());
                                terminalOption.SetAttribute(npTerminalAttirbue[5], oVal.ExtType.ToString());
                                terminalOption.SetAttribute(npTerminalAttirbue[6], oVal.ZoneSelStatuse.ToString());
                                rC.AppendChild(terminalOption);
                            }
                            //保存修改
                            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 修改音频列表
        /// </summary>
        /// <param name="tunlist">音频列表listfile名称</param>
        /// <param name="tskid">节目ID</param>
        /// <param name="programpos">影片位置</param>
        public static void MdfTimingProgramAttributeTune(ObservableCollection<CAudioFileInfo> tunlist, int tskid, int programpos)
        {
            // Same lookup as MdfTimingProgramAttributeTerminal, but it rewrites the TuneList.
            // Items are written as "Tune" elements, which GetTimingTaskContext reads by their Name
            // attribute regardless of element name.
            FileDetAndCreate(timingTaskCfgPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(timingTaskCfgPath);

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点


            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改的ProgramCfg节点
            foreach (var point in nodelist)
            {
                XmlElement root = point as XmlElement;
                if (root.GetAttribute("ID") == tskid.ToString())
                {
                    var rootsubelist = root.ChildNodes;
                    int offset = 0;
                    foreach (var nodelist2 in rootsubelist)
                    {
                        if (offset != programpos)
                        {
                            offset++;
                            continue;
                        }
                        var rootsub = nodelist2 as XmlElement;
                        XmlNodeList rootlist = rootsub.ChildNodes;//遍历子元素

                        foreach (var tmpCh in rootlist)
                        {
                            XmlElement rC = tmpCh as XmlElement;

                            XmlNodeList CChlist = rC.ChildNodes;//遍历子元素
                            if (rC.Name != "TuneList")
                            {
                                continue;
                            }
                            /********************重新添加音频列表节点内容********************/
                            rC.RemoveAll();
                            foreach (var oVal in tunlist)
                            {
                                XmlElement terminalOption = xmlDoc.CreateElement("Tune");
                                terminalOption.SetAttribute("Name", oVal.Name);
                                rC.AppendChild(terminalOption);
                            }
                            //保存修改
                            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除节目
        /// </summary>
        /// <param name="programName">待删除的节目名称</param>
        /// <param name="taskpos">所属任务位置</param>
        public static void RemoveTimingProgramAttribute(string programName, int taskpos)
        {
            // taskpos is the zero-based position among TimingTask elements. Inside that task, the
            // first child whose Name attribute equals programName is removed, so with duplicate
            // program names only the first goes. The method returns early without saving when the
            // file had to be created.
            if(!FileDetAndCreate(timingTaskCfgPath))
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(timingTaskCfgPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点
            int i = 0;
            bool bfind = false;
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == "TimingTask")
                {
                    //根据位置找到所属任务
                    if (i == taskpos)
                    {
                        //从Task节点下找到指定的Program节点
                        foreach(var tnd in task.ChildNodes)
                        {
                            var subnode = tnd as XmlElement;
                            if(subnode.GetAttribute("Name") == programName)
                            {
                                task.RemoveChild(subnode);
                                bfind = true;
                                break;
                            }
                        }

                        if(bfind)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // i advances only for tasks before taskpos. When the chosen task has no
                        // program of that name, later TimingTask elements also compare equal to
                        // taskpos and are searched in turn.
                        i++;
                    }
                }
                if(bfind)
                {
                    break;
                }
            }
            //保存
            xmlDoc.Save(timingTaskCfgPath);
        }

        /// <summary>
        /// 修改影片属性
        /// </summary>
        /// <param name="attributeStr">属性名称</param>
        /// <param name="newValue">新属性值</param>
        /// <param name="tskpos">工作位置</param>
        /// <param name="programpos">影片位置</param>
        public static void MdfTimingProgramAttribute(string attributeStr, string newValue, int tskpos, int programpos)
        {
            // Sets one attribute on the program at position programpos inside the task at position
            // tskpos, both zero-based and counted as in RemoveTimingProgramAttribute. Only names
            // from npTPAttirbue at the indexes GetTimingTaskContext parses are read back; any
            // other name is stored but ignored on load.
            if(!FileDetAndCreate(XmlOperation.timingTaskCfgPath))
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList TimingTask = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点
            int i = 0;
            bool bfind = false;
            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == "TimingTask")
                {
                    //根据位置找到所属任务
                    if (i == tskpos)
                    {
                        //从Task节点下找到指定的Program节点
                        var nodechlist = task.ChildNodes;
                        int pos = 0;
                        foreach(var tnd in nodechlist)
                        {
                            // Children before programpos are skipped. If the task has fewer
                            // children, bfind stays false, and since i did not advance, later
                            // tasks are tried with the same programpos.
                            if(pos != programpos)
                            {
                                ++pos;
                                continue;
                            }
                            var subnode = tnd as XmlElement;

                            subnode.SetAttribute(attributeStr, newValue);
                            bfind = true;
                            break;
                        }

                        if (bfind)
                        {
                            break;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                if (bfind)
                {
                    break;
                }
            }
            //保存
            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
        }

        /// <summary>
        /// 修改任务名称
        /// </summary>
        /// <param name="oldName">原始名称</param>
        /// <param name="newName">新名称</param>
        public static void MdfTimingTimingTaskName(string oldName, string newName)
        {
            // Renames the first root child whose Name attribute equals oldName. The other methods
            // identify tasks by ID or position, and neither changes here. With no match the file
            // is saved as it was.
            if (!FileDetAndCreate(XmlOperation.timingTaskCfgPath))
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.timingTaskCfgPath);

            XmlNodeList nodelist = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            ///////////////////////////////////////////////////////////////////////////
            //找到需要修改名称的任务节点
            foreach (var point in nodelist)
            {
                XmlElement root = point as XmlElement;
                if(root.GetAttribute("Name") == oldName)
                {
                    root.SetAttribute("Name", newName);
                    break;
                }
            }

            //保存
            xmlDoc.Save(XmlOperation.timingTaskCfgPath);
        }
        #endregion
        //////////////////////////////////////////////////////////////////////////
        //触发量设置TrgCfgInfo.xml配置文件：xml文件节点包含四部分内容解析
        /*
        /// <TrgInfo mac="192.168.29.6">
        ///   <TrgAttribute Nu="1"> 
        ///   <tuneList>
        ///     <Tune Name="XXX">
        ///    </tuneList> 
        ///    <terminalList> 
        ///     <Terminal Name="广播一" IP="203.0.113.1" Port="2007" EqtId="10" EqtType="8" tExType="1" SelZone="0"/> 
        ///   </terminalList> 
        ///  </TrgAttribute> 
        /// </TrgInfo>            
        */
        //////////////////////////////////////////////////////////////////////////

        #region================================================= 触发点配置TrgCfgInfo.xml配置文件 =================================================

        /// <summary>
        /// 查找指定mac的终端是否已有触发点配置
        /// </summary>
        /// <param name="mac">终端mac</param>
        /// <returns>true已存在</returns>
        private static bool SeachEqt(string mac)
        {
            // True when any root child of the trigger file carries a mac attribute equal to mac,
            // using an exact, case-sensitive string compare. When the file had to be created,
            // false is returned and the file now holds only an empty root.
            if(!XmlOperation.FileDetAndCreate(usrTrgCfgRootPath))
            {
                return false;
            }
            
            XmlDocument dc = new XmlDocument();
            dc.Load(usrTrgCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strTrgCfg[1]) == mac)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 添加触发量属性及终端信息
        /// </summary>
        /// <param name="xmlDoc">xml文件</param>
        /// <param name="trgAttribute">触发量节点</param>
        /// <param name="songlist">音频列表</param>
        /// <param name="terminallist">终端列表</param>
        private static void AddTuneAndTerminalServerFn(XmlDocument xmlDoc, XmlElement trgAttribute, ObservableCollection<CAudioFileInfo> songlist, ObservableCollection<CGrpEqtInfo> terminallist)
        {
            // Builds the two lists under a TrgAttribute or FnAttribute element: first a tuneList
            // of tuneName items, then a terminalList of terminalName items. The element names come
            // from strTrgCfg, whose entries 3–6 are the same strings as strFnKeyCfg 3–6, so the
            // FnKey readers and editors match them too. songlist must not be null.
            XmlElement networkInterface = xmlDoc.CreateElement(strTrgCfg[3]);//Tune

            for (int n = 0; n < songlist.Count; n++)
            {
                XmlElement trgItem = xmlDoc.CreateElement(strTrgCfg[5]);
                trgItem.SetAttribute("Name", songlist[n].Name);
                networkInterface.AppendChild(trgItem);
            }

            trgAttribute.AppendChild(networkInterface);

            XmlElement networkInterface_ = xmlDoc.CreateElement(strTrgCfg[4]);
            //////////////////////////////////////////////////////////////////////////
            //添加终端
            if (terminallist == null)
            {
                trgAttribute.AppendChild(networkInterface_);
                return;
            }
            // A null terminallist returns early after appending an empty terminalList, so both
            // lists always exist. Otherwise terminal attributes follow npTerminalAttirbue order,
            // matching what GetSpecifyTrgInfo and FnKeyGetSpecifyFNInfo parse.
            for (int n = 0; n < terminallist.Count; n++)
            {
                XmlElement trgItem = xmlDoc.CreateElement(strTrgCfg[6]);

                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[0], terminallist[n].tName);
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[1], terminallist[n].tIP.ToString());
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[2], terminallist[n].tPort.ToString());
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[3], terminallist[n].tID.ToString());
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[4], terminallist[n].tType.ToString());
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[5], terminallist[n].ExtType.ToString());
                trgItem.SetAttribute(XmlOperation.npTerminalAttirbue[6], terminallist[n].ZoneSelStatuse.ToString());
                networkInterface_.AppendChild(trgItem);
            }

            trgAttribute.AppendChild(networkInterface_);
        }

        /// <summary>
        /// Looks under the first element whose mac matches for a TrgAttribute whose TrgNu attribute
        /// equals strTrgNo as a string, so "01" does not match "1". Returns whether such an entry
        /// exists. With deleteFlag, the first such entry is removed and the file saved; in every
        /// other case the file is not written.
        /// </summary>
        public static bool SeachSpecifyTrgPoint(string mac, string strTrgNo, bool deleteFlag)
        {
            bool res = false;
            if(!FileDetAndCreate(usrTrgCfgRootPath))
            {
                return res;
            }

            XmlDocument dc = new XmlDocument();
            dc.Load(usrTrgCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strTrgCfg[1]) == mac)
                {
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;
                        if (Child1.GetAttribute(strTrgCfg[2]) == strTrgNo)
                        {
                            res = true;
                            if (deleteFlag)
                            {
                                Child.RemoveChild(Child1);
                               
                            }
                            break;
                        }

                    }
                    // Only the first element with this mac is examined; a second element for the
                    // same mac is never reached.
                    break;
                }
            }

            if(deleteFlag & res)
            {
                 dc.Save(usrTrgCfgRootPath);
            }
            return res;
        }
        /// <summary>
        /// 添加节点TrgAttribute，一个终端XMLEqt下包含多个TrgAttributeCfg节点
        /// </summary>
        /// <param name="mac">终端Mac地址</param>
        /// <param name="strTrgNo">触发点序号</param>
        /// <param name="songlist">触发节目列表</param>
        /// <param name="terminallist">触发终端列表</param>
        /// <param name="autoDetFlag">自动检测标志</param>
        private static void AddTrgNodeAutoDet(string mac, string strTrgNo, ObservableCollection<CAudioFileInfo> songlist, ObservableCollection<CGrpEqtInfo> terminallist, bool autoDetFlag)
        {
            /*查找TrgCfgInfo.xml文件中mac相关信息*/
            bool bFind = false;
            // With autoDetFlag false, no search is made and a new TrgInfo element is always
            // appended for mac, even if one exists. With true, an existing mac element receives
            // the new TrgAttribute instead. dc.Load runs without FileDetAndCreate on the false
            // path, so the file must already exist when the flag is false.
            if(autoDetFlag)
            {
                bFind = SeachEqt(mac);
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(usrTrgCfgRootPath);

            //如果未发现相关信息，则新创建一个节点
            if (bFind == false)
            {
                // A new mac element is built as TrgInfo(mac) holding one TrgAttribute(TrgNu) with
                // its tune and terminal lists, then appended to the root.
                XmlNode node_ = dc.SelectSingleNode(usrCfgRoot);
                XmlElement xmleqt = dc.CreateElement(strTrgCfg[0]);
                xmleqt.SetAttribute(strTrgCfg[1], mac);//输入MAC地址

                {//根据触发量序号新建一个触发量
                    XmlElement trgAttribute = dc.CreateElement(strTrgCfg[7]);

                    trgAttribute.SetAttribute(strTrgCfg[2], strTrgNo);
                    AddTuneAndTerminalServerFn(dc, trgAttribute, songlist,terminallist);

                    xmleqt.AppendChild(trgAttribute);   
                }
                node_.AppendChild(xmleqt);
            }
            else//如果已经发现相应信息
            {
                //根据触发量序号新建一个触发量
                SeachSpecifyTrgPoint(mac, strTrgNo, true);

                // The SeachSpecifyTrgPoint call just above loads, edits and saves the file through
                // its own XmlDocument. dc was loaded before that call, and dc is what this method
                // edits and saves at the end.
                XmlElement root = dc.DocumentElement;//获取根节点
                XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

                foreach (var nodel in nodelist)
                {
                    XmlElement Child = (XmlElement)nodel;
                    
                    // The new TrgAttribute is appended to the first element with this mac, after
                    // any entries it already holds.
                    if (Child.GetAttribute(strTrgCfg[1])  == mac)
                    {
                        XmlElement trgAttribute = dc.CreateElement(strTrgCfg[7]);

                        trgAttribute.SetAttribute(strTrgCfg[2], strTrgNo);
                        AddTuneAndTerminalServerFn(dc, trgAttribute, songlist, terminallist);

                        Child.AppendChild(trgAttribute);
                        break;
                    }
                }
            }

            dc.Save(usrTrgCfgRootPath);
        }

        /// <summary>
        /// 获取触发点工作信息
        /// </summary>
        /// <param name="tN">触发点序号</param>
        /// <param name="tInfo">终端信息</param>
        public static void GetSpecifyTrgInfo(byte tN, ref CTerminalInfo tInfo)
        {
            // Reads trigger point tN of terminal tInfo.EqtMac into tInfo.trgCfg[tN - 1]. For
            // example, tN 3 fills trgCfg[2] from the TrgAttribute whose TrgNu is "3". tN 0 gives
            // index -1, which throws once a matching entry is found. Items are appended to the
            // existing TuneList and OutTerminalList, not put in their place.
            string strNu = tN.ToString();

            int trgNu = tN - 1;//触发点集合是从0开始的

            if(!FileDetAndCreate(usrTrgCfgRootPath))
            {
                return;
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(usrTrgCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strTrgCfg[1]) == tInfo.EqtMac)
                {
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;
                        // Every TrgAttribute with this number under the mac element is read, not
                        // only the first, so a repeated number adds its items a second time.
                        if (Child1.GetAttribute(strTrgCfg[2]) == strNu)
                        {
                            // Each child is a list element (tuneList or terminalList). Its items
                            // are dispatched by their own name: tuneName items become tunes, and
                            // anything else is parsed as a terminal.
                            foreach (var subn in Child1.ChildNodes)
                            {
                                var m = subn;
                                foreach(var who in ((XmlElement)m).ChildNodes)
                                {
                                    XmlElement sb = who as XmlElement;
                                    if (sb.Name == strTrgCfg[5])
                                    {
                                        CAudioFileInfo af = new CAudioFileInfo();
                                        af.Name = sb.GetAttribute("Name");
                                        tInfo.trgCfg[trgNu].TuneList.Add(af);
                                    }
                                    else
                                    {
                                        // The CGrpEqtInfo constructor takes EqtId first, then
                                        // Name, IP, Port, EqtType, tExType and SelZone. That is
                                        // why attribute index 3 is parsed before index 0.
                                        CGrpEqtInfo tr = new CGrpEqtInfo(int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[3])), sb.GetAttribute(XmlOperation.npTerminalAttirbue[0]),
                                                                                                                                    IPAddress.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[1])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[2])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[4])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[5])),
                                                                                                                                    byte.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[6])));
                                        tInfo.trgCfg[trgNu].OutTerminalList.Add(tr);
                                    }
                                   
                                }


                            }

                        }
                      
                    }
                    // Stops after the first mac match, so a second element for the same mac is
                    // never read.
                    break;

                }
            }
        }

        /// <summary>
        /// 修改终端触发点播放音频列表和终端
        /// </summary>
        /// <param name="mac">终端mac</param>
        /// <param name="trgNo">触发点序号</param>
        /// <param name="tunelist">新的歌曲文件列表</param>
        /// <param name="terminallist">新的终端文件列表</param>
        /// <param name="mdfType">修改音频列表0或者修改终端列表1</param>
        public static void MdfTrgTuneOrTerminalList(string mac, byte trgNo, ObservableCollection<CAudioFileInfo> tunelist, ObservableCollection<CGrpEqtInfo> terminallist, eXmlTrgMdfType mdfType)
        {
            // Rewrites one list of one trigger point and creates whatever is missing. If the file
            // had to be created, AddTrgNodeAutoDet first writes a mac element with both lists, and
            // the rewrite below then finds it. mdfType TYPE_TUNE_LIST rewrites the tune list from
            // tunelist; any other value rewrites the terminal list from terminallist, which then
            // must not be null.
            string strNu = trgNo.ToString();
            if(!FileDetAndCreate(usrTrgCfgRootPath))
            {
                AddTrgNodeAutoDet(mac, strNu, tunelist, terminallist, false);
            }

            //加载xml文件
            XmlDocument dc = new XmlDocument();
            dc.Load(usrTrgCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            bool bEqtMacFindFlag = true;
            foreach (var nodel in nodelist)
            {
                // pos first selects the list element name (3 tuneList, 4 terminalList) and is
                // later reused for the item name (5 tuneName, 6 terminalName). It is reset here
                // for every root child.
                int pos = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? 3 : 4;

                XmlElement Child = (XmlElement)nodel;

                //寻找特定的Mac节点
                if (Child.GetAttribute(strTrgCfg[1]) == mac)
                {
                    // bEqtMacFindFlag stays true only if no element for this mac was seen, and in
                    // that case the fallback after the loop creates one.
                    bEqtMacFindFlag = false;
                    bool bTrgNoNum = true;
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;

                        //寻找特定的触发量节点
                        if (Child1.GetAttribute(strTrgCfg[2]) == strNu)
                        {
                            // In this method bTrgNoNum starts true and is set true again on a
                            // match. So whenever the loops finish without returning, the block
                            // after them appends a new TrgAttribute with both lists.
                            bTrgNoNum = true;
                            // The loop variable is cast to XmlElement explicitly, so a non-element
                            // child here throws InvalidCastException.
                            foreach (XmlElement Ch in Child1.ChildNodes)//设置内容
                            {
                                if (Ch.Name == strTrgCfg[pos])
                                {
                                    /********************重新添加列表节点内容********************/
                                    Ch.RemoveAll();
                                    // Example: TYPE_TUNE_LIST with three tunes gives CtnNu 3 and
                                    // three tuneName items, while the terminal list is left
                                    // untouched.
                                    int CtnNu = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? tunelist.Count : terminallist.Count;
                                    pos = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? 5 : 6;
                                    for (int i = 0; i < CtnNu; i++)
                                    {
                                        XmlElement networkInterface = dc.CreateElement(strTrgCfg[pos]);

                                        if (mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST)
                                        {
                                            networkInterface.SetAttribute("Name", tunelist[i].Name);
                                            Ch.AppendChild(networkInterface);
                                        }
                                        else
                                        {

                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[0], terminallist[i].tName);
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[1], terminallist[i].tIP.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[2], terminallist[i].tPort.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[3], terminallist[i].tID.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[4], terminallist[i].tType.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[5], terminallist[i].ExtType.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[6], terminallist[i].ZoneSelStatuse.ToString());
                                            Ch.AppendChild(networkInterface);
                                        }
                                    }
                                    // Appending an existing child moves the rewritten list to the
                                    // end of its TrgAttribute. Readers dispatch items by name, so
                                    // list order does not matter. Returning right after the save
                                    // keeps the foreach from going on over the changed child list.
                                    Child1.AppendChild(Ch);

                                    dc.Save(usrTrgCfgRootPath);
                                    return;
                                }
                            }
                        }
                    }
                    if (bTrgNoNum)
                    {
                        //根据触发量序号新建一个触发量
                        XmlElement trgAttribute = dc.CreateElement(strTrgCfg[7]);

                        trgAttribute.SetAttribute(strTrgCfg[2], strNu);
                        AddTuneAndTerminalServerFn(dc, trgAttribute, tunelist, terminallist);

                        Child.AppendChild(trgAttribute);

                        dc.Save(usrTrgCfgRootPath);
                        return;
                    }
                }
            }
            // No element for this mac exists, so a new one is created holding both lists from the
            // arguments, not only the list selected by mdfType.
            if (bEqtMacFindFlag)
            {
                AddTrgNodeAutoDet(mac, strNu, tunelist, terminallist, false);
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        //智能面板功能
        //FnKeyCfg.xml文件是专用的面板配置文件，针对同一个终端存在多个面板的情况。
        //xml文件节点包含四部分内容解析
        /*
        /// <FnKeyInfo mac="192.168.29.6">
        ///   <FnAttribute Nu="1"> 
        ///   <tuneList>
        ///     <Tune Name="XXX">
        ///    </tuneList> 
        ///    <terminalList> 
        ///     <Terminal Name="广播一" IP="203.0.113.1" Port="2007" EqtId="10" EqtType="8" tExType="1" SelZone="0"/> 
        ///   </terminalList> 
        ///  </FnAttribute> 
        /// </FnKeyInfo>            
        */
        //////////////////////////////////////////////////////////////////////////
        #region================================================= 智能面板功能FnKeyCfg.xml配置文件 =================================================

        /// <summary>
        /// 列出指定终端的面板
        /// </summary>
        /// <param name="strMac">终端mac</param>
        /// <returns>面板个数</returns>
        public static int GetFnKeyCtn(string strMac)
        {
            // Returns the number of child nodes under the first FnKeyInfo element whose mac
            // matches, which is the count of FnAttribute entries written for that terminal. It
            // returns 0 when the mac is absent or the file was just created.
            int ctn = 0;
            if(!FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                return ctn;
            }
           
            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strFnKeyCfg[1]) == strMac)
                {
                    ctn = Child.ChildNodes.Count;
                    break;
                }
            }

            return ctn;
        }

        /// <summary>
        /// Same test as SeachEqt, on the FnKey file: true when any root child has this mac. A newly
        /// created file yields false.
        /// </summary>
        private static bool FnKeySeachEqt(string mac)
        {
            if (!XmlOperation.FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                return false;
            }

            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strFnKeyCfg[1]) == mac)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// FnKey counterpart of SeachSpecifyTrgPoint. It matches the FnKeyNu attribute against
        /// strFnNo as strings, examines only the first element with this mac, and with deleteFlag
        /// removes the match and saves.
        /// </summary>
        public static bool FnKeySeachSpecifyFnPoint(string mac, string strFnNo, bool deleteFlag)
        {
            bool res = false;
            if(!FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                return res;
            }

            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strFnKeyCfg[1]) == mac)
                {
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;
                        if (Child1.GetAttribute(strFnKeyCfg[2]) == strFnNo)
                        {
                            res = true;
                            if (deleteFlag)
                            {
                                Child.RemoveChild(Child1);
                               
                            }
                            break;
                        }

                    }
                    break;
                }
            }

            if(deleteFlag & res)
            {
                 dc.Save(usrFnKeyCfgRootPath);
            }
            return res;
        }

        /// <summary>
        /// 添加节点FnKeyAttribute一个终端XMLEqt下包含多个FnKeyAttributeCfg节点
        /// </summary>
        /// <param name="mac">终端Mac地址</param>
        /// <param name="strFnNo">智能面板序号</param>
        /// <param name="songlist">智能面板列表</param>
        /// <param name="terminallist">智能面板终端列表</param>
        /// <param name="autoDetFlag">自动检测标志</param>
        private static void FnKeyAddTrgNodeAutoDet(string mac, string strFnNo, ObservableCollection<CAudioFileInfo> songlist, ObservableCollection<CGrpEqtInfo> terminallist, bool autoDetFlag)
        {
            /*查找FnKeyCfgInfo.xml文件中mac相关信息*/
            bool bFind = false;
            // Same flow as AddTrgNodeAutoDet, on the FnKey file, building FnKeyInfo(mac) >
            // FnAttribute(FnKeyNu). The shared AddTuneAndTerminalServerFn writes the tune and
            // terminal lists.
            if(autoDetFlag)
            {
                bFind = FnKeySeachEqt(mac);
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);

            //如果未发现相关信息，则新创建一个节点
            if (bFind == false)
            {
                XmlNode node_ = dc.SelectSingleNode(usrCfgRoot);
                XmlElement xmleqt = dc.CreateElement(strFnKeyCfg[0]);
                xmleqt.SetAttribute(strFnKeyCfg[1], mac);//输入MAC地址

                {//根据智能面板序号新建一个智能面板配置
                    XmlElement trgAttribute = dc.CreateElement(strFnKeyCfg[7]);

                    trgAttribute.SetAttribute(strFnKeyCfg[2], strFnNo);
                    AddTuneAndTerminalServerFn(dc, trgAttribute, songlist,terminallist);

                    xmleqt.AppendChild(trgAttribute);   
                }
                node_.AppendChild(xmleqt);
            }
            else//如果已经发现相应信息
            {
                //根据智能面板配置序号新建一个智能面板
                FnKeySeachSpecifyFnPoint(mac, strFnNo, true);

                // As in AddTrgNodeAutoDet, FnKeySeachSpecifyFnPoint above loads and saves its own
                // copy of the file, while dc, loaded earlier, is the copy edited and saved here.
                XmlElement root = dc.DocumentElement;//获取根节点
                XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

                foreach (var nodel in nodelist)
                {
                    XmlElement Child = (XmlElement)nodel;
                    
                    if (Child.GetAttribute(strFnKeyCfg[1])  == mac)
                    {
                        XmlElement trgAttribute = dc.CreateElement(strFnKeyCfg[7]);
                        trgAttribute.SetAttribute(strFnKeyCfg[2], strFnNo);
                        AddTuneAndTerminalServerFn(dc, trgAttribute, songlist, terminallist);
                        Child.AppendChild(trgAttribute);
                        break;
                    }
                }
            }

            dc.Save(usrFnKeyCfgRootPath);
        }

        /// <summary>
        /// 获取智能面板工作信息
        /// </summary>
        /// <param name="mac">终端mac</param>
        /// <param name="strNu">智能面板序号</param>
        /// <param name="tInfo">智能面板配置</param>
        public static void FnKeyGetSpecifyFNInfo(string mac, int strNu, ref CSystCfgFn tInfo)
        {

            // Appends to tInfo the tunes and terminals of the FnAttribute numbered strNu under the
            // mac's element, comparing against strNu.ToString(). Unlike GetSpecifyTrgInfo, the
            // target is tInfo itself, so no index arithmetic is involved. Nothing is cleared
            // first, and a repeated number adds its items again.
            if(!FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                return;
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = (XmlElement)nodel;
                if (Child.GetAttribute(strFnKeyCfg[1]) == mac)
                {
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;
                        if (Child1.GetAttribute(strFnKeyCfg[2]) == strNu.ToString())
                        {
                            foreach (var subn in Child1.ChildNodes)
                            {
                                var m = subn;
                                foreach (var who in ((XmlElement)m).ChildNodes)
                                {
                                    XmlElement sb = who as XmlElement;
                                    if (sb.Name == strFnKeyCfg[5])
                                    {
                                        CAudioFileInfo af = new CAudioFileInfo();
                                        af.Name = sb.GetAttribute("Name");
                                        tInfo.TuneList.Add(af);
                                    }
                                    else
                                    {
                                        CGrpEqtInfo tr = new CGrpEqtInfo(int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[3])), sb.GetAttribute(XmlOperation.npTerminalAttirbue[0]),
                                                                                                                                    IPAddress.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[1])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[2])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[4])),
                                                                                                                                    int.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[5])),
                                                                                                                                    byte.Parse(sb.GetAttribute(XmlOperation.npTerminalAttirbue[6])));
                                        tInfo.OutTerminalList.Add(tr);
                                    }

                                }


                            }

                        }

                    }
                    break;

                }
            }
        }

        /// <summary>
        /// 修改终端指定序号智能面板播放音频列表和终端
        /// </summary>
        /// <param name="mac">终端mac</param>
        /// <param name="strFnNo">智能面板序号</param>
        /// <param name="tunelist">新的歌曲文件列表</param>
        /// <param name="terminallist">新的终端文件列表</param>
        /// <param name="mdfType">修改音频列表0或者修改终端列表1</param>
        public static void FnKeyMdfTrgTuneOrTerminalList(string mac, string strFnNo, ObservableCollection<CAudioFileInfo> tunelist, ObservableCollection<CGrpEqtInfo> terminallist, eXmlTrgMdfType mdfType)
        {
            // Same procedure as MdfTrgTuneOrTerminalList on the FnKey file, with the panel number
            // already passed as a string and compared as one.
            if(!FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                FnKeyAddTrgNodeAutoDet(mac, strFnNo, tunelist, terminallist, false);
            }
            //加载xml文件
            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            bool bEqtMacFindFlag = true;
            foreach (var nodel in nodelist)
            {
                int pos = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? 3 : 4;

                XmlElement Child = (XmlElement)nodel;

                //寻找特定的Mac节点
                if (Child.GetAttribute(strFnKeyCfg[1]) == mac)
                {
                    bEqtMacFindFlag = false;
                    bool bTrgNoNum = true;
                    foreach (var n in Child.ChildNodes)
                    {
                        XmlElement Child1 = (XmlElement)n;

                        //寻找特定的智能面板序号
                        if (Child1.GetAttribute(strFnKeyCfg[2]) == strFnNo)
                        {
                            // Here bTrgNoNum turns false on a number match. So a new FnAttribute
                            // is appended only when no entry with this number exists under the
                            // mac, and a match whose selected list is missing ends without saving.
                            bTrgNoNum = false;
                            foreach (XmlElement Ch in Child1.ChildNodes)//设置内容
                            {
                                if (Ch.Name == strFnKeyCfg[pos])
                                {
                                    /********************重新添加列表节点内容********************/
                                    Ch.RemoveAll();
                                    int CtnNu = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? tunelist.Count : terminallist.Count;
                                    pos = mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST ? 5 : 6;
                                    for (int i = 0; i < CtnNu; i++)
                                    {
                                        XmlElement networkInterface = dc.CreateElement(strFnKeyCfg[pos]);

                                        if (mdfType == eXmlTrgMdfType.TYPE_TUNE_LIST)
                                        {
                                            networkInterface.SetAttribute("Name", tunelist[i].Name);
                                            Ch.AppendChild(networkInterface);
                                        }
                                        else
                                        {

                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[0], terminallist[i].tName);
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[1], terminallist[i].tIP.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[2], terminallist[i].tPort.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[3], terminallist[i].tID.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[4], terminallist[i].tType.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[5], terminallist[i].ExtType.ToString());
                                            networkInterface.SetAttribute(XmlOperation.npTerminalAttirbue[6], terminallist[i].ZoneSelStatuse.ToString());
                                            Ch.AppendChild(networkInterface);
                                        }
                                    }
                                    Child1.AppendChild(Ch);

                                    dc.Save(usrFnKeyCfgRootPath);
                                    return;
                                }
                            }
                        }
                    }
                    if (bTrgNoNum)
                    {
                        //根据智能面板序号新建一个智能面板配置
                        XmlElement trgAttribute = dc.CreateElement(strFnKeyCfg[7]);

                        trgAttribute.SetAttribute(strFnKeyCfg[2], strFnNo);
                        AddTuneAndTerminalServerFn(dc, trgAttribute, tunelist, terminallist);

                        Child.AppendChild(trgAttribute);

                        dc.Save(usrFnKeyCfgRootPath);
                        return;
                    }
                }
            }
            if (bEqtMacFindFlag)
            {
                FnKeyAddTrgNodeAutoDet(mac, strFnNo, tunelist, terminallist, false);
            }
        }

        /// <summary>
        /// 删除终端智能面板配置信息
        /// </summary>
        /// <param name="mac">终端mac</param>
        public static void FnKeyDelSpEqtNode(string mac)
        {
            // Removes the first root child whose first attribute equals mac, then saves.
            // FnKeyAddTrgNodeAutoDet writes mac as the only attribute of FnKeyInfo, so that is the
            // attribute compared. With no match the file is not saved.
            if(!FileDetAndCreate(usrFnKeyCfgRootPath))
            {
                return;
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(usrFnKeyCfgRootPath);

            // nu is read once, but the loop stops at the first removal, so the shrinking child
            // list is never indexed past its end.
            int nu = dc.DocumentElement.ChildNodes.Count;
            XmlNode node1;

            for (int i = 0; i < nu; i++)
            {
                node1 = dc.DocumentElement.ChildNodes[i];
                if (mac == node1.Attributes[0].Value)
                {
                    dc.DocumentElement.RemoveChild(node1);
                    dc.Save(usrFnKeyCfgRootPath);
                    break;
                }
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        //切换语言Config.xml文件
        //xml文件节点包含四部分内容解析
        /*
        ///  <InfoCfg lastSel="192.168.29.125" language="0" grpip="239.0.0.1" grpport="1234" adapterindex="0"/>
        */
        //////////////////////////////////////////////////////////////////////////
        #region================================================ 用户配置信息文件解析Config.xml配置文件 =================================================


        /// <summary>
        /// 获取用户配置xml文件信息
        /// </summary>
        /// <param name="index">属性索引</param>
        /// <param name="newval">新值</param>
        public static void GetUserInfoCfgULAIndex(int index, ref int newval)
        {
            // Reads attribute strOtherCfg[index] of the InfoCfg element as an int, with index 0–5
            // (e.g. 1 for language). newval is 0 when the attribute is missing or not an integer.
            // If InfoCfg does not exist, it is created with defaults and saved, and newval stays 0
            // even for index 5, whose stored default is "1".
            FileDetAndCreate(otherCfgPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(otherCfgPath);

            XmlNode refNode = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = refNode.ChildNodes;//取得所有根节点下所有子节点

            newval = 0;
            foreach (var nodelist in refNode)
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == userInfoCfgStr)
                {
                    int.TryParse(msg.GetAttribute(strOtherCfg[index]), out newval);
                    return;
                }
            }

            //该节点尚不存在，则新创建一个
            XmlElement rootNode = xmlDoc.CreateElement(userInfoCfgStr);
            rootNode.SetAttribute(strOtherCfg[0], "0");
            rootNode.SetAttribute(strOtherCfg[1], "0");
            // The default multicast address and port come from application settings and are
            // written as stored strings, without parsing.
            rootNode.SetAttribute(strOtherCfg[2], Properties.Settings.Default.strSystemGrpAdr);
            rootNode.SetAttribute(strOtherCfg[3], Properties.Settings.Default.strSystemGrpPort);
            rootNode.SetAttribute(strOtherCfg[4], "0");
            rootNode.SetAttribute(strOtherCfg[5], "1");

            refNode.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.otherCfgPath);
        }


        /// <summary>
        /// Loads the stored multicast address and port into CCommParameter.netPar. Each is applied
        /// only when it parses, so a bad value leaves the current one in place. If InfoCfg is
        /// missing, defaults are written to the file, but netPar is not changed in this call.
        /// </summary>
        public static void GetUserInfoGrpIpAndGrpPortCfg()
        {
            FileDetAndCreate(otherCfgPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(otherCfgPath);

            XmlNode refNode = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = refNode.ChildNodes;//取得所有根节点下所有子节点

            IPAddress ip = null;
            int outval = 0;

            foreach (var nodelist in refNode)
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == userInfoCfgStr)
                {
                    if(IPAddress.TryParse(msg.GetAttribute(strOtherCfg[2]), out ip))
                    {
                        CCommParameter.netPar.grpIPAdr = ip;
                    }

                    if(int.TryParse(msg.GetAttribute(strOtherCfg[3]), out outval))
                    {
                        CCommParameter.netPar.grpPort = outval;
                    }
                    return;
                }
            }

            //该节点尚不存在，则新创建一个
            XmlElement rootNode = xmlDoc.CreateElement(userInfoCfgStr);
            rootNode.SetAttribute(strOtherCfg[0], "0");
            rootNode.SetAttribute(strOtherCfg[1], "0");
            rootNode.SetAttribute(strOtherCfg[2], Properties.Settings.Default.strSystemGrpAdr);
            rootNode.SetAttribute(strOtherCfg[3], Properties.Settings.Default.strSystemGrpPort);
            rootNode.SetAttribute(strOtherCfg[4], "0");
            rootNode.SetAttribute(strOtherCfg[5], "1");

            refNode.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.otherCfgPath);
        }


        /// <summary>
        /// 修改用户配置xml文件属性
        /// </summary>
        /// <param name="index">属性索引</param>
        /// <param name="newvalue">新值</param>
        public static void MdfUserInfoULACfg(int index, byte newvalue)
        {
            // Writes newvalue as decimal text into attribute strOtherCfg[index] of InfoCfg. When
            // InfoCfg is missing, it is created with defaults and the indexed attribute is then
            // overwritten; for example, index 1 with value 1 stores language "1" beside the other
            // defaults.
            XmlOperation.FileDetAndCreate(XmlOperation.otherCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.otherCfgPath);

            XmlNode refNode = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = refNode.ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in refNode)//遍历根节点下所有子节点
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == userInfoCfgStr)
                {
                    msg.SetAttribute(strOtherCfg[index], newvalue.ToString());
                    //保存
                    xmlDoc.Save(XmlOperation.otherCfgPath);
                    return;
                }
            }

            //该节点尚不存在，则新创建一个
            XmlElement rootNode = xmlDoc.CreateElement(userInfoCfgStr);
            rootNode.SetAttribute(strOtherCfg[0], "0");
            rootNode.SetAttribute(strOtherCfg[1], "0");
            rootNode.SetAttribute(strOtherCfg[2], Properties.Settings.Default.strSystemGrpAdr);
            rootNode.SetAttribute(strOtherCfg[3], Properties.Settings.Default.strSystemGrpPort);
            rootNode.SetAttribute(strOtherCfg[4], "0");
            rootNode.SetAttribute(strOtherCfg[5], "1");
            rootNode.SetAttribute(strOtherCfg[index], newvalue.ToString());

            refNode.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.otherCfgPath);
        }

        /// <summary>
        /// 修改组播地址和端口
        /// </summary>
        public static void MdfUserInfoGrpIpAndPortCfg()
        {
            XmlOperation.FileDetAndCreate(XmlOperation.otherCfgPath);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.otherCfgPath);

            XmlNode refNode = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            XmlNodeList TimingTask = refNode.ChildNodes;//取得所有根节点下所有子节点

            // grpIPAdr carries the sWorkMode offset on octet 3, which LoadingNetAdapter adds again
            // at each start, so the address is saved without it.
            byte[] groupIP = CCommParameter.netPar.grpIPAdr.GetAddressBytes();
            // Worked example: a third octet of 10 with sWorkMode 2 is stored as 8. The cast to
            // byte wraps in unchecked arithmetic, so a third octet of 0 with sWorkMode 1 is stored
            // as 255.
            groupIP[2] = (byte)((int)groupIP[2] - CommFunction.autoCtl.sWorkMode);
            IPAddress grpIp = new IPAddress(groupIP);

            foreach (var nodelist in refNode)//遍历根节点下所有子节点
            {
                XmlElement msg = nodelist as XmlElement;
                if (msg.Name == userInfoCfgStr)
                {
                    // Writes the multicast address without the offset and the port;
                    // GetUserInfoGrpIpAndGrpPortCfg reads them back.
                    msg.SetAttribute(strOtherCfg[2], grpIp.ToString());
                    msg.SetAttribute(strOtherCfg[3], CCommParameter.netPar.grpPort.ToString());
                    //保存
                    xmlDoc.Save(XmlOperation.otherCfgPath);
                    return;
                }
            }

            //该节点尚不存在，则新创建一个
            XmlElement rootNode = xmlDoc.CreateElement(userInfoCfgStr);
            // A new InfoCfg gets the adjusted address and the current port instead of the settings
            // defaults that the other creators write.
            rootNode.SetAttribute(strOtherCfg[0], "0");
            rootNode.SetAttribute(strOtherCfg[1], "0");
            rootNode.SetAttribute(strOtherCfg[2], grpIp.ToString());
            rootNode.SetAttribute(strOtherCfg[3], CCommParameter.netPar.grpPort.ToString());
            rootNode.SetAttribute(strOtherCfg[4], "0");
            rootNode.SetAttribute(strOtherCfg[5], "1");

            refNode.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.otherCfgPath);
        }
#endregion


        //////////////////////////////////////////////////////////////////////////
        //SysAutoCfg.xml配置文件 系统启动自动配置文件：包括定时重启关机，任务自动播放，自动扫描状态
        //
        /*
         * <Auto                                       根节点
             run="0/1/2" 判断是否自动运行。软件启动后直接工作，包括扫描状态及自动任务。
             Shutdown="0/1"
             ShutdownTime="08:00:00.000"
             Restart="0/1"
             RestartTime="08:00:00.000" 
             sWorkMode 0正常工作状态下 1集中控制模式
             cenIP集中控制系统软件IP
             cenPort集中控制系统软件使用端口
             tmInfo 简单关闭定时任务界面下的播出状态显示窗口及相应播出状态的保存文件以及定时任务关闭后将自动添加到此播出状态文件中
             lifeTCtn个循环接收一次心跳信号
             sftResetEnable软件恢复状态使能
             sftResetTime软件恢复状态时间
             addMulP添加单播到播放列表界面是否弹出单播端口设置
             displayctlctl 停用终端界面之后是否界面仍然展示该设备
             logfc 自动清理LOG文件标志
             backpath保存的路径
             sftTimingE定时任务重启软件使能
             stfTimingT重启软件时间
           />     
         */
        //////////////////////////////////////////////////////////////////////////

        #region================================================== 系统自动配置文件SysAutoCfg.xml解析 ==================================================
        /// <summary>
        /// 将配置写入节点属性
        /// </summary>
        /// <param name="fninfo">Auto节点</param>
        /// <param name="apa">系统自动配置</param>
        private static void SetDefaultPara(XmlElement fninfo, CSysAutoCtl apa)
        {
            // Writes all 21 attributes, strAutoCfg[1] to [21], from apa, in the same index order
            // GetSystemAutoCfgInfo parses them, so a new field has to be added in both places.
            // cenServerIpAdr and serverIpAdr must be non-null, or ToString throws.
            fninfo.SetAttribute(strAutoCfg[1], apa.AutoRun.ToString());
            fninfo.SetAttribute(strAutoCfg[2], apa.TimeShutdownEnable.ToString());
            fninfo.SetAttribute(strAutoCfg[3], apa.StrShutdownTime);
            fninfo.SetAttribute(strAutoCfg[4], apa.OsTimeRestartEnable.ToString());
            fninfo.SetAttribute(strAutoCfg[5], apa.OsStrRestartTime);
            fninfo.SetAttribute(strAutoCfg[6], apa.sWorkMode.ToString());
            fninfo.SetAttribute(strAutoCfg[7], apa.cenServerIpAdr.ToString());
            fninfo.SetAttribute(strAutoCfg[8], apa.cenServerPort.ToString());
            fninfo.SetAttribute(strAutoCfg[9], apa.ShowTimingExeInfo.ToString());
            fninfo.SetAttribute(strAutoCfg[10], apa.TimeLiveCtn.ToString());
            fninfo.SetAttribute(strAutoCfg[11], apa.sftTimeResetEnable.ToString());
            fninfo.SetAttribute(strAutoCfg[12], apa.StrSftAutoResetTime);
            fninfo.SetAttribute(strAutoCfg[13], apa.eqtAddToMulTaskPrompt.ToString());
            fninfo.SetAttribute(strAutoCfg[14], apa.terminlaDisplayCtl.ToString());
            fninfo.SetAttribute(strAutoCfg[15], apa.logFilesBackAndClrCtl.ToString());
            fninfo.SetAttribute(strAutoCfg[16],apa.strBackupPath);
            fninfo.SetAttribute(strAutoCfg[17], apa.sftTimingEnable.ToString());
            fninfo.SetAttribute(strAutoCfg[18], apa.StrsftTimingTime);
            fninfo.SetAttribute(strAutoCfg[19], apa.serverPort.ToString());
            fninfo.SetAttribute(strAutoCfg[20], apa.serverIpAdr.ToString());
            fninfo.SetAttribute(strAutoCfg[21], apa.serverSt.ToString());
        }

        /// <summary>
        /// 获取系统自动配置文件信息
        /// </summary>
        /// <param name="apa">获取的系统自动配置结构体</param>
        public static void GetSystemAutoCfgInfo(ref CSysAutoCtl apa)
        {
            // Loads the Auto element into apa. When the file did not exist, apa's current values
            // are written as the stored configuration and apa is not changed. An exception on that
            // path is logged rather than thrown. If the file exists but has no Auto element, apa
            // is also left unchanged.
            bool isExist = FileDetAndCreate(sysAutoCfgRootPath);

            XmlDocument dc = new XmlDocument();
            dc.Load(sysAutoCfgRootPath);

            if (!isExist)//文件不存在，创建文件并指定默认配置
            {
                try
                {
                    XmlNode node = dc.SelectSingleNode(XmlOperation.usrCfgRoot);
                    XmlElement rootNode = dc.CreateElement(strAutoCfg[0]); ;

                    SetDefaultPara(rootNode, apa);

                    node.AppendChild(rootNode);
                    //保存新添加的根节点
                    dc.Save(sysAutoCfgRootPath);
                }
                catch(Exception ex)
                {
                    CreateLogFiles clf = new CreateLogFiles();
                    clf.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }

                return;
            }


            XmlElement systemrun = dc.DocumentElement;//获取根节点
            XmlNodeList TimingTask = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodelist in TimingTask)
            {
                var task = nodelist as XmlElement;

                if (task.Name == strAutoCfg[0])
                {
                    try
                    {
                        // Parsing runs field by field. At the first bad or missing value the catch
                        // logs it, and fields already assigned keep their new values while the
                        // rest keep their old ones.
                        apa.AutoRun = byte.Parse(task.GetAttribute(strAutoCfg[1]));
                        apa.TimeShutdownEnable = byte.Parse(task.GetAttribute(strAutoCfg[2]));
                        apa.StrShutdownTime = task.GetAttribute(strAutoCfg[3]);
                        apa.OsTimeRestartEnable = byte.Parse(task.GetAttribute(strAutoCfg[4]));
                        apa.OsStrRestartTime = task.GetAttribute(strAutoCfg[5]);
                        apa.sWorkMode = int.Parse(task.GetAttribute(strAutoCfg[6]));
                        apa.cenServerIpAdr = IPAddress.Parse(task.GetAttribute(strAutoCfg[7]));
                        apa.cenServerPort = int.Parse(task.GetAttribute(strAutoCfg[8]));
                        apa.ShowTimingExeInfo = byte.Parse(task.GetAttribute(strAutoCfg[9]));
                        apa.TimeLiveCtn = int.Parse(task.GetAttribute(strAutoCfg[10]));
                        apa.sftTimeResetEnable = byte.Parse(task.GetAttribute(strAutoCfg[11]));
                        apa.StrSftAutoResetTime = task.GetAttribute(strAutoCfg[12]);
                        apa.eqtAddToMulTaskPrompt = byte.Parse(task.GetAttribute(strAutoCfg[13]));
                        apa.terminlaDisplayCtl = byte.Parse(task.GetAttribute(strAutoCfg[14]));
                        apa.logFilesBackAndClrCtl = byte.Parse(task.GetAttribute(strAutoCfg[15]));
                        apa.strBackupPath = task.GetAttribute(strAutoCfg[16]);
                        
                        apa.sftTimingEnable = byte.Parse(task.GetAttribute(strAutoCfg[17]));
                        apa.StrsftTimingTime = task.GetAttribute(strAutoCfg[18]);

                        apa.serverPort = int.Parse(task.GetAttribute(strAutoCfg[19]));
                        apa.serverIpAdr = IPAddress.Parse(task.GetAttribute(strAutoCfg[20]));
                        apa.serverSt = int.Parse(task.GetAttribute(strAutoCfg[21]));
                    }
                   catch (Exception ex)
                   {
                       CreateLogFiles clf = new CreateLogFiles();
                       clf.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                   }
                   return;
                }
            }
        }


        /// <summary>
        /// 修改系统自动配置文件属性
        /// </summary>
        /// <param name="apa">文件不存在时写入的默认配置</param>
        /// <param name="pos">属性索引</param>
        /// <param name="strValue">新值</param>
        public static void MdfSystemAutoCfgInfo(CSysAutoCtl apa,int pos, string strValue)
        {
            //数据加载
            bool isExist = FileDetAndCreate(sysAutoCfgRootPath);

            XmlDocument dc = new XmlDocument();
            dc.Load(sysAutoCfgRootPath);

            // When the file is new, apa is written as the whole configuration and the method
            // returns without applying pos and strValue, so a second call is needed to change a
            // field.
            if (!isExist)//文件不存在，创建文件并指定默认配置
            {
                XmlNode node = dc.SelectSingleNode(XmlOperation.usrCfgRoot);
                XmlElement rootNode = dc.CreateElement(strAutoCfg[0]); ;

                SetDefaultPara(rootNode, apa);

                node.AppendChild(rootNode);
                //保存新添加的根节点
                dc.Save(sysAutoCfgRootPath);
                return;
            }


            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(XmlOperation.usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            ///////////////////////////////////////////////////////////////////////////
            //找到Auto节点并修改
            foreach (var point in nodelist)
            {
                XmlElement xroot = point as XmlElement;
                if (xroot.Name == strAutoCfg[0])
                {
                    // pos 1–21 address the fields SetDefaultPara writes; pos 0 adds an attribute
                    // named after the element itself, and pos above 21 throws. If no Auto element
                    // exists, the loop ends and nothing is saved.
                    xroot.SetAttribute(strAutoCfg[pos], strValue);
                    dc.Save(sysAutoCfgRootPath);
                    return;
                }
            }
        }
        #endregion


        #region================================================== 获取终端类型 ==================================================
        /// <summary>
        /// 获取用户数目
        /// </summary>
        /// <returns>用户数目，文件不存在时返回-1</returns>
        public static int GetUserCtn()
        {
            // Counts every child node of the root as a user, including any non-element node. -1
            // means the file has just been created empty.
            if(!XmlOperation.FileDetAndCreate(uwerInfoRootPath))
            {
                return -1;
            }

            XmlDocument dc = new XmlDocument();
            dc.Load(uwerInfoRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            return nodelist.Count;
        }


        /// <summary>
        /// 根据终端类型获取图标
        /// </summary>
        /// <param name="tmn">终端信息</param>
        public static string BassedTypeGetIcon(SelmeTro.Other.CUserMangerTerminal tmn)
        {
            // Maps EqtType, and for some types ExEqtType, to an icon path from settings. Returns
            // null for any type not listed, for a speaker whose ExEqtType matches no case (the
            // switch breaks to the final return), and for a decoder with an unlisted ExEqtType. A
            // switch panel with any ExEqtType other than the multi kind gets the plain wall icon.
            if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_INTERCOM)
            {
                return Properties.Settings.Default.strEqtIntercom;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_SWITCH_LTER)
            {
                return Properties.Settings.Default.strEqtCabinet;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_PM300_BOX)
            {
                return Properties.Settings.Default.strEqtPagingMic;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_SPEAKER)
            {
                switch (tmn.ExEqtType)
                {
                    case (int)SelmeTro.Other.eSpeaker.TYPE_SPEAKER_TAPCEL:
                        return Properties.Settings.Default.strEqtCellingsp;
                    case (int)SelmeTro.Other.eSpeaker.TYPE_SPEAKER_WHSPEAKER:
                        return Properties.Settings.Default.strEqtwhsp;
                    case (int)SelmeTro.Other.eSpeaker.TYPE_SPEAKER_HORN:
                        return Properties.Settings.Default.strEqtHormsp;
                    case (int)SelmeTro.Other.eSpeaker.TYPE_SPEAKER_YIZHU:
                        return Properties.Settings.Default.strEqtYiZhu;
                    default:
                        break;
                }
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_SWITCH_PANEL)
            {
                if (tmn.ExEqtType == (int)SelmeTro.Other.eSwitchPanel.TYPE_SWITCH_PANEL_MULT)
                {
                    return Properties.Settings.Default.strEqtWallspE;
                }

                return Properties.Settings.Default.strEqtWallsp;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_FIRE_INTERFACE)
            {
                return Properties.Settings.Default.strEqtFireInterface;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_INTERCOM_PANEL)
            {
                return Properties.Settings.Default.strEqtIntercomPanel;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_ENCODER)
            {
                return Properties.Settings.Default.strEqtEncoder;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_DECODER)
            {
                // TYPE_DECODER and TYPE_DECODER_CAPACITY_1200W share one icon; the other two
                // decoder kinds each have their own.
                if (tmn.ExEqtType == (int)SelmeTro.Other.eDecoder.TYPE_DECODER || tmn.ExEqtType == (int)SelmeTro.Other.eDecoder.TYPE_DECODER_CAPACITY_1200W)
                    return Properties.Settings.Default.strEqtDecoder;
                else if (tmn.ExEqtType == (int)SelmeTro.Other.eDecoder.TYPE_DECODER_MIDDLEWAREZ)
                    return Properties.Settings.Default.strEqtDecoderz;
                else if (tmn.ExEqtType == (int)SelmeTro.Other.eDecoder.TYPE_DECODER_CAPACITY_1200W_2)
                    return Properties.Settings.Default.strEqtDecoderf;
                else return null;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_PHONE)
            {
                return Properties.Settings.Default.strEqtPhone;
            }
            else if (tmn.EqtType == (int)SelmeTro.Other.eTpyeDefine.TYPE_POWER_M)
            {
                return Properties.Settings.Default.strEqtPowerM;
            }

            return null;
        }
        #endregion


        //////////////////////////////////////////////////////////////////////////
        //UserInfoCfg.xml配置文件 用户配置文件：包括自动登录用户信息、简单用户、超级用户管理员
        //
        /*
         * <UserInfo                                       根节点
             utts="超级管理员 管理员 自定义账户2 自定义账户3" //简称 临时保存源UserInfoCfg的内容
             */
        //////////////////////////////////////////////////////////////////////////

        #region================================================== 用户配置文件UserInfoCfg.xml解析 ==================================================
        /// <summary>
        /// 获取用户配置xml文件信息
        /// </summary>
        /// <param name="ugf">获取的用户参数结构体</param>
        public static void GetUserCfgInfo(ref ObservableCollection<CUserInfo> ugf)
        {
            // Loads uwerInfoRootPath directly, without FileDetAndCreate, so a missing file makes
            // Load throw. Users are merged into ugf by UserName: an existing entry is updated in
            // place and a new name is added. Entries in ugf that are absent from the file are left
            // as they are.
            XmlDocument dc = new XmlDocument();
            dc.Load(uwerInfoRootPath);

            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nod in nodelist)
            {
                var tmp = nod as XmlElement;
                string xcpst = tmp.GetAttribute(strUserInfoCfg[2]);
                // find stays true while no entry with this UserName has been found, so true means
                // a new user is added. When it is false, pos is the index of the matching entry.
                bool find = true;
                int pos = 0;
                if (ugf.Count > 0)//、寻找是否已经有呗添加过
                {
                    for (; pos < ugf.Count; pos++)
                    {
                        if (ugf[pos].UserName == xcpst)
                        {
                            find = false;
                            break;
                        }
                    }
                }

                if (find)
                {
                    CUserInfo ftmp = new CUserInfo();

                    ftmp.SpecifyAdmin(xcpst);
                    ftmp.Remember = byte.Parse(tmp.GetAttribute(strUserInfoCfg[1]));
                    // The stored codes are passed through CCommAES.AesDecode. AddAuser and
                    // MdfSpeicfyUserAttributeCfg store them through AesEncode.
                    ftmp.UserCode = CCommAES.AesDecode(tmp.GetAttribute(strUserInfoCfg[3]));
                    ftmp.UserInCode = CCommAES.AesDecode(tmp.GetAttribute(strUserInfoCfg[4]));
                    ftmp.UserCodeDisplay = Properties.Settings.Default.strUserCode;
                    ftmp.LevelMdfTerminalCfg = byte.Parse(tmp.GetAttribute(strUserInfoCfg[5]));

                    // A permission byte above 0 selects the enabled display text; 0 selects the
                    // disabled text.
                    ftmp.StrLevelMdfTerminalCfg = ftmp.LevelMdfTerminalCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ftmp.LevelCreatePlayer = byte.Parse(tmp.GetAttribute(strUserInfoCfg[6]));
                    ftmp.StrLevelCreatePlayer = ftmp.LevelCreatePlayer > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ftmp.LevelServerCfg = byte.Parse(tmp.GetAttribute(strUserInfoCfg[7]));

                    ftmp.StrLevelServerCfg = ftmp.LevelServerCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ftmp.LevelEditTimingProgram = byte.Parse(tmp.GetAttribute(strUserInfoCfg[8]));
                    ftmp.StrLevelEditTimingProgram = ftmp.LevelEditTimingProgram > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;

                    ftmp.LevelEditLog = byte.Parse(tmp.GetAttribute(strUserInfoCfg[9]));
                    ftmp.StrLevelEditLog = ftmp.LevelEditLog > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ftmp.LevelUser = byte.Parse(tmp.GetAttribute(strUserInfoCfg[10]));
                    ftmp.AllTerminal = byte.Parse(tmp.GetAttribute(strUserInfoCfg[11])) > 0 ? true : false;
                    ftmp.UserID = int.Parse(tmp.GetAttribute(strUserInfoCfg[19]));
                    //二级解析，添加终端
                    foreach (var cod in tmp.ChildNodes[0])
                    {
                        var codtmp = cod as XmlElement;

                        SelmeTro.Other.CUserMangerTerminal cut = new SelmeTro.Other.CUserMangerTerminal();
                        cut.EqtType = int.Parse(codtmp.GetAttribute(strUserInfoCfg[14]));
                        cut.IpAdr = IPAddress.Parse(codtmp.GetAttribute(strUserInfoCfg[15]));
                        cut.EqtID = int.Parse(codtmp.GetAttribute(strUserInfoCfg[16]));
                        cut.ExEqtType = int.Parse(codtmp.GetAttribute(strUserInfoCfg[17]));
                        cut.StrName = codtmp.GetAttribute(strUserInfoCfg[18]);
                        cut.StrEqtType = BassedTypeGetIcon(cut);
                        ftmp.SelTerminal.Add(cut);
                    }

                    ugf.Add(ftmp);
                }
                else
                {
                    // Several UserInfo elements with the same name are folded into one entry, and
                    // each later element's values overwrite the earlier ones.
                    ugf[pos].Remember = byte.Parse(tmp.GetAttribute(strUserInfoCfg[1]));
                    ugf[pos].UserCode = CCommAES.AesDecode(tmp.GetAttribute(strUserInfoCfg[3]));
                    ugf[pos].UserInCode = CCommAES.AesDecode(tmp.GetAttribute(strUserInfoCfg[4]));
                    ugf[pos].UserCodeDisplay = Properties.Settings.Default.strUserCode;
                    ugf[pos].LevelMdfTerminalCfg = byte.Parse(tmp.GetAttribute(strUserInfoCfg[5]));

                    ugf[pos].StrLevelMdfTerminalCfg = ugf[pos].LevelMdfTerminalCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ugf[pos].LevelCreatePlayer = byte.Parse(tmp.GetAttribute(strUserInfoCfg[6]));
                    ugf[pos].StrLevelCreatePlayer = ugf[pos].LevelCreatePlayer > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ugf[pos].LevelServerCfg = byte.Parse(tmp.GetAttribute(strUserInfoCfg[7]));

                    ugf[pos].StrLevelServerCfg = ugf[pos].LevelServerCfg > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ugf[pos].LevelEditTimingProgram = byte.Parse(tmp.GetAttribute(strUserInfoCfg[8]));
                    ugf[pos].StrLevelEditTimingProgram = ugf[pos].LevelEditTimingProgram > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;

                    ugf[pos].LevelEditLog = byte.Parse(tmp.GetAttribute(strUserInfoCfg[9]));
                    ugf[pos].StrLevelEditLog = ugf[pos].LevelEditLog > 0 ? Properties.Settings.Default.strEnableCfg : Properties.Settings.Default.strDisableCfg;
                    ugf[pos].LevelUser = byte.Parse(tmp.GetAttribute(strUserInfoCfg[10]));
                    ugf[pos].AllTerminal = byte.Parse(tmp.GetAttribute(strUserInfoCfg[11])) > 0 ? true : false;
                    ugf[pos].UserID = int.Parse(tmp.GetAttribute(strUserInfoCfg[19]));

                    //二级解析，添加终端
                    ugf[pos].SelTerminal.Clear();
                    // SelTerminal was cleared just above, so the entry ends up with only the
                    // terminals of the last element read for this name.
                    foreach (var cod in tmp.ChildNodes[0])
                    {
                        var codtmp = cod as XmlElement;

                        SelmeTro.Other.CUserMangerTerminal cut = new SelmeTro.Other.CUserMangerTerminal();
                        cut.EqtType = int.Parse(codtmp.GetAttribute(strUserInfoCfg[14]));
                        cut.IpAdr = IPAddress.Parse(codtmp.GetAttribute(strUserInfoCfg[15]));
                        cut.EqtID = int.Parse(codtmp.GetAttribute(strUserInfoCfg[16]));
                        cut.ExEqtType = int.Parse(codtmp.GetAttribute(strUserInfoCfg[17]));
                        cut.StrName = codtmp.GetAttribute(strUserInfoCfg[18]);
                        cut.StrEqtType = BassedTypeGetIcon(cut);
                        ugf[pos].SelTerminal.Add(cut);
                    }
                }
            }
        }

        /// <summary>
        /// 修改用户配置xml文件属性
        /// </summary>
        /// <param name="value">要修改的二级属性新值</param>
        /// <param name="strAttribute">二级属性</param>
        /// <param name="name">特定的子节点名称</param>
        public static void MdfSpeicfyUserAttributeCfg(string value, string strAttribute, string name)
        {
            // Sets strAttribute on the first UserInfo whose UserName attribute equals name and
            // saves at once. The value is written as given, so encrypted fields need already
            // encoded text. Returns early without saving when the file had to be created.
            if (!XmlOperation.FileDetAndCreate(XmlOperation.uwerInfoRootPath))
            {
                return;
            }
            XmlDocument dc = new XmlDocument();
            dc.Load(uwerInfoRootPath);

            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            bool bFind = true;
            if (nodelist.Count > 0)
            {
                foreach (var nodel in nodelist)
                {
                    XmlElement Child = nodel as XmlElement;
                    if (Child.GetAttribute(strUserInfoCfg[2]) == name)
                    {
                        Child.SetAttribute(strAttribute, value);
                        dc.Save(uwerInfoRootPath);
                        bFind = false;
                        break;
                    }
                }
            }

            // When the name is not found, a user is built from CLogonInfo.curUsers[0], with an
            // empty terminal list as AddAuser writes it; value and strAttribute are not applied.
            if (bFind)//啥都没找到
            {
                XmlNode node_ = dc.SelectSingleNode(XmlOperation.usrCfgRoot);
                //二级节点
                XmlElement rootNode = dc.CreateElement(strUserInfoCfg[0]);
                // This branch reads CLogonInfo.curUsers[0], so that list must hold at least one
                // user. Codes are encrypted with CCommAES.AesEncode, which GetUserCfgInfo reverses
                // on load.
                rootNode.SetAttribute(strUserInfoCfg[1], CLogonInfo.curUsers[0].Remember.ToString());
                rootNode.SetAttribute(strUserInfoCfg[2], CLogonInfo.curUsers[0].UserName);
                rootNode.SetAttribute(strUserInfoCfg[3], CCommAES.AesEncode(CLogonInfo.curUsers[0].UserCode));
                rootNode.SetAttribute(strUserInfoCfg[4], CCommAES.AesEncode(CLogonInfo.curUsers[0].UserInCode));
                rootNode.SetAttribute(strUserInfoCfg[5], CLogonInfo.curUsers[0].LevelMdfTerminalCfg.ToString());
                rootNode.SetAttribute(strUserInfoCfg[6], CLogonInfo.curUsers[0].LevelCreatePlayer.ToString());
                rootNode.SetAttribute(strUserInfoCfg[7], CLogonInfo.curUsers[0].LevelServerCfg.ToString());
                rootNode.SetAttribute(strUserInfoCfg[8], CLogonInfo.curUsers[0].LevelEditTimingProgram.ToString());
                rootNode.SetAttribute(strUserInfoCfg[9], CLogonInfo.curUsers[0].LevelEditLog.ToString());
                rootNode.SetAttribute(strUserInfoCfg[10], CLogonInfo.curUsers[0].LevelUser.ToString());
                rootNode.SetAttribute(strUserInfoCfg[11], (CLogonInfo.curUsers[0].AllTerminal ? 1:0).ToString());
                rootNode.SetAttribute(strUserInfoCfg[19], CLogonInfo.curUsers[0].UserID.ToString());
                rootNode.AppendChild(dc.CreateElement(strUserInfoCfg[12]));

                node_.AppendChild(rootNode);

                dc.Save(uwerInfoRootPath);
            }
        }

        /// <summary>
        /// 删除指定用户
        /// </summary>
        /// <param name="name">要删除的用户名称</param>
        public static void DelSpecifyUser(string name)
        {
            // Removes the first UserInfo element whose UserName matches, together with its
            // terminal list. The file is saved only when something was removed.
            if(!FileDetAndCreate(uwerInfoRootPath))
            {
                return;
            }

            XmlDocument dc = new XmlDocument();
            dc.Load(uwerInfoRootPath);
            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            ///////////////////////////////////////////////////////////////////////////
            //找到需要删除的节点，移除
            foreach (XmlNode nodel in nodelist)
            {
                XmlElement Child = nodel as XmlElement;
                if (Child.GetAttribute(strUserInfoCfg[2]) == name)
                {
                    root.RemoveChild(nodel);
                    dc.Save(uwerInfoRootPath);
                    break;
                }
            }
        }

        /// <summary>
        /// 新建用户
        /// </summary>
        /// <param name="ugf">用户信息</param>
        /// <param name="index">用户位置</param>
        public static void AddAuser(CUserInfo ugf, int index)
        {
            // Appends a UserInfo element carrying the attributes GetUserCfgInfo reads
            // (strUserInfoCfg indexes 1–11 and 19), plus an empty tList child that MdfSpecifyUserT
            // later fills. Names are not checked for duplicates; on load, a duplicate is merged
            // onto the entry with the same name.
            XmlOperation.FileDetAndCreate(XmlOperation.uwerInfoRootPath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlOperation.uwerInfoRootPath);

            XmlNode node = xmlDoc.SelectSingleNode(XmlOperation.usrCfgRoot);
            //二级节点
            XmlElement rootNode = xmlDoc.CreateElement(strUserInfoCfg[0]);
            rootNode.SetAttribute(strUserInfoCfg[1], ugf.Remember.ToString());
            rootNode.SetAttribute(strUserInfoCfg[2], ugf.UserName);
            rootNode.SetAttribute(strUserInfoCfg[3], CCommAES.AesEncode(ugf.UserCode));
            rootNode.SetAttribute(strUserInfoCfg[4], CCommAES.AesEncode(ugf.UserInCode));
            rootNode.SetAttribute(strUserInfoCfg[5], ugf.LevelMdfTerminalCfg.ToString());
            rootNode.SetAttribute(strUserInfoCfg[6], ugf.LevelCreatePlayer.ToString());
            rootNode.SetAttribute(strUserInfoCfg[7], ugf.LevelServerCfg.ToString());
            rootNode.SetAttribute(strUserInfoCfg[8], ugf.LevelEditTimingProgram.ToString());
            rootNode.SetAttribute(strUserInfoCfg[9], ugf.LevelEditLog.ToString());
            rootNode.SetAttribute(strUserInfoCfg[10], ugf.LevelUser.ToString());
            rootNode.SetAttribute(strUserInfoCfg[11], (ugf.AllTerminal ? 1:0).ToString());
            rootNode.SetAttribute(strUserInfoCfg[19], ugf.UserID.ToString());

            //二级节点下的子节点
            XmlElement tlist = xmlDoc.CreateElement(strUserInfoCfg[12]);
            // tList has to exist and be the first child, because GetUserCfgInfo and
            // MdfSpecifyUserT both address the terminal list as ChildNodes[0].
            rootNode.AppendChild(tlist);
            //添加到大节点
            node.AppendChild(rootNode);
            //保存新添加的根节点
            xmlDoc.Save(XmlOperation.uwerInfoRootPath);
        }

        /// <summary>
        /// 修改子节点内容部分
        /// </summary>
        /// <param name="ugf">子节点要修改的信息</param>
        public static void MdfSpecifyUserT(CUserInfo ugf)
        {
            // Rebuilds the terminal list of every UserInfo element whose UserName equals
            // ugf.UserName; the loop does not stop at the first match. The file is saved even when
            // no user matches.
            XmlOperation.FileDetAndCreate(XmlOperation.uwerInfoRootPath);
            XmlDocument dc = new XmlDocument();
            dc.Load(uwerInfoRootPath);

            XmlElement root = dc.DocumentElement;//获取根节点

            XmlNodeList nodelist = dc.SelectSingleNode(usrCfgRoot).ChildNodes;//取得所有根节点下所有子节点

            foreach (var nodel in nodelist)
            {
                XmlElement Child = nodel as XmlElement;
                if (Child.GetAttribute(strUserInfoCfg[2]) == ugf.UserName)
                {
                    var TerminalListNode = Child.ChildNodes[0] as XmlElement;
                    // RemoveAll empties tList before the terminals are written again in
                    // SelTerminal order.
                    TerminalListNode.RemoveAll();

                    for (int i2 = 0; i2 < ugf.SelTerminal.Count; i2++)
                    {
                        var DevDevice = dc.CreateElement(strUserInfoCfg[13]);

                        // Attributes eqt, ip, id, exType and tname (strUserInfoCfg 14–18) are
                        // exactly the ones GetUserCfgInfo parses. The icon string StrEqtType is
                        // not stored and is recomputed from the types on load.
                        DevDevice.SetAttribute(strUserInfoCfg[14], ugf.SelTerminal[i2].EqtType.ToString());
                        DevDevice.SetAttribute(strUserInfoCfg[15], ugf.SelTerminal[i2].IpAdr.ToString());
                        DevDevice.SetAttribute(strUserInfoCfg[16], ugf.SelTerminal[i2].EqtID.ToString());
                        DevDevice.SetAttribute(strUserInfoCfg[17], ugf.SelTerminal[i2].ExEqtType.ToString());
                        DevDevice.SetAttribute(strUserInfoCfg[18], ugf.SelTerminal[i2].StrName);

                        TerminalListNode.AppendChild(DevDevice);
                    }
                }
            }

            //保存修改
            dc.Save(uwerInfoRootPath);
        }
#endregion
    }
}
