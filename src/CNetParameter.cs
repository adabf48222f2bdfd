/*
 * Finds the machine's usable network adapters and holds the server's network settings.
 * CAdapInformation reads the interface list once, in its constructor. It keeps only adapters that
 * are up, are of Ethernet, wireless or PPP type, and whose names contain neither excluded
 * substring. For each one it stores the name, MAC, IPv4 address and mask, first gateway and up to
 * two DNS servers in a CAdapInfo. CNetParameter builds that list, reads the group and RTP
 * addresses and ports from the application settings, and then searches for a port that no local
 * TCP listener holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

using System.Net;

namespace SelmeTro
{
    /// <summary>
    /// 网络上下文数据接口操作部分
    /// </summary>
    public class CAdapInfo
    {
        public string name { get; set; }//网络适配器名称        
        public string description { get; set; }//网络适配器描述    
        public string ip { get; set; }//ip地址   
        public string mask { get; set; }//子网掩码   
        public string Gateway { get; set; }//默认网关
        public string dns1 { get; set; }//Dns服务器地址
        public string dns2 { get; set; }//另一个Dns服务器地址
        public string mac { get; set; }//物理地址
    }

    public class CAdapInformation
    {
        /// <summary>
        /// Filled only by the constructor. Its order is that of GetAllNetworkInterfaces minus the
        /// skipped adapters, and chooseAdatpter in CNetParameter is an index into it.
        /// </summary>
        public List<CAdapInfo> adapterInformation;
        
        /// <summary>
        /// 从网络适配器数组中取出指定序列的适配器
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public CAdapInfo GetSpecifyAdapInfo(int index) 
        {
            // There is no bounds check, so an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            return adapterInformation[index];
        }
        /**
         * 获取网卡信息，并保存在adapterInformation
         * */
        public CAdapInformation() 
        {
            adapterInformation = new List<CAdapInfo>();

            NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in fNetworkInterface)
            {
                //过滤掉环回适配器和隧道适配器,只选择物理接口
                if (adapter.OperationalStatus != OperationalStatus.Up)
                    continue;
                // Loopback, tunnel and every other interface type fall through to the continue
                // below.
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet 
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp )== false)
                {
                    continue;
                }
                // IndexOf(string) is case-sensitive, so a name that matches a substring only with
                // different letter case is kept.
                if (adapter.Name.IndexOf("VMware") != -1 || adapter.Name.IndexOf("Virtual") != -1)
                {
                    continue;
                }
                CAdapInfo aInfo = new CAdapInfo();
                aInfo.name=adapter.Name;
                aInfo.description=adapter.Description;

                //获取网络适配器物理地址
                byte[] bPhysicalAddress = adapter.GetPhysicalAddress().GetAddressBytes();
                //MAC地址长度为6
                if (bPhysicalAddress.Length == 0 || bPhysicalAddress.Length != 6)
                    //睡主机中ip的适配信息，不存在mac地址
                    aInfo.mac = "";
                else
                {
                    try
                    {
                        // Each byte prints as two lowercase hex digits and ToUpper capitalises
                        // them, so bytes 00 1a 2b 3c 4d 5e give "00:1A:2B:3C:4D:5E". An address of
                        // any length other than six gives an empty mac.
                        aInfo.mac = string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}", 
                        bPhysicalAddress[0], bPhysicalAddress[1],bPhysicalAddress[2], bPhysicalAddress[3],
                        bPhysicalAddress[4],bPhysicalAddress[5]).ToUpper();
                    }
                    catch (Exception msg)
                    {
                        SelmeTro.WavToMp3.CreateLogFiles logFile = new WavToMp3.CreateLogFiles();
                         logFile.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, msg.ToString() + " " + msg.StackTrace + "  " + msg.Source);
                    }
                }
                //获取该物理适配器的IP属性
                IPInterfaceProperties ipInterfaceProperty = adapter.GetIPProperties();
                //获取该物理适配器的网络参数
                foreach (UnicastIPAddressInformation ipInformation in ipInterfaceProperty.UnicastAddresses)
                {
                    // Only IPv4 entries are stored. If an adapter has several, each overwrites the
                    // previous one, so the last in the list is kept together with its mask. An
                    // adapter with none leaves ip and mask null.
                    if (ipInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        aInfo.ip = ipInformation.Address.ToString();//ip地址   
                        aInfo.mask = ipInformation.IPv4Mask.ToString();//子网掩码   
                    }
                }
                //获取网络适配器的默认网关
                if (ipInterfaceProperty.GatewayAddresses != null && ipInterfaceProperty.GatewayAddresses.Count > 0)
                {
                    // Only the first gateway is kept; with no gateway, Gateway stays null.
                    aInfo.Gateway = ipInterfaceProperty.GatewayAddresses[0].Address.ToString();//默认网关
                }

                //获取网络适配器的DNS服务器
                StringBuilder dns = new StringBuilder(30);
                //获取dns服务器地址，保存在StringBuilder中，使用‘,‘分割dns服务器，或者一个或者两个
                foreach (IPAddress ipAddress in ipInterfaceProperty.DnsAddresses)
                {
                    dns.Append(ipAddress.ToString());
                    dns.Append(',');
                }
                //删除末尾的‘，’
                if (dns.Length > 0)
                {
                    dns.Remove(dns.Length - 1, 1);
                }
                //将dns转化为字符数组
                string[] dnsArray = dns.ToString().Split(",".ToCharArray());
                // Splitting an empty string yields one empty element, so an adapter with no DNS
                // servers goes to case 1 and gets two empty strings. With three or more servers,
                // only the first two are kept.
                switch (dnsArray.Length)
                {
                    case 0:
                        aInfo.dns1 = "";
                        aInfo.dns2 = "";
                        break;
                    case 1:
                        aInfo.dns1 = dnsArray[0];
                        aInfo.dns2 = "";
                        break;
                    case 2:
                        aInfo.dns1 = dnsArray[0];
                        aInfo.dns2 = dnsArray[1];
                        break;
                    default:
                        aInfo.dns1 = dnsArray[0];
                        aInfo.dns2 = dnsArray[1];
                        break;

                }
                adapterInformation.Add(aInfo);
            }

        }

        /// <summary>
        /// Returns -1 rather than 0 when no adapter passed the filters, so callers test for -1 to
        /// detect an empty list.
        /// </summary>
        public int GetAdapCount() 
        {
            if (adapterInformation.Count > 0)
            {
                return adapterInformation.Count;
            }
            else 
            {
                return -1;
            }
        }
    }
       
    /// <summary>
    /// 临时组建立的网络参数
    /// </summary>
    public class CNetParameter
    {
        /// <summary>
        /// Created in the constructor, so building a CNetParameter enumerates the adapters.
        /// </summary>
        public CAdapInformation netCard;

        //本机中可用的，可选择的网络适应器
        public int chooseAdatpter { get; set; }//用户使用指定网络适配器
        //用户前一次使用指定网络适配器，如果用户所选的本次和以前的相同
        //则不重新建立udp端口，如果不同则重新建立udp端口
        public int befChooseIndex { get; set; }
        
        //当前服务器组播地址
        public IPAddress grpIPAdr { get; set; }
        //当前服务器RTP地址
        public IPAddress rtpIPAdr { get; set; }
   
        public int grpPort { get; set; }//组播端口号
        public int rtpPort { get; set; }//RTP端口号
        /// <summary>
        /// Starting candidate. The constructor raises it in steps of two until no active TCP
        /// listener is using it.
        /// </summary>
        public int udpPort = 27270;  //当前服务器UDP端口
       

        public CNetParameter()
        {
            netCard = new CAdapInformation();

            if (netCard.GetAdapCount() == -1)
            {
                chooseAdatpter = -1;
            }
            chooseAdatpter = 0;//根据当前操作系统来的
            
            befChooseIndex = 0;

            // Parse throws if a setting is missing or malformed, which aborts construction of the
            // object.
            grpIPAdr = IPAddress.Parse(Properties.Settings.Default.strSystemGrpAdr);
            rtpIPAdr = IPAddress.Parse(Properties.Settings.Default.strNRtpIPAdr);

            grpPort = Int32.Parse(Properties.Settings.Default.strSystemGrpPort);
            rtpPort = Int32.Parse(Properties.Settings.Default.strNRtcPort);

            // There are at most 19000 probes, each adding two, so the value stays at or below
            // 27270 + 2 × 19000 = 65270, inside the 16-bit port range. If every probe finds the
            // port busy, the last incremented value is kept.
            for (int i = 0; i < 19000; i++) 
            {
                if (!PortInUser(udpPort)) 
                {
                    break;
                }
                udpPort+=2;
            }
        }
        /// <summary>
        /// Returns true when the two addresses differ in any of the four dotted parts and false
        /// when all four match. It splits the text form on dots, so it expects IPv4 addresses.
        /// </summary>
        public static bool IpAdrCompare(IPAddress ip1, IPAddress ip2) 
        {
            string[] ipS1=ip1.ToString().Split('.');
            string[] ipS2=ip2.ToString().Split('.');
            if(ipS1[0]!=ipS2[0] || ipS1[1]!=ipS2[1] || ipS1[2]!=ipS2[2] || ipS1[3]!=ipS2[3])
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Takes a fresh system snapshot on each call and checks only active TCP listeners; UDP
        /// bindings are not looked at.
        /// </summary>
        public bool PortInUser(int port) 
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();//获取本地计算机的网络连接和通信统计数据的信息
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();//返回本地计算机上的活动 TCP 监听程序终结点
            foreach (IPEndPoint ipTCP in ipsTCP)
            {
                if (ipTCP.Port == port) 
                {
                    return true;
                }
            }
            return false;
        }
    }
}
