using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Runtime.CompilerServices;

namespace HM_TimerTask
{
    public class TimerTask
    {
        /// <summary>
        /// Static registry of timers by key, shared by every caller in the process; the four
        /// methods below look entries up by comparing each key in turn.
        /// </summary>
        public static Dictionary<String, TTimer> _TTimer = new Dictionary<string, TTimer>();
        /// <summary>
        /// Always builds a new TTimer, so an existing entry under Key is replaced by an unstarted
        /// timer.
        /// </summary>
        public static void SetHObjectLibraryValue(string Key)
        {
            TTimer Timer = new TTimer();
            foreach (string key in _TTimer.Keys)
            {
                if (key == Key)
                {
                    // Returns right after the write, so enumeration of Keys never continues after
                    // the dictionary changes.
                    _TTimer[Key] = Timer;
                    return;
                }
            }
            SetHObjectLibraryValue(Key, Timer);
        }
        public static void SetHObjectLibraryValue(string Key, TTimer ttimer)
        {
            foreach (string key in _TTimer.Keys)
            {
                if (key == Key)
                {
                    _TTimer[Key] = ttimer;
                    return;
                }
            }
            _TTimer.Add(Key, ttimer);
            return;
        }
        /// <summary>
        /// Sets ttimer to null when Key is absent, so callers must null-check before use.
        /// </summary>
        public static void GetHObjectLibraryValue(string Key, out TTimer ttimer)
        {
            foreach (string key in _TTimer.Keys)
            {
                if (key == Key)
                {
                    ttimer = _TTimer[Key];
                    return;
                }

            }
            ttimer = null;
        }
        public static void DelHObjectLibraryValue(string Key)
        {
            foreach (string key in _TTimer.Keys)
            {
                if (key == Key)
                {
                    // Removing ends the loop at once, keeping the enumerator from being advanced
                    // on a modified dictionary.
                    _TTimer.Remove(Key);
                    return;
                }
            }
        }
    }
    public class TTimer
    {
        System.Timers.Timer TTime = new System.Timers.Timer();
        /// <summary>
        /// 0 means running or reset, 1 means the interval elapsed; written on the timer's
        /// thread-pool callback and read by pollers.
        /// </summary>
        volatile ushort OutTimeMark = 0;
        public TTimer()
        {
            TTime.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }
        /// <summary>
        /// Time is in milliseconds; a value of zero or less makes Interval throw. A mark of 1 left
        /// from an earlier run is not cleared here.
        /// </summary>
        public void LAD_SetTimeCell(Int32 Time)
        {
            TTime.EndInit();
            TTime.Interval = Time;
            TTime.Enabled = true;
        }
        public void LAD_RestTimeCell()
        {
            // Shares the lock with OnTimedEvent, so a reset and an expiry cannot interleave.
            lock (TTime)
            {
                TTime.Enabled = false;
                OutTimeMark = 0;
            }
        }

        public ushort LAD_CheckTimeCell()
        {
            return OutTimeMark;
        }
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            lock (TTime)
            {
                // Elapsed can still arrive after Enabled is set false; this check keeps such a
                // late callback from setting the mark.
                if (!TTime.Enabled)//已复位
                    return;
                OutTimeMark = 1;
                // Stops the repeating timer after its first expiry, so the mark stays 1 until
                // LAD_RestTimeCell.
                TTime.Enabled = false;
            }
        }
    }
}
