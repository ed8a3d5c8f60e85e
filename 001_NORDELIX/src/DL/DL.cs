/*
 * Holds process-wide settings and turns activity identifiers into localized display texts.
 * Settings is a static class of public writable fields with fixed defaults, so any caller can
 * change a value and every later reader in the process sees it. Activity wraps one ActivityID, and
 * both of its instance methods forward to the static Description method. Description looks up each
 * text through Localization.Text, so the result follows the language Localization is set to at the
 * time of the call.
 */
using System;

namespace NORDELIX.DL
{
	/// <summary>
	/// No field here is readonly, and no field is set in a constructor, so each value is its
	/// initializer until code assigns a new one.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Dialogart vor der Datenübertragung zu NORDELIX
		/// </summary>
		public static PreConfirmation ReadDataPreConfirmation;

		// version
		public static Version ProgVersion = new Version(4, 0);
		// Gerätenummer
		public static string ProgSerialNumber = "";
		/// <summary>
		/// Sonderbetriebsmodus des Anzeigeprogramms
		/// </summary>
		public static bool Bootmode = false;
		public static bool AlwaysReadN5Linearisation = false;

		/// <summary>
		/// XModem-Modus
		/// </summary>
		public static XModemMode XModemMode = XModemMode.Auto;

		/// <summary>
		/// A plain integer defaulting to 1, separate from the XModemMode enum field above.
		/// </summary>
		public static int XModemStartMode = 1;

		public static bool TimeSynchronization = true;

		/// <summary>
		/// NX-Bootloader-Konfiguration erlaubt
		/// </summary>
		public static bool NX_BootConfAllowed = false;

		/// <summary>
		/// ReadData-Protokollierung
		/// </summary>
		public static bool ReadDataLog = false;

		/// <summary>
		/// Integer setting, default 0.
		/// </summary>
		public static int ReadDataRequestMode = 0;

		/// <summary>
		/// Both this value and ReadDataMaxErrors default to 3.
		/// </summary>
		public static int ReadDataMaxRequest = 3;
		public static int ReadDataMaxErrors = 3;

		/// <summary>
		/// Off by default, like the other boolean switches here apart from TimeSynchronization.
		/// </summary>
		public static bool ReadDataErrorResetAllowed = false;
	}

	/// <summary>
	/// A value type whose only state is ID, so default(Activity) carries the ActivityID enum's zero
	/// value.
	/// </summary>
	public struct Activity
	{
		public ActivityID ID;

		/// <summary>
		/// Same as Description(ID, true).
		/// </summary>
		public string LongDescription()
		{
			return Description(ID, true);
		}

		public string ShortDescription()
		{
			return Description(ID, false);
		}

		/// <summary>
		/// For most IDs ALong false gives a short label and true a longer text. Send activities
		/// build their long text from the short one, e.g. SendVariables gives Text(SendeAnsGeraet)
		/// + ": " + Text(Variables).
		/// </summary>
		public static string Description(ActivityID AID, bool ALong)
		{
			switch (AID)
			{
				case ActivityID.IdentifyDevice:
					if (!ALong)
					{
						return Localization.Text(IDS.Geraeteklasse);
					}
					else
					{
						return Localization.Text(IDS.ErmittleGeraeteklasse);
					}

				// Both branches return the same text, so the flag makes no difference for this ID.
				case ActivityID.IdentityCheck:
					if (!ALong)
					{
						return Localization.Text(IDS.Identitaetspruefung);
					}
					else
					{
						return Localization.Text(IDS.Identitaetspruefung);
					}

				case ActivityID.ConnectWithDevice:
					if (!ALong)
					{
						return Localization.Text(IDS.Verbinde);
					}
					else
					{
						return Localization.Text(IDS.Stelle_Verbindung_mit_Gerät_her);
					}

				case ActivityID.ReadHeader:
					if (!ALong)
					{
						return Localization.Text(IDS.Header);
					}
					else
					{
						return Localization.Text(IDS.Lese_Kennsatz);
					}

				// ReadSCR, SendSCR and ReadSysCfg share the SystemParameters short label, while
				// SendSysCfg uses Systemkonfiguration. Read and send pairs generally share a short
				// label, so short texts alone do not tell these activities apart.
				case ActivityID.ReadSCR:
					if (!ALong)
					{
						return Localization.Text(IDS.SystemParameters);
					}
					else
					{
						return Localization.Text(IDS.LeseSystemparameter);
					}

				case ActivityID.SendSCR:
					if (!ALong)
					{
						return Localization.Text(IDS.SystemParameters);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.SystemParameters);
					}

				case ActivityID.ReadSysCfg:
					if (!ALong)
					{
						return Localization.Text(IDS.SystemParameters);
					}
					else
					{
						return Localization.Text(IDS.Lese_SysCfg);
					}

				case ActivityID.SendSysCfg:
					if (!ALong)
					{
						return Localization.Text(IDS.Systemkonfiguration);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Systemkonfiguration);
					}

				case ActivityID.ReadVariables:
					if (!ALong)
					{
						return Localization.Text(IDS.Variables);
					}
					else
					{
						return Localization.Text(IDS.Lese_Variablen);
					}

				case ActivityID.SendVariables:
					if (!ALong)
					{
						return Localization.Text(IDS.Variables);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Variables);
					}

				case ActivityID.ReadConfiguration:
					if (!ALong)
					{
						return Localization.Text(IDS.Konfiguration);
					}
					else
					{
						return Localization.Text(IDS.Lese_Konfiguration);
					}

				case ActivityID.SendConfiguration:
					if (!ALong)
					{
						return Localization.Text(IDS.Konfiguration);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Konfiguration);
					}

				case ActivityID.ReadExtension:
					if (!ALong)
					{
						return Localization.Text(IDS.Erweiterung);
					}
					else
					{
						return Localization.Text(IDS.Lese_erweiterte_Konfiguration);
					}

				case ActivityID.SendExtension:
					if (!ALong)
					{
						return Localization.Text(IDS.Erweiterung);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Erweiterung);
					}

				case ActivityID.ReadLinearisation:
					if (!ALong)
					{
						return Localization.Text(IDS.Linearisation);
					}
					else
					{
						return Localization.Text(IDS.Lese_Linearisierung);
					}

				case ActivityID.SendLinearisation:
					if (!ALong)
					{
						return Localization.Text(IDS.Linearisation);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Linearisation);
					}

				case ActivityID.ReadEvents:
					if (!ALong)
					{
						return Localization.Text(IDS.Ereignisse);
					}
					else
					{
						return Localization.Text(IDS.Lese_Ereignisse);
					}

				case ActivityID.SendEvents:
					if (!ALong)
					{
						return Localization.Text(IDS.Ereignisse);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Ereignisse);
					}

				case ActivityID.ReadLogbook:
					if (!ALong)
					{
						return Localization.Text(IDS.Logbuch);
					}
					else
					{
						return Localization.Text(IDS.Lese_Logbuch);
					}

				// Shares the Logbuch short label with ReadLogbook; only the long text differs.
				case ActivityID.DeleteLogbook:
					if (!ALong)
					{
						return Localization.Text(IDS.Logbuch);
					}
					else
					{
						return Localization.Text(IDS.Loesche_Logbuch);
					}

				// This ID and the ones below ignore ALong and return one text for both lengths.
				case ActivityID.ReadLanguage:
					return Localization.Text(IDS.Sprache);

				case ActivityID.SendValues:
					if (!ALong)
					{
						return Localization.Text(IDS.Werte);
					}
					else
					{
						return Localization.Text(IDS.SendeAnsGeraet) + ": " + Localization.Text(IDS.Werte);
					}

				case ActivityID.Ping:
					return Localization.Text(IDS.SucheGeraet);

				case ActivityID.TimeSync:
					return Localization.Text(IDS.SynchronisiereGeraetezeit);

				case ActivityID.RequestData:
					return Localization.Text(IDS.FordereMessdatenAn);

				case ActivityID.ReadData:
					return Localization.Text(IDS.LeseMessdatenAus);

				case ActivityID.ReadTestPhases:
					return Localization.Text(IDS.LeseTestphasenAus);

				// Any ID without a case, including an enum value added later, yields an empty
				// string rather than an exception.
				default:
					return "";
			}
		}
	}
}
