using System.Xml.Serialization;
using System.Net;

namespace SelmeTro.SysCfg
{
    /// <summary>
    /// Holds the automatic-control defaults. The byte fields act as enable flags, and the time
    /// strings use the "HH:mm:ss" form shown in the constructor. All members are public fields and
    /// the class has a parameterless constructor, which suits the XmlSerializer imported here.
    /// </summary>
    public class CSysAutoCtl
    {
        ///1==============================参数变量定义=============================
		// 自动开机运行 ==AutoRun
        public byte AutoRun;

        // 自动关机使能标志 ==TimeShutdownEnable
        public byte TimeShutdownEnable;
        //定时自动关机时刻 ==strShutdownTime
        public string StrShutdownTime;

		//自动复位是能标志  ==sftTimeResetEnable 
        public byte sftTimeResetEnable;
        //定时自动复位时刻 ==strSftAutoResetTime
        public string StrSftAutoResetTime;

		//自动重启是能标志  ==OsTimeRestartEnable
        public byte OsTimeRestartEnable;
        //定时自动重启时刻 ==OsStrRestartTime
        public string OsStrRestartTime;

		//防足死时间长度 ==TimeLiveCtn
        public int TimeLiveCtn;

		//设备工作模式 ==sWorkMode
        public int sWorkMode;
		//中心服务器指令控制IP 地址  ==cenServerIpAdr
        public IPAddress cenServerIpAdr;
		//中心服务器指令控制端口 ==cenServerPort
        public int cenServerPort;
        //服务器 ID
        public int serverID;
		//服务器 IP 地址 ==serverIpAdr
        public IPAddress serverIpAdr;
        //服务器状境 ==serverSt
        public int serverSt;

		//相同定时操作执行应答信息自动弹窗使能标志 ==ShowTimingExeInfo
        public byte ShowTimingExeInfo;
		
		//EQT 加入业务任务是否提示 ==eqtAddToMulTaskPrompt
		public byte eqtAddToMulTaskPrompt;

        //终端二次提示显示控制 
        public byte terminlaDisplayCtl;
		
		//历史日志文件备份清空控制  ==logFilesBackAndClrCtl
		public byte logFilesBackAndClrCtl;
		            
        //历史日志文件备份本地保存路径  ==strBackupPath
		public string strBackupPath;   

		//服务器通信端口 ==serverPort
        public int serverPort;
          
     
        //定时自动操作功能使能标志==sftTimingEnable
        public byte sftTimingEnable;
        //定时自动操作时刻  ===StrsftTimingTime
        public string StrsftTimingTime;
		
        ///1==============================参数变量定义【end】=============================
        public CSysAutoCtl()
        {
			// 自动开机运行 ==AutoRun
            this.AutoRun = 0;   

			//自动关机是能标志 ==TimeShutdownEnable
            this.TimeShutdownEnable = 0;
			//定时自动关机时刻 ==StrShutdownTime
            this.StrShutdownTime = "00:00:00";
			
			//自动重启是能标志 ==OsTimeRestartEnable
            this.OsTimeRestartEnable = 0;
			//定时自动重启时刻
            this.OsStrRestartTime = "00:00:00";
			
			//自动复位是能标志  ==sftTimeResetEnable
            this.sftTimeResetEnable = 0;
			//定时自动复位时刻  ==StrSftAutoResetTime
            this.StrSftAutoResetTime = "00:00:00";
			
			//防足死时间长度 ==TimeLiveCtn
            this.TimeLiveCtn = 4000;
			
			//设备工作模式 ==sWorkMode
            this.sWorkMode = 1;

            //中心服务器指令控制地址 ==cenServerIpAdr
            this.cenServerIpAdr = IPAddress.Parse(SelmeTro.Properties.Settings.Default.strLoopAdr);
	        //中心服务器指令控制端口 ==cenServerPort
            this.cenServerPort = 1800;



            //相同定时操作执行应答信息自动弹窗使能标志 ==ShowTimingExeInfo
	        this.ShowTimingExeInfo = 1;
			
			//EQT 加入业务任务是否提示 ==eqtAddToMulTaskPrompt
			this.eqtAddToMulTaskPrompt = 0; 
			
			//终端二次提示显示控制 ==terminlaDisplayCtl
			this.terminlaDisplayCtl = 15;
			//历史日志文件备份本地保存路径 ==strBackupPath
			this.strBackupPath = null;
			//历史日志文件备份清空控制 ==logFilesBackAndClrCtl
			this.logFilesBackAndClrCtl = 49;

			//定时自动操作功能使能标志 ==sftTimingEnable
            this.sftTimingEnable = 1;
			//定时自动操作时刻 ==StrsftTimingTime
            this.StrsftTimingTime = "23:59:59";
			
			
            // The server port and both server addresses come from application settings and are
            // parsed at construction time. A value that is not an integer or not a valid IP
            // address makes int.Parse or IPAddress.Parse throw, so the object cannot be built.
            this.serverPort = int.Parse(SelmeTro.Properties.Settings.Default.strServerPort); 
            
			//业务服务器地址 ==serverIpAdr

            this.serverIpAdr = IPAddress.Parse(SelmeTro.Properties.Settings.Default.strServerIp);

			//业务服务器状态 ==serverSt
            this.serverSt = 0;

        }

		/// <summary>
		/// Sets serverID from the current sWorkMode, so call it again after sWorkMode changes; with
		/// the default mode of 1 the ID becomes 2. Until it is called, serverID keeps the int
		/// default of 0, because the constructor never sets it.
		/// </summary>
		public void BassServerModeSetId()
		{
			// Each call recomputes the value from sWorkMode alone, so calling it more than once
			// gives the same result.
			this.serverID = this.sWorkMode + 1;
		}
    }
}
