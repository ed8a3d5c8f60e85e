using System;
using System.Collections.Generic;

using NORDELIX.DL;
using NORDELIX.DL.Specialization;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Params;
using NORDELIX.Sys;
using NORDELIX.DORREVAN.Base;
using NORDELIX.DORREVAN.Pipe;

namespace NORDELIX.DORREVAN.W400
{
	/// <summary>
	/// Holds no fields of its own. Every value lives in the inherited data record or comes from
	/// device, so two Protocol instances over the same data see each other's writes.
	/// </summary>
	public class Protocol : NORDELIX.DORREVAN.Base.Protocol
	{
		// Indizes der Prüfungen

		private const int _iEP = 0;
		/// <summary>
		/// Row indices into data.Pruefungen. Each value property below reads the Vorgabe, Wert[n]
		/// or Bewertung of one of these rows, so changing an index moves that property to another
		/// row in every storage format.
		/// </summary>
		private const int _iDA = 1;
		private const int _iSP = 2;
		private const int _iRP = 3;
		private const int _iDAP = 4;
		/// <summary>
		/// Unlike the other row indices this one is public, so code outside the class can address
		/// the main-test row directly.
		/// </summary>
		public const int _iHP = 5;
		private const int _iVP = 6;

		#region Konstruktor

		/// <summary>
		/// Options are cleared only for a fresh record (data is null) or for a W400V1 record. Other
		/// variants keep the option flags they already carry, because their converters read those
		/// flags from the stored format.
		/// </summary>
		public Protocol(NORDELIX.DORREVAN.Base.Data data, NORDELIX.DORREVAN.Base.Device device) : base(data, device)
		{
			// W400V1 records have no option bits, so the flags are put into a known state here and
			// again in ConvertFrom_W400V1.
			if (data == null || data.Variante == NORDELIX.DORREVAN.Base.Variation.W400V1) { ResetOptionen(); }
		}

		/// <summary>
		/// Clears the option and criterion flags in data.Flags. The two result flags,
		/// Druckabfalltestergebnis and Hauptpruefungsergebnis, are left untouched. Every converter
		/// calls this before it sets the options its own format carries.
		/// </summary>
		private void ResetOptionen()
		{
			// Optionen
			ZeitenAenderbar = false;
			// The skip mode is the one option that defaults to on. RLBK4 stores it inverted as
			// option 16, and NORDELIX3 stores it as bit 0x40000000.
			Ueberspringenmodus = true;
			MitVerlaengerung = false;
			AngepasstesVerfahren = false;
			LeitungGespuelt = false;
			LeitungGemolcht = false;
			MolchenNichtErforderlich = false;
			MassnahmenGegenSonne = false;
			ZuegigerDruckaufbau = false;
			HaltedauerEingehalten = false;
			RuhedauerEingehalten = false;
			VorpruefungsdauerEingehalten = false;
			Pumpkriterium1 = false;
			GueltigeMindestdruckabfallvorgabe = false;
			KvVerlaufkriterium = false;
			KvSinkkriterium = false;
			NvPumpkriterium = false;
			NvSinkkriterium = false;
			EntspannungUeber1h = false;
		}

		#endregion Konstruktor

		#region Primäre Informationen

		// Sensoren

		public int Drucksensor
		{
			// Sensor slots hold sensor numbers, not list positions. ParamFunc translates them
			// through device.Sensoren.IndexOfNumber and NumberOfIndex, and
			// device.ChannelindexOfNumber finds the measurement channel for a number.
			get { return data.Sensor[0]; }
			set { data.Sensor[0] = value; }
		}

		/// <summary>
		/// A value of zero or less means no discharge-amount sensor.
		/// AktualisiereGemesseneAblassmenge and the hint checks test Mengensensor &gt; 0, and cell
		/// 10027 becomes editable in that case.
		/// </summary>
		public int Mengensensor
		{
			get { return data.Sensor[1]; }
			set { data.Sensor[1] = value; }
		}

		public int Wassersensor
		{
			get { return data.Sensor[2]; }
			set { data.Sensor[2] = value; }
		}

		// Options

		public bool ZeitenAenderbar
		{
			// Each option property is one fixed index in data.Flags. The indices follow property
			// order, not the NORDELIX3 bit order, so the bit masks in ConvertFrom_NORDELIX3 and
			// ConvertTo_NORDELIX3 are the only link between the two.
			get { return data.Flags[0]; }
			set { data.Flags[0] = value; }
		}

		public bool Ueberspringenmodus
		{
			get { return data.Flags[1]; }
			set { data.Flags[1] = value; }
		}

		public bool MitVerlaengerung
		{
			get { return data.Flags[2]; }
			set { data.Flags[2] = value; }
		}

		public bool AngepasstesVerfahren
		{
			get { return data.Flags[3]; }
			set { data.Flags[3] = value; }
		}

		public bool LeitungGespuelt
		{
			get { return data.Flags[4]; }
			set { data.Flags[4] = value; }
		}

		public bool LeitungGemolcht
		{
			get { return data.Flags[5]; }
			set { data.Flags[5] = value; }
		}

		public bool MolchenNichtErforderlich
		{
			get { return data.Flags[6]; }
			set { data.Flags[6] = value; }
		}

		public bool MassnahmenGegenSonne
		{
			get { return data.Flags[7]; }
			set { data.Flags[7] = value; }
		}

		/// <summary>
		/// Index 8 is set by SuchePhasen when the relaxation phase lasted at least one hour before
		/// the first pressurisation. Rating bit Detail1 in KV tests is taken from it.
		/// </summary>
		public bool EntspannungUeber1h
		{
			get { return data.Flags[8]; }
			set { data.Flags[8] = value; }
		}

		public bool ZuegigerDruckaufbau
		{
			get { return data.Flags[9]; }
			set { data.Flags[9] = value; }
		}

		public bool HaltedauerEingehalten
		{
			get { return data.Flags[10]; }
			set { data.Flags[10] = value; }
		}

		public bool Pumpkriterium1
		{
			get { return data.Flags[11]; }
			set { data.Flags[11] = value; }
		}

		/// <summary>
		/// Pressure-drop verdict. WerteDruckabfallpruefungAus writes it, and cell 10026 sets it by
		/// hand. It sets the KV_Ok, BNV_Ok or NV_Ok bit of the preliminary rating.
		/// </summary>
		public bool Druckabfalltestergebnis
		{
			get { return data.Flags[12]; }
			set { data.Flags[12] = value; }
		}

		public bool GueltigeMindestdruckabfallvorgabe
		{
			get { return data.Flags[13]; }
			set { data.Flags[13] = value; }
		}

		public bool KvVerlaufkriterium
		{
			get { return data.Flags[14]; }
			set { data.Flags[14] = value; }
		}

		public bool KvSinkkriterium
		{
			get { return data.Flags[15]; }
			set { data.Flags[15] = value; }
		}

		/// <summary>
		/// Main-test verdict. WerteHauptpruefungAus writes it from the measured and allowed
		/// pressure change, and cell 10044 sets it by hand.
		/// </summary>
		public bool Hauptpruefungsergebnis
		{
			get { return data.Flags[16]; }
			set { data.Flags[16] = value; }
		}

		public bool NvPumpkriterium
		{
			get { return data.Flags[17]; }
			set { data.Flags[17] = value; }
		}

		public bool NvSinkkriterium
		{
			get { return data.Flags[18]; }
			set { data.Flags[18] = value; }
		}

		public bool RuhedauerEingehalten
		{
			get { return data.Flags[19]; }
			set { data.Flags[19] = value; }
		}

		public bool VorpruefungsdauerEingehalten
		{
			get { return data.Flags[20]; }
			set { data.Flags[20] = value; }
		}

		// Zeitmarken

		public DateTime Entspannungsphase
		{
			// Time marks are indexed by Phasenindex. The DateTime view reads and writes the mark's
			// time only; the Enabled and Available state is handled by SuchePhasen and
			// AktualisiereZeitmarkenverfuegbarkeit.
			get { return data.Zeitmarken[Phasenindex.Entspannung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Entspannung].DateTime = value; }
		}

		public DateTime Druckaufbau
		{
			get { return data.Zeitmarken[Phasenindex.Druckaufbau].DateTime; }
			set { data.Zeitmarken[Phasenindex.Druckaufbau].DateTime = value; }
		}

		public DateTime Saettigungsphase
		{
			get { return data.Zeitmarken[Phasenindex.Saettigung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Saettigung].DateTime = value; }
		}

		/// <summary>
		/// Reads and writes the same Saettigung slot as Saettigungsphase, so a write through either
		/// property changes both.
		/// </summary>
		public DateTime ErsteHaltephase
		{
			get { return data.Zeitmarken[Phasenindex.Saettigung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Saettigung].DateTime = value; }
		}

		public DateTime Ruhephase
		{
			get { return data.Zeitmarken[Phasenindex.Ruhephase].DateTime; }
			set { data.Zeitmarken[Phasenindex.Ruhephase].DateTime = value; }
		}

		public DateTime Druckabfalltestbeginn
		{
			get { return data.Zeitmarken[Phasenindex.Druckabfall].DateTime; }
			set { data.Zeitmarken[Phasenindex.Druckabfall].DateTime = value; }
		}

		/// <summary>
		/// For KV tests this mark is overwritten with Hauptpruefungsbeginn by
		/// AktualisierePruefungsvorgaben, AktualisiereDruckabfallpruefung and cell 10033. For other
		/// kinds SuchePhasen takes it from the second pressurisation or saturation.
		/// </summary>
		public DateTime Druckabfalltestende
		{
			get { return data.Zeitmarken[Phasenindex.Druckabfallende].DateTime; }
			set { data.Zeitmarken[Phasenindex.Druckabfallende].DateTime = value; }
		}

		public DateTime ZweiteHaltephase
		{
			get { return data.Zeitmarken[Phasenindex.Saettigung2].DateTime; }
			set { data.Zeitmarken[Phasenindex.Saettigung2].DateTime = value; }
		}

		public DateTime Druckabsenkung
		{
			get { return data.Zeitmarken[Phasenindex.Druckabsenkung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Druckabsenkung].DateTime = value; }
		}

		public DateTime Hauptpruefungsbeginn
		{
			get { return data.Zeitmarken[Phasenindex.Hauptpruefung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Hauptpruefung].DateTime = value; }
		}

		public DateTime Verlaengerung
		{
			get { return data.Zeitmarken[Phasenindex.Verlaengerung].DateTime; }
			set { data.Zeitmarken[Phasenindex.Verlaengerung].DateTime = value; }
		}

		/// <summary>
		/// The main-test end is kept in the Druckablass slot. SuchePhasen fills it from a
		/// Druckablass phase or from the planned duration.
		/// </summary>
		public DateTime Hauptpruefungsende
		{
			get { return data.Zeitmarken[Phasenindex.Druckablass].DateTime; }
			set { data.Zeitmarken[Phasenindex.Druckablass].DateTime = value; }
		}

		// Werte

		public int Entspannungsdauer
		{
			// Durations are stored in seconds. RLBK4 converts them with LongwordToSeconds and
			// SecondsToLongword, and cells 4003 to 4008 show them as hh:mm:ss.
			get { return data.Pruefungen[_iEP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iEP].Vorgabe.Dauer = value; }
		}

		public int Aufbringdauer
		{
			get { return data.Pruefungen[_iDA].Vorgabe.Dauer; }
			set { data.Pruefungen[_iDA].Vorgabe.Dauer = value; }
		}

		public int Haltedauer
		{
			get { return data.Pruefungen[_iSP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iSP].Vorgabe.Dauer = value; }
		}

		/// <summary>
		/// Row 0 of the rest-phase test holds KV pressures: Beginn at Ruhephase and Ende at
		/// Druckabfalltestbeginn, both filled by AktualisiereRuhedruckwerte.
		/// </summary>
		public double Ruhestartdruck
		{
			get { return data.Pruefungen[_iRP].Wert[0].Beginn; }
			set { data.Pruefungen[_iRP].Wert[0].Beginn = value; }
		}

		public double Ruheenddruck
		{
			get { return data.Pruefungen[_iRP].Wert[0].Ende; }
			set { data.Pruefungen[_iRP].Wert[0].Ende = value; }
		}

		public double Ruhedruckaenderung
		{
			get { return data.Pruefungen[_iRP].Wert[0].Aenderung; }
			set { data.Pruefungen[_iRP].Wert[0].Aenderung = value; }
		}

		/// <summary>
		/// The allowed field of the rest row doubles as the P_ab parameter (cell 2006). Every
		/// converter stores it, and AktualisiereRuhedruckabsenkung derives it from the test
		/// material for KV.
		/// </summary>
		public double Ruhedruckabsenkung
		{
			get { return data.Pruefungen[_iRP].Wert[0].Zulaessig; }
			set { data.Pruefungen[_iRP].Wert[0].Zulaessig = value; }
		}

		/// <summary>
		/// Set to 3600 seconds by WerteRuhephaseAus for KV before the rest phase is measured
		/// against it.
		/// </summary>
		public int Ruhedauer
		{
			get { return data.Pruefungen[_iRP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iRP].Vorgabe.Dauer = value; }
		}

		/// <summary>
		/// BNV minimum pressure drop. AktualisiereMindestdruckabfallBNV writes it, and NORDELIX3
		/// stores it as allowed change slot 1.
		/// </summary>
		public double Mindestdruckabfall
		{
			get { return data.Pruefungen[_iDAP].Wert[0].Zulaessig; }
			set { data.Pruefungen[_iDAP].Wert[0].Zulaessig = value; }
		}

		public double Druckabfallstartdruck
		{
			get { return data.Pruefungen[_iDAP].Wert[0].Beginn; }
			set { data.Pruefungen[_iDAP].Wert[0].Beginn = value; }
		}

		public double Druckabfallenddruck
		{
			get { return data.Pruefungen[_iDAP].Wert[0].Ende; }
			set { data.Pruefungen[_iDAP].Wert[0].Ende = value; }
		}

		/// <summary>
		/// Pressure difference over the drop test, built by AktualisiereDruckabfallwerte from the
		/// start pressure and, in KV tests, the lowest pressure instead of the end pressure.
		/// </summary>
		public double GemesseneDruckabfallaenderung
		{
			get { return data.Pruefungen[_iDAP].Wert[0].Aenderung; }
			set { data.Pruefungen[_iDAP].Wert[0].Aenderung = value; }
		}

		/// <summary>
		/// Drained amount in millilitres (cell 10027 shows the unit "ml").
		/// AktualisiereGemesseneAblassmenge converts counter readings into ml before storing.
		/// </summary>
		public double GemesseneAblassmenge
		{
			get { return data.Pruefungen[_iDAP].Wert[1].Aenderung; }
			set { data.Pruefungen[_iDAP].Wert[1].Aenderung = value; }
		}

		/// <summary>
		/// Allowed or required drain amount in ml. AktualisiereZulaessigeAblassmenge chooses the
		/// KV, BNV or NV formula.
		/// </summary>
		public double ZulaessigeAblassmenge
		{
			get { return data.Pruefungen[_iDAP].Wert[1].Zulaessig; }
			set { data.Pruefungen[_iDAP].Wert[1].Zulaessig = value; }
		}

		/// <summary>
		/// Water amounts between 1 and 2 bar and between 2 and 3 bar, used only for Vorschrift 404.
		/// AktualisiereWassermengen fills them and AktualisiereLuftanteil sums them.
		/// </summary>
		public double Wassermenge1
		{
			get { return data.Pruefungen[_iDAP].Wert[2].Beginn; }
			set { data.Pruefungen[_iDAP].Wert[2].Beginn = value; }
		}

		public double Wassermenge2
		{
			get { return data.Pruefungen[_iDAP].Wert[2].Ende; }
			set { data.Pruefungen[_iDAP].Wert[2].Ende = value; }
		}

		/// <summary>
		/// Shares the Aenderung field of row 2 with nothing else. GemesseneAblassmenge sits in row
		/// 1, while the NORDELIX3 record keeps both in one slot.
		/// </summary>
		public double Luftanteil
		{
			get { return data.Pruefungen[_iDAP].Wert[2].Aenderung; }
			set { data.Pruefungen[_iDAP].Wert[2].Aenderung = value; }
		}

		/// <summary>
		/// Holds the Bewertungen flags of the preliminary test. NORDELIX3 splits it into two bytes:
		/// Vorbewertung in bits 0 to 7 and Detailbewertung in bits 8 to 15.
		/// </summary>
		public int VP_Bewertung
		{
			get { return data.Pruefungen[_iDAP].Bewertung; }
			set { data.Pruefungen[_iDAP].Bewertung = value; }
		}

		/// <summary>
		/// Shares the Vorgabe.Dauer of the drop-test row. Cell 4007 edits it, with a title that
		/// reads Druckabsenkung for KV and Druckabfallpruefung otherwise.
		/// </summary>
		public int Absenkdauer
		{
			get { return data.Pruefungen[_iDAP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iDAP].Vorgabe.Dauer = value; }
		}

		/// <summary>
		/// Alias for HP_Pruefdruck, so the test pressure that every format stores as STP is the
		/// preset pressure of the main-test row.
		/// </summary>
		public double STP
		{
			get { return HP_Pruefdruck; }
			set { HP_Pruefdruck = value; }
		}

		public double HP_Pruefdruck
		{
			get { return data.Pruefungen[_iHP].Vorgabe.Druck; }
			set { data.Pruefungen[_iHP].Vorgabe.Druck = value; }
		}

		public int HP_Pruefzeit
		{
			get { return data.Pruefungen[_iHP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iHP].Vorgabe.Dauer = value; }
		}

		public double Hauptstartdruck
		{
			get { return data.Pruefungen[_iHP].Wert[0].Beginn; }
			set { data.Pruefungen[_iHP].Wert[0].Beginn = value; }
		}

		public double Hauptenddruck
		{
			get { return data.Pruefungen[_iHP].Wert[0].Ende; }
			set { data.Pruefungen[_iHP].Wert[0].Ende = value; }
		}

		public double GemesseneHauptdruckaenderung
		{
			get { return data.Pruefungen[_iHP].Wert[0].Aenderung; }
			set { data.Pruefungen[_iHP].Wert[0].Aenderung = value; }
		}

		public double ZulaessigeHauptdruckaenderung
		{
			get { return data.Pruefungen[_iHP].Wert[0].Zulaessig; }
			set { data.Pruefungen[_iHP].Wert[0].Zulaessig = value; }
		}

		public int HP_Bewertung
		{
			get { return data.Pruefungen[_iHP].Bewertung; }
			set { data.Pruefungen[_iHP].Bewertung = value; }
		}

		/// <summary>
		/// Written by WerteVorpruefungsphaseAus from Vorpruefungsdauervorgabe before the
		/// preliminary phase is compared against it.
		/// </summary>
		public int Vorpruefungsdauer
		{
			get { return data.Pruefungen[_iVP].Vorgabe.Dauer; }
			set { data.Pruefungen[_iVP].Vorgabe.Dauer = value; }
		}

		/// <summary>
		/// Extra values share data.Zusatzwert by fixed index: 0 MDP, 1 Ablassdruck, 2
		/// Hauptdruckmaximum, 3 Druckabfalltestminimum.
		/// </summary>
		public double MDP
		{
			get { return data.Zusatzwert[0]; }
			set { data.Zusatzwert[0] = value; }
		}

		/// <summary>
		/// Pressure at the last sample of the drop test where the drained amount was still within
		/// the allowed amount (see AktualisiereAblassdruck). For Vorschrift 404 it replaces the
		/// drop-test end pressure.
		/// </summary>
		public double Ablassdruck
		{
			get { return data.Zusatzwert[1]; }
			set { data.Zusatzwert[1] = value; }
		}

		/// <summary>
		/// Highest pressure during the main test. It replaces Hauptstartdruck as the reference for
		/// the measured change when BenutzeHauptdruckmaximum is true.
		/// </summary>
		public double Hauptdruckmaximum
		{
			get { return data.Zusatzwert[2]; }
			set { data.Zusatzwert[2] = value; }
		}

		/// <summary>
		/// Lowest pressure during the drop test, which KV uses instead of the end pressure.
		/// </summary>
		public double Druckabfalltestminimum
		{
			get { return data.Zusatzwert[3]; }
			set { data.Zusatzwert[3] = value; }
		}

		/// <summary>
		/// Maps the format's procedure number 0..5 to the Vorschrift numbers 401..406, for example
		/// 3 to 404. Any other value falls back to 401.
		/// </summary>
		private static int VerfahrenZuVorschrift(int verfahren)
		{
			switch (verfahren)
			{
				case 0 : return 401;
				case 1 : return 402;
				case 3 : return 404;
				case 2 : return 403;
				case 4 : return 405;
				case 5 : return 406;
			}
			// An unknown procedure number is read as 401, which makes the test KV.
			return 401;
		}

		/// <summary>
		/// Inverse of VerfahrenZuVorschrift. A round trip 402 to 1 to 402 keeps the value, while an
		/// unknown Vorschrift such as 999 is written as 0 and reads back as 401.
		/// </summary>
		private static SByte VorschriftZuVerfahren(int vorschrift)
		{
			switch (vorschrift)
			{
				case 401 : return 0;
				case 402 : return 1;
				case 404 : return 3;
				case 403 : return 2;
				case 405 : return 4;
				case 406 : return 5;
			}
			// The result is an SByte; RLBK4 and NORDELIX3 cast it to Byte before storing.
			return 0;
		}

		#endregion Primäre Informationen

		#region Sekundäre Informationen

		// Prüfart

		/// <summary>
		/// Prüfart in der abgelegten Prüfvorschrift
		/// </summary>
		public Pruefart Pruefart
		{
			// Derived from data.Vorschrift on every read: 402 and 404 give BNV, 401 gives KV, and
			// every other number, including 403, 405 and 406, gives NV. Callers must set
			// Vorschrift first, as the converters do before writing data.Pruefart.
			get
			{
				switch (data.Vorschrift)
				{
					case 402:
					case 404: return Pruefart.BNV;
					case 401: return Pruefart.KV;
					default : return Pruefart.NV;
				}
			}
		}

		/// <summary>
		/// The water-amount sensor and the air-content evaluation exist only for Vorschrift 404.
		/// </summary>
		private bool MitWassersensor { get { return Pruefvorschrift == 404; } }

		/// <summary>
		/// Only 401 and 406 allow an extension of the main test. SuchePhasen and cell 10035 check
		/// this.
		/// </summary>
		private bool VerlaengerungMoeglich { get { return (Pruefvorschrift == 406) || (Pruefvorschrift == 401); } }

		/// <summary>
		/// True only for Vorschrift 402 when some considered section has a positive inner diameter
		/// of at most 200 and material index 10 or 11. Vorschrift 404 never qualifies, even though
		/// it is also BNV.
		/// </summary>
		public bool IstBNV_DN200
		{
			get
			{
				// Für BNV und DN <= 200 gelten ggf. besondere Bedingungen
				if (Pruefvorschrift == 402)
				{
					for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
					{
						Section Section = (Section)Abschnitte[i];
						// Sections without a positive inner diameter are skipped, so an empty
						// section slot cannot make the test count as DN 200.
						if (Section.Beruecksichtigen && NORDELIX.Sys.Core.IsPositiveFloat(Section.Innendurchmesser, true))
						{
							// Compares the raw material index, not a material object, so only
							// sections whose Materialindex equals 10 or 11 pass.
							if ((Section.Materialindex == 10) || (Section.Materialindex == 11))
							{
								if (Section.Innendurchmesser.CompareTo(200.0) <= 0)
								{
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}

		#endregion Sekundäre Informationen

		#region W400V1: W400-Protokoll mit Sensoren

		/// <summary>
		/// Reads a W400V1 record. The record carries parameters, one shared geometry for four
		/// section lengths, and texts, but no sensors, times or results.
		/// </summary>
		public override void ConvertFrom_W400V1(NORDELIX.DL.Specialization.W400V1 spec)
		{
			Init(NORDELIX.DORREVAN.Base.Variation.W400V1);

			// TestType is set before Vorschrift and Pruefart so that later steps see a W400
			// record.
			data.Typ = TestType.W400;

			//Parameters

			data.Vorschrift = VerfahrenZuVorschrift(spec.Verfahren);
			// Pruefart is derived from the Vorschrift written on the previous line, so this order
			// must stay.
			data.Pruefart = (int)this.Pruefart;

			// Pressures are stored as longwords and converted to doubles with
			// Core.LongwordToDouble.
			STP = Core.LongwordToDouble(spec.STP);
			MDP = Core.LongwordToDouble(spec.MDP);
			Ruhedruckabsenkung = Core.LongwordToDouble(spec.P_ab);

			// The options are reset after the pressures because W400V1 has no option bits of its
			// own.
			ResetOptionen();

			Ueberspringenmodus = true;

			// Abschnitte

			Double S = Core.LongwordToDouble(spec.S);
			// The E_Modul field is passed to Section.ConvertFrom as it stands. ConvertTo_W400V1
			// writes the section's material index into this same field.
			Double E_Modul = Core.LongwordToDouble(spec.E_Modul);
			// For procedure 2 (Vorschrift 403) the diameter comes from OD_ID, otherwise from DN.
			Double Durchmesser = (spec.Verfahren == 2
				? Core.LongwordToDouble(spec.OD_ID)
				: Core.LongwordToDouble(spec.DN)
			);

			// One section object is reused for all four slots. Each pass reconverts it with the
			// slot's own length and copies its Data into data.Abschnittdaten[i].
			Section Section = new Section(new NORDELIX.DORREVAN.Pipe.Data());
			for (int i = 0; i < 4; i++) {
				// Wall thickness, modulus and diameter are the same for all four sections; only
				// the length differs per slot.
				Section.ConvertFrom(Core.LongwordToDouble(spec.GetLaenge(i)), Durchmesser, S, E_Modul);
				data.Abschnittdaten[i].CopyFrom(Section.Data);
			}

			// Text

			List<string> TT = NORDELIX.Sys.Text.ByteArrayToStrings(spec.Text, 10);
			// Ten strings are read. Index 1 is where ConvertTo_W400V1 writes the date, and it is
			// not read back here.
			data.Texte.Werkstoff = TT[0];
			data.Texte.Auftraggeber = TT[2];
			data.Texte.Adresse1 = TT[3];
			data.Texte.Adresse2 = TT[4];
			data.Texte.Pruefobjekt = TT[5];
			data.Texte.Ort = TT[6];
			data.Texte.Abschnitt = TT[7];
			data.Texte.Geraet = TT[8];
			data.Texte.Haltungsnummer = TT[9];

			// Prüfungsdatenseite

			FillPages();
		}

		/// <summary>
		/// Writes a W400V1 record and returns the result of the text packing. Any exception in
		/// between makes it return false.
		/// </summary>
		public override bool ConvertTo_W400V1(NORDELIX.DL.Specialization.W400V1 spec)
		{
			try
			{
				// Headersache
				spec.Variante = NORDELIX.DL.Specialization.Variation.W400V1;
				spec.SubTyp = 1;

				// Stammsache
				spec.Verfahren = VorschriftZuVerfahren(data.Vorschrift);
				// Same longword encoding as the read path, so values round-trip through
				// Core.DoubleToLongword and LongwordToDouble.
				spec.STP = Core.DoubleToLongword(STP);
				spec.MDP = Core.DoubleToLongword(MDP);
				spec.P_ab = Core.DoubleToLongword(Ruhedruckabsenkung);

				// Abschnitt

				Section Section = new Section(data.Abschnittdaten[0]);
				// The shared geometry is taken from section 0 only. Sections 1 to 3 contribute
				// just their lengths.
				spec.S = Core.DoubleToLongword(Section.Wanddicke);
				spec.E_Modul = Core.DoubleToLongword((double)Section.Materialindex);
				spec.DN = Core.DoubleToLongword(Section.Innendurchmesser);
				// For procedure 2 the OD_ID field carries the inner diameter and otherwise the
				// outer diameter. DN always carries the inner diameter, mirroring the choice in
				// ConvertFrom_W400V1.
				spec.OD_ID = (spec.Verfahren == 2
					? Core.DoubleToLongword(Section.Innendurchmesser)
					: Core.DoubleToLongword(Section.Aussendurchmesser)
				);

				// A fresh Section wraps each Abschnittdaten slot so that its length can be read.
				for (int i = 0; i < 4; i++)
				{
					Section = new Section(data.Abschnittdaten[i]);
					spec.SetLaenge(i, Core.DoubleToLongword(Section.Laenge));
				}

				// Text

				List<string> SS = new List<string>(10);
				// String order must match the indices that ConvertFrom_W400V1 reads, with the date
				// in position 1.
				SS.Add(data.Texte.Werkstoff);
				// The "d" format uses the current culture's short date pattern.
				SS.Add(data.Datum.ToString("d"));
				SS.Add(data.Texte.Auftraggeber);
				SS.Add(data.Texte.Adresse1);
				SS.Add(data.Texte.Adresse2);
				SS.Add(data.Texte.Pruefobjekt);
				SS.Add(data.Texte.Ort);
				SS.Add(data.Texte.Abschnitt);
				SS.Add(data.Texte.Geraet);
				SS.Add(data.Texte.Haltungsnummer);
				// The text block is a fixed 192 bytes. StringsToByteArray packs the ten strings
				// into it, and its result becomes the return value.
				Byte[] Text = new Byte[192];

				Boolean Ok = Sys.Text.StringsToByteArray(SS, Text);
				spec.Text = Text;

				return Ok;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Builds the parameter pages for a W400V1 record: general data, test pressures (STP and
		/// MDP), and the sections page with diameter and material cells.
		/// </summary>
		protected override void AddPagesW400V1()
		{
			ParamPage ParamPage;

			// Seite 1

			ParamPage = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

			// Cell IDs in the 1000 range belong to the general page. Cases not handled in
			// ParamFunc go to base.ParamFunc.
			AddToPage(ParamPage, 1001);
			AddToPage(ParamPage, 1005);
			AddToPage(ParamPage, 1002);
			AddToPage(ParamPage, 1009);
			AddToPage(ParamPage, 1007);
			AddToPage(ParamPage, 1008);
			AddToPage(ParamPage, 1010);
			AddToPage(ParamPage, 1011);
			AddToPage(ParamPage, 1012);

			// Seite 2

			ParamPage = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

			// W400V1 shows STP and MDP but no P_ab cell, unlike RLBK2 and RLBK4 for KV.
			AddToPage(ParamPage, 2004); // STP
			AddToPage(ParamPage, 2005); // MDP

			// Seite 3

			ParamPage = AddSectionsPage();

			AddToPage(ParamPage, 3011); // W400V1_DN
			AddToPage(ParamPage, 3012); // W400V1_Werkstoff
		}

		#endregion W400V1: W400-Protokoll mit Sensoren

		#region RLBK2: W400-Protokoll für DORREVAN-K2 und N7

		/// <summary>
		/// Reads an RLBK2 record. Devices of class N7 get variant RLBK2V3, all others RLBK2.
		/// </summary>
		public override void ConvertFrom_RLBK2(NORDELIX.DL.Specialization.RLBK2 spec)
		{
			// The variant chosen here also decides which AddPages method FillPages uses through
			// the base class.
			Init((spec.DevClass==NORDELIX.DL.DeviceClass.N7)
				? NORDELIX.DORREVAN.Base.Variation.RLBK2V3
				: NORDELIX.DORREVAN.Base.Variation.RLBK2
			);

			// TestType before Vorschrift, Vorschrift before Pruefart, for the same reasons as in
			// ConvertFrom_W400V1.
			data.Typ = TestType.W400;

			//Parameters

			data.Vorschrift = VerfahrenZuVorschrift(spec.W400_Verfahren);
			// Pruefart depends on the Vorschrift written just before.
			data.Pruefart = (int)this.Pruefart;

			STP = Core.LongwordToDouble(spec.W400_STP);
			MDP = Core.LongwordToDouble(spec.W400_MDP);
			Ruhedruckabsenkung = Core.LongwordToDouble(spec.W400_P_ab);

			ResetOptionen();

			Ueberspringenmodus = true;

			// Abschnitte

			for (int i = 0; i < 4; i++)
			{
				// Unlike W400V1, RLBK2 stores a full section per slot, converted by
				// Section.ConvertFrom(SectionRLBK2_W400).
				SectionRLBK2_W400 Section = spec.GetW400_Abschnitt(i);

				// Each section is built over fresh Pipe.Data and then copied into the slot, so
				// nothing from the previous content of the slot survives.
				NORDELIX.DORREVAN.W400.Section DORREVAN = new NORDELIX.DORREVAN.W400.Section(new NORDELIX.DORREVAN.Pipe.Data());
				DORREVAN.ConvertFrom(Section);
				data.Abschnittdaten[i].CopyFrom(DORREVAN.Data);
			}

			// Text

			List<string> TT = NORDELIX.Sys.Text.ByteArrayToStrings(spec.W400_Text, 9);

			// Nine strings are read; the date comes first here, where W400V1 puts the material
			// first.
			DateTime Datum;
			// TryParse uses the current culture, matching the "d" format used on write. A text
			// that does not parse gives S104.BaseDateTime.
			data.Datum = DateTime.TryParse(TT[0], out Datum) ? Datum : NORDELIX.DL.S104.BaseDateTime;
			data.Texte.Auftraggeber = TT[1];
			data.Texte.Adresse1 = TT[2];
			data.Texte.Adresse2 = TT[3];
			data.Texte.Pruefobjekt = TT[4];
			data.Texte.Ort = TT[5];
			data.Texte.Abschnitt = TT[6];
			data.Texte.Geraet = TT[7];
			data.Texte.Haltungsnummer = TT[8];

			// Prüfungsdatenseite

			FillPages();
		}

		/// <summary>
		/// Writes an RLBK2 record and returns the text packing result. Any exception gives false.
		/// </summary>
		public override Boolean ConvertTo_RLBK2(NORDELIX.DL.Specialization.RLBK2 spec)
		{
			try
			{
				// Headersache
				spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK2;
				// The header names Variation.RLBK2 whichever of the two RLBK2 variants the record
				// was read as.
				spec.SubTyp = NORDELIX.DL.Specialization.TestTypeRLBK2.W400;

				// Stammsache
				spec.W400_Verfahren = VorschriftZuVerfahren(data.Vorschrift);
				// Pressures use the same longword encoding as the read path.
				spec.W400_STP = Core.DoubleToLongword(STP);
				spec.W400_MDP = Core.DoubleToLongword(MDP);
				spec.W400_P_ab = Core.DoubleToLongword(Ruhedruckabsenkung);

				for (int i = 0; i < 4; i++)
				{
					// Each slot is converted into a new SectionRLBK2_W400 and stored with
					// SetW400_Abschnitt.
					NORDELIX.DORREVAN.W400.Section DORREVAN = new NORDELIX.DORREVAN.W400.Section(data.Abschnittdaten[i]);
					SectionRLBK2_W400 Section = new SectionRLBK2_W400();
					DORREVAN.ConvertTo(Section);
					spec.SetW400_Abschnitt(i, Section);
				}

				// Text

				List<string> SS = new List<string>(9);
				// The string order must match ConvertFrom_RLBK2, with the date first.
				SS.Add(data.Datum.ToString("d"));
				SS.Add(data.Texte.Auftraggeber);
				SS.Add(data.Texte.Adresse1);
				SS.Add(data.Texte.Adresse2);
				SS.Add(data.Texte.Pruefobjekt);
				SS.Add(data.Texte.Ort);
				SS.Add(data.Texte.Abschnitt);
				SS.Add(data.Texte.Geraet);
				SS.Add(data.Texte.Haltungsnummer);

				// RLBK2 texts fit into 176 bytes, 16 fewer than W400V1, because the material
				// string is not stored.
				Byte[] Bytes = new Byte[176];
				Boolean Ok = NORDELIX.Sys.Text.StringsToByteArray(SS, Bytes);
				spec.W400_Text = Bytes;

				return Ok;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Same pages as W400V1, plus the P_ab cell for KV tests.
		/// </summary>
		protected override void AddPagesRLBK2()
		{
			ParamPage ParamPage;

			// Seite 1

			ParamPage = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

			AddToPage(ParamPage, 1001);
			AddToPage(ParamPage, 1005);
			AddToPage(ParamPage, 1002);
			AddToPage(ParamPage, 1009);
			AddToPage(ParamPage, 1007);
			AddToPage(ParamPage, 1008);
			AddToPage(ParamPage, 1010);
			AddToPage(ParamPage, 1011);
			AddToPage(ParamPage, 1012);

			// Seite 2

			ParamPage = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

			AddToPage(ParamPage, 2004); // STP
			AddToPage(ParamPage, 2005); // MDP
			// P_ab matters only to the KV rest phase, so the cell appears only when Pruefart is
			// KV.
			if (Pruefart == Pruefart.KV) { AddToPage(ParamPage, 2006); } // P_ab

			// Seite 3

			ParamPage = AddSectionsPage();

			AddToPage(ParamPage, 3011); // W400V1_DN
			AddToPage(ParamPage, 3012); // W400V1_Werkstoff
		}

		#endregion RLBK2: W400-Protokoll für DORREVAN-K2 und N7

		#region RLBK4: W400-Protokoll mit XML

		/// <summary>
		/// Reads an RLBK4 record. It carries sensors, option bits, programmed phase durations and
		/// full sections, but no measured results.
		/// </summary>
		public override void ConvertFrom_RLBK4(NORDELIX.DL.Specialization.RLBK4 spec)
		{
			// A single variant; AktualisiereZeitvorgaben checks for it before applying preset
			// durations.
			Init(NORDELIX.DORREVAN.Base.Variation.RLBK4);

			data.Typ = TestType.W400;

			// Parameters

			data.Vorschrift = VerfahrenZuVorschrift(spec.Verfahren);
			// Pruefart is derived from the Vorschrift set just before.
			data.Pruefart = (int)this.Pruefart;

			STP = Core.LongwordToDouble(spec.Pruefdruck);
			MDP = Core.LongwordToDouble(spec.Zusatzwert);
			Ruhedruckabsenkung = Core.LongwordToDouble(spec.ZulAenderung);

			ResetOptionen();

			// Option 8 means the durations are user-defined. Option 16 is stored inverted: when it
			// is set, the skip mode is off.
			ZeitenAenderbar = spec.GetOption(8);
			// ConvertTo_RLBK4 writes !Ueberspringenmodus back to option 16, so the two stay
			// symmetric.
			Ueberspringenmodus = !spec.GetOption(16);

			// Sensoren

			Drucksensor = spec.Sensor1;
			// Sensor numbers are copied as they stand, with no check against the device's sensor
			// list.
			Mengensensor = spec.Sensor2;
			Wassersensor = spec.Sensor3;

			// Durations come in as longwords and are stored in seconds. Zeit1 to Zeit5 map to
			// relaxation, pressurisation, hold, rest and lowering, and Pruefzeit maps to the main
			// test.
			Entspannungsdauer = Core.LongwordToSeconds(spec.W400_Zeit1);
			Aufbringdauer = Core.LongwordToSeconds(spec.W400_Zeit2);
			Haltedauer = Core.LongwordToSeconds(spec.W400_Zeit3);
			Ruhedauer = Core.LongwordToSeconds(spec.W400_Zeit4);
			Absenkdauer = Core.LongwordToSeconds(spec.W400_Zeit5);
			HP_Pruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);

			// Abschnitte

			for (int i = 0; i < 4; i++) {
				// Here the Section wraps the slot's own Data, so CopyFrom writes the converted
				// values back into the same slot.
				NORDELIX.DORREVAN.W400.Section Section = new NORDELIX.DORREVAN.W400.Section(data.Abschnittdaten[i]);
				Section.ConvertFrom(spec.GetAbschnitt(i));
				data.Abschnittdaten[i].CopyFrom(Section.Data);
			}

			// Text

			ConvertFrom_RLBK4_Texts(spec);

			// Prüfungsdatenseite

			FillPages();
		}

		/// <summary>
		/// Writes an RLBK4 record. spec.Reset clears it first, so fields not set below keep their
		/// reset values. Returns the text conversion result, or false on any exception.
		/// </summary>
		public override bool ConvertTo_RLBK4(NORDELIX.DL.Specialization.RLBK4 spec)
		{
			try {
				// Without this reset, option bits from an earlier use of spec would stay set,
				// because SetOption writes single bits.
				spec.Reset ();

				spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK4;
				spec.Typ = NORDELIX.DL.Specialization.TestTypeRLBK4.W400;

				// The procedure comes from Pruefvorschrift, not data.Vorschrift.
				spec.Verfahren = (Byte)VorschriftZuVerfahren(Pruefvorschrift);
				spec.Pruefart = (Byte)Pruefart;

				spec.Sensor1 = Drucksensor;
				spec.Sensor2 = Mengensensor;
				spec.Sensor3 = Wassersensor;

				spec.Pruefdruck = Core.DoubleToLongword(STP);
				spec.Zusatzwert = Core.DoubleToLongword(MDP);
				spec.ZulAenderung = Core.DoubleToLongword(Ruhedruckabsenkung);

				spec.SetOption(8, ZeitenAenderbar);
				spec.SetOption(16, !Ueberspringenmodus);

				spec.W400_Zeit1 = Core.SecondsToLongword(Entspannungsdauer);
				spec.W400_Zeit2 = Core.SecondsToLongword(Aufbringdauer);
				spec.W400_Zeit3 = Core.SecondsToLongword(Haltedauer);
				spec.W400_Zeit4 = Core.SecondsToLongword(Ruhedauer);
				spec.W400_Zeit5 = Core.SecondsToLongword(Absenkdauer);
				spec.Pruefzeit = Core.SecondsToLongword(HP_Pruefzeit);

				// RLBK4 always receives all four section slots, whether or not they are
				// considered.
				spec.Anzahl = 4;

				// Total volume is summed over considered sections only, and a negative volume
				// counts as zero. For example, considered volumes 1.2 and -0.5 plus an
				// unconsidered 0.8 give 1.2.
				double GV = 0.0;
				for (Int32 Index = 0; Index < 4; Index++) {
					SectionRLBK4 Section = spec.GetAbschnitt(Index);
					NORDELIX.DORREVAN.W400.Section DORREVAN = new NORDELIX.DORREVAN.W400.Section(data.Abschnittdaten[Index]);
					DORREVAN.ConvertTo(Section);
					spec.SetAbschnitt(Index, Section);

					// Unconsidered sections are still written with SetAbschnitt above; they only
					// stay out of the volume total.
					if (DORREVAN.Beruecksichtigen)
					{
						GV += Math.Max(0.0, DORREVAN.Volumen);
					}
				}

				// The total is stored next to the sections so that it matches them.
				spec.Gesamtvolumen = Core.DoubleToLongword(GV);

				// Texts are written last. Their result decides the return value even though
				// everything else has already been written.
				return ConvertTo_RLBK4_Texts(TexteFuerRLBK4, spec);
			}
			catch { }
			return false;
		}

		/// <summary>
		/// RLBK4 pages add sensors, more general cells and a durations page whose cells depend on
		/// Pruefart.
		/// </summary>
		protected override void AddPagesRLBK4()
		{
			ParamPage ParamPage;

			// Seite 1

			ParamPage = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

			AddToPage(ParamPage, 1005);
			AddToPage(ParamPage, 1002);
			AddToPage(ParamPage, 1004);
			AddToPage(ParamPage, 1003);
			AddToPage(ParamPage, 1006);
			AddToPage(ParamPage, 1009);
			AddToPage(ParamPage, 1007);
			AddToPage(ParamPage, 1008);
			AddToPage(ParamPage, 1010);
			AddToPage(ParamPage, 1011);
			AddToPage(ParamPage, 1012);
			AddToPage(ParamPage, 1013);

			// Seite 2

			ParamPage = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

			AddToPage(ParamPage, 2001); // Drucksensor
			// The water-amount sensor cell appears only for Vorschrift 404, and ErmittleHinweise
			// checks its unit only when the cell is on a page.
			if (MitWassersensor) { AddToPage(ParamPage, 2002); } // Wassersensor
			AddToPage(ParamPage, 2003); // Mengensensor
			AddToPage(ParamPage, 2004); // STP
			AddToPage(ParamPage, 2005); // MDP
			// P_ab is shown only for KV.
			if (Pruefart == Pruefart.KV) { AddToPage(ParamPage, 2006); } // P_ab

			// Seite 3

			ParamPage = AddSectionsPage();

			AddToPage(ParamPage, 3011); // W400V1_DN
			AddToPage(ParamPage, 3012); // W400V1_Werkstoff

			// Seite 4

			ParamPage = Pages.CreatePage(4000, Localization.Text(IDS.Dauer));

			// Cell 4001 switches between preset and user-defined durations; PageDetail shows which
			// one is active for page 4000.
			AddToPage(ParamPage, 4001); // Einstellungstyp

			// KV shows all six durations and the skip toggle. The other kinds have no relaxation
			// or rest phase and show four durations.
			if (Pruefart == Pruefart.KV)
			{
				AddToPage(ParamPage, 4002); // Ueberspringen
				AddToPage(ParamPage, 4003); // Entspannungsdauer
				AddToPage(ParamPage, 4004); // Aufbringdauer
				AddToPage(ParamPage, 4005); // Haltedauer
				AddToPage(ParamPage, 4006); // Ruhedauer
				AddToPage(ParamPage, 4007); // Absenkdauer
				AddToPage(ParamPage, 4008); // Hauptpruefung
			}
			else
			{
				// BNV and NV have no relaxation, rest or skip cells.
				AddToPage(ParamPage, 4004); // Aufbringdauer
				AddToPage(ParamPage, 4005); // Haltedauer
				AddToPage(ParamPage, 4007); // Absenkdauer
				AddToPage(ParamPage, 4008); // Hauptpruefungsdauer
			}
		}

		#endregion RLBK4: W400-Protokoll mit XML

		#region NORDELIX3: W400-Protokoll mit RecordID

		/// <summary>
		/// Loads the full evaluation record. Version 2 or later is kept as NORDELIX3 and older ones
		/// as NORDELIX2.
		/// </summary>
		public override void ConvertFrom_NORDELIX3(ProtocolData spec)
		{
			Init(spec.Version >= 2 ? NORDELIX.DORREVAN.Base.Variation.NORDELIX3 : NORDELIX.DORREVAN.Base.Variation.NORDELIX2);

			data.Typ = TestType.W400;

			// Parameters

			data.Vorschrift = VerfahrenZuVorschrift(spec.Verfahren);
			// Pruefart follows the Vorschrift set on the line before, and the common part below
			// may rely on data.Pruefart.
			data.Pruefart = (int)this.Pruefart;

			// The common fields are read before the options are reset, so the reset touches only
			// data.Flags.
			ConvertFrom_NORDELIX3_Common(spec);

			// Clears every flag first, so a bit missing from spec.Optionen leaves its option
			// false. Bits below 0x200 other than those tested here are not read.
			ResetOptionen();

			// Each option is one bit of spec.Optionen. The masks must match the ones
			// ConvertTo_NORDELIX3 writes.
			ZeitenAenderbar = (spec.Optionen & 0x00000200) != 0;
			MitVerlaengerung = (spec.Optionen & 0x00004000) != 0;
			AngepasstesVerfahren = (spec.Optionen & 0x00008000) != 0;
			LeitungGespuelt = (spec.Optionen & 0x00010000) != 0;
			LeitungGemolcht = (spec.Optionen & 0x00020000) != 0;
			MolchenNichtErforderlich = (spec.Optionen & 0x00040000) != 0;
			MassnahmenGegenSonne = (spec.Optionen & 0x00080000) != 0;
			EntspannungUeber1h = (spec.Optionen & 0x00100000) != 0;
			ZuegigerDruckaufbau = (spec.Optionen & 0x00200000) != 0;
			HaltedauerEingehalten = (spec.Optionen & 0x00400000) != 0;
			Pumpkriterium1 = (spec.Optionen & 0x00800000) != 0;
			KvVerlaufkriterium = (spec.Optionen & 0x01000000) != 0;
			KvSinkkriterium = (spec.Optionen & 0x02000000) != 0;
			Druckabfalltestergebnis = (spec.Optionen & 0x04000000) != 0;
			NvPumpkriterium = (spec.Optionen & 0x08000000) != 0;
			Hauptpruefungsergebnis = (spec.Optionen & 0x10000000) != 0;
			NvSinkkriterium = (spec.Optionen & 0x20000000) != 0;
			Ueberspringenmodus = (spec.Optionen & 0x40000000) != 0;
			VorpruefungsdauerEingehalten = (spec.Optionen & 0x80000000) != 0;

			// Sensoren

			Drucksensor = spec.Sensor1;
			Mengensensor = spec.Sensor2;
			Wassersensor = spec.Sensor3;

			// Reassembles the preliminary rating from two bytes: Detailbewertung goes to bits 8 to
			// 15 and Vorbewertung to bits 0 to 7. For example, 0x03 and 0x41 give 0x0341.
			VP_Bewertung = spec.Detailbewertung;
			VP_Bewertung <<= 8;
			VP_Bewertung += spec.Vorbewertung;

			// The main-test duration is taken in seconds, without the longword conversion RLBK4
			// uses.
			HP_Pruefzeit = spec.Hauptpruefzeit;
			HP_Bewertung = spec.Hauptbewertung;

			// Pressure slots 0 and 2 carry STP and MDP; slot 1 is not used by this class.
			STP = spec.GetPruefdruck(0);
			MDP = spec.GetPruefdruck(2);

			// Allowed-change slots 0, 1 and 3 carry the main-test change, the BNV minimum drop and
			// the allowed drain amount.
			ZulaessigeHauptdruckaenderung = spec.GetZulaessigeAenderung(0);
			Mindestdruckabfall = spec.GetZulaessigeAenderung(1);
			ZulaessigeAblassmenge = spec.GetZulaessigeAenderung(3);

			// Extra value 1 holds the hold duration in seconds as a double. ConvertTo_NORDELIX3
			// writes it with SetZusatzwert(1, Haltedauer).
			Hauptdruckmaximum = spec.GetZusatzwert(0);
			// An exception while reading or converting extra value 1 leaves Haltedauer as it was.
			try {
				Haltedauer = (Int32)Math.Round(spec.GetZusatzwert(1));
			}
			catch { }

			// Auswertung

			if (IstAuswertung) {

				// Measured values and phase times exist only in evaluation records. Slot 2 is the
				// drop test, 3 the water or drain amounts, 4 the main test and 6 the drain
				// pressure.
				Druckabfallstartdruck = spec.GetStartwert(2);
				Druckabfallenddruck = spec.GetEndwert(2);
				GemesseneDruckabfallaenderung = spec.GetDifferenzwert(2);

				Wassermenge1 = spec.GetStartwert(3);
				Wassermenge2 = spec.GetEndwert(3);
				Luftanteil = spec.GetDifferenzwert(3);
				GemesseneAblassmenge = spec.GetDifferenzwert(3);

				// Main-test start and end pressures come from slot 4.
				Hauptstartdruck = spec.GetStartwert(4);
				Hauptenddruck = spec.GetEndwert(4);
				GemesseneHauptdruckaenderung = spec.GetDifferenzwert(4);

				// Slot 6 carries the drain pressure as its end value.
				Ablassdruck = spec.GetEndwert(6);
				GemesseneHauptdruckaenderung = spec.GetDifferenzwert(6);

				// Phase slot numbers follow ConvertTo_NORDELIX3: 1 relaxation, 2 pressurisation, 3
				// hold, 4 rest or second hold, 5 drop test, 6 main test, 7 extension.
				Entspannungsphase = spec.GetPhasenbeginn(1);
				Druckaufbau = spec.GetPhasenbeginn(2);

				// Phase 3 begins with the hold, and its end is not read back.
				Saettigungsphase = spec.GetPhasenbeginn(3);
				Ruhephase = spec.GetPhasenbeginn(4);
				Druckabfalltestbeginn = spec.GetPhasenbeginn(5);
				Druckabfalltestende = spec.GetPhasenende(5);
				// Slot 4 carries either Ruhephase..Druckabfalltestbeginn or
				// ZweiteHaltephase..Druckabsenkung depending on Pruefart, so after reading,
				// Ruhephase and ZweiteHaltephase hold the same time.
				ZweiteHaltephase = spec.GetPhasenbeginn(4);
				Druckabsenkung = spec.GetPhasenende(4);

				// The main-test end comes from phase 6, and the extension start from phase 7.
				Hauptpruefungsbeginn = spec.GetPhasenbeginn(6);
				Hauptpruefungsende = spec.GetPhasenende(6);
				Verlaengerung = spec.GetPhasenbeginn(7);

				ConvertFrom_NORDELIX3_PhaseLines(spec);
			}

			// Abschnitte

			for (int i = 0; i < 8; i++)
			{
				// Eight section slots are read although AnzahlMaximalerAbschnitte is 4, so
				// data.Abschnittdaten must hold at least eight entries after Init.
				NORDELIX.DORREVAN.W400.Section Section = new NORDELIX.DORREVAN.W400.Section(data.Abschnittdaten[i]);
				Section.ConvertFrom(spec.GetAbschnitt(i));
				data.Abschnittdaten[i].CopyFrom(Section.Data);
			}

			// Prüfungsdatenseite

			FillPages();
		}

		/// <summary>
		/// Writes a full NORDELIX3 record. It returns true only when ConvertTo_NORDELIX3_Common
		/// succeeds and nothing throws; otherwise it returns false.
		/// </summary>
		public override Boolean ConvertTo_NORDELIX3(ProtocolData spec)
		{
			try {
				// Resetting first makes the |= option writes below start from a known word.
				spec.Reset ();

				// The format-specific fields are written only when the common part succeeded.
				if (ConvertTo_NORDELIX3_Common(spec)) {
					spec.Verfahren = (Byte)VorschriftZuVerfahren(Pruefvorschrift);
					spec.Pruefart = (Byte)Pruefart;

					// Options are ORed into spec.Optionen, so bits set by the common part stay.
					// The masks must match those tested in ConvertFrom_NORDELIX3.
					if (ZeitenAenderbar) { spec.Optionen |= 0x00000200; }
					if (MitVerlaengerung) { spec.Optionen |= 0x00004000; }
					if (AngepasstesVerfahren) { spec.Optionen |= 0x00008000; }
					if (LeitungGespuelt) { spec.Optionen |= 0x00010000; }
					if (LeitungGemolcht) { spec.Optionen |= 0x00020000; }
					if (MolchenNichtErforderlich) { spec.Optionen |= 0x00040000; }
					if (MassnahmenGegenSonne) { spec.Optionen |= 0x00080000; }
					if (EntspannungUeber1h) { spec.Optionen |= 0x00100000; }
					if (ZuegigerDruckaufbau) { spec.Optionen |= 0x00200000; }
					if (HaltedauerEingehalten) { spec.Optionen |= 0x00400000; }
					if (Pumpkriterium1) { spec.Optionen |= 0x00800000; }
					if (KvVerlaufkriterium) { spec.Optionen |= 0x01000000; }
					if (KvSinkkriterium) { spec.Optionen |= 0x02000000; }
					if (Druckabfalltestergebnis) { spec.Optionen |= 0x04000000; }
					if (NvPumpkriterium) { spec.Optionen |= 0x08000000; }
					if (Hauptpruefungsergebnis) { spec.Optionen |= 0x10000000; }
					if (NvSinkkriterium) { spec.Optionen |= 0x20000000; }
					if (Ueberspringenmodus) { spec.Optionen |= 0x40000000; }
					if (VorpruefungsdauerEingehalten) { spec.Optionen |= 0x80000000; }

					spec.Sensor1 = Drucksensor;
					spec.Sensor2 = Mengensensor;
					spec.Sensor3 = Wassersensor;

					// Counts only the considered sections, while the loop below writes all eight
					// slots.
					spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;

					// The rating is cut into its low and high byte; bits above 15 are dropped. The
					// main rating keeps only its low byte.
					spec.Vorbewertung = (Byte)VP_Bewertung;
					spec.Detailbewertung = (Byte)(VP_Bewertung >> 8);
					spec.Hauptpruefzeit = HP_Pruefzeit;
					spec.Hauptbewertung = (Byte)HP_Bewertung;

					// Pressure slots match ConvertFrom_NORDELIX3: 0 for STP and 2 for MDP.
					spec.SetPruefdruck(0, STP);
					spec.SetPruefdruck(2, MDP);

					spec.SetZulaessigeAenderung(0, ZulaessigeHauptdruckaenderung);
					spec.SetZulaessigeAenderung(1, Mindestdruckabfall);
					spec.SetZulaessigeAenderung(3, ZulaessigeAblassmenge);

					spec.SetZusatzwert(0, Hauptdruckmaximum);
					// The hold duration in seconds is stored as a double extra value, which the
					// read path rounds back to an integer.
					spec.SetZusatzwert(1, Haltedauer);

					// Auswertung

					if (IstAuswertung) {

						// Value slots match the read path: 2 drop test, 3 water or drain, 4 main
						// test, 6 drain pressure.
						spec.SetStartwert(2, Druckabfallstartdruck);
						spec.SetEndwert(2, Druckabfallenddruck);
						spec.SetDifferenzwert(2, GemesseneDruckabfallaenderung);

						spec.SetStartwert(3, Wassermenge1);
						spec.SetEndwert(3, Wassermenge2);
						spec.SetDifferenzwert(3, Luftanteil);
						spec.SetDifferenzwert(3, GemesseneAblassmenge);

						spec.SetStartwert(4, Hauptstartdruck);
						spec.SetEndwert(4, Hauptenddruck);
						spec.SetDifferenzwert(4, GemesseneHauptdruckaenderung);

						spec.SetEndwert(6, Ablassdruck);
						spec.SetDifferenzwert(6, GemesseneHauptdruckaenderung);

						// Phase 0 spans the whole measurement as reported by device, not a
						// protocol time mark.
						spec.SetPhasenbeginn(0, device.Messwertanfang);
						spec.SetPhasenende(0, device.Messwertende);
						// Each phase ends where the next one begins, so only the marks are stored
						// and the phases stay contiguous.
						spec.SetPhasenbeginn(1, Entspannungsphase);
						spec.SetPhasenende(1, Druckaufbau);
						spec.SetPhasenbeginn(2, Druckaufbau);
						spec.SetPhasenende(2, Saettigungsphase);
						spec.SetPhasenbeginn(3, Saettigungsphase);

						// The hold ends at the rest phase for KV and at the drop-test start for
						// BNV and NV, the same choice HaltephaseIstBestimmt makes.
						spec.SetPhasenende(3, Pruefart == Pruefart.KV ? Ruhephase : Druckabfalltestbeginn);

						// Slot 4 is the second hold up to the lowering for NV, and the rest phase
						// up to the drop test for the other kinds.
						if (Pruefart == Pruefart.NV) {

							spec.SetPhasenbeginn(4, ZweiteHaltephase);
							spec.SetPhasenende(4, Druckabsenkung);

						} else {

							spec.SetPhasenbeginn(4, Ruhephase);
							spec.SetPhasenende(4, Druckabfalltestbeginn);
						}

						// Phase 5 is the drop test from its start to its end mark.
						spec.SetPhasenbeginn(5, Druckabfalltestbeginn);
						spec.SetPhasenende(5, Druckabfalltestende);

						spec.SetPhasenbeginn(6, Hauptpruefungsbeginn);
						spec.SetPhasenende(6, Hauptpruefungsende);

						// The extension ends with the main test, so phases 6 and 7 share an end
						// time.
						spec.SetPhasenbeginn(7, Verlaengerung);
						spec.SetPhasenende(7, Hauptpruefungsende);
					}

					// Abschnitte

					spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;
					// All eight section slots are written; unconsidered ones keep their flag
					// inside the section data.
					for (int i = 0; i < 8; i++) {
						NORDELIX.DL.NORDELIX3.ProtocolSectionData Section = spec.GetAbschnitt(i);
						NORDELIX.DORREVAN.W400.Section DORREVAN = new NORDELIX.DORREVAN.W400.Section(data.Abschnittdaten[i]);
						DORREVAN.ConvertTo(Section);
						spec.SetAbschnitt(i, Section);
					}

					// Reached only when the common part succeeded and no exception occurred.
					return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Builds the pages of an evaluation record. It adds the sensor and STP/MDP/P_ab cells, the
		/// sections page, and page 10000 with result cells chosen per Pruefart.
		/// </summary>
		protected override void AddPagesAuswertung()
		{
			ParamPage ParamPage;

			// Seite 1

			ParamPage = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

			AddToPage(ParamPage, 1001);
			AddToPage(ParamPage, 1005);
			AddToPage(ParamPage, 1002);
			AddToPage(ParamPage, 1004);
			AddToPage(ParamPage, 1003);
			AddToPage(ParamPage, 1006);
			AddToPage(ParamPage, 1009);
			AddToPage(ParamPage, 1007);
			AddToPage(ParamPage, 1008);
			AddToPage(ParamPage, 1010);
			AddToPage(ParamPage, 1011);
			AddToPage(ParamPage, 1012);
			AddToPage(ParamPage, 1013);

			// Seite 2

			ParamPage = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

			AddToPage(ParamPage, 2001); 	// Drucksensor
			if (MitWassersensor) { AddToPage(ParamPage, 2002); } // Wassersensor
			AddToPage(ParamPage, 2003); 	// Ablassmengensensor
			AddToPage(ParamPage, 2004); 	// STP
			AddToPage(ParamPage, 2005); 	// MDP
			if (Pruefart == Pruefart.KV) { AddToPage(ParamPage, 2006); } // Druckabsenkung (nur für KV)

			// Seite 3

			ParamPage = AddSectionsPage();

			AddToPage(ParamPage, 3011); 	// DN
			AddToPage(ParamPage, 3012); 	// Werkstoff

			// Seite 4

			ParamPage = Pages.CreatePage(10000, Localization.Text(IDS.Auswertung));

			// The result cells differ per kind. KV has relaxation, rest and extension cells, BNV
			// has minimum-drop and water cells, and NV has preliminary and second-hold cells.
			switch (this.Pruefart)
			{
				case Pruefart.KV:
				{
					AddToPage(ParamPage, 10001); 	// Entspannung

					AddToPage(ParamPage, 10002); 	// Leitung gespuelt
					AddToPage(ParamPage, 10003); 	// Leitung gemolcht
					AddToPage(ParamPage, 10004); 	// Molchen nicht erf.
					AddToPage(ParamPage, 10005); 	// Sonnenmaßnahme
					AddToPage(ParamPage, 10007); 	// Entspannungsphase 1 h
					AddToPage(ParamPage, 10008); 	// Druckaufbau
					AddToPage(ParamPage, 10009); 	// Zuegiges Aufbringen
					AddToPage(ParamPage, 10011);	// 1. Saettigungsphase
					AddToPage(ParamPage, 10012); 	// Haltedauer
					AddToPage(ParamPage, 10013); 	// Druck gehalten
					AddToPage(ParamPage, 10014); 	// Pumpenanschluss entfernt
					AddToPage(ParamPage, 10018); 	// Druckabfallpruefung
					AddToPage(ParamPage, 10019); 	// Ruhephase
					AddToPage(ParamPage, 10020); 	// gem. Dr.änderung
					AddToPage(ParamPage, 10021); 	// zul. Dr.änderung
					AddToPage(ParamPage, 10022); 	// Beginn
					AddToPage(ParamPage, 10024); 	// gem. Dr.änderung
					AddToPage(ParamPage, 10027); 	// gem. Ablassmenge
					AddToPage(ParamPage, 10028); 	// zul. Ablassmenge
					AddToPage(ParamPage, 10032); 	// Hauptpruefung
					AddToPage(ParamPage, 10033); 	// Beginn
					AddToPage(ParamPage, 10036); 	// Druck Start
					AddToPage(ParamPage, 10035);	// Verlaengerung
					AddToPage(ParamPage, 10034); 	// Ende
					AddToPage(ParamPage, 10037); 	// Druck Ende
					AddToPage(ParamPage, 10040);	// Kriterium Verlauf
					AddToPage(ParamPage, 10041);	// Kriterium Sinken
					AddToPage(ParamPage, 10042);	// Hoechstpunkt

					break;
				}
				case Pruefart.BNV:
				{
					AddToPage(ParamPage, 10001); 	// Saettigungsphase

					AddToPage(ParamPage, 10006);	// Angepasstes Vorgehen
					AddToPage(ParamPage, 10008); 	// Druckaufbau
					AddToPage(ParamPage, 10011);	// Saettigungsphase
					AddToPage(ParamPage, 10012); 	// Haltedauer
					AddToPage(ParamPage, 10013); 	// Druck gehalten
					AddToPage(ParamPage, 10014); 	// Pumpkriterium

					// Water amounts and air content are evaluated only for Vorschrift 404.
					if (Pruefvorschrift == 404) {
						AddToPage(ParamPage, 10015);	// 1. Wassermenge
						AddToPage(ParamPage, 10016);	// 2. Wassermenge
						AddToPage(ParamPage, 10017);	// Luftanteil
					}

					AddToPage(ParamPage, 10018); 	// Druckabfallpruefung
					AddToPage(ParamPage, 10022); 	// Beginn
					AddToPage(ParamPage, 10023); 	// Ende
					AddToPage(ParamPage, 10024); 	// gem. Druckaenderung
					AddToPage(ParamPage, 10025); 	// Mindestdr.abfall
					AddToPage(ParamPage, 10026); 	// Vergleich
					AddToPage(ParamPage, 10027); 	// gem. Ablassmenge
					AddToPage(ParamPage, 10028); 	// erf. Ablassmenge

					if (Pruefvorschrift == 404) {
						AddToPage(ParamPage, 10029);	// Ablassdruck
					}

					AddToPage(ParamPage, 10032); 	// Hauptpruefung
					AddToPage(ParamPage, 10033); 	// Beginn
					AddToPage(ParamPage, 10034); 	// Ende
					AddToPage(ParamPage, 10038); 	// gem. Druckaenderung
					AddToPage(ParamPage, 10039); 	// zul. Druckaenderung
					AddToPage(ParamPage, 10043); 	// Pumpkriterium
					AddToPage(ParamPage, 10044); 	// Vergleich
					AddToPage(ParamPage, 10045); 	// Sinkkriterium

					break;
				}
				default:
				{
					AddToPage(ParamPage, 10001); 	// Vorbereitung

					AddToPage(ParamPage, 10002); 	// Leitung gespuelt
					AddToPage(ParamPage, 10003); 	// Leitung gemolcht
					AddToPage(ParamPage, 10004); 	// Molchen nicht erf.
					AddToPage(ParamPage, 10005); 	// Massnahme gegen Sonne
					AddToPage(ParamPage, 10008); 	// Druckaufbau
					AddToPage(ParamPage, 10010); 	// Vorpruefung
					AddToPage(ParamPage, 10011); 	// Saettigungsphase
					AddToPage(ParamPage, 10012); 	// Haltedauer
					AddToPage(ParamPage, 10013); 	// Druck gehalten
					AddToPage(ParamPage, 10022); 	// Beginn
					AddToPage(ParamPage, 10023); 	// Ende
					AddToPage(ParamPage, 10024); 	// gem. Druckaenderung
					AddToPage(ParamPage, 10027); 	// gem. Ablassmenge
					AddToPage(ParamPage, 10028); 	// zul. Ablassmenge
					AddToPage(ParamPage, 10026); 	// Vergleich
					AddToPage(ParamPage, 10030); 	// 2. Saettigungsphase
					AddToPage(ParamPage, 10031); 	// Druckabsenkung
					AddToPage(ParamPage, 10014); 	// Pumpkriterium
					AddToPage(ParamPage, 10032); 	// Hauptpruefung
					AddToPage(ParamPage, 10033); 	// Beginn

					// Among NV procedures only 406 allows an extension, matching
					// VerlaengerungMoeglich.
					if (Pruefvorschrift == 406) {
						AddToPage(ParamPage, 10035); 	// Verlaengerung
					}

					AddToPage(ParamPage, 10034); 	// Ende
					AddToPage(ParamPage, 10038); 	// gem. Druckaenderung
					AddToPage(ParamPage, 10039); 	// zul. Druckaenderung
					AddToPage(ParamPage, 10043); 	// Pumpkriterium
					AddToPage(ParamPage, 10044); 	// Vergleich
					AddToPage(ParamPage, 10045); 	// Sinkkriterium

					break;
				}
			} // Switch Prüfart

			// The short-result cell closes page 10000 for every Pruefart.
			AddToPage(ParamPage, 10046); 	// Kurzergebnis
		}

		#endregion NORDELIX3: W400-Protokoll mit RecordID

		#region Abschnitte

		/// <summary>
		/// Abschnitte behandelt das Protokoll nach Mehrfachabschnitt-Modus
		/// </summary>
		public override NORDELIX.DORREVAN.Pipe.Mode Abschnittmodus { get { return NORDELIX.DORREVAN.Pipe.Mode.Multi; } }

		/// <summary>
		/// Anzahl der maximal im Protokoll speicherbaren Abschnitte
		/// </summary>
		public override Int32 AnzahlMaximalerAbschnitte { get { return 4; } }

		/// <summary>
		/// Liefert einen neuen Abschnitt (diese Instanz muss 'Abschnittmodus' = 'NORDELIX.DORREVAN.Pipe.Mode.Multi' zurückgeben)
		/// </summary>
		/// <param name="data">Daten des Abschnitts</param>
		protected override NORDELIX.DORREVAN.Pipe.Section ErstelleAbschnitt(NORDELIX.DORREVAN.Pipe.Data data)
		{
			// The section gets a back reference to this protocol and registers its own cells for
			// diameters, DN, wall thickness and the include switch.
			NORDELIX.DORREVAN.W400.Section Section = new NORDELIX.DORREVAN.W400.Section(data) { Protokoll = this };
			// Section cell IDs in the 3100 range are handled by the section, not by ParamFunc
			// here.
			Section.AddToPage(3102); // W400V1_Innendurchmesser
			Section.AddToPage(3103); // W400V1_Aussendurchmesser
			Section.AddToPage(3104); // W400V1_RingDN
			Section.AddToPage(3105); // W400V1_Wanddicke
			Section.AddToPage(3106); // W400V1_Aufnehmen

			return Section;
		}

		/// <summary>
		/// Anzahl der im Protokoll benutzten Abschnitte
		/// </summary>
		public override Int32 AnzahlBenutzterAbschnitte
		{
			// Counts considered sections among the four slots. For example, slots marked yes, no,
			// yes, no give 2.
			get
			{
				Int32 Anzahl = 0;

				for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
				{
					// The cast requires every section in Abschnitte to be a W400.Section, as
					// ErstelleAbschnitt creates them.
					if (((NORDELIX.DORREVAN.W400.Section)(Abschnitte[i])).Beruecksichtigen) { Anzahl++; }
				}

				return Anzahl;
			}
		}

		#endregion Abschnitte

		#region Prüfungen

		#region Zeitmarkenverwaltung

		/// <summary>
		/// Titles follow Phasenindex numbering. Index 5, the drop-test end, is titled as a
		/// pressurisation because in BNV and NV tests that end is the second pressurisation.
		/// </summary>
		public override String Zeitmarkentitel(int index)
		{
			switch (index)
			{
				case 0: return Localization.Text(IDS.Entspannungsphase);
				case 1: return Localization.Text(IDS.Druckaufbau);
				case 2: return Localization.Text(IDS.DruckHalten);
				case 3: return Localization.Text(IDS.Ruhephase);
				case 4: return Localization.Text(IDS.Druckabfallpruefung);
				// Index 5 reuses the pressurisation title and index 6 the hold title, so the
				// second pressurisation and second hold read like the first ones.
				case 5: return Localization.Text(IDS.Druckaufbau);
				case 6: return Localization.Text(IDS.DruckHalten);
				case 7: return Localization.Text(IDS.Druckabsenkung);
				case 8: return Localization.Text(IDS.Pruefzeit);
				case 9: return Localization.Text(IDS.Verlaengerung);
				case 10: return Localization.Text(IDS.Pruefzeit) + " (" + Localization.Text(IDS.Ende) + ")";
			}
			// Indices outside 0..10 get an empty title.
			return "";
		}

		/// <summary>
		/// Maps each Phasenindex to the cell that edits its time.
		/// </summary>
		public override Int32 ZeitmarkenParamID(Int32 index)
		{
			switch (index)
			{
				case 0: return 10007; // Entspannungsphase
				case 1: return 10008; // Druckaufbau
				case 2: return 10011; // Sättigungsphase
				case 3: return 10019; // Ruhephase
				case 4: return 10022; // Druckabfalltestbeginn
				case 5: return 10023; // Druckabfalltestende
				case 6: return 10030; // 2. Haltephase
				case 7: return 10031; // Druckabsenkung
				case 8: return 10033; // Hauptprüfungsbeginn
				// The extension has no time cell; cell 10035 is a state toggle, so -1 is returned.
				case 9: return -1; // Verlängerung
				case 10: return 10034;// Hauptprüfungsende
				default: return -1;
			}
		}

		/// <summary>
		/// Recomputes which marks are offered for the current Pruefart and options. Reset, set and
		/// validation must run in this order.
		/// </summary>
		protected override void AktualisiereZeitmarkenverfuegbarkeit()
		{
			// The reset runs first, so marks not set below keep whatever state the reset gives
			// them.
			ResetZeitmarkenverfuegbarkeit();

			data.Zeitmarken[Phasenindex.Entspannung].Available = false;
			data.Zeitmarken[Phasenindex.Druckaufbau].Available = true;
			data.Zeitmarken[Phasenindex.Saettigung].Available = true;
			// Only KV has a rest phase.
			data.Zeitmarken[Phasenindex.Ruhephase].Available = (Pruefart == Pruefart.KV);
			data.Zeitmarken[Phasenindex.Druckabfall].Available = true;
			// KV ends the drop test at the main-test start, so it has no separate end mark.
			data.Zeitmarken[Phasenindex.Druckabfallende].Available = (Pruefart != Pruefart.KV);
			data.Zeitmarken[Phasenindex.Saettigung2].Available = false;
			// The NV lowering mark follows the same rule as cell 10031's visibility.
			data.Zeitmarken[Phasenindex.Druckabsenkung].Available = ZeigeDruckabsenkung;
			data.Zeitmarken[Phasenindex.Hauptpruefung].Available = true;
			// The extension mark is offered only while MitVerlaengerung is set, so cell 10035
			// calls this method after each change.
			data.Zeitmarken[Phasenindex.Verlaengerung].Available = MitVerlaengerung;
			data.Zeitmarken[Phasenindex.Druckablass].Available = true;

			// Runs after every Available flag is set, so the validation sees the final state.
			ValidiereZeitmarkennummern();
		}

		/// <summary>
		/// Derives the phase time marks from the device. It prefers the device phase list, falls
		/// back to a list rebuilt from measurement marks, and then walks the phases in order,
		/// enabling and setting marks. A missing main-test end is completed from the planned
		/// duration.
		/// </summary>
		protected override void SuchePhasen()
		{
			// Phasenliste auffüllen
			List<TestPhase> Phasenliste = null;
			// For BNV, the device phase list is read from Phasenlistereferenzindex so that earlier
			// attempts before the last saturation are ignored. A rebuilt list starts at 0.
			int Startindex = 0;
			// With neither phases nor measurements the list stays null, so only the disabling
			// below and the end completion run.
			if (device.PhasenVorhanden)
			{
				Phasenliste = device.Phasen;
				Startindex = this.Phasenlistereferenzindex;
			}
			else if (device.MesswerteVorhanden)
			{
				// Rebuilt phases depend on Vorschrift, because each procedure records its marks in
				// a different order.
				Phasenliste = ErstellePhasenlisteAusMessdatenmarken();
			}

			// Vorinitialisieren
			for (Int32 i = 0; i < data.Zeitmarken.Count; i++)
			{
				// Only Enabled is cleared; the Time values stay, so marks that are not found keep
				// their previous times but are disabled.
				data.Zeitmarken[i].Enabled = false;
			}
			// Both flags are rederived from the phases, so stale values from a previous search
			// cannot survive.
			MitVerlaengerung = false;
			AngepasstesVerfahren = false;

			// Phasenliste durcharbeiten
			if (Phasenliste != null)
			{
				// Pressurisation and saturation can occur more than once, and the counters tell
				// the first occurrence from the second.
				Int32 SaettigungCounter = 0;
				Int32 AufpumpenCounter = 0;
				// Phases are handled strictly in list order; later phases may back-fill marks that
				// earlier ones did not set.
				for (int i = Startindex; i < Phasenliste.Count; i++)
				{
					TestPhase TestPhase = Phasenliste[i];
					switch (TestPhase.Kind)
					{
						// An explicit relaxation phase only records its start; its duration is
						// judged at the first pressurisation.
						case TestPhaseKind.Entspannung:
						{
							data.Zeitmarken[Phasenindex.Entspannung].Enabled = true;
							data.Zeitmarken[Phasenindex.Entspannung].Time = TestPhase.Time;
							break;
						}

						case TestPhaseKind.Aufpumpen:
						{
							// A third or later pressurisation matches no case and is ignored.
							AufpumpenCounter++;
							switch (AufpumpenCounter)
							{
								case 1:
								{
									// With a recorded relaxation start, the relaxation is checked
									// against one hour. For example, 09:00 to 10:15 is 1.25 hours,
									// so EntspannungUeber1h becomes true.
									if (data.Zeitmarken[Phasenindex.Entspannung].Enabled)
									{
										// Dauer ermitteln
										TimeSpan DauerEntspannung = TestPhase.Time.DateTime - data.Zeitmarken[Phasenindex.Entspannung].Time.DateTime;
										// CompareTo(1.0) >= 0 counts exactly one hour as long
										// enough.
										EntspannungUeber1h = DauerEntspannung.TotalHours.CompareTo(1.0) >= 0;
									}
									else
									{
										// ohne eigene Entspannungsphase beginnt sie mit dem Aufpumpen
										data.Zeitmarken[Phasenindex.Entspannung].Enabled = true;
										data.Zeitmarken[Phasenindex.Entspannung].Time = TestPhase.Time;
									}

									data.Zeitmarken[Phasenindex.Druckaufbau].Enabled = true;
									data.Zeitmarken[Phasenindex.Druckaufbau].Time = TestPhase.Time;
									break;
								}
								// A second pressurisation marks the end of the drop test, where
								// BNV and NV re-pressurise for the main test.
								case 2:
								{
									data.Zeitmarken[Phasenindex.Druckabfallende].Enabled = true;
									data.Zeitmarken[Phasenindex.Druckabfallende].Time = TestPhase.Time;
									break;
								}
							}
							break;
						}

						case TestPhaseKind.Saettigung:
						{
							// A third or later saturation matches no case and is ignored.
							SaettigungCounter++;
							switch (SaettigungCounter)
							{
								case 1:
								{
									// Pressurisation counts as prompt when the first saturation
									// follows within less than 10 minutes. For example, 8 minutes
									// gives true, and exactly 10 minutes gives false.
									if (data.Zeitmarken[Phasenindex.Druckaufbau].Enabled)
									{
										// Dauer ermitteln
										TimeSpan DauerDruckaufbau = TestPhase.Time.DateTime - data.Zeitmarken[Phasenindex.Druckaufbau].Time.DateTime;
										// The flag is set only when a pressurisation start exists,
										// so otherwise its previous value remains.
										ZuegigerDruckaufbau = DauerDruckaufbau.TotalMinutes.CompareTo(10.0) < 0;
									}

									data.Zeitmarken[Phasenindex.Saettigung].Enabled = true;
									data.Zeitmarken[Phasenindex.Saettigung].Time = TestPhase.Time;
									break;
								}
								case 2:
								{
									// A drop-test end already set by a second pressurisation takes
									// precedence over the second saturation.
									if (data.Zeitmarken[Phasenindex.Druckabfallende].Enabled)
									{
										// Inside the switch, continue moves on to the next phase
										// of the for loop, which here has the same effect as break
										// because nothing follows the switch.
										continue;
									}
									data.Zeitmarken[Phasenindex.Druckabfallende].Enabled = true;
									data.Zeitmarken[Phasenindex.Druckabfallende].Time = TestPhase.Time;
									break;
								}
							}
							break;
						}

						case TestPhaseKind.Ruhe:
						{
							// A rest phase sets the KV rest mark. In other kinds it only signals
							// the adapted procedure, and only when IstBNV_DN200 holds.
							if (Pruefart == Pruefart.KV)
							{
								data.Zeitmarken[Phasenindex.Ruhephase].Enabled = true;
								data.Zeitmarken[Phasenindex.Ruhephase].Time = TestPhase.Time;
							}
							else if (IstBNV_DN200) { AngepasstesVerfahren = true; }
							break;
						}

						case TestPhaseKind.Druckabsenkung:
						{
							// The lowering phase is the drop-test start in KV and the separate
							// lowering mark in the other kinds.
							if (Pruefart == Pruefart.KV)
							{
								data.Zeitmarken[Phasenindex.Druckabfall].Enabled = true;
								data.Zeitmarken[Phasenindex.Druckabfall].Time = TestPhase.Time;
							}
							else
							{
								data.Zeitmarken[Phasenindex.Druckabsenkung].Enabled = true;
								data.Zeitmarken[Phasenindex.Druckabsenkung].Time = TestPhase.Time;
							}
							break;
						}

						case TestPhaseKind.DruckabfPruef:
						{
							// When no rest phase was found, the rest mark gets the drop-test time,
							// which makes a zero-length rest phase.
							if (!data.Zeitmarken[Phasenindex.Ruhephase].Enabled)
							{
								data.Zeitmarken[Phasenindex.Ruhephase].Enabled = true;
								data.Zeitmarken[Phasenindex.Ruhephase].Time = TestPhase.Time;
							}
							// Always overwrites the drop-test start, including one set earlier by
							// a KV lowering phase.
							data.Zeitmarken[Phasenindex.Druckabfall].Enabled = true;
							data.Zeitmarken[Phasenindex.Druckabfall].Time = TestPhase.Time;
							break;
						}

						// nur NV-Verfahren
						case TestPhaseKind.Saettigung2:
						{
							// If neither a second pressurisation nor a second saturation set the
							// drop-test end, the second hold starts it.
							if (!data.Zeitmarken[Phasenindex.Druckabfallende].Enabled)
							{
								data.Zeitmarken[Phasenindex.Druckabfallende].Enabled = true;
								data.Zeitmarken[Phasenindex.Druckabfallende].Time = TestPhase.Time;
							}
							data.Zeitmarken[Phasenindex.Saettigung2].Enabled = true;
							data.Zeitmarken[Phasenindex.Saettigung2].Time = TestPhase.Time;
							break;
						}

						case TestPhaseKind.Hauptpruefung:
						{
							// The main-test start back-fills each earlier mark that is still
							// missing with its own time, so the phase checks see zero-length
							// phases rather than undetermined ones.
							if (!data.Zeitmarken[Phasenindex.Ruhephase].Enabled)
							{
								data.Zeitmarken[Phasenindex.Ruhephase].Enabled = true;
								data.Zeitmarken[Phasenindex.Ruhephase].Time = TestPhase.Time;
							}
							if (!data.Zeitmarken[Phasenindex.Druckabfall].Enabled)
							{
								data.Zeitmarken[Phasenindex.Druckabfall].Enabled = true;
								data.Zeitmarken[Phasenindex.Druckabfall].Time = TestPhase.Time;
							}
							if (!data.Zeitmarken[Phasenindex.Druckabfallende].Enabled)
							{
								data.Zeitmarken[Phasenindex.Druckabfallende].Enabled = true;
								data.Zeitmarken[Phasenindex.Druckabfallende].Time = TestPhase.Time;
							}
							// Each main-test phase restarts the end and extension marks, so a
							// later main-test phase replaces an earlier one completely.
							data.Zeitmarken[Phasenindex.Hauptpruefung].Enabled = true;
							data.Zeitmarken[Phasenindex.Verlaengerung].Enabled = false;
							data.Zeitmarken[Phasenindex.Druckablass].Enabled = false;
							data.Zeitmarken[Phasenindex.Hauptpruefung].Time = TestPhase.Time;
							// The extension is cleared here and set again only if an extension
							// phase follows.
							MitVerlaengerung = false;

							break;
						}

						case TestPhaseKind.Verlaengerung:
						{
							// The extension mark is enabled whenever such a phase occurs, but
							// MitVerlaengerung becomes true only for Vorschrift 401 or 406.
							data.Zeitmarken[Phasenindex.Verlaengerung].Enabled = true;
							data.Zeitmarken[Phasenindex.Verlaengerung].Time = TestPhase.Time;
							// For other procedures the extension time is kept but not used for the
							// allowed change or the duration presets.
							MitVerlaengerung = VerlaengerungMoeglich;
							break;
						}

						case TestPhaseKind.Druckablass:
						{
							// Without an extension the extension mark is moved onto the end, so
							// phase 7 in NORDELIX3 becomes zero length.
							if (!MitVerlaengerung)
							{
								data.Zeitmarken[Phasenindex.Verlaengerung].Time = TestPhase.Time;
							}
							data.Zeitmarken[Phasenindex.Druckablass].Enabled = true;
							data.Zeitmarken[Phasenindex.Druckablass].Time = TestPhase.Time;
							break;
						}
					}
				}
			}

			// Ergänze ggf. das Ende der Hauptprüfung, falls vorhanden
			if (data.Zeitmarken[Phasenindex.Hauptpruefung].Enabled && !data.Zeitmarken[Phasenindex.Druckablass].Enabled && device.MesswerteVorhanden)
			{
				// Runs only when the main test started, no drain phase ended it, and measurements
				// exist to cap the end.
				S104 HauptpruefungsendeProgramm;

				// A positive preset puts the end at start plus preset, capped at the measurement
				// end. For example, a 10:00 start with 1800 seconds gives 10:30, or 10:20 if the
				// measurements stop at 10:20.
				Int32 HauptpruefungsdauerSoll = Hauptpruefungsdauervorgabe();
				if (HauptpruefungsdauerSoll > 0)
				{
					// Beginn der Hauptprüfung plus Sollaufzeit, höchstens bis zum Messwertende
					HauptpruefungsendeProgramm = new NORDELIX.DL.S104(
						data.Zeitmarken[Phasenindex.Hauptpruefung].Time.Ticks +
						HauptpruefungsdauerSoll * NORDELIX.DL.Intervals.Second.Ticks
					);
					// The cap stops the end mark from pointing past the last measurement.
					if (HauptpruefungsendeProgramm.DateTime.CompareTo(device.Messwertende) > 0)
					{
						HauptpruefungsendeProgramm.DateTime = device.Messwertende;
					}
				}
				else
				{
					// With no preset (zero or -1, as 403 and 405 give when no section has one),
					// the measurement end is used.
					HauptpruefungsendeProgramm = new NORDELIX.DL.S104
					{
						DateTime = device.Messwertende
					};
				}

				// The end is accepted only if it is not before the main-test start; otherwise the
				// end mark stays disabled.
				if (HauptpruefungsendeProgramm.Compare(data.Zeitmarken[Phasenindex.Hauptpruefung].Time) >= 0)
				{
					// Without an extension the extension mark is moved onto the end as well, as in
					// the Druckablass case.
					if (!MitVerlaengerung)
					{
						data.Zeitmarken[Phasenindex.Verlaengerung].Time = HauptpruefungsendeProgramm;
					}
					data.Zeitmarken[Phasenindex.Druckablass].Enabled = true;
					data.Zeitmarken[Phasenindex.Druckablass].Time = HauptpruefungsendeProgramm;
				}
			}

			// Sichtbarkeitssteuerung
			WerteVorpruefungsphaseAus();
		}

		/// <summary>
		/// Startindex in der Phasenliste (BNV: Aufpumpen vor der letzten Sättigungsphase)
		/// </summary>
		int Phasenlistereferenzindex
		{
			// For BNV this returns the index of the pressurisation just before the last
			// saturation; other kinds start at 0. For example, phases Aufpumpen, Saettigung,
			// Aufpumpen, Saettigung, Hauptpruefung give 2.
			get
			{
				int Startindex = 0;
				// Reads device.Phasen directly, so it must only be used when the device reports
				// phases, as SuchePhasen checks.
				if (Pruefart == Pruefart.BNV)
				{
					// ermittle die letzte Sättigungsphase
					for (int i = device.Phasen.Count - 1; i >= 0; i--)
					{
						// Searches backwards, so the last saturation wins when there are several.
						if (device.Phasen[i].Kind == TestPhaseKind.Saettigung)
						{
							Startindex = i;
							break;
						}
					}
					// If the last saturation is at index 0 or there is none, the start stays 0 and
					// the whole list is used.
					if (Startindex > 0)
					{
						// davor liegendes Aufpumpen suchen
						for (int i = Startindex - 1; i >= 0; i--)
						{
							// The i == 0 condition stops the search at the list start when no
							// earlier pressurisation exists, so the start becomes 0.
							if (device.Phasen[i].Kind == TestPhaseKind.Aufpumpen || (i == 0))
							{
								Startindex = i;
								break;
							}
						}
					}
				}
				// Returned as an index into device.Phasen, the list SuchePhasen walks.
				return Startindex;
			}
		}

		/// <summary>
		/// Rekonstruiert die Phasenliste aus den Messdatenmarken
		/// </summary>
		/// <returns>Phasenliste</returns>
		List<TestPhase> ErstellePhasenlisteAusMessdatenmarken()
		{
			// Rebuilds a phase list from plain measurement marks by position. Each procedure has a
			// fixed order of marks, and marks beyond the known positions are dropped.
			List<S104> Messdatenmarken = device.HoleMessdatenmarken();
			List<TestPhase> Phasenliste = new List<TestPhase>();

			// Numbers are mark position + 1, not list position, so two phases built from the same
			// mark share one number.
			switch (Pruefvorschrift)
			{
				case 401:
				{
					for (Int32 i = 0; i < Messdatenmarken.Count; i++)
					{
						switch (i)
						{
							// 401 (KV) reads up to nine marks: relaxation, pressurisation,
							// saturation, rest, drop test, main test, extension, drain and end.
							case 0: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Entspannung, Time = Messdatenmarken[i] }); break;
							case 1: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 2: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung, Time = Messdatenmarken[i] }); break;
							case 3: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Ruhe, Time = Messdatenmarken[i] }); break;
							case 4: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.DruckabfPruef, Time = Messdatenmarken[i] }); break;
							case 5: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Hauptpruefung, Time = Messdatenmarken[i] }); break;
							case 6: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Verlaengerung, Time = Messdatenmarken[i] }); break;
							case 7: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckablass, Time = Messdatenmarken[i] }); break;
							case 8: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Ende, Time = Messdatenmarken[i] }); break;
						}
					}
					break;
				}
				case 403:
				case 405:
				{
					for (Int32 i = 0; i < Messdatenmarken.Count; i++)
					{
						switch (i)
						{
							// 403 and 405 read up to eight marks. Mark 3 is the second
							// pressurisation, which SuchePhasen turns into the drop-test end.
							case 0: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 1: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung, Time = Messdatenmarken[i] }); break;
							case 2: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.DruckabfPruef, Time = Messdatenmarken[i] }); break;
							case 3: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 4: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung2, Time = Messdatenmarken[i] }); break;
							case 5:
							{
								// Mark 5 starts both the lowering and the main test at the same
								// time, so the lowering mark and the main-test start coincide.
								Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckabsenkung, Time = Messdatenmarken[i] });
								Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Hauptpruefung, Time = Messdatenmarken[i] });
								break;
							}
							case 6: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckablass, Time = Messdatenmarken[i] }); break;
							case 7: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Ende, Time = Messdatenmarken[i] }); break;
						}
					}
					break;
				}
				case 406:
				{
					for (Int32 i = 0; i < Messdatenmarken.Count; i++)
					{
						switch (i)
						{
							case 0: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 1: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung, Time = Messdatenmarken[i] }); break;
							case 2: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.DruckabfPruef, Time = Messdatenmarken[i] }); break;
							case 3: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 4: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung2, Time = Messdatenmarken[i] }); break;
							case 5:
							{
								Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckabsenkung, Time = Messdatenmarken[i] });
								Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Hauptpruefung, Time = Messdatenmarken[i] });
								break;
							}
							case 6: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckablass, Time = Messdatenmarken[i] }); break;
							case 7:
							{
								// Verlängerung ?
								TimeSpan Unterschied = Messdatenmarken[7].DateTime - Phasenliste[5].Time.DateTime;
								// Mark 7 counts as a real drain after an extension only when it
								// lies at least 4.5 hours after list entry 5, the lowering built
								// from mark 5. For example, 08:00 to 12:45 is 4.75 hours.
								if (Unterschied.TotalHours.CompareTo(4.5) >= 0)
								{
									// The drain from mark 6 is relabelled as the extension start,
									// and a new drain is added at mark 7.
									Phasenliste[Phasenliste.Count - 1].Kind = TestPhaseKind.Verlaengerung;
									Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckablass, Time = Messdatenmarken[i] });
								}
								break;
							}
							// Here the number follows the list length, because the extension case
							// may have added an extra entry.
							case 8: Phasenliste.Add(new TestPhase(null) { Number = Phasenliste.Count + 1, Kind = TestPhaseKind.Ende, Time = Messdatenmarken[i] }); break;
						}
					}
					break;
				}
				default:
				{
					for (Int32 i = 0; i < Messdatenmarken.Count; i++)
					{
						switch (i)
						{
							// 402, 404 and any other procedure read up to seven marks, without
							// saturation 2 or lowering.
							case 0: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 1: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Saettigung, Time = Messdatenmarken[i] }); break;
							case 2: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.DruckabfPruef, Time = Messdatenmarken[i] }); break;
							case 3: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Aufpumpen, Time = Messdatenmarken[i] }); break;
							case 4: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Hauptpruefung, Time = Messdatenmarken[i] }); break;
							case 5: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Druckablass, Time = Messdatenmarken[i] }); break;
							case 6: Phasenliste.Add(new TestPhase(null) { Number = i + 1, Kind = TestPhaseKind.Ende, Time = Messdatenmarken[i] }); break;
						}
					}
					break;
				}
			}

			// An empty mark list gives an empty phase list, and SuchePhasen then enables no marks
			// from it.
			return Phasenliste;
		}
		#endregion Zeitmarkenverwaltung

		/// <summary>
		/// Recomputes every derived value in dependency order: timing flags, rest pressures, water
		/// and air, drop-test values and verdict, then main-test values and verdict, then duration
		/// presets. VorschriftGewechselt also clears both ratings.
		/// </summary>
		public override void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true) {

			// Prompt pressurisation depends only on the two time marks, so it runs first.
			AktualisiereZuegigesDruckaufbringen();
			if (IstAuswertung) { WerteVorpruefungsphaseAus(); } // Sichtbarkeit

			// Rest values and P_ab are needed before any drop-test step; both functions return
			// early for non-KV tests.
			AktualisiereRuhedruckwerte();
			AktualisiereRuhedruckabsenkung();

			// Water amounts must be computed before the air content, which sums them.
			if (Pruefvorschrift == 404) {
				AktualisiereWassermengen();
				AktualisiereLuftanteil();
			}

			// KV ends the drop test at the main-test start, and this must happen before the
			// drop-test values are read below.
			if (Pruefart == Pruefart.KV) { Druckabfalltestende = Hauptpruefungsbeginn; }

			// The BNV minimum drop must exist before the verdict below compares against it.
			if (Pruefart == Pruefart.BNV) { AktualisiereMindestdruckabfallBNV(); }

			// Pressures, drain amounts and drain pressure come before the verdict, which compares
			// the drained amount against the allowed one or the drop against the minimum.
			AktualisiereDruckabfallwerte();
			AktualisiereGemesseneAblassmenge();
			AktualisiereZulaessigeAblassmenge();
			AktualisiereAblassdruck();

			// The drop-test verdict needs the values from the four calls above.
			WerteDruckabfallpruefungAus();

			// Main-test pressures first, then the allowed change, which for BNV 404 uses the drain
			// pressure from above, then the verdict.
			AktualisiereHauptpruefdruckwerte();
			AktualisiereZulaessigeHauptdruckaenderung();

			WerteHauptpruefungAus();

			// Setze vorherige Bewertungen bei einem Verfahrenswechsel auf 0 zurück
			if (VorschriftGewechselt) {
				// Ratings computed for another procedure would not fit the new one, so both are
				// cleared.
				VP_Bewertung = 0;
				HP_Bewertung = 0;
			}

			// Preset durations follow the new Pruefart, but only for RLBK4 without user-defined
			// times.
			AktualisiereZeitvorgaben();
		}

		// Berechnet Prüfungsparameter in W400-Prüfungen automatisch neu
		protected override void AktualisierePruefungsparameter()
		{
			// Called when section data changes. Volumes are computed first because the air content
			// divides by the total volume. Cells are refreshed only where a value changed.
			BerechneAbschnittvolumen(); // Voraussetzung für Luftanteil und Gesamtvolumen

			// Each kind recomputes only what depends on section geometry or material.
			switch (Pruefart)
			{
				case Pruefart.KV:
				{
					if (AktualisiereZulaessigeAblassmenge()) { UpdateEntry(10028); }
					if (AktualisiereRuhedruckabsenkung()) { UpdateEntry(2006); }
					if (AktualisiereZulaessigeHauptdruckaenderung()) {UpdateEntry(10039);}
					break;
				}
				case Pruefart.BNV:
				{
					if (Pruefvorschrift == 404) { if (AktualisiereLuftanteil()) { UpdateEntry(10017); } }
					// The BNV minimum drop cell is refreshed even when the value is unchanged.
					AktualisiereMindestdruckabfallBNV();
					UpdateEntry(10025);
					if (AktualisiereZulaessigeAblassmenge()) { UpdateEntry(10028); }
					if (WerteDruckabfallpruefungAus()) { UpdateEntry(10026); }
					break;
				}
				case Pruefart.NV:
				{
					if (AktualisiereZulaessigeAblassmenge()) { UpdateEntry(10028); }
					if (WerteDruckabfallpruefungAus()) { UpdateEntry(10026); }
					if (AktualisiereZulaessigeHauptdruckaenderung()) { UpdateEntry(10039); }
					break;
				}
			}

			// Zeiten, falls nicht benutzerdefiniert
			if (AktualisiereZeitvorgaben()) { AktualisiereZeitvorgabeneingaben(); }
		}

		#region Vorgaben

		/// <summary>
		/// Hold duration preset in seconds per test standard. -1 means no preset. For other
		/// standards, BNV DN 200 without the adapted procedure gets 10800 seconds and everything
		/// else 1800.
		/// </summary>
		int Haltedauervorgabe()
		{
			// The cast reuses data.Vorschrift as a TestnormID value, so the enum values must equal
			// the stored Vorschrift numbers.
			switch ((TestnormID)data.Vorschrift)
			{
				case TestnormID.W400_KV   : return 1800; // 30 Minuten
				case TestnormID.W400_NV_2004: return -1;
				case TestnormID.W400_NV_2020: return 3600;
				case TestnormID.W400_NV_EM: return 3600;
			}
			// Turning on AngepasstesVerfahren in a BNV DN 200 test shortens the preset from 10800
			// to 1800 seconds.
			return IstBNV_DN200 && !AngepasstesVerfahren ? 10800 : 1800;
		}

		/// <summary>
		/// Vorprüfungsdauer (-1: keine Vorgabe)
		/// </summary>
		public Int32 Vorpruefungsdauervorgabe()
		{

			// Preliminary duration preset in seconds, or -1 when none applies.
			// WerteVorpruefungsphaseAus and AktualisiereZeitvorgaben call it.
			TestnormID Pruefnorm = (TestnormID)data.Vorschrift;
			switch (Pruefnorm)
			{
				// KV takes the hold preset plus one hour, for example 1800 + 3600 = 5400 seconds.
				case TestnormID.W400_KV   : return Haltedauervorgabe() + 3600; // Haltedauer + 1 Stunde
				case TestnormID.W400_NV_2004:
				case TestnormID.W400_NV_2020:
				{
					// NV takes the first considered section that has a preset of zero or more, and
					// falls back to 3600 seconds when none has one.
					for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
					{
						Section Section = (Section)Abschnitte[i];
						if (Section.Beruecksichtigen)
						{
							Int32 Dauer = Section.Vorpruefungsdauervorgabe();
							if (Dauer >= 0) { return Dauer; }
						}
					}
					return 3600; // min. 60 min
				}
				// NV_EM requires 86400 seconds.
				case TestnormID.W400_NV_EM: return 86400; // min. 24 Stunden
			}
			// Every other standard gives -1, and WerteVorpruefungsphaseAus then treats the
			// duration as met.
			return -1;
		}

		// KV

		#region Haltephase

		/// <summary>
		/// Sind Beginn und Ende der Haltephase bestimmt?
		/// </summary>
		private bool HaltephaseIstBestimmt
		{
			// The hold runs from saturation to the rest phase in KV and to the drop-test start
			// otherwise. Cell 10013 is editable only while this span is not determined.
			get	{
				DateTime BH = Saettigungsphase;
				// The same end choice is used in WerteHaltephaseAus, so the editability and the
				// computed flag agree.
				DateTime EH = (Pruefart == Pruefart.KV) ? Ruhephase : Druckabfalltestbeginn;
				return PhaseIstBestimmt(BH, EH);
			}
		}

		/// <summary>
		/// Writes the preset into Haltedauer and then compares the measured hold with it. For
		/// example, 09:00 to 09:40 is 2400 seconds, which meets a 1800-second preset.
		/// </summary>
		void WerteHaltephaseAus()
		{
			// Haltedauer is overwritten with the preset each time, so a value read from a stored
			// record does not survive an evaluation pass.
			Haltedauer = Haltedauervorgabe();
			// A negative preset means no requirement, so the flag is set to true without
			// measuring.
			if (Haltedauer >= 0) {
				DateTime BH = Saettigungsphase;
				DateTime EH = (Pruefart == Pruefart.KV) ? Ruhephase : Druckabfalltestbeginn;
				// If the span is not determined, HaltedauerEingehalten keeps its previous or
				// hand-set value.
				if (PhaseIstBestimmt(BH, EH)) {
					TimeSpan GemHaltedauer = EH - BH;
					// Comparison in whole seconds; equal to the preset counts as met.
					HaltedauerEingehalten = GemHaltedauer.TotalSeconds >= Haltedauer;
				}
			}
			else { HaltedauerEingehalten = true; }
		}

		#endregion Haltephase

		#region Ruhephase

		/// <summary>
		/// KV only. The rest phase must last at least Ruhedauer, measured up to the drop-test
		/// start; other kinds leave RuhedauerEingehalten untouched.
		/// </summary>
		void WerteRuhephaseAus()
		{
			if (Pruefart == Pruefart.KV) {

				// Forced to 3600 seconds on each call, replacing any value read from RLBK4 or set
				// in cell 4006.
				Ruhedauer = 3600; // durch Norm definierte Dauer (1 Stunde)

				// An undetermined span leaves RuhedauerEingehalten as it was.
				if (PhaseIstBestimmt(Ruhephase, Druckabfalltestbeginn)) {
					TimeSpan GemHaltedauer = Druckabfalltestbeginn - Ruhephase;
					RuhedauerEingehalten = GemHaltedauer.TotalSeconds >= Ruhedauer;
				}
			}
		}
		#endregion Ruhephase

		#region Vorpruefungsphase

		/// <summary>
		/// Evaluates hold, rest and preliminary duration together. Cells 10012 and 10013 are
		/// refreshed after it by the callers.
		/// </summary>
		void WerteVorpruefungsphaseAus()
		{
			// The hold and rest checks run first and do not depend on the preliminary result.
			WerteHaltephaseAus();
			WerteRuhephaseAus();

			// The preset is stored first, so Vorpruefungsdauer shows the requirement even when the
			// phase cannot be measured.
			Vorpruefungsdauer = Vorpruefungsdauervorgabe();
			// A preset of zero or -1 counts as met without measuring.
			if (Vorpruefungsdauer > 0) {
				DateTime BH = Saettigungsphase;

				DateTime EH;
				// The preliminary phase runs from saturation up to the drop test (KV), up to the
				// lowering or the main test (NV), or up to the main test (BNV).
				switch (Pruefart) {
					case Pruefart.KV  : EH = Druckabfalltestbeginn; break;
					case Pruefart.NV  : EH = ZeigeDruckabsenkung ? Druckabsenkung : Hauptpruefungsbeginn; break;
					default : EH = Hauptpruefungsbeginn; break;
				}

				// An undetermined span leaves VorpruefungsdauerEingehalten unchanged.
				if (PhaseIstBestimmt(BH, EH)) {
					TimeSpan Unterschied = EH - BH;
					VorpruefungsdauerEingehalten = Unterschied.TotalSeconds >= Vorpruefungsdauer;
				}
			}
			else {
				VorpruefungsdauerEingehalten = true;
			}
		}

		#endregion Vorpruefungsphase

		/// <summary>
		/// Setzt die Standardlaufzeiten, wenn sie nicht benutzerdefiniert sind (nur DORREVAN-K4)
		/// </summary>
		/// <returns>Wurden die Zeiten gesetzt?</returns>
		bool AktualisiereZeitvorgaben()
		{
			// Presets apply only to RLBK4 records whose durations are not user-defined. It returns
			// true when it wrote them, so callers can refresh cells 4003 to 4008.
			if ((data.Variante == NORDELIX.DORREVAN.Base.Variation.RLBK4) && !ZeitenAenderbar)
			{
				// Each kind writes only the durations it uses; the others keep their values.
				switch (Pruefart)
				{
					case Pruefart.KV:
					{
						Entspannungsdauer = 3600; // (60 Minuten)
						Aufbringdauer = 600; // (Soll-Zeit 10 Minuten)
						Haltedauer = 1800; // (30 Minuten)
						Ruhedauer = 3600; // (60 Minuten)
						Absenkdauer = 3600; // (60 Minuten)
						HP_Pruefzeit = 1800; // (30 Minuten)
						return true;
					}
					// BNV holds for 86400 seconds and has no relaxation or rest duration.
					case Pruefart.BNV:
					{
						Aufbringdauer = 600; // (Soll-Zeit 10 Minuten)
						Haltedauer = 86400; // (24 Stunden)
						Absenkdauer = 3600; // (60 Minuten)
						HP_Pruefzeit = 3600; // (60 Minuten)
						return true;
					}
					case Pruefart.NV:
					{
						Aufbringdauer = 600; // (Soll-Zeit 10 Minuten)

						// NV takes its hold from the preliminary preset and the main test from the
						// main-test preset, skipping each one when it is -1.
						Int32 VorpruefungsdauerSoll = Vorpruefungsdauervorgabe();
						if (VorpruefungsdauerSoll >= 0) { Haltedauer = VorpruefungsdauerSoll; }

						Absenkdauer = 3600; // (60 Minuten)

						// A -1 main-test preset, as for 403 and 405 without a section preset,
						// leaves HP_Pruefzeit unchanged.
						Int32 HauptpruefungsdauerSoll = Hauptpruefungsdauervorgabe();
						if (HauptpruefungsdauerSoll >= 0) { HP_Pruefzeit = HauptpruefungsdauerSoll; }

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Refreshes every duration cell, not only the ones the current kind shows, and then
		/// recomputes hints, because cell 4001 may have changed.
		/// </summary>
		void AktualisiereZeitvorgabeneingaben()
		{
			UpdateEntry(4003); // Entspannungsdauer
			UpdateEntry(4004); // Aufbringdauer
			UpdateEntry(4005); // Haltedauer
			UpdateEntry(4006); // Ruhedauer
			UpdateEntry(4007); // Absenkdauer
			UpdateEntry(4008); // Hauptprüfungsdauer

			// Hints depend on ZeitenAenderbar and Ueberspringenmodus, so they are rebuilt after
			// the durations change.
			AktualisiereHinweise();
		}

		#endregion Vorgaben

		#region Hinweise zu ungültigen Prüfungsangaben

		// Liefert konkrete Hinweise über Fehleingaben
		protected override void ErmittleHinweise(List<TestHint> hints)
		{
			// Base hints come first; the checks below add one hint per cell and only for cells
			// present on the current pages.
			base.ErmittleHinweise(hints);

			// Prüffunkionsspezifische Hinweise

			if (Pages.Contains(2001))
			{
				// der Drucksensor sollte bar liefern
				String Einheit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");
				// The compare ignores case. An unknown sensor yields the default "bar", so no hint
				// appears for it.
				if (String.Compare(Einheit, "bar", true) != 0)
				{
					TestHint cellhint = new TestHint
					{
						CellId = 2001,
						Title = Localization.Text(IDS.Pruefsensor),
						Detail = Localization.Text(IDS.Einheit) + " ≠ bar",
					};
					hints.Add(cellhint);
				}
			}

			// Checked only when a discharge sensor is chosen. The sensor must be of type Counter,
			// and an unknown sensor reads as SensorType.unknown, which produces the hint.
			if (Pages.Contains(2003) && (Mengensensor > 0))
			{
				// The counter type matters because AktualisiereGemesseneAblassmenge takes the
				// difference of two readings.
				if (device.Sensoren.SensorTypeOfNumber(Mengensensor, SensorType.unknown) != SensorType.Counter)
				{
					TestHint cellhint = new TestHint
					{
						CellId = 2003,
						Title = Localization.Text(IDS.Ablassmengensensor),
						Detail = " ≠ " + Localization.Text(IDS.Zaehlerstand),
					};
					hints.Add(cellhint);
				}
			}

			// The water sensor must report m3, m³ or l, the units AktualisiereLuftanteil can
			// convert.
			if (Pages.Contains(2002)) {

				// erlaubt sind m3 oder l als Einheit
				String Einheit = device.Sensoren.UnitOfNumber(Wassersensor, "m3");
				// These comparisons are case-sensitive, unlike the pressure unit check above.
				if (Einheit.CompareTo("m3") != 0 && Einheit.CompareTo("m³") != 0 && Einheit.CompareTo("l") != 0) {

					TestHint cellhint = new TestHint
					{
						CellId = 2002,
						Title = Localization.Text(IDS.Wassermengensensor),
						Detail = Localization.Text(IDS.Einheit) + " ≠ " + Localization.Text(IDS.Volumeneinheit) + " (m³, l)",
					};
					hints.Add(cellhint);
				}
			}

			// User-defined durations get a note, because AktualisiereZeitvorgaben no longer
			// applies presets.
			if (Pages.Contains(4001) && ZeitenAenderbar) {

				// Hinweis: Vorgabelaufzeiten benutzerdefiniert
				TestHint cellhint = new TestHint
				{
					CellId = 4001,
					Title = Localization.Text(IDS.Dauer),
					Detail = Localization.Text(IDS.Zeiteingabehinweis1),
				};
				hints.Add(cellhint);
			}

			// In KV, a switched-off skip mode gets a note; the other kinds do not show cell 4002.
			if (Pages.Contains(4002) && Pruefart == Pruefart.KV && !Ueberspringenmodus)
			{
				// Hinweis für KV: Überspringen ausgeschaltet
				TestHint cellhint = new TestHint
				{
					CellId = 4002,
					Title = Localization.Text(IDS.Dauer),
					Detail = Localization.Text(IDS.Ueberspringenhinweis1) + " " + Localization.Text(IDS.Ueberspringenhinweis2),
				};
				hints.Add(cellhint);
			}
		}

		#endregion Hinweise zu ungültigen Prüfungsangaben

		#region Druckanzeigen

		/// <summary>
		/// Aktualisiert die Druckangaben einer Prüfungszeitspanne
		/// </summary>
		/// <param name="von">Beginn der Zeitspanne</param>
		/// <param name="bis">Ende der Zeitspanne</param>
		/// <returns>Wurde eine Korrektur ausgeführt?</returns>
		bool AktualisiereDruckwerte(System.DateTime von, System.DateTime bis)
		{
			return false;
		}
		#endregion Druckanzeigen

		#region Wassermengendaten

		/// <summary>
		/// Liefert die Werkstoffangaben für die Prüfung
		///
		/// Für KV die Werkstoffdaten des Abschnitts mit dem größten SDR
		/// Für BNV und NV den ersten relevanten auffindbaren Abschnitt
		/// </summary>
		/// <returns>Der benutzte Werkstoff</returns>
		Material Pruefungswerkstoff()
		{
			// Returns the reference material for the test. KV picks among considered sections
			// whose material has a positive Druckabsenkung. BNV and NV take the first considered
			// section that has a material. Returns null if none qualifies.
			Material ReferenzMaterial = null;

			// KV compares all candidates; the other kinds stop at the first one.
			if (Pruefart == Pruefart.KV)
			{
				// The reference starts as Werkstoff.leer, so the first candidate is accepted
				// through the ReferenzMaterial == null test.
				Werkstoff ReferenzWerkstoff = Werkstoff.leer;

				for (Int32 i = 0; i < AnzahlMaximalerAbschnitte; i++)
				{
					Section aktuellerAbschnitt = (Section)Abschnitte[i];
					if (aktuellerAbschnitt.Beruecksichtigen)
					{
						Material AbschnittMaterial = aktuellerAbschnitt.Material;
						// Materials without a positive pressure lowering cannot give P_ab or the
						// allowed drain amount, so they are skipped.
						if ((AbschnittMaterial != null) && NORDELIX.Sys.Core.IsPositiveFloat(AbschnittMaterial.Druckabsenkung, false))
						{
							// Groups are looked up with Material.Gruppe each time, because the
							// reference may change during the loop.
							Werkstoffgruppe ReferenzGruppe = Material.Gruppe(ReferenzWerkstoff);
							Werkstoffgruppe AbschnittGruppe = Material.Gruppe(AbschnittMaterial.Werkstoff);

							// A candidate replaces the reference when there is none yet, when both
							// are in the same group and the candidate's SDR is larger, or when the
							// reference group is unknown and the candidate's group value is zero
							// or more. For example, SDR 11 followed by SDR 17 in the same group
							// selects SDR 17.
							Boolean ersetze = (ReferenzMaterial == null) ||	((ReferenzGruppe == AbschnittGruppe)
									? AbschnittMaterial.SDR.CompareTo(ReferenzMaterial.SDR) > 0
									: (ReferenzGruppe == Werkstoffgruppe.unbekannt) && ((Int32)(AbschnittGruppe) > -1)
							);

							if (ersetze)
							{
								ReferenzMaterial = AbschnittMaterial;
								ReferenzWerkstoff = AbschnittMaterial.Werkstoff;
							}
						}
					}
				}
			}
			else
			{
				// For BNV and NV the first considered section with any material wins, without a
				// Druckabsenkung check.
				for (Int32 i = 0; i < AnzahlMaximalerAbschnitte; i++)
				{
					Section Abschnitt = (Section)Abschnitte[i];
					if (Abschnitt.Beruecksichtigen)
					{
						Material Material = Abschnitt.Material;
						if (Material != null) { return Material; }
					}
				}
			}

			// Null when no considered section qualified; callers then fall back to per-section
			// values.
			return ReferenzMaterial;
		}

		/// <summary>
		/// Vorschrift 404 only. Takes water-counter readings at the first samples where pressure
		/// reaches 1, 2 and 3, between pressurisation and saturation. It stores the 1-to-2 and
		/// 2-to-3 differences and returns true if either changed.
		/// </summary>
		bool AktualisiereWassermengen()
		{
			Boolean Result = false;

			// Both channels must exist, otherwise nothing is computed and the stored amounts stay.
			Int32 idxDruck = device.ChannelindexOfNumber(Drucksensor);
			Int32 idxWasser = device.ChannelindexOfNumber(Wassersensor);

			if (device.MesswerteVorhanden && (idxDruck >= 0) && (idxWasser >= 0)) {
				try {
					// Ermittle die Bandbreite der Prüfung
					Int32 ierstevw = device.Messdaten.IndexOf(Druckaufbau, false);
					// If pressurisation is not found the scan starts at the first sample.
					if (ierstevw < 0) { ierstevw = 0; } // Druckaufbau nicht gefunden: ab Anfang

					// If saturation is not found the scan runs to the last sample.
					Int32 ierstestd = device.Messdaten.IndexOf(Saettigungsphase, false);
					// Both bounds are inclusive, and the loop condition needs the start index to
					// be at most the end index.
					if (ierstestd < 0) { ierstestd = device.Messdaten.Count - 1; }  // Sättigungsphase nicht gefunden: bis Ende

					// Kanäle für die Wertanpassung
					NORDELIX.DL.Evaluation.Channels.Channel ChDruck = device.Channels[idxDruck];
					NORDELIX.DL.Evaluation.Channels.Channel ChWasser = device.Channels[idxWasser];

					// Mengen[1..3] track the current reading until their threshold is reached.
					// Because Gesetzt is updated after the copy, each keeps the reading of the
					// first sample at or above its pressure. For example, 10.0, 10.3 and 10.5 give
					// 0.3 and 0.2.
					Double Wert;
					Boolean[] Gesetzt = new Boolean[4];
					Double[] Mengen = new Double[4];

					// Samples with an invalid pressure are skipped entirely, so they neither move
					// the readings nor set thresholds.
					for (int Index = ierstevw; Index <= ierstestd; Index++) {

						MeasRecord Messsatz = device.Messdaten[Index];

						// AdjustValue applies the channel's correction, so the thresholds 1, 2 and
						// 3 compare against corrected pressures.
						Wert = ChDruck.AdjustValue(Messsatz.GetVal(idxDruck));
						Mengen[0] = ChWasser.AdjustValue(Messsatz.GetVal(idxWasser));

						// An invalid water reading does not stop the thresholds from being set, so
						// the stored reading may come from an earlier sample.
						if (NORDELIX.Sys.Core.IsValid(Wert)) {

							// Mengen[0] is overwritten each sample, while the tracked entries stop
							// following once their flag is set.
							if (NORDELIX.Sys.Core.IsValid(Mengen[0])) {
								if (!Gesetzt[1]) { Mengen[1] = Mengen[0]; }
								if (!Gesetzt[2]) { Mengen[2] = Mengen[0]; }
								if (!Gesetzt[3]) { Mengen[3] = Mengen[0]; }
							}

							// Threshold flags stay set once reached; !(x < 2.0) is the same test
							// as x >= 2.0.
							Gesetzt[1] = (Gesetzt[1] || (Wert.CompareTo(1.0) >= 0));
							Gesetzt[2] = (Gesetzt[2] || !(Wert.CompareTo(2.0) < 0));
							Gesetzt[3] = (Gesetzt[3] || !(Wert.CompareTo(3.0) < 0));
						}
					}

					// An amount is zero when its lower threshold was never reached. If 3 was never
					// reached, Mengen[3] keeps tracking to the last sample and the second amount
					// runs to the scan end.
					Double Wasser1 = Gesetzt[1] ? Math.Abs(Mengen[2] - Mengen[1]) : 0.0;
					Double Wasser2 = Gesetzt[2] ? Math.Abs(Mengen[3] - Mengen[2]) : 0.0;

					// The change test runs before the write, so the result reports whether the
					// stored values moved.
					Result = (Wassermenge1.CompareTo(Wasser1) != 0) || (Wassermenge2.CompareTo(Wasser2) != 0);
					Wassermenge1 = Wasser1;
					Wassermenge2 = Wasser2;
				}
				catch { }
			}
			return Result;
		}

		/// <summary>
		/// Computes the air content from the two water amounts and the total volume and stores it.
		/// Returns true if the value changed. An exception keeps the previous value.
		/// </summary>
		bool AktualisiereLuftanteil()
		{
			// The unit defaults to "m³" when the sensor is unknown, so litres are converted only
			// when the sensor reports "l".
			String WassersensorEinheit = device.Sensoren.UnitOfNumber(Wassersensor, "m³");

			// Luftanteil = (Wassermenge1 + Wassermenge2) / Gesamtvolumen × 400

			Double MaxLuftschwundvolumen = Gesamtvolumen;
			// The result stays 0 when the total volume is not positive, for example before the
			// section volumes are computed.
			Double Luftanteil = 0.0;

			try
			{
				// Gesamtvolumen comes from BerechneAbschnittvolumen, which
				// AktualisierePruefungsparameter runs first.
				if (NORDELIX.Sys.Core.IsPositiveFloat(MaxLuftschwundvolumen, false)) {

					// Each amount goes through Positify with 0.0 before the sum. For example, 0.3
					// + 0.2 = 0.5 m³ in a 50 m³ line gives 0.5 / 50 × 400 = 4.0.
					Luftanteil = (NORDELIX.Sys.Core.Positify(Wassermenge1, 0.0) + NORDELIX.Sys.Core.Positify(Wassermenge2, 0.0));

					// Liter in m³ umrechnen
					if (String.Compare(WassersensorEinheit, "l", true) == 0) { Luftanteil *= 0.001; }

					// Litres were scaled by 0.001 above so that the amount and the volume are both
					// in m³.
					Luftanteil /= MaxLuftschwundvolumen;
					Luftanteil *= 400.0;
				}
			}
			catch
			{
				// The catch keeps the stored value, so a failed computation reports no change.
				Luftanteil = this.Luftanteil;
			}
			// Compared before storing, so the return value says whether cell 10017 needs a
			// refresh.
			Boolean Result = this.Luftanteil.CompareTo(Luftanteil) != 0;
			this.Luftanteil = Luftanteil;
			return Result;
		}

		/// <summary>
		/// Refreshes water amounts and air content with their cells. It does nothing outside
		/// Vorschrift 404.
		/// </summary>
		void AktualisiereWassermengenauswertung()
		{
			// Cells 10015 to 10017 exist only for 404, so they are not refreshed otherwise.
			if (Pruefvorschrift == 404)
			{
				if (AktualisiereWassermengen()) {
					UpdateEntry(10015);
					UpdateEntry(10016);
				}
				if (AktualisiereLuftanteil()) { UpdateEntry(10017); }
			}
		}

		#endregion Wassermengendaten

		#region Ruhephase

		// Ruhephase: Druckwerte

		private bool AktualisiereRuhedruckwerte()
		{
			// KV only. Reads the pressures at the rest start and at the drop-test start, then
			// recomputes their difference. Returns true if any of the three values changed.
			if (Pruefart == Pruefart.KV) {
				// Druck zu Beginn der Ruhephase und zu Beginn der Druckabfallprüfung

				Double ruhedruckanfang = device.HoleWert(Drucksensor, Ruhephase, Ruhestartdruck);
				// device.HoleWert receives the stored value as its third argument, so that value
				// is passed along when a new one is looked up.
				Double ruhedruckende = device.HoleWert(Drucksensor, Druckabfalltestbeginn, Ruheenddruck);
				// Both pressures are written together, and only when one of them differs.
				Boolean Aktualisiert = (Ruhestartdruck.CompareTo(ruhedruckanfang) != 0) || (Ruheenddruck.CompareTo(ruhedruckende) != 0);

				if (Aktualisiert)
				{
					Ruhestartdruck = ruhedruckanfang;
					Ruheenddruck = ruhedruckende;
				}

				Boolean AktualisiertvonDifferenz;
				// BildeDifferenz reports through its out flag whether the difference changed, even
				// when the pressures did not.
				Ruhedruckaenderung = BildeDifferenz(Ruhestartdruck, Ruheenddruck, Ruhedruckaenderung, out AktualisiertvonDifferenz);

				return Aktualisiert || AktualisiertvonDifferenz;
			}
			return false;
		}

		/// <summary>
		/// The allowed rest change spans 10 % to 20 % of STP; for example, STP 10 gives 1.0 to 2.0.
		/// Both are NaN when STP is not positive, and AktualisiereBewertung then sets neither bit.
		/// </summary>
		Double Mindestruhedruckaenderung { get { return NORDELIX.Sys.Core.IsPositiveFloat(STP, true) ? 0.1 * STP : Double.NaN; } }
		Double Maximalruhedruckaenderung { get { return NORDELIX.Sys.Core.IsPositiveFloat(STP, true) ? 0.2 * STP : Double.NaN; } }

		#endregion Ruhephase

		#region Druckabfallpruefung

		// Ruhephase: Druckabsenkungswerte

		private bool AktualisiereRuhedruckabsenkung()
		{
			// KV only. Sets P_ab from the reference material's Druckabsenkung, or, without one,
			// from the first considered section whose Druckabsenkung() is positive. Returns true
			// if the value changed.
			Boolean Aenderung = false;

			// For other kinds P_ab is not touched and false is returned.
			if (Pruefart == Pruefart.KV)
			{
				// Pruefungswerkstoff for KV already requires a positive Druckabsenkung, so a
				// non-null result can be used directly.
				Material Werkstoff = Pruefungswerkstoff();
				if (Werkstoff == null)
				{
					// Without a reference material the first considered section with a positive
					// value wins. If none has one, P_ab stays unchanged.
					for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
					{
						NORDELIX.DORREVAN.W400.Section Section = (NORDELIX.DORREVAN.W400.Section)(Abschnitte[i]);
						if (Section.Beruecksichtigen) {
							Double RA = Section.Druckabsenkung();
							if (RA.CompareTo(0.0) > 0) {
								// The change is computed before the write, so the return value
								// compares old and new.
								Aenderung = RA.CompareTo(Ruhedruckabsenkung) != 0;
								Ruhedruckabsenkung = RA;
								break;
							}
						}
					}
				}
				else
				{
					// Double.CompareTo treats two NaN values as equal, so a value that stays
					// invalid reports no change.
					Aenderung = Ruhedruckabsenkung.CompareTo(Werkstoff.Druckabsenkung) != 0;
					Ruhedruckabsenkung = Werkstoff.Druckabsenkung;
				}
			}

			return Aenderung;
		}

		// Ruhephase: Mindestdruckabfall

		private bool AktualisiereMindestdruckabfallBNV()
		{
			// Stores the computed BNV minimum drop and whether it is valid. Returns true if the
			// value changed.
			Double ermittelterMindestdruckabfall = ErmittleMindestdruckabfallBNV();
			// The validity flag controls cell 10025: the cell is editable only while no valid
			// value can be computed.
			GueltigeMindestdruckabfallvorgabe = NORDELIX.Sys.Core.IsValid(ermittelterMindestdruckabfall);

			// An invalid result is stored as NaN, so it replaces a value that was typed into cell
			// 10025.
			Boolean Aenderung = ermittelterMindestdruckabfall.CompareTo(Mindestdruckabfall) != 0;

			Mindestdruckabfall = ermittelterMindestdruckabfall;

			return Aenderung;
		}

		/// <summary>
		/// Ermittelt für BNV bis DN 200 den Mindestdruckabfall
		/// </summary>
		/// <returns>Ermittelter Mindestdruckabfall</returns>
		Double ErmittleMindestdruckabfallBNV()
		{
			// Computes the BNV minimum pressure drop from length-weighted means of inner diameter
			// and wall thickness over considered sections, using the first considered section's
			// material. For example, L 100, di 200, s 10, E 1000 and Faktor 100 give about 0.031.
			Double Summenlaenge = 0.0;
			Double Summenwanddicke = 0.0;
			Double Summeninnendurchmesser = 0.0;
			Double Summeninnendurchmesserdurchseinerlaenge = 0.0;
			NORDELIX.DORREVAN.W400.Material Werkstoff = null;

			// Only considered sections with a positive inner diameter take part; all others add
			// nothing to any sum.
			for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
			{
				NORDELIX.DORREVAN.W400.Section Section = (NORDELIX.DORREVAN.W400.Section)(Abschnitte[i]);
				if (Section.Beruecksichtigen)
				{
					// A failing section read is caught per section, so the other sections still
					// count.
					Double aktuelleAbschnittsdurchmesser = Section.Innendurchmesser;
					if (aktuelleAbschnittsdurchmesser.CompareTo(0.0) > 0)
					{
						try
						{
							// nimm das Material des ersten Abschnitts
							if (Werkstoff == null)
							{
								// The first qualifying section's material is used for all
								// sections, even if later ones differ.
								Werkstoff = Section.Material;
							}
							// Der Innendurchmesser und die Wanddicke werden über alle Abschnitte
							// längengewichtet gemittelt
							Summeninnendurchmesser += Section.Laenge * Section.Innendurchmesser;
							Summenwanddicke += Section.Laenge * Math.Max(0.0, Section.Wanddicke);

							// Gewichtung des Durchmessers mit seiner Länge
							Summenlaenge += Section.Laenge;
							// This sum, L × di / 100, is the same quantity
							// ErmittleZulaessigeAblassmengeBNV returns as the required drain
							// amount, and it becomes the numerator below.
							Summeninnendurchmesserdurchseinerlaenge += Section.Laenge * Section.Innendurchmesser / 100.0;
						}
						catch { }
					}
				}
			}

			// No qualifying section, zero total length or no material gives NaN.
			if (Summeninnendurchmesserdurchseinerlaenge.CompareTo(0.0) > 0) {

				// Both conditions are needed because the means divide by the total length and the
				// formula reads the material's modulus and factor.
				if (Summenlaenge.CompareTo(0.0) > 0 && Werkstoff != null) {

					try
					{
						// Converts the weighted sums into mean inner diameter and mean wall
						// thickness.
						Summeninnendurchmesser = Summeninnendurchmesser / Summenlaenge;
						Summenwanddicke = Summenwanddicke / Summenlaenge;
						// 2027.0 is the RB constant that the KV and NV drain formulas also use.
						Double RB = 2027.0; //Referenzwasser = Trinkwasser
						Double E = Werkstoff.E_Modul;

						// Denominator: 0.1 × (Faktor / 100) × π/4 × L × di² × (di / (E × s) + 1 /
						// RB). In the example it is about 6438, and 200 / 6438 ≈ 0.031.
						double Wert = Summeninnendurchmesser / (E * Summenwanddicke);
						Wert = Wert + (1.0 / RB);
						Wert = Wert * 0.1 * (Werkstoff.Faktor / 100.0) * Math.PI / 4.0 * Summenlaenge * Math.Pow(Summeninnendurchmesser, 2);
						// The length-weighted diameter sum divided by that volume term gives the
						// minimum drop.
						Wert = Summeninnendurchmesserdurchseinerlaenge / Wert;

						return Wert;
					}
					catch { }
				}
			}

			// NaN marks the result as invalid; AktualisiereMindestdruckabfallBNV turns that into
			// GueltigeMindestdruckabfallvorgabe = false.
			return Double.NaN;
		}

		// Ruhephase: Druckabfallwerte

		private bool BenutzeDruckabfalltestminimum { get { return Pruefart == Pruefart.KV; } } // Suche Druckabfalltestminimum nur im KV-Prüfverfahren

		/// <summary>
		/// Ermittelt den minimalen Druck während der Druckabfallprüfung
		/// </summary>
		/// <returns>Anzeigewert der Aktualisierung</returns>
		private bool AktualisiereDruckabfalltestminimum()
		{
			// Finds the lowest corrected pressure between the drop-test start and end samples,
			// both bounds inclusive. Returns true if Druckabfalltestminimum changed. Without
			// measurements, a channel or a determined span, the stored value stays.
			Double minimumDruckabfalltest = Druckabfalltestminimum;

			// The channel index comes from the sensor number; -1 means the sensor is not recorded.
			Int32 idx = device.ChannelindexOfNumber(Drucksensor);
			// PhaseIstBestimmt checks that both marks form a usable span before any sample search.
			if (device.MesswerteVorhanden && (idx >= 0) && PhaseIstBestimmt(Druckabfalltestbeginn, Druckabfalltestende))
			{
				try {
					// If either mark has no sample index, nothing is scanned and the stored
					// minimum stays.
					Int32 messwertindexanfang = device.Messdaten.IndexOf(Druckabfalltestbeginn, false);
					Int32 messwertindexende = device.Messdaten.IndexOf(Druckabfalltestende, false);

					if ((messwertindexanfang >= 0) && (messwertindexende >= 0)) {
						NORDELIX.DL.Evaluation.Channels.Channel Channel = device.Channels[idx];
						MeasRecord Messsatz = device.Messdaten[messwertindexanfang];
						// The first sample seeds the minimum without a validity check; later
						// samples count only when valid.
						minimumDruckabfalltest = Channel.AdjustValue(Messsatz.GetVal(idx));

						for (int Wertindex = messwertindexanfang + 1; Wertindex <= messwertindexende; Wertindex++) {
							Messsatz = device.Messdaten[Wertindex];
							Double Wert = Channel.AdjustValue(Messsatz.GetVal(idx));
							if (NORDELIX.Sys.Core.IsValid(Wert)) { minimumDruckabfalltest = Math.Min(minimumDruckabfalltest, Wert); }
						}
					}
				}
				catch { }
			}

			// Compared before storing, so an unchanged minimum reports false.
			Boolean Result = Druckabfalltestminimum.CompareTo(minimumDruckabfalltest) != 0;
			if (Result) { Druckabfalltestminimum = minimumDruckabfalltest; }

			return Result;
		}

		/// <summary>
		/// Hole die Werte des Druckabfalls
		/// </summary>
		/// <returns>Anzeigewert der Aktualisierung</returns>
		private bool AktualisiereDruckabfallwerte()
		{
			// Reads drop-test start and end pressures, updates the KV minimum, and rebuilds the
			// measured difference. Returns true if any part changed.
			Double Stdr = device.HoleWert(Drucksensor, Druckabfalltestbeginn, Druckabfallstartdruck);
			Double Endr = device.HoleWert(Drucksensor, Druckabfalltestende, Druckabfallenddruck);

			// Both pressures are written together, and only when one differs.
			Boolean Modified = Druckabfallstartdruck.CompareTo(Stdr) != 0 || Druckabfallenddruck.CompareTo(Endr) != 0;
			if (Modified) {
				Druckabfallstartdruck = Stdr;
				Druckabfallenddruck = Endr;
			}

			// Only KV computes the minimum. The && skips the scan for the other kinds.
			Boolean AktualisiertvonTestminimum = BenutzeDruckabfalltestminimum && AktualisiereDruckabfalltestminimum();

			// Entweder Druckabfallenddruck oder den minimalen Druck des Druckabfalls (KV-Prüfung) nehmen
			Boolean AktualisiertvonDifferenz;
			// KV measures the drop down to the lowest pressure, the other kinds down to the end
			// pressure. For example, start 10.0, end 9.6 and minimum 9.4 give a KV difference
			// built from 10.0 and 9.4.
			GemesseneDruckabfallaenderung = BildeDifferenz(Druckabfallstartdruck, BenutzeDruckabfalltestminimum ? Druckabfalltestminimum : Druckabfallenddruck, GemesseneDruckabfallaenderung, out AktualisiertvonDifferenz);

			return Modified || AktualisiertvonTestminimum || AktualisiertvonDifferenz;
		}

		#region Druckbereich

		private bool AktualisiereAblassdruck()
		{
			// Returns true only when a new drain pressure was found and it differs from the stored
			// one.
			Boolean Aenderung = false;
			Int32 idxdruck = device.ChannelindexOfNumber(Drucksensor);
			Int32 idxmenge = device.ChannelindexOfNumber(Mengensensor);
			// Needs measurements, pressure and amount channels, and a determined drop-test span.
			if (device.MesswerteVorhanden && (idxdruck >= 0) && (idxmenge >= 0) && PhaseIstBestimmt(Druckabfalltestbeginn, Druckabfalltestende)) {

				// solange die Ablassmenge innerhalb der zulässigen Ablassmenge bleibt, wird der Ablassdruck aktuell gehalten
				try {
					// The allowed amount bounds the scan; if it is invalid the scan does not run.
					Double erlaubtemenge = ZulaessigeAblassmenge;
					Int32 wertindex_start = device.Messdaten.IndexOf(Druckabfalltestbeginn, false);
					Int32 wertindex_ende = device.Messdaten.IndexOf(Druckabfalltestende, false);

					// Both marks must map to sample indices.
					if (NORDELIX.Sys.Core.IsValid(erlaubtemenge) && (wertindex_start >= 0) && (wertindex_ende >= 0)) {
						NORDELIX.DL.Evaluation.Channels.Channel ChDruck = device.Channels[idxdruck];
						NORDELIX.DL.Evaluation.Channels.Channel ChMenge = device.Channels[idxmenge];

						// Starts from the stored pressure, so a scan that never gets past its
						// first sample keeps the old value.
						Double ablassdruck = Ablassdruck;
						// NaN marks that no offset reading has been taken yet; the first valid
						// amount reading becomes the zero point.
						Double offsetablassmenge = Double.NaN;

						// For example, with 500 allowed and readings 1000, 1200, 1450 and 1600,
						// the scan stops at 1600 and keeps the pressure recorded at 1450.
						for (int Wertindex = wertindex_start; Wertindex <= wertindex_ende; Wertindex++) {

							MeasRecord Messsatz = device.Messdaten[Wertindex];

							// Until a valid offset exists, each sample only tries to supply one,
							// so an invalid first reading moves the zero point to the next sample.
							if (NORDELIX.Sys.Core.IsValid(offsetablassmenge)) {
								Double ablassmenge = ChMenge.AdjustValue(Messsatz.GetVal(idxmenge));
								if (NORDELIX.Sys.Core.IsValid(ablassmenge)) {
									// The drained amount is measured relative to the zero point,
									// not as an absolute counter value.
									Double hwert = ablassmenge - offsetablassmenge;
									// The first sample that exceeds the allowed amount ends the
									// scan, so the pressure stays at the last sample within it.
									if (hwert.CompareTo(erlaubtemenge) > 0) { break; }

									Double druckwert = ChDruck.AdjustValue(Messsatz.GetVal(idxdruck));
									// Invalid pressures are skipped and do not replace the last
									// valid one.
									if (NORDELIX.Sys.Core.IsValid(druckwert)) { ablassdruck = druckwert; }
								}
							}
							else {
								// erstmaliger Mengenmesswert
								offsetablassmenge = ChMenge.AdjustValue(Messsatz.GetVal(idxmenge));
							}

						}
						// Compared before storing, so the result says whether cell 10029 needs a
						// refresh.
						Aenderung = Ablassdruck.CompareTo(ablassdruck) != 0;
						if (Aenderung) { Ablassdruck = ablassdruck; }
					}
				}
				catch { }
			}

			return Aenderung;
		}

		#endregion Druckbereich

		#region Auswertung

		/// <summary>
		/// Berechnet Kurzergebnis aus enthaltenen Prüfungsangaben (Ergebnisse)
		/// </summary>
		/// <returns>Status der Veränderung vom letzten Zustand</returns>
		private bool WerteDruckabfallpruefungAus()
		{
			// Recomputes the drop-test verdict and returns true if it flipped. With invalid inputs
			// the previous verdict stays.
			Boolean Neu = Druckabfalltestergebnis;

			switch (Pruefart)
			{
				// BNV passes when the measured drop exceeds the minimum drop.
				case Pruefart.BNV:
				{
					Double Luftblase = GemesseneDruckabfallaenderung;
					// The minimum is recomputed here rather than read, so section edits affect the
					// verdict right away.
					Double ErmittelterMindestdruckabfall = ErmittleMindestdruckabfallBNV();
					Double Mindestdruckabfall = ErmittelterMindestdruckabfall;
					// When the computed minimum is not positive, the stored minimum, possibly
					// typed into cell 10025, is used instead.
					if (!NORDELIX.Sys.Core.IsPositiveFloat(Mindestdruckabfall, true)) { Mindestdruckabfall = this.Mindestdruckabfall; }

					// A strict > comparison, so a drop equal to the minimum fails.
					if (NORDELIX.Sys.Core.IsValid(Luftblase) && NORDELIX.Sys.Core.IsValid(Mindestdruckabfall)) { Neu = Luftblase.CompareTo(Mindestdruckabfall) > 0; }

					break;
				}

				case Pruefart.KV:
				case Pruefart.NV:
				{
					// KV and NV pass when the drained amount is at most the allowed amount.
					Double Ablassmenge = GemesseneAblassmenge;
					Double ZulaessigeMenge = ZulaessigeAblassmenge;

					// <= makes an amount exactly at the limit pass; for example, 450 ml against
					// 450 ml passes.
					if (NORDELIX.Sys.Core.IsValid(Ablassmenge) && NORDELIX.Sys.Core.IsValid(ZulaessigeMenge)) { Neu = Ablassmenge.CompareTo(ZulaessigeMenge) <= 0; }

					break;
				}
			}
			// Compared before storing, so the caller can decide whether cell 10026 needs a
			// refresh.
			Boolean Aenderung = Neu != Druckabfalltestergebnis;
			Druckabfalltestergebnis = Neu;

			return Aenderung;
		}

		/// <summary>
		/// Fasst die Inhalte zweier Felder für eine Textausgabe zusammen
		/// </summary>
		/// <param name="success">ok == für normgerecht oder !ok == für ungenügend</param>
		/// <returns>Textfeldinhalt</returns>
		public String Druckabfallvergleichstext(Boolean success)
		{
			// Uses the current Pruefart; cells 10026 and 10044 call the private overload directly.
			return Druckabfallvergleichstext(Pruefart, success);
		}

		/// <summary>
		/// Fasst die Inhalte zweier Felder für eine Textausgabe zusammen
		/// </summary>
		/// <param name="pruefart">Die benutzte Prüfart</param>
		/// <param name="success">ok == für normgerecht oder !ok == für ungenügend</param>
		/// <returns>Textfeldinhalt</returns>
		private String Druckabfallvergleichstext(Pruefart pruefart, Boolean success)
		{
			// The BNV text compares measured drop with the minimum; success uses > and failure ≤,
			// the same comparison WerteDruckabfallpruefungAus uses.
			if (pruefart == Pruefart.BNV) {
				return success
						? Localization.Text(IDS.GemessenerDruckabfall) + " > " + Localization.Text(IDS.Mindestdruckabfall)
						: Localization.Text(IDS.GemessenerDruckabfall) + " ≤ " + Localization.Text(IDS.Mindestdruckabfall);
			} else {
				// KV and NV compare the drained amount with the allowed amount; success uses ≤.
				return success
						? Localization.Text(IDS.GemesseneAblassmenge) + " ≤ " + Localization.Text(IDS.ZulaessigeAblassmenge)
						: Localization.Text(IDS.GemesseneAblassmenge) + " > " + Localization.Text(IDS.ZulaessigeAblassmenge);
			}
		}

		private bool AktualisiereGemesseneAblassmenge()
		{
			// Returns true only when a new value was computed and differs from the stored one.
			bool Aenderung = false;

			// Without a discharge sensor the amount is entered by hand in cell 10027, which is
			// editable only then.
			if (Mengensensor > 0)
			{
				// Both drop-test marks must form a usable span before any reading is taken.
				if (PhaseIstBestimmt(Druckabfalltestbeginn, Druckabfalltestende))
				{
					try {
						// The empty default unit makes an unknown sensor count as millilitres.
						String Einheit = device.Sensoren.UnitOfNumber(Mengensensor, "");
						Double Anfangswert = device.HoleWert(Mengensensor, Druckabfalltestbeginn, Double.NaN);
						Double EndWert = device.HoleWert(Mengensensor, Druckabfalltestende, Double.NaN);

						if (NORDELIX.Sys.Core.IsValid(Anfangswert) && NORDELIX.Sys.Core.IsValid(EndWert)) {

							// Converts to millilitres: m³ or m3 × 1,000,000, l × 1000, anything
							// else × 1. For example, 0.00045 m³ gives 450 ml. The comparisons are
							// case-sensitive.
							double Cj = (String.Compare(Einheit, "m³") == 0) || (String.Compare(Einheit, "m3") == 0)
								? 1000.0 * 1000.0
								: (String.Compare(Einheit, "l") == 0)
									? 1000.0
									: 1.0; // gleich ml

							// The absolute difference makes the result independent of whether the
							// counter counts up or down.
							Cj *= Math.Abs(EndWert - Anfangswert); // bilde die Differenz

							// Compared before storing, so an unchanged amount keeps cell 10027 as
							// it is.
							Aenderung = GemesseneAblassmenge.CompareTo(Cj) != 0;
							if (Aenderung) { GemesseneAblassmenge = Cj; }

						}
					}
					catch { }
				}
			}

			return Aenderung;
		}

		private bool AktualisiereZulaessigeAblassmenge()
		{
			// Starts from the stored value, so a Pruefart outside the three cases leaves it
			// unchanged.
			Double NeueZulaessigkeitsmenge = ZulaessigeAblassmenge;

			// Each kind has its own formula: KV and NV include the pipe's expansion, BNV does not.
			switch (Pruefart)
			{
				case Pruefart.KV:  NeueZulaessigkeitsmenge = ErmittleZulaessigeAblassmengeKV(); break;
				case Pruefart.BNV: NeueZulaessigkeitsmenge = ErmittleZulaessigeAblassmengeBNV(); break;
				case Pruefart.NV:  NeueZulaessigkeitsmenge = ErmittleZulaessigeAblassmengeNV(); break;
			}

			// Double.CompareTo treats two NaN values as equal, so a value that stays invalid
			// reports no change.
			Boolean Aenderung = NeueZulaessigkeitsmenge.CompareTo(ZulaessigeAblassmenge) != 0;
			ZulaessigeAblassmenge = NeueZulaessigkeitsmenge;

			return Aenderung;
		}

		// KV

		/// <summary>
		///	Ermittelt für KV die zulässige Ablassmenge inkl. Leitungsweitung
		/// </summary>
		/// <returns>Ermittelte zulässige Ablassmenge</returns>
		private Double ErmittleZulaessigeAblassmengeKV()
		{
			// KV allowed drain amount. With a reference material it sums L × di² / 2027 and L ×
			// di³ / (E × s) over considered sections and scales by 0.1 × 1.05 × π/4 ×
			// Druckabsenkung. Without one it adds per-section values. Returns NaN when nothing
			// contributes.
			Double GesamtW = Double.NaN;

			// The same reference material decides P_ab in AktualisiereRuhedruckabsenkung, so both
			// use the same material.
			Material Werkstoff = Pruefungswerkstoff();
			if (Werkstoff == null) {

				// alle relevanten Abschnitte addieren
				for (int i = 0; i < AnzahlMaximalerAbschnitte; i++) {
					// A failure in one section is caught and skipped; the other sections still add
					// to the total.
					try {
						Section Section = (Section)Abschnitte[i];
						if (Section.Beruecksichtigen) {

							// This flag starts true when the wall thickness is above zero and is
							// cleared once a computed water volume has been used, so the formula
							// below runs only as a fallback.
							Boolean WandstaerkeIstNull = Section.Wanddicke.CompareTo(0.0) > 0;

							// Berechnung über das Leitungswasservolumen des Abschnitts ausführen
							Double GW = Section.GerechnetesWasservolumen();
							// A valid water volume per length from the section is scaled by the
							// length and added.
							if (NORDELIX.Sys.Core.IsValid(GW)) {
								GW *= Section.Laenge;
								GesamtW = NORDELIX.Sys.Core.Positify(GesamtW, 0.0) + GW;
								WandstaerkeIstNull = false;
							}
							// The fallback formula needs a material with a positive
							// Druckabsenkung; otherwise the section adds nothing.
							if (WandstaerkeIstNull) {

								Material AbschnittWerkstoff = Section.Material;
								if ((AbschnittWerkstoff != null) && NORDELIX.Sys.Core.IsPositiveFloat(AbschnittWerkstoff.Druckabsenkung, false)) {

									// Faktor is given in percent, so it is divided by 100.
									Double Rc= (AbschnittWerkstoff.Faktor / 100.0);
									Double RB = 2027.0; //Referenzwasser = Trinkwasser

									Double Emo = AbschnittWerkstoff.E_Modul;
									Double di = Section.Innendurchmesser;
									Double S = Section.Wanddicke;
									Double L = Section.Laenge;

									// Volume per bar: 0.1 × Rc × π/4 × di² × (1/RB + di / (E × s))
									// × L, the same formula ErmittleZulaessigeAblassmengeNV uses.
									GW = 0.1 * Rc * Math.PI / 4.0 * di * di * (1.0 / RB + di / (Emo * S)) * L;
									// Scaled by the material's pressure lowering instead of a
									// measured drop.
									GW *= AbschnittWerkstoff.Druckabsenkung;

									GesamtW = NORDELIX.Sys.Core.Positify(GesamtW, 0.0) + GW;
								}
							}
						}
					}
					catch { }
				}

			}
			else {

				// 1.05 takes the place of the material factor Rc in this branch.
				Double WasserFaktor = 1.05;
				Double WasserDichteRef = 2027.0;

				Double WasserLand = 0.0;

				for (int i = 0; i < AnzahlMaximalerAbschnitte; i++) {
					try {
						Section Section = (Section)Abschnitte[i];
						if (Section.Beruecksichtigen) {

							Material AbschnittWerkstoff = Section.Material;
							// A section without its own material uses the reference material's
							// modulus.
							double E_Modul = (AbschnittWerkstoff == null) ? Werkstoff.E_Modul : AbschnittWerkstoff.E_Modul;

							// Water term: di² × L / 2027 for each section, before the common
							// factor is applied.
							double AbschnittVolumenMin = Section.Innendurchmesser;
							     AbschnittVolumenMin *= AbschnittVolumenMin;
							     AbschnittVolumenMin *= Section.Laenge;
							     AbschnittVolumenMin /= WasserDichteRef;

							WasserLand += AbschnittVolumenMin;

							// Expansion term: di³ × L / (E × s); a zero modulus or thickness makes
							// it infinite, and no exception is raised for that.
							double AbschnittVolumenMax  = Section.Innendurchmesser;
								 AbschnittVolumenMax *= AbschnittVolumenMax;
								 AbschnittVolumenMax *= Section.Innendurchmesser;
								 AbschnittVolumenMax *= Section.Laenge;
								 AbschnittVolumenMax /= E_Modul * Section.Wanddicke;

							WasserLand += AbschnittVolumenMax;
						}
					}
					catch { }
				}

				try {
					// The common factor 0.1 × 1.05 × π/4 is applied once to the summed terms.
					GesamtW = 0.1* WasserFaktor * Math.PI / 4.0;
					GesamtW *= WasserLand;
					// Scaled by the reference material's Druckabsenkung, the same value
					// AktualisiereRuhedruckabsenkung writes to P_ab.
					GesamtW *= Werkstoff.Druckabsenkung;
				}
				catch { }
			}

			// NaN when no section contributed in the per-section branch; the reference branch
			// always assigns a number.
			return GesamtW;
		}

		// BNV

		/// <summary>
		/// Ermittelt für BNV die zulässige Ablassmenge ohne Leitungsweitung
		/// </summary>
		/// <returns>Ermittelte zulässige Ablassmenge</returns>
		private Double ErmittleZulaessigeAblassmengeBNV()
		{
			// BNV required drain amount: Σ L × di / 100 over considered sections with positive
			// inner diameter. For example, L 120 and di 150 give 180. NaN when no section
			// qualifies.
			Double GesamtW = Double.NaN;

			for (int Index = 0; Index < AnzahlMaximalerAbschnitte; Index++) {
				try {
					Section Section = (Section)Abschnitte[Index];
					if (Section.Beruecksichtigen && NORDELIX.Sys.Core.IsPositiveFloat(Section.Innendurchmesser, false)) {
						// The same per-section term as the numerator in
						// ErmittleMindestdruckabfallBNV.
						Double W = Section.Laenge * Section.Innendurchmesser / 100.0;
						GesamtW = NORDELIX.Sys.Core.Positify(GesamtW, 0.0) + W;
					}
				}
				catch { }
			}

			// Positify seeds the sum from NaN on the first contributing section.
			return GesamtW;
		}

		// NV

		/// <summary>
		/// Ermittelt für NV die zulässige Ablassmenge inkl. Leitungsweitung
		/// </summary>
		/// <returns>Ermittelte zulässige Ablassmenge</returns>
		private Double ErmittleZulaessigeAblassmengeNV()
		{
			// NV allowed drain amount. It multiplies each considered section's volume per bar by
			// the measured pressure drop and sums over sections with positive wall thickness and a
			// material. NaN when nothing contributes.
			Double GesamtW = Double.NaN;

			// Die gemessene Druckabfallaenderung muss positiv sein
			Double Druckabfallaenderung = IstAuswertung ? GemesseneDruckabfallaenderung : 1.0;
			// In an evaluation the measured drop must be positive; in planning a drop of 1.0 gives
			// the amount per unit of drop.
			if (NORDELIX.Sys.Core.IsPositiveFloat(Druckabfallaenderung, false)) {

				for (Int32 i = 0; i < AnzahlMaximalerAbschnitte; i++)
				{
					try {
						Section Abschnitt = (Section)Abschnitte[i];
						// Sections without positive wall thickness are skipped, because the
						// expansion term divides by it.
						if (Abschnitt.Beruecksichtigen && NORDELIX.Sys.Core.IsPositiveFloat(Abschnitt.Wanddicke, false)) {
							Material Material = Abschnitt.Material;
							if (Material != null) {

								Double Rc= (Material.Faktor / 100.0);
								Double RB = 2027.0; //Referenzwasser = Trinkwasser

								Double Emo = Material.E_Modul;
								Double di = Abschnitt.Innendurchmesser;
								Double S = Abschnitt.Wanddicke;
								Double L = Abschnitt.Laenge;

								// A zero modulus or thickness gives 0 instead of dividing by zero;
								// the thickness is already positive here, so the guard catches
								// mainly a zero modulus.
								Double W = (Emo == 0.0 || S == 0.0)
									? 0.0
									: 0.1 * Rc * Math.PI / 4.0 * di * di * (1.0 / RB + di / (Emo * S)) * L;
								// For example, a section worth 120 ml per bar with a measured 0.5
								// bar drop allows 60 ml.
								W *= Druckabfallaenderung;

								GesamtW = NORDELIX.Sys.Core.Positify(GesamtW, 0.0) + W;
							}
						}
					}
					catch { }
				}
			}

			// NaN when the measured drop is not positive or no section contributes.
			return GesamtW;
		}

		/// <summary>
		/// Recomputes the drop-test values and refreshes their cells. pressure selects pressures
		/// and the NV main-test result, discharge selects drain amounts, and force refreshes cells
		/// even when values are unchanged.
		/// </summary>
		void AktualisiereDruckabfallpruefung(bool pressure, bool discharge, bool force)
		{
			// For KV the drop test ends where the main test starts, and this must be set before
			// the values are read.
			if (Pruefart == Pruefart.KV) { Druckabfalltestende = Hauptpruefungsbeginn; }
			// The || evaluates the update first, so it always runs and force only widens the
			// refresh.
			if (pressure && (AktualisiereDruckabfallwerte() || force)) { UpdateEntry(10024); }
			// Measured and allowed amounts are refreshed together, because the verdict compares
			// them.
			if (discharge) {
				if (AktualisiereGemesseneAblassmenge() || force) { UpdateEntry(10027); }
				if (AktualisiereZulaessigeAblassmenge() || force) { UpdateEntry(10028); }
			}
			// For 404 the drain pressure feeds the BNV allowed main-test change, so a new drain
			// pressure cascades into cells 10039 and 10044.
			if (Pruefvorschrift == 404) { if (AktualisiereAblassdruck() || force) {
				UpdateEntry(10029);
				if (AktualisiereZulaessigeHauptdruckaenderung() || force) { UpdateEntry(10039); }
				if (WerteHauptpruefungAus() || force) { UpdateEntry(10044); }
				}
			}
			// NV main-test results depend on the drop-test pressures only when pressure values
			// were requested.
			if (pressure && (Pruefart == Pruefart.NV) && (WerteHauptpruefungAus() || force)) { UpdateEntry(10044); }
			// The drop-test verdict is rechecked last, after every input above.
			if (WerteDruckabfallpruefungAus() || force) { UpdateEntry(10026); }
		}

		#endregion Auswertung

		#endregion Druckabfallpruefung

		#region Hauptprüfung

		/// <summary>
		/// Liefert die Vorgabe der Hauptprüfungsdauer in Sekunden
		/// </summary>
		public Int32 Hauptpruefungsdauervorgabe()
		{
			// Main-test duration preset in seconds, or -1 when none applies. SuchePhasen,
			// AktualisiereZeitvorgaben and the NV rating use it.
			Int32 Pruefnorm = data.Vorschrift;

			// Switches on the raw Vorschrift number, not on TestnormID.
			switch (Pruefnorm)
			{
				case 403:
				case 405: {

					// Vorgabe des ersten berücksichtigten Abschnitts
					for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
					{
						// For 403 and 405 the first considered section with a preset of zero or
						// more decides.
						Section Section = (Section)Abschnitte[i];
						if (Section.Beruecksichtigen)
						{
							Int32 Dauer = Section.Hauptpruefungsdauervorgabe();
							if (Dauer >= 0) { return Dauer; }
						}
					}
					// -1 tells SuchePhasen to use the measurement end and AktualisiereBewertung to
					// count the duration as met.
					return -1; // keine Vorgabe
				}

				case 406:
				{
					// In evaluation records an extension lengthens 406 from 10800 to 16200
					// seconds; other variants always use 16200.
					if (data.Variante == NORDELIX.DORREVAN.Base.Variation.Auswertung) {
						return !MitVerlaengerung ? 10800      // 180 Minuten
						                         : 16200;     // 270 Minuten (mit Verlängerung)
					} else {
						return 16200;
					}
				}

				case 401:
				{
					if (data.Variante == NORDELIX.DORREVAN.Base.Variation.Auswertung) {
						return !MitVerlaengerung ? 1800      // 30 Minuten
						                         : 5400;     // 90 Minuten (mit Verlängerung)
					}
					// 401 outside evaluation records is always 1800 seconds.
					return 1800;
				}

				case 402: return 3600; // 60 Minuten
				case 404: return 3600; // 60 Minuten
			}

			// Any other Vorschrift gets 3600 seconds.
			return 3600;
		}

		/// <summary>
		/// Liefert den zulässigen Druckverlustkennwert der Hauptprüfung (NV)
		/// </summary>
		double Hauptpruefungsdruckverlustkennwert()
		{
			// NV allowed pressure loss in bar. NV_2004 and NV_2020 take it from the first
			// considered section with positive wall thickness, at STP. NV_EM uses fixed 0.1 or
			// 0.15 bar. Everything else gives NaN.
			TestnormID Pruefnorm = (TestnormID)Pruefvorschrift;
			switch (Pruefnorm)
			{
				case TestnormID.W400_NV_2004:
				case TestnormID.W400_NV_2020:
				{
					for (int i = 0; i < AnzahlMaximalerAbschnitte; i++)
					{
						try
						{
							NORDELIX.DORREVAN.W400.Section Section = (NORDELIX.DORREVAN.W400.Section)(Abschnitte[i]);
							if (Section.Beruecksichtigen && NORDELIX.Sys.Core.IsPositiveFloat(Section.Wanddicke, false))
							{
								// Section.Hauptpruefungsdruckverlustkennwert receives STP, so an
								// STP edit changes this value, which is why cell 2004 rechecks NV
								// results.
								Double ddwk = Section.Hauptpruefungsdruckverlustkennwert(STP);
								// An invalid section value becomes 1.0, so the first qualifying
								// section always ends the search.
								return NORDELIX.Sys.Core.IsValid(ddwk) ? ddwk : 1.0;
							}
						}
						catch { }
					}
					// No qualifying section leaves the switch and returns NaN.
					break;
				}
				// 0,10 bar bzw. 0,15 bar mit Verlängerung
				case TestnormID.W400_NV_EM : return !MitVerlaengerung ? 0.1 : 0.15;
			}
			// NaN tells AktualisiereZulaessigeHauptdruckaenderung to keep the stored allowed
			// change.
			return Double.NaN;
		}

		/// <summary>
		/// Liefert die zulässige Hauptdruckaenderung
		/// </summary>
		/// <returns>Anzeigewert der Aktualisierung</returns>
		private bool AktualisiereZulaessigeHauptdruckaenderung()
		{
			// Computes the allowed main-test pressure change for the current kind and stores it
			// only when it is valid and different. Returns true in that case, so a hand-entered
			// value stays while none can be computed.
			Double NeuerHauptdruckVerlustkennwert = Double.NaN;

			switch (Pruefart)
			{
				case Pruefart.KV: {

					// 30 mbar bzw. 250 mbar mit Verlängerung
					NeuerHauptdruckVerlustkennwert = MitVerlaengerung ? 250.0 : 30.0;
					if (NORDELIX.Sys.Core.IsValid(NeuerHauptdruckVerlustkennwert))
					{
						// The KV limit is given in mbar and converted into the pressure sensor's
						// unit; for example, 30 mbar becomes 0.03 when the sensor reports bar.
						String Einheit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");
						// Core.Druckumrechnung converts from mbar to the sensor unit, which
						// defaults to bar for an unknown sensor.
						NeuerHauptdruckVerlustkennwert = Core.Druckumrechnung(NeuerHauptdruckVerlustkennwert, "mbar", Einheit);
					}

					break;
				}

				case Pruefart.BNV: {

					// Differenz zwischen Hauptprüfungsbeginn und Ende der Druckabfallprüfung bzw. Ablassdruck

					Double Druckabfallenddruck = Pruefvorschrift == 404 ? Ablassdruck : this.Druckabfallenddruck;
					// BNV allows the difference between main-test start pressure and drop-test end
					// pressure, or the drain pressure for 404. For example, 9.8 and 9.5 allow 0.3.
					Double Druckabfallstartdruck = Hauptstartdruck;

					if (NORDELIX.Sys.Core.IsValid(Druckabfallenddruck) && NORDELIX.Sys.Core.IsValid(Druckabfallstartdruck))
					{
						// The absolute value makes the order of the two pressures irrelevant.
						NeuerHauptdruckVerlustkennwert = Math.Abs(Druckabfallstartdruck - Druckabfallenddruck);
						// The adapted DN 200 procedure halves the allowance; for example, 0.3
						// becomes 0.15.
						if (IstBNV_DN200 && AngepasstesVerfahren) { NeuerHauptdruckVerlustkennwert *= 0.5; }
					}

					break;
				}

				case Pruefart.NV: {

					// NV limits are in bar and are converted like the KV limit.
					NeuerHauptdruckVerlustkennwert = Hauptpruefungsdruckverlustkennwert();
					if (NORDELIX.Sys.Core.IsValid(NeuerHauptdruckVerlustkennwert))
					{
						String Einheit = device.Sensoren.UnitOfNumber(Drucksensor, "bar");
						// The conversion runs only for a valid value, so NaN passes straight to
						// the check below.
						NeuerHauptdruckVerlustkennwert = Core.Druckumrechnung(NeuerHauptdruckVerlustkennwert, "bar", Einheit);
					}

					break;
				}

			}

			// An invalid new value never overwrites the stored one.
			Boolean Aenderung = NORDELIX.Sys.Core.IsValid(NeuerHauptdruckVerlustkennwert) &&
			                    ZulaessigeHauptdruckaenderung.CompareTo(NeuerHauptdruckVerlustkennwert) != 0;

			if (Aenderung) { ZulaessigeHauptdruckaenderung = NeuerHauptdruckVerlustkennwert; }

			return Aenderung;
		}

		private bool BenutzeHauptdruckmaximum
		{
			get
			{
				// Decides whether the main-test change is measured from the highest pressure
				// instead of the start pressure. KV always does, BNV never does, and NV does
				// depending on the reference material.
				switch (Pruefart)
				{
					// KV always measures from the highest pressure reached during the main test.
					case Pruefart.KV: return true;
					case Pruefart.NV:
					{
						// NV without a reference material falls through to false.
						Material Referenz = Pruefungswerkstoff();
						if (Referenz != null) {
							// For 406 only GGG or ST_mit_ZM materials use the maximum.
							if (Pruefvorschrift == 406)
							{
								return ((Referenz.Werkstoff == Werkstoff.GGG) || (Referenz.Werkstoff == Werkstoff.ST_mit_ZM));
							}
							// Other NV procedures use the maximum for an unknown material group or
							// PEXa.
							Werkstoffgruppe Gruppe = Material.Gruppe(Referenz.Werkstoff);
							return ((Gruppe == Werkstoffgruppe.unbekannt) || (Gruppe == Werkstoffgruppe.PEXa));
						}
						break;
					}
				}

				// BNV and NV without a reference material use the start pressure.
				return false;
			}
		}

		/// <summary>
		/// NV tests that measure from the pressure maximum get a separate lowering mark. The
		/// Druckabsenkung availability and the visibility of cell 10031 follow this.
		/// </summary>
		public bool ZeigeDruckabsenkung { get { return (Pruefart == Pruefart.NV) && BenutzeHauptdruckmaximum; } }

		/// <summary>
		/// Hole die Druckwerte der Hauptprüfung aus den Messdaten
		/// </summary>
		/// <returns>Anzeigewert der Aktualisierung</returns>
		private bool AktualisiereHauptpruefdruckwerte()
		{
			// Reads main-test start and end pressures, refreshes the maximum where used, and
			// rebuilds the measured change. Returns true if any part changed.
			Double minimumHauptpruefung = device.HoleWert(Drucksensor, Hauptpruefungsbeginn, Hauptstartdruck);
			Double maximumHauptpruefung = device.HoleWert(Drucksensor, Hauptpruefungsende, Hauptenddruck);

			// Both pressures are written together, and only when one differs.
			Boolean Aenderung = Hauptstartdruck.CompareTo(minimumHauptpruefung) != 0 ||
			                    Hauptenddruck.CompareTo(maximumHauptpruefung) != 0;
			if (Aenderung) {
				Hauptstartdruck = minimumHauptpruefung;
				Hauptenddruck = maximumHauptpruefung;
			}

			// The && skips the maximum scan when the maximum is not used.
			Boolean MaximierungAktualisiert = BenutzeHauptdruckmaximum && AktualisiereHauptdruckmaximum();

			Boolean DifferenzAktualisiert;
			// For example, start 10.0, maximum 10.2 and end 10.05 give a KV difference built from
			// 10.2 and 10.05 instead of 10.0 and 10.05.
			GemesseneHauptdruckaenderung = BildeDifferenz(BenutzeHauptdruckmaximum ? Hauptdruckmaximum : Hauptstartdruck, Hauptenddruck, GemesseneHauptdruckaenderung, out DifferenzAktualisiert);

			return Aenderung || MaximierungAktualisiert || DifferenzAktualisiert;
		}

		/// <summary>
		/// Sets ZuegigerDruckaufbau from the span between pressurisation and saturation. Returns
		/// true if it flipped. An undetermined span changes nothing.
		/// </summary>
		private bool AktualisiereZuegigesDruckaufbringen()
		{
			// Uses the stored marks, not the phase list, so hand-edited times in cells 10008 and
			// 10011 count.
			if (PhaseIstBestimmt(Druckaufbau, Saettigungsphase)) {

				TimeSpan Unterschied = Saettigungsphase - Druckaufbau;

				// Less than 10 minutes counts as prompt; exactly 10 does not, as in SuchePhasen.
				Boolean Zuegig = Unterschied.TotalMinutes.CompareTo(10.0) < 0;
				Boolean Modified = ZuegigerDruckaufbau != Zuegig;
				if (Modified) { ZuegigerDruckaufbau = Zuegig; }

				return Modified;
			}
			return false;
		}

		/// <summary>
		/// Finds the highest corrected pressure between the main-test start and end samples, both
		/// bounds inclusive. Returns true if Hauptdruckmaximum changed; without measurements, a
		/// channel or a span, the stored value stays.
		/// </summary>
		private bool AktualisiereHauptdruckmaximum()
		{
			// Starts from the stored maximum, so a missing span keeps a hand-entered value from
			// cell 10042.
			Double maximumHauptdruck = Hauptdruckmaximum;

			Int32 idx = device.ChannelindexOfNumber(Drucksensor);
			// Cell 10042 is editable exactly when no pressure sensor is set or this span is
			// undetermined.
			if (device.MesswerteVorhanden && (idx >= 0) && PhaseIstBestimmt(Hauptpruefungsbeginn, Hauptpruefungsende))
			{
				try {
					Int32 messwertindexanfang = device.Messdaten.IndexOf(Hauptpruefungsbeginn, false);
					Int32 messwertindexende = device.Messdaten.IndexOf(Hauptpruefungsende, false);

					if ((messwertindexanfang >= 0) && (messwertindexende >= 0)) {

						NORDELIX.DL.Evaluation.Channels.Channel Channel = device.Channels[idx];
						MeasRecord Messsatz = device.Messdaten[messwertindexanfang];

						// The first sample seeds the maximum without a validity check; later
						// samples count only when valid.
						maximumHauptdruck = Channel.AdjustValue(Messsatz.GetVal(idx));

						for (int Wertindex = messwertindexanfang + 1; Wertindex <= messwertindexende; Wertindex++) {
							Messsatz = device.Messdaten[Wertindex];
							Double Wert = Channel.AdjustValue(Messsatz.GetVal(idx));
							// Math.Max keeps the largest valid reading.
							if (NORDELIX.Sys.Core.IsValid(Wert)) { maximumHauptdruck = Math.Max(maximumHauptdruck, Wert); }
						}
					}
				}
				catch { }
			}

			// Compared before storing, so an unchanged maximum reports false.
			Boolean Result = Hauptdruckmaximum.CompareTo(maximumHauptdruck) != 0;
			if (Result) { Hauptdruckmaximum = maximumHauptdruck; }

			return Result;
		}

		#region Hauptdruckaenderung

		/// <summary>
		/// Berechnet Kurzergebnis aus enthaltenen Prüfungsangaben (Ergebnisse)
		/// </summary>
		/// <returns>Status der Veränderung vom letzten Zustand</returns>
		private bool WerteHauptpruefungAus()
		{
			// Recomputes the main-test verdict and returns true if it flipped. With invalid inputs
			// the previous verdict stays.
			Boolean Neu = Hauptpruefungsergebnis;

			Double HDR = GemesseneHauptdruckaenderung;
			Double zulHDR = ZulaessigeHauptdruckaenderung;

			// <= makes a change exactly at the limit pass; for example, 0.03 against 0.03 passes.
			if (NORDELIX.Sys.Core.IsValid(HDR) && NORDELIX.Sys.Core.IsValid(zulHDR)) { Neu = (HDR.CompareTo(zulHDR) <= 0); }

			Boolean Aenderung = Neu != Hauptpruefungsergebnis;
			Hauptpruefungsergebnis = Neu;

			// In KV with an extension the sink criterion follows the main-test verdict. Without an
			// extension it stays as set in cell 10041.
			if (Pruefart == Pruefart.KV && MitVerlaengerung) { KvSinkkriterium = Hauptpruefungsergebnis; }

			return Aenderung;
		}

		/// <summary>
		/// Fasst den Inhalt eines Feldes für eine Textausgabe zusammen
		/// </summary>
		/// <param name="success">ok == für normgerecht oder !ok == für nicht normgerecht</param>
		/// <returns>Textfeldinhalt</returns>
		public String Hauptpruefungsvergleichstext(Boolean success)
		{
			// Uses the current Pruefart; cell 10044 calls the private overload directly.
			return Hauptpruefungsvergleichstext(Pruefart, success);
		}

		/// <summary>
		/// Fasst den Inhalt eines Feldes für eine Textausgabe zusammen
		/// </summary>
		/// <param name="pruefart">Die benutzte Prüfart</param>
		/// <param name="success">ok == für normgerecht oder !ok == für nicht normgerecht</param>
		/// <returns>Textfeldinhalt</returns>
		private String Hauptpruefungsvergleichstext(Pruefart pruefart, Boolean success)
		{
			// The text is the same for every Pruefart; the pruefart argument does not change it.
			return success
					? Localization.Text(IDS.GemesseneDruckaenderung) + " ≤ " + Localization.Text(IDS.ZulaessigeDruckaenderung)
					: Localization.Text(IDS.GemesseneDruckaenderung) + " > " + Localization.Text(IDS.ZulaessigeDruckaenderung);
		}

		#endregion Hauptdruckaenderung

		/// <summary>
		/// Recomputes the main test and refreshes its cells; force refreshes even unchanged cells.
		/// KV criteria cells are refreshed every time.
		/// </summary>
		private void AktualisiereHauptpruefung(bool force)
		{
			// Each update runs before its force check, so values are always recomputed.
			if (AktualisiereHauptpruefdruckwerte() || force) {
				UpdateEntry(10036);
				UpdateEntry(10037);
				UpdateEntry(10038);
				UpdateEntry(10042);
			}
			// The allowed change is recomputed after the pressures because for BNV it reads
			// Hauptstartdruck.
			if (AktualisiereZulaessigeHauptdruckaenderung() || force) { UpdateEntry(10039); }
			if (WerteHauptpruefungAus() || force) { UpdateEntry(10044); }
			// KV criteria cells are refreshed every time because WerteHauptpruefungAus may have
			// changed KvSinkkriterium.
			if (Pruefart == Pruefart.KV) {
				UpdateEntry(10040);
				UpdateEntry(10041);
			}
		}

		#endregion Hauptprüfung

		#endregion Prüfungen

		#region Plausibilität

		#region Prüfvorschrift

		/// <summary>
		/// Every W400 protocol can be rated.
		/// </summary>
		public override bool IstBewertbar { get { return true; } }

		/// <summary>
		/// The pressure sensor is the sensor for the test as a whole.
		/// </summary>
		public override Int32 TestSensor { get { return Drucksensor; } }

		#endregion Prüfvorschrift

		#region Bewertung

		/// <summary>
		/// Recomputes the evaluation and builds two flag sets: hv for the preliminary part and hp
		/// for the main test. Each check runs its update first, so the flags reflect current data.
		/// Non-evaluation records keep their ratings.
		/// </summary>
		public override void AktualisiereBewertung()
		{
			// Both sets start empty; each branch ORs in only the bits it proves.
			Bewertungen hv = Bewertungen.leer;
			Bewertungen hp = Bewertungen.leer;

			// Ratings are only rebuilt for evaluation records; others keep the ratings they were
			// loaded with.
			if (IstAuswertung) {

				// Each branch first marks the rating as produced, for example KV_Bewertet, so
				// Ergebnistext knows which checks apply.
				switch (Pruefart) {
					case Pruefart.KV: {
						// KV details: Detail1 relaxation of at least one hour, Detail2 prompt
						// pressurisation, Detail3 rest duration, Detail4 and Detail5 rest change
						// within 10 % to 20 % of STP, Detail6 a drop-test span of at most two
						// minutes.
						hv |= Bewertungen.Detailbewertung;
						if (EntspannungUeber1h) { hv |= Bewertungen.Detail1; }

						// Rechecks the prompt pressurisation from the stored marks before reading
						// the flag.
						AktualisiereZuegigesDruckaufbringen();
						if (ZuegigerDruckaufbau) { hv |= Bewertungen.Detail2; }

						// Refreshes the hold, rest and preliminary flags before they are read.
						WerteVorpruefungsphaseAus();
						if (HaltedauerEingehalten){ hv |= Bewertungen.ZeitEingehalten; }

						if (RuhedauerEingehalten) { hv |= Bewertungen.Detail3; }

						AktualisiereRuhedruckwerte();
						// For example, STP 10 with a rest change of 1.5 sets both Detail4 and
						// Detail5; 2.5 sets only Detail4.
						if (NORDELIX.Sys.Core.IsValid(Ruhedruckaenderung) && NORDELIX.Sys.Core.IsValid(STP)) {
							if (Ruhedruckaenderung.CompareTo(Mindestruhedruckaenderung) >= 0) { hv |= Bewertungen.Detail4; }
							if (Ruhedruckaenderung.CompareTo(Maximalruhedruckaenderung) <= 0) { hv |= Bewertungen.Detail5; }
						}

						// Detail6 is set when the span from drop-test start to main-test start is
						// at most 2 minutes; for example, 90 seconds qualifies.
						if (PhaseIstBestimmt(Druckabfalltestbeginn, Hauptpruefungsbeginn)) {
							TimeSpan InkorrRuheefekt = Hauptpruefungsbeginn - Druckabfalltestbeginn;
							if (InkorrRuheefekt.TotalMinutes.CompareTo(2.0) <= 0) { hv |= Bewertungen.Detail6; }
						}

						// Only the discharge part is recomputed here, without forcing cell
						// refreshes.
						AktualisiereDruckabfallpruefung(false, true, false);

						// The drop-test verdict decides the OK bit of the preliminary rating.
						if (Druckabfalltestergebnis) { hv |= Bewertungen.KV_Ok; }
						hv |= Bewertungen.KV_Bewertet;

						// Main-test values are recomputed before the duration and verdict are
						// read.
						AktualisiereHauptpruefung(false);

						if (PhaseIstBestimmt(Hauptpruefungsbeginn, Hauptpruefungsende)) {
							TimeSpan Hauptpruefungsdauer = Hauptpruefungsende - Hauptpruefungsbeginn;
							// KV needs 30 minutes of main test, or 90 with an extension, counting
							// an equal duration as met.
							if (MitVerlaengerung) {
								if (Hauptpruefungsdauer.TotalMinutes.CompareTo(90.0) >= 0) { hp |= Bewertungen.ZeitEingehalten; }
							} else {
								if (Hauptpruefungsdauer.TotalMinutes.CompareTo(30.0) >= 0) { hp |= Bewertungen.ZeitEingehalten; }
							}
						}

						if (Hauptpruefungsergebnis) { hp |= Bewertungen.KV_Ok; }
						hp |= Bewertungen.KV_Bewertet;
						break;
					}

					case Pruefart.BNV: {

						// BNV rates only the hold duration and the drop-test verdict in its
						// preliminary part.
						WerteVorpruefungsphaseAus();
						if (HaltedauerEingehalten) { hv |= Bewertungen.ZeitEingehalten; }

						// Discharge only, as in KV.
						AktualisiereDruckabfallpruefung(false, true, false);

						if (Druckabfalltestergebnis) { hv |= Bewertungen.BNV_Ok; }
						hv |= Bewertungen.BNV_Bewertet;

						AktualisiereHauptpruefung(false);

						// BNV requires 60 minutes of main test.
						if (PhaseIstBestimmt(Hauptpruefungsbeginn, Hauptpruefungsende)) {
							TimeSpan Hauptpruefungsdauer = Hauptpruefungsende - Hauptpruefungsbeginn;
							if (Hauptpruefungsdauer.TotalMinutes.CompareTo(60.0) >= 0) { hp |= Bewertungen.ZeitEingehalten; }
						}

						if (Hauptpruefungsergebnis) { hp |= Bewertungen.BNV_Ok; }
						hp |= Bewertungen.BNV_Bewertet;
						break;
					}

					case Pruefart.NV: {
						// NV marks a detailed rating so that Ergebnistext checks Detail1 and
						// Detail2.
						hv |= Bewertungen.Detailbewertung;

						WerteVorpruefungsphaseAus();
						if (HaltedauerEingehalten) { hv |= Bewertungen.ZeitEingehalten; }

						// Detail1 repeats the hold result and Detail2 carries the preliminary
						// duration, which Ergebnistext reports as separate failures.
						if (HaltedauerEingehalten) { hv |= Bewertungen.Detail1; }

						// The preliminary duration was refreshed by WerteVorpruefungsphaseAus
						// above.
						if (VorpruefungsdauerEingehalten) { hv |= Bewertungen.Detail2; }

						AktualisiereDruckabfallpruefung(false, true, false);

						if (Druckabfalltestergebnis) { hv |= Bewertungen.NV_Ok; }
						hv |= Bewertungen.NV_Bewertet;

						AktualisiereHauptpruefung(false);

						// A negative preset counts the main-test duration as met; otherwise the
						// measured span must reach it.
						Int32 HauptpruefungsdauerSoll = Hauptpruefungsdauervorgabe();
						// -1 comes from 403 and 405 when no considered section gives a preset.
						if (HauptpruefungsdauerSoll < 0) { hp |= Bewertungen.ZeitEingehalten; }
						else {
							if (PhaseIstBestimmt(Hauptpruefungsbeginn, Hauptpruefungsende)) {
								TimeSpan Hauptpruefungsdauer = Hauptpruefungsende - Hauptpruefungsbeginn;
								if (Hauptpruefungsdauer.TotalSeconds.CompareTo(HauptpruefungsdauerSoll) >= 0) { hp |= Bewertungen.ZeitEingehalten; }
							}
						}

						if (Hauptpruefungsergebnis) { hp |= Bewertungen.NV_Ok; }
						hp |= Bewertungen.NV_Bewertet;
						break;
					}
				}
				// Stores the flag sets; ConvertTo_NORDELIX3 writes them out as bytes.
				VP_Bewertung = (Int32)hv;
				HP_Bewertung = (Int32)hp;
			}
		}

		// liefert den Ergebnistext aus den Bewertungen
		public override String Ergebnistext(Boolean inshort = false) {

			// Reports the first failed check, in a fixed order per Pruefart, and then checks the
			// main test. An unrated record gives an empty string.
			Bewertungen hv = (Bewertungen)VP_Bewertung;

			// Each branch reads its checks only when its own _Bewertet bit is set, so ratings from
			// another kind are ignored.
			switch (Pruefart) {

				case Pruefart.KV: {

					// finde Fehler in KV-Prüfung
					if (hv.HasFlag(Bewertungen.KV_Bewertet)) {
						// Checks run in phase order, so the first failing phase is the one
						// reported.
						if (!hv.HasFlag(Bewertungen.Detail1)) { return Localization.Text(IDS.EntspannungsphaseZuKurz); }
						if (!hv.HasFlag(Bewertungen.Detail2)) { return Localization.Text(IDS.ZeitZumAufbringenDesPruefdrucksUeberschritten); }
						if (!hv.HasFlag(Bewertungen.ZeitEingehalten)) { return Localization.Text(IDS.HaltedauerNichtEingehalten); }
						if (!hv.HasFlag(Bewertungen.Detail3)) { return Localization.Text(IDS.RuhedauerNichtEingehalten); }
						// Both rest-change bits must be set; a change outside 10 % to 20 % of STP
						// gives one message.
						if (!hv.HasFlag(Bewertungen.Detail4) || !hv.HasFlag(Bewertungen.Detail5)) { return Localization.Text(IDS.LeitungNichtAusreichendEntlueftet); }
						if (!hv.HasFlag(Bewertungen.Detail6)) { return Localization.Text(IDS.Druckabfallpruefung) + ": " + Localization.Text(IDS.PruefvorgabenNichtEingehalten); }
						// TestOk is a mask; the drop test failed when none of its bits are set.
						if ((hv & Bewertungen.TestOk) == 0) { return Localization.Text(IDS.Druckabfallpruefung) + ": " + Localization.Text(IDS.nichtbestanden); }
					}
					break;
				}

				case Pruefart.BNV: {

					// BNV reports a failed drop test as insufficient venting.
					if (hv.HasFlag(Bewertungen.BNV_Bewertet)) {
						if (!hv.HasFlag(Bewertungen.ZeitEingehalten)) { return Localization.Text(IDS.HaltedauerNichtEingehalten); }
						if ((hv & Bewertungen.TestOk) == 0) { return Localization.Text(IDS.LeitungNichtAusreichendEntlueftet); }
					}
					break;
				}

				case Pruefart.NV: {

					if (hv.HasFlag(Bewertungen.NV_Bewertet)) {

						// Records without the detailed bit are checked only for the combined hold
						// time.
						if (hv.HasFlag(Bewertungen.Detailbewertung)) {

							// finde Fehler der separaten NV-Zeitmarker
							if (!hv.HasFlag(Bewertungen.Detail1)) { return Localization.Text(IDS.HaltedauerNichtEingehalten); }

							if (!hv.HasFlag(Bewertungen.Detail2)) { return Localization.Text(IDS.Vorpruefung) + ": " + Localization.Text(IDS.PruefvorgabenNichtEingehalten); }
						} else {

							// finde Fehler der Vorprüfung
							if (!hv.HasFlag(Bewertungen.ZeitEingehalten)) { return Localization.Text(IDS.HaltedauerNichtEingehalten); }
						}

						// Reached only when every preliminary time check passed.
						if ((hv & Bewertungen.TestOk) == 0) { return Localization.Text(IDS.Druckabfallpruefung) + ": " + Localization.Text(IDS.nichtbestanden); }
					}
					break;
				}
			}

			// The same variable is reused for the main-test rating.
			hv = (Bewertungen)HP_Bewertung;

			// A main-test rating with none of the bits in 0x54 counts as not rated, and the text
			// stays empty.
			if (((Int32)hv & 0x54) > 0) { // bewertet?

				// finde Fehler in allen Prüfungen
				if (!hv.HasFlag(Bewertungen.ZeitEingehalten)) { return Localization.Text(IDS.PruefzeitNichtEingehalten); }
				// Time is checked before tightness, so an overly short main test is reported
				// first.
				if ((hv & Bewertungen.TestOk) == 0) { return Localization.Text(IDS.NachPruefnormUndicht); } // Nicht OK
				return Localization.Text(IDS.NachPruefnormDicht); // OK
			}
			// Empty when neither part produced a message.
			return "";
		}

		#endregion Bewertung

		#endregion Plausibilität

		#region Seitenbeschreibungen

		/// <summary>
		/// The durations page shows whether the times are presets or user-defined.
		/// </summary>
		public override String PageDetail(int pageid)
		{
			// Page 4000 is the durations page created in AddPagesRLBK4.
			if (pageid == 4000)
			{
				return ZeitenAenderbar ? Localization.Text(IDS.benutzerdefiniert) : Localization.Text(IDS.Standard);
			}
			// All other pages use the base description.
			return base.PageDetail(pageid);
		}

		#endregion Seitenbeschreibungen

		#region Parameterhandling

		/// <summary>
		/// Answers one request for one cell. args.ID picks the cell and args.Func the request
		/// (type, title, get, set, consequence and others). Requests not handled here go to
		/// base.ParamFunc. Consequence branches recompute dependent values and refresh their cells.
		/// </summary>
		public override void ParamFunc(ParamArgs args)
		{
			// Cell IDs match those added in the AddPages methods and ErstelleAbschnitt.
			switch (args.ID)
			{
				// The base class handles the procedure cell.
				case 101: // Prüfart
					// After the base writes the new value, data.Pruefart is refreshed from the
					// derived Pruefart, because it depends on data.Vorschrift.
					if (args.Func == NORDELIX.Params.PFCT.Set) { base.ParamFunc(args); data.Pruefart = (int)this.Pruefart; }
					else { base.ParamFunc(args); }
					break;

				#region Protokollkopf

				// The date cell is always editable; in evaluations a change revalidates the date.
				case 1001:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Editable: args.StateVal = true; break;
						// ValidiereDatum is called with false and only in evaluation records.
						case NORDELIX.Params.PFCT.Consequence : if (IstAuswertung) { ValidiereDatum(false); } break;
						default: base.ParamFunc(args); break;
					}
					break;

				#endregion Protokollkopf

				#region Prüfsensoren

				#region Prüfungsdrucksensor

				// Sensor cells show the device's sensor list. Get and Set translate between list
				// index and sensor number.
				case 2001:
					switch (args.Func) {
						// FixedList makes the cell offer only the entries in Options.
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.FixedList; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Pruefsensor); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = device.Sensoren.TitleOfNumber(Drucksensor); break;
						case NORDELIX.Params.PFCT.Options     : args.Options = device.Sensoren.Titles; break;
						// Get returns the list position of the stored sensor number.
						case NORDELIX.Params.PFCT.Get         : args.IntVal = device.Sensoren.IndexOfNumber(Drucksensor); break;
						// Set stores the sensor number at the chosen list position.
						case NORDELIX.Params.PFCT.Set         : Drucksensor = device.Sensoren.NumberOfIndex(args.IntVal); break;
						// Changing the pressure sensor changes units and measured pressures, so
						// every pressure-based value and its cell is refreshed, with force.
						case NORDELIX.Params.PFCT.Consequence : {

							// Abhängige Aktualisierungen der Prüfdruckanzeige:
							UpdateEntry(2004); // STP (Prüfdruck)
							// STP, MDP and P_ab show the sensor's unit, so their cells are
							// refreshed even outside evaluations.
							UpdateEntry(2005); // MDP
							UpdateEntry(2006); // Druckabsenkung

							// Measured values exist only in evaluations; planning records only
							// need the unit refresh.
							if (IstAuswertung) {
								// Abhängige Aktualisierungen der Druckabfallprüfung

								AktualisiereRuhedruckwerte();

								UpdateEntry(10020); // gem. Druckänderung

								// Forces drop-test cells to refresh even when values are
								// unchanged, because units may have changed.
								AktualisiereDruckabfallpruefung(true, false, true);

								// Abhängige Aktualisierungen der Hauptprüfung
								AktualisiereHauptpruefung(true);

							}
							// Hints are rebuilt because the new sensor may not report bar.
							AktualisiereHinweise();
							break;
						}

						default: base.ParamFunc(args); break;
					}
					break;

				#endregion Prüfungsdrucksensor

				#region Wasserzählersensor

				// The water sensor cell works like the pressure sensor cell; a change recomputes
				// water amounts in evaluations and rebuilds hints.
				case 2002:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.FixedList; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Wassermengensensor); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = device.Sensoren.TitleOfNumber(Wassersensor); break;
						case NORDELIX.Params.PFCT.Options     : args.Options = device.Sensoren.Titles; break;
						case NORDELIX.Params.PFCT.Get         : args.IntVal = device.Sensoren.IndexOfNumber(Wassersensor); break;
						case NORDELIX.Params.PFCT.Set         : Wassersensor = device.Sensoren.NumberOfIndex(args.IntVal); break;
						// Hints run in planning as well, so a wrong unit is shown before any
						// measurement.
						case NORDELIX.Params.PFCT.Consequence : if (IstAuswertung) { AktualisiereWassermengenauswertung(); } AktualisiereHinweise(); break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				#endregion Wasserzählersensor

				#region Ablassmengensensor

				// The discharge sensor cell; in evaluations a change recomputes drain amounts with
				// forced refresh.
				case 2003:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.FixedList; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Ablassmengensensor); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = device.Sensoren.TitleOfNumber(Mengensensor); break;
						case NORDELIX.Params.PFCT.Options     : args.Options = device.Sensoren.Titles; break;
						case NORDELIX.Params.PFCT.Get         : args.IntVal = device.Sensoren.IndexOfNumber(Mengensensor); break;
						case NORDELIX.Params.PFCT.Set         : Mengensensor = device.Sensoren.NumberOfIndex(args.IntVal); break;
						// Only the discharge part is recomputed, because pressures do not depend
						// on this sensor.
						case NORDELIX.Params.PFCT.Consequence : if (IstAuswertung) { AktualisiereDruckabfallpruefung(false, true, true); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				#endregion Ablassmengensensor

				#endregion Prüfsensoren

				#region Prüfparameter

				#region STP / Druckabsenkung

				// STP is a float in the pressure sensor's unit; -1 digits leaves precision to the
				// UI.
				case 2004:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type           : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title          : args.TextVal = Localization.Text(IDS.STP); break;
						case NORDELIX.Params.PFCT.Detail         : args.TextVal = FloatAsDetail(args.ID); break;
						// The -1 digits value also appears for MDP and P_ab.
						case NORDELIX.Params.PFCT.Digits         : args.IntVal = -1; break;
						// The unit follows the pressure sensor, defaulting to bar.
						case NORDELIX.Params.PFCT.Unit           : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable       : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get            : args.FloatVal = STP; break;
						case NORDELIX.Params.PFCT.Set            : STP = args.FloatVal; break;
						// STP feeds the KV rest range and the NV section loss values, so
						// evaluations refresh those cells.
						case NORDELIX.Params.PFCT.Consequence    : {

							// Planning records have no results to update.
							if (IstAuswertung) {
								switch (Pruefart) {
									// KV: zulässige Ruhedruckänderung ist abhängig von STP
									case Pruefart.KV: UpdateEntry(10021); break; // zul. Druckänderung

									// NV: Druckabfalltest ist abhängig von STP
									case Pruefart.NV:

										// The NV drop-test verdict is rechecked first, then the
										// allowed main-test change, which depends on STP.
										if (WerteDruckabfallpruefungAus()) { UpdateEntry(10026); } // Prüfungsergebnis

										// Hauptdruckaenderung ist abhängig von STP
										if (AktualisiereZulaessigeHauptdruckaenderung()) {
											UpdateEntry(10039); // zul. Druckänderung

											// NV: Hauptprüfungsergebnis ist abhängig von zulässigem HDW
											if (WerteHauptpruefungAus()) { UpdateEntry(10044); } // Prüfungsergebnis
										}

										break;
								}
							}

							break;
						}

						default: base.ParamFunc(args); break;
					}
					break;

				#endregion STP / Druckabsenkung

				#region MDP

				// MDP has no dependent values; edits are only stored.
				case 2005:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.MDP); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = -1; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = MDP; break;
						case NORDELIX.Params.PFCT.Set         : MDP = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				#endregion MDP

				#region P_ab (nur KV)

				// P_ab can be typed in, but AktualisiereRuhedruckabsenkung overwrites it for KV
				// when the material or a section gives a value.
				case 2006:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druckabsenkung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = -1; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Ruhedruckabsenkung; break;
						// A typed value stays until the next recompute of P_ab.
						case NORDELIX.Params.PFCT.Set         : Ruhedruckabsenkung = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				#endregion P_ab (nur KV)

				#endregion Prüfparameter

				#region Prüfungsdauer

				// Cell 4001 switches between preset and user-defined durations.
				case 4001:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.benutzerdefiniert); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = ZeitenAenderbar; break;
						case NORDELIX.Params.PFCT.Set         : ZeitenAenderbar = args.StateVal; break;
						// Switching back to presets reapplies them at once, for RLBK4 only.
						case NORDELIX.Params.PFCT.Consequence : if (AktualisiereZeitvorgaben()) { AktualisiereZeitvorgabeneingaben(); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				// KV skip mode; a change rebuilds hints because turning it off adds a note.
				case 4002:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Ueberspringen); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = Ueberspringenmodus; break;
						case NORDELIX.Params.PFCT.Set         : Ueberspringenmodus = args.StateVal; break;
						// No value depends on the skip mode inside this class.
						case NORDELIX.Params.PFCT.Consequence : AktualisiereHinweise(); break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				// Duration cells store seconds and show hh:mm:ss.
				case 4003:
					switch (args.Func) {
						// Duration cells take integer seconds through IntVal.
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title	: args.TextVal = Localization.Text(IDS.Entspannungsphase); break;
						case NORDELIX.Params.PFCT.Unit	: args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						// Detail text formats the stored seconds; for example, 3600 reads
						// 01:00:00.
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(Entspannungsdauer, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = Entspannungsdauer; break;
						case NORDELIX.Params.PFCT.Set	: Entspannungsdauer = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				// Pressurisation duration; presets set it to 600 seconds.
				case 4004:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title	: args.TextVal = Localization.Text(IDS.Druckaufbau); break;
						case NORDELIX.Params.PFCT.Unit	: args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(Aufbringdauer, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = Aufbringdauer; break;
						case NORDELIX.Params.PFCT.Set	: Aufbringdauer = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				// Hold duration; in evaluations WerteHaltephaseAus overwrites it with the preset.
				case 4005:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title	: args.TextVal = Localization.Text(IDS.DruckHalten); break;
						case NORDELIX.Params.PFCT.Unit	: args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(Haltedauer, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = Haltedauer; break;
						case NORDELIX.Params.PFCT.Set	: Haltedauer = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				// Rest duration; WerteRuhephaseAus forces it to 3600 for KV.
				case 4006:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title	: args.TextVal = Localization.Text(IDS.Ruhephase); break;
						case NORDELIX.Params.PFCT.Unit	: args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(Ruhedauer, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = Ruhedauer; break;
						case NORDELIX.Params.PFCT.Set	: Ruhedauer = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				// Lowering or drop-test duration, titled by Pruefart.
				case 4007:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						// The same stored value appears as lowering in KV and as drop test
						// otherwise.
						case NORDELIX.Params.PFCT.Title : args.TextVal = (Pruefart == Pruefart.KV) ? Localization.Text(IDS.Druckabsenkung) : Localization.Text(IDS.Druckabfallpruefung); break;
						case NORDELIX.Params.PFCT.Unit : args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(Absenkdauer, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = Absenkdauer; break;
						case NORDELIX.Params.PFCT.Set	: Absenkdauer = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				// Main-test duration, stored as HP_Pruefzeit.
				case 4008:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type	: args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable	: args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title : args.TextVal = Localization.Text(IDS.Hauptpruefung); break;
						case NORDELIX.Params.PFCT.Unit : args.TextVal = "hh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits	: args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Detail	: args.TextVal = Text.SecondsToStr(HP_Pruefzeit, TimeFormat.hhmmss); break;
						case NORDELIX.Params.PFCT.Get	: args.IntVal = HP_Pruefzeit; break;
						case NORDELIX.Params.PFCT.Set	: HP_Pruefzeit = args.IntVal; break;
						default				: base.ParamFunc(args); break;
					}
					break;

				#endregion Prüfungsdauer

				#region Prüfungsergebnisse

				#region Vorprüfung

				#region ≥ Kategorie: Vorbereitung/Prüfungsbeginn (0)
				// Category header for the preparation group; its title depends on Pruefart.
				case 10001:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Category; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						// KV groups relaxation and hold, BNV saturation, and NV preparation.
						case NORDELIX.Params.PFCT.Title       : switch (Pruefart) {
								case Pruefart.KV: args.TextVal = Localization.Text(IDS.EntspannungsUndDruckhaltephase); break;
								case Pruefart.BNV: args.TextVal = Localization.Text(IDS.Saettigungsphase); break;
								default: args.TextVal = Localization.Text(IDS.Vorbereitung); break;
							}
							break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				#region Sonnenmaßnahme
				// Plain state cell; no value depends on it.
				case 10005:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Sonnenmassnahme); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = MassnahmenGegenSonne; break;
						case NORDELIX.Params.PFCT.Set         : MassnahmenGegenSonne = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Sonnenmaßnahme

				#region Leitung molchenen/spuelen
				#region Leitung gespült
				// Plain state cells for flushing and pigging; values are only stored.
				case 10002:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type     : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title    : args.TextVal = Localization.Text(IDS.LeitungGespuelt); break;
						case NORDELIX.Params.PFCT.Get      : args.StateVal = LeitungGespuelt; break;
						case NORDELIX.Params.PFCT.Set      : LeitungGespuelt = args.StateVal; break;
						default                       : base.ParamFunc(args); break;
					}
					break;
				#endregion Leitung gespült

				#region Leitung gemolcht
				case 10003:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type     : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title    : args.TextVal = Localization.Text(IDS.LeitungGemolcht); break;
						case NORDELIX.Params.PFCT.Get      : args.StateVal = LeitungGemolcht; break;
						case NORDELIX.Params.PFCT.Set      : LeitungGemolcht = args.StateVal; break;
						default                       : base.ParamFunc(args); break;
					}
					break;
				#endregion Leitung gemolcht

				#region Molchen nicht erforderlich
				case 10004:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type     : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title    : args.TextVal = Localization.Text(IDS.MolchenNichtErforderlich); break;
						case NORDELIX.Params.PFCT.Get      : args.StateVal = MolchenNichtErforderlich; break;
						case NORDELIX.Params.PFCT.Set      : MolchenNichtErforderlich = args.StateVal; break;
						default                       : base.ParamFunc(args); break;
					}
					break;
				#endregion Molchen nicht erforderlich
				#endregion Leitung molchenen/spuelen
				#endregion ≥ Kategorie: Vorbereitung/Prüfungsbeginn (0)

				#region ≥ Kategorie: Entspannung + Druckhaltung/Vorprüfung (1+10)

				#region Entspannungsphase
				#region Sonderkriterium >1 h (KV)
				// The relaxation check is computed by SuchePhasen.
				case 10007:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type     : args.Type = ParamType.State; break;
						// Editable only while the relaxation span is undetermined; otherwise it
						// follows the measured marks.
						case NORDELIX.Params.PFCT.Editable : args.StateVal = !PhaseIstBestimmt(Entspannungsphase, Druckaufbau); break;
						case NORDELIX.Params.PFCT.Title    : args.TextVal = Localization.Text(IDS.Entspannungsphase1h); break;
						case NORDELIX.Params.PFCT.Get      : args.StateVal = EntspannungUeber1h; break;
						case NORDELIX.Params.PFCT.Set      : EntspannungUeber1h = args.StateVal; break;
						default                       : base.ParamFunc(args); break;
					}
					break;
				#endregion Sonderkriterium >1 h
				#endregion Entspannungsphase

				#region Angepasstes Verfahren (nur BNV bis DN 200)
				// The adapted procedure applies only to BNV DN 200 tests.
				case 10006:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						// Both editability and visibility follow IstBNV_DN200, so the cell
						// disappears for other tests.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = IstBNV_DN200; break;
						case NORDELIX.Params.PFCT.Visible     : args.StateVal = IstBNV_DN200; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.ZusaetzlicheSaettigungsphase); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = AngepasstesVerfahren; break;
						case NORDELIX.Params.PFCT.Set         : AngepasstesVerfahren = args.StateVal; break;
						// Turning the adapted procedure on or off changes the hold preset and
						// halves or restores the allowed main-test change, so both chains are
						// recomputed.
						case NORDELIX.Params.PFCT.Consequence : {
							WerteVorpruefungsphaseAus();
							UpdateEntry(10012);
							UpdateEntry(10013);
							if (AktualisiereZulaessigeHauptdruckaenderung()) { UpdateEntry(10039); }
							if (WerteHauptpruefungAus()) { UpdateEntry(10044); }
							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Angepasstes Verfahren (nur BNV bis DN 200)

				#region Druckaufbau
				// Pressurisation time mark.
				case 10008:
					switch (args.Func) {
						// TimeMark cells exchange times through DateTimeVal.
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druckaufbau); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Druckaufbau.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Druckaufbau; break;
						case NORDELIX.Params.PFCT.Set         : Druckaufbau = args.DateTimeVal; break;
						// A new pressurisation time changes the KV prompt-pressurisation flag and
						// the water scan window.
						case NORDELIX.Params.PFCT.Consequence : {
							// Only KV shows cell 10009, so the flag is refreshed only there.
							if ((Pruefart == Pruefart.KV) && (AktualisiereZuegigesDruckaufbringen())) { UpdateEntry(10009); } // Zügiges Aufbringen
							// The water scan starts at pressurisation, so its amounts are
							// recomputed for 404.
							AktualisiereWassermengenauswertung();
							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Druckaufbau

				#region Zügiges Aufbringen
				// Hand override of the prompt-pressurisation flag;
				// AktualisiereZuegigesDruckaufbringen replaces it when both marks are determined.
				case 10009:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type     : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title    : args.TextVal = Localization.Text(IDS.ZuegigesAufbringen); break;
						case NORDELIX.Params.PFCT.Get      : args.StateVal = ZuegigerDruckaufbau; break;
						case NORDELIX.Params.PFCT.Set      : ZuegigerDruckaufbau = args.StateVal; break;
						default                       : base.ParamFunc(args); break;
					}
					break;
				#endregion Zügiges Aufbringen

				#region Vorprüfung
				#region ≥ Kategorie: Vorprüfung/Druckhaltung (10)

				#region 1. Sättigungsphase/Druckhaltung
				// First hold or saturation mark; NV titles it as the first of two holds.
				case 10011:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// Only NV has a second hold, so only NV numbers this one.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = ((Pruefart == Pruefart.NV) ? "1. " : "") + Localization.Text(IDS.DruckHalten); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Saettigungsphase.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Saettigungsphase; break;
						case NORDELIX.Params.PFCT.Set         : Saettigungsphase = args.DateTimeVal; break;
						// The saturation mark ends the pressurisation, starts the hold and ends
						// the water scan window, so all three are recomputed.
						case NORDELIX.Params.PFCT.Consequence : {
							if ((Pruefart == Pruefart.KV) && AktualisiereZuegigesDruckaufbringen()) { UpdateEntry(10009); }

							// Sichtbarkeitssteuerung
							WerteVorpruefungsphaseAus();
							UpdateEntry(10012);
							UpdateEntry(10013);
							// The water scan ends at saturation.
							AktualisiereWassermengenauswertung();
							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion 1. Sättigungsphase/Druckhaltung

				#region Haltedauer
				// Read-only display of the hold preset; it has no Set case, so a set request goes
				// to base.
				case 10012:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Duration; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break; // wird aus der Vorgabe ermittelt
						// NV titles name the table source for 403 and a minimum for the other NV
						// procedures.
						case NORDELIX.Params.PFCT.Title       : {
							if (Pruefart == Pruefart.NV) {
								args.TextVal = Pruefvorschrift == 403
									? Localization.Text(IDS.Haltedauer) + " (" + Localization.Text(IDS.lautTabelle) + ")"
									: Localization.Text(IDS.Mindesthaltedauer);
							} else {
								args.TextVal = Localization.Text(IDS.Haltedauer);
							}
							break;
						}
						// Three hour digits because BNV holds of 24 hours do not fit hh.
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = "hhh:mm:ss"; break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 3; break;
						// For example, 86400 seconds reads 024:00:00.
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Text.SecondsToStr(Haltedauer, TimeFormat.hhhmmss); break;
						case NORDELIX.Params.PFCT.Get         : args.IntVal = Haltedauer; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Haltedauer

				#region Druck gehalten
				// Hold met; editable only while the hold span is undetermined.
				case 10013:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						// HaltephaseIstBestimmt uses the same span as WerteHaltephaseAus.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = !HaltephaseIstBestimmt; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.DruckGehalten); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = HaltedauerEingehalten; break;
						case NORDELIX.Params.PFCT.Set         : HaltedauerEingehalten = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Druck gehalten

				#region Pumpenanschluss
				// The same flag is the KV pump-connection check and the BNV/NV first pump
				// criterion; only the title changes.
				case 10014:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// The title follows Pruefart, while the value is the shared Pumpkriterium1
						// flag.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.KV) ? Localization.Text(IDS.PumpenanschlussEntfernt) : Localization.Text(IDS.Pumpkriterium1); break;
						// Layout 2 is used with Get supplying text along with the state, as in the
						// other criterion cells.
						case NORDELIX.Params.PFCT.Layout      : args.IntVal = 2; break;
						// Get returns the title text with the state for this layout.
						case NORDELIX.Params.PFCT.Get         : args.StateVal = Pumpkriterium1; args.TextVal = (Pruefart == Pruefart.KV) ? Localization.Text(IDS.PumpenanschlussEntfernt) : Localization.Text(IDS.Pumpkriterium1); break;
						case NORDELIX.Params.PFCT.Set         : Pumpkriterium1 = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Pumpenanschluss
				#endregion ≥ Kategorie: Vorprüfung/Druckhaltung (10)

				#region Wassermenge (nur BNV)
				#region 1. Wassermenge (nur BNV)
				// First water amount, between 1 and 2 bar; it can be typed in, and an edit
				// recomputes the air content.
				case 10015:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						// The window matches the 1 and 2 thresholds in AktualisiereWassermengen.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Wassermenge) + " (1..2 bar)"; break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						// Digits follow the water sensor, -1 when the sensor is unknown.
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Wassersensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Wassersensor, "m³"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Wassermenge1; break;
						case NORDELIX.Params.PFCT.Set         : Wassermenge1 = args.FloatVal; break;
						// The air content sums both amounts, so it is rechecked after each edit.
						case NORDELIX.Params.PFCT.Consequence : if (AktualisiereLuftanteil()) { UpdateEntry(10017); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion 1. Wassermenge

				#region 2. Wassermenge
				// Second amount, between 2 and 3 bar, with the same follow-up as the first.
				case 10016:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Wassermenge) + " (2..3 bar)"; break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Wassersensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Wassersensor, "m³"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Wassermenge2; break;
						case NORDELIX.Params.PFCT.Set         : Wassermenge2 = args.FloatVal; break;
						case NORDELIX.Params.PFCT.Consequence : if (AktualisiereLuftanteil()) { UpdateEntry(10017); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion 2. Wassermenge

				#region Luftanteil
				// Air content is read-only and computed by AktualisiereLuftanteil.
				case 10017:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Luftanteil); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						// One decimal place, as a percent.
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 1; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = "%"; break;
						// Read-only; it has no Set case.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = this.Luftanteil; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Luftanteil

				#endregion Wassermenge (nur BNV)
				#endregion Vorprüfung

				#endregion ≥ Kategorie: Entspannung + Druckhaltung/Vorprüfung (1+10)
				#endregion Vorprüfung

				#region Druckabfallpruefung

				#region ≥ Kategorie: Druckabfallpruefung (10) / NV: Vorprüfung + Druckhaltung (10+100)

				#region Kategorie Druckabfallpruefung/(NV: Vorprüfung + Druckhaltung)
				// Category header; NV combines preliminary test and hold.
				case 10010:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Category; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						// Title only, not editable.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.NV) ? Localization.Text(IDS.Vorpruefung) + "/" + Localization.Text(IDS.Druckhaltung) : Localization.Text(IDS.Vorpruefung); break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				// Drop-test category; KV names it rest and lowering.
				case 10018:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Category; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						// Title only, not editable.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.KV) ? Localization.Text(IDS.Ruhephase) + "/" + Localization.Text(IDS.Druckabsenkung) : Localization.Text(IDS.Druckabfallpruefung); break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Kategorie Druckabfallpruefung/(NV: Vorprüfung + Druckhaltung)

				#region Ruhephase (nur KV)

				// KV rest-phase mark.
				case 10019:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Ruhephase); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Ruhephase.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Ruhephase; break;
						case NORDELIX.Params.PFCT.Set         : Ruhephase = args.DateTimeVal; break;
						// The rest start ends the KV hold and starts the rest phase, so hold, rest
						// and rest pressures are recomputed.
						case NORDELIX.Params.PFCT.Consequence : {

							WerteVorpruefungsphaseAus();

							UpdateEntry(10012);
							UpdateEntry(10013);

							// Cell 10020 is refreshed only if the rest pressures changed.
							if (AktualisiereRuhedruckwerte()) {
								UpdateEntry(10020); // gem. Druckänderung
							}
							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;

				// Measured rest change; read-only, written by AktualisiereRuhedruckwerte.
				case 10020:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						// Not editable, but a Set request still stores the value.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Ruhedruckaenderung; break;
						case NORDELIX.Params.PFCT.Set         : Ruhedruckaenderung = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				// Allowed rest change range derived from STP; read-only.
				case 10021:
					switch (args.Func) {
						// The Range type returns two values, the lower and upper bound.
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Range; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = RangeAsDetail(args.ID, "..."); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						// For example, STP 10 gives 1.0 to 2.0; NaN when STP is not positive.
						case NORDELIX.Params.PFCT.Get         : args.FloatVal1 = Mindestruhedruckaenderung; args.FloatVal2 = Maximalruhedruckaenderung; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Ruhephase (nur KV)

				#region Druckabfalltestbeginn
				// Drop-test start mark; the title reads lowering for KV, drop test for NV and
				// start for BNV.
				case 10022:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// The same mark gets three titles because it plays three roles.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.KV)
							? Localization.Text(IDS.Druckabsenkung)
							: Pruefart == Pruefart.NV
								? Localization.Text(IDS.Druckabfallpruefung)
								: Localization.Text(IDS.Beginn);
							break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Druckabfalltestbeginn.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Druckabfalltestbeginn; break;
						case NORDELIX.Params.PFCT.Set         : Druckabfalltestbeginn = args.DateTimeVal; break;
						// The drop-test start ends the BNV and NV hold, ends the KV rest phase and
						// starts the drop test, so every dependent chain is recomputed.
						case NORDELIX.Params.PFCT.Consequence : {

							// Sichtbarkeitssteuerung
							WerteVorpruefungsphaseAus();

							// The KV hold ends at the rest phase, so only BNV and NV refresh the
							// hold cells.
							if (Pruefart != Pruefart.KV) {
								// NV, BNV
								UpdateEntry(10012);
								UpdateEntry(10013);
							}

							// For KV the rest ends here, so the rest pressures change.
							if (AktualisiereRuhedruckwerte()) { UpdateEntry(10020); }
							AktualisiereWassermengenauswertung();
							// Pressures and discharge are both recomputed, without forcing
							// refreshes.
							AktualisiereDruckabfallpruefung(true, true, false);
							break;

						}
						default                     : base.ParamFunc(args); break;
					}
					break;

				// Drop-test end mark, titled as pressurisation because BNV and NV end the drop
				// test with the second pressurisation.
				case 10023:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// SuchePhasen sets this mark from the second pressurisation.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druckaufbau); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Druckabfalltestende.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Druckabfalltestende; break;
						case NORDELIX.Params.PFCT.Set         : Druckabfalltestende = args.DateTimeVal; break;
						// A new end changes pressures and drained amount.
						case NORDELIX.Params.PFCT.Consequence : AktualisiereDruckabfallpruefung(true, true, false); break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Druckabfalltestbeginn

				#region Druckabfallpruefung
				#region gemessende Druckaenderung
				// Measured drop-test change; read-only.
				case 10024:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = GemesseneDruckabfallaenderung; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion gemessende Druckaenderung

				#region Mindestdruckabfall (nur BNV)
				// BNV minimum drop; editable only while no valid value can be computed.
				case 10025:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Mindestdruckabfall); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						// Once a valid minimum is computed it replaces any typed value, so the
						// cell locks.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = !GueltigeMindestdruckabfallvorgabe; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Mindestdruckabfall; break;
						case NORDELIX.Params.PFCT.Set         : Mindestdruckabfall = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Mindestdruckabfall (nur BNV)

				#region Ablassmenge
				#region gemessende Ablassmenge
				// Drained amount in ml.
				case 10027:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.GemesseneAblassmenge); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 0; break;
						// The unit is fixed to ml because AktualisiereGemesseneAblassmenge
						// converts into it.
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = "ml"; break;
						// Editable only without a discharge sensor; with one, the value comes from
						// the counter.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = (Mengensensor <= 0); break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = GemesseneAblassmenge; break;
						case NORDELIX.Params.PFCT.Set         : GemesseneAblassmenge = args.FloatVal; break;
						// The verdict compares this amount, so it is rechecked after an edit.
						case NORDELIX.Params.PFCT.Consequence : if (WerteDruckabfallpruefungAus()) { UpdateEntry(10026); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion gemessende Ablassmenge

				#region zulässige Ablassmenge
				// Allowed or required drain amount in ml; read-only.
				case 10028:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						// BNV calls the value required, since there the drained amount only enters
						// through the minimum drop.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.BNV) ? Localization.Text(IDS.ErforderlicheAblassmenge) : Localization.Text(IDS.ZulaessigeAblassmenge); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 0; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = "ml"; break;
						// Read-only, though a Set request still stores the value.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = ZulaessigeAblassmenge; break;
						case NORDELIX.Params.PFCT.Set         : ZulaessigeAblassmenge = args.FloatVal; break;
						case NORDELIX.Params.PFCT.Consequence : if (WerteDruckabfallpruefungAus()) { UpdateEntry(10026); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion zulässige Ablassmenge
				#endregion Ablassmenge

				#region Ablassdruck
				// Drain pressure for Vorschrift 404; it can be typed in.
				case 10029:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						// The bullet marks it as a detail of the drain amount above.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = " • " + Localization.Text(IDS.Druck); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						// Editable, so the pressure can be corrected by hand.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Ablassdruck; break;
						case NORDELIX.Params.PFCT.Set         : Ablassdruck = args.FloatVal; break;
						// The BNV allowed main-test change uses this pressure for 404, so the
						// main-test chain is recomputed.
						case NORDELIX.Params.PFCT.Consequence : {
							if (AktualisiereZulaessigeHauptdruckaenderung()) { UpdateEntry(10039); }
							if (WerteHauptpruefungAus()) { UpdateEntry(10044); }
							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Ablassdruck

				#region Vergleich Druckabfall
				// Drop-test verdict as a two-entry list: index 0 failed, index 1 passed.
				case 10026:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.FixedList; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Vergleich); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Druckabfallvergleichstext(Pruefart, Druckabfalltestergebnis); break;
						// The option order must match Get and Set, with the failed text first.
						case NORDELIX.Params.PFCT.Options     : List<String> Ergebnisse = new List<string>(2) { Druckabfallvergleichstext(Pruefart, false), Druckabfallvergleichstext(Pruefart, true) }; args.Options = Ergebnisse; break;
						// Get and Set translate between the list index and the verdict flag.
						case NORDELIX.Params.PFCT.Get         : args.IntVal = Druckabfalltestergebnis ? 1 : 0; break;
						case NORDELIX.Params.PFCT.Set         : Druckabfalltestergebnis = (args.IntVal == 1); break; // Prüfung
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Vergleich Druckabfall
				#endregion Druckabfallpruefung

				#endregion  ≥ Kategorie: Druckabfallpruefung (10) / NV: Vorprüfung + Druckhaltung (10+100)

				#region NV Druckabfall

				#region ≥ Kategorie: Druckabfallpruefung Kurzverfahren (90)

				#region 2. Sättigungsphase
				// NV second-hold mark; no values depend on it here.
				case 10030:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// The title numbers this mark as the second hold.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = "2." + Localization.Text(IDS.DruckHalten); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = ZweiteHaltephase.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = ZweiteHaltephase; break;
						case NORDELIX.Params.PFCT.Set         : ZweiteHaltephase = args.DateTimeVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion 2. Sättigungsphase

				#region Druckabsenkung
				// NV lowering mark, visible only when ZeigeDruckabsenkung holds.
				case 10031:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						// Visibility follows the same rule as the mark's availability.
						case NORDELIX.Params.PFCT.Visible     : args.StateVal = ZeigeDruckabsenkung; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druckabsenkung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Druckabsenkung.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Druckabsenkung; break;
						case NORDELIX.Params.PFCT.Set         : Druckabsenkung = args.DateTimeVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Druckabsenkung

				#endregion ≥ Kategorie: Druckabfallpruefung Kurzverfahren (90)

				#endregion NV Druckabfall

				#endregion Druckabfallpruefung

				#region Hauptpruefung

				#region ≥ Kategorie: Hauptpruefung (100)

				#region Kategorie Hauptpruefung
				// Main-test category; KV names it the contraction tightness test.
				case 10032:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Category; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						// Title only, not editable.
						case NORDELIX.Params.PFCT.Title       : args.TextVal = (Pruefart == Pruefart.KV) ? Localization.Text(IDS.DichtheitspruefungNachKontraktion) : Localization.Text(IDS.Hauptpruefung); break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Kategorie Hauptpruefung

				#region Prüfungsphase: Hauptpruefung

				#region Beginn, Ende
				// Main-test start mark.
				case 10033:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Beginn); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Hauptpruefungsbeginn.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Hauptpruefungsbeginn; break;
						case NORDELIX.Params.PFCT.Set         : Hauptpruefungsbeginn = args.DateTimeVal; break;
						// A new main-test start also ends the KV drop test, so that test is
						// recomputed before the main test.
						case NORDELIX.Params.PFCT.Consequence : {

							// Only KV couples the two marks.
							if (Pruefart == Pruefart.KV) {
								Druckabfalltestende = Hauptpruefungsbeginn;
								AktualisiereDruckabfallpruefung(true, true, false);
							}

							// The main test is always recomputed, without forcing refreshes.
							AktualisiereHauptpruefung(false);
							break;
						}
						default                     : base.ParamFunc(args); break;
					}
					break;

				// Main-test end mark; an edit recomputes the main test.
				case 10034:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.TimeMark; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Ende); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Hauptpruefungsende.ToString("G"); break;
						case NORDELIX.Params.PFCT.Get         : args.DateTimeVal = Hauptpruefungsende; break;
						case NORDELIX.Params.PFCT.Set         : Hauptpruefungsende = args.DateTimeVal; break;
						// The end changes pressures, maximum and change, so the whole main test is
						// recomputed.
						case NORDELIX.Params.PFCT.Consequence : AktualisiereHauptpruefung(false); break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Beginn, Ende

				#region gestarteter Druck
				// Main-test start pressure; read-only display.
				case 10036:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druck); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Hauptstartdruck; break;
						case NORDELIX.Params.PFCT.Set         : Hauptstartdruck = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;

				// Main-test end pressure; read-only display.
				case 10037:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Druck); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Hauptenddruck; break;
						case NORDELIX.Params.PFCT.Set         : Hauptenddruck = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion gestarteter Druck

				#region Hoechstpunkt
				// Highest main-test pressure; editable only without a pressure sensor or while the
				// main-test span is undetermined.
				case 10042:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Hoechstpunkt); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						// Matches the conditions under which AktualisiereHauptdruckmaximum keeps
						// the stored value.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = (Drucksensor <= 0) || !PhaseIstBestimmt(Hauptpruefungsbeginn, Hauptpruefungsende); break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = Hauptdruckmaximum; break;
						case NORDELIX.Params.PFCT.Set         : Hauptdruckmaximum = args.FloatVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Hoechstpunkt

				#region Druckaenderung
				#region gemessene Druckaenderung
				// Measured main-test change; an edit rechecks the verdict.
				case 10038:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.GemesseneDruckaenderung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = false; break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = GemesseneHauptdruckaenderung; break;
						case NORDELIX.Params.PFCT.Set         : GemesseneHauptdruckaenderung = args.FloatVal; break;
						// The verdict compares this value, so it is rechecked.
						case NORDELIX.Params.PFCT.Consequence : if (WerteHauptpruefungAus()) { UpdateEntry(10044); } break;
						default                     : base.ParamFunc(args); break;
					}
					break;
				#endregion gemessene Druckaenderung

				#region zulaessige Druckaenderung
				// Allowed main-test change; editable except for NV, where the value comes from
				// section data.
				case 10039:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.Float; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = FloatAsDetail(args.ID); break;
						case NORDELIX.Params.PFCT.Digits      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Unit        : args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "bar"); break;
						// For NV the value comes from the sections and STP, so typing is blocked.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = (Pruefart != Pruefart.NV); break;
						case NORDELIX.Params.PFCT.Get         : args.FloatVal = ZulaessigeHauptdruckaenderung; break;
						case NORDELIX.Params.PFCT.Set         : ZulaessigeHauptdruckaenderung = args.FloatVal; break;
						// A typed allowance rechecks the verdict.
						case NORDELIX.Params.PFCT.Consequence : if (WerteHauptpruefungAus()) { UpdateEntry(10044); } break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion zulaessige Druckaenderung
				#endregion Druckaenderung

				#region Verlaengerung
				// Extension toggle; editable only for 401 and 406.
				case 10035:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						// Matches VerlaengerungMoeglich, which SuchePhasen also uses.
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = VerlaengerungMoeglich; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = " + " + Localization.Text(IDS.Verlaengerung); break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = this.MitVerlaengerung; break;
						case NORDELIX.Params.PFCT.Set         : this.MitVerlaengerung = args.StateVal; break;
						// The extension changes the allowed change, the verdict and the available
						// marks, so all three are refreshed.
						case NORDELIX.Params.PFCT.Consequence : {

							// zul. Differenz und Ergebnis verändern sich durch Änderung dieses Wertes
							if (AktualisiereZulaessigeHauptdruckaenderung()) { UpdateEntry(10039); }
							if (WerteHauptpruefungAus()) { UpdateEntry(10044); }

							// Verfügbarkeit der Zeitmarken (Sichtbarkeitssteuerung)
							AktualisiereZeitmarkenverfuegbarkeit();

							break;
						}
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Verlaengerung

				#endregion Prüfungsphase: Hauptpruefung

				#region Pruefungsverfahren KV
				#region Verlaufkriterium (nur KV)
				// KV progress criterion; hand-set state, with title text returned by Get.
				case 10040:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.W400_KV_Verlaufkriterium); break;
						case NORDELIX.Params.PFCT.Layout      : args.IntVal = 2; break;
						// Layout 2 returns both state and text through Get.
						case NORDELIX.Params.PFCT.Get         : args.StateVal = KvVerlaufkriterium; args.TextVal = Localization.Text(IDS.W400_KV_Verlaufkriterium); break;
						case NORDELIX.Params.PFCT.Set         : KvVerlaufkriterium = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Verlaufkriterium (nur KV)

				#region Sinkkriterium (nur KV)
				// KV sink criterion; WerteHauptpruefungAus overwrites it with an extension.
				case 10041:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.W400_KV_Sinkkriterium1) + " " + Localization.Text(IDS.W400_KV_Sinkkriterium2); break;
						case NORDELIX.Params.PFCT.Layout      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = KvSinkkriterium; args.TextVal = Localization.Text(IDS.W400_KV_Sinkkriterium1) + " " + Localization.Text(IDS.W400_KV_Sinkkriterium2); break;
						case NORDELIX.Params.PFCT.Set         : KvSinkkriterium = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Sinkkriterium (nur KV)
				#endregion Prüfungsverfahren KV
				#region Pruefungsverfahren NV
				#region Pumpkriterium (nur NV)
				// NV pump criterion; hand-set state.
				case 10043:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.W400_B_NV_Pumpkriterium); break;
						case NORDELIX.Params.PFCT.Layout      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = NvPumpkriterium; args.TextVal = Localization.Text(IDS.W400_B_NV_Pumpkriterium); break;
						case NORDELIX.Params.PFCT.Set         : NvPumpkriterium = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Pumpkriterium (nur NV)

				#region Vergleich Hauptpruefung
				// Main-test verdict as a two-entry list: index 0 failed, index 1 passed.
				case 10044:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.FixedList; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.Vergleich); break;
						case NORDELIX.Params.PFCT.Detail      : args.TextVal = Hauptpruefungsvergleichstext(Pruefart, Hauptpruefungsergebnis); break;
						case NORDELIX.Params.PFCT.Options     : List<String> Ergebnisse = new List<string>() { Hauptpruefungsvergleichstext(Pruefart, false), Hauptpruefungsvergleichstext(Pruefart, true) }; args.Options = Ergebnisse; break;
						// Get and Set use the same index order as the options.
						case NORDELIX.Params.PFCT.Get         : args.IntVal = Hauptpruefungsergebnis ? 1 : 0; break;
						case NORDELIX.Params.PFCT.Set         : Hauptpruefungsergebnis = (args.IntVal == 1); break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Vergleich Hauptpruefung

				#region Sinkkriterium (nur NV)
				// NV sink criterion; hand-set state.
				case 10045:
					switch (args.Func) {
						case NORDELIX.Params.PFCT.Type        : args.Type = ParamType.State; break;
						case NORDELIX.Params.PFCT.Editable    : args.StateVal = true; break;
						case NORDELIX.Params.PFCT.Title       : args.TextVal = Localization.Text(IDS.W400_B_NV_Sinkkriterium); break;
						case NORDELIX.Params.PFCT.Layout      : args.IntVal = 2; break;
						case NORDELIX.Params.PFCT.Get         : args.StateVal = NvSinkkriterium; args.TextVal = Localization.Text(IDS.W400_B_NV_Sinkkriterium); break;
						case NORDELIX.Params.PFCT.Set         : NvSinkkriterium = args.StateVal; break;
						default                          : base.ParamFunc(args); break;
					}
					break;
				#endregion Sinkkriterium (nur NV)
				#endregion Pruefungsverfahren NV
				#endregion ≥ Kategorie: Hauptpruefung (100)
				#endregion Hauptpruefung
				#endregion Prüfungsergebnisse

				#region Prüfungskurzbewertung
				#region ≥ Kategorie: Prüfungskurzbewertung (10n)

				#region Vergleich Kurzbewertung
				case 10046:
					break;
				#endregion Vergleich Kurzbewertung
				#endregion ≥ Kategorie: Prüfungskurzbewertung (10n)

				#endregion Prüfungskurzbewertung

				// Cells not listed here, such as the sections' own cells, go to the base class.
				default                 : base.ParamFunc(args); break;
			}
		}

		#endregion Parameterhandling


		#region Truhen

		// Indizes der Zeitmarken

		public static class Phasenindex
		{
			/// <summary>
			/// Positions in data.Zeitmarken. Zeitmarkentitel, ZeitmarkenParamID and the NORDELIX3
			/// phase slots all rely on this numbering, so changing a value breaks their mapping.
			/// </summary>
			public const int Entspannung	= 0;
			public const int Druckaufbau	= 1;
			public const int Saettigung		= 2;
			public const int Ruhephase		= 3;
			public const int Druckabfall	= 4;
			public const int Druckabfallende= 5;
			public const int Saettigung2	= 6;
			public const int Druckabsenkung	= 7;
			public const int Hauptpruefung	= 8;
			public const int Verlaengerung	= 9;
			public const int Druckablass	= 10;
		}

		#endregion Truhen

	} // Protocol
}
