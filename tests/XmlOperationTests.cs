/*
 * Checks that settings written through the static XmlOperation methods come back unchanged through
 * its readers. The areas covered are timing tasks and programs, users, system options, trigger
 * contacts and function keys, paging tasks and terminal groups. Each test replays the write calls
 * in the order the windows make them, then reads into new objects, so the assertions check what
 * the files hold. xUnit builds a new instance per test, and both the constructor and Dispose
 * delete the settings files. That way every test starts from missing files. Paths that
 * XmlOperation keeps in private static fields are read by reflection.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using SelmeTro;
using SelmeTro.login;
using SelmeTro.Other;
using SelmeTro.SysCfg;
using SelmeTro.TermianlEqtInfo;
using Xunit;

namespace SelmeTro.Tests
{
    /// <summary>
    /// Round trips of the XML settings files through XmlOperation, in the order the program's
    /// windows call it. Every file the program writes under the base folder is removed before and
    /// after each test.
    /// </summary>
    public class XmlOperationTests : IDisposable
    {
        /// <summary>
        /// Built once in the static initializer; if any named private field of XmlOperation is
        /// renamed, GetField returns null, GetValue throws, and no test in the class can start.
        /// </summary>
        static readonly string[] CfgPaths =
        {
            Path("usrCfgRootPath"), XmlOperation.timingTaskCfgPath, Path("usrTrgCfgRootPath"),
            Path("usrFnKeyCfgRootPath"), Path("sysAutoCfgRootPath"), Path("uwerInfoRootPath")
        };

        /// <summary>The path string the program built (a private field of XmlOperation).</summary>
        static string Path(string field) =>
            (string)typeof(XmlOperation).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public XmlOperationTests() => RemoveFiles();

        public void Dispose() => RemoveFiles();

        static void RemoveFiles()
        {
            // File.Delete raises no error for a file that is absent, which is the usual case when
            // the constructor runs.
            foreach (string p in CfgPaths)
                File.Delete(p);
            // FileDetAndCreate makes this folder (base folder + root element name).
            string dir = XmlOperation.strAppPath + Path("usrCfgRoot");
            // The folder is removed only when empty, so anything else placed in it is left alone.
            if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                Directory.Delete(dir);
        }

        static CGrpEqtInfo Terminal(int id, string name, byte zone) =>
            new CGrpEqtInfo(id, name, IPAddress.Parse("127.0.0." + id), 2007, 8, 1, zone);

        /// <summary>
        /// Only Name is set; the readers are checked on names and order alone.
        /// </summary>
        static ObservableCollection<CAudioFileInfo> Tunes(params string[] names) =>
            new ObservableCollection<CAudioFileInfo>(names.Select(n => new CAudioFileInfo { Name = n }));

        [Fact]
        public void TimingTaskWithProgramTunesAndTerminalsIsReadBack()
        {
            // TimingView: startup count, "add task", "add program" twice (AddTimingProgram with
            // empty lists and task index + 1), then the edits of the selected program.
            Assert.Equal(-1, XmlOperation.GetTimingTaskCtn());
            // Task id 1 and the name come back as TaskId and TaskName.
            XmlOperation.AddTimingTask("Task 1", 1);
            foreach (string name in new[] { "Program 1", "Program 2" })
            {
                CUserTimingContext upr = new CUserTimingContext
                {
                    ProgramName = name, StrStartupTime = "08:00:00", StrStopTime = "08:00:05",
                    TIpAdr = IPAddress.Parse("127.0.8.88"), TPort = 8888, ExeMode = 2,
                    GrpIP = IPAddress.Parse("239.255.7.27"), GrpPort = 25000, AudioPri = 150, Vol = 80
                };
                // Both programs go into task 1 with the same settings; only the name tells them
                // apart on read-back.
                XmlOperation.AddTimingProgram(upr, 0 + 1);
            }
            // Worked from the assertions: these two calls take the task number 1-based and the
            // program index 0-based, so 1, 1 is task 1's second program, and Program 1's song list
            // stays empty.
            XmlOperation.MdfTimingProgramAttributeTune(Tunes("C:\\music\\a.mp3", "C:\\music\\b.mp3"), 1, 1);
            XmlOperation.MdfTimingProgramAttributeTerminal(new ObservableCollection<CGrpEqtInfo> { Terminal(10, "Hall", 200), Terminal(11, "Gate", 1) }, 1, 1);
            // This call takes the task index 0-based (0 here) and the program index second,
            // reaching the same Program 2. By the assertions, the slots map as [8] ExeMode, [9]
            // WeekSel, [2] stop time, [14] Vol and [26] the recording flag.
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[8], "3", 0, 1);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[9], "34", 0, 1);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[2], "09:30:00", 0, 1);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[14], "55", 0, 1);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[26], "1", 0, 1);
            // Sets task 1's TaskStatus to 1.
            XmlOperation.MdfTimingTaskActiveState(1, 1);

            // Reload as TimingView's constructor does.
            int ctn = XmlOperation.GetTimingTaskCtn();
            // GetTimingTaskContext fills a list that already holds one CUserTimingTask per task on
            // file, so the list is sized from the count first.
            ObservableCollection<CUserTimingTask> tasks = new ObservableCollection<CUserTimingTask>();
            for (int i = 0; i < ctn; i++)
                tasks.Add(new CUserTimingTask());
            XmlOperation.GetTimingTaskContext(ref tasks);

            CUserTimingTask t = Assert.Single(tasks);
            Assert.Equal((1, "Task 1", 1), (t.TaskId, t.TaskName, t.TaskStatus));
            Assert.Equal(2, t.TimingTask.Count);
            Assert.Empty(t.TimingTask[0].PlaySongList);
            // Program 1 keeps ExeMode 2 from creation, showing the attribute edits reached only
            // Program 2.
            Assert.Equal(2, t.TimingTask[0].ExeMode);
            CUserTimingContext p = t.TimingTask[1];
            Assert.Equal(("Program 2", "08:00:00", "09:30:00"), (p.ProgramName, p.StrStartupTime, p.StrStopTime));
            // AudioPri 150 and GrpPort 25000 come from AddTimingProgram, untouched by the edits.
            Assert.Equal((3, 34, 55, 150, 25000), (p.ExeMode, p.WeekSel, p.Vol, p.AudioPri, p.GrpPort));
            Assert.Equal(IPAddress.Parse("239.255.7.27"), p.GrpIP);
            Assert.True(p.fmt.enable_rec_flag);
            Assert.Equal(new[] { "C:\\music\\a.mp3", "C:\\music\\b.mp3" }, p.PlaySongList.Select(s => s.Name));
            Assert.Equal(new[] { 10, 11 }, p.OutTerminalList.Select(o => o.tID));
            CGrpEqtInfo hall = p.OutTerminalList[0];
            Assert.Equal(("Hall", IPAddress.Parse("127.0.0.10"), 2007, 8, 1, (byte)200), (hall.tName, hall.tIP, hall.tPort, hall.tType, hall.ExtType, hall.ZoneSelStatuse));
        }

        [Fact]
        public void UserWithPasswordRightsAndTerminalsIsReadBackInClearWithoutDuplicates()
        {
            // UserLogin: no user yet, so the default administrator is written.
            Assert.True(XmlOperation.GetUserCtn() <= 0);
            CUserInfo admin = new CUserInfo();
            admin.SpecifyAdmin("admin");
            // The administrator is added at position 0 and the new user at 1, the order the load
            // returns them in.
            XmlOperation.AddAuser(admin, 0);

            // UerManagement "add user". UserInCode (uttsi) is set here only so that its encoded
            // value is on file; the program itself never fills it.
            CUserInfo cc = new CUserInfo();
            // SpecifyNormaluser(1) gives the name User1 and id 1; the edits below look up that
            // name, and UserID is later asserted as 1.
            cc.SpecifyNormaluser(1);
            cc.UserInCode = "5678";
            XmlOperation.AddAuser(cc, 1);
            // UserPermissionMdf: password and rights, by the old name; then the rename.
            XmlOperation.MdfSpeicfyUserAttributeCfg(CCommAES.AesEncode("1234"), XmlOperation.strUserInfoCfg[3], "User1");
            // By the assertions, slots 5 and 8 set to 1 are together the rights
            // LevelMdfTerminalCfg and LevelEditTimingProgram; the other levels stay 0.
            XmlOperation.MdfSpeicfyUserAttributeCfg("1", XmlOperation.strUserInfoCfg[5], "User1");
            XmlOperation.MdfSpeicfyUserAttributeCfg("1", XmlOperation.strUserInfoCfg[8], "User1");
            // Slot 2 renames the entry, so later lookups use Operator; the in-memory object is
            // renamed to match before MdfSpecifyUserT is given it.
            XmlOperation.MdfSpeicfyUserAttributeCfg("Operator", XmlOperation.strUserInfoCfg[2], "User1");
            cc.UserName = "Operator";
            // checkAllTerminal_Click, then addTerminalCallBack.
            XmlOperation.MdfSpeicfyUserAttributeCfg("0", XmlOperation.strUserInfoCfg[11], "Operator");
            foreach (int id in new[] { 21, 22 })
            {
                CUserMangerTerminal tsf = new CUserMangerTerminal { EqtID = id, IpAdr = IPAddress.Parse("10.0.1." + id), EqtType = 7, ExEqtType = 2, StrName = "Room " + id };
                // The icon text is derived from the terminal's types before the entry is added.
                tsf.StrEqtType = XmlOperation.BassedTypeGetIcon(tsf);
                cc.SelTerminal.Add(tsf);
            }
            // Writes cc's whole SelTerminal list, here ids 21 and 22.
            XmlOperation.MdfSpecifyUserT(cc);

            // The first load adds the users, a second load into the same list updates them.
            ObservableCollection<CUserInfo> users = new ObservableCollection<CUserInfo>();
            // Two passes over the same list: the second must update the entries in place, leaving
            // two users, not append copies.
            for (int load = 0; load < 2; load++)
            {
                XmlOperation.GetUserCfgInfo(ref users);

                Assert.Equal(new[] { "admin", "Operator" }, users.Select(u => u.UserName));
                CUserInfo u = users[1];
                Assert.Equal("1234", u.UserCode);
                Assert.Equal("5678", u.UserInCode);
                Assert.Null(users[0].UserCode);
                Assert.Equal((1, 0, 0, 1, 0, 0, 1), (u.LevelMdfTerminalCfg, u.LevelCreatePlayer, u.LevelServerCfg, u.LevelEditTimingProgram, u.LevelEditLog, u.LevelUser, u.UserID));
                Assert.False(u.AllTerminal);
                Assert.True(users[0].AllTerminal);
                Assert.Equal(new[] { 21, 22 }, u.SelTerminal.Select(s => s.EqtID));
                Assert.Equal(("Room 22", IPAddress.Parse("10.0.1.22"), 7, 2), (u.SelTerminal[1].StrName, u.SelTerminal[1].IpAdr, u.SelTerminal[1].EqtType, u.SelTerminal[1].ExEqtType));
            }

            // A change for a name not on file writes the logged-in user in its place; it loads.
            List<CUserInfo> saved = CLogonInfo.curUsers.ToList();
            CLogonInfo.curUsers.Clear();
            CUserInfo guest = new CUserInfo();
            guest.SpecifyNormaluser(2);
            CLogonInfo.curUsers.Add(guest);
            try
            {
                // With no Nobody entry on file, the result is a third user, User2, read back after
                // the first two with an empty terminal list.
                XmlOperation.MdfSpeicfyUserAttributeCfg("1", XmlOperation.strUserInfoCfg[1], "Nobody");
                XmlOperation.GetUserCfgInfo(ref users);
                Assert.Equal(new[] { "admin", "Operator", "User2" }, users.Select(x => x.UserName));
                Assert.Empty(users[2].SelTerminal);
            }
            finally
            {
                CLogonInfo.curUsers.Clear();
                // Restores the previous users in their previous order.
                saved.ForEach(CLogonInfo.curUsers.Add);
            }
        }

        [Fact]
        public void SysAutoCfgWrittenSlotBySlotIsReadBackIntoCSysAutoCtl()
        {
            // ServerCfg.InitWndParameter: the first read writes the defaults; each setting is then
            // saved by its slot.
            CSysAutoCtl ctl = new CSysAutoCtl();
            XmlOperation.GetSystemAutoCfgInfo(ref ctl);
            // Index pos of this array is written to slot pos, for slots 1 to 21; index 0 is never
            // written, because the loop starts at 1.
            string[] values =
            {
                null, "1", "1", "22:30:00", "1", "03:15:00", "2", "10.1.2.3", "1900", "0", "30", "1",
                "04:00:00", "1", "7", "250", "D:\\backup", "0", "12:00:00", "6000", "10.1.2.4", "1"
            };
            for (int pos = 1; pos < values.Length; pos++)
                XmlOperation.MdfSystemAutoCfgInfo(ctl, pos, values[pos]);

            // A new object is read, so the values can come only from the file, not from ctl.
            CSysAutoCtl b = new CSysAutoCtl();
            XmlOperation.GetSystemAutoCfgInfo(ref b);

            Assert.Equal(((byte)1, (byte)1, "22:30:00", (byte)1, "03:15:00", 2), (b.AutoRun, b.TimeShutdownEnable, b.StrShutdownTime, b.OsTimeRestartEnable, b.OsStrRestartTime, b.sWorkMode));
            Assert.Equal((IPAddress.Parse("10.1.2.3"), 1900, (byte)0, 30, (byte)1, "04:00:00"), (b.cenServerIpAdr, b.cenServerPort, b.ShowTimingExeInfo, b.TimeLiveCtn, b.sftTimeResetEnable, b.StrSftAutoResetTime));
            Assert.Equal(((byte)1, (byte)7, (byte)250, "D:\\backup", (byte)0, "12:00:00"), (b.eqtAddToMulTaskPrompt, b.terminlaDisplayCtl, b.logFilesBackAndClrCtl, b.strBackupPath, b.sftTimingEnable, b.StrsftTimingTime));
            Assert.Equal((6000, IPAddress.Parse("10.1.2.4"), 1), (b.serverPort, b.serverIpAdr, b.serverSt));
        }

        [Fact]
        public void TriggerContactAndFunctionKeyListsAreReadBack()
        {
            const string mac = "00:1a:2b:3c:4d:5e";
            // TerminalTrg: a drag-reorder of contact 1's tunes saves the tune list alone (no
            // terminal list), then Apply saves the tune list and the terminal list by their own
            // calls. FirePanel then saves contact 3 of the same terminal.
            XmlOperation.MdfTrgTuneOrTerminalList(mac, 1, Tunes("a.mp3", "b.mp3"), null, eXmlTrgMdfType.TUNE_LIST);
            // The reorder to b.mp3, a.mp3 must replace the earlier list rather than add to it, as
            // the read-back shows.
            XmlOperation.MdfTrgTuneOrTerminalList(mac, 1, Tunes("b.mp3", "a.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(5, "Hall", 3) }, eXmlTrgMdfType.TUNE_LIST);
            // Under TERMINAL_LIST the terminal list is written; contact 1 ends with terminal 5
            // alone.
            XmlOperation.MdfTrgTuneOrTerminalList(mac, 1, Tunes("b.mp3", "a.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(5, "Hall", 3) }, eXmlTrgMdfType.TERMINAL_LIST);
            // Contact 3's TUNE_LIST call carries one terminal and its TERMINAL_LIST call carries
            // two; the read-back of 6 and 7 matches the later TERMINAL_LIST call.
            XmlOperation.MdfTrgTuneOrTerminalList(mac, 3, Tunes("fire.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(6, "Stairs", 255) }, eXmlTrgMdfType.TUNE_LIST);
            XmlOperation.MdfTrgTuneOrTerminalList(mac, 3, Tunes("fire.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(6, "Stairs", 255), Terminal(7, "Exit", 1) }, eXmlTrgMdfType.TERMINAL_LIST);

            // TerminalView.IntercomMicAmpState / .ManualAddAndZones: each contact is read into
            // trgCfg[number - 1].
            CTerminalInfo tinfo = new CTerminalInfo { EqtMac = mac };
            // Looked up by tinfo.EqtMac; contact 2 is never written, so trgCfg[1] keeps an empty
            // tune list.
            XmlOperation.GetSpecifyTrgInfo(1, ref tinfo);
            XmlOperation.GetSpecifyTrgInfo(3, ref tinfo);
            Assert.Equal(new[] { "b.mp3", "a.mp3" }, tinfo.trgCfg[0].TuneList.Select(a => a.Name));
            Assert.Equal(new[] { 5 }, tinfo.trgCfg[0].OutTerminalList.Select(o => o.tID));
            Assert.Equal(new[] { "fire.mp3" }, tinfo.trgCfg[2].TuneList.Select(a => a.Name));
            Assert.Equal(new[] { 6, 7 }, tinfo.trgCfg[2].OutTerminalList.Select(o => o.tID));
            CGrpEqtInfo stairs = tinfo.trgCfg[2].OutTerminalList[0];
            // Zone 255, the largest byte value, must come back intact together with the other
            // fields Terminal built.
            Assert.Equal(("Stairs", IPAddress.Parse("127.0.0.6"), 2007, 8, 1, (byte)255), (stairs.tName, stairs.tIP, stairs.tPort, stairs.tType, stairs.ExtType, stairs.ZoneSelStatuse));
            Assert.Empty(tinfo.trgCfg[1].TuneList);

            // InternetCfg function-key Apply: terminal list then tune list per key (1-based); a
            // second Apply replaces the lists.
            for (int apply = 0; apply < 2; apply++)
            {
                // Keys are named by strings here but read back by number below; key 1 gets one
                // tune and terminal 8, key 2 gets two tunes and terminal 9.
                XmlOperation.FnKeyMdfTrgTuneOrTerminalList(mac, "1", Tunes("k1.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(8, "Office", 1) }, eXmlTrgMdfType.TERMINAL_LIST);
                XmlOperation.FnKeyMdfTrgTuneOrTerminalList(mac, "1", Tunes("k1.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(8, "Office", 1) }, eXmlTrgMdfType.TUNE_LIST);
                XmlOperation.FnKeyMdfTrgTuneOrTerminalList(mac, "2", Tunes("k2a.mp3", "k2b.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(9, "Lab", 2) }, eXmlTrgMdfType.TERMINAL_LIST);
                XmlOperation.FnKeyMdfTrgTuneOrTerminalList(mac, "2", Tunes("k2a.mp3", "k2b.mp3"), new ObservableCollection<CGrpEqtInfo> { Terminal(9, "Lab", 2) }, eXmlTrgMdfType.TUNE_LIST);
            }
            // Two keys after two Apply rounds: the second round updates the existing keys rather
            // than adding two more.
            Assert.Equal(2, XmlOperation.GetFnKeyCtn(mac));

            // TerminalView.KeysSdCardAndMenus: key number = count after adding the key.
            CSystCfgFn fk = new CSystCfgFn();
            // Key 2 is read by number; its zone 2 comes back as a byte.
            XmlOperation.FnKeyGetSpecifyFNInfo(mac, 2, ref fk);
            Assert.Equal(new[] { "k2a.mp3", "k2b.mp3" }, fk.TuneList.Select(a => a.Name));
            Assert.Equal(new[] { 9 }, fk.OutTerminalList.Select(o => o.tID));
            Assert.Equal((byte)2, fk.OutTerminalList[0].ZoneSelStatuse);
        }

        [Fact]
        public void PagingTaskAndTerminalGroupAreReadBack()
        {
            // TerminalView.GroupsAndPagingTasks CreateNetTask: the 15 attributes in npAttirbue
            // order, empty lists, id 1.
            CNetPlayGroupAttirbule a = new CNetPlayTaskParam().attirbule;
            // attirbule starts as the default of a new CNetPlayTaskParam; only these fields and
            // the format are set.
            a.taskName = "Play task 1";
            a.grpAdr = IPAddress.Parse("239.255.7.30");
            a.grpPort = 25010;
            (a.tuneIndex, a.playMode, a.playVol, a.audioPriorty, a.source, a.sourceIndex, a.isExpanded) = (2, 1, 68, 201, 1, 3, 1);
            (a.fmt.samplePreSec, a.fmt.bitSampleDeep, a.fmt.sampleChannel, a.fmt.samplePktLen, a.fmt.enable_rec_flag) = (44100, 24, 1, 512, true);
            // Strings in npAttirbue order, 15 of them, with the recording flag as 1 or 0; index 3
            // is playVol, the slot NetPlayMdfAttribute changes below.
            List<string> attName = new List<string>
            {
                a.taskName, a.tuneIndex.ToString(), a.playMode.ToString(), a.playVol.ToString(), a.audioPriorty.ToString(),
                a.grpAdr.ToString(), a.grpPort.ToString(), a.source.ToString(), a.sourceIndex.ToString(),
                a.fmt.samplePreSec.ToString(), a.fmt.bitSampleDeep.ToString(), a.fmt.sampleChannel.ToString(),
                a.fmt.samplePktLen.ToString(), a.isExpanded.ToString(), (a.fmt.enable_rec_flag ? 1 : 0).ToString()
            };
            // Task id 1, with empty tune and terminal lists that the calls below fill.
            XmlOperation.AddNetPlayNode(1, attName, new ObservableCollection<string>(), new List<string>());
            // NetPlayer: terminals added ("name/ip/port/id/type/exType/zone"), tunes added, volume
            // and group address changed.
            ObservableCollection<string> terminalEqtList = new ObservableCollection<string> { "Hall/127.0.0.10/2007/10/8/1/200" };
            XmlOperation.NetPlayMdfTerminalList(1, terminalEqtList);
            ObservableCollection<string> tuneList = new ObservableCollection<string> { "C:\\music\\a.mp3", "C:\\music\\b.mp3" };
            XmlOperation.NetPlayMdfTuneList(1, tuneList);
            terminalEqtList.Add("Gate/127.0.0.11/2007/11/8/0/1");
            // The whole list is written again with Gate added; read-back gives ids 10 and 11 once
            // each, so this write replaces the stored list.
            XmlOperation.NetPlayMdfTerminalList(1, terminalEqtList);
            // Volume 68 becomes 45.
            XmlOperation.NetPlayMdfAttribute(1, XmlOperation.npAttirbue[3], "45");
            XmlOperation.NetPlayMdfAttributeIpEndP(1, "239.255.7.34", "25014");

            // TerminalView AddSystemTerminalGroup twice, a terminal into the second group, its
            // rename and a zone selection change.
            XmlOperation.AddTerminalGrpNode(new CTerminalGroup { GroupName = "GROUP 1" });
            XmlOperation.AddTerminalGrpNode(new CTerminalGroup { GroupName = "GROUP 2" });
            // Position 1 is the second group, counted from 0, so GROUP 1 stays empty.
            XmlOperation.AddTerminalGrpSubNode(Terminal(30, "Lobby", 0), 1);
            XmlOperation.AddTerminalGrpSubNode(Terminal(31, "Bar", 0), 1);
            // pFlag with pPos 1 and attribute index 0 renames the second group to Ground floor.
            XmlOperation.ModifyAttribute(new CSelParentOrSubNode { pFlag = true, pPos = 1 }, "Ground floor", 0);
            // subFlag with pPos 1, subPos 1 and index 6 sets the zone of Bar, the second terminal
            // of that group, to 129; Lobby keeps 0.
            XmlOperation.ModifyAttribute(new CSelParentOrSubNode { subFlag = true, pPos = 1, subPos = 1 }, "129", 6);

            // TerminalView startup: count, allocate, read.
            int taskCtn = XmlOperation.GetSpecifyNodeCtn("NetPlay");
            ObservableCollection<CNetPlayTaskParam> tasks = new ObservableCollection<CNetPlayTaskParam>();
            for (int i = 0; i < taskCtn; i++)
                tasks.Add(new CNetPlayTaskParam());
            XmlOperation.GetAllNetPlayNode(ref tasks);

            CNetPlayTaskParam t = Assert.Single(tasks);
            Assert.Equal((1, "Play task 1", 45, IPAddress.Parse("239.255.7.34"), 25014), (t.attirbule.taskID, t.attirbule.taskName, t.attirbule.playVol, t.attirbule.grpAdr, t.attirbule.grpPort));
            Assert.Equal((2, 1, 201, 1, 3, 1), (t.attirbule.tuneIndex, t.attirbule.playMode, t.attirbule.audioPriorty, t.attirbule.source, t.attirbule.sourceIndex, t.attirbule.isExpanded));
            Assert.Equal((44100, 24, 1, 512), (t.attirbule.fmt.samplePreSec, t.attirbule.fmt.bitSampleDeep, t.attirbule.fmt.sampleChannel, t.attirbule.fmt.samplePktLen));
            Assert.True(t.attirbule.fmt.enable_rec_flag);
            // Compared element by element, both tune paths in order.
            Assert.Equal(tuneList, t.tuneList);
            Assert.Equal(new[] { 10, 11 }, t.ternminalList.Select(o => o.eqtNum));
            CNetPlayTerminalList hall = t.ternminalList[0];
            Assert.Equal(("Hall", IPAddress.Parse("127.0.0.10"), 2007, 8, 1, (byte)200), (hall.terminalName, hall.ipAdr, hall.port, hall.eqtType, hall.eqtTypeEx, hall.selZone));

            // Terminal groups are counted, allocated and read the same way.
            int grpCtn = XmlOperation.GetSpecifyNodeCtn("TerminalGrp");
            ObservableCollection<CTerminalGroup> groups = new ObservableCollection<CTerminalGroup>();
            for (int i = 0; i < grpCtn; i++)
                groups.Add(new CTerminalGroup());
            XmlOperation.ReadAllTerminalGrpNode(ref groups);

            Assert.Equal(new[] { "GROUP 1", "Ground floor" }, groups.Select(g => g.GroupName));
            Assert.Empty(groups[0].GrpTerminalInfo);
            Assert.Equal(new[] { 30, 31 }, groups[1].GrpTerminalInfo.Select(o => o.tID));
            Assert.Equal(((byte)0, (byte)129), (groups[1].GrpTerminalInfo[0].ZoneSelStatuse, groups[1].GrpTerminalInfo[1].ZoneSelStatuse));
            Assert.Equal(("Bar", IPAddress.Parse("127.0.0.31"), 2007), (groups[1].GrpTerminalInfo[1].tName, groups[1].GrpTerminalInfo[1].tIP, groups[1].GrpTerminalInfo[1].tPort));
        }
    }
}
