/*
 * Hosts a time-and-date editor with three two-digit text boxes for hour, minute and second beside
 * a date picker, plus up and down buttons that step whichever field last got focus. Pressing a
 * button starts a 50 ms dispatcher timer. A short click steps once through the Click handler.
 * Holding past the delay makes the timer repeat the step and tells Click to skip its own. Steps
 * carry from seconds into minutes into hours, and hours wrap within 0–23 without touching the
 * date. Typed text is filtered and range-checked against the field that indexPos names, so
 * indexPos must be set before any box's text is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Globalization;

namespace SelmeTro.UsreTimingControl
{
    public partial class TimingCtl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Default value, formatted invariantly as "HH:mm:ss yyyy/MM/dd"; the parameterless
        /// constructor parses it and LoadintDefaultParameter falls back to it.
        /// </summary>
        public string dateTime = DateTime.Now.ToString("HH:mm:ss yyyy/MM/dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Which field the up/down buttons act on; with MDF_DAY selected, AddCtl and SubbCtl change
        /// nothing.
        /// </summary>
        private enum eMdfTimeIndex
        {
            MDF_HOUR,
            MDF_MINUTE,
            MDF_SEC,
            MDF_DAY,
        }

        private eMdfTimeIndex indexPos;

        private DispatcherTimer btnUpandDownTimer;
        /// <summary>
        /// With the 50 ms tick, 20 ticks means about one second of holding before auto-repeat
        /// begins.
        /// </summary>
        private readonly UInt32 delayCtn = 20;
        private UInt32 holdTickCount;
        /// <summary>
        /// Set once the timer has stepped on its own, so the Click raised on release does not add
        /// one more step.
        /// </summary>
        private Boolean startupAddorSubbFlag;
        private Boolean upordwFlag;
        private Boolean dayInitFlag = true;
        public TimingCtl()
        {
            InitializeComponent();
            InitializeVariable(dateTime);
        }

        public TimingCtl(string str, bool dayDisableFlag)
        {
            InitializeComponent();
            InitializeVariable(str);
            // A true dayDisableFlag locks the date picker so only the time can be changed.
            dpickerCtl.IsEnabled = !dayDisableFlag;
            dayInitFlag = !dayDisableFlag;
        }

        private void InitializeVariable(string strt)
        {
            // Registered with handledEventsToo set to true so the press is still seen after the
            // button marks the event handled.
            btnUpCtl.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(btnUpCtl_MouseLeftButtonDown), true);
            btnDwctl.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(btnDwctl_MouseLeftButtonDown), true);

            // InitialParameter returns true on failure; the user is then told, and the default
            // from dateTime is shown instead.
            if (InitialParameter(strt) == true)
            {
                MessageBox.Show(this.FindResource("panel_timingminsecdetparamerror") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                LoadintDefaultParameter();
            }

        }

        /// <summary>
        /// Expects "H:m:s date", separated by a single space, the date in the current culture's
        /// format (callers pass DateTime.Now.ToShortDateString()). Returns true if any part fails
        /// to parse or is out of range. The input must contain a space, or the indexing below
        /// throws.
        /// </summary>
        private bool InitialParameter(string str)
        {
            string[] tempSta = str.Split(' ');
            DateTime ymd;

            int hourVal = 0;
            int minuteVal = 0;
            int secondVal = 0;
            string[] hmsSta = tempSta[0].Split(':');

            if (DateTime.TryParse(tempSta[1], out ymd) == false)
                return true;

            if (hmsSta.Length < 3 || int.TryParse(hmsSta[0], out hourVal) == false)
                return true;

            if (int.TryParse(hmsSta[1], out minuteVal) == false)
                return true;

            if (int.TryParse(hmsSta[2], out secondVal) == false)
                return true;

            if (hourVal > 23 || minuteVal > 59 || secondVal > 59)
                return true;

            dpickerCtl.Text = tempSta[1];
            // indexPos is set before each box is written because the write raises TextChanged,
            // whose check uses indexPos to pick the 23 or 59 limit; it is left at MDF_SEC
            // afterwards.
            indexPos = eMdfTimeIndex.MDF_HOUR;
            // Formatted as two digits, so "7" becomes "07".
            tboxHourCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[0]));
            indexPos = eMdfTimeIndex.MDF_MINUTE;
            tboxMinuteCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[1]));
            indexPos = eMdfTimeIndex.MDF_SEC;
            tboxSecCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[2]));

            return false;

        }

        private void LoadintDefaultParameter()
        {
            string[] tempSta = dateTime.Split(' ');
            string[] hmsSta = tempSta[0].Split(':');

            dpickerCtl.Text = tempSta[1];

            indexPos = eMdfTimeIndex.MDF_HOUR;
            tboxHourCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[0]));

            indexPos = eMdfTimeIndex.MDF_MINUTE;
            tboxMinuteCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[1]));

            indexPos = eMdfTimeIndex.MDF_SEC;
            tboxSecCtl.Text = string.Format("{0:D2}", int.Parse(hmsSta[2]));

        }

        /// <summary>
        /// Steps the focused field up by one and cascades carries: stepping seconds on 23:59:59
        /// gives 00:00:00, each wrap reported by HourMSAddDetCtl feeding the next field up. Focus
        /// returns to the stepped box with its text selected.
        /// </summary>
        private void AddCtl()
        {
            if (indexPos == eMdfTimeIndex.MDF_HOUR)
            {
                HourMSAddDetCtl(tboxHourCtl, 24);
                tboxHourCtl.Focus();
                tboxHourCtl.SelectAll();
            }
            else if (indexPos == eMdfTimeIndex.MDF_MINUTE)
            {
                if (HourMSAddDetCtl(tboxMinuteCtl, 60))
                {
                    HourMSAddDetCtl(tboxHourCtl, 24);
                }
                tboxMinuteCtl.Focus();
                tboxMinuteCtl.SelectAll();
            }
            else if (indexPos == eMdfTimeIndex.MDF_SEC)
            {
                if (HourMSAddDetCtl(tboxSecCtl, 60))
                {
                    if (HourMSAddDetCtl(tboxMinuteCtl, 60))
                    {
                        HourMSAddDetCtl(tboxHourCtl, 24);
                    }
                }
                tboxSecCtl.Focus();
                tboxSecCtl.SelectAll();
            }
        }

        /// <summary>
        /// Mirror of AddCtl: stepping seconds down on 00:00:00 borrows through every field and
        /// gives 23:59:59.
        /// </summary>
        private void SubbCtl()
        {
            if (indexPos == eMdfTimeIndex.MDF_HOUR)
            {
                HourMSSubbDetCtl(tboxHourCtl, 24);
                tboxHourCtl.Focus();
                tboxHourCtl.SelectAll();
            }
            else if (indexPos == eMdfTimeIndex.MDF_MINUTE)
            {
                if (HourMSSubbDetCtl(tboxMinuteCtl, 60))
                {
                    HourMSSubbDetCtl(tboxHourCtl, 24);
                }
                tboxMinuteCtl.Focus();
                tboxMinuteCtl.SelectAll();
            }
            else if (indexPos == eMdfTimeIndex.MDF_SEC)
            {
                if (HourMSSubbDetCtl(tboxSecCtl, 60))
                {
                    if (HourMSSubbDetCtl(tboxMinuteCtl, 60))
                    {
                        HourMSSubbDetCtl(tboxHourCtl, 24);
                    }
                }
                tboxSecCtl.Focus();
                tboxSecCtl.SelectAll();
            }
        }




        /// <summary>
        /// Runs on release; if the held-button timer has already repeated, the single step is
        /// skipped. Either way the timer is torn down.
        /// </summary>
        private void btnUpCtl_Click(object sender, RoutedEventArgs e)
        {
            if (startupAddorSubbFlag == false)
            {
                AddCtl();
            }
            startupAddorSubbFlag = false;
            StopTimer();
        }

        private void btnDwctl_Click(object sender, RoutedEventArgs e)
        {
            if (startupAddorSubbFlag == false)
            {
                SubbCtl();
            }
            startupAddorSubbFlag = false;
            StopTimer();
        }

        /// <summary>
        /// Only one timer exists at a time; a second press while it runs leaves the running tick
        /// count alone.
        /// </summary>
        private void startupTimingMdf()
        {
            if (btnUpandDownTimer == null)
            {
                btnUpandDownTimer = new DispatcherTimer();
                btnUpandDownTimer.Tick += new EventHandler(btnAddHanderTimerProcess);
                btnUpandDownTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                btnUpandDownTimer.Start();
                holdTickCount = 0;
            }
        }

        private void btnUpCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            upordwFlag = true;
            startupTimingMdf();
        }

        /// <summary>
        /// Parses the box (unparseable text counts as 0), adds one, and wraps to 0 on reaching
        /// valpa, returning true on a wrap so the caller can carry. Example: "59" with valpa 60
        /// gives "00" and true.
        /// </summary>
        private Boolean HourMSAddDetCtl(TextBox obj, Int32 valpa)
        {
            int temVal;
            bool detResFl = false;

            int.TryParse(obj.Text, out temVal);

            if (++temVal >= valpa)
            {
                temVal = 0;
                detResFl = true;
            }

            obj.Text = string.Format("{0:D2}", temVal);
            obj.Focus();
            obj.SelectAll();

            return (detResFl);
        }

        /// <summary>
        /// Subtracts one; a result below 0 or at or above valpa becomes valpa - 1 and returns true
        /// as a borrow. Example: "00" with valpa 24 gives "23" and true.
        /// </summary>
        private Boolean HourMSSubbDetCtl(TextBox obj, Int32 valpa)
        {
            int temVal;
            bool detResFl = false;

            int.TryParse(obj.Text, out temVal);

            if (--temVal >= valpa || temVal < 0)
            {
                temVal = valpa - 1;
                detResFl = true;
            }

            obj.Text = string.Format("{0:D2}", temVal);
            obj.Focus();
            obj.SelectAll();

            return (detResFl);
        }

        private void btnAddHanderTimerProcess(object sender, EventArgs e)
        {
            // Counts ticks until the delay is reached, then pins the count at delayCtn so every
            // later 50 ms tick repeats the step while the left button stays down.
            if (++holdTickCount >= delayCtn)
            {
                holdTickCount = delayCtn;

                // Reads the live button state, so once the button is released the ticks stop
                // stepping even before Click or MouseLeave stops the timer.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    if (upordwFlag == true)
                        AddCtl();
                    else
                        SubbCtl();

                    startupAddorSubbFlag = true;
                }
            }
        }

        private void btnDwctl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            upordwFlag = false;
            startupTimingMdf();
        }

        /// <summary>
        /// Clears both flags and drops the timer so the next press counts the delay from zero; when
        /// no timer exists, only the flags change.
        /// </summary>
        private void StopTimer()
        {
            startupAddorSubbFlag = false;
            upordwFlag = false;
            if (btnUpandDownTimer != null)
            {
                btnUpandDownTimer.Tick -= new EventHandler(btnAddHanderTimerProcess);
                btnUpandDownTimer.Stop();
                btnUpandDownTimer = null;
                holdTickCount = 0;
            }
        }

        /// <summary>
        /// Moving off a button ends any auto-repeat.
        /// </summary>
        private void btnUpCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            StopTimer();
        }

        private void btnDwctl_MouseLeave(object sender, MouseEventArgs e)
        {
            StopTimer();
        }

        public string GetDay()
        {
            return (dpickerCtl.Text);
        }

        /// <summary>
        /// Expects "year/month/day" split on '/'. Input that fails to parse, or has a month outside
        /// 1–12, a day outside 1–31 or a negative year, is ignored without notice. Days are not
        /// checked against the length of the month.
        /// </summary>
        public void SetDay(string datastr)
        {
            string[] mdfSta = datastr.Split('/');

            int yearVal = 0;
            int montVal;
            int dayVal;

            if (int.TryParse(mdfSta[0], out yearVal) == false)
            {
                return;
            }
            if (int.TryParse(mdfSta[1], out montVal) == false)
            {
                return;
            }
            if (mdfSta.Length < 3 || int.TryParse(mdfSta[2], out dayVal) == false)
            {
                return;
            }

            if (yearVal < 0 || montVal <= 0 || montVal > 12 || dayVal > 31 || dayVal <= 0)
            {
                return;
            }
            dpickerCtl.Text = datastr;
        }

        public string GetTimes()
        {
            return (tboxHourCtl.Text + ":" + tboxMinuteCtl.Text + ":" + tboxSecCtl.Text);
        }
        /// <summary>
        /// Returns "HH:MM:SS date", the same shape InitialParameter parses.
        /// </summary>
        public string GetCalendar()
        {
            return (tboxHourCtl.Text + ":" + tboxMinuteCtl.Text + ":" + tboxSecCtl.Text + " " + dpickerCtl.Text);
        }

        /// <summary>
        /// Expects "H:M:S"; unparseable or out-of-range parts leave all three boxes unchanged.
        /// </summary>
        public void SetTimes(string timestr)
        {
            string[] mdfSta = timestr.Split(':');

            int hourVal = 0;
            int minVal;
            int secVal;

            if (int.TryParse(mdfSta[0], out hourVal) == false)
            {
                return;
            }
            if (int.TryParse(mdfSta[1], out minVal) == false)
            {
                return;
            }
            if (int.TryParse(mdfSta[2], out secVal) == false)
            {
                return;
            }

            if (hourVal > 23 || hourVal < 0 || minVal > 59 || minVal < 0 || secVal > 59 || secVal < 0)
            {
                return;
            }

            // indexPos is switched per box so each TextChanged check uses the right limit, then
            // restored so the buttons keep acting on the field the user had chosen.
            eMdfTimeIndex savedPos = indexPos;
            indexPos = eMdfTimeIndex.MDF_HOUR;
            tboxHourCtl.Text = string.Format("{0:D2}", int.Parse(mdfSta[0]));
            indexPos = eMdfTimeIndex.MDF_MINUTE;
            tboxMinuteCtl.Text = string.Format("{0:D2}", int.Parse(mdfSta[1]));
            indexPos = eMdfTimeIndex.MDF_SEC;
            tboxSecCtl.Text = string.Format("{0:D2}", int.Parse(mdfSta[2]));
            indexPos = savedPos;

        }

        private void btnExitCtl_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }

        private void tboxHourCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            indexPos = eMdfTimeIndex.MDF_HOUR;
        }

        private void tboxMinuteCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            indexPos = eMdfTimeIndex.MDF_MINUTE;
        }

        private void tboxSecCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            indexPos = eMdfTimeIndex.MDF_SEC;
        }

        private void dpickerCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            indexPos = eMdfTimeIndex.MDF_DAY;
        }

        /// <summary>
        /// Strips the just-added characters at offset of and puts the caret there, then empties
        /// obj. The handlers pass the same box as textboxp and obj, so the box ends up empty.
        /// </summary>
        private void InputValueDet(TextBox textboxp, Int32 of, TextChange chg, TextBox obj)
        {
            textboxp.Text = textboxp.Text.Remove(of, chg.AddedLength);
            textboxp.Select(of, 0);
            obj.Text = null;

            return;
        }

        /// <summary>
        /// Looks only at the first change. Added text is rejected when the box then holds a space,
        /// is not an integer, or the insertion began at offset 2 or later, which keeps entries to
        /// two characters. The value left in the box is checked against 0–23 for hours and 0–59
        /// otherwise. For example, typing "25" into the hour box shows the hour prompt and clears
        /// the box.
        /// </summary>
        private void texboxInputSpaceDet(object sender, TextChangedEventArgs e, TextBox obj)
        {
            TextBox tboxSp;
            TextChange[] tbchg = new TextChange[e.Changes.Count];
            tboxSp = sender as TextBox;
            e.Changes.CopyTo(tbchg, 0);
            int offVal = tbchg[0].Offset;

            if (tbchg[0].AddedLength > 0)
            {

                int addcharval = 0;

                if (tboxSp.Text.IndexOf((char)(' ')) != -1 || int.TryParse(tboxSp.Text, out addcharval) == false || offVal >= 2)
                {
                    InputValueDet(tboxSp, offVal, tbchg[0], obj);
                }

                int textVal = 0;

                // An emptied box fails to parse and counts as 0, so a rejected entry does not also
                // raise the range message.
                int.TryParse(obj.Text, out textVal);

                if (((textVal < 0)) || (indexPos == eMdfTimeIndex.MDF_HOUR && textVal > 23) || (indexPos != eMdfTimeIndex.MDF_HOUR && textVal > 59))
                {

                    string tempstr;
                    if (indexPos == eMdfTimeIndex.MDF_HOUR)
                    {
                        tempstr = this.TryFindResource("panel_timinghourdetprompt") as string;
                    }
                    else
                    {
                        tempstr = this.TryFindResource("panel_timingminsecdetprompt") as string;
                    }

                    MessageBox.Show(tempstr, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                    InputValueDet(tboxSp, offVal, tbchg[0], obj);

                }

            }
        }

        /// <summary>
        /// Each handler passes its own box as obj, so the filter acts on the box being edited.
        /// </summary>
        private void tboxHourCtl_TextChanged(object sender, TextChangedEventArgs e)
        {
            texboxInputSpaceDet(sender, e, tboxHourCtl);
        }

        private void tboxMinuteCtl_TextChanged(object sender, TextChangedEventArgs e)
        {
            texboxInputSpaceDet( sender,  e,  tboxMinuteCtl);
        }

        private void tboxSecCtl_TextChanged(object sender, TextChangedEventArgs e)
        {
            texboxInputSpaceDet(sender, e, tboxSecCtl);
        }
    }
}
