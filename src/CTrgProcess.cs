/*
 * Holds trigger contexts waiting out their delay in trgTemp, and the CTrgExecute objects built for
 * started ones in exeTrg. AddTrgTask either starts a context at once or gives it a deadline in
 * whole seconds since this object was created. A one-second DispatcherTimer then starts each due
 * context and stops itself once the queue is empty. A context moves from trgTemp to exeTrg only
 * when a network adapter is present. The stop methods remove contexts from both collections and
 * clear the running flags that end the execute threads.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace SelmeTro
{
    public class CTrgProcess
    {

        private readonly byte EATCH_DETECTION_TIME = 1;

        private int curTimes;

        /// <summary>
        /// Reference point for delayEndTime and curTimes, both counted in whole seconds from it.
        /// </summary>
        private readonly DateTime timeBase = DateTime.Now;

        private IPAddress localIP;

        /// <summary>
        /// Ticks on its dispatcher every EATCH_DETECTION_TIME seconds while enabled; AddTrgTask
        /// starts it, and it is stopped when no delayed task remains.
        /// </summary>
        private DispatcherTimer trgTaskTimer;

        public ObservableCollection<CTrgContactContext> trgTemp = new ObservableCollection<CTrgContactContext>();
        public ObservableCollection<CTrgExecute> exeTrg = new ObservableCollection<CTrgExecute>();

        public CTrgProcess(IPAddress ipadr)
        {
            this.localIP = ipadr;
            trgTaskTimer = new DispatcherTimer();
            trgTaskTimer.Tick += new EventHandler(this.TrgStartupDet);
            trgTaskTimer.Interval = new System.TimeSpan(0, 0, 0, (int)EATCH_DETECTION_TIME);
        }



        public void AddTrgTask(CTrgContactContext trgBuf)
        {
            this.trgTemp.Add(trgBuf);
            // Delays of 2 seconds or less start at once. Longer ones become a deadline counted in
            // seconds since this object was created.
            if (trgBuf.DelayTime > 2)
            {
                // Example: added 10 seconds after construction with DelayTime 5, delayEndTime
                // becomes 15, and the first tick with at least 16 elapsed seconds starts the task.
                trgBuf.delayEndTime = (int)(DateTime.Now - timeBase).TotalSeconds + trgBuf.DelayTime;
                if (!trgTaskTimer.IsEnabled)
                {
                    trgTaskTimer.Start();
                }
            }
            else
            {
                // Without a network adapter the context is logged and left in trgTemp, and the
                // timer is not started for it here.
                if (CCommParameter.netPar.netCard.adapterInformation.Count == 0)
                {
                    CCommParameter.LogInstance.WriteLog("When the fire alarm is started, the network card is found to be out of order.");
                }
                else
                {
                    CTrgExecute trgTask = new CTrgExecute(trgBuf, this.localIP);
                    this.exeTrg.Add(trgTask);
                    // ExecuteTrgTask can block this thread for its pre-start pause before it
                    // starts the worker threads.
                    trgTask.ExecuteTrgTask();
                    this.trgTemp.Remove(trgBuf);
                }
            }
        }





        private void TrgStartupDet(object sender, EventArgs e)
        {
            if (this.trgTemp.Count > 0)
            {
                curTimes = (int)(DateTime.Now - timeBase).TotalSeconds;
                // det advances only when nothing is removed, since RemoveAt shifts the next
                // context into the same index.
                for (int det = 0; det < this.trgTemp.Count; )
                {
                    // The +1 starts a task one second after its deadline: with delayEndTime 15 it
                    // starts once 16 seconds have elapsed.
                    if ((this.trgTemp[det].delayEndTime + 1) <= curTimes)
                    {
                        // A due context with no adapter stays queued and is logged again on every
                        // tick.
                        if (CCommParameter.netPar.netCard.adapterInformation.Count == 0)
                        {
                            CCommParameter.LogInstance.WriteLog("When the fire alarm is started, the network card is found to be out of order.");
                            det++;
                        }
                        else
                        {
                            CTrgExecute trgTask = new CTrgExecute(this.trgTemp[det], this.localIP);
                            this.exeTrg.Add(trgTask);
                            trgTask.ExecuteTrgTask();
                            this.trgTemp.RemoveAt(det);
                        }
                    }
                    else
                    {
                        det++;
                    }
                }
            }
            else
            {
                if (trgTaskTimer.IsEnabled)
                {
                    trgTaskTimer.Stop();
                }
            }
        }



        public void StopCurRunningTrgTask()
        {
            if (trgTaskTimer.IsEnabled)
            {
                trgTaskTimer.Stop();
            }

            if (this.trgTemp.Count > 0)
            {
                this.trgTemp.Clear();
            }

            // Removes index 0 on each pass until the collection is empty. The cleared flags make
            // each task's threads finish on their own, the RTP thread still sending its stop
            // commands, and nothing here waits for them.
            for (int i = 0; i < exeTrg.Count; )
            {
                this.exeTrg[i].rtcpTrgRunningFlag = false;
                this.exeTrg[i].rtpTrgRunningFlag = false;
                this.exeTrg.RemoveAt(i);
            }
        }

        private byte[] TrgStopGetOutputTerminalIdList(CTrgContactContext tct)
        {
            byte[] tidBuf = new byte[tct.OutTerminalList.Count * 2];

            for (int i = 0; i < tct.OutTerminalList.Count; i++)
            {
                tidBuf[i * 2] = (byte)((tct.OutTerminalList[i].tID >> 0));
                tidBuf[i * 2 + 1] = (byte)((tct.OutTerminalList[i].tID >> 8));
            }

            return tidBuf;
        }

        /// <summary>
        /// Only the first queued match and the first executing match are removed. The executing one
        /// gets a single stop command with two-byte terminal ids, passing its RTCP socket and
        /// endpoint, before its flags are cleared. Its RTP thread then sends its own stop commands
        /// as well.
        /// </summary>
        public void StopSpecifyTrgTask(string strMac, int pos)
        {
            for (int i = 0; i < this.trgTemp.Count; i++)
            {
                if ((strMac == this.trgTemp[i].strMac) && (this.trgTemp[i].trgPoint == pos))
                {
                    this.trgTemp.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < this.exeTrg.Count; i++)
            {
                if ((strMac == this.exeTrg[i].exeTrg.strMac) && (this.exeTrg[i].exeTrg.trgPoint == pos))
                {
                    CommFunction.PacketAndSendTrgCmd(eServerCmd.SYSTEM_TRG_STOP_TRG, RtpPayloadType.PCMA, this.exeTrg[i].trgRtcp, this.exeTrg[i].trgRctpEndPoint, this.exeTrg[i].exeTrg, TrgStopGetOutputTerminalIdList(this.exeTrg[i].exeTrg));
                    this.exeTrg[i].rtcpTrgRunningFlag = false;
                    this.exeTrg[i].rtpTrgRunningFlag = false;
                    this.exeTrg.RemoveAt(i);

                    break;
                }
            }

            if ((this.trgTemp.Count == 0) && this.trgTaskTimer.IsEnabled)
            {
                this.trgTaskTimer.Stop();
            }
        }

        /// <summary>
        /// True when either collection holds a context with the same strMac and trgPoint.
        /// </summary>
        public bool SpecifyTrgAlreadyRun(string strMac, int pos)
        {
            for (int i = 0; i < this.trgTemp.Count; i++)
            {
                if ((this.trgTemp[i].strMac == strMac) && (this.trgTemp[i].trgPoint == pos))
                {
                    return true;
                }
            }

            for (int i = 0; i < this.exeTrg.Count; i++)
            {
                if ((this.exeTrg[i].exeTrg.strMac == strMac) && (this.exeTrg[i].exeTrg.trgPoint == pos))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class CSelParentOrSubNode
    {
        public bool pFlag { get; set; }
        public bool subFlag { get; set; }
        public int pPos { get; set; }
        public int subPos { get; set; }



        public CSelParentOrSubNode()
        {
            this.pFlag = false;
            this.subFlag = false;
            this.pPos = 0;
            this.subPos = 0;

        }
    }


 
}
