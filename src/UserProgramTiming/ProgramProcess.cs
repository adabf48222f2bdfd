/*
 * Runs a schedule of timed audio programs from a DispatcherTimer that ticks once a second. Each
 * tick finds entries whose start second falls in the window since the previous tick and starts
 * each as a TimingProgramPara kept in programPara. It also queues stop times and stops matching
 * runs once their time has passed. Status from each run comes back through ProgramExeStMsg, which
 * drops finished runs and forwards the status to exeStatusHandlerMsg. The tick,
 * UpdateTimgingProgram, ExecuteSpeicfyProgaram and StopSpecifyProgram all hold synlock while they
 * work on the lists.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using System.Net;
using SelmeTro.WavToMp3;

namespace SelmeTro.UserProgramTiming
{
    public class ProgramProcess
    {
        public delegate void ProgramExeStHandlerCallBackMsg(CTimingProgramExeSt st);

        public IPAddress localIP;      

        /// <summary>
        /// tTimes and curTimes are scratch values in seconds since midnight, reused for each
        /// comparison; lastTimes is the last second checked, and -1 means no tick has run yet.
        /// </summary>
        int tTimes;          
        int curTimes;       
        int lastTimes = -1;
        public ObservableCollection<CUserTimingContext> exeProgram;
        /// <summary>
        /// Due entries are gathered here during the scan, started after it, then cleared in the
        /// same tick.
        /// </summary>
        ObservableCollection<CUserTimingContext> exeProgramBuf;
        /// <summary>
        /// Pending stops, matched to running programs by name.
        /// </summary>
        ObservableCollection<CTImProgramEndParameter> exeEndProgramBuf;
        /// <summary>
        /// Runs that have been started and not yet removed, both timed and manual.
        /// </summary>
        public ObservableCollection<TimingProgramPara> programPara;
        private DispatcherTimer taskDetTimer;

        public event ProgramProcess.ProgramExeStHandlerCallBackMsg exeStatusHandlerMsg;

        /// <summary>
        /// The tick interval in seconds. TIM_MDF is the look-ahead in seconds, and MAX_CATCH_UP is
        /// the largest gap between ticks that is still caught up.
        /// </summary>
        private readonly int EATCH_DETECTION_TIME = 1;
        private readonly int TIM_MDF = 1;
        private readonly int MAX_CATCH_UP = 5;
        private Object synlock = new Object();

        /// <summary>
        /// The timer starts here with an empty schedule. A DispatcherTimer raises Tick on the
        /// dispatcher of the thread that created it.
        /// </summary>
        public ProgramProcess(IPAddress ipadr)
        {
            exeProgram = new System.Collections.ObjectModel.ObservableCollection<SelmeTro.CUserTimingContext>();
            exeProgramBuf = new System.Collections.ObjectModel.ObservableCollection<SelmeTro.CUserTimingContext>();
            exeEndProgramBuf = new System.Collections.ObjectModel.ObservableCollection<SelmeTro.UserProgramTiming.CTImProgramEndParameter>();
            programPara = new System.Collections.ObjectModel.ObservableCollection<SelmeTro.UserProgramTiming.TimingProgramPara>();

            localIP = ipadr;
            taskDetTimer = new DispatcherTimer();
            taskDetTimer.Tick += new EventHandler(ProgramStartupDet);
            taskDetTimer.Interval = new TimeSpan(0, 0, 0, EATCH_DETECTION_TIME);
            taskDetTimer.Start();
        }

        /// <summary>
        /// Stopping the timer halts detection only; runs already in programPara go on. Each entry
        /// is given to UserTimingContextCopye along with a fresh CUserTimingContext, and the fresh
        /// object is stored. Resetting lastTimes makes the next tick check just one second. When
        /// the new list is empty, the timer stays stopped until a later update brings entries.
        /// </summary>
        public void UpdateTimgingProgram(ObservableCollection<CUserTimingContext> newPragrams, IPAddress ipadr)
        {
            taskDetTimer.Stop();

            localIP = ipadr;
            lock (synlock)
            {
                lastTimes = -1;
                exeProgram.Clear();
                foreach (CUserTimingContext ctc in newPragrams)
                {
                    CUserTimingContext c = new CUserTimingContext();
                    ctc.UserTimingContextCopye(c);
                    exeProgram.Add(c);
                }
            }
            if(exeProgram.Count > 0)
                taskDetTimer.Start();
        }

        /// <summary>
        /// Converts "hh:mm:ss" to seconds since midnight, e.g. "08:30:15" gives 8*3600 + 30*60 + 15
        /// = 30615. A part that fails to parse counts as 0, and a string with fewer than three
        /// parts throws IndexOutOfRangeException. s2 is reused for the seconds part.
        /// </summary>
        private int TimesGetSec(string str)
        {
            string[] ss = str.Split(':');
            int s1, s2,s3;

            int.TryParse(ss[0], out s1);
            int.TryParse(ss[1], out s2);

            s3 = s1 * 3600 + s2 * 60;
            int.TryParse(ss[2], out s2);

            s3 += s2;
            return s3;
        }

        public void ProgramStartupDet(object sender, EventArgs e)
        {
            lock (synlock)
            {
                if (exeProgram != null)
                {
                    // Looks one second ahead, so a start time of 30615 matches when the clock reads
                    // 30614, one tick early; at 23:59:59 it checks 00:00:00 of the next day.
                    DateTime ahead = DateTime.Now.AddSeconds(TIM_MDF);
                    curTimes = ahead.Hour * 3600 + ahead.Minute * 60 + ahead.Second;
                    // Starts run for every second after the last one checked, also across
                    // midnight, so a tick that drifts past a second still starts its programs.
                    // The first tick, and the first after a gap longer than MAX_CATCH_UP seconds
                    // (sleep, a clock change, a held-up UI thread), checks only the current second.
                    int gap = (curTimes - lastTimes + 24 * 3600) % (24 * 3600);
                    if (lastTimes < 0 || gap > MAX_CATCH_UP)
                        gap = 1;
                    // This makes the window (curTimes - gap, curTimes]. For example, lastTimes
                    // 30612 and curTimes 30615 give gap 3, so the starts checked are 30613 to
                    // 30615. When gap is forced to 1, only curTimes matches.
                    lastTimes = curTimes - gap;
                    foreach (var od in exeProgram)
                    {
                        // Entries with ExeMode 0 and entries whose RunningFlag is 1 are skipped.
                        if (((od.ExeMode != 0) && od.RunningFlag != 1))
                        {
                            if (od.ExeMode == 3)
                            {
                                // Bit n of WeekSel stands for DayOfWeek n, with Sunday as 0, so a
                                // WeekSel of 0x02 allows Monday only. The weekday comes from the
                                // look-ahead time, so at 23:59:59 on Saturday it is Sunday's bit
                                // that counts.
                                if ((od.WeekSel & (byte)(1 << ((byte)ahead.DayOfWeek))) == 0)
                                    continue;
                            }

                            tTimes = TimesGetSec(od.StrStartupTime);
                            if (tTimes > lastTimes && tTimes <= curTimes)
                            {
                                // With no network adapter the start is only logged. Because
                                // lastTimes moves past this second, the entry is not tried again
                                // until its next start time.
                                if (CCommParameter.netPar.netCard.adapterInformation.Count == 0)
                                    CCommParameter.LogInstance.WriteLog("When executing the timing program, the network card was found to be out of order.");
                                else
                                {
                                    exeProgramBuf.Add(od);
                                    // A positive StopTimeFlag queues a stop for this name at
                                    // StrStopTime.
                                    if (od.StopTimeFlag > 0)
                                    {
                                        CTImProgramEndParameter pTim = new CTImProgramEndParameter();
                                        pTim.SetProgramPara(od.ProgramName, od.StrStopTime);

                                        exeEndProgramBuf.Add(pTim);
                                    }
                                }
                            }
                        }
                    }
                    lastTimes = curTimes;

                    foreach (var od in exeProgramBuf)
                    {
                        SelmeTro.UserProgramTiming.TimingProgramPara nExeObj = new TimingProgramPara();
                        // The status handler is attached before the task starts, so every status
                        // the run reports reaches ProgramExeStMsg. Setting programName here is
                        // what lets the stop queue below find this run.
                        nExeObj.exeStHandlerMsg += new TimingProgramPara.ProgramExeStHandlerMsg(ProgramExeStMsg);

                        od.UserTimingContextCopye(nExeObj.userTContext);
                        nExeObj.programName = od.ProgramName;
                        nExeObj.localIP = localIP;
                        nExeObj.runningSt.manualOrAutoProgram = 0;
                        programPara.Add(nExeObj);
                        nExeObj.StartUpCurProgramTask();
                    }

                    if (exeProgramBuf.Count > 0)
                        exeProgramBuf.Clear();

                    // Stops are compared with the clock second with no look-ahead. A queue entry
                    // stays until a run with its name is found; after a removal, i is not advanced
                    // because the next entry has shifted into slot i.
                    int i = 0;
                    while (i < exeEndProgramBuf.Count())
                    {
                        tTimes = TimesGetSec(exeEndProgramBuf[i].GetProgramExetime());
                        curTimes = (DateTime.Now.Hour) * 3600 + (DateTime.Now.Minute) * 60 + DateTime.Now.Second;
                        if (tTimes <= curTimes)
                        {
                            bool found = false;
                            for (int j = 0; j < programPara.Count(); j++)
                            {
                                // Only the first run with the matching name is stopped, reported
                                // and removed, and the loop breaks right after the removal.
                                if (exeEndProgramBuf[i].GetProgramName() == programPara[j].programName)
                                {
                                    programPara[j].Stop();
                                    exeEndProgramBuf.RemoveAt(i);
                                    programPara[j].runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;

                                    exeStatusHandlerMsg(programPara[j].runningSt);
                                    found = true;
                                    if (programPara.Count() <= 0)
                                        break;
                                    programPara.RemoveAt(j);
                                    break;
                                }
                            }
                            if (!found)
                                i++;
                        }
                        else
                            i++;
                    }
                    // With no runs left, any stop entries still waiting are dropped.
                    if (exeEndProgramBuf.Count() > 0)
                    {
                        if (programPara.Count() <= 0)
                            exeEndProgramBuf.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// A running status is forwarded as it is. Any other status removes the first run whose
        /// context name matches before it is forwarded; if no run matches, that status is not
        /// forwarded.
        /// </summary>
        private void ProgramExeStMsg(CTimingProgramExeSt status)
        {
            int i = 0;          
            if (status.pesE != ProgramExeStEnum.PROGRAM_RUNNING)
            {
                foreach (var od in programPara)
                {
                    if (od.userTContext.ProgramName == status.programName)
                    {
                        // Removing a newly built delegate works because delegate equality compares
                        // the target and the method.
                        od.exeStHandlerMsg -= new TimingProgramPara.ProgramExeStHandlerMsg(ProgramExeStMsg);
                        od.userTContext = null;
                        if (programPara.Count() > 0)
                            programPara.RemoveAt(i);

                        exeStatusHandlerMsg(status);                        
                        break;
                    }
                    i++;
                }
            }
            else
                exeStatusHandlerMsg(status);
        }

        /// <summary>
        /// Only UpdateTimgingProgram restarts the timer, so timed starts stay off after this call.
        /// Every run is removed, including runs that were not in the running state, while the
        /// pending stops in exeEndProgramBuf are kept.
        /// </summary>
        public void StopCurRunningProgram()
        {
            taskDetTimer.Stop();
            foreach (var od in programPara)
            {
                if (od.runningSt.pesE == ProgramExeStEnum.PROGRAM_RUNNING)
                {
                    od.Stop();
                    od.runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;
                    exeStatusHandlerMsg(od.runningSt);
                }
                if (programPara.Count <= 0)
                    break;
            }

            int i = 0;
            while (i < programPara.Count)
            {
                programPara.RemoveAt(i);
            }
        }

        /// <summary>
        /// For each running program whose terminal list has this id, the startup command is sent
        /// again to that terminal.
        /// </summary>
        public void DetCurTimingIncludeSpecifyId(int id)
        {
            foreach (var od in programPara)
            { 
                if(od.runningSt.pesE == ProgramExeStEnum.PROGRAM_RUNNING)
                {
                    for (int j = 0; j < od.userTContext.OutTerminalList.Count; j++)
                    {
                        if (od.userTContext.OutTerminalList[j].tID == id)
                        {                       
                            // Holds the id as low byte then high byte, then the zone status; for
                            // example, id 300 gives 0x2C, 0x01.
                            byte[] term = new byte[3];
                            term[0] = (byte)(id);
                            term[1] = (byte)(id >> 8);
                            term[2] = od.userTContext.OutTerminalList[j].ZoneSelStatuse;

                            int i = 2;
                            // Starting with i at 2, the do-while sends twice.
                            do
                            {
                                od.TimePacketAndSendStartupPlayCmd(eServerCmd.AUDIO_STREAM_STARTUP_MARK, term);
                            }
                            while (--i > 0);

                            // This break leaves only the terminal loop, so for MP3 only the
                            // command is sent and the next program is still checked.
                            if (od.audio_type == SelmeTro.RtpPayloadType.MP3)
                                break;
                            try
                            {
                                // The sleep blocks the calling thread for eqtch_fpkt_delay_const
                                // milliseconds. After it, reissueBagBuf is sent twice to
                                // tRtpEndPoint, and any exception is written to the error log.
                                Thread.Sleep(od.eqtch_fpkt_delay_const);
                                i = 2;
                                do
                                {
                                    od.timeTxRtp.Send(od.reissueBagBuf, od.reissueBagBuf.Length, od.tRtpEndPoint);
                                }
                                while (--i > 0);
                            }
                            catch (Exception e)
                            {
                                CreateLogFiles bObj = new CreateLogFiles();
                                bObj.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, e.ToString() + " " + e.StackTrace + "  " + e.Source);
                            }                         
                            break;
                           
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Runs the given program at once, tagged as manual (1), and tracks it in programPara.
        /// Unlike the timed path, this does not assign programName, which is the field the tick's
        /// stop queue matches on.
        /// </summary>
        public void ExecuteSpeicfyProgaram(CUserTimingContext pctext, IPAddress ipadr)
        {
            lock (synlock)
            {
                TimingProgramPara progam = new TimingProgramPara();
                progam.exeStHandlerMsg += new TimingProgramPara.ProgramExeStHandlerMsg(ProgramExeStMsg);

                pctext.UserTimingContextCopye(progam.userTContext);
                progam.localIP = ipadr;
                progam.runningSt.manualOrAutoProgram = 1;
                programPara.Add(progam);
                progam.StartUpCurProgramTask();
            }
        }

        /// <summary>
        /// Stops, reports and removes only the first run whose context ProgramName matches. The
        /// break after RemoveAt keeps the foreach from enumerating the changed collection.
        /// </summary>
        public void StopSpecifyProgram(CUserTimingContext pctext)
        {
            lock (synlock)
            {
                int i = 0;
                foreach (var od in programPara)
                {
                    if (pctext.ProgramName == od.userTContext.ProgramName)
                    {
                        od.Stop();
                        od.runningSt.pesE = ProgramExeStEnum.PROGRAM_STOP;

                        exeStatusHandlerMsg(od.runningSt);
                        if (programPara.Count <= 0)
                            break;
                        programPara.RemoveAt(i);
                        break;
                    }
                    i++;
                }
            }
        }
    }
}
