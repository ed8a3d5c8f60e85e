/*
 * Implements the GE101 pressure test protocol for metallic pipelines on top of the shared base
 * protocol, keeping every value in the base data record through thin property wrappers. The rule
 * in Pruefvorschrift (330, 331 or 332) and Pruefart decide which parts apply: a strength test
 * (FP), a tightness test (DP), or both. Records are read from and written to two device formats,
 * RLBK4 and NORDELIX3, and FillPages is called after each read. Edits arrive through ParamFunc,
 * whose Consequence cases call the Aktualisiere methods to re-derive test pressures, durations and
 * allowed pressure changes and refresh the affected entries. ErmittleHinweise turns rule
 * violations into hints.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Sys;
using NORDELIX.Params;
using NORDELIX.DORREVAN.Pipe;
using NORDELIX.DL;
using NORDELIX.DL.Specialization;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DORREVAN.Base;
using Variation = NORDELIX.DORREVAN.Base.Variation;

namespace NORDELIX.DORREVAN.GE101
{
	/// <summary>
	/// GE101 - Druckprüfung an Rohrleitungen aus metallischen Werkstoffen
	/// </summary>
	public class Protocol : NORDELIX.DORREVAN.Base.Protocol
	{
		/// <summary>
		/// Slot indices into data.Pruefungen: _iFP (0) holds the strength test, _iRP (1) is used
		/// only for the settling time DP_Ruhezeit, and _iDP (2) holds the tightness test, with
		/// pressure in Wert[0] and temperature in Wert[1].
		/// </summary>
		const int _iFP = 0; // Index der Druckprüfung FP oder DP im Prüfungbereich
		const int _iRP = 1; //        DL 330 für niedrigen Prüfdruck
		const int _iDP = 2; //        DL 331 für mittleren Prüfdruck
							//        DL 332 für hohen Prüfdruck

		public Protocol(Base.Data data, Device device)
		  : base(data, device)
		{
		}

		// Variable der Parameterliste (intern)

		// allgemeine

		private int Pruefart
		{
			// Under rule 331 the stored value is ignored and 2 is returned, so every Pruefart
			// switch below treats 331 as Pruefart 2. The setter still stores whatever is written.
			get { return PruefartAenderbar ? data.Pruefart : 2; }
			set { data.Pruefart = value; }
		}

		/// <summary>
		/// Slot 0 of data.Sensor holds the pressure sensor number, not a list index. Its unit
		/// (default "bar") is the unit in which MOP, test pressures and allowed changes are stored
		/// and shown.
		/// </summary>
		private int Drucksensor
		{
			get { return data.Sensor[0]; }
			set { data.Sensor[0] = value; }
		}

		/// <summary>
		/// Slot 1 holds the temperature sensor number. Its entry 2005 is visible only when
		/// MitTemperatursensor is true.
		/// </summary>
		private int Temperatursensor
		{
			get { return data.Sensor[1]; }
			set { data.Sensor[1] = value; }
		}

		/// <summary>
		/// Flags[0] is differential pressure measurement. It changes the DP duration limits under
		/// 331, the allowed-change formula under 331 and 332, and the visibility of the temperature
		/// sensor entry.
		/// </summary>
		public bool Differenzdruckmessung
		{
			get { return data.Flags[0]; }
			set { data.Flags[0] = value; }
		}

		/// <summary>
		/// Flags[1] selects a hydrostatic rather than pneumatic medium. Under 332 it stops
		/// AktualisiereZulDruckaenderungen from recomputing the DP allowed change and suppresses
		/// the settling-time hint.
		/// </summary>
		public bool Hydrostatisch
		{
			get { return data.Flags[1]; }
			set { data.Flags[1] = value; }
		}

		// Festigkeitspruefung

		private DateTime FP_Startzeit
		{
			// Zeitmarken 0 and 1 bracket the strength test and are exchanged with NORDELIX3 phase
			// 3, but only for an evaluation.
			get { return data.Zeitmarken[0].DateTime; }
			set { data.Zeitmarken[0].DateTime = value; }
		}

		private DateTime FP_Endzeit
		{
			get { return data.Zeitmarken[1].DateTime; }
			set { data.Zeitmarken[1].DateTime = value; }
		}

		/// <summary>
		/// Test pressure, duration and allowed change are presets in the pressure sensor's unit.
		/// Beginn, Ende and Aenderung of Wert[0] hold the measured values of an evaluation.
		/// </summary>
		private double FP_Pruefdruck
		{
			get { return data.Pruefungen[_iFP].Vorgabe.Druck; }
			set { data.Pruefungen[_iFP].Vorgabe.Druck = value; }
		}

		/// <summary>
		/// Durations are whole seconds. The entries show them as hhh:mm:ss.
		/// </summary>
		private int FP_Pruefzeit
		{
			get { return data.Pruefungen[_iFP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iFP].Vorgabe.Dauer = value; }
		}

		private double FP_Druckstartwert
		{
			get { return data.Pruefungen[_iFP].Wert[0].Beginn; }
			set { data.Pruefungen[_iFP].Wert[0].Beginn = value; }
		}

		private double FP_Druckendwert
		{
			get { return data.Pruefungen[_iFP].Wert[0].Ende; }
			set { data.Pruefungen[_iFP].Wert[0].Ende = value; }
		}

		private double FP_GemDruckaenderung
		{
			get { return data.Pruefungen[_iFP].Wert[0].Aenderung; }
			set { data.Pruefungen[_iFP].Wert[0].Aenderung = value; }
		}

		private double FP_ZulDruckaenderung
		{
			get { return data.Pruefungen[_iFP].Wert[0].Zulaessig; }
			set { data.Pruefungen[_iFP].Wert[0].Zulaessig = value; }
		}

		/// <summary>
		/// The rating goes to NORDELIX3 as a byte (Vorbewertung). RLBK4 has no field for it.
		/// </summary>
		private int FP_Bewertung
		{
			get { return data.Pruefungen[_iFP].Bewertung; }
			set { data.Pruefungen[_iFP].Bewertung = value; }
		}

		// Dichtheitspruefung

		private int DP_Ruhezeit
		{
			// The settling time lives in slot _iRP, separate from the DP test duration in slot
			// _iDP.
			get { return data.Pruefungen[_iRP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iRP].Vorgabe.Dauer = value; }
		}

		/// <summary>
		/// Zeitmarken 2 and 3 bracket the tightness test and map to NORDELIX3 phase 6.
		/// </summary>
		private DateTime DP_Startzeit
		{
			get { return data.Zeitmarken[2].DateTime; }
			set { data.Zeitmarken[2].DateTime = value; }
		}

		private DateTime DP_Endzeit
		{
			get { return data.Zeitmarken[3].DateTime; }
			set { data.Zeitmarken[3].DateTime = value; }
		}

		private double DP_Pruefdruck
		{
			get { return data.Pruefungen[_iDP].Vorgabe.Druck; }
			set { data.Pruefungen[_iDP].Vorgabe.Druck = value; }
		}

		private int DP_Pruefzeit
		{
			get { return data.Pruefungen[_iDP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iDP].Vorgabe.Dauer = value; }
		}

		private double DP_Druckstartwert
		{
			get { return data.Pruefungen[_iDP].Wert[0].Beginn; }
			set { data.Pruefungen[_iDP].Wert[0].Beginn = value; }
		}

		private double DP_Druckendwert
		{
			get { return data.Pruefungen[_iDP].Wert[0].Ende; }
			set { data.Pruefungen[_iDP].Wert[0].Ende = value; }
		}

		private double DP_GemDruckaenderung
		{
			get { return data.Pruefungen[_iDP].Wert[0].Aenderung; }
			set { data.Pruefungen[_iDP].Wert[0].Aenderung = value; }
		}

		private double DP_ZulDruckaenderung
		{
			get { return data.Pruefungen[_iDP].Wert[0].Zulaessig; }
			set { data.Pruefungen[_iDP].Wert[0].Zulaessig = value; }
		}

		/// <summary>
		/// Wert[1] of the DP slot holds the measured temperature. Only evaluations read or write
		/// it.
		/// </summary>
		private double DP_Temperaturstartwert
		{
			get { return data.Pruefungen[_iDP].Wert[1].Beginn; }
			set { data.Pruefungen[_iDP].Wert[1].Beginn = value; }
		}

		private double DP_Temperaturendwert
		{
			get { return data.Pruefungen[_iDP].Wert[1].Ende; }
			set { data.Pruefungen[_iDP].Wert[1].Ende = value; }
		}

		private double DP_GemTemperaturaenderung
		{
			get { return data.Pruefungen[_iDP].Wert[1].Aenderung; }
			set { data.Pruefungen[_iDP].Wert[1].Aenderung = value; }
		}

		private int DP_Bewertung
		{
			get { return data.Pruefungen[_iDP].Bewertung; }
			set { data.Pruefungen[_iDP].Bewertung = value; }
		}

		/// <summary>
		/// Maximum operating pressure in the pressure sensor's unit. It sets the test pressure
		/// floors and is the value the MOP hint checks against the chosen rule. NORDELIX3 carries
		/// it as pressure slot 2, and RLBK4 carries it as Zusatzwert.
		/// </summary>
		private double MOP
		{
			get { return data.Zusatzwert[0]; }
			set { data.Zusatzwert[0] = value; }
		}

		// Mit der Variablen 'Pruefvorschrift' erfragbare Zusatzinfos:

		private Pruefverfahren Verfahren { get { 							switch (Pruefvorschrift)
							{ case 330: return Pruefverfahren.Niedrigdruck;
							  case 331: return Pruefverfahren.Mitteldruck;
							  case 332: return Pruefverfahren.Hochdruck;
							  // Any other rule falls back to Niedrigdruck, so MindestpruefdauerDP
							  // and HoechstpruefdauerDP then use the Tabelle 4 duration.
							  default : return Pruefverfahren.Niedrigdruck;
							}
						} }

		// Mit den Variablen 'Pruefvorschrift' und 'Pruefart' erfragbare Zusatzinfos:

		private bool PruefartAenderbar { get { return Pruefvorschrift != 331; } }

		/// <summary>
		/// True only for 330 with Pruefart 0 and for 332 with Pruefart 0 or 2, and never for 331.
		/// Combined with MitDichtheitspruefung, both tests are active together only under 332 with
		/// Pruefart 2, which is when the headings 2007 and 2014 appear.
		/// </summary>
		private bool MitFestigkeitspruefung { get { 							switch (Pruefvorschrift)
							{ case 330: return Pruefart == 0;
							  case 331: return false;
							  case 332: return Pruefart == 0 || Pruefart == 2;
							  default: return false; 
							}
						} }

		/// <summary>
		/// Entries 2015, 2017 and 2018 and the section length hint depend on this value.
		/// </summary>
		private bool MitDichtheitspruefung { get { 							switch (Pruefvorschrift)
							{ case 330: return Pruefart == 1 || Pruefart == 2;
							  case 331: return true;
							  case 332: return Pruefart == 1 || Pruefart == 2;
							  default : return false;
							}
						} }

		/// <summary>
		/// Controls the visibility of entry 2003, where the user chooses standard or differential
		/// measurement.
		/// </summary>
		private bool MitMessverfahren { get { 							switch (Pruefvorschrift)
							{ case 330: return false;
							  case 331: return true;
							  case 332: return Pruefart == 1 || Pruefart == 2;
							  default : return false;
							}
						} }

		/// <summary>
		/// Controls entry 2002. Only 332 with a tightness test lets the user choose between a
		/// pneumatic and a hydrostatic medium.
		/// </summary>
		private bool MitMedium { get { 							switch (Pruefvorschrift)
							{ case 330: return false;
							  case 331: return false;
							  case 332: return Pruefart == 1 || Pruefart == 2;
							  default : return false;
							}
						} }

		/// <summary>
		/// Controls entry 2016. Under 331 Pruefart always reads 2, so the settling time is always
		/// shown there.
		/// </summary>
		private bool MitBeruhigungszeit { get { 							switch (Pruefvorschrift)
							{ case 330: return false;
							  case 331: return Pruefart == 1 || Pruefart == 2;
							  case 332: return Pruefart == 1 || Pruefart == 2;
							  default : return false;
							}
						} }

		/// <summary>
		/// The temperature sensor is shown only with differential measurement. For 332 it is
		/// further limited to Pruefart 1 or 2.
		/// </summary>
		private bool MitTemperatursensor { get { 							switch (Pruefvorschrift)
							{ case 330: return false;
							  case 331: return Differenzdruckmessung;
							  case 332: return Differenzdruckmessung && (Pruefart == 1 || Pruefart == 2);
							  default : return false;
							}
						} }

		// Konvertieren

		public override void ConvertFrom_RLBK4(RLBK4 spec)
		{
			// Init runs first with the RLBK4 variation, and every field below is written into the
			// data it prepares.
			Init(Variation.RLBK4);
			data.Typ = TestType.GE101;

			// Verfahren 0, 1 and 2 map to rules 330, 331 and 332. Any other value leaves
			// data.Vorschrift as it was after Init.
			switch (spec.Verfahren)
			{
			case 0: data.Vorschrift = 330; break;
			case 1: data.Vorschrift = 331; break;
			case 2: data.Vorschrift = 332; break;
			}

			// Pruefart is stored raw. The getter still reports 2 if the rule is 331.
			Pruefart = spec.Pruefart;
			Drucksensor = spec.Sensor1;
			Temperatursensor = spec.Sensor2;
			// The RLBK4 format numbers its options 1 and 2, while the NORDELIX3 format uses the
			// bit masks 0x20 and 0x2. The two must not be mixed.
			Differenzdruckmessung = spec.GetOption(1);
			Hydrostatisch = spec.GetOption(2);

			// RLBK4 stores numbers and durations as longwords. Each LongwordToDouble or
			// LongwordToSeconds call here has its inverse DoubleToLongword or SecondsToLongword on
			// the same field in ConvertTo_RLBK4.
			MOP = Core.LongwordToDouble(spec.Zusatzwert);

			// The strength test uses the generic fields Spezifisch1 to 3 for duration, pressure
			// and allowed change, in that order.
			FP_Pruefzeit = Core.LongwordToSeconds(spec.Spezifisch1);
			FP_Pruefdruck = Core.LongwordToDouble(spec.Spezifisch2);
			FP_ZulDruckaenderung = Core.LongwordToDouble(spec.Spezifisch3);

			DP_Ruhezeit = Core.LongwordToSeconds(spec.Beruhigungszeit);
			DP_Pruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);
			DP_Pruefdruck = Core.LongwordToDouble(spec.Pruefdruck);
			DP_ZulDruckaenderung = Core.LongwordToDouble(spec.ZulAenderung);

			// All 8 section slots are converted, used or not. Each stored section is wrapped in a
			// Section, filled from the format, and its data is copied back into
			// data.Abschnittdaten.
			for (int i = 0; i < 8; ++i)
			{
				Section ps = new Section(data.Abschnittdaten[i]);
				ps.ConvertFrom(spec.GetAbschnitt(i));
				data.Abschnittdaten[i].CopyFrom(ps.Data);
			}

			ConvertFrom_RLBK4_Texts(spec);

			// FillPages runs last, so the pages are built from the fully converted data.
			FillPages();
		}

		public override bool ConvertTo_RLBK4(RLBK4 spec)
		{
			// Any exception during conversion is caught and reported as false. The spec may then
			// be only partly filled.
			try
			{
				spec.Reset();

				spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK4;
				spec.Typ = TestTypeRLBK4.GE101;

				// Unknown rules are written as Verfahren 0, the same code as 330.
				switch (Pruefvorschrift)
				{ case 330: spec.Verfahren = 0; break;
				  case 331: spec.Verfahren = 1; break;
				  case 332: spec.Verfahren = 2; break;
				  default : spec.Verfahren = 0; break;
				}

				// The byte casts keep only the low 8 bits of Pruefart and the sensor numbers.
				spec.Pruefart = (byte)Pruefart;
				spec.Sensor1 = (byte)Drucksensor;
				spec.Sensor2 = (byte)Temperatursensor;
				spec.SetOption(1, Differenzdruckmessung);
				spec.SetOption(2, Hydrostatisch);
				
				spec.Zusatzwert = Core.DoubleToLongword(MOP);

				spec.Spezifisch1 = Core.SecondsToLongword(FP_Pruefzeit);
				spec.Spezifisch2 = Core.DoubleToLongword(FP_Pruefdruck);
				spec.Spezifisch3 = Core.DoubleToLongword(FP_ZulDruckaenderung);
				
				spec.Beruhigungszeit = Core.SecondsToLongword(DP_Ruhezeit);
				spec.Pruefzeit = Core.SecondsToLongword(DP_Pruefzeit);
				spec.Pruefdruck = Core.DoubleToLongword(DP_Pruefdruck);
				spec.ZulAenderung = Core.DoubleToLongword(DP_ZulDruckaenderung);

				// Anzahl and Gesamtvolumen are recomputed from the sections: only sections with
				// Benutzt set are counted, and their Volumen is added with negatives clamped to 0.
				// For example, used sections with volumes 1.2 and -0.5 give Anzahl 2 and gesvol
				// 1.2.
				spec.Anzahl = 0;
				double gesvol = 0;

				for (int i = 0; i < 8; ++i)
				{
					SectionRLBK4 ss = spec.GetAbschnitt(i);
					Section ps = new Section(data.Abschnittdaten[i]);
					// The existing section record is fetched first, filled by ConvertTo and then
					// written back with SetAbschnitt.
					ps.ConvertTo(ss);
					spec.SetAbschnitt(i, ss);
					if (ps.Benutzt)
					{
						++spec.Anzahl;
						gesvol += Math.Max(0.0, ps.Volumen);
					}
				}

				spec.Gesamtvolumen = Core.DoubleToLongword(gesvol);

				// The method returns the result of the text conversion, so a failure there also
				// yields false.
				return ConvertTo_RLBK4_Texts(TexteFuerRLBK4, spec);
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Registers the RLBK4 entries. The Visible cases in ParamFunc and the checks in
		/// ErmittleHinweise test Pages.Contains(id), so an id left out here is hidden and its hint
		/// skipped. Unlike AddPagesAuswertung, this omits 1001 and the measured entries 2011–2013
		/// and 2019–2022, and it adds a sections page with 3011 and 3012.
		/// </summary>
		protected override void AddPagesRLBK4()
		{
			ParamPage pg;

			pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
			AddToPage(pg, 1005);
			AddToPage(pg, 1002);
			AddToPage(pg, 1004);
			AddToPage(pg, 1003);
			AddToPage(pg, 1006);
			AddToPage(pg, 1009);
			AddToPage(pg, 1007);
			AddToPage(pg, 1008);
			AddToPage(pg, 1010);
			AddToPage(pg, 1011);
			AddToPage(pg, 1012);
			AddToPage(pg, 1017);
			AddToPage(pg, 1013);

			pg = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));
			AddToPage(pg, 2001);
			AddToPage(pg, 2002);
			AddToPage(pg, 2003);
			AddToPage(pg, 2004);
			AddToPage(pg, 2005);
			AddToPage(pg, 2006);
			AddToPage(pg, 2007);
			AddToPage(pg, 2008);
			AddToPage(pg, 2009);
			AddToPage(pg, 2010);
			AddToPage(pg, 2014);
			AddToPage(pg, 2015);
			AddToPage(pg, 2016);
			AddToPage(pg, 2017);
			AddToPage(pg, 2018);

			pg = AddSectionsPage();
			AddToPage(pg, 3011);
			AddToPage(pg, 3012);
		}

		public override void ConvertFrom_NORDELIX3(ProtocolData spec)
		{
			// Records of version 2 or later map to NORDELIX30, and older ones to NORDELIX20.
			Init((spec.Version >= 2) ? Variation.NORDELIX30 : Variation.NORDELIX20);
			data.Variante = (spec.Version >= 2) ? Variation.NORDELIX30 : Variation.NORDELIX20;
			data.Typ = TestType.GE101;

			// The common fields are read first, and the GE101-specific fields follow.
			ConvertFrom_NORDELIX3_Common(spec);

			switch (spec.Verfahren)
			{
			case 0: data.Vorschrift = 330; break;
			case 1: data.Vorschrift = 331; break;
			case 2: data.Vorschrift = 332; break;
			}
			Pruefart = spec.Pruefart;
			Differenzdruckmessung = spec.GetOption(0x20);
			Hydrostatisch = spec.GetOption(0x2);
			Drucksensor = spec.Sensor1;
			Temperatursensor = spec.Sensor2;

			// The pressure slots match those in ConvertTo_NORDELIX3: 1 is the strength test, 0 the
			// tightness test and 2 the MOP.
			FP_Bewertung = spec.Vorbewertung;
			FP_Pruefzeit = spec.Vorpruefzeit;
			FP_Pruefdruck = spec.GetPruefdruck(1);
			FP_ZulDruckaenderung = spec.GetZulaessigeAenderung(1);

			// Hauptruhezeit holds the settling time, which is stored in slot _iRP.
			DP_Ruhezeit = spec.Hauptruhezeit;
			DP_Pruefzeit = spec.Hauptpruefzeit;
			DP_Bewertung = spec.Hauptbewertung;
			DP_Pruefdruck = spec.GetPruefdruck(0);
			DP_ZulDruckaenderung = spec.GetZulaessigeAenderung(0);

			MOP = spec.GetPruefdruck(2);

			// Same per-section wrap, convert and copy-back as in the RLBK4 path, over all 8 slots.
			for (int i = 0; i < 8; ++i)
			{
				Section ps = new Section(data.Abschnittdaten[i]);
				ps.ConvertFrom(spec.GetAbschnitt(i));
				data.Abschnittdaten[i].CopyFrom(ps.Data);
			}

			// Measured values and phase times are read only for an evaluation. The phase indices 3
			// and 6 and the value slots 2, 4 and 5 must match ConvertTo_NORDELIX3.
			if (IstAuswertung)
			{
				FP_Druckstartwert = spec.GetStartwert(2);
				FP_Druckendwert = spec.GetEndwert(2);
				FP_GemDruckaenderung = spec.GetDifferenzwert(2);

				DP_Druckstartwert = spec.GetStartwert(4);
				DP_Druckendwert = spec.GetEndwert(4);
				DP_GemDruckaenderung = spec.GetDifferenzwert(4);

				DP_Temperaturstartwert = spec.GetStartwert(5);
				DP_Temperaturendwert = spec.GetEndwert(5);
				DP_GemTemperaturaenderung = spec.GetDifferenzwert(5);

				FP_Startzeit = spec.GetPhasenbeginn(3);
				FP_Endzeit = spec.GetPhasenende(3);
				DP_Startzeit = spec.GetPhasenbeginn(6);
				DP_Endzeit = spec.GetPhasenende(6);

				// Phase lines are read only for evaluations, together with the measured values
				// above.
				ConvertFrom_NORDELIX3_PhaseLines(spec);
			}

			// Pages are built after all fields and sections are set.
			FillPages();
		}

		public override bool ConvertTo_NORDELIX3(ProtocolData spec)
		{
			// Both an exception and a failed common conversion yield false.
			try
			{
				spec.Reset();

				// GE101 fields are written only when the common part converted. Otherwise the spec
				// keeps whatever Reset and the common conversion left in it.
				if (ConvertTo_NORDELIX3_Common(spec))
				{
					switch (Pruefvorschrift)
					{
					case 330: spec.Verfahren = 0; break;
					case 331: spec.Verfahren = 1; break;
					case 332: spec.Verfahren = 2; break;
					default : spec.Verfahren = 0; break;
					}
					spec.Pruefart = (byte)Pruefart;
					// Each flag only ORs its bit into Optionen. Nothing here clears a bit.
					if (Differenzdruckmessung) spec.Optionen |= 0x20; // bit 5
					if (Hydrostatisch) spec.Optionen |= 0x2; // bit 1
					// Bit 7 marks a usable GPS fix. It is set only here and is not read back in
					// ConvertFrom_NORDELIX3.
					if (data.GPS.Tauglich) spec.Optionen |= 0x80; // bit 7
					spec.Sensor1 = Drucksensor;
					spec.Sensor2 = Temperatursensor;
					// The section count comes from AnzahlBenutzterAbschnitte in the base. Unlike
					// the RLBK4 path, no total volume is written.
					spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;

					spec.Vorpruefzeit = FP_Pruefzeit;
					spec.Vorbewertung = (byte)FP_Bewertung;
					spec.SetPruefdruck(1, FP_Pruefdruck);
					spec.SetZulaessigeAenderung(1, FP_ZulDruckaenderung);

					spec.Hauptruhezeit = DP_Ruhezeit;
					spec.Hauptpruefzeit = DP_Pruefzeit;
					spec.Hauptbewertung = (byte)DP_Bewertung;
					spec.SetPruefdruck(0, DP_Pruefdruck);
					spec.SetZulaessigeAenderung(0, DP_ZulDruckaenderung);

					spec.SetPruefdruck(2, MOP);

					spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;
					// All 8 section slots are written, used or not.
					for (int i = 0; i < 8; ++i)
					{
						ProtocolSectionData ss = spec.GetAbschnitt(i);
						Section ps = new Section(data.Abschnittdaten[i]);
						ps.ConvertTo(ss);
						spec.SetAbschnitt(i, ss);
					}

					if (IstAuswertung)
					{
						spec.SetStartwert(2, FP_Druckstartwert);
						spec.SetEndwert(2, FP_Druckendwert);
						spec.SetDifferenzwert(2, FP_GemDruckaenderung);

						spec.SetStartwert(4, DP_Druckstartwert);
						spec.SetEndwert(4, DP_Druckendwert);
						spec.SetDifferenzwert(4, DP_GemDruckaenderung);

						spec.SetStartwert(5, DP_Temperaturstartwert);
						spec.SetEndwert(5, DP_Temperaturendwert);
						spec.SetDifferenzwert(5, DP_GemTemperaturaenderung);

						// Phase 0 spans the device's recorded measurement range. It is written
						// here but not read back by ConvertFrom_NORDELIX3.
						spec.SetPhasenbeginn(0, device.Messwertanfang);
						spec.SetPhasenende(0, device.Messwertende);
						spec.SetPhasenbeginn(3, FP_Startzeit);
						spec.SetPhasenende(3, FP_Endzeit);
						spec.SetPhasenbeginn(6, DP_Startzeit);
						spec.SetPhasenende(6, DP_Endzeit);
					}

					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Evaluation layout: the general entries plus 1001, and the full parameter page with the
		/// measured values 2011–2013 and 2019–2022. No sections page is added here.
		/// </summary>
		protected override void AddPagesAuswertung()
		{
			ParamPage pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
			AddToPage(pg, 1001);
			AddToPage(pg, 1005);
			AddToPage(pg, 1002);
			AddToPage(pg, 1004);
			AddToPage(pg, 1003);
			AddToPage(pg, 1006);
			AddToPage(pg, 1009);
			AddToPage(pg, 1007);
			AddToPage(pg, 1008);
			AddToPage(pg, 1010);
			AddToPage(pg, 1011);
			AddToPage(pg, 1012);
			AddToPage(pg, 1017);
			AddToPage(pg, 1013);

			pg = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));
			AddToPage(pg, 2001);
			AddToPage(pg, 2002);
			AddToPage(pg, 2003);
			AddToPage(pg, 2004);
			AddToPage(pg, 2005);
			AddToPage(pg, 2006);
			AddToPage(pg, 2007);
			AddToPage(pg, 2008);
			AddToPage(pg, 2009);
			AddToPage(pg, 2010);
			AddToPage(pg, 2011);
			AddToPage(pg, 2012);
			AddToPage(pg, 2013);
			AddToPage(pg, 2014);
			AddToPage(pg, 2015);
			AddToPage(pg, 2016);
			AddToPage(pg, 2017);
			AddToPage(pg, 2018);
			AddToPage(pg, 2019);
			AddToPage(pg, 2020);
			AddToPage(pg, 2021);
			AddToPage(pg, 2022);
		}

		// Abschnitte
		public override Pipe.Mode Abschnittmodus => Pipe.Mode.Multi;
		public override int AnzahlMaximalerAbschnitte => 8;
		/// <summary>
		/// Creates the view for one pipe section, links it back to this protocol and registers its
		/// entries 3102–3106. The section count is capped at 8 through AnzahlMaximalerAbschnitte.
		/// </summary>
		protected override Pipe.Section ErstelleAbschnitt(Pipe.Data data)
		{
			Section section = new Section(data) { Protokoll = this };
		section.AddToPage(3102);
		section.AddToPage(3103);
		section.AddToPage(3104);
		section.AddToPage(3105);
		section.AddToPage(3106);
		return section; }

		// Pruefungsvorgaben aktualisieren (in Abhaengigkeit von Gesamtlaenge und Gesamtvolumen)

		public override void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true)
		{
			// Reading and writing Pruefart stores the effective value, so under 331 data.Pruefart
			// becomes 2 even if another value was stored.
			Pruefart = Pruefart;

			// MOP is normalised before it feeds the pressure floors: values outside ±4294967295
			// become NaN, and others are rounded to 6 decimals, so 12.3456789 becomes 12.345679.
			double d = MOP;
			try
			{
				if (d.CompareTo(-4294967295.0) < 0 || d.CompareTo(4294967295.0) > 0) d = double.NaN;
				d = Math.Round(d, 6);
			}
			catch
			{
				d = double.NaN;
			}
			MOP = d;

			// Order matters. Pressures and durations are derived before the allowed changes,
			// because AktualisiereZulDruckaenderungen reads FP_Pruefdruck and DP_Pruefzeit.
			AktualisierePruefdrucke();
			AktualisierePruefdauern();
			AktualisiereZulDruckaenderungen();

			AktualisiereFpGemDruckwerte();
			AktualisiereFpGemDruckaenderung();
			AktualisiereDpGemDruckwerte();
			AktualisiereDpGemDruckaenderung();
			AktualisiereGemTemperaturwerte();
		}

		/// <summary>
		/// Recomputes the presets in the same order as AktualisierePruefungsvorgaben and refreshes
		/// an entry pair only when its method reports a change: 2008/2015 for pressures, 2009/2017
		/// for durations and 2010/2018 for allowed changes.
		/// </summary>
		protected override void AktualisierePruefungsparameter()
		{
			if (AktualisierePruefdrucke())
			{
				UpdateEntry(2008);
				UpdateEntry(2015);
			}

			if (AktualisierePruefdauern())
			{
				UpdateEntry(2009);
				UpdateEntry(2017);
			}

			if (AktualisiereZulDruckaenderungen())
			{
				UpdateEntry(2010);
				UpdateEntry(2018);
			}
		}

		// Pruefungsvorgaben aktualisieren - Pruefdruck

		private bool AktualisierePruefdrucke()
		{
			// Works on copies of both test pressures and returns true if either differs from the
			// stored value. Both are written back even when unchanged, and a branch that is not
			// taken keeps the current value.
			double p_fp = FP_Pruefdruck;
			double p_dp = DP_Pruefdruck;
			double zd = MOP;
			// A negative MOP counts as 0. NaN also becomes 0 here, because double.CompareTo orders
			// NaN below every number.
			if (zd.CompareTo(0.0) < 0) zd = 0.0;
			// Limits are defined in bar or mbar and converted into the pressure sensor's unit, so
			// the stored values stay in that unit.
			string unit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");

			try
			{
				switch (Pruefvorschrift)
				{
				case 330:
					{
						switch (Pruefart)
						{
						// A 330 strength test is fixed at 1 bar, whatever was entered.
						case 0:
							{
								p_fp = Core.Druckumrechnung(1.0, "bar", unit);
								break;
							}
						case 1:
							{
								// The volume is scaled by 1000 and picks the lower DP bound: 150
								// mbar up to 500 and 200 mbar above, with a cap of 250 mbar. For
								// example, Gesamtvolumen 0.4 gives 400, so an entry of 100 mbar
								// becomes 150 and an entry of 300 mbar becomes 250.
								double v = Gesamtvolumen; if (v.CompareTo(0.0) < 0) v = 0.0; else v *= 1000.0;
								if (p_dp.CompareTo(0.0) < 0) p_dp = 0.0;
								p_dp = Core.Druckumrechnung(p_dp, unit, "mbar");
								p_dp = Math.Max(p_dp, (v.CompareTo(500.0) <= 0 ? 150.0 : 200.0));
								p_dp = Math.Min(p_dp, 250.0);
								p_dp = Core.Druckumrechnung(p_dp, "mbar", unit);
								break;
							}
						case 2:
							{
								// Pruefart 2 under 330 fixes the tightness test at 1 bar.
								p_dp = Core.Druckumrechnung(1.0, "bar", unit);
								break;
							}
						default:
							break;
						}
						break;
					}
				case 331:
					{
						// Under 331 the DP pressure is at least 1.5 × MOP and at least MOP + 2
						// bar. With MOP 10 bar the candidates are 15 and 12, so it becomes 15.
						// With MOP 2 bar they are 3 and 4, so it becomes 4 bar.
						if (p_dp.CompareTo(0.0) < 0) p_dp = 0.0;
						p_dp = Math.Max(p_dp, zd * 1.5);
						zd = Core.Druckumrechnung(zd, unit, "bar");
						p_dp = Core.Druckumrechnung(p_dp, unit, "bar");
						p_dp = Math.Max(p_dp, zd + 2.0);
						p_dp = Core.Druckumrechnung(p_dp, "bar", unit);
						break;
					}
				case 332:
					{
						switch (Pruefart)
						{
						// The 332 strength test needs at least 1.3 × MOP and at least 24 bar. MOP
						// 20 bar gives 26 bar. MOP 16 bar gives 20.8, which is raised to 24.
						case 0:
							{
								if (p_fp.CompareTo(0.0) < 0) p_fp = 0.0;
								p_fp = Math.Max(p_fp, zd * 1.3);
								p_fp = Core.Druckumrechnung(p_fp, unit, "bar");
								p_fp = Math.Max(p_fp, 24.0);
								p_fp = Core.Druckumrechnung(p_fp, "bar", unit);
								break;
							}
						case 1:
							{
								// The 332 tightness test needs at least 1.1 × MOP. It has no
								// bar-based floor, so no unit conversion is needed.
								if (p_dp.CompareTo(0.0) < 0) p_dp = 0.0;
								p_dp = Math.Max(p_dp, zd * 1.1);
								break;
							}
						case 2:
							{
								if (p_fp.CompareTo(0.0) < 0) p_fp = 0.0;
								p_fp = Math.Max(p_fp, zd * 1.3);
								p_fp = Core.Druckumrechnung(p_fp, unit, "bar");
								p_fp = Math.Max(p_fp, 24.0);
								p_fp = Core.Druckumrechnung(p_fp, "bar", unit);
								if (p_dp.CompareTo(0.0) < 0) p_dp = 0.0;
								p_dp = Math.Max(p_dp, zd * 1.1);
								// With both tests, the DP pressure is also capped at the FP
								// pressure just derived. MOP 30 bar gives FP 39 bar and DP at
								// least 33 bar.
								p_dp = Math.Min(p_dp, p_fp);
								break;
							}
						default:
							break;
						}

						break;
					}
				default:
					break;
				}
			}
			catch
			{
			}

			// CompareTo treats two NaN values as equal, so a NaN preset does not report a change
			// on every call.
			bool diff = (p_fp.CompareTo(FP_Pruefdruck) != 0)
				     || (p_dp.CompareTo(DP_Pruefdruck) != 0);

			FP_Pruefdruck = p_fp;
			DP_Pruefdruck = p_dp;
			return diff;
		}

		// Hilfsmethoden fuer das Aktualisieren der Pruefungsvorgaben - Pruefdauer

		private int MindestpruefdauerNachTabelle4()
		{
			// Minimum duration in seconds from the scaled volume (Gesamtvolumen × 1000, with
			// negatives and NaN as 0): ≤1000 gives 2 h, ≤3000 gives 4 h, ≤6000 gives 8 h, ≤9000
			// gives 12 h, ≤12000 gives 16 h, and anything larger 24 h. Gesamtvolumen 2.5 gives
			// 2500, so the minimum is 4 h = 14400 s.
			double v = Gesamtvolumen;
			if (v.CompareTo(0.0) < 0) v = 0.0;
			    else v *= 1000.0;
			return ((v.CompareTo(1000.0) <= 0) ? 2 : ((v.CompareTo(3000.0) <= 0) ? 4 :
				   ((v.CompareTo(6000.0) <= 0) ? 8 : ((v.CompareTo(9000.0) <= 0) ? 12 : 
					((v.CompareTo(12000.0) <= 0) ? 16 : 24))))) * 60 * 60;
		}

		/// <summary>
		/// Only the high-pressure rule has an FP minimum, 30 minutes (1800 s). ErmittleHinweise
		/// expects exactly this value under 332.
		/// </summary>
		private int MindestpruefdauerFP()
		{
			switch (Verfahren)
			{
			case Pruefverfahren.Niedrigdruck: return 0;
			case Pruefverfahren.Mitteldruck: return 0;
			case Pruefverfahren.Hochdruck : return 60 * 30;
			default: return 0;
			}
		}

		/// <summary>
		/// Under 331, differential measurement needs at least 12 h, and otherwise the volume table
		/// applies. 332 has no DP minimum.
		/// </summary>
		private int MindestpruefdauerDP()
		{
			switch (Verfahren)
			{
			case Pruefverfahren.Niedrigdruck: return MindestpruefdauerNachTabelle4();
			case Pruefverfahren.Mitteldruck: return Differenzdruckmessung ? (60*60*12) : MindestpruefdauerNachTabelle4();
			case Pruefverfahren.Hochdruck: return 0;
			default: return 0;
			}
		}

		/// <summary>
		/// 999:59:59 is 3599999 s, the largest value the hhh:mm:ss entries can show.
		/// </summary>
		private int HoechstpruefdauerFP()
		{
			return 999*60*60 + 59*60 + 59;
		}

		/// <summary>
		/// For Niedrigdruck the maximum equals the table minimum, so AktualisierePruefdauern pins
		/// the DP duration to exactly that value. Under 331 with differential measurement the range
		/// is 12 h to 24 h.
		/// </summary>
		private int HoechstpruefdauerDP()
		{
			switch (Verfahren)
			{
			case Pruefverfahren.Niedrigdruck: return MindestpruefdauerNachTabelle4();
			case Pruefverfahren.Mitteldruck: return Differenzdruckmessung ? (60*60*24) : (999*60*60 + 59*60 + 59);
			case Pruefverfahren.Hochdruck: return 999*60*60 + 59*60 + 59;
			default: return 999*60*60 + 59*60 + 59;
			}
		}

		/// <summary>
		/// Clamps each duration into [minimum, maximum] and returns true if either value moved. The
		/// maximum is applied last, so it wins if a minimum ever exceeded it. For example, 331 with
		/// differential measurement turns 30 h (108000 s) into 86400 s.
		/// </summary>
		private bool AktualisierePruefdauern()
		{
			bool diff = false;
			try
			{
				int dp_fp = FP_Pruefzeit;
				dp_fp = Math.Max(dp_fp, MindestpruefdauerFP());
				dp_fp = Math.Min(dp_fp, HoechstpruefdauerFP());
				diff = diff || (FP_Pruefzeit != dp_fp);
				FP_Pruefzeit = dp_fp;

				int dp_dp = 0;
				dp_dp = DP_Pruefzeit;
				dp_dp = Math.Max(dp_dp, MindestpruefdauerDP());
				dp_dp = Math.Min(dp_dp, HoechstpruefdauerDP());
				diff = diff || (DP_Pruefzeit != dp_dp);
				DP_Pruefzeit = dp_dp;
			}
			catch
			{
			}
			return diff;
		}

		// Pruefungsvorgaben aktualisieren - Zulaessige Druckaenderung

		private bool AktualisiereZulDruckaenderungen()
		{
			// Recomputes the allowed pressure changes from the current presets. Branches not taken
			// keep the stored values, and an exception keeps whatever was computed up to that
			// point.
			string unit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");
			double p_fp = FP_Pruefdruck;
			double zul_fp = FP_ZulDruckaenderung;
			double zul_dd = DP_ZulDruckaenderung;
			
			try
			{
				// The pneumatic formula is 5 × t × l × 1.013 / v, with t = DP_Pruefzeit / 3600, l
				// = Gesamtlaenge / 1000 and v = Gesamtvolumen × 1000. A 4 h test with Gesamtlaenge
				// 500 and Gesamtvolumen 2.5 gives 5 × 4 × 0.5 × 1.013 / 2500 ≈ 0.00405. A v of 0
				// gives 0 instead of a division by zero.
				const double delta_p_zul_LP = 5.0;
				double delta_t = (Math.Max(0, DP_Pruefzeit) / (60.0 * 60.0));
				double l = NORDELIX.Sys.Core.Positify(Gesamtlaenge, 0.0) / 1000.0;
				const double kapa = 1.013;
				double v = NORDELIX.Sys.Core.Positify(Gesamtvolumen, 0.0) * 1000.0;
				// The differential formula uses the inner diameter of the first section only. With
				// no sections, da is 0 and the result is 0.
				Section sec = (Abschnitte.Count > 0) ? (Section)Abschnitte[0] : null;
				double da = (sec == null) ? 0.0 : NORDELIX.Sys.Core.Positify(sec.Innendurchmesser, 0.0);

				switch (Pruefvorschrift) 
				{
				case 330:
					{
						switch (Pruefart)
						{
						case 0:
							{
								// For a 330 strength test the allowed drop is 50 mbar, reduced to
								// 5 % of the test pressure when that is smaller. At the 1 bar
								// fixed by AktualisierePruefdrucke, both come to 50 mbar.
								zul_fp = Core.Druckumrechnung(50.0, "mbar", unit);
								if (p_fp.CompareTo(0.0) >= 0)
									zul_fp = Math.Min(zul_fp, 0.05 * p_fp);
								break;
							}
						case 1:
						case 2:
							{
								zul_dd =  (v.CompareTo(0.0) <= 0) ? 0.0 : delta_p_zul_LP * delta_t * l * kapa / v;
								break;
							}
						default:
							break;
						}
						
						break;
					}
				case 331:
					{
						// The differential formula is 400 × t / da. With t = 12 h and da = 100,
						// the allowed change is 48.
						zul_dd = Differenzdruckmessung 
							? ((da.CompareTo(0.0) <= 0) ? 0.0 : 400 * delta_t / da)
							: ((v.CompareTo(0.0) <= 0) ? 0.0 : delta_p_zul_LP * delta_t * l * kapa / v);
						break;
					}
				case 332:
					{
						switch (Pruefart)
						{
						case 1:
						case 2:
							{ 
								// A hydrostatic 332 test keeps the stored DP allowed change.
								// Pruefart 0 under 332 changes neither value.
								if (!Hydrostatisch)
								zul_dd = Differenzdruckmessung 
									? ((da.CompareTo(0.0) <= 0) ? 0.0 : 400 * delta_t / da)
									: ((v.CompareTo(0.0) <= 0) ? 0.0 : delta_p_zul_LP * delta_t * l * kapa / v);
								break;
							}
						default:
							break;
						}

						break;
					}
				default:
					break;
				}
			}
			catch
			{
			}

			// Compared with CompareTo so that NaN equals NaN, as in AktualisierePruefdrucke.
			bool diff = (zul_fp.CompareTo(FP_ZulDruckaenderung) != 0)
					 || (zul_dd.CompareTo(DP_ZulDruckaenderung) != 0);
			
			FP_ZulDruckaenderung = zul_fp;
			DP_ZulDruckaenderung = zul_dd;
			return diff;
		}

		// Pruefungsvorgaben aktualisieren - Gemessene Drucke

		private bool AktualisiereFpGemDruckwerte()
		{
			return false;
		}

		private bool AktualisiereFpGemDruckaenderung()
		{
			return false;
		}

		private bool AktualisiereDpGemDruckwerte()
		{
			return false;
		}

		private bool AktualisiereDpGemDruckaenderung()
		{
			return false;
		}

		private bool AktualisiereGemTemperaturwerte()
		{
			return false;
		}

		// Hinweise
		protected override void ErmittleHinweise(List<TestHint> hints)
		{
			// Basisklasse
			base.ErmittleHinweise(hints);

			// Weitere Ermittlungen

			string unit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");
			TestHint ht;

			// 1.) MOP prüfen

			if (Pages.Contains(2006))
			{
				// MOP is taken through Positify with fallback 0.0, converted to bar, and must fit
				// the rule: at most 0.1 bar for 330, over 0.1 up to 16 bar for 331, over 16 bar
				// for 332. MOP 5 bar under 330 raises the hint. Other rules pass unchecked.
				double mop = Core.Druckumrechnung(NORDELIX.Sys.Core.Positify(MOP, 0.0), unit, "bar");
				bool ok = true;
				switch (Pruefvorschrift)
				{
				case 330: ok = (mop.CompareTo(0.1) <= 0); break;
				case 331: ok = (mop.CompareTo(0.1) > 0 && mop.CompareTo(16) <= 0); break;
				case 332: ok = (mop.CompareTo(16) > 0); break;
				}
				if (!ok)
				{
					ht = new TestHint();
					ht.CellId = 2006;
					ht.Title = "MOP";
					ht.Detail = Localization.Text(IDS.GE101_Hinweis1);
					hints.Add(ht);
				}
			}

			// 2.) Beruhigungszeit prüfen

			if (Pages.Contains(2016))
			{
				double pr = Core.Druckumrechnung(NORDELIX.Sys.Core.Positify(DP_Pruefdruck, 0.0), unit, "bar");
				switch (Pruefvorschrift)
				{
				case 331:
					{
						// The DP pressure in bar is rounded to a whole number, and the settling
						// time must lie between that many hours and twice as many. 12 bar gives
						// 43200–86400 s. Math.Round rounds halves to even, so 2.5 bar gives 2 h.
						int bmin = ((int)Math.Round(pr)) * 3600;
						int bmax = 2 * bmin;
						if (DP_Ruhezeit < bmin || DP_Ruhezeit > bmax)
						{
							ht = new TestHint();
							ht.CellId = 2016;
							ht.Title = "DP " + Localization.Text(IDS.Beruhigungszeit);
							ht.Detail = Localization.Text(IDS.GE101_Hinweis4) + " (" + Localization.Text(IDS.GE101_Hinweis5) + ")";
							hints.Add(ht);
						}
						break;
					}
				case 332:
					{
						// Under 332 only pneumatic differential tests are checked, and the
						// settling time must equal the rounded bar value in hours exactly. For
						// example, 20 bar requires 72000 s.
						if (Differenzdruckmessung && !Hydrostatisch &&
							((int)Math.Round(pr) * 3600 != DP_Ruhezeit))
						{
							ht = new TestHint();
							ht.CellId = 2016;
							ht.Title = "DP " + Localization.Text(IDS.Beruhigungszeit);
							ht.Detail = Localization.Text(IDS.GE101_Hinweis4) + " (" + Localization.Text(IDS.GE101_Hinweis6) + ")";
							hints.Add(ht);
						}
						break;
					}
				}
			}

			// 3.) Pruefdauer im FP prüfen

			if (Pages.Contains(2009))
			{
				// Under 332 the FP duration must be exactly 1800 s. The hint shows the required
				// value in minutes (30).
				if (Pruefvorschrift == 332)
				{
					int m = MindestpruefdauerFP();
					if (m != FP_Pruefzeit)
					{
						ht = new TestHint();
						ht.CellId = 2009;
						ht.Title = "FP " + Localization.Text(IDS.Pruefzeit);
						ht.Detail = Localization.Text(IDS.GE101_Hinweis2) + " (" + Localization.TimeAsString(m / 60, TimeUnit.Minute, false) + ")";
						hints.Add(ht);
					}
				}
			}

			// 4.) Pruefdauer im DP pruefen

			if (Pages.Contains(2017))
			{
				// 330 checks only the minimum, shown in whole hours. 331 checks the full range
				// with a generic text. 332 gets no DP duration hint.
				int dpmin = MindestpruefdauerDP();
				int dpmax = HoechstpruefdauerDP();

				switch (Pruefvorschrift)
				{
				case 330:
					{
						if (DP_Pruefzeit < dpmin)
						{
							ht = new TestHint();
							ht.CellId = 2017;
							ht.Title = "DP " + Localization.Text(IDS.Pruefzeit);
							ht.Detail = Localization.Text(IDS.GE101_Hinweis2) + " (" + Localization.TimeAsString(dpmin / 3600, TimeUnit.Hour, false) + ")";
							hints.Add(ht);
						}
						break;
					}
				case 331:
					{
						if (DP_Pruefzeit < dpmin || DP_Pruefzeit > dpmax)
						{
							ht = new TestHint();
							ht.CellId = 2017;
							ht.Title = "DP " + Localization.Text(IDS.Pruefzeit);
							ht.Detail = Localization.Text(IDS.GE101_Hinweis3);
							hints.Add(ht);
						}
						break;
					}
				}
			}
			
			// 5.) Abschnitte pruefen

			if (MitDichtheitspruefung && Pages.Contains(3011))
			{
				// Collects the 1-based numbers of sections whose length guideline is exceeded, for
				// example "1, 3", and reports them in one hint on entry 3011.
				string s = "";
				for (int i = 0; i < Abschnitte.Count; ++i)
				{
					if (((Section)Abschnitte[i]).LaengenrichtwertUeberschritten)
					{
						if (s != "") s = s + ", ";
						s = s + (i + 1).ToString();
					}
				}
				if (s != "")
				{
					ht = new TestHint();
					ht.CellId = 3011;
					ht.Title = Localization.Text(IDS.Abschnitt) + " " + s;
					ht.Detail = Localization.Text(IDS.GE101_Hinweis7);
					hints.Add(ht);
				}
			}
		}

		// Geerbte virtuelle Eigenschaften aus der Basisklasse

		public override bool IstBewertbar { get { return true; } }

		// Callback fuer die Parameterliste
		// ParamFunction(...) aus der Klasse NORDELIX.Params.ParamFunctionOwner
		// Liefert Daten fuer die in ParamPage.cs definierten Eintraege

		public override void ParamFunc(ParamArgs args)
		{
			// Dispatches first on the entry id and then on the requested function. Every function
			// not handled for an id, and every id not listed, goes to base.ParamFunc. Set only
			// stores the value; dependent presets are recomputed in the Consequence case.
			switch (args.ID)
			{
			// Allgemeine Eintraege. Reihenfolge wie in ParamPage.cs

			case 1001: // Name des Prueflings
				{
					// The specimen name is editable except in evaluations. All other functions
					// come from the base.
					if (args.Func == PFCT.Editable) args.StateVal = data.Variante != Variation.Auswertung;
					else base.ParamFunc(args);
					return;
				}

			// The test medium is free text with four suggestions, Pruefmedien 0 to 3, and it is
			// stored in data.Texte.Werkstoff.
			case 1017: // Prüfmedien (nur in der Festigkeitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:		 args.Type = ParamType.EditableList;							return;
					case PFCT.Visible:	 args.StateVal = Pages.Contains(args.ID);						return;
					case PFCT.Editable:	 args.StateVal = true;											return;
					case PFCT.Title:	 args.TextVal = Localization.Text(IDS.Pruefmedium);				return;
					case PFCT.Detail:    args.TextVal = data.Texte.Werkstoff;							return;
					case PFCT.Options:	 for (int i = 0; i <= 3; ++i) args.Options.Add(Pruefmedien.Text(i, ""));	return;
					case PFCT.Get:       args.TextVal = data.Texte.Werkstoff;							return;
					case PFCT.Set:       data.Texte.Werkstoff = args.TextVal;							return;
					default: base.ParamFunc(args);														return;
					}
				}

			// Pruefparameter. Reihenfolge wie in ParamPage.cs

			case 2001: // Pruefart
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.FixedList;							return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID);					return;
					// Pruefart is read-only under 331, where it always reads 2.
					case PFCT.Editable:			args.StateVal = PruefartAenderbar;							return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefart);				return;
					case PFCT.Detail:           args.TextVal = Pruefarten.Text(Pruefart, "-");				return;
					case PFCT.Options:			for (int i = 0; i <= 2; ++i) 
													args.Options.Add(Pruefarten.Text(i, ""));				return;
					case PFCT.Get:              args.IntVal = Pruefart;										return;
					case PFCT.Set:              Pruefart = args.IntVal;										return;
					// Pruefart decides which entries are visible and which limits apply, so the
					// presets are recomputed and the whole page 2000 is refreshed.
					case PFCT.Consequence:		AktualisierePruefungsparameter(); UpdatePage(2000);			return;
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2002: // Messmedium
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.FixedList;							return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitMedium;		return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefmedium);			return;
					case PFCT.Detail:			args.TextVal = Hydrostatisch 
													? Localization.Text(IDS.hydrostatisch, false) 
													: Localization.Text(IDS.pneumatisch, false);		return;
					case PFCT.Options:			args.Options.Add(Localization.Text(IDS.pneumatisch, false));
												args.Options.Add(Localization.Text(IDS.hydrostatisch, false));	return;
					// List index 0 is pneumatic and 1 is hydrostatic. Any other index stores
					// pneumatic.
					case PFCT.Get:              args.IntVal = Hydrostatisch ? 1 : 0;						return;
					case PFCT.Set:              Hydrostatisch = (args.IntVal == 1);							return;
					case PFCT.Consequence:		
						{
							// Refreshes the duration and allowed-change pairs only when they
							// changed. The DP allowed change under 332 depends on this flag.
							bool diff = AktualisierePruefdauern();
							if (diff) 
							{
								UpdateEntry(2009);
								UpdateEntry(2017);
							}
							diff = AktualisiereZulDruckaenderungen();
							if (diff) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2003: // Messverfahren
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.FixedList;							return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitMessverfahren; return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Messverfahren);		return;
					case PFCT.Detail:			args.TextVal = (Differenzdruckmessung 
													? Localization.Text(IDS.Differenz, false) 
													: Localization.Text(IDS.Standard, false));			return;
					case PFCT.Options:			args.Options.Add(Localization.Text(IDS.Standard, false)); 
												args.Options.Add(Localization.Text(IDS.Differenz, false));	return;
					// Index 0 is standard and 1 is differential. Any other index stores standard.
					case PFCT.Get:              args.IntVal = Differenzdruckmessung ? 1 : 0;				return;
					case PFCT.Set:              Differenzdruckmessung = (args.IntVal == 1);					return;
					case PFCT.Consequence:
						{
							// Differential measurement changes the 331 duration limits, the
							// allowed-change formula and the visibility of the temperature sensor,
							// so page 2000 is refreshed as well.
							bool diff = AktualisierePruefdauern();
							if (diff) 
							{
								UpdateEntry(2009);
								UpdateEntry(2017);
							}
							diff = AktualisiereZulDruckaenderungen();
							if (diff) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							UpdatePage(2000);
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2004: // Drucksensor
				{
					// This entry has no Visible case, so its visibility comes from the base.
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.FixedList;							return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Drucksensor);			return;
					case PFCT.Detail:			args.TextVal = device.Sensoren.TitleOfNumber(Drucksensor);	return;
					case PFCT.Options:			args.Options = device.Sensoren.Titles;						return;
					// The list shows device.Sensoren titles by index while data stores sensor
					// numbers. IndexOfNumber and NumberOfIndex convert between the two.
					case PFCT.Get:              args.IntVal = device.Sensoren.IndexOfNumber(Drucksensor);	return;
					case PFCT.Set:              Drucksensor = device.Sensoren.NumberOfIndex(args.IntVal);	return;
					case PFCT.Consequence:		
						{
							// A new sensor can bring a different unit and digit count, so every
							// pressure entry is refreshed unconditionally. The stored numbers are
							// not rescaled; AktualisierePruefdrucke and
							// AktualisiereZulDruckaenderungen re-apply their bar-based limits in
							// the new unit.
							UpdateEntry(2006);

							AktualisierePruefdrucke();
							UpdateEntry(2008);
							UpdateEntry(2015);

							AktualisiereZulDruckaenderungen();
							UpdateEntry(2010);
							UpdateEntry(2018);

							AktualisiereFpGemDruckwerte();
							UpdateEntry(2012);
							AktualisiereDpGemDruckwerte();
							UpdateEntry(2021);

							AktualisiereFpGemDruckaenderung();
							UpdateEntry(2013);
							AktualisiereDpGemDruckaenderung();
							UpdateEntry(2022);
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2005: // Temperatursensor
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.FixedList;							return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) 
								&& MitTemperatursensor;													return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Temperatursensor);		return;
					case PFCT.Detail:			args.TextVal = device.Sensoren.TitleOfNumber(Temperatursensor);	return;
					case PFCT.Options:			args.Options = device.Sensoren.Titles;						return;
					case PFCT.Get:              args.IntVal = device.Sensoren.IndexOfNumber(Temperatursensor); return;
					case PFCT.Set:              Temperatursensor = device.Sensoren.NumberOfIndex(args.IntVal);	return;
					case PFCT.Consequence:
						{ 
							// Only the temperature value entry 2020 depends on this sensor.
							if (AktualisiereGemTemperaturwerte()) UpdateEntry(2020);
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2006: // Maximaler Betriebsdruck
				{
					switch (args.Func)
					{
					// MOP has no Visible case, so its visibility comes from the base. Its unit and
					// digits follow the pressure sensor.
					case PFCT.Type:				args.Type = ParamType.Float;								return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = "MOP";										return;
					case PFCT.Detail:			args.TextVal = FloatAsText(args.ID);						return;
					case PFCT.Digits:			args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); return;
					case PFCT.Unit:				args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); return;
					case PFCT.Get:              args.FloatVal = MOP;										return;
					case PFCT.Set:              MOP = args.FloatVal;										return;
					case PFCT.Consequence:      
						{
							// MOP sets the pressure floors, and the allowed changes read the FP
							// pressure, so the pressures are derived first.
							bool diff = AktualisierePruefdrucke();
							if (diff)
							{
								UpdateEntry(2008);
								UpdateEntry(2015);
							}
							diff = AktualisiereZulDruckaenderungen();
							if (diff) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2007: // Festigkeitspruefung ueberschrift
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Category;								return;
					// The heading is shown only when both tests are active, which is 332 with
					// Pruefart 2.
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitFestigkeitspruefung && MitDichtheitspruefung; return;
					case PFCT.Editable:			args.StateVal = false;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Festigkeitspruefung);	return;
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2008: // Pruefdruck (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Float;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitFestigkeitspruefung;	return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefdruck);			return;
					case PFCT.Detail:			args.TextVal = FloatAsText(args.ID);						return;
					case PFCT.Digits:			args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); return;
					case PFCT.Unit:				args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); return;
					case PFCT.Get:              args.FloatVal = FP_Pruefdruck;								return;
					case PFCT.Set:              FP_Pruefdruck = args.FloatVal;								return;
					case PFCT.Consequence:      
						{
							// Changing the FP pressure can change the 330 allowed drop, which is
							// at most 5 % of that pressure.
							if (AktualisiereZulDruckaenderungen()) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2009: // Pruefzeit (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Duration;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitFestigkeitspruefung;	return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefzeit);			return;
					case PFCT.Unit:				args.TextVal = "hhh:mm:ss";									return;
					case PFCT.Digits:			args.IntVal = 3;											return;
					case PFCT.Detail:			args.TextVal = Text.SecondsToStr(FP_Pruefzeit, TimeFormat.hhhmmss); return;
					case PFCT.Get:              args.IntVal = FP_Pruefzeit;									return;
					case PFCT.Set:              FP_Pruefzeit = args.IntVal;									return;
					case PFCT.Consequence:      
						{
							if (AktualisiereZulDruckaenderungen()) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}
				
			case 2010: // Zulaessige Druckaenderung (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Float;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitFestigkeitspruefung;	return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung); return;
					case PFCT.Detail:			args.TextVal = FloatAsText(args.ID);						return;
					case PFCT.Digits:			args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); return;
					case PFCT.Unit:				args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); return;
					case PFCT.Get:              args.FloatVal = FP_ZulDruckaenderung;						return;
					case PFCT.Set:              FP_ZulDruckaenderung = args.FloatVal;						return;
					default:					base.ParamFunc(args);										return;
					}
				}

			// Measured FP values are handled entirely by the base, including their visibility.
			case 2011: // Gemessener Anfangsdruck (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2012: // Gemessener Enddruck (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2013: // Gemessene Druckaenderung (Festigkeitspruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2014: // Dichtheitspruefung ueberschrift
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Category;								return;
					// Like 2007, this heading appears only when both tests are active.
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitFestigkeitspruefung && MitDichtheitspruefung; return;
					case PFCT.Editable:			args.StateVal = false;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Dichtheitspruefung);		return;
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2015: // Pruefdruck (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Float;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) 
										&& MitDichtheitspruefung;										return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefdruck);			return;
					case PFCT.Detail:			args.TextVal = FloatAsText(args.ID);						return;
					case PFCT.Digits:			args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); return;
					case PFCT.Unit:				args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); return;
					case PFCT.Get:              args.FloatVal = DP_Pruefdruck;								return;
					case PFCT.Set:              DP_Pruefdruck = args.FloatVal;								return;
					case PFCT.Consequence:
						{
							if (AktualisiereZulDruckaenderungen()) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2016: // Beruhigungszeit (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Duration;								return;
					// There is no Consequence case: the settling time feeds only the hints in
					// ErmittleHinweise, not any derived preset.
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) && MitBeruhigungszeit; 		return;
					case PFCT.Editable:			args.StateVal = true;															return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Beruhigungszeit);			return;
					case PFCT.Unit:				args.TextVal = "hhh:mm:ss";										return;
					case PFCT.Digits:			args.IntVal = 3;										return;
					case PFCT.Detail:			args.TextVal = Text.SecondsToStr(DP_Ruhezeit, TimeFormat.hhhmmss);		return;
					case PFCT.Get:              args.IntVal = DP_Ruhezeit;											return;
					case PFCT.Set:              DP_Ruhezeit = args.IntVal;												return;
					default:					base.ParamFunc(args);														return;
					}
				}

			case 2017: // Pruefzeit (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Duration;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) 
											&& MitDichtheitspruefung;										return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.Pruefzeit);			return;
					case PFCT.Unit:				args.TextVal = "hhh:mm:ss";									return;
					case PFCT.Digits:			args.IntVal = 3;											return;
					case PFCT.Detail:			args.TextVal = Text.SecondsToStr(DP_Pruefzeit, TimeFormat.hhhmmss); return;
					case PFCT.Get:              args.IntVal = DP_Pruefzeit;									return;
					case PFCT.Set:              DP_Pruefzeit = args.IntVal;									return;
					case PFCT.Consequence:      
						{
							// The DP duration is the t in both allowed-change formulas, so the
							// allowed change grows in proportion: going from 4 h to 8 h doubles
							// it.
							if (AktualisiereZulDruckaenderungen()) 
							{
								UpdateEntry(2010);
								UpdateEntry(2018);
							}
							return;
						}
					default:					base.ParamFunc(args);										return;
					}
				}
				
			case 2018: // Zulaessige Druckaenderung (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					case PFCT.Type:				args.Type = ParamType.Float;								return;
					case PFCT.Visible:			args.StateVal = Pages.Contains(args.ID) 
												&& MitDichtheitspruefung;										return;
					case PFCT.Editable:			args.StateVal = true;										return;
					case PFCT.Title:			args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung); return;
					case PFCT.Detail:			args.TextVal = FloatAsText(args.ID);						return;
					case PFCT.Digits:			args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); return;
					case PFCT.Unit:				args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); return;
					case PFCT.Get:              args.FloatVal = DP_ZulDruckaenderung;						return;
					// An edited value stays until the next recomputation, which replaces it in the
					// branches that derive it.
					case PFCT.Set:              DP_ZulDruckaenderung = args.FloatVal;						return;
					default:					base.ParamFunc(args);										return;
					}
				}

			// Measured DP values are handled entirely by the base, including their visibility.
			case 2019: // Gemessener Anfangsdruck (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2020: // Gemessene Anfangstemperatur (Dichtheitspruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2021: // Gemessener Enddruck (Dichtheitpruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}

			case 2022: // Gemessene Druckaenderung (Dichtheitpruefung)
				{
					switch (args.Func)
					{
					default:					base.ParamFunc(args);										return;
					}
				}
			
			// Ids not handled here, including the section entries, are served by the base.
			default: base.ParamFunc(args); return;
			}
		}
	}
}
