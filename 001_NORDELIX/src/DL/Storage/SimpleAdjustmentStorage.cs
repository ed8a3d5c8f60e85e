#region Using directives
using System;
using System.Collections.Generic;
using NORDELIX.DL;
using NORDELIX.DL.Adjustment;
#endregion

namespace NORDELIX.DL.Storage {
	///<summary>Speicherung der Abgleichwerte im Messgerät</summary>
	public class SimpleAdjustmentStorage :AdjustmentStorage {

		private readonly List<SensorData> list;
		/// <summary>
		/// SelectionIndex is a value held in a field, so Start and Next act on this stored copy.
		/// </summary>
		private SelectionIndex selidx;
		private readonly object listlock = new object();

		/// <summary>Constructor</summary>
		public SimpleAdjustmentStorage() {
			list = new List<SensorData>();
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

		///<summary>Auswertung hinzufügen</summary>
		public override void Insert(SensorData item) {
			if(item != null) {
				//Exception escaping must not occur
				lock(listlock) {
					try {
						list.Add(item);
						return;
					}
					catch {
						return;
					}
				}
			} //if not null
		}

		///<summary>Bereitet die Selektion vor im gegebenen Bereich vor</summary>
		public override void PrepareSelection() {
			//Alle anzeigen
			selidx.Start(0, list.Count-1);
		}

		///<summary>Gibt das erste mit PrepareSelection selektierte Graphiksegment zurück oder null wenn keines selektiert ist</summary>
		public override SensorData GetFirstSelected() {
			return GetRecord(selidx.First);
		}

		///<summary>Gibt das nächste mit PrepareSelection selektierte Graphiksegment zurück oder null wenn keines selektiert ist</summary>
		public override SensorData GetNextSelected() {
			return GetRecord(selidx.Next());
		}

		///<summary>Beendet die Selektion</summary>
		public override void FinishSelection() {
			//Nichts zu tun
		}

		///<summary>Datensatz unter dem angegebenen Index zurückgeben oder null bei Index außerhalb</summary>
		private SensorData GetRecord(int index) {
			try {
				return (index >= 0 && index < list.Count) ? list[index] : null;
			}
			catch {
				return null;
			}
		}
	}
}
