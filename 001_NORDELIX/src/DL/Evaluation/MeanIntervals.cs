/*
 * Appends the choices for averaging numeric values in ascending order: all data, then 1, 2, 3, 5,
 * 10, 15, 20 and 30 minutes, one hour, one day, one week and one month.
 */
namespace NORDELIX.DL.Evaluation
{
	/// <summary>
	/// Zeitintervalle für die Ziffern-Aufbereitung
	/// </summary>
	public class MeanIntervals : Intervals
	{
		#region {Constructor}
		public MeanIntervals() : base()
		{
			Add(new Interval() { Ticks = All.Ticks } );
			Add(new Interval() { Ticks = Minute.Ticks } );
			Add(new Interval() { Ticks = Minute.Ticks * 2 } );
			Add(new Interval() { Ticks = Minute.Ticks * 3 } );
			Add(new Interval() { Ticks = Minute.Ticks * 5 } );
			Add(new Interval() { Ticks = Minute.Ticks * 10 } );
			Add(new Interval() { Ticks = Minute.Ticks * 15 } );
			Add(new Interval() { Ticks = Minute.Ticks * 20 } );
			Add(new Interval() { Ticks = Minute.Ticks * 30 } );
			Add(new Interval() { Ticks = Hour.Ticks } );
			Add(new Interval() { Ticks = Day.Ticks } );
			Add(new Interval() { Ticks = Week.Ticks } );
			Add(new Interval() { Ticks = Month.Ticks } );
		}
		#endregion
	}
}
