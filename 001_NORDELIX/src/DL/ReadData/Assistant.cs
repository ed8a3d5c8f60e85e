/*
 * Reads logged measurement records from a device over the connection held by Control and hands
 * them to a BuildAndStoreAssistant. ReadMeasData runs up to ReadDataMaxTrial trials; each trial
 * retries RequestData up to ReadDataMaxRequest times, then calls ReadBlocks. Params.Compressed
 * picks the protocol: a plain stream in 256-byte blocks with a 16-bit byte sum
 * (RequestDataN/ReadBlocksN), or an XModem variant with 128-byte blocks
 * (RequestDataXModem/ReadBlocksXModem). Both parsers share the Continue flag, the time cursor
 * CurrRecTime/CurrIv and the TempRecords queue. ApplyData moves queued records to the store and
 * advances Starttime, so a later trial asks only for data after what was already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NORDELIX.DL.ReadData
{
	using NORDELIX.DL.MeasData;

	public class Assistant
	{
		private Control Control;
		private Parameter Params;
		/// <summary>
		/// Request counts requests within the current trial and Trial counts trials;
		/// ResetTrialCount can put Trial back to 1 while good blocks keep arriving.
		/// </summary>
		private int Request, Trial;
		/// <summary>
		/// Running sum of every byte read in the current plain-mode block; ushort arithmetic wraps,
		/// so it is the byte sum modulo 65536.
		/// </summary>
		private ushort CRC;
		/// <summary>
		/// BlockCounter numbers plain-mode blocks from 1 and drives cyclic pre-confirmation;
		/// ByteCounter counts bytes in the current block, and 256 triggers the block check.
		/// </summary>
		private int BlockCounter, ByteCounter;
		/// <summary>
		/// Shared stop flag: any read failure, end marker, time error or cancel clears it, and both
		/// block loops and both byte readers stop on it.
		/// </summary>
		private bool Continue;
		/// <summary>
		/// Records parsed but not yet verified; they reach the store only through ApplyData, which
		/// runs after a block passes its check or at the end marker.
		/// </summary>
		private Queue<DataRecord> TempRecords;
		private S104 LastRecTime;
		/// <summary>
		/// Time given to the next data record; EnqueueRecord advances it by CurrIv, and each time
		/// marker resets it.
		/// </summary>
		private S104 CurrRecTime;
		/// <summary>
		/// Sample interval in ticks; device rates are multiplied by 10 before use, so a rate of
		/// 1000 becomes 10000.
		/// </summary>
		private long CurrIv;

		private readonly byte[] _inetZeros = new byte[4] { 0, 0, 0, 0 };

		private ReadDataLog ValLog;
		private ReadDataLog BlockLog;

		/// <summary>
		/// Time sent in each request. ApplyData raises it to the newest stored record, so a retry
		/// resumes after what is already stored instead of starting over.
		/// </summary>
		private S104 Starttime;

		/// <summary>
		/// Time of the newest record handed to the store; ApplyData drops any record not strictly
		/// later, which removes records sent again after a retry.
		/// </summary>
		private S104 Lasttime;
		/// <summary>
		/// Number of records handed to the store; added to the queue length to give log indexes.
		/// </summary>
		private int RecCount;

		public Result Result;
		public BuildAndStoreAssistant Store;

		/// <summary>
		/// Positions and stamps collected from time markers; ApplyData passes them to the store and
		/// clears them.
		/// </summary>
		private List<GlobalPosition> GPS;
		private List<Stamp> Stamps;

		private double Progress;

		/// <summary>
		/// Length of the requested range, set by ReadBlocks; SetProgress divides by it and does
		/// nothing while it is not positive.
		/// </summary>
		private S104 Duration;

        public Assistant(Control AControl, BuildAndStoreAssistant AStore)
        {
            Control = AControl;
            Store = AStore;
            Result = new Result() { ErrorCode = ErrorCode.OK };
            CRC = 0;
            BlockCounter = 0;
            ByteCounter = 0;
            Continue = true;
            TempRecords = new Queue<DataRecord>();
            ValLog = new ReadDataLog(null);
            BlockLog = new ReadDataLog(null);
            GPS = new List<GlobalPosition>();
            Stamps = new List<Stamp>();
            Lasttime.Reset();
            RecCount = 0;
        }

        /// <summary>
        /// Writes to the value log and also to the display's extended debug output.
        /// </summary>
        private void NotifyValMsg(string text, bool error = false)
        {
            ValLog.Write(text);
            NotifyDebugMsg(text, error);
        }

        private void NotifyDebugMsg(string text, bool error = false)
        {
            Control.Display.WriteExtDebugMsg(text, error);
        }

		/// <summary>
		/// Retry driver. The inner loop waits 5 s before each repeat request; both loops repeat
		/// only while the error code is negative. Starttime is clamped at zero, so a negative From
		/// requests from the epoch. Exceptions end all trials silently and leave the error code as
		/// it was. The logs are switched off before returning.
		/// </summary>
		public Result ReadMeasData(Parameter AParams)
		{
			Control.SetProgress(0);
			Params = AParams;
			ValLog.File = Params.ValueLog.File;
			ValLog.Active = Params.ValueLog.Active;
			BlockLog.File = Params.BlockLog.File;
			BlockLog.Active = Params.BlockLog.Active;
			Starttime = (Params.TimeRange.From.Compare(new S104(0)) >= 0)
				? Params.TimeRange.From
				: new S104(0);
			Trial = 0;

			try
			{
                do
                {
                    Trial++;
                    ValLog.Write("Versuch " + Trial.ToString() + "/" + Control.ReadDataMaxTrial.ToString());
                    Control.Display.WriteStateMsg(Localization.Text(IDS.FordereMessdatenAn, true, ""));
                    Request = 0;
                    Result.ErrorCode = ErrorCode.NoAnswer;
                    do
                    {
                        // The delay is skipped on the first request and once cancelled, so a
                        // cancel ends the loop without waiting.
                        if (Request > 0 && !Control.IsCancelled)
                        {
                            Control.Delay(5000);
                        }
                        Request++;
                        if (!Control.IsCancelled)
                        {
                            Result.ErrorCode = RequestData();
                        }
                        if (Control.IsCancelled)
                        {
                            Result.ErrorCode = ErrorCode.Cancelled;
                        }
                    } while ((Result.ErrorCode < 0) && (Request < Control.ReadDataMaxRequest));

                    // Blocks are read only after a successful request; the outer loop condition
                    // then decides from the reading result whether another trial runs.
                    if (Result.ErrorCode == ErrorCode.OK)
                    {
                        Control.Display.WriteStateMsg(Localization.Text(IDS.LeseMessdatenAus, true, ""));
                        ValLog.Write("Lese Datenblöcke");
                        ReadBlocks();
                    }
                    ValLog.Write("Versuch " + Trial.ToString() + " = " + ((int)Result.ErrorCode).ToString() + " " + Result.AsString());
                } while ((Result.ErrorCode < 0) && (Trial < Control.ReadDataMaxTrial)) ;
            }
            catch { } // Kommunikationsfehler

            ValLog.Active = false;
            BlockLog.Active = false;

            return Result;
        }

		/// <summary>
		/// Optionally pings the device at command baud first and reconnects if it gives no answer;
		/// errors in this step are ignored. Without a ready connection it returns NoAnswer without
		/// sending a request.
		/// </summary>
		protected ErrorCode RequestData()
		{
			try
			{
				if (Control.PingBeforeReadData)
				{
					bool ok = true;
					ValLog.Write("Klingle bei Gerät an");
					if (ok)
					{
                        Control.ChangeBaud(Control.CommandBaud);
                        ok = Control.SimplePing(Params.Command.Address, 1000);
						if (!ok)
						{
							ValLog.Write("Anklingeln: " + Localization.Text(IDS.GeraetAntwortetNicht, true, ""));
							Control.Display.WriteErrorMsg(Localization.Text(IDS.GeraetAntwortetNicht, true, ""));
						}
					}
					if (!ok)
					{
						ValLog.Write("Anklingeln: " + Localization.Text(IDS.VerbindeNeu, true, ""));
						Control.Display.WriteStateMsg(Localization.Text(IDS.VerbindeNeu, true, ""));
						Control.CommReconnect(-1);
					}
				}
			}
			catch { }

			if (Control.CommReady)
			{
				if (!Params.Compressed) { return RequestDataN(); }
				else { return RequestDataXModem(); }
			}
            else
            {
                return ErrorCode.NoAnswer;
            }
		}

		/// <summary>
		/// Reports the fraction of the requested range covered by the current record time. For
		/// example, From 0, Duration 1000 and CurrRecTime 250 give 0.25. Errors from time
		/// arithmetic or the display are ignored.
		/// </summary>
		private void SetProgress()
		{
			if (Duration.Ticks > 0)
			{
				try
				{
					Progress = ((double)(CurrRecTime - Params.TimeRange.From).Ticks) / ((double)Duration.Ticks);
                    Control.SetProgress(Progress, CurrRecTime);
				}
				catch { }
			}
		}

		/// <summary>
		/// A verified block shows the link works, so when allowed the trial budget restarts at 1
		/// instead of counting toward ReadDataMaxTrial.
		/// </summary>
		private void ResetTrialCount()
		{
			if ((Trial > 1) && Control.ReadDataTrialResetAllowed)
			{
				NotifyValMsg("Rücksetzen des Versuchszählers von " + Trial.ToString() + " auf 1", false);
				Trial = 1; // Wenn korrekte Datenblöcke einlaufen wieder bei 1 anfangen
			}
		}

		#region eigentliches Lesen

		protected void ReadBlocks()
		{
			// Duration must be set before either block loop, because both call SetProgress on each
			// pass.
			Duration = Params.TimeRange.Until - Params.TimeRange.From;
			if (!Params.Compressed) { ReadBlocksN(); }
			else { ReadBlocksXModem(); }

			// Wenn Lesebaudrate größer als Befehlsbaudrate, dann auf Befehlsbaudrate umstellen
			if (Control.CommandBaud != Control.CurrentBaud)
			{
				Control.ChangeBaud(Control.CommandBaud);
				NotifyValMsg("Auf Befehlsbaudrate = " + Control.CommandBaud.ToString() + " Baud umgeschaltet.", false);
			}
		}

		/// <summary>
		/// The log index counts records already stored plus those queued. LastRecTime keeps this
		/// record's time so a gap marker can go one tick after it.
		/// </summary>
		private void EnqueueRecord(DataRecord datarec, string prefix = "")
		{
			TempRecords.Enqueue(datarec);
			ValLog.Write((RecCount + TempRecords.Count), datarec, prefix);

			LastRecTime = CurrRecTime;
			CurrRecTime.Ticks += CurrIv;
		}

		/// <summary>
		/// Decodes a time marker's flag byte. 0x80 must be set or reading stops with TimeError.
		/// 0x02 queues an empty record one tick after the last record, 0x01 selects Interval2
		/// instead of Interval1, and 0x04 marks the next record as stamped. Example: 0x83 queues an
		/// empty record, switches to Interval2 and moves CurrRecTime to the marker time.
		/// </summary>
		private void ApplyTime(byte flags, S104 time, ref bool isstamp)
		{
			string vmsg = "";
			if ((flags & (byte)0x80) > 0) // GPS-Flag gesetzt, sonst Flagfehler
			{
				if ((flags & (byte)0x02) > 0)
				{
					// Enqueued directly instead of through EnqueueRecord, so CurrRecTime does not
					// advance for the empty record.
					DataRecord rec = new DataRecord(Params.DataLength);
					rec.Time.Ticks = LastRecTime.Ticks + 1;
					rec.RecState = MeasRecState.Empty;
					TempRecords.Enqueue(rec);
				}
				CurrIv = ((flags & (byte)0x01) > 0)
					? Params.Interval2.Ticks
					: Params.Interval1.Ticks;
				vmsg += "; Intervall " + (((flags & 0x01) > 0) ? "2" : "1");
				CurrRecTime = time;
			}
			else // ungültige Zeitinformation
			{
				vmsg = "; Ungültig";
				Continue = false;
				if (Result.ErrorCode == ErrorCode.OK) { Result.ErrorCode = ErrorCode.TimeError; }
			}
			isstamp = isstamp || ((flags & (byte)0x04) > 0);
			if (Continue)
			{
				ValLog.Write("Zeit (" + flags.ToString("X") + ") = " + time.DateTime.ToString() + vmsg);
			}
			else
			{
				NotifyValMsg("Zeit (" + flags.ToString("X") + ") = " + time.DateTime.ToString() + vmsg, false);
			}
		}

		#endregion eigentliches Lesen

		#region typische Modemmsgs

		/// <summary>
		/// Builds the plain request. Bytes 0-2 are the address with bit 7 set, the command and the
		/// confirmation. Each of the next 14 bytes is sent as two nibbles, high nibble first: six
		/// of the start time, six of the end time and two of the baud. The request succeeds only if
		/// the device echoes address, command and confirmation, returns a matching 16-bit sum of
		/// the unsplit bytes, and answers the time check with 0.
		/// </summary>
		private ErrorCode RequestDataN()
		{
			try
			{
				NotifyValMsg("Anfragemodus = " + Params.RequestMode.ToString(), false);

				// RequestMode 1 adds index 31, filled with 1 by the loop further down.
				byte[] params_block = (Params.RequestMode == 1) ? new byte[32] : new byte[31];
				byte[] val = new byte[5];

				// Parameterblock 56k zusammenbauen                                                 // Index
				params_block[0] = (byte)(Params.Command.Address | 0x80);
				params_block[1] = Params.Command.Command;
				params_block[2] = Params.Command.Confirmation;
				NotifyValMsg("Request starttime = " + Starttime.ToString(""), false);
				// Times are sent without the local offset, clamped at zero and in units of 10
				// ticks, using the first six bytes of BitConverter.GetBytes.
				long t4 = Starttime.Ticks - Params.TimeOffset;
				if (t4 < 0) { t4 = 0; }
				t4 = (long)Math.Round(t4 / 10d);
				byte[] bval = BitConverter.GetBytes(t4);
				ushort chk = 0;
				for (int i = 0; i < 6; i++)
				{
					// Example: byte 0xA7 is sent as 0x0A then 0x07, while chk adds 0xA7 itself.
					params_block[2 * i + 3] = (byte)(bval[i] >> 4);          // 3, 5, 7, '9', 11, 13
					params_block[2 * i + 4] = (byte)(bval[i] & 0x0F);        // 4, 6, 8, '10', 12, 14
					chk += bval[i];
				}

				if (Params.TimeRange.Kind == TimeRangeKind.Range)
				{
					t4 = Params.TimeRange.Until.Ticks - Params.TimeOffset;
					if (t4 < 0) { t4 = 0; }
					t4 = (long)Math.Round(t4 / 10d);
					bval = BitConverter.GetBytes(t4);
				}
				else
				{
					// Without a Range end the end time is six 0xFF bytes, sent as nibbles 0x0F.
					bval = new byte[6];
					for (int i = 0; i < 6; i++) { bval[i] = 0xFF; }
				}
				for (int i = 0; i < 6; i++)
				{
					params_block[2 * i + 15] = (byte)(bval[i] >> 4);         // 15, 17, 19, 21, 23, 25 (11h, 13h, 15h, 17h, 19h, 1Bh)
					params_block[2 * i + 16] = (byte)(bval[i] & 0x0F);       // 16, 18, 20, 22, 24, 26 (12h, 14h, 16h, 18h, 1Ah, 1Ch)
					chk += bval[i];
				}

				// Baud values of 0xFFFF or more are sent divided by 100 to fit 16 bits: 115200
				// becomes 1152, while 9600 is sent as 9600.
				bval = BitConverter.GetBytes((Params.Baud >= 0xFFFF) ? ((ushort)(Params.Baud / 100)) : ((ushort)(Params.Baud)));
				for (int i = 0; i < 2; i++)
				{
					params_block[2 * i + 27] = (byte)(bval[i] >> 4);         // 27, 29 (1D, 1Fh)
					params_block[2 * i + 28] = (byte)(bval[i] & 0x0F);       // 28, 30 (1Eh, 20h)
					chk += bval[i];
				}
				for (int i = 31; i < params_block.Length; i++)
				{
					params_block[i] = 1;
				}

				// Ggf. Befehlsbaudrate einstellen
				if (Control.CommandBaud > 0)
				{
					NotifyDebugMsg("Schalte auf Befehlsbaudrate " + Control.CommandBaud.ToString() + " um", false);

					Control.ChangeBaud(Control.CommandBaud);
					if (Control.CommandBaud > 0)
					{
						NotifyValMsg("Auf Befehlsbaudrate = " + Control.CommandBaud.ToString() + " Baud umgeschaltet.", false);
					}
					Control.Delay(50);
				}

				NotifyDebugMsg("Sende Befehl = " + BitConverter.ToString(params_block), false);
				Control.Purge(true, true);
				Control.Delay(100);
				int c = 0;
				bool ok = (Control.SendData(params_block, params_block.Length) == params_block.Length);
				for (int i = 0; i < val.Length; i++)
				{
					byte dat = 0;
					ok = ok && Control.ReadByte(ref dat);
					val[i] = dat;
					if (ok) { c++; }
				}
				NotifyValMsg("Antwort (" + c.ToString() + " Bytes) = " + BitConverter.ToString(val), false);
				ok = ok && (val[0] == Params.Command.Address);
				ok = ok && (val[1] == Params.Command.Command);
				ok = ok && (val[2] == Params.Command.Confirmation);
				if (!ok)
				{
					NotifyValMsg("Fehler beim Senden des Befehls!", true);
					return ErrorCode.NoAnswer;
				}

				ushort chk2 = BitConverter.ToUInt16(val, 3);
				ok = ok && (chk == chk2);
				if (ok)
				{
					NotifyValMsg("Gültige Prüfsumme vom Übermitteln von Zeitbereich und Datenbaudrate!");
				}
				else
				{
					NotifyValMsg("'Ungültige Prüfsumme vom Übermitteln von Zeitbereich und Datenbaudrate!", true);
					return ErrorCode.WrongCheckSum;
				}

				// Wenn Datenbaudrate <> 9600 Baud, umschalten
				if ((Params.Baud > 0) && (Params.Baud != Control.CurrentBaud))
				{
					Control.ChangeBaud(Params.Baud);
					NotifyValMsg("Auf Datenbaudrate = " + Params.Baud.ToString() + " Baud umgeschaltet.", false);
					Control.Delay(500);
				}

                // In mode 0 a readiness byte is always sent: one extra pre-confirmation is added
                // to Count, or a single byte 1 is sent. Other modes send only the configured
                // pre-confirmations.
                if (ok && (Params.RequestMode == 0))
                { // normal ist immer 'einzeln'

                    if (Params.PreConf.Type != PreConfirmationType.None)
                    {
                        NotifyValMsg("Sende Empfangsbereitschaft und " + Params.PreConf.Count.ToString() + " Vorbestätigungen", false);
                        Control.SendPreConfirmations(Params.PreConf.Count + 1);
                    }
                    else
                    {
                        NotifyValMsg("Sende Empfangsbereitschaft", false);
                        ok = ok && Control.SendByte(1);
                    }
                }
				else if (ok && (Params.PreConf.Type != PreConfirmationType.None))
				{
					NotifyValMsg("Sende " + Params.PreConf.Count.ToString() + " Vorbestätigungen", false);
					Control.SendPreConfirmations(Params.PreConf.Count);
				}

				// Antwort des Messprogrammes abwarten
				byte zb = 255;
				ok = ok && Control.ReadByte(ref zb, 0x00);
				NotifyValMsg("Empfangsbereitschaft: 0x" + zb.ToString("X2"), false);
				// überlesen
				int i2 = 0;
				// Up to five further bytes above 3 are skipped before the time check answer must
				// be 0; bytes 1 to 3 are the device's error answers, mapped below.
				while (ok && (zb > 3) && (i2 < 5)) { ok = Control.ReadByte(ref zb, 0xFF); i2++; }
				ok = ok && (zb == 0);

				if (ok)
				{
					NotifyValMsg("Zeitbereichsprüfung: ok", false);
					Result.ErrorCode = ErrorCode.OK;

					#region vorbelegen

					// The 0 answer is the first byte of the first data block, so the checksum,
					// byte count and block log start with it.
					CRC = zb;
					ByteCounter = 1;
					Continue = true;
					BlockCounter = 1;
					BlockLog.InitDataLine();
					BlockLog.AddToDataLine(zb);

					#endregion vorbelegen
				}
				else
				{
					switch (zb)
					{
						case 0x01:
							NotifyValMsg("Zeitbereichsprüfung = " + zb.ToString() + ": ungültig", true);
							return ErrorCode.InvalidTime;
						case 0x02:
							NotifyValMsg("Zeitbereichsprüfung = " + zb.ToString() + ": Endzeit ist kleiner als Datenloggeranfangszeit", true);
							return ErrorCode.InvalidTill;
						case 0x03:
							NotifyValMsg("Zeitbereichsprüfung = " + zb.ToString() + ": Anfangszeit ist größer als Datenloggerendzeit", true);
							return ErrorCode.InvalidFrom;
						case 0xFF:
							NotifyValMsg("Zeitbereichsprüfung = " + zb.ToString() + ": keine Antwort", true);
							return ErrorCode.NoTimeAnswer;
						default:
							NotifyValMsg("Zeitbereichsprüfung = " + zb.ToString() + ": falsche Antwort", true);
							return ErrorCode.WrongTimeAnswer;
					}
				}

				// Datensatzanzahl lesen
				byte[] iv = new byte[4];
				// Header fields are read through ReadDataByte so they count toward the first
				// block's checksum and 256-byte length.
				for (int i = 0; i < 4; i++) { ReadDataByte(ref iv[i], " Datensatzanzahl Byte " + i.ToString()); } // nicht benutzt
				NotifyValMsg("Datensatzanzahl: " + BitConverter.ToUInt32(iv, 0).ToString(), false);

				// Abtastrate lesen
				for (int i = 0; i < 4; i++) { ReadDataByte(ref iv[i], " Anfangsabtastrate Byte " + i.ToString()); }
				CurrIv = BitConverter.ToUInt32(iv, 0);
				NotifyValMsg("Abtastrate: " + CurrIv.ToString(), false);
				CurrIv *= 10; // In 1/10 ms umrechnen

				// Anfangszeitpunkt lesen
				byte[] ts = new byte[6];
				for (int i = 0; i < 6; i++) { ReadDataByte(ref ts[i], "Anfangszeit Byte " + i.ToString()); }

				// The start time comes from the device's six bytes, with the local offset added as
				// for every time marker.
				CurrRecTime.NBytes = ts;
				CurrRecTime.Ticks += Params.TimeOffset;
				LastRecTime = CurrRecTime;

				NotifyValMsg("Anfangszeit: " + CurrRecTime.DateTime.ToString(), false);

				return ErrorCode.OK;
			}
			catch { return ErrorCode.NoAnswer; }
		}

		/// <summary>
		/// Parses the plain stream. A 0 ID byte starts a control sequence: flag 0xFF ends the
		/// stream, and flags without bit 7 are an error. Any other flag is followed by six time
		/// bytes, two count bytes and, when Params.Position is set, two 32-bit values. A nonzero ID
		/// byte is the first byte of a data record of Params.DataLength bytes.
		/// </summary>
		private void ReadBlocksN()
		{
			#region Variablen

			byte b1 = 0;
			byte flags = 0;
			byte event_t = 0;
			byte[] sampledate = new byte[6];
			S104 gpsdate;
			gpsdate = default(S104);
			uint[] gpsinfo = new uint[2];
			byte[] bb = new byte[4];
			bool isstampgps = false;
			bool isstamp = false;

			#endregion Variablen

			do
			{
				SetProgress();
				if (Control.IsCancelled)
				{
					FinishReading("Abbruch");
				}
				else if (ReadDataByte(ref b1, "  ID-Byte"))
				{
					if (b1 == 0) // Steuerzeichen
					{
						ReadDataByte(ref flags, " Flag-Byte");

						isstampgps = false; // 200, 2, 2, 2
						isstamp = false;

						if ((flags == 0xFF) || Control.IsCancelled) // Abschlussidentifizierung
						{
							ApplyData();
							FinishReading("Endekennung");
						}
						else if ((flags & (byte)0x80) == 0) // Nur Flags ohne Zeitmarke --> Fehler
						{
							NotifyValMsg("Datenfehler: Ungültiges Zeitflag! " + flags.ToString("X2"), false);
							if (Result.ErrorCode == ErrorCode.OK) { Result.ErrorCode = ErrorCode.TimeError; }
							Continue = false;
							ApplyData();
							FinishReading("Ungültiges Zeitflag");
						}
						else // Zeitinformation
						{
							for (int i = 0; i < 6; i++) { ReadDataByte(ref sampledate[i], " Zeitstempel Byte " + i.ToString()); }
							gpsdate.NBytes = sampledate;

							gpsdate.Ticks += Params.TimeOffset;
							ReadDataByte(ref event_t, " Anzahl seit letztem Zeitstempel Byte 0");
							ReadDataByte(ref event_t, " Anzahl seit letztem Zeitstempel Byte 1");

							if (Params.Position)
							{
								// GPS-Position oder Stamp lesen
								for (int i = 0; i < 4; i++) { ReadDataByte(ref bb[i], " GPS 1 Byte " + i.ToString()); }
								gpsinfo[0] = BitConverter.ToUInt32(bb, 0);
								for (int i = 0; i < 4; i++) { ReadDataByte(ref bb[i], " GPS 2 Byte " + i.ToString()); }
								gpsinfo[1] = BitConverter.ToUInt32(bb, 0);

								// Both values valid means a GPS fix; a first value of all ones
								// with a valid second means a stamp; both all ones adds nothing.
								if ((gpsinfo[0] != uint.MaxValue) && (gpsinfo[1] != uint.MaxValue)) // GPS erkannt
								{
									GPS.Add(new GlobalPosition()
									{
										Time = gpsdate,
										Latitude = gpsinfo[0],
										Longitude = gpsinfo[1]
									});
									isstampgps = true;
								}
								else if ((gpsinfo[0] == uint.MaxValue) && (gpsinfo[1] != uint.MaxValue)) // Stamp
								{
									Stamps.Add(new Stamp()
									{
										Time = gpsdate,
										Data = gpsinfo[1]
									});
									isstamp = true;
								}
							}

							// Zeit-Events
							ApplyTime(flags, gpsdate, ref isstamp);

						} // Zeitinformation
					}
					else // Normaler Datensatz
					{
						DataRecord rec = new DataRecord(Params.DataLength);
						rec.Time = CurrRecTime;
						// Markers flag only the next data record, so both flags are cleared once
						// used.
						if (isstampgps) { rec.RecState |= MeasRecState.GPS; }
						isstampgps = false;
						if (isstamp) { rec.RecState |= MeasRecState.Stamp; }
						isstamp = false;
						rec.Data[0] = b1;
						for (int i = 1; i < Params.DataLength; i++) { ReadDataByte(ref rec.Data[i], " Datensatz Byte " + i.ToString()); }
						if (Continue) { EnqueueRecord(rec); }
					}
				} // Lesefehler
			} while (Continue);
		}

		/// <summary>
		/// Bytes are logged, summed and counted even after Continue is cleared, so the block
		/// position stays consistent; only the device read is skipped. The first read failure sets
		/// ReadError and ends the session through FinishReading.
		/// </summary>
		private bool ReadDataByte(ref byte AData, string stepinfo = "")
		{
			// Daten lesen
			if (Continue)
			{
				Continue = Control.ReadByte(ref AData);
				if (!Continue)
				{
					if (Result.ErrorCode == ErrorCode.OK)
					{
						Result.ErrorCode = ErrorCode.ReadError;
					}
					FinishReading("Lesefehler" + stepinfo);
				}
			}
			BlockLog.AddToDataLine(AData);
			if (Control.IsCancelled && (Result.ErrorCode == ErrorCode.OK))
			{
				Result.ErrorCode = ErrorCode.Cancelled;
			}

			// Prüfsumme kalkulieren
			CRC += AData;

			// Passenden Block prüfen
			IncByteCounter();

			return Continue;
		}

		/// <summary>
		/// After 256 counted bytes the block trailer is checked. On success the queued records are
		/// stored and the block is acknowledged, either by cyclic pre-confirmation or a single byte
		/// 1. On failure reading stops with BlockError, which replaces any earlier code. Either way
		/// the next block starts with a zero sum and count.
		/// </summary>
		private void IncByteCounter()
		{
			ByteCounter++;
			if (ByteCounter >= 256)
			{
				// CRC-Block prüfen (sendet bei Fehler Befehl zum Beenden des Messprogramms)
				if (CheckBlock())
				{
					ApplyData();
					if (Params.PreConf.Type == PreConfirmationType.Cyclic)
					{
						// Zyklisch Vorbestätigen, falls das der aktuelle Block so vorsieht
						if ((BlockCounter % Params.PreConf.Count) == Params.PreConf.From)
						{
							Control.SendPreConfirmations(Params.PreConf.Count);
						}
					}
					else { Control.SendByte(1); } // sonst typische Blockbestätigung senden
					ResetTrialCount();
				}
				else
				{
					Continue = false;
					Result.ErrorCode = ErrorCode.BlockError;
					FinishReading("Block nicht ok");
				}
				BlockLog.Write("Datenblock");
				CRC = 0;
				ByteCounter = 0;
				BlockCounter++;
			}
		}

		/// <summary>
		/// Reads two checksum bytes and one closing byte; only the checksum is compared, while the
		/// closing byte is just logged. Raising ByteCounter to 258 makes a FinishReading after a
		/// failed check drain nothing more.
		/// </summary>
		private bool CheckBlock()
		{
			byte[] bval = new byte[2];
			bool CRCOk = Control.ReadByte(ref bval[0]);
			ByteCounter++;
			CRCOk = CRCOk && Control.ReadByte(ref bval[1]); // 2 CRC-Bytes
			ushort value = BitConverter.ToUInt16(bval, 0);
			CRCOk &= (CRC == value); // CRC-Bytes checken
			ByteCounter++;

			byte conf = 0;
			Control.ReadByte(ref conf); // Vorwärts Blockabschluss
			BlockLog.Write("Aktueller Satzindex = " + (RecCount + TempRecords.Count).ToString());
			BlockLog.Write("Blockabschlussbyte  = 0x" + conf.ToString("X"));
			BlockLog.Write("Erhaltene Prüfsumme = 0x" + value.ToString("X"));
			BlockLog.Write("Erwartete Prüfsumme = 0x" + CRC.ToString("X"));
			BlockLog.Write("Block ist " + (CRCOk ? "ok" : "fehlerhaft"));
			if (!CRCOk)
			{
				string cmsg = "Blockabschlussbyte  = 0x" + conf.ToString("X") + Environment.NewLine;
				cmsg += "Erhaltene Prüfsumme = 0x" + value.ToString("X") + Environment.NewLine;
				cmsg += "Erwartete Prüfsumme = 0x" + CRC.ToString("X") + Environment.NewLine;
				NotifyDebugMsg(cmsg, true);
			}

			return CRCOk;
		}

		/// <summary>
		/// Only records strictly later than Lasttime are stored, in queue order. The queue is
		/// always emptied, and records are dropped when Store is null. GPS and stamp lists are
		/// cleared in every case.
		/// </summary>
		private void ApplyData()
		{
			Queue<DataRecord> AppliedRecords = new Queue<DataRecord>();
			while (TempRecords.Count > 0)
			{
				DataRecord rec = TempRecords.Dequeue();
				if (rec.Time.Compare(Lasttime) > 0)
				{
					AppliedRecords.Enqueue(rec);
					if (rec.Time.Ticks > Starttime.Ticks) { Starttime.Ticks = rec.Time.Ticks; }
					Lasttime = rec.Time;
					RecCount++;
				}
			}
			Store?.InsertDataRecords(AppliedRecords);
			Store?.InsertGpsData(GPS);
			GPS.Clear();
			Store?.InsertStampData(Stamps);
			Stamps.Clear();
		}

		/// <summary>
		/// Open-end mode sends four zero bytes and reads until a read fails or the user cancels.
		/// Otherwise it sends a single 0 and drains the rest of the current block. Continue is
		/// cleared in both cases.
		/// </summary>
		private void FinishReading(string cause)
		{
			NotifyValMsg("Ende: " + cause, false);
			if (Control.ReadDataOpenEnd)
			{
				// Abschließend: Offen und leeren
				NotifyValMsg("Bestätige Ende mit 4 x 0", false);
				Control.SendDataEx(_inetZeros, 4, 1000);
				Control.Delay(200);
				byte ia = 0;
				bool ok;
				do
				{
					ok = Control.ReadByte(ref ia, 0x00, 500);
					if (!ok) { break; }
				} while (!Control.IsCancelled);
			}
			else
			{
				// bestätigen und blockende lesen
				NotifyValMsg("Bestätige Ende mit 0", false);
				Control.SendByte(0);
				Control.Delay(6);
				ReadRemainingBlock();
			}
			Continue = false;
		}

		/// <summary>
		/// A block spans 258 counted bytes (256 data plus two checksum). Example: at count 100 up
		/// to 158 more bytes are read, stopping early on a failed read; nothing is read between
		/// blocks (count 0).
		/// </summary>
		private void ReadRemainingBlock()
		{
			bool ok;
			byte ib = 0;
			if ((ByteCounter > 0) && (ByteCounter < 258))
			{
				do
				{
					ok = Control.ReadByte(ref ib, 0x00, 500);
					ByteCounter++;
				} while (ok && (ByteCounter < 258));
			}
		}

		#endregion typische Modemmsgs

		#region XModem

		/// <summary>
		/// The parse state lives outside the block loop, because records and time markers can span
		/// the 128-byte XModem blocks.
		/// </summary>
		internal enum XModemStep { ID = 0, Flag = 1, Time = 2, Record = 3, Repeat = 4, End = 5 }

		/// <summary>
		/// The request is the address with bit 7 set, the command, the confirmation and six
		/// start-time bytes in units of 10 ticks, not split into nibbles. The device sends no
		/// header here, so the interval comes from Interval1 and the time cursor starts at
		/// Starttime. OK is returned unless an exception occurs; the send result is only logged.
		/// </summary>
		private ErrorCode RequestDataXModem()
		{
			try
			{
				NotifyValMsg("Anfrage via XModem", false);

				byte[] params_block = new byte[3 + 6];                                                 // Index
				params_block[0] = (byte)(Params.Command.Address | 0x80);
				params_block[1] = Params.Command.Command;
				params_block[2] = Params.Command.Confirmation;
				NotifyValMsg("Request starttime = " + Starttime.ToString(""), false);
				long t4 = Starttime.Ticks - Params.TimeOffset;
				if (t4 < 0) { t4 = 0; }
				t4 = (long)Math.Round(t4 / 10d);
				Array.Copy(BitConverter.GetBytes(t4), 0, params_block, 3, 6);

				bool ok = Control.SendData(params_block, params_block.Length) == params_block.Length;
				ok = ok && Control.SendCommand(Params.Command, true, true, true);

				NotifyValMsg("Request data = " + (ok ? "ok" : "Error!"), false);

				CurrIv = Params.Interval1.S103;
				NotifyValMsg("Abtastrate: " + CurrIv.ToString(), false);
				CurrIv *= 10; // In 1/10 ms umrechnen

				// Anfangszeitpunkt lesen
				CurrRecTime.Ticks = Starttime.Ticks;
				LastRecTime = CurrRecTime;
				NotifyValMsg("Anfangszeit: " + CurrRecTime.DateTime.ToString(), false);

				return ErrorCode.OK;
			}
			catch { return ErrorCode.NoAnswer; }
		} // Datenanforderung

		#region Lesen

		/// <summary>
		/// The receiver starts the transfer with NAK (0x15). Each pass scans for SOH (0x01) or EOT
		/// (0x04) and then reads the block number, its complement, 128 data bytes and a one-byte
		/// sum. Valid blocks are parsed, stored and answered with ACK (0x06), or with EOT (0x04)
		/// once the end state is reached. An invalid block gets no reply, and scanning resumes. EOT
		/// from the device is acknowledged and ends reading.
		/// </summary>
		private void ReadBlocksXModem()
		{
			Control.SendByte(0x15); // NAK

			#region Variablen

			bool SOH; // Start of header
			bool EoT; // End of transmission
			byte b;
			int expectedblocknumber = 1;
			int blocknumber = 0;
			XModemStep step = XModemStep.ID;
			bool isstamp = false;
			DataRecord rec = null;
			int recbytecount = 0;
			byte flags = 0;
			int time2byte = 0;
			byte[] timebytes = new byte[6];

			#endregion Variablen

			do
			{
				SetProgress();
				CheckXModemCancelled();
				SOH = false; EoT = false;
				if (Continue)
				{
					int trials = 0;
					do // nach Steuerzeichen suchen
					{
						b = 0;
						if (ReadXModemByte(ref b, "Blockkennung"))
						{
							SOH |= (b == 0x01);
							EoT |= (b == 0x04);
						}
					} while (Continue && (trials < 5) && !(SOH || EoT));
				}
				if (SOH)
				{
					b = 0;
					XModemBlock block = new XModemBlock(0);
					ReadXModemByte(ref b, "Blocknummer");
					block.Number = b;
					ReadXModemByte(ref b, "Blocknummer XOR");
					block.XOR = b;
					block.CRC = 0;
					for (int i = 0; i < 128; i++)
					{
						ReadXModemByte(ref b, "Block Byte " + i.ToString());
						block.Data[i] = b;
						block.CRC += b;
					}
					// The block must match the sum, the expected number and that number XOR 255;
					// for block 1 the complement must be 254.
					if (ReadXModemByte(ref b, "Block CRC") && (block.CRC == b) && (block.Number == expectedblocknumber) && (block.XOR == (expectedblocknumber ^ 255)))
					{
						ResetTrialCount();
						blocknumber++;
						BlockLog.Write("Block " + blocknumber.ToString());
						BlockLog.InitDataLine();
						for (int i = 0; i < 128; i++)
						{
							b = block.Data[i];
							BlockLog.AddToDataLine(b);
							switch (step)
							{
								case XModemStep.ID: //  1. Flags, ID für Zeit- und Datensätze
									if (b == 0)
									{
										step = XModemStep.Flag;
										isstamp = false;
									}
									else
									{
										rec = new DataRecord(Params.DataLength);
										rec.Time = CurrRecTime;
										if (isstamp) { rec.RecState |= MeasRecState.Stamp; }
										isstamp = false;
										rec.Data[0] = b;
										recbytecount = 1;
										if (recbytecount == Params.DataLength)
										{
											if (!EndByTime) { EnqueueRecord(rec, "D"); }
											step = CheckStepByTime(XModemStep.ID);
										}
										else
										{
											step = XModemStep.Record;
										}
									}
									break;
								case XModemStep.Flag: // Flags, 2. Value
									if (b == 0xFF)
									{
										NotifyValMsg("Ende: Endekennung", false);
										Continue = false;
										step = XModemStep.End;
									}
									else if (b >= 0x80) // 0xD0 or 0x90
									{
										flags = b;
										time2byte = 0;
										isstamp = false;
										step = XModemStep.Time;
									}
									else
									{
										// A value from 1 to 0x7F repeats the previous record that
										// many times. Example: 3 queues three copies at
										// CurrRecTime, CurrRecTime + CurrIv and CurrRecTime +
										// 2·CurrIv. A value of 0 or no previous record goes back
										// to ID.
										if ((b > 0) && (rec != null))
										{
											for (int j = 0; j < b; j++)
											{
												if (!EndByTime)
												{
													DataRecord strec = new DataRecord(rec);
													strec.Time = CurrRecTime;
													EnqueueRecord(strec, "R");
												}
											}
											step = CheckStepByTime(XModemStep.ID);
										}
										else
										{
											step = XModemStep.ID;
										}
									}
									break;
								case XModemStep.Time: // Zeitinformation
									{
										timebytes[time2byte] = b;
										time2byte++;
										if (time2byte >= 6)
										{
											S104 time = new S104();
											time.NBytes = timebytes;
											time.Ticks += Params.TimeOffset;
											ApplyTime(flags, time, ref isstamp);
											step = CheckStepByTime(XModemStep.ID);
										}
									}
									break;
								case XModemStep.Record:
									if (rec != null)
									{
										rec.Data[recbytecount] = b;
										recbytecount++;
										if (recbytecount == Params.DataLength)
										{
											if (!EndByTime) { EnqueueRecord(rec, "D"); }
											step = CheckStepByTime(XModemStep.ID);
										}
									}
									break;
								// The End state falls here, so the remaining bytes of the block
								// are ignored.
								default: break; // switch b
							} // switch state
						} // for

						// Nächsten Block
						ApplyData();
						// Block numbers wrap modulo 256: after 255 the next expected number is 0.
						expectedblocknumber = (expectedblocknumber + 1) % 256;
						Control.SendByte((step == XModemStep.End) ? (byte)0x04 : (byte)0x06);
					}
				}
				else if (EoT)
				{
					NotifyValMsg("Ende: EoT", false);
					Control.SendByte(0x06);
					Continue = false;
				}
			} while (Continue);
		}

		/// <summary>
		/// Unlike ReadDataByte, this adds nothing to a checksum or byte count. On a read failure it
		/// sets ReadError if no error is set yet and sends EOT (0x04) to the device.
		/// </summary>
		private bool ReadXModemByte(ref byte data, string stepinfo = "")
		{
			if (Continue)
			{
				Continue = Control.ReadByte(ref data);
				if (!Continue)
				{
					if (Result.ErrorCode == ErrorCode.OK)
					{
						Result.ErrorCode = ErrorCode.ReadError;
					}
					NotifyValMsg("Ende: Lesefehler" + stepinfo, false);
					Control.SendByte(0x04); // Modemende
				}
			}
			CheckXModemCancelled();
			return Continue;
		}

		/// <summary>
		/// CAN (0x18) is sent and Cancelled recorded only while the code is still OK, so repeated
		/// checks after a cancel send nothing more.
		/// </summary>
		private void CheckXModemCancelled()
		{
			if (Control.IsCancelled)
			{
				if (Result.ErrorCode == ErrorCode.OK)
				{
					Result.ErrorCode = ErrorCode.Cancelled;
					NotifyValMsg("Ende: Abbruch", false);
					Control.SendByte(0x18); // Abbruch
				}
				Continue = false;
			}
		}

		#endregion Lesen

		#region zeitgesteuert

		/// <summary>
		/// True only for a bounded range once the time cursor has passed Until; after that, records
		/// are no longer queued and the parser moves to End.
		/// </summary>
		private bool EndByTime
		{
			get
			{
				return (Params.TimeRange.Kind == TimeRangeKind.Range) && (CurrRecTime > Params.TimeRange.Until);
			}
		}

		private XModemStep CheckStepByTime(XModemStep step)
		{
			return (EndByTime) ? XModemStep.End : step;
		}

		#endregion zeitgesteuert

		#endregion XModem
	}

}
