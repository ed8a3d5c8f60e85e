/*
 * Fills each storage slot of the DataStorage base with its simple in-memory implementation, so a
 * new instance is ready to use without further setup.
 */
#region Using directives
using NORDELIX.DL;
#endregion

namespace NORDELIX.DL.Storage {
	///<summary>Speicherung der Messkurven und GPS-Daten</summary>
	public class SimpleDataStorage : DataStorage {

		/// <summary>Constructor</summary>
		public SimpleDataStorage() {
			MeasData = new SimpleMeasDataStorage();
			GPS = new SimpleGpsDataStorage();
			Stamps = new SimpleStampStorage();
			TestPhases = new SimpleTestPhaseStorage();
			Logbook = new SimpleLogbookStorage();
			Adjustment = new SimpleAdjustmentStorage();
		}
	}
}
