/*
 * Tests the TimerTask registry of named TTimers and the TTimer polling cycle: set an interval,
 * poll until the timer reports 1, then reset it.
 */
using System.Diagnostics;
using System.Threading;
using HM_TimerTask;
using Xunit;

namespace HM.Tests
{
    public class HMTimerTaskTests
    {
        [Fact]
        public void NamedTimers_AreRegisteredReplacedAndDeleted()
        {
            TTimer first = new TTimer();
            TimerTask.SetHObjectLibraryValue("Feed", first);
            TimerTask.GetHObjectLibraryValue("Feed", out TTimer found);
            Assert.Same(first, found);

            // The overload with only a name registers a new TTimer under that name and replaces
            // the one already there.
            TimerTask.SetHObjectLibraryValue("Feed");
            TimerTask.GetHObjectLibraryValue("Feed", out found);
            Assert.NotNull(found);
            Assert.NotSame(first, found);

            TimerTask.DelHObjectLibraryValue("Feed");
            // A deleted name gives null instead of throwing.
            TimerTask.GetHObjectLibraryValue("Feed", out found);
            Assert.Null(found);
        }

        [Fact]
        public void TTimer_ReportsTimeOutAfterItsIntervalUntilReset()
        {
            TTimer timer = new TTimer();
            Stopwatch watch = Stopwatch.StartNew();
            timer.LAD_SetTimeCell(300);
            // Right after LAD_SetTimeCell the timer reports 0, and it reports 1 once the interval
            // has passed.
            Assert.Equal(0, timer.LAD_CheckTimeCell());

            while (timer.LAD_CheckTimeCell() == 0 && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            Assert.Equal(1, timer.LAD_CheckTimeCell());
            Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);

            // LAD_RestTimeCell sets the timer back to reporting 0.
            timer.LAD_RestTimeCell();
            Assert.Equal(0, timer.LAD_CheckTimeCell());
        }
    }
}
