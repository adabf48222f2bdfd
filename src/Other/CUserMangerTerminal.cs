using System.Net;

namespace SelmeTro.Other
{
    /// <summary>
    /// 用户管控的终端 (one entry of CUserInfo.SelTerminal, stored under the user's tList node)
    /// </summary>
    public class CUserMangerTerminal
    {
        /// <summary>
        /// 终端编号
        /// </summary>
        public int EqtID { get; set; }

        /// <summary>
        /// 终端类型
        /// </summary>
        public int EqtType { get; set; }

        /// <summary>
        /// 终端扩展类型
        /// </summary>
        public int ExEqtType { get; set; }

        /// <summary>
        /// 终端IP地址
        /// </summary>
        public IPAddress IpAdr { get; set; }

        /// <summary>
        /// 终端名称
        /// </summary>
        public string StrName { get; set; }

        /// <summary>
        /// 终端类型图标路径 (XmlOperation.BassedTypeGetIcon; null for a type without an icon)
        /// </summary>
        public string StrEqtType { get; set; }
    }
}
