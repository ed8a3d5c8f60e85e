/*
 * Gives typed access to an entry's 32-bit Status word as LogbookFlag bits. Ctrl casts Status to
 * and from the flag type. GetFlag tests a mask, and SetFlag sets or clears it. Each boolean
 * property reads or writes one flag through these two methods, so every change lands directly in
 * Status. The low four bits are also exposed as numbers.
 */
namespace NORDELIX.DL.N7.Logbook
{
	using NORDELIX.DL.Logbook;
	using System;

	/// <summary>
	/// N7-spezifisches Detail-Kapsel-Objekt für Statuslogbuch-Einträge.
	/// </summary>
	public class LogbookEntry : Entry
	{
		//----------------------------------------------------
		// Status-Flags
		//----------------------------------------------------
		public LogbookFlag Ctrl { get => (LogbookFlag)Status; set => Status = (uint)value; }

		/// <summary>
		/// True if any bit of the given mask is set in Status.
		/// </summary>
		public bool GetFlag(LogbookFlag flag) => (Ctrl & flag) != 0;
		public void SetFlag(LogbookFlag flag, bool value)
		{
			// True ORs the mask in; false clears only the mask's bits and leaves the others
			// unchanged.
			if (value) Ctrl |= flag;
			else Ctrl &= ~flag;
		}
		public bool Measering { get => GetFlag(LogbookFlag.Measering); set => SetFlag(LogbookFlag.Measering, value); }
		public bool Battery { get => GetFlag(LogbookFlag.Battery); set => SetFlag(LogbookFlag.Battery, value); }
		public bool Modem { get => GetFlag(LogbookFlag.Modem); set => SetFlag(LogbookFlag.Modem, value); }
		public bool ExtPower { get => GetFlag(LogbookFlag.ExtPower); set => SetFlag(LogbookFlag.ExtPower, value); }
		public bool Alarm { get => GetFlag(LogbookFlag.Alarm); set => SetFlag(LogbookFlag.Alarm, value); }
		public bool MMC { get => GetFlag(LogbookFlag.MMC); set => SetFlag(LogbookFlag.MMC, value); }
		public bool MMCinit { get => GetFlag(LogbookFlag.MMCinit); set => SetFlag(LogbookFlag.MMCinit, value); }
		public bool MeasEvent { get => GetFlag(LogbookFlag.MeasEvent); set => SetFlag(LogbookFlag.MeasEvent, value); }
		public bool UpperLimit { get => GetFlag(LogbookFlag.UpperLimit); set => SetFlag(LogbookFlag.UpperLimit, value); }
		public bool LowerLimit { get => GetFlag(LogbookFlag.LowerLimit); set => SetFlag(LogbookFlag.LowerLimit, value); }
		public bool MMCevent { get => GetFlag(LogbookFlag.MMCevent); set => SetFlag(LogbookFlag.MMCevent, value); }
		public bool SMSsend { get => GetFlag(LogbookFlag.SMSsend); set => SetFlag(LogbookFlag.SMSsend, value); }
		public bool SMSrecv { get => GetFlag(LogbookFlag.SMSrecv); set => SetFlag(LogbookFlag.SMSrecv, value); }
		public bool Params { get => GetFlag(LogbookFlag.Params); set => SetFlag(LogbookFlag.Params, value); }
		public bool Restart { get => GetFlag(LogbookFlag.Restart); set => SetFlag(LogbookFlag.Restart, value); }
		public bool Reset { get => GetFlag(LogbookFlag.Reset); set => SetFlag(LogbookFlag.Reset, value); }

		//----------------------------------------------------
		// Abfragen der kanalweisen Flags
		//----------------------------------------------------
		public int ChannelNumber => (int)Status & 0x0F;
		/// <summary>
		/// Low four bits of Status, range 0 to 15; Status 0x1003 gives 3.
		/// </summary>
		public int EventNumber => (int)Status & 0x0F;
	}
}
