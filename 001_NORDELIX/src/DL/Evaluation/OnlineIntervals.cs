/*
 * Fills an Intervals list with a fixed, ascending set of 20 durations from 100 milliseconds to one
 * hour, each built only from tick multiples of the Millisecond, Second, Minute and Hour constants
 * in Intervals.
 */
namespace NORDELIX.DL.Evaluation
{
    public class OnlineIntervals : Intervals
    {
        public OnlineIntervals()
        {
            // Each Interval is given only a tick count; for example, this first entry is 100 times
            // the tick count of Intervals.Millisecond.
            Add(new Interval  {Ticks = Intervals.Millisecond.Ticks * 100 });
            Add(new Interval  {Ticks = Intervals.Millisecond.Ticks * 200 });
            Add(new Interval  {Ticks = Intervals.Millisecond.Ticks * 500 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks});
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 2 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 3 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 5 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 10 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 15 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 20 });
            Add(new Interval  {Ticks = Intervals.Second.Ticks * 30 });
            // This entry has the same tick count as Intervals.Minute, which Parameters.Reset uses
            // as the default OnlineInterval.
            Add(new Interval  {Ticks = Intervals.Minute.Ticks});
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 2 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 3 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 5 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 10 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 15 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 20 });
            Add(new Interval  {Ticks = Intervals.Minute.Ticks * 30 });
            // One hour is the largest entry and ends the list.
            Add(new Interval  {Ticks = Intervals.Hour.Ticks});
        }
    }
}
