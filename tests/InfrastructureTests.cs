/*
 * Integration tests that run parts of the program against real sockets, temporary files and a DHCP
 * server on loopback. Each test sets things up the way a named window or thread of the program
 * calls the code, runs it once, and checks the result against a known format: a control frame, the
 * MPEG Layer III frame chain, a spreadsheet round trip, and DHCP offer and acknowledgement
 * packets. Static settings and temporary files are restored or removed in finally blocks, so no
 * test leaves state behind for another.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using SelmeTro;
using SelmeTro.SelmeTroDHCP;
using Xunit;

namespace SelmeTro.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void SendCtlCmdSendsTheSixteenByteGetConfigFrameTwiceToTheGroup()
        {
            using var t = new TestTerminal();
            // The group number and UDP port are static and shared by every test, so their old
            // values are saved here and restored in the finally block.
            byte grp = CCommParameter.serverGrpNumber;
            int port = CCommParameter.netPar.udpPort;
            CCommParameter.serverGrpNumber = 0x07;
            CCommParameter.netPar.udpPort = 27270;
            try
            {
                // As TerminalView.ServerTerminalState asks one terminal (id 0x0102) for its configuration.
                CCommParameter.SendCtlCmd(eGrpCmd.CMD_GET_All_OR_SP_EQT_CFG, 0x0102);

                List<byte[]> frames = t.ReceiveAll();
                byte[] expected = { 0x5A, 0xA5, 0x00, 0x07, 0x00, 0x00, 0x03, 0x00, 0x02, 0x01, 127, 0, 0, 1, 0x86, 0x6A };
                // The frame is expected twice, so a change in how often SendCtlCmd repeats a
                // command fails here, as does a change in its bytes.
                Assert.Equal(2, frames.Count);
                Assert.Equal(expected, frames[0]);
                Assert.Equal(expected, frames[1]);
            }
            finally
            {
                CCommParameter.serverGrpNumber = grp;
                CCommParameter.netPar.udpPort = port;
            }
        }

        [Fact]
        public void ConvertWavMP3WritesAnMp3WhoseFramesHoldTheWavsSamples()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wav2mp3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // 2 * 44100 + 123 = 88323 samples is two seconds plus a remainder that is not a
                // whole frame, so the encoder has to pad the last frame.
                const int rate = 44100, samples = 2 * 44100 + 123;
                string wav = Path.Combine(dir, "tone.wav");
                using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
                {
                    // This writes a 44-byte PCM header: the RIFF size is 36 plus the data length,
                    // and the format is mono 16-bit, so the byte rate is rate * 2 and the block
                    // align is 2.
                    w.Write("RIFF"u8.ToArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8.ToArray());
                    w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                    w.Write("data"u8.ToArray()); w.Write(samples * 2);
                    for (int i = 0; i < samples; i++)
                    {
                        w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
                    }
                }

                // As wavconvertertomp3's thread calls it when no output folder was picked.
                Assert.True(new global::SelmeTro.WavToMp3.WavToMp3().ConvertWavMP3(wav, true, dir + @"\"));

                // Walk the MPEG audio frames from the first byte to the last.
                byte[] mp3 = File.ReadAllBytes(Path.Combine(dir, "tone.mp3"));
                // These are the MPEG Layer III bit-rate tables, indexed by the top four bits of
                // the third header byte: the first for MPEG-1, the second for MPEG-2 and 2.5.
                int[] kbps1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
                int[] kbps2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
                int pos = 0, decoded = 0;
                while (pos < mp3.Length)
                {
                    // The frame sync is 0xFF plus the top three bits of the next byte. The mask
                    // 0xE6 also keeps the layer bits, and 0xE2 requires Layer III, so a tag or
                    // trailing data fails at its first byte.
                    Assert.True(pos + 4 <= mp3.Length && mp3[pos] == 0xFF && (mp3[pos + 1] & 0xE6) == 0xE2, "no Layer III frame at " + pos);
                    bool mpeg1 = (mp3[pos + 1] & 0x18) == 0x18;
                    // The rate index gives 44100, 48000 or 32000 Hz. That rate is halved for
                    // MPEG-2 (version bits 10) and quartered for MPEG-2.5.
                    int sr = new[] { 44100, 48000, 32000 }[(mp3[pos + 2] >> 2) & 3] / (mpeg1 ? 1 : ((mp3[pos + 1] & 0x18) == 0x10 ? 2 : 4));
                    int br = (mpeg1 ? kbps1 : kbps2)[mp3[pos + 2] >> 4] * 1000;
                    Assert.Equal(rate, sr);
                    // This is the Layer III frame length. At MPEG-1, 128 kbps and 44100 Hz it is
                    // 144 * 128000 / 44100 = 417 bytes, plus one when the padding bit is set.
                    pos += (mpeg1 ? 144 : 72) * br / sr + ((mp3[pos + 2] >> 1) & 1);
                    decoded += mpeg1 ? 1152 : 576;
                }
                // Landing exactly on the file length shows that the frames cover the whole file,
                // with no gap or tail.
                Assert.Equal(mp3.Length, pos);
                // LAME adds 576 samples of encoder delay and pads the end to whole frames.
                Assert.InRange(decoded, samples + 576, samples + 576 + 2 * 1152);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void ExcelOperationReadsBackTheTimingSheetsItWrote(string ext)
        {
            // A fresh name on every run means no older file can be met, and the theory repeats the
            // test for both workbook formats.
            string file = Path.Combine(Path.GetTempPath(), "timing-" + Guid.NewGuid().ToString("N") + ext);
            try
            {
                // As LTimeProcessWndPrompt.TimingExportThread writes them.
                DataTable dt = new DataTable();
                foreach (string h in XmlOperation.strExcelTimingContextTableH)
                {
                    dt.Columns.Add(h, typeof(string));
                }
                // Each row holds one value per header column. Column 15 of the first row names the
                // song sheet written below.
                dt.Rows.Add("Morning", "Bell", "0", "08:00:00", "True", "08:05:00", "0", "0", "1", "239.255.1.1", "5000", "44100", "16", "3", "80", "Tracks1-1", "no");
                dt.Rows.Add("Morning", "Noon", "1", "12:00:00", "False", "12:00:00", "1", "2", "0", "239.255.1.2", "5002", "22050", "8", "1", "100", "no", "Terminals1-2");
                DataTable songs = new DataTable();
                songs.Columns.Add("No.", typeof(string));
                songs.Columns.Add("Name", typeof(string));
                songs.Rows.Add("1", "C:\\music\\上课.mp3");
                songs.Rows.Add("2", "bell.wav");
                using (ExcelOperation eHelper = new ExcelOperation(file))
                {
                    eHelper.OpenExcelFile(true);
                    eHelper.AddSheetAndContext(dt, "TimingTasks", "Tracks", "Terminals");
                    eHelper.AddSheetAndWSongTerminal(songs, "Tracks1-1", false);
                    eHelper.CloseExcelFile();
                }

                // As TimingImportThread reads them: the program sheet, then the sheet a cell names.
                using (ExcelOperation eHelper = new ExcelOperation(file))
                {
                    DataTable back = eHelper.ExcelToDataTable("TimingTasks", true);
                    // Names and cells are compared as strings, so a read that turned "0", "True"
                    // or times into other types would fail.
                    Assert.Equal(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName), back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                    Assert.Equal(dt.Rows.Cast<DataRow>().Select(r => r.ItemArray), back.Rows.Cast<DataRow>().Select(r => r.ItemArray));
                    // This follows the sheet name stored in a cell, "Tracks1-1", as the import
                    // does.
                    DataTable backSongs = eHelper.ExcelToDataTable(back.Rows[0][15].ToString(), true);
                    Assert.Equal(songs.Rows.Cast<DataRow>().Select(r => r.ItemArray), backSongs.Rows.Cast<DataRow>().Select(r => r.ItemArray));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DhcpServerOffersFromItsRangeAndAcksTheRequestOfATerminalOnly()
        {
            // The test uses its own ports rather than 67 and 68, so it does not clash with a DHCP
            // service on the machine.
            const int serverPort = 46767, clientPort = 46768;
            // As TerminalView.DhcpAndTriggers' CreateDhcpServer sets it up, on loopback with the
            // test's ports.
            using CDhcpServer server = new CDhcpServer(IPAddress.Loopback, IPAddress.Parse("127.0.0.10"))
            {
                SubnetMask = IPAddress.Parse("255.0.0.0"),
                ClientMacFilter = "465444",
                ServerPort = serverPort,
                ClientPort = clientPort,
                BroadcastAddress = IPAddress.Loopback,
            };
            Assert.True(server.Start());
            using UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, clientPort));
            // Without this timeout, the receive for the unanswered DISCOVER would block forever;
            // with it, Receive throws SocketException.
            client.Client.ReceiveTimeout = 1000;
            IPEndPoint serverEP = new IPEndPoint(IPAddress.Loopback, serverPort), from = null;

            // A PC's DISCOVER gets no answer.
            client.Send(Dhcp(1, 0x11, new byte[] { 0x00, 0x1B, 0x21, 1, 2, 3 }, null), 300, serverEP);
            Assert.Throws<SocketException>(() => client.Receive(ref from));

            // The first three bytes of this MAC, written in hex, read "465444", the same as
            // ClientMacFilter; the PC's 00-1B-21 do not.
            byte[] mac = { 0x46, 0x54, 0x44, 0x01, 0x02, 0x03 };
            client.Send(Dhcp(1, 0x22, mac, null), 300, serverEP);
            byte[] offer = client.Receive(ref from);
            // Op 2 is a BOOTREPLY, and the low byte of the transaction id must echo 0x22.
            Assert.Equal(new byte[] { 2, 0x22 }, new[] { offer[0], offer[7] });
            // Option 53 is the message type, where 2 means OFFER. Option 54, the server
            // identifier, must be the server's loopback address.
            Assert.Equal(2, Option(offer, 53)[0]);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, Option(offer, 54));
            byte[] yiaddr = offer.Skip(16).Take(4).ToArray();
            Assert.InRange(yiaddr[3], 10, 254);
            Assert.Equal(new byte[] { 127, 0, 0 }, yiaddr.Take(3));

            client.Send(Dhcp(3, 0x33, mac, yiaddr), 300, serverEP);
            byte[] ack = client.Receive(ref from);
            // Type 5 is ACK, and it must grant the same address that was offered, taken from
            // yiaddr at bytes 16 to 19.
            Assert.Equal(5, Option(ack, 53)[0]);
            Assert.Equal(yiaddr, ack.Skip(16).Take(4));
            // Option 51 is the lease time, big-endian: 0x00015180 = 86400 seconds.
            Assert.Equal(new byte[] { 0, 1, 0x51, 0x80 }, Option(ack, 51));
            // TerminalView.DhcpAndTriggers' timer asks the terminals for their configuration when
            // this changes.
            Assert.Equal(1, server.LeaseVersion);
        }

        /// <summary>A 300-byte BOOTP request: DISCOVER (1) or REQUEST (3, asking for 'requested' from 127.0.0.1).</summary>
        static byte[] Dhcp(byte type, byte xid, byte[] mac, byte[] requested)
        {
            // The BOOTP header gets op 1, htype 1 (Ethernet) and hlen 6. Only the last byte of the
            // transaction id is set, and the hardware address starts at byte 28.
            byte[] p = new byte[300];
            p[0] = 1; p[1] = 1; p[2] = 6; p[7] = xid;
            mac.CopyTo(p, 28);
            // The magic cookie at 236 opens the options. Option 53 fills bytes 240 to 242, so the
            // next option starts at 243.
            new byte[] { 0x63, 0x82, 0x53, 0x63, 53, 1, type }.CopyTo(p, 236);
            int i = 243;
            if (requested != null)
            {
                // Option 50 (requested address) and option 54 (server identifier) each take two
                // bytes of code and length plus four of address, 12 bytes in all.
                new byte[] { 50, 4 }.Concat(requested).Concat(new byte[] { 54, 4, 127, 0, 0, 1 }).ToArray().CopyTo(p, i);
                i += 12;
            }
            p[i] = 255;
            return p;
        }

        static byte[] Option(byte[] p, byte code)
        {
            // The options are walked from byte 240 until the end option, each step skipping two
            // bytes plus the value's length. A code that is absent gives null.
            for (int i = 240; i < p.Length && p[i] != 255; i += 2 + p[i + 1])
            {
                if (p[i] == code)
                {
                    return p.Skip(i + 2).Take(p[i + 1]).ToArray();
                }
            }
            return null;
        }
    }
}
