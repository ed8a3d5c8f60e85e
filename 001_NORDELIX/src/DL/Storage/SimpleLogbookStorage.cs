/*
 * Keeps logbook entries in memory in three lists split by mode: status, text and every other mode.
 * Insert and DeleteEntries run under one lock and swallow exceptions, while the selection methods
 * run without it. A reader calls PrepareSelection with a mode, then GetFirstSelected and
 * GetNextSelected until null comes back. In mode All the lists are walked as one sequence: status
 * entries first, then text, then the rest.
 */
#region Using directives
using System;
using System.Collections.Generic;
using NORDELIX.DL;
using NORDELIX.DL.Logbook;
#endregion

namespace NORDELIX.DL.Storage {
	///<summary>Speicherung des Logbuchs</summary>
	public class SimpleLogbookStorage :LogbookStorage {

		/// <summary>
		/// Entries whose mode is neither Text nor Status go to unknownlist with their mode kept, so
		/// DeleteEntries can pick them out by mode.
		/// </summary>
		private readonly List<Entry> statuslist;
		private readonly List<Entry> textlist;
		private readonly List<Entry> unknownlist;
		private readonly object listlock = new object();
		private EntryMode selmode;
		/// <summary>
		/// Cursor state set by PrepareSelection and moved by the Get methods.
		/// </summary>
		private int selidx = -1;
		private int selidxFirst = -1;
		private int selidxLast = -1;
		private double sellen = 1.0;

		/// <summary>Constructor</summary>
		public SimpleLogbookStorage() {
			statuslist = new List<Entry>();
			textlist = new List<Entry>();
			unknownlist = new List<Entry>();
		}

		///<summary>Eintrag hinzufügen</summary>
		public override void Insert(Entry item) {
			if(item != null) {
				//Exception escaping must not occur
				lock(listlock) {
					try {
						switch(item.Mode) {
							case EntryMode.Text:
								textlist.Add(item);
								break;
							case EntryMode.Status:
								statuslist.Add(item);
								break;
							default:
								unknownlist.Add(item);
								return;
						}
						return;
					}
					catch {
						return;
					}
				}
			} //if not null
		}

		///<summary>Einträge löschen</summary>
		public override void DeleteEntries(EntryMode mode) {
			//Exception escaping must not occur
			lock(listlock) {
				try {
					switch(mode) {
						case EntryMode.All:
							statuslist.Clear();
							textlist.Clear();
							unknownlist.Clear();
							break;
						case EntryMode.Status:
							statuslist.Clear();
							break;
						case EntryMode.Text:
							textlist.Clear();
							break;
						default:
							// Walks backwards so that RemoveAt does not shift entries that are
							// still to be checked.
							for(int i = unknownlist.Count-1; i >= 0; i--) {
								if(unknownlist[i].Mode == mode) { unknownlist.RemoveAt(i); }
							}
							break;
					}
				}
				catch {
					return;
				}
			}
		}

		///<summary>Bereitet die Selektion vor im gegebenen Bereich vor</summary>
		public override void PrepareSelection(EntryMode mode) {
			selmode = mode;
			switch(selmode) {
				case EntryMode.All:
					selidxFirst = 0;
					// Counts over all three lists, so 2 status, 3 text and 1 other entry give
					// selidxLast 5.
					selidxLast = statuslist.Count + textlist.Count + unknownlist.Count-1;
					break;
				case EntryMode.Status:
					selidxFirst = 0;
					selidxLast = statuslist.Count-1;
					break;
				case EntryMode.Text:
					selidxFirst = 0;
					selidxLast = textlist.Count-1;
					break;
				default:
					selidxFirst = 0;
					selidxLast = unknownlist.Count-1;
					break;
			}
			selidx = selidxFirst;
			// Clamped to at least 1, so an empty selection still has length 1.
			sellen = selidxLast - selidxFirst + 1;
			if(sellen < 1.0) { sellen = 1.0; }
		}

		///<summary>Gibt das erste mit PrepareSelection selektierte Logbucheintrag zurück oder null wenn keines selektiert ist</summary>
		public override Entry GetFirstSelected() {
			selidx = selidxFirst;
			return GetEntry(selmode, selidx);
		}

		///<summary>Gibt das nächste mit PrepareSelection selektierte Logbucheintrag zurück oder null wenn keines selektiert ist</summary>
		public override Entry GetNextSelected() {
			// There is no check against selidxLast here. Past the last entry GetEntry returns
			// null, which ends the caller's loop.
			selidx++;
			return GetEntry(selmode, selidx);
		}

		///<summary>Datensatz unter dem angegebenen Index zurückgeben oder null bei Index außerhalb</summary>
		private Entry GetEntry(EntryMode mode, int index) {
			try {
				switch(mode) {
					// The index is carried across the lists in order. With 2 status and 3 text
					// entries, index 4 becomes text index 2, and index 5 becomes other-entry index
					// 0.
					case EntryMode.All:
						if(index >= 0 && index < statuslist.Count) { return statuslist[index]; }
						index -= statuslist.Count;
						if(index >= 0 && index < textlist.Count) { return textlist[index]; }
						index -= textlist.Count;
						if(index >= 0 && index < unknownlist.Count) { return unknownlist[index]; }
						break;
					case EntryMode.Status:
						return (index >= 0 && index < statuslist.Count) ? statuslist[index] : null;
					case EntryMode.Text:
						return (index >= 0 && index < textlist.Count) ? textlist[index] : null;
					default:
						return (index >= 0 && index < unknownlist.Count) ? unknownlist[index] : null;
				}
			}
			catch {
			}
			// Reached when the index lies beyond all lists in mode All, or when an exception was
			// caught.
			return null;
		}

		///<summary>Beendet die Selektion</summary>
		public override void FinishSelection() {
			//Nichts zu tun
		}
	}
}
