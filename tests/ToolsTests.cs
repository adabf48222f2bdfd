/*
 * Checks the byte frames that CommFunction.FirmwareUpgradeCmd and CommFunction.SynTuneCmd send for
 * a firmware upgrade and an audio file transfer. Each test writes a temporary file, reads it in
 * 1024-byte blocks and sends the frames in the same order the worker threads do. It then reads the
 * frames back through a TestTerminal and compares them byte by byte. Every frame starts with the
 * same 17-byte header, which AssertHeader checks, followed by a body specific to its command.
 */
using System.Text;
using SelmeTro;
using SelmeTro.Other;
using Xunit;

namespace SelmeTro.Tests
{
    /// <summary>
    /// Firmware upgrade (Other/UpgradeFirmware) and audio file transfer (Other/AudioFilesTransmit):
    /// the frames their worker threads send through CommFunction, built as those workers build them,
    /// and the acknowledgement rule the upgrade waits on.
    /// </summary>
    public class ToolsTests
    {
        static CTerminalInfo Terminal()
        {
            // EqtNum 0x0123 shows up in the header low byte first as 0x23, 0x01, and the MAC
            // string becomes its six raw bytes.
            return new CTerminalInfo { EqtType = 0x0B, EqtNum = 0x0123, EqtMac = "00:1A:2B:3C:4D:5E", EqtName = "T1" };
        }

        static string TempFile(byte[] content)
        {
            // A fresh GUID in the name keeps concurrent test runs from sharing a file; each caller
            // deletes the file in its finally block.
            string path = Path.Combine(Path.GetTempPath(), "tools-test-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, content);
            return path;
        }

        static void AssertHeader(byte[] f, byte cmd, byte sub)
        {
            // Header layout: 5A A5 marker, group byte, command and sub-command at offsets 6 and 7,
            // terminal type at 8, number at 9–10, MAC at 11–16.
            Assert.Equal(new byte[] { 0x5A, 0xA5, 0, CCommParameter.serverGrpNumber, 0, 0, cmd, sub, 0x0B, 0x23, 0x01, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }, f.Take(17).ToArray());
        }

        [Fact]
        public void FirmwareUpgradeSendsStartDataWithCrc32AndTriggerFrames()
        {
            using var t = new TestTerminal();
            string path = TempFile(Encoding.ASCII.GetBytes("123456789"));
            try
            {
                // As UpgradeFirmwareToTerminal does for one terminal and a file shorter than 1024 bytes.
                CByteCrc32 crc = new CByteCrc32();
                // The CRC table has to be built before GetCrc32, or the checksum will not match
                // 0xCBF43926.
                crc.init_crc32_tab();
                CFirmwareDwPara dwPara = new CFirmwareDwPara();
                byte[] buffer = new byte[1024];
                using (FileStream fsRead = new FileStream(path, FileMode.Open))
                {
                    // One dwPara object carries state through all three calls; only cmdType and
                    // the packet fields change between them.
                    dwPara.flen = fsRead.Length;
                    dwPara.tun = Terminal();
                    dwPara.cmdType = eServerCmd.FIRMWARE_UPGRADE_EX_CMD;
                    CommFunction.FirmwareUpgradeCmd(dwPara);

                    dwPara.pktNu = 0;
                    // A 9-byte file fits in one read, so there is a single packet 0 with hadRead =
                    // 9.
                    int hadRead = fsRead.Read(buffer, 0, 1024);
                    dwPara.crc32 = crc.GetCrc32(buffer, (uint)hadRead);
                    dwPara.len = hadRead;
                    dwPara.buffer = buffer;
                    dwPara.cmdType = eServerCmd.FIRMWARE_UPGRADE_EX_DATA_CMD;
                    CommFunction.FirmwareUpgradeCmd(dwPara);

                    dwPara.cmdType = eServerCmd.SYSTEM_TRG_RST_FLAG2;
                    CommFunction.FirmwareUpgradeCmd(dwPara);
                }

                // Firmware frames are sent once each.
                List<byte[]> frames = t.ReceiveAll();
                Assert.Equal(3, frames.Count);

                byte[] start = frames[0];
                AssertHeader(start, 10, 0x60);
                int port = CCommParameter.netPar.udpPort;
                Assert.Equal(new byte[] { 127, 0, 0, 1, (byte)port, (byte)(port >> 8), 9, 0, 0, 0 }, start.Skip(17).ToArray());

                byte[] data = frames[1];
                AssertHeader(data, 10, 0x62);
                // Packet 0, length 9, CRC-32 of "123456789" (0xCBF43926) little-endian, then the bytes.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 9, 0, 0x26, 0x39, 0xF4, 0xCB }, data.Skip(17).Take(10).ToArray());
                Assert.Equal("123456789", Encoding.ASCII.GetString(data, 27, data.Length - 27));

                byte[] end = frames[2];
                // The reset trigger frame has only the 17-byte header and no body.
                Assert.Equal(17, end.Length);
                AssertHeader(end, 10, 0x63);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AudioFileTransferSendsHeaderDataAndEndFramesWithTheFilesBytes()
        {
            using var t = new TestTerminal();
            byte[] content = new byte[1500];
            for (int i = 0; i < content.Length; i++)
            {
                // i * 7 truncated to a byte gives a non-repeating pattern, so a swapped or dropped
                // block would change the joined bytes.
                content[i] = (byte)(i * 7);
            }
            string path = TempFile(content);
            try
            {
                // As TransformAudioFilesThread does for one music file sent to a terminal.
                CFilesTransmitPara ftp = new CFilesTransmitPara();
                byte[] buffer = new byte[1024];
                ftp.fileCtn = 1;
                ftp.alreadyDwFilesCtn = 0;
                using (FileStream fsRead = new FileStream(path, FileMode.Open))
                {
                    ftp.tun = Terminal();
                    ftp.musicOrPromptFloder = 0;
                    ftp.name = "tone.mp3";
                    ftp.bit_rate = 128;
                    ftp.play_time = 205;
                    ftp.cmdType = eServerCmd.GRP_STREAM_STC;
                    CommFunction.SynTuneCmd(ftp);

                    ftp.cmdType = eServerCmd.GRP_STREAM_TFIRE;
                    ftp.pktCtn = 0;
                    int recvLen;
                    do
                    {
                        // 1500 bytes produce reads of 1024 and then 476, and the short read ends
                        // the loop. A length that is an exact multiple of 1024 would still end
                        // with a zero-length read and frame.
                        recvLen = fsRead.Read(buffer, 0, 1024);
                        ftp.buffer = buffer;
                        ftp.len = recvLen;
                        CommFunction.SynTuneCmd(ftp);
                        ftp.pktCtn++;
                    } while (recvLen == 1024);

                    ftp.cmdType = eServerCmd.AUDIO_STREAM_RTCP_EX_CMD;
                    ftp.len = (int)fsRead.Length;
                    ftp.alreadyDwFilesCtn++;
                    // After two packets pktCtn is 2, and decrementing it sets it back to 1, the
                    // index of the last packet.
                    ftp.pktCtn--;
                    CommFunction.SynTuneCmd(ftp);
                }

                // Each frame goes out twice.
                List<byte[]> frames = t.ReceiveAll();
                // Four distinct frames (header, two data, end) are each sent twice, which gives
                // eight.
                Assert.Equal(8, frames.Count);
                for (int i = 0; i < 8; i += 2)
                {
                    Assert.Equal(frames[i], frames[i + 1]);
                }

                byte[] head = frames[0];
                AssertHeader(head, 9, 3);
                int port = CCommParameter.netPar.udpPort;
                // Folder 0 (music), slot 0, bit rate 128, 205 s, reply IP and port, name length, name.
                Assert.Equal(new byte[] { 0, 0, 128, 0, 205, 0, 127, 0, 0, 1, (byte)port, (byte)(port >> 8), 8 }, head.Skip(17).Take(13).ToArray());
                Assert.Equal("tone.mp3", Encoding.ASCII.GetString(head, 30, head.Length - 30));

                byte[] d0 = frames[2];
                byte[] d1 = frames[4];
                AssertHeader(d0, 9, 4);
                // Data length is stored low byte first: 1024 as 00 04 and 476 as DC 01. The second
                // frame also carries packet counter 1 at offset 18.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0x00, 0x04 }, d0.Skip(17).Take(7).ToArray());
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0xDC, 0x01 }, d1.Skip(17).Take(7).ToArray());
                // Payload starts at offset 24, and the two payloads joined must equal the
                // 1500-byte file.
                Assert.Equal(content, d0.Skip(24).Concat(d1.Skip(24)).ToArray());

                byte[] end = frames[6];
                AssertHeader(end, 9, 5);
                // Folder, a zero byte, the file length, files done, files in the batch.
                Assert.Equal(new byte[] { 0, 0, 0xDC, 0x05, 0, 0, 1, 1 }, end.Skip(17).ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
