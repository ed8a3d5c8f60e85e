#region Using directives
using System;
using System.Collections.Generic;
using System.Threading;
using NORDELIX.DL;
#endregion

namespace NORDELIX.DL.Storage {
	///<summary>Speicherung der Prüfphasen</summary>
	public class SimpleTestPhaseStorage :TestPhaseStorage {

		/// <summary>
		/// Kept sorted by TestPhase.Compare after FinishInsert; the binary searches below rely on
		/// that order.
		/// </summary>
		private readonly List<TestPhase> list;
		private readonly object listlock = new object();
		private int selidx = -1;
		private int selidxFirst = -1;
		private int selidxLast = -1;

		/// <summary>Constructor</summary>
		public SimpleTestPhaseStorage() {
			list = new List<TestPhase>();
		}

		///<summary>Falls die gleiche ID vorhanden ist, wird diese ersetzt, ansonsten hinzugefügt</summary>
		public override void Insert(TestPhase item) {
			if(item != null) {
				//Exception escaping must not occur
				lock(listlock) {
					try {
						for(int i = 0; i < list.Count; i++) {
							// Matching IDs are updated in place, so one ID appears at most once; a
							// new ID is stored as a copy, not as the caller's object.
							if(list[i].ID.CompareTo(item.ID) == 0) {
								//Vorhandenen Eintrag anpassen
								list[i].CopyFrom(item);
								return;
							}
						} //for
						// New items are appended unsorted; FinishInsert must run before any
						// selection by time range.
						list.Add(new TestPhase(item));
						return;
					}
					catch {
						return;
					}
				}
			} //if not null
		}

		///<summary>source: Sortierte Liste der Ereignisse</summary>
		public override void Insert(List<TestPhase> source) {
			if(source != null && source.Count > 0) {
				//Exception escaping must not occur
				lock(listlock) {
					try {
						for(int i = 0; i < source.Count; i++) {
							// Lock re-entry from the same thread is allowed by Monitor, so the
							// nested lock in Insert(item) does not block.
							Insert(source[i]);
						}
						return;
					}
					catch {
						return;
					}
				}
			} //if not null
		}

		///<summary>Beendet das Einfügen</summary>
		public override void FinishInsert() {
			lock(listlock) {
				try {
					//Sortieren
					list.Sort(delegate(TestPhase item1, TestPhase item2) {
						return item1.Compare(item2);
					});
				}
				catch {
					return;
				}
			}
		}

		///<summary>Sucht den ersten Index eines Zeitbereichs</summary>
		private int FirstIndexFrom(S104 time) {
			if(list.Count > 0) {
				//Bereich von b bis c suchen
				int m;
				int b = 0;
				int c = list.Count - 1;
				//In diesem Bereich sind die Zeiten enthalten, die gesucht sind
				if(list[c].Time.Compare(time) >= 0) {
					while(c-b > 1) {
						// The loop keeps time[b] < time <= time[c] where possible, stopping once b
						// and c are adjacent. Example: times 1,3,5,7 and time 4 end with b=1, c=2,
						// giving index 2.
						m = b + (c - b) / 2;
						//wenn zeit[m] < time ist, dann wird die Suche nach rechts ab m fortgesetzt
						if(list[m].Time.Compare(time) < 0) { b = m; }
						//wenn zeit[m] >= time ist, dann wird die Suche nach links bis m fortgesetzt
						if(list[m].Time.Compare(time) >= 0) { c = m; }
					}
					//Nur noch der kleinere Bereich zwischen b und c übrig
					if(list[b].Time.Compare(time) < 0) { return c; }
					return b;
				}
			}
			//Leere Liste oder Zeit liegt nach dem letzten Array-Element
			return -1;
		}

		///<summary>Sucht den letzten Index eines Zeitbereichs</summary>
		private int LastIndexUntil(S104 time) {
			if(list.Count > 0) {
				//Bereich von b bis c suchen
				int m;
				int b = 0;
				int c = list.Count - 1;
				// If the first phase is already later than the time, nothing lies in the range and
				// -1 is returned.
				if(list[b].Time.Compare(time) <= 0) {
					//Bereich von b bis c suchen
					while(c-b > 1) {
						// Mirror of FirstIndexFrom: keeps time[b] <= time < time[c]. Example:
						// times 1,3,5,7 and time 4 give index 1.
						m = b + (c - b) / 2;
						//wenn zeit[m] <= time ist, dann wird die Suche nach rechts ab m fortgesetzt
						if(list[m].Time.Compare(time) <= 0) { b = m; }
						//wenn zeit[m] > time ist, dann wird die Suche nach links bis m fortgesetzt
						if(list[m].Time.Compare(time) > 0) { c = m; }
					}
					//Nur noch der Bereich von b bis c übrig
					if(list[c].Time.Compare(time) > 0) { return b; }
					return c;
				}
			}
			//Leere Liste oder Zeit liegt vor dem ersten Array-Element
			return -1;
		}

		///<summary>Bereitet die Selektion vor im gegebenen Bereich alle Felder anzuzeigen</summary>
		public override void PrepareSelection() {
			PrepareSelection(new TimeRange() { Kind = TimeRangeKind.All });
		}

		///<summary>Bereitet die Selektion vor im gegebenen Bereich vor</summary>
		public override void PrepareSelection(TimeRange timerange) {
			if(timerange.Kind == TimeRangeKind.All) {
				//Alle anzeigen
				selidxFirst = 0;
				// On an empty list this is -1, so GetNextSelected returns null at once.
				selidxLast = list.Count - 1;
			}
			else {
				//Darstellung auf Zeitbereich einschränken
				selidxFirst = ((timerange.From.Ticks < 0)) ? 0 : FirstIndexFrom(timerange.From);
				selidxLast = ((timerange.Until.Ticks < 0)) ? list.Count - 1 : LastIndexUntil(timerange.Until);
			}
			//Zeiger aktualisieren
			selidx = selidxFirst;
		}

		///<summary>Gibt das erste mit PrepareSelection selektierte Phasenanzeigefeld zurück oder null wenn keines selektiert ist</summary>
		public override TestPhase GetFirstSelected() {
			selidx = selidxFirst;
			if(selidx > selidxLast) { return null; }
			return GetRecord(selidx);
		}

		///<summary>Gibt das nächste mit PrepareSelection selektierte Phasenanzeigefeld zurück oder null wenn keines selektiert ist</summary>
		public override TestPhase GetNextSelected() {
			try {
				selidx++;
				// Stops at the end of the range and also when selidxFirst was -1 or selidxLast is
				// below it.
				if(selidx < selidxFirst || selidx > selidxLast) { return null; }
				return GetRecord(selidx);
			}
			catch {
				return null;
			}
		}

		///<summary>Datensatz unter dem angegebenen Index zurückgeben oder null bei Index außerhalb</summary>
		private TestPhase GetRecord(int index) {
			try {
				if(index >= 0 && index < list.Count) { return list[index]; }
				return null;
			}
			catch {
				return null;
			}
		}

		///<summary>Beendet die Selektion</summary>
		public override void FinishSelection() {
			//Nichts zu tun
		}

		///<summary>Speicher löschen</summary>
		public override void Reset() {
			lock(listlock) {
				try {
					list.Clear();
				}
				catch {
					return;
				}
			}
		}

		///<summary>Gibt true zurück, wenn im anzuzeigenden Zeitbereich mindestens ein Graphiksegment vorhanden ist</summary>
		public override bool DataAvailable(TimeRange timerange) {
			bool ret = false;
			//Prevent a change of the list while iterating trough it
			if(timerange.Kind == TimeRangeKind.All) {
				//In diesem Fall muss noch sichergestellt sein, dass der andere Thread nicht aktiv ist
				lock(listlock) {
					try {
						ret = list.Count > 0;
					}
					catch {
						return false;
					}
				}
			}
			else {
				//Prevent a change of the list while iterating trough it
				lock(listlock) {
					try {
						int a = FirstIndexFrom(timerange.From);
						int b = ((timerange.Until.Ticks < 0)) ? list.Count - 1 : LastIndexUntil(timerange.Until);
						// The range holds data only if both ends were found and do not cross, e.g.
						// a range lying between two phases gives b = a - 1.
						ret = a >= 0 && b >= 0 && b >= a;
					}
					catch {
						return false;
					}
				}
			}
			return ret;
		}
	}
}
