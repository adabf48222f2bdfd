using System.Net;
using SelmeTro;
using Xunit;

namespace SelmeTro.Tests
{
    /// <summary>
    /// Terminal configuration: the frames a terminal receives when a panel applies a change.
    /// Each test calls the CommFunction sender the way the panel does and reads the frame on the
    /// test's own group, inside the test run's network namespace.
    /// </summary>
    public class TerminalConfigTests
    {
        static readonly byte[] Mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };

        /// <summary>A terminal as TerminalView builds it from a terminal's live-update frame.</summary>
        static CTerminalInfo Terminal(eSysEqtType type, eSysEqtType exType)
        {
            CTerminalInfo t = new CTerminalInfo(type, exType);
            t.EqtNum = 0x0123;
            t.EqtMac = "00:1A:2B:3C:4D:5E";
            t.EqtLifeTime = 4;
            t.EqtPriority = 7;
            t.EqtIpAdr = IPAddress.Parse("127.0.5.20");
            t.EqtSubMask = IPAddress.Parse("255.255.255.0");
            t.EqtGatway = IPAddress.Parse("127.0.5.1");
            t.EqtGrpAdr = IPAddress.Parse("0.0.0.0");
            t.EqtPort = 27270;
            t.EqtName = "Hall";
            return t;
        }

        /// <summary>Both copies of the frame arrive, alike; the second one is returned.</summary>
        static byte[] SentTwice(TestTerminal t)
        {
            List<byte[]> frames = t.ReceiveAll();
            Assert.Equal(2, frames.Count);
            Assert.Equal(frames[0], frames[1]);
            return frames[1];
        }

        /// <summary>5A A5, sender 0, server group, 0 0, command, sub-command.</summary>
        static void Header(byte[] f, byte cmd, byte sub)
        {
            Assert.Equal(new byte[] { 0x5A, 0xA5, 0, 3, 0, 0, cmd, sub }, f.Take(8).ToArray());
        }

        /// <summary>Configuration frame head: header 3/1, type, MAC, flag word (LE).</summary>
        static void CfgHead(byte[] f, CTerminalInfo t, int flags)
        {
            Header(f, 3, 1);
            Assert.Equal((byte)t.EqtType, f[8]);
            Assert.Equal(Mac, f.Skip(9).Take(6).ToArray());
            Assert.Equal((byte)flags, f[15]);
            Assert.Equal((byte)(flags >> 8), f[16]);
        }

        static byte[] Run(Action send)
        {
            byte grp = CCommParameter.serverGrpNumber;
            CCommParameter.serverGrpNumber = 3;
            try
            {
                using TestTerminal t = new TestTerminal();
                send();
                return SentTwice(t);
            }
            finally
            {
                CCommParameter.serverGrpNumber = grp;
            }
        }

        [Fact]
        public void NameChangeSendsTheNameAsTwelveNulPaddedBytesUnderFlag04()
        {
            // TermianlComm.tboxEqtNameCtl_KeyDown: the new name, then flag tmn_opemd_modiName.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_TERMINAL_AMP, 0);
            tBuf.EqtName = "Lobby East";

            byte[] f = Run(() => CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, (byte)TerminalOperateMode.tmn_opemd_modiName));

            Assert.Equal(29, f.Length);
            CfgHead(f, tBuf, 0x04);
            Assert.Equal("Lobby East\0\0", System.Text.Encoding.ASCII.GetString(f, 17, 12));
        }

        [Fact]
        public void IntercomKeyApplyOnAnIntercomKeyDecoderSendsCommonAndKeyFieldsUnderFlag08()
        {
            // DecoderCfg.btnAppKeyAudioParCfg_Click after the target, ACK and group were changed.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.EX_TYPE_DEC_FULL);
            tBuf.decoderCfg.fnKey.SelEqtId = 0x0456;
            tBuf.decoderCfg.fnKey.AckCtlFlag = true;
            tBuf.decoderCfg.fnKey.GrpIpAdr = IPAddress.Parse("234.5.6.7");
            tBuf.decoderCfg.fnKey.GrpPort = 5004;

            byte[] f = Run(() => CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR));

            Assert.Equal(17 + 15, f.Length);
            CfgHead(f, tBuf, 0x08);
            // id LE, priority, life time, DHCP control, DHCP save; ACK, target id LE, group, port LE
            Assert.Equal(new byte[] { 0x23, 0x01, 7, 4, 0, 0, 1, 0x56, 0x04, 234, 5, 6, 7, 0x8C, 0x13 }, f.Skip(17).ToArray());
        }

        [Fact]
        public void NetworkChangeSendsAddressesThenCommonAndAmpFieldsUnderFlags09()
        {
            // EqtNetworkAttributes.btnAppNetParCfg_Click on an amplifier: static IP chosen (8),
            // new IP, port and gateway (1); the frame goes out with the old address kept aside.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_TERMINAL_AMP, 0);
            tBuf.ampCfg.CfgZonErrorRange = 15;
            tBuf.ampCfg.bCfgZoneDetEnable = true;
            tBuf.ampCfg.CfgNetLocalPriCtl = 2;
            tBuf.ampCfg.bCfgAmpDetEnable = false;
            tBuf.MonitorEqtId = 0x0456;
            IPAddress op_IP = new IPAddress(tBuf.EqtIpAdr.GetAddressBytes());
            int op_Port = tBuf.EqtPort;
            tBuf.CfgDHCPCtl = 0x01;
            tBuf.EqtIpAdr = IPAddress.Parse("10.1.2.3");
            tBuf.EqtPort = 0x1234;
            tBuf.EqtGatway = IPAddress.Parse("10.1.2.254");

            byte[] f = Run(() => CommFunction.SendEqtCfgCmd(tBuf, op_IP, op_Port, 1 | 8));

            Assert.Equal(17 + 14 + 12, f.Length);
            CfgHead(f, tBuf, 0x09);
            Assert.Equal(new byte[] { 10, 1, 2, 3, 0x34, 0x12, 255, 255, 255, 0, 10, 1, 2, 254 }, f.Skip(17).Take(14).ToArray());
            // id LE, priority, life time, DHCP control, DHCP save
            Assert.Equal(new byte[] { 0x23, 0x01, 7, 4, 1, 0 }, f.Skip(31).Take(6).ToArray());
            // zone error range, zone detection, net/local priority, amp detection, monitor id LE
            Assert.Equal(new byte[] { 15, 1, 2, 0, 0x56, 0x04 }, f.Skip(37).Take(6).ToArray());
        }

        [Fact]
        public void TriggerChangeOnAnEightZoneDecoderSendsTheTriggerBlockAndZoneByteUnderFlag20()
        {
            // TerminalTrg.btnAppTrgCfg_Click on an 8-zone decoder: trigger entry 0, flag 0x20.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.EX_TYPE_DEC_ZONE);
            CTrgContactContext trg = tBuf.trgCfg[0];
            trg.TrgMode = (byte)eTRGMTypeStatus.ETrgEn | (byte)eTRGMTypeStatus.ETrgTRGType;
            trg.DelayTime = 300;
            trg.MsgType = 1;
            trg.PlayMode = 2;
            trg.Vol = 80;
            trg.GrpIP = IPAddress.Parse("234.5.6.7");
            trg.GrpPort = 5004;
            trg.NetAudioPri = 9;
            trg.decoder8ZoneOutputSt = 0x81;

            byte[] f = Run(() => CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 32));

            Assert.Equal(17 + 13 + 1, f.Length);
            CfgHead(f, tBuf, 0x20);
            Assert.Equal(new byte[] { 0x09, 0x2C, 0x01, 1, 2, 80, 234, 5, 6, 7, 0x8C, 0x13, 9, 0x81 }, f.Skip(17).ToArray());
        }

        [Fact]
        public void IntercomMicPromptByteKeepsItsPlaceBeforeTheToneFieldsUnderFlags18()
        {
            // InternetCfg's common fields (8) and tone fields (16) in one send.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_INTERCOM_MIC, 0);
            tBuf.internetMic.PromptCfg = 0x55;
            tBuf.internetMic.Bass_vol = 3;
            tBuf.EqtVolume = 9;

            byte[] f = Run(() => CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 0x18));

            Assert.Equal(17 + 7 + 7, f.Length);
            CfgHead(f, tBuf, 0x18);
            // id LE, priority, life time, DHCP control, DHCP save, prompt; bass, bass f, treble,
            // treble f, volume, paging mic volume, call volume
            Assert.Equal(new byte[] { 0x23, 0x01, 7, 4, 0, 0, 0x55, 3, 0, 0, 0, 9, 0, 0 }, f.Skip(17).ToArray());
        }

        [Fact]
        public void PhoneInterfaceGroupsAreAllSentInOneFrame()
        {
            // PhoneInterfaceCfg.btnMicGrpAppCfg_Click with two groups: each send holds both.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_PHONE_INTERFACE, 0);
            CSystCfgPIGrp g1 = new CSystCfgPIGrp { GrpName = "Hall" };
            g1.GrpEqtIdList.Add(new CEqtIndex(0x0102, 3));
            CSystCfgPIGrp g2 = new CSystCfgPIGrp { GrpName = "Gate" };
            g2.GrpEqtIdList.Add(new CEqtIndex(5, 1));
            g2.GrpEqtIdList.Add(new CEqtIndex(6, 2));
            tBuf.phoneInterfce.GrpParam.Add(g1);
            tBuf.phoneInterfce.GrpParam.Add(g2);

            byte[] f = Run(() => CommFunction.SynPhoneInterfaceGroupCfgCmd(tBuf, 1));

            Header(f, 3, 129);
            Assert.Equal(new byte[] { 2, 1 }, f.Skip(15).Take(2).ToArray());
            Assert.Equal("Hall", System.Text.Encoding.ASCII.GetString(f, 17, 4));
            Assert.Equal(new byte[] { 1, 0x02, 0x01, 3 }, f.Skip(29).Take(4).ToArray());
            Assert.Equal("Gate", System.Text.Encoding.ASCII.GetString(f, 33, 4));
            Assert.Equal(new byte[] { 2, 5, 0, 1, 6, 0, 2 }, f.Skip(45).Take(7).ToArray());
        }

        [Fact]
        public void VolumeForAllTerminalsSendsTheValueCountAndEveryId()
        {
            // TerminalView.EqtVolCtlCallBack with "all terminals" ticked: every listed id, cmd 0x01.
            ushort[] eqts = { 0x0123, 7, 300 };

            byte[] f = Run(() => CommFunction.SendTerminalVolControl(25, eqts, 0x01));

            Header(f, 5, 0x01);
            Assert.Equal(new byte[] { 25, 3, 0, 0x23, 0x01, 7, 0, 0x2C, 0x01 }, f.Skip(8).ToArray());
        }

        [Fact]
        public void ZoneOutputSendsTypeExTypeMacAndTheZoneMask()
        {
            // NetDecoder.ckZ1Ctl_Click then ckZ3Ctl_Click: zones 1 and 3 set the mask to 0x05.
            CTerminalInfo tBuf = Terminal(eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.EX_TYPE_DEC_ZONE);
            tBuf.decoderCfg.ZoneRelay01Out = true;
            tBuf.decoderCfg.ZoneRelayOutput |= 0x01;
            tBuf.decoderCfg.ZoneRelay03Out = true;
            tBuf.decoderCfg.ZoneRelayOutput |= 0x04;

            byte[] f = Run(() => CommFunction.SendDZoneEqtCfgCmd(tBuf));

            Assert.Equal(18, f.Length);
            Header(f, 4, 11);
            Assert.Equal(new byte[] { 0, 17, 1 }, f.Skip(8).Take(3).ToArray());
            Assert.Equal(Mac, f.Skip(11).Take(6).ToArray());
            Assert.Equal(0x05, f[17]);
        }
    }
}
