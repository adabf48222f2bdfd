/*
 * Holds the program's shared communication state as static fields: wait handles for the various
 * acknowledgements, the network settings, UDP clients and endpoints, and MAC addresses and counts
 * taken from replies. SendCtlCmd uses that state to build a 16-byte control packet and multicast
 * it twice through gGrpFullDuplex to grpEP, so both must be set before it is called. Static
 * initialisers run in text order on first use of the class, which builds netPar and so enumerates
 * the adapters.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using CSCore;
using System.IO.Ports;

namespace SelmeTro 
{
    /// <summary>
    /// 命令处理函数
    /// </summary>
    public static class CCommParameter
    {
        /// <summary>
        /// An AutoResetEvent releases one waiting thread per Set and then resets itself, so each
        /// acknowledgement signal wakes a single waiter.
        /// </summary>
        public static AutoResetEvent gSystemGroupEvent = new AutoResetEvent(false);
        //用于监听全双工udp消息的        信号对象
        public static AutoResetEvent gUdpAckEvent = new AutoResetEvent(false);
        //用于监听上级升级ack消息的       信号对象
        public static AutoResetEvent gUdpFirmwareAckEvent = new AutoResetEvent(false);
        //用于监听查询ID和IP是否通过ack消息的信号对象
        public static AutoResetEvent gUdpMdfIdAndIpAckEvent = new AutoResetEvent(false);
        //用于监听临时组消息的       信号对象
        public static AutoResetEvent gSynAckEvent = new AutoResetEvent(false);
        
        //保存临时组加入时返回的设备类型
        public static byte synAckEqtType;
        public static byte serverGrpNumber = 0x00;
        public static readonly int UserRtpPortAdd= 500;

        //网路参数类
        public static CNetParameter netPar = new CNetParameter();
        public static UdpClient gGrpFullDuplex = null;
        public static UdpClient udpRx = null;
        public static IPEndPoint grpEP = null;
        public static IPEndPoint localEP = null;
        public static IPEndPoint localUdpEP = null;
        public static IPEndPoint localServerEP=null;
        public static EndPoint serverRemoteEP;
        public static bool gSystemServerIsRun= false;
        public static List<byte[]> gGrpTxBufList=new List<byte[]>();
        public static string strSynAckMac = null;
        public static string strAckMac=null;
        //保存临时组升级时，ack消息的mac地址
        public static string strUpgradeAckMac = null;
        public static int gAckPktNum = 0;
        //保存临时组升级时，ack帧数
        public static UInt32 gUpgradeAckPktNum = 0;
        //保存临时组修改ip地址及id号时，ack消息的mac地址
        public static string strMdfIdAndIpAckMac = null;

        /// <summary>
        /// 发送控制指令，关机，重启,最大音量,最小音量
        /// </summary>
        /// <param name="speicfyOrAll"></param>
        public static void  SendCtlCmd(eGrpCmd speicfyOrAll, UInt16 eqtID)
        {
            int i = 0;

            //发现本机存在可用网卡
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                // Packet layout: bytes 0-1 are 5A A5, byte 3 is the server group number, byte 6 is
                // 03, and byte 7 is the command. Bytes 8-9 hold the equipment ID low byte first,
                // bytes 10-13 the chosen adapter's IPv4 address, and bytes 14-15 the UDP port low
                // byte first. Together these fill all 16 bytes.
                byte[] cPacket = new byte[16];
                cPacket[i++] = 0x5A;
                cPacket[i++] = 0xA5;
                cPacket[i++] = 0x00;
                cPacket[i++] = CCommParameter.serverGrpNumber; 
                cPacket[i++] = 0x00;
                cPacket[i++] = 0x00;
                cPacket[i++] = 0x03;
                cPacket[i++] = (byte)speicfyOrAll;
                //注意发送网络消息头中多加一个EQTID
                cPacket[i++] = (byte)eqtID;
                // For eqtID 0x0102, bytes 8 and 9 become 02 then 01.
                cPacket[i++] = (byte)(eqtID >> 8);

                /*服务器 广播地址 改为 指定的ip 地址*/
                CommFunction.IpaddressToByte(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), ref cPacket, i);
                // Four bytes were written for the IPv4 address, so the index moves from 10 to 14.
                i+=4;
                // With udpPort 27270, which is 0x6A86, bytes 14 and 15 are 86 then 6A.
                cPacket[i++] = (byte)(CCommParameter.netPar.udpPort);
                cPacket[i++] = (byte)(CCommParameter.netPar.udpPort >> 8);
             
                try
                {
                    // The same packet is sent twice in a row.
                    for (int ltex = 2; ltex > 0; ltex--)
                    {
                        //发送一个控制指令的组播消息
                        CCommParameter.gGrpFullDuplex.Send(cPacket, cPacket.Length, CCommParameter.grpEP);
                    }
                }
                catch (Exception)
                {
                    // Any send failure, including a client that was never created, ends the call
                    // silently without logging.
                    return;
                }
            }
        }

        public static CSystemLog LogInstance = CSystemLog.getLogInstance();
        public static bool enableRecLogFlag = true;

        //8分区解码器的分区选择位
        public const byte Zone01 = 0x01;
        /// <summary>
        /// Each zone is one bit, so zones combine with OR: Zone01 | Zone03 gives 0x05.
        /// </summary>
        public const byte Zone02 = 0x02;
        public const byte Zone03 = 0x04;
        public const byte Zone04 = 0x08;
        public const byte Zone05 = 0x10;
        public const byte Zone06 = 0x20;
        public const byte Zone07 = 0x40;
        public const byte Zone08 = 0x80;
    }

    public static class CLogonInfo
    {
        public static ObservableCollection<login.CUserInfo> curUsers = new ObservableCollection<login.CUserInfo>();
        /// <summary>
        /// Index into curUsers for the current user; nothing here checks it against the collection
        /// size.
        /// </summary>
        public static int CurUserIndex = 0;
    }
}
