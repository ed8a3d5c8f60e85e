/*
 * Loads a saved logger file into a StoreAssistant. Load reads a general header with its 16-bit
 * checksum, then loops over entries, each made of an int id and an int64 size, followed by a body
 * and a trailing 16-bit checksum. An entry is applied only when its checksum matches and the store
 * options allow that kind of data. Parameter entries fill the device through ApplyConfig and set
 * up evaluation channels, while other entries feed protocols, headlines, channels, chapters, GPS
 * positions and measurement records into the store. Progress is reported and cancellation is
 * checked throughout.
 */
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.Sys;
using System;
using System.IO;

namespace NORDELIX.DL.NORDELIX2
{
    public class FileAssistant : Assistant
    {
        /// <summary>
        /// Copies the raw configuration blob into the logger's device structures, with the layout
        /// chosen by the device class from the file header. For NQ, ELS, N5 and N6 the parts lie
        /// back to back in a fixed order, while N7 uses fixed offsets. Any other device class
        /// matches no case and leaves the device unchanged. The logger's device must be of the type
        /// that matches prm.DevClass, or the cast throws.
        /// </summary>
        private static void ApplyConfig(Logger logger, GeneralFileParams prm, GeneralLoggerConfig cfg)
        {
            int Pos = 0;
            switch (prm.DevClass)
            {
                case DeviceClass.NQ:
                    {
                        NQ.Datalogger device = (NQ.Datalogger)logger.Device;

                        Array.Copy(cfg.Data, Pos, device.Header.Data, 0, device.Header.Size); Pos += device.Header.Size;
                        Array.Copy(cfg.Data, Pos, device.ModuleRec.Data, 0, device.ModuleRec.Size); Pos += device.ModuleRec.Size;
                        Array.Copy(cfg.Data, Pos, device.Configuration.Data, 0, device.Configuration.Size); Pos += device.Configuration.Size;
                        Array.Copy(cfg.Data, Pos, device.Extension.Data, 0, device.Extension.Size);
                    }
                    break;

                case DeviceClass.ELS:
                    {
                        ELS.Datalogger device = (ELS.Datalogger)logger.Device;

                        Array.Copy(cfg.Data, Pos, device.Header.Data, 0, device.Header.Size); Pos += device.Header.Size;
                        Array.Copy(cfg.Data, Pos, device.Variables.Data, 0, device.Variables.Size); Pos += device.Variables.Size;
                        Array.Copy(cfg.Data, Pos, device.Configuration.Data, 0, device.Configuration.Size);
                    }
                    break;

                case DeviceClass.N5:
                case DeviceClass.N6:
                    {
                        NX.Datalogger device = (NX.Datalogger)logger.Device;

                        Array.Copy(cfg.Data, Pos, device.Header.Data, 0, device.Header.Size); Pos += device.Header.Size;
                        Array.Copy(cfg.Data, Pos, device.Variables.Data, 0, device.Variables.Size); Pos += device.Variables.Size;
                        Array.Copy(cfg.Data, Pos, device.Configuration.Data, 0, device.Configuration.Size);
                        device.Configuration.CorrectOEM(); Pos += device.Configuration.Size;

                        // Pos advances after Extension, so Linearisation is read from the bytes
                        // that follow Extension.
                        Array.Copy(cfg.Data, Pos, device.Extension.Data, 0, device.Extension.Size); Pos += device.Extension.Size;
                        Array.Copy(cfg.Data, Pos, device.Linearisation.Data, 0, device.Linearisation.Size); Pos += device.Linearisation.Size;
                        // SCR starts where Linearisation ends.
                        Array.Copy(cfg.Data, Pos, device.SCR.Data, 0, device.SCR.Size);
                    }
                    break;

                case DeviceClass.N7:
                    {
                        N7.Datalogger device = (N7.Datalogger)logger.Device;

                        // For N7 the blob starts with the SCR, and the first 38 header bytes are
                        // taken from SCR offset 0x18 rather than from a separate part of the blob.
                        Array.Copy(cfg.Data, Pos, device.SCR.Data, 0, device.SCR.Size);
                        Array.Copy(device.SCR.Data, 0x18, device.Header.Data, 0, 38);

                        // Firmware fields from 0xC0 onward: FwMain at 0xC0, FwSub at 0xC1, FwRev
                        // at 0xC2, Polynomial at 0xC3-0xC4, Preset at 0xC5-0xC6, Version at 0xC7
                        // and Subversion at 0xC8.
                        Pos = 0xC0;
                        device.Header.FwMain = cfg.Data[Pos++];
                        device.Header.FwSub = cfg.Data[Pos++];
                        device.Header.FwRev = cfg.Data[Pos++];
                        device.Header.Polynomial = cfg.GetUInt16(Pos); Pos += 2;
                        device.Header.Preset = cfg.GetUInt16(Pos); Pos += 2;
                        device.Header.Version = cfg.Data[Pos++];
                        device.Header.Subversion = cfg.Data[Pos++];

                        // From 0x100 the blob holds Variables, the first 128 Linearisation bytes,
                        // a 4-byte flag field of which only the first byte is used, Events,
                        // Extension, and then the second 128 Linearisation bytes.
                        Pos = 0x100;
                        Array.Copy(cfg.Data, Pos, device.Variables.Data, 0, device.Variables.Size); Pos += device.Variables.Size;
                        Array.Copy(cfg.Data, Pos, device.Linearisation.Data, 0, 128); Pos += 128;
                        device.Header.Flags = (N7.HeaderFlag)cfg.Data[Pos]; Pos += 4;
                        Array.Copy(cfg.Data, Pos, device.Events.Data, 0, device.Events.Size); Pos += device.Events.Size;
                        Array.Copy(cfg.Data, Pos, device.Extension.Data, 0, device.Extension.Size);
                        // Extension.Version is set from the SCR after the copy, replacing the byte
                        // the blob held there.
                        device.Extension.Version = (byte)device.SCR.XConfig; Pos += device.Extension.Size;
                        Array.Copy(cfg.Data, Pos, device.Linearisation.Data, 128, 128);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads one user time range: a length byte, that many name bytes, and then a fixed-size
        /// ChapterDisplayRangesData block. Every byte read is added to wcrc as a plain wrapping
        /// sum. pos advances for each byte position, even past len where nothing is read, so a
        /// truncated entry still moves pos to its end and the caller's loop finishes. The method
        /// returns a chapter only when both times are valid, and null otherwise.
        /// </summary>
        private static NORDELIX3.Chapter ReadUserTimeRange(IOUtils.File file, ref int pos, int len, ref ushort wcrc)
        {
            NORDELIX3.Chapter result = new NORDELIX3.Chapter();

            result.Kind = Evaluation.ChapterKind.Range;

            byte nlen = 0;
            // The one length byte gives the name length. A length of zero gives an empty name.
            if (pos < len) { file.ReadByte(ref nlen, 5000); wcrc += nlen; } pos++;

            string s = "";
            byte c = 0;
            for (int i = 0; i < nlen; i++)
            {
                // Each byte becomes one char with the same code value, so a name uses one byte per
                // character.
                if (pos < len) { file.ReadByte(ref c, 5000); wcrc += c; s += ((char)c).ToString(); } pos++;
            }
            result.Name = s;
            ChapterDisplayRangesData data = new ChapterDisplayRangesData();
            for (int i = 0; i < data.Data.Length; i++)
            {
                // Positions at or past len are skipped without reading, so those bytes of data
                // keep the values they were constructed with.
                if (pos < len) { file.ReadByte(ref c, 5000); wcrc += c; data.Data[i] = c; } pos++;
            }
            try
            {
                // Start and end must both have non-negative ticks and lie no later than the
                // year-9999 limit built here. If either check fails, or if any step throws, the
                // method returns null.
                S104 dt9999 = new S104 { DateTime = new DateTime(9999, 12, 31) };

                if (data.TAnf.Ticks >= 0 && data.TAnf.Compare(dt9999) <= 0 &&
                    data.TEnde.Ticks >= 0 && data.TEnde.Compare(dt9999) <= 0)
                {
                    // A set User flag marks the range as Calculated; otherwise it counts as coming
                    // from the Device.
                    result.Origin = data.User ? Evaluation.Origin.Calculated : Evaluation.Origin.Device;
                    result.From = data.TAnf;
                    result.Until = data.TEnde;

                    // Bytes 260 to 403 of the chapter data are cleared before the axis values are
                    // written.
                    for (int i = 260; i < 404; i++) { result.Data[i] = 0; }
                    result.XAxisFrom = data.Xmin.Ticks;
                    result.XAxisUntil = data.Xmax.Ticks;

                    result.SetYAxisStart(ChartAxis.Left1, data.LYmin);
                    result.SetYAxisEnd(ChartAxis.Left1, data.LYmax);

                    result.SetYAxisStart(ChartAxis.Right1, data.RYmin);
                    result.SetYAxisEnd(ChartAxis.Right1, data.RYmax); return result;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns an error if the header read fails, a cancel result if the user cancels, and an
        /// error with a message if an entry throws; otherwise it returns OK. Entries are read in
        /// file order, and some depend on earlier ones: text entries need their protocol to be in
        /// the list already, and UserTimeRanges takes its interval from the last ProgramParameter
        /// entry read.
        /// </summary>
        public Result Load(IOUtils.File file, StoreAssistant store)
        {
            store.Logger.Control.SetProgress(0);

            bool ok = true;
            ushort wcrc = 0;

            // Reading always restarts at the start of the file, whatever the stream position was.
            file.SeekStart();

            GeneralFileParams gfp = new GeneralFileParams();
            ok = ok && file.ReadBytes(ref gfp.Data);
            ok = ok && file.ReadWord(ref wcrc);

            // A checksum mismatch only skips the header metadata: ok stays true and the entries
            // are still read.
            if (ok && store.Options.Parameters != OptionRange.None && wcrc == gfp.WordCRC())
            {
                store.Logger.General.ProgVersion = gfp.ProgVersion;
                store.Logger.General.ProgSerialNumber = gfp.ProgSerialNumber;
                store.Logger.General.FileVersion = Sys.Core.CreateVersion(file.Version.Main, file.Version.Sub, file.Version.Type);
                store.Logger.General.FileDate.DateTime = gfp.SaveDate;
            }

            Result result = new Result() { ErrorCode = ok ? ErrorCode.OK : ErrorCode.Error };

            GeneralLoggerConfig cfg = new GeneralLoggerConfig();
            GeneralProgParams prm = new GeneralProgParams();
            Evaluation.Assistant assi = new Evaluation.Assistant(store.Logger);
            System.Collections.Generic.List<ProtocolData> protocols = new System.Collections.Generic.List<ProtocolData>();
            System.Collections.Generic.List<Adjustment64Data> adjusts = new System.Collections.Generic.List<Adjustment64Data>();

            // Each pass reads one entry header; once ok turns false, the loop ends.
            while (ok && (!file.EoF))
            {
                try
                {
                    if (store.Logger.Control.IsCancelled) { result = new Result { ErrorCode = ErrorCode.Cancelled }; break; }

                    store.Logger.Control.SetProgress(file.Progress);

                    // The default case skips size - 2 bytes and then reads a 2-byte checksum, so
                    // size covers both the body and its checksum.
                    int id = 0; file.ReadInt(ref id);
                    long size = 0; file.ReadInt64(ref size);

                    switch ((FileEntryID)id)
                    {
                        case FileEntryID.Parameter:
                            ok = ok && file.ReadBytes(ref cfg.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            if (ok && store.Options.Parameters != OptionRange.None && wcrc == cfg.WordCRC())
                            {
                                // ApplyConfig has to fill the device first, because the evaluation
                                // channels are initialised from the channel infos that this device
                                // creates.
                                ApplyConfig(store.Logger, gfp, cfg);
                                assi.InitChannels(store.Logger.Device.CreateChannelInfos());
                            }
                            break;

                        case FileEntryID.ConfigurationN7:
                            {
                                N7.DeviceConfiguration n7config = new N7.DeviceConfiguration();
                                ok = ok && file.ReadBytes(ref n7config.Data);
                                ok = ok && file.ReadWord(ref wcrc);

                                // The store's device must be an N7 logger here; otherwise the cast
                                // throws and the catch ends the load with an error.
                                if (ok && store.Options.Parameters != OptionRange.None && wcrc == n7config.WordCRC())
                                {
                                    ((N7.Datalogger)store.Logger.Device).Configuration.CopyFrom(n7config);
                                }
                            }
                            break;

                        case FileEntryID.TestProtocol:

                            ProtocolData protocol = new ProtocolData();
                            ok = ok && file.ReadBytes(ref protocol.RLBK2.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            if (ok && store.Options.MeasData != OptionRange.None && wcrc == protocol.RLBK2.WordCRC())
                            {
                                // Protocol IDs are 1-based and follow the order in which protocols
                                // are accepted, while text entries address protocols by their
                                // 0-based list index.
                                protocol.ID = protocols.Count + 1;
                                protocols.Add(protocol);
                            }
                            break;

                        case FileEntryID.TestProtocolTextsAnsi:

                            RLBK4AnsiTexts ansiTexts = new RLBK4AnsiTexts();
                            ok = ok && file.ReadBytes(ref ansiTexts.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            // Texts attach only to a protocol already in the list, and bit 0x0001
                            // of Optionen marks that ANSI texts are present.
                            if (ok && store.Options.MeasData != OptionRange.None && wcrc == ansiTexts.WordCRC() && ansiTexts.ProtocolIndex >= 0 && ansiTexts.ProtocolIndex < protocols.Count)
                            {
                                protocol = protocols[ansiTexts.ProtocolIndex];
                                protocol.AnsiTexts.CopyFrom(ansiTexts);
                                protocol.Optionen |= 0x0001;
                            }
                            break;

                        case FileEntryID.TestProtocolTextsUnicode:

                            // A Unicode entry carries its own protocol index, which is read into
                            // id. Its text body is size - 6 bytes, e.g. size 206 gives 200. If
                            // size is below 6 or does not fit an int, the load stops.
                            ok = ok && file.ReadInt(ref id);
                            ok = ok && size >= (2 + 2 + 2) && size <= int.MaxValue;
                            if (!ok) break;
                            DataStruct unicodeTexts = new DataStruct((int)size - (2 + 2 + 2));
                            ok = ok && file.ReadBytes(ref unicodeTexts.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            if (ok && store.Options.MeasData != OptionRange.None && wcrc == unicodeTexts.WordCRC() && id >= 0 && id < protocols.Count)
                            {
                                protocol = protocols[id];
                                protocol.UnicodeTexts.Apply(unicodeTexts);
                                // Bit 0x0002 of Optionen marks that Unicode texts are present.
                                protocol.Optionen |= 0x0002;
                            }
                            break;

                        case FileEntryID.ProgramParameter:

                            ok = ok && file.ReadBytes(ref prm.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            // The block is applied only when its Vorhanden flag is set, and its
                            // ten headlines go to indexes 0 to 9.
                            if (ok && store.Options.Parameters != OptionRange.None && wcrc == prm.WordCRC() && prm.Vorhanden)
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    Evaluation.HeadLine headLine = prm.GetHeadLine(i);
                                    store.Storages.Evaluation.InsertHeadLine(i, headLine.Caption, headLine.Text);
                                }
                            }
                            break;

                        case FileEntryID.Channel:

                            Channel channel = new Channel();
                            ok = ok && file.ReadBytes(ref channel.Data);
                            ok = ok && file.ReadWord(ref wcrc);

                            if (ok && store.Options.Parameters != OptionRange.None)
                            {
                                // Files of the DORREVAN kind check only the first 3072 channel bytes.
                                if (wcrc == (gfp.DORREVAN ? channel.WordCRC(3072) : channel.WordCRC()))
                                {
                                    Evaluation.Channels.Channel newChannel;
                                    // Calculated channels, and every channel on a VDL2 logger, are
                                    // appended with the next free number. All other channels keep
                                    // their channel number and are converted against the device
                                    // channel with that number.
                                    if (store.Logger.DevClass == DeviceClass.VDL2 || channel.Origin == Evaluation.Origin.Calculated)
                                    {
                                        newChannel = channel.Convert(assi.Channels.Count + 1, null);
                                        assi.Channels.Add(newChannel);
                                    }
                                    else
                                    {
                                        Evaluation.ID id1 = new Evaluation.ID()
                                        {
                                            Number = channel.ChannelNumber,
                                            Origin = Evaluation.Origin.Device
                                        };
                                        var org = assi.Channels.FindChannel(id1);
                                        newChannel = channel.Convert(channel.ChannelNumber, org);
                                    }
                                    store.Storages.Evaluation.InsertChannel(newChannel);
                                }
                            }
                            break;

                        case FileEntryID.Adjustment:
                            // An entry size of exactly 1538 marks the 32-bit adjustment layout,
                            // which is converted to the 64-bit form; any other size is read as
                            // 64-bit data. Adjustments are kept only when the Parameters option is
                            // All.
                            if (size == 1538)
                            {
                                Adjustment32Data adjust32 = new Adjustment32Data();

                                ok = ok && file.ReadBytes(ref adjust32.Data);
                                ok = ok && file.ReadWord(ref wcrc);

                                if (ok && store.Options.Parameters == OptionRange.All && wcrc == adjust32.WordCRC())
                                {
                                    Adjustment64Data adjust = new Adjustment64Data(adjust32);
                                    adjusts.Add(adjust);
                                }
                            }
                            else
                            {
                                Adjustment64Data adjust = new Adjustment64Data();

                                ok = ok && file.ReadBytes(ref adjust.Data);
                                ok = ok && file.ReadWord(ref wcrc);

                                if (ok && store.Options.Parameters == OptionRange.All && wcrc == adjust.WordCRC())
                                {
                                    adjusts.Add(adjust);
                                }
                            }
                            break;

                        case FileEntryID.GPS:
                            {
                                GpsPosition position = new GpsPosition();

                                ok = ok && file.ReadBytes(ref position.Data);
                                ok = ok && file.ReadWord(ref wcrc);

                                // Unlike the other entries, this test leaves out ok: a position is
                                // stored whenever Parameters is All and the checksum matches.
                                if (store.Options.Parameters == OptionRange.All && wcrc == position.WordCRC())
                                {
                                    store.Storages.Data.GPS.Insert(position.Position);
                                }
                            }
                            break;

                        case FileEntryID.UserTimeRanges:
                            {
                                // pos starts at 0, so no byte of the entry is counted as used
                                // yet. len leaves out the trailing 2-byte checksum. The range
                                // checksum wcrc1 is built but never compared.
                                int pos = 0;
                                // id numbers only the accepted chapters, from 1 upward; a range
                                // that comes back null is still read through but takes no number.
                                id = 1;
                                ushort wcrc1 = 0;

                                int len = (int)size - 2;

                                while (pos < len)
                                {
                                    NORDELIX3.Chapter chapter = ReadUserTimeRange(file, ref pos, len, ref wcrc1);
                                    if ((chapter != null) && (store.Options.MeasData != OptionRange.None))
                                    {
                                        chapter.ID = id;

                                        // MW_Index comes from the last ProgramParameter entry read
                                        // before this one, and if there was none prm keeps its
                                        // constructed value. For example, 2 gives Day, while 0 or
                                        // 5 gives All.
                                        chapter.Interval =
                                            prm.MW_Index == 1 ? Intervals.Hour :
                                            prm.MW_Index == 2 ? Intervals.Day :
                                            prm.MW_Index == 3 ? Intervals.Quarter :
                                            prm.MW_Index == 4 ? Intervals.Minute : Intervals.All;

                                        var convertedChapter = chapter.ConvertTo(null);
                                        assi.Chapters.Add(convertedChapter);
                                        store.Storages.Evaluation.InsertChapter(convertedChapter);
                                        id++;
                                    }
                                }

                                // The entry's trailing checksum is read to reach the next entry,
                                // but it is not compared.
                                ok = ok && file.ReadWord(ref wcrc);
                            }
                            break;

                        case FileEntryID.MeasDataBlock:

                            // Without the MeasData option, the whole load stops at this entry.
                            if (store.Options.MeasData == OptionRange.None) { ok = false; break; }

                            store.PrepareMeasData();

                            byte[] data1 = new byte[32764];
                            uint crc1 = 0;

                            CrcTable32 crctable1 = new CrcTable32(1433554273u);

                            int offs1;
                            // This is the number of whole records in a block, e.g. a RecordLength
                            // of 20 gives 32764 / 20 = 1638 records; leftover bytes at the end of
                            // a block are not used.
                            int recount = 32764 / store.Logger.Device.RecordLength;
                            int recdata = store.Logger.Device.RecordDataLength;

                            DataRecord record1 = new DataRecord(recdata);

                            bool Q = store.Logger.Device.DevClass == DeviceClass.NQ;
                            // NQ records start with a 4-byte time. Other classes hold a 6-byte
                            // time in an 8-byte slot, so offs1 moves on by 4 or by 8.
                            int timelen = Q ? 4 : 6;
                            byte[] time = new byte[timelen];

                            S104 time1 = new S104(-1);

                            long datacount = 0; //Anzahl RecordNr
                            // Reads 32764-byte blocks, each followed by a 32-bit CRC, until the
                            // end of the file, a failed read, or the record count from the header
                            // is reached.
                            while (ok && (!file.EoF))
                            {
                                ok = ok && datacount < gfp.MeasRecCount;
                                ok = ok && file.ReadBytes(ref data1);
                                ok = ok && file.ReadUInt(ref crc1);
                                // A block whose CRC does not match is skipped whole, and the load
                                // carries on.
                                if (ok && crc1 == crctable1.BuildCrc(data1, 0u, data1.Length))
                                {
                                    offs1 = 0;
                                    for (int ri = 0; ri < recount; ri++)
                                    {
                                        record1.RecState = NORDELIX.DL.MeasRecState.Valid;
                                        if (Q)
                                        {
                                            Array.Copy(data1, offs1, time, 0, timelen);
                                            record1.Time.QBytes = time; offs1 += 4;
                                        }
                                        else
                                        {
                                            Array.Copy(data1, offs1, time, 0, timelen);
                                            record1.Time.NBytes = time; offs1 += 8;
                                        }

                                        Array.Copy(data1, offs1, record1.Data, 0, recdata); offs1 += recdata;

                                        // An empty record takes the time of the previous record
                                        // plus one tick and is marked Empty.
                                        if (record1.DataIsEmpty)
                                        {
                                            record1.Time = time1;
                                            record1.Time.Ticks++;
                                            record1.RecState = NORDELIX.DL.MeasRecState.Empty;
                                            record1.DataIsEmpty = true;
                                        }
                                        
                                        // datacount caps the stored records at the header's
                                        // MeasRecCount; once that count is reached, the check at
                                        // the top of the block loop ends reading.
                                        if (datacount < gfp.MeasRecCount) store.MeasData.InsertDataRecord(record1);
                                        datacount++; time1 = record1.Time;

                                        store.Logger.Control.SetProgress(file.Progress, time1);

                                        // Cancelling inside a block returns at once, and the
                                        // remaining records and blocks are not read.
                                        if (store.Logger.Control.IsCancelled) { return new Result { ErrorCode = ErrorCode.Cancelled }; }
                                    }
                                }
                                store.Logger.Control.SetProgress(file.Progress, time1);
                            }
                            break;

                        case FileEntryID.MeasDataRecord:
                            if (store.Options.MeasData == OptionRange.None) { ok = false; break; }

                            // Both branches set ok to false, so this entry ends the load either
                            // way.
                            ok = false;
                            break;

                        default:
                            // Unknown entries are skipped by their size; their checksum is read
                            // but not compared.
                            file.Seek(size - 2, SeekOrigin.Current);
                            ok = ok && file.ReadWord(ref wcrc);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop and replaces the result with an error that
                    // carries the exception message.
                    ok = false;
                    result = new Result { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
                }
            }

            return result;
        }
    }
}
