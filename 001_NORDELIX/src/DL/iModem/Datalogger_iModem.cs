/*
 * Defines the editable models that the Configurator fills from and writes back to the device
 * configuration. Receiver holds one notification target, and Event holds one alarm source. Each
 * Event maps its flag to a fixed text slot and keeps an 8-bit mask of which of the eight receivers
 * it notifies. Both types provide Reset and CopyFrom, and a null source resets the target.
 */
using NORDELIX.Sys;

namespace NORDELIX.DL.iModem
	{
	public class Receiver
		{
		public ReceiverType Type;
		public int Redials;
		public string Description;
		public string PhoneNumber;
		public Receiver() { Reset(); }
		public void Reset()
			{
			Type = ReceiverType.None;
			Redials = 0;
			Description = "";
			PhoneNumber = "";
			}
		public void CopyFrom(Receiver source)
			{
			// A null source resets the fields instead of throwing.
			if (source == null) { Reset(); return; }
			Type = source.Type;
			Redials = source.Redials;
			Description = source.Description;
			PhoneNumber = source.PhoneNumber;
			}
		public static string TypeTitle(ReceiverType receiverType)
			{
			switch (receiverType)
				{
				case ReceiverType.Centre: return Localization.Text(IDS.Zentrale, true);
				case ReceiverType.eMail: return "E-Mail";
				case ReceiverType.SMS: return "SMS";
				default: return Localization.Text(IDS.deaktiviert, true);
				}
			}
		}

	public class Event
		{
		public CfgEventFlag ID;
		public bool Active;
		public string Text;
		public byte Receiver;

		public Event() { ID = CfgEventFlag.None; Reset(); }
		public Event(CfgEventFlag id) { ID = id; Reset(); }
		/// <summary>
		/// The copy constructor also takes the source's ID; a null source gives an event with ID
		/// None and empty values.
		/// </summary>
		public Event(Event source) { if (source == null) { ID = CfgEventFlag.None; Reset(); } else CopyFrom(source, true); }

		/// <summary>
		/// ID is left alone, so a reset event keeps its flag and text slot.
		/// </summary>
		public void Reset()
			{
			Active = false;
			Text = "";
			this.Receiver = 0;
			}

		public void CopyFrom(Event source, bool withid)
			{
			if (source == null) { Reset(); return; }
			// With withid false the event keeps its own flag and only takes the source's values.
			if (withid) ID = source.ID;
			Active = source.Active;
			Text = source.Text;
			this.Receiver = source.Receiver;
			}

		public static string EventTitle(CfgEventFlag id)
			{
			switch (id)
				{
				case CfgEventFlag.WinCtrl: return Localization.Text(IDS.Datenmeldung, true);
				case CfgEventFlag.BatCtrl: return Localization.Text(IDS.Batterieausfall, true);
				case CfgEventFlag.ExtCtrl: return Localization.Text(IDS.Netzausfall, true);
				case CfgEventFlag.DevAlarm: return Localization.Text(IDS.Geraetealarm, true);
				case CfgEventFlag.Dig0: return Localization.Text(IDS.Digitaleingang, true) + " 1";
				case CfgEventFlag.Dig1: return Localization.Text(IDS.Digitaleingang, true) + " 2";
				case CfgEventFlag.Dig2: return Localization.Text(IDS.Digitaleingang, true) + " 3";
				case CfgEventFlag.Dig3: return Localization.Text(IDS.Digitaleingang, true) + " 4";
				}
			return "";
			}

		public string Title { get { return EventTitle(ID); } }

		/// <summary>
		/// Each of the eight flags maps to a Texts slot from 16 to 23, and any other ID gives -1,
		/// which is not a valid slot. ExtCtrl uses 17 and BatCtrl uses 18.
		/// </summary>
		public int TextIndex
			{
			get
				{
				switch (ID)
					{
					case CfgEventFlag.WinCtrl: return 16;
					case CfgEventFlag.BatCtrl: return 18;
					case CfgEventFlag.ExtCtrl: return 17; 
					case CfgEventFlag.DevAlarm: return 19;
					case CfgEventFlag.Dig0: return 20;
					case CfgEventFlag.Dig1: return 21;
					case CfgEventFlag.Dig2: return 22;
					case CfgEventFlag.Dig3: return 23;
					}
				return -1;
				}
			}

		/// <summary>
		/// Bit i of Receiver selects receiver i; for example, 0x05 sends to receivers 0 and 2.
		/// Indexes outside 0–7 return false.
		/// </summary>
		public bool GetSendTo(int index)
			{
			switch (index)
				{
				case 0: return (this.Receiver & 0x01) > 0;
				case 1: return (this.Receiver & 0x02) > 0;
				case 2: return (this.Receiver & 0x04) > 0;
				case 3: return (this.Receiver & 0x08) > 0;
				case 4: return (this.Receiver & 0x10) > 0;
				case 5: return (this.Receiver & 0x20) > 0;
				case 6: return (this.Receiver & 0x40) > 0;
				case 7: return (this.Receiver & 0x80) > 0;
				}
			return false;
			}

		public void SetSendTo(int index, bool value)
			{
			switch (index)
				{
				// Clearing ANDs with the inverted bit, so clearing index 2 turns 0x05 into 0x01.
				// Indexes outside 0–7 leave the mask unchanged.
				case 0: if (value) this.Receiver |= 0x01; else this.Receiver &= 0xFE; break;
				case 1: if (value) this.Receiver |= 0x02; else this.Receiver &= 0xFD; break;
				case 2: if (value) this.Receiver |= 0x04; else this.Receiver &= 0xFB; break;
				case 3: if (value) this.Receiver |= 0x08; else this.Receiver &= 0xF7; break;
				case 4: if (value) this.Receiver |= 0x10; else this.Receiver &= 0xEF; break;
				case 5: if (value) this.Receiver |= 0x20; else this.Receiver &= 0xDF; break;
				case 6: if (value) this.Receiver |= 0x40; else this.Receiver &= 0xBF; break;
				case 7: if (value) this.Receiver |= 0x80; else this.Receiver &= 0x7F; break;
				}
			}
		}
	}
