/*
 * A one-shot System.Timers.Timer that runs the synchronization delegate in auto mode inside a
 * daily time window. Start arms it for the next moment the window allows, without adding the
 * frequency. Each Elapsed runs the delegate and then, while running is true, calls Continue.
 * Continue arms the timer again for now plus frequency, moved to the window's opening when that
 * time falls outside the window.
 */
using System;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Class inherits Timer.
    /// </summary>
    class OfflineTimer : System.Timers.Timer
    {
        #region Constructors

        public OfflineTimer(DateTime timeFrom, DateTime timeTo, TimeSpan frequency, SynchroDelegate synchroDelegate)
        {
            this.timeFrom = timeFrom;
            this.timeTo = timeTo;
            this.frequency = frequency;
            this.synchroDelegate = synchroDelegate;

            // With AutoReset false, each firing is armed by hand with an interval that
            // NextInterval recomputes. The base timer does not repeat on a fixed period.
            AutoReset = false;
            Elapsed += new System.Timers.ElapsedEventHandler(OfflineTimer_Elapsed);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the milliseconds until the next allowed firing. The candidate's time of day is
        /// placed on 2000-01-01 for the comparisons. For a window of 08:00–18:00 with a frequency
        /// of 1 h, a call at 17:30 gives a candidate of 18:30, which is past timeTo, so it moves to
        /// 08:00 the next day. When timeFrom &gt; timeTo, the window spans midnight: for
        /// 22:00–06:00, a candidate of 12:00 moves to 22:00 the same day.
        /// </summary>
        private double NextInterval(bool includeFrequency)
        {
            DateTime dnow = DateTime.Now;
            DateTime tomorrow = DateTime.Now;

            if (includeFrequency)
                tomorrow += frequency;

            DateTime now = new DateTime(2000, 1, 1, tomorrow.Hour, tomorrow.Minute, tomorrow.Second);

            if (timeFrom <= timeTo)
            {
                if (now < timeFrom)
                    tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, timeFrom.Hour, timeFrom.Minute, 0);

                if (now > timeTo)
                {
                    tomorrow += new TimeSpan(1, 0, 0, 0);
                    tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, timeFrom.Hour, timeFrom.Minute, 0);
                }
            }
            else if (now > timeTo && now < timeFrom)
                tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, timeFrom.Hour, timeFrom.Minute, 0);

            // The result is 500 ms longer than the gap. A target 10 s away yields 10500.
            return (tomorrow - dnow).TotalMilliseconds + 500; // added 0,5 sec
        }
        
        public new void Start()
        {
            Interval = NextInterval(false);
            // running must be set before the timer can fire, because the finally block in the
            // Elapsed handler reads it to decide whether to re-arm.
            running = true;
            base.Start();
        }

        public void Continue()
        {
            Interval = NextInterval(true);
            base.Start();
        }

        public new void Stop()
        {
            running = false;
            base.Stop();
        }

        private void OfflineTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The delegate is SynchroBranchCollection.Synchronize. It blocks until every
                // branch has finished, so the next interval is measured from the end of the whole
                // run.
                synchroDelegate.DynamicInvoke(SynchroMode.Auto);
            }
            finally
            {
                // The timer is re-armed even when the run throws. After Stop, running is false,
                // so the timer is not re-armed once the current run ends.
                if (running)
                    Continue();
            }
        }

        #endregion Methods

        #region Fields

        private DateTime timeFrom;

        private DateTime timeTo;
        
        private TimeSpan frequency;

        private SynchroDelegate synchroDelegate;

        private bool running;

        #endregion Fields
    }
}
