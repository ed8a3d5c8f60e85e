/*
 * Holds an editable copy of an iModem logger's data and maps it onto typed properties for editing.
 * The constructor copies the device's DeviceData and creates eight receivers and eight events.
 * Prepare then loads the text table and fills the battery, receiver and event models from that
 * copy. Update writes the models back in the reverse direction. Most string properties read and
 * write fixed slots of Texts, while flag and number properties go straight to Configuration, so
 * Prepare must run before any text property is used.
 */
using NORDELIX.DL;
using NORDELIX.DL.iModem;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;

namespace NORDELIX.DL.iModem
	{
	public class Configurator : DL.Configurator
		{
		/// <summary>
		/// Private copy of the device's sections, filled by the constructor; edits here reach the
		/// logger's own DeviceData only when Datalogger.ApplyParameterisation copies a section
		/// back.
		/// </summary>
		public DeviceData Module;
		/// <summary>
		/// Text table taken from Configuration.ModemTexts in Prepare and null before that. Slots
		/// 0–15 hold receiver pairs, 16–23 event texts, 24 the alert message, 25 the short text and
		/// 51 the password; the rest hold modem, network, DsfG, SMTP, FTP and NTP strings.
		/// </summary>
		public string[] Texts;
		public List<Receiver> Receiver;
		public List<Tuple<ReceiverType, string>> ReceiverTypes;
		public List<Event> Events;
		public DeviceHeader Header { get { return Module.Header; } }
		public DeviceSystemControl SCR { get { return Module.SCR; } }
		public DeviceVariables Variables { get { return Module.Variables; } }
		public DeviceConfiguration Configuration { get { return Module.Configuration; } }

		public Configurator(Datalogger device) : base(device)
			{
			DevClass = device.DevClass;
			Module = new DeviceData();
			Module.CopyFrom(device.Module);
			Receiver = new List<Receiver>();
			// Exactly eight receiver slots, the same bound that PrepareReceiver and UpdateReceiver
			// loop over.
			for (int i = 0; i < 8; i++) Receiver.Add(new Receiver());
			ReceiverTypes = new List<Tuple<ReceiverType, string>>();
			// One entry per event flag; this order is the order PrepareEvents, UpdateEvents and
			// GetEvent walk.
			Events = new List<Event>()
				{
				new Event(CfgEventFlag.WinCtrl),
				new Event(CfgEventFlag.ExtCtrl),
				new Event(CfgEventFlag.BatCtrl),
				new Event(CfgEventFlag.DevAlarm),
				new Event(CfgEventFlag.Dig0),
				new Event(CfgEventFlag.Dig1),
				new Event(CfgEventFlag.Dig2),
				new Event(CfgEventFlag.Dig3),
				};
			}

		public override Parameterisation.Info Compare(Parameterisation.ID id, Device.Datalogger device)
			{
			// Throws InvalidCastException for a device of another class; IDs without a case here
			// fall through to the base comparison.
			var dev = (Datalogger)device;
			switch (id)
				{
				case Parameterisation.ID.Header: return Compare(id, Header, dev.Header);
				case Parameterisation.ID.SCR: return Compare(id, SCR, dev.SCR);
				case Parameterisation.ID.Variables: return Compare(id, Variables, dev.Variables);
				case Parameterisation.ID.Configuration: return Compare(id, Configuration, dev.Configuration);
				}
			return base.Compare(id, device);
			}

		public override void Prepare()
			{
			// Has to come first, because the Password line and every Prepare step below read or
			// write Texts.
			Texts = Configuration.ModemTexts;
			// On hardware with main version below 6 the password slot is blanked, and Update later
			// writes that empty value back.
			if (SCR.HwMain < 6) Password = "";
			PrepareBatInfo();
			PrepareReceiver();
			PrepareEvents();
			}

		public override bool Update()
			{
			UpdateBatInfo();
			UpdateReceiver();
			UpdateEvents();
			// Assigned last, after the receiver and event steps have written their slots, so the
			// configuration gets the fully edited table.
			Configuration.ModemTexts = Texts;
			return true;
			}

		public string ShortText { get { return Texts[25]; } set { Texts[25] = value; } }
		public string Password { get { return Texts[51]; } set { Texts[51] = value; } }

		public string PIN { get { return Texts[28]; } set { Texts[28] = value; } }
		public string ModemInit { get { return Texts[26]; } set { Texts[26] = value; } }
		public string DialCommando { get { return Texts[27]; } set { Texts[27] = value; } }
		public string Servicecenter { get { return Texts[29]; } set { Texts[29] = value; } }
		public string MailNumber { get { return Texts[30]; } set { Texts[30] = value; } }

		public string DsfGStation { get { return Texts[44]; } set { Texts[44] = value; } }
		public string DsfGPassword { get { return Texts[43]; } set { Texts[43] = value; } }

		protected override void PrepareBatInfo()
			{
			BatInfo.Available = SCR.HwMain >= 4;
			BatInfo.Changed = false;
			BatInfo.Capacity = Configuration.BatCapacity;
			BatInfo.Limit = Configuration.BatLimit;
			BatInfo.Charge = Variables.BatCharge;
			UpdateBatteryState();
			}

		protected override bool UpdateBatInfo()
			{
			Configuration.BatCapacity = BatInfo.Capacity;
			Configuration.BatLimit = BatInfo.Limit;
			return true;
			}

		public void UpdateBatteryState()
			{
			// Capacity 0 gives 0 and avoids a division by zero. For example, Charge 450 and
			// Capacity 1200 give 37.5, which Math.Round's default to-even rounding turns into 38.
			BatInfo.State = BatInfo.Capacity == 0 ? 0 : (int)Math.Round(100.0 * BatInfo.Charge / BatInfo.Capacity);
			}

		private void PrepareReceiver()
			{
			for (int i = 0; i < 8; i++)
				{
				var rcv = Receiver[i];
				rcv.Reset();
				rcv.Type = Configuration.GetReceiverType(i);
				rcv.Redials = Configuration.GetRedials(i);
				// Receiver i owns Texts[2i] and Texts[2i+1]; for example, i = 3 uses slots 6 and
				// 7.
				rcv.Description = Texts[2 * i];
				rcv.PhoneNumber = Texts[2 * i + 1];
				}
			// Cleared first so that repeated Prepare calls do not pile up duplicate entries. The
			// four titles match Receiver.TypeTitle.
			ReceiverTypes.Clear();
			ReceiverTypes.Add(new Tuple<ReceiverType, string>(ReceiverType.None, Localization.Text(IDS.deaktiviert, true)));
			ReceiverTypes.Add(new Tuple<ReceiverType, string>(ReceiverType.SMS, "SMS"));
			ReceiverTypes.Add(new Tuple<ReceiverType, string>(ReceiverType.eMail, "E-Mail"));
			ReceiverTypes.Add(new Tuple<ReceiverType, string>(ReceiverType.Centre, Localization.Text(IDS.Zentrale, true)));
			}

		private void UpdateReceiver()
			{
			for (int i = 0; i < 8; i++)
				{
				var rcv = Receiver[i];
				Configuration.SetReceiverType(i, rcv.Type);
				Configuration.SetRedials(i, rcv.Redials);
				Texts[2 * i] = rcv.Description;
				Texts[2 * i + 1] = rcv.PhoneNumber;
				}
			}

		private void PrepareEvents()
			{
			var evts = Configuration.EventCtrl;
			for (int i = 0; i < Events.Count; i++)
				{
				var evt = Events[i];
				evt.Reset();
				// An event counts as active when its flag bit is set in the byte value of
				// EventCtrl.
				evt.Active = (((byte)evts & (byte)evt.ID) > 0);
				evt.Text = Texts[evt.TextIndex];
				evt.Receiver = Configuration.GetEventReceiver(evt.ID);
				}
			}

		private void UpdateEvents()
			{
			// Starting from None means EventCtrl ends up holding only the flags of active events
			// in this list; any other bit set before is dropped.
			var evts = CfgEventFlag.None;
			for (int i = 0; i < Events.Count; i++)
				{
				var evt = Events[i];
				if (evt.Active) evts |= evt.ID;
				Texts[evt.TextIndex] = evt.Text;
				Configuration.SetEventReceiver(evt.ID, evt.Receiver);
				}
			Configuration.EventCtrl = evts;
			}

		public Event GetEvent(CfgEventFlag id)
			{
			for (int i = 0; i < Events.Count; i++)
				{
				if (Events[i].ID == id) return Events[i];
				}
			// Returns null when no event carries the flag, for example CfgEventFlag.None.
			return null;
			}

		public string AlertMessage { get { return Texts[24]; } set { Texts[24] = value; } }

		public int TransferSystem { get { return Configuration.TransferSystem; } set { Configuration.TransferSystem = value; } }
		public bool MobileData { get { return Configuration.MobileData; } set { Configuration.MobileData = value; } }
		public string APN { get { return Texts[31]; } set { Texts[31] = value; } }
		public string GPRS_User { get { return Texts[32]; } set { Texts[32] = value; } }
		public string GPRS_Password { get { return Texts[33]; } set { Texts[33] = value; } }
		public string DNS1 { get { return Texts[34]; } set { Texts[34] = value; } }
		public string DNS2 { get { return Texts[35]; } set { Texts[35] = value; } }
		public string TCP_Port { get { return Texts[37]; } set { Texts[37] = value; } }
		public string UDP_Port { get { return Texts[36]; } set { Texts[36] = value; } }
		public string NTP_Server { get { return Texts[50]; } set { Texts[50] = value; } }

		public bool SMTP { get { return Configuration.SMTP; } set { Configuration.SMTP = value; } }
		public string SMTP_Server { get { return Texts[38]; } set { Texts[38] = value; } }
		public string SMTP_User { get { return Texts[39]; } set { Texts[39] = value; } }
		public string SMTP_Password { get { return Texts[40]; } set { Texts[40] = value; } }
		public string SMTP_Domain { get { return Texts[41]; } set { Texts[41] = value; } }
		public string SMTP_MailAddress { get { return Texts[42]; } set { Texts[42] = value; } }

		/// <summary>
		/// Reads as on whenever the interval index is above 0; with no setter, it is switched
		/// through FTP_IntervalIndex.
		/// </summary>
		public bool FTP { get { return Configuration.FtpIntervalIndex > 0; } }
		public int FTP_IntervalIndex { get { return Configuration.FtpIntervalIndex; } set { Configuration.FtpIntervalIndex = value; } }
		public int FTP_FileIndex { get { return Configuration.FtpFileIndex; } set { Configuration.FtpFileIndex = value; } }
		public int FTP_Mode { get { return Configuration.FtpMode; } set { Configuration.FtpMode = value; } }
		public string FTP_Server { get { return Texts[45]; } set { Texts[45] = value; } }
		public string FTP_User { get { return Texts[46]; } set { Texts[46] = value; } }
		public string FTP_Password { get { return Texts[47]; } set { Texts[47] = value; } }
		public string FTP_Port { get { return Texts[48]; } set { Texts[48] = value; } }
		public string FTP_Upload { get { return Texts[49]; } set { Texts[49] = value; } }
		}
	}
