/*
 * Reads and writes a tagged binary file whose header says main version 3. Save writes two header
 * blocks (LoggerData, then DeviceDataTemplate, each followed by a 16-bit check word from WordCRC).
 * It then writes segments made of an int id, an int size, a payload and a trailing word. Load
 * reads the same header and walks the segments in file order, switching on the id and filling
 * store.Storages and store.Logger. Strings in both directions are UTF-16 words ended by a zero
 * word, and each measurement record carries its own 32-bit CRC. Both methods poll the cancel flag
 * often and return a Cancelled Result at once; an exception becomes an Error Result carrying its
 * message.
 */
using System;
using System.Runtime.InteropServices;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.IOUtils;
using System.Collections.Generic;
using NORDELIX.DL.Logbook;
using NORDELIX.DL.Device;
using NORDELIX.DORREVAN;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Erstellung von Importdateien
    /// </summary>
    public class FileAssistant : Assistant
    {
        /// <summary>
        /// Reads 16-bit words from the current position and appends each one as a UTF-16 code unit
        /// until a zero word is read; it is the counterpart of WriteUnicodeString. A failed word
        /// read ends the loop the same way the terminator does, and the method still returns true.
        /// Only an exception from the file gives false, and text then holds what was read before
        /// it. Callers chain the result into their stat flag.
        /// </summary>
        bool ReadUnicodeString(File file, out string text)
        {
            // An immediate zero word leaves text empty; WriteUnicodeString writes just that word
            // for a null or empty string.
            text = "";

            ushort wd = 0;
            bool v = true;

            try
            {
                while (v)
                {
                    // v becomes false when the read fails or, on the next line, when the word is
                    // the zero terminator; the terminator is consumed but not appended.
                    v = file.ReadWord(ref wd);
                    v = v && wd > 0;

                    if (v)
                    {
                        // Each word is cast straight to char, so a surrogate pair comes back as
                        // two code units; a character with code 0 inside a text would end it early
                        // on reading.
                        text += ((char)wd).ToString();
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a whole file into store: first the two header blocks, or a jump past them, then
        /// segments until end of file, a failed read or an exception. store.Options decides what is
        /// kept. Channel entries need Parameters other than None. Logbook, GPS, adjustment,
        /// annotation, phase, headline and earth temperature entries need All. Chapters need
        /// MeasData other than None, and MeasData None ends the loop at the first measurement
        /// block. A segment whose check word does not match is dropped without failing the load.
        /// </summary>
        public Result Load(File file, StoreAssistant store)
        {
            LoggerData logger;
            bool ret = true;
            ushort wd = 0;
            int tt, id=0;
            Result res;
            bool stat;
            DeviceStruct dv;
            string cp = "";
            List<Channel> devchannels;
            bool firstFile;

            // Progress starts at 0 here; after that it follows file.Progress at the top of each
            // segment and after each measurement record.
            store.Logger.Control.SetProgress(0);
            
            ret = true;

            // Reading always starts from the beginning, wherever the File object was left.
            file.SeekStart();

            // Rahmendaten
            if (store.Options.Parameters != OptionRange.None)
            {
                logger = new LoggerData();

                // The header blocks are read in the order Save writes them: LoggerData, its check
                // word, DeviceDataTemplate, its check word. ret is chained with &&, so after the
                // first failed read or mismatched check word the remaining reads are skipped and
                // ret stays false.
                ret = ret && file.ReadBytes(ref logger.Data);
                ret = ret && file.ReadWord(ref wd);
                ret = ret && wd == logger.WordCRC();

                DeviceDataTemplate ddt = new DeviceDataTemplate();

                ret = ret && file.ReadBytes(ref ddt.Data);
                ret = ret && file.ReadWord(ref wd);
                ret = ret && wd == ddt.WordCRC();

                // The store is updated only when both blocks were read and checked. A bad header
                // leaves the general and device data untouched, and through stat below no segment
                // is read.
                if (ret)
                {
                    store.Logger.General.ProgVersion = logger.Software.ProgVersion;
                    store.Logger.General.ProgSerialNumber = logger.Software.ProgSerialNumber;
                    // The file version comes from the File object's version fields; the program
                    // version, serial number and save date come from the LoggerData software block
                    // that Save filled in CreateLoggerData.
                    store.Logger.General.FileVersion = Sys.Core.CreateVersion((int)file.Version.Main, (int)file.Version.Sub, (int)file.Version.Type);
                    store.Logger.General.FileDate.DateTime = logger.Software.SaveDate;
                    store.Logger.Device.ApplyTemplate(ddt);
                    store.Logger.Device.ApplyTemplate(logger);
                }
            }
            else
            {
                // Without parameters the header blocks are not parsed: the position jumps to
                // 11268, where the first segment is taken to begin. Nothing is checked on this
                // path, so ret stays true and the result starts as OK.
                file.Seek(11268);
            }

            // res starts as OK or Error from the header check. Only a cancellation or a caught
            // exception replaces it later; a segment with a bad check word, or a failed read
            // inside a case, just stops or skips without changing it.
            res = new Result()
            {
                ErrorCode = ret ? ErrorCode.OK : ErrorCode.Error
            };

            // stat drives the segment loop and starts from the header result, so a failed header
            // means no segment is read at all.
            id = 0;
            stat = ret;
            wd = 0;
            devchannels = new List<Channel>();

            // firstFile starts from the option and decides whether the device channels gathered
            // from the file are applied to store.Logger.Device. That happens either just before
            // the first measurement block or after the loop.
            firstFile = store.Options.FirstFile;

            // alle Datensegmente...
            while (stat && !file.EoF)
            {
                // The try sits inside the loop, so an exception in any segment ends the loop
                // through stat = false and still yields a Result instead of propagating.
                try
                {
                    // User hat die Datei abgebrochen?
                    if (store.Logger.Control.IsCancelled)
                    {
                        // Cancellation returns at once: entries already inserted into the storages
                        // stay there, and the channel application after the loop is skipped.
                        return res = new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    store.Logger.Control.SetProgress(file.Progress);

                    // id is reset first so a failed read does not reuse the previous segment's id.
                    id = 0;
                    file.ReadInt(ref id);

                    tt = 0;
                    // tt holds the segment size as written by Save. Most cases read their
                    // fixed-size structure and ignore it; only the default case uses it to skip a
                    // payload.
                    file.ReadInt(ref tt);

                    switch ((FileEntryID)id)
                    {
                        // Sensorkanäle
                        case FileEntryID.Channel:

                            // A channel entry is the Channel structure followed by its check word.
                            // Both are read whatever Parameters says, so the position moves past
                            // the entry; only the insertion depends on the option and the check
                            // word.
                            Channel cnl = new Channel();

                            stat = stat && file.ReadBytes(ref cnl.Data);
                            stat = stat && file.ReadWord(ref wd);

                            if (store.Options.Parameters != OptionRange.None && wd == cnl.WordCRC())
                            {
                                // Sensorkanal gefunden und Prüfwort ist in Ordnung

                                Evaluation.Channels.Channel chn = cnl.ConvertTo(file.Version.Type, new Evaluation.Channels.Channel());

                                // Every accepted channel goes into the evaluation storage; the
                                // conversion takes file.Version.Type, so the same bytes can
                                // convert differently for different file types.
                                store.Storages.Evaluation.InsertChannel(chn);

                                if (chn.ID.Origin == Evaluation.Origin.Device)
                                {
                                    devchannels.Add(cnl);
                                    // firstFile survives only while the number of device channels
                                    // gathered so far is greater than the device's current
                                    // ChannelCount. With ChannelCount 4, the first device channel
                                    // gives 1 > 4, which is false, and firstFile stays false from
                                    // then on. With ChannelCount 0, every added channel keeps it
                                    // true. So the file's channel list is applied only to a device
                                    // that had no channels.
                                    firstFile = firstFile && devchannels.Count > store.Logger.Device.ChannelCount;
                                }
                            }
                            break;

                        // Abschnitt
                        case FileEntryID.Chapter:

                            // In Save's order a chapter entry is followed directly by two protocol
                            // segments, 2048 bytes and then 1024 bytes, each with its own id, size
                            // and check word. This case consumes all three when the chapter's
                            // check word matches.
                            Chapter abs = new Chapter();

                            file.ReadBytes(ref abs.Data);
                            stat = stat && file.ReadWord(ref wd);

                            // If the chapter's check word does not match, the protocol segments
                            // after it are not read here. The loop then meets them as segments of
                            // their own and, having no case for their ids, skips them through
                            // default.
                            if (wd == abs.WordCRC())
                            {
                                // Abschnittbeschreibung gefunden und Prüfwort ist in Ordnung

                                Evaluation.Chapter chapter = abs.ConvertTo(new Evaluation.Chapter());

                                // tst stays null unless the first protocol block's check word
                                // matches; with tst null the chapter is stored without converting
                                // any protocol data.
                                ProtocolData tst = null;

                                // The first protocol block is 2 * 1024 = 2048 bytes, the size Save
                                // writes under FileEntryID.ProtocolData; id and tt are overwritten
                                // with that block's header.
                                dv = new DeviceStruct(2 * 1024);

                                stat = stat && file.ReadInt(ref id);
                                stat = stat && file.ReadInt(ref tt);
                                stat = stat && file.ReadBytes(ref dv.Data);
                                stat = stat && file.ReadWord(ref wd);

                                if (wd == dv.WordCRC())
                                {
                                    // Prüfdaten sind OK

                                    tst = new ProtocolData();

                                    Array.Copy(dv.Data, 0, tst.Data, 0, dv.Size);
                                }

                                // id now holds the first protocol block's id. When it is
                                // ProtocolData, a second 1024-byte block follows, which Save tags
                                // ProtocolData2; its id is read but not checked. This block is
                                // read even when the first block failed its check, which keeps the
                                // position in step.
                                if (id == (int)FileEntryID.ProtocolData)
                                {
                                    // Prüfdaten sind umfangreicher! Die fehlenden Daten nachladen

                                    dv = new DeviceStruct(1024);

                                    stat = stat && file.ReadInt(ref id);
                                    stat = stat && file.ReadInt(ref tt);
                                    stat = stat && file.ReadBytes(ref dv.Data);
                                    stat = stat && file.ReadWord(ref wd);

                                    // The second block is copied only when the first was accepted,
                                    // and it lands at byte 2048. tst.Data then holds bytes 0 to
                                    // 2047 from the first block and 2048 to 3071 from the second,
                                    // the same split Save cuts from psg.Data.
                                    if (tst != null && wd == dv.WordCRC())
                                    {
                                        // Prüfdaten sind OK

                                        Array.Copy(dv.Data, 0, tst.Data, 2 * 1024, dv.Size);
                                    }
                                }

                                // Chapters are stored only when measurement data is wanted and
                                // every read so far succeeded; with MeasData None the chapter and
                                // its protocol are read and then discarded.
                                if (stat && store.Options.MeasData != OptionRange.None)
                                {
                                    // Prüfdaten zum Abschnitt speichern
                                    if (tst != null)
                                    {
                                        // neuer Datentyp --> nur ins DORREVAN Format wandeln
                                        Protocol prot = new Protocol(store.Logger.Device, chapter.ProtocolData);
                                        // The conversion runs before InsertChapter, so whatever it
                                        // writes into chapter.ProtocolData is part of the stored
                                        // chapter.
                                        prot.ConvertFrom_NORDELIX3(tst);
                                    }

                                    // Abschnitt speichern
                                    store.Storages.Evaluation.InsertChapter(chapter);
                                }
                            }

                            break;

                        // Earth Temperature
                        case FileEntryID.EarthTemperature:
                            {
                                // An earth temperature entry carries a chapter ID, a 1-based line
                                // and value slot, a sensor index and two values. It patches a
                                // chapter already stored earlier in this load, so file order
                                // matters: Save writes these entries right after their chapter's
                                // protocol blocks.
                                ProtocolEarthTemperature temp = new ProtocolEarthTemperature();

                                stat = stat && file.ReadBytes(ref temp.Data);
                                stat = stat && file.ReadWord(ref wd);

                                if (store.Options.Parameters == OptionRange.All && wd == temp.WordCRC())
                                {
                                    // Nur bei allen da die Parameter sonst nicht da sind!

                                    ID section = temp.Abschnitt;

                                    // Leitung and Nummer are 1-based; the ranges 1..8 and 1..5
                                    // keep the array indexing below within bounds. Nummer 1 to 5
                                    // are the value slots 1 to 5, as written; slot 0 is the
                                    // section's own sensor.
                                    if (!section.Equals(ID.EmptyID) && temp.Leitung >= 1 && temp.Leitung <= 8 && temp.Nummer >= 1 && temp.Nummer <= 5)
                                    {
                                        // Da es einen Abschnitt gibt
                                        Evaluation.Chapter chap = store.Storages.Evaluation.LoadChapter(temp.Abschnitt);

                                        // The patch needs a stored chapter whose protocol data has
                                        // type G469; otherwise the entry is read and dropped.
                                        // Since chapters are inserted only when MeasData is not
                                        // None, that option also decides whether chapters from
                                        // this file are there to patch.
                                        if (chap != null)
                                        {
                                            // Nur wenn das zugehörige protokoll auch existiert!
                                            if (chap.ProtocolData != null && chap.ProtocolData.Typ == TestType.G469)
                                            {
                                                // die Werte im gefunden Prüfwert setzen

                                                DORREVAN.Pipe.PipeValue val = chap.ProtocolData.Abschnittdaten[temp.Leitung - 1].Werte[temp.Nummer];
                                                // Example: Leitung 3 and Nummer 2 change
                                                // Abschnittdaten[2].Werte[2]. Sensor goes into
                                                // Index, and Save writes a slot back out only when
                                                // Index is greater than 0.
                                                val.Index = temp.Sensor;
                                                val.Wert1 = temp.Wert1;
                                                val.Wert2 = temp.Wert2;

                                                // The chapter is written back once per entry, so a
                                                // chapter with several filled slots is saved several
                                                // times.
                                                store.Storages.Evaluation.SaveChapter(chap);
                                            }
                                        }
                                    }
                                }
                            }

                            break;

                        // WIFI Header
                        case FileEntryID.EvaluationHeader:
                            // For headline entries a second int follows the size: the 1-based
                            // headline index. It overwrites tt, so the segment size is no longer
                            // kept.
                            file.ReadInt(ref tt);

                            string str = "";
                            // Two zero-terminated strings follow in the order Save writes them,
                            // Caption and then Text, and they are passed on in that same order.
                            stat = stat && ReadUnicodeString(file, out str);
                            string cap = "";
                            stat = stat && ReadUnicodeString(file, out cap);

                            file.ReadWord(ref wd);

                            // In place of a check word this entry ends with the index again as a
                            // 16-bit word, and the two must agree. Example: the third headline is
                            // written with index 3 both times and inserted at position 2.
                            if (store.Options.Parameters == OptionRange.All && wd == tt)
                            {
                                HeadLine zl = new HeadLine();

                                // Headline hinzufügen
                                store.Storages.Evaluation.InsertHeadLine(tt - 1, str, cap);
                            }
                            break;

                        // Ereignis
                        case FileEntryID.LogbookEntry:

                            // A logbook entry is a fixed 32-byte block, then its text as a
                            // zero-terminated string, then a check word. The check word is
                            // computed from the 32-byte block only, and the size int read at the
                            // top is not used.
                            dv = new DeviceStruct(32);

                            stat = stat && file.ReadBytes(ref dv.Data);
                            stat = stat && ReadUnicodeString(file, out cp);
                            stat = stat && file.ReadWord(ref wd);

                            if (store.Options.Parameters == OptionRange.All && wd == dv.WordCRC())
                            {
                                // The entry keeps the DeviceStruct read here as its data, together
                                // with the decoded text.
                                store.Storages.Data.Logbook.Insert(new Entry()
                                {
                                    Data = dv,
                                    Text = cp
                                });
                            }

                            break;

                        // Justage
                        case FileEntryID.Adjustment:

                            // Adjustment data is a fixed block of 8 * 20 * 4 = 640 bytes.
                            DataStruct adj = new DataStruct(8 * 20 * 4);

                            stat = stat && file.ReadBytes(ref adj.Data);
                            stat = stat && file.ReadWord(ref wd);

                            if (store.Options.Parameters == OptionRange.All && wd == adj.WordCRC())
                            {
                                // Only kept with Parameters All, although Save also writes
                                // adjustment entries when just options.Adjustment is set.
                                store.Storages.Data.Adjustment.Insert(new Adjustment.SensorData(adj));
                            }

                            break;

                        // GPS
                        case FileEntryID.GPS:

                            GpsPosition gps = new GpsPosition();

                            stat = stat && file.ReadBytes(ref gps.Data);
                            stat = stat && file.ReadWord(ref wd);

                            // The position is taken from the block's Position property and stored
                            // only with Parameters All and a matching check word.
                            if (store.Options.Parameters == OptionRange.All && wd == gps.WordCRC())
                            {
                                store.Storages.Data.GPS.Insert(gps.Position);
                            }

                            break;

                        // Bild
                        case FileEntryID.Annotation:

                            ChartAnnotation ill = new ChartAnnotation();

                            stat = stat && file.ReadBytes(ref ill.Data);
                            stat = stat && file.ReadWord(ref wd);

                            if (store.Options.Parameters == OptionRange.All && wd == ill.WordCRC())
                            {
                                Evaluation.Chart.Annotation bld = ill.ConvertTo();

                                bld.ChannelID.Number = ill.Kanalnummer;
                                // Annotation channel numbers above the device's ChannelCount are
                                // taken as calculated channels. Example: with 8 device channels,
                                // Kanalnummer 8 maps to a device channel and 9 to a calculated
                                // one.
                                bld.ChannelID.Origin = ill.Kanalnummer > store.Logger.Device.ChannelCount ? Evaluation.Origin.Calculated : Evaluation.Origin.Device;

                                store.Storages.Evaluation.InsertAnnotation(bld);
                            }

                            break;

                        // Wiederholung
                        case FileEntryID.Phase:

                            // A phase entry is a fixed 8-byte block, the same size Save copies out
                            // of each TestPhase.
                            dv = new DeviceStruct(8);

                            stat = stat && file.ReadBytes(ref dv.Data);
                            stat = stat && file.ReadWord(ref wd);

                            if (store.Options.Parameters == OptionRange.All && wd == dv.WordCRC())
                            {
                                // The TestPhase is created with a null argument and receives the
                                // raw bytes through Data.
                                store.Storages.Data.TestPhases.Insert(new TestPhase(null) { Data = dv.Data });
                            }

                            break;

                        // Messdaten
                        case FileEntryID.MeasValues:

                            // A measurement block when measurement data is not wanted ends the
                            // whole segment loop, so nothing after it in the file is read.
                            if (store.Options.MeasData == OptionRange.None)
                            {
                                // keine Messdaten gewünscht
                                stat = false;
                            }
                            else
                            {
                                // Kanäle müssen geladen sein
                                if (firstFile)
                                {
                                    // The file's device channels are applied before
                                    // PrepareMeasData runs, so that call works with the file's
                                    // channel list. firstFile is cleared so this happens only once
                                    // and the application after the loop is skipped.
                                    store.Logger.Device.ApplyChannels(devchannels);
                                    firstFile = false;
                                }

                                // PrepareMeasData runs for every measurement block, before that
                                // block's header is read.
                                store.PrepareMeasData();

                                // Anzahl Messwerte und Anzahl Werte pro Datensatz
                                long anz = 0;
                                // The block header is the record count as a 64-bit value, the
                                // values per record and a variant id; these are the 16 bytes Save
                                // writes as the block size.
                                stat = stat && file.ReadInt64(ref anz);

                                int rec = 0;
                                stat = stat && file.ReadInt(ref rec);

                                int variant = 0;
                                stat = stat && file.ReadInt(ref variant);

                                // Prüfen, ob die Data-Block Variante bekannt ist
                                if (variant != (int)FileEntryID.MeasData)
                                {
                                    // Falsche Variante wird einfach überlesen, da sie nicht analysiert werden kann
                                    if (anz > 0)
                                    {
                                        // An unknown variant is skipped by size: each record is 1
                                        // + rec entries of 12 bytes plus a 4-byte CRC. Example:
                                        // anz 100 and rec 4 give 100 * (12 * 5 + 4) = 6400 bytes.
                                        file.Seek(anz * (12 * (1 + rec) + 4), System.IO.SeekOrigin.Current);
                                    }
                                }
                                else
                                {
                                    if (anz > 0)
                                    {
                                        // Messdaten-Header gefunden

                                        uint crc, wcrc;
                                        long cnt = 0;
                                        // val is one buffer reused for every entry; each ReadBytes
                                        // refills it with the next time or value entry.
                                        MeasRecValue val = new MeasRecValue();

                                        while (stat && cnt < anz)
                                        {
                                            // Each record is read as one time entry followed by
                                            // rec value entries, then its 32-bit CRC.
                                            MeasRecord mr = new MeasRecord(rec);

                                            stat = stat && file.ReadBytes(ref val.Data);
                                            mr.Time = new S104(val.Time);
                                            mr.RecState = (MeasRecState)val.RecState;

                                            for (int i = 0; i < rec; i++)
                                            {
                                                stat = stat && file.ReadBytes(ref val.Data);
                                                mr.SetValState(i, (MeasValState)val.ValState);
                                                mr.SetVal(i, val.Value);
                                            }

                                            // The CRC is computed from the assembled record, not
                                            // from the raw bytes, and compared with the stored
                                            // uint. A record that fails is dropped but still
                                            // counted, so the loop reads exactly anz records
                                            // unless a read fails.
                                            crc = mr.CalculateCRC();
                                            wcrc = 0;
                                            stat = stat && file.ReadUInt(ref wcrc);

                                            if (stat && crc == wcrc)
                                            {
                                                // Messdatensatz hat Prüfsumme

                                                if (store.MeasData.BuildInfos.Count == rec)
                                                {
                                                    // Datensatz für die Messdatensammlung ist OK
                                                    store.Storages.Data.MeasData.Insert(mr);
                                                }
                                                else // Anzahl Kanäle stimmen nicht überein
                                                {
                                                    // When the file's value count differs from the
                                                    // storage's BuildInfos.Count, the record is rebuilt
                                                    // at the storage's width, copying Time and the first
                                                    // Math.Min of both counts. Example: rec 6 with 4
                                                    // build infos copies values 0 to 3 and drops 4 and
                                                    // 5. Rec 3 with 5 build infos copies 0 to 2 and
                                                    // leaves 3 and 4 as created.
                                                    MeasRecord mt = new MeasRecord(store.MeasData.BuildInfos.Count);
                                                    mt.Time = mr.Time;

                                                    for (int i = 0; i < Math.Min(rec, store.MeasData.BuildInfos.Count); i++)
                                                    {
                                                        // Im Testgerät befinden sich weniger Kanäle als in der Messdatensammlung
                                                        mt.SetValState(i, mr.GetValState(i));
                                                        mt.SetVal(i, mr.GetVal(i));
                                                    }

                                                    store.Storages.Data.MeasData.Insert(mt);
                                                }
                                            }

                                            cnt++;

                                            // Progress is given the record's time when the record
                                            // is valid, otherwise S104(-1).
                                            store.Logger.Control.SetProgress(file.Progress, mr.IsValid ? mr.Time : new S104(-1));

                                            // User hat die Datei abgebrochen?
                                            if (store.Logger.Control.IsCancelled)
                                            {
                                                return res = new Result()
                                                {
                                                    ErrorCode = ErrorCode.Cancelled
                                                };
                                            }
                                        }
                                    }
                                }
                            }

                            break;

                        default:

                            // Unknown ids are skipped by their size int, and then one more word is
                            // consumed.
                            file.Seek(tt, System.IO.SeekOrigin.Current);

                            stat = stat && file.ReadWord(ref wd);

                            break;
                    }
                }

                // Datei zuende => Schleife verlassen
                catch (Exception e)
                {
                    // Any exception, including one from reading past the end, ends the loop with
                    // an Error result carrying the message; entries stored before it remain in the
                    // storages.
                    stat = false;

                    res = new Result()
                    {
                        ErrorCode = ErrorCode.Error, ErrorMsg = e.Message
                    };
                }
            }

            // Reached only when the loop ended without cancellation. If firstFile is still set,
            // the gathered channels are applied here; that also happens when devchannels is empty.
            if (store.Options.Parameters != OptionRange.None)
            {
                // Im Ausnahmefall, dass details gemeinsam mit der Datei geladen werden. In allen anderen Fällen wird firstFile zurückgesetzt!
                if (firstFile) store.Logger.Device.ApplyChannels(devchannels);
            }


            return res;
        }

        /// <summary>
        /// Umwandeln Logger.ioUtils -> RollingContact.NORDELIX
        /// </summary>
        /// <param name="logger">Systemvariablen</param>
        public LoggerData CreateLoggerData(Logger logger, SaveOptions options)
        {
            // Builds the LoggerData header block from the logger's current state. The device fills
            // the template first, then the software, variables, channels, evaluation and, for
            // terminal files, extension sections are overwritten. Each section is read into a
            // local, changed, and assigned back to ld before the next one.
            Evaluation.Assistant info = logger.PrepareEvaluation();

            LoggerData ld = logger.Device.FillTemplate(new LoggerData());

            // Downloadversion
            LoggerDataSoftware sw = ld.Software;
            sw.FileMainVersion = 3;
            sw.FileSubVersion = 0;
            // Main version 3, sub version 0; the file type follows options.Terminal, Display for
            // terminal output and Telegram otherwise.
            sw.FileType = (byte)(options.Terminal ? FileType.Display : FileType.Telegram);
            // ProgVersion and ProgSerialNumber come from Settings; Load copies them back into
            // General along with SaveDate.
            sw.ProgVersion = Settings.ProgVersion;
            sw.ProgSerialNumber = Settings.ProgSerialNumber;
            // SaveDate is the local time at creation; Load puts it into General.FileDate.
            sw.SaveDate = DateTime.Now;
            sw.CommandBaud = logger.Control.CommandBaud;
            sw.CommModuleID = -1;
            sw.DataVersion = 4;
            sw.DataFlags = LoggerDataFlag.Marks;
            sw.CommandOptions = logger.Control.CommandOptions;
            ld.Software = sw;

            LoggerDataVariables vl = ld.Variables;
            MeasDataInfo md = logger.General.PrgMeasData;
            // The data range and record count come from the logger's PrgMeasData, not from the
            // records Save actually writes under options.TimeRange.
            vl.DataFrom = md.From;
            vl.DataUntil = md.Until;
            vl.SoftwareRecordCount = md.Count;
            vl.MeasTimeOffset = logger.Device.Common.MeasTimeOffset;
            vl.DeviceTimeDifference = logger.Device.Common.DevTimeDifference;
            ld.Variables = vl;

            LoggerDataChannels ch = ld.Channels;

            // Channel counts come from the evaluation assistant prepared at the top: all channels
            // first, then the device and calculated channels counted separately.
            ch.ChannelCount = (UInt16)info.Channels.Count;

            ch.RecordLength = (UInt16)logger.Device.RecordLength;
            ch.DeviceChannelCount = (ushort)info.Channels.ChannelCount(Evaluation.Origin.Device);
            ch.SoftwareChannelCount = (ushort)info.Channels.ChannelCount(Evaluation.Origin.Calculated);
            ch.RecordDataLength = (UInt16)logger.Device.RecordDataLength;
            // RecordsPerBlock is 32764 divided by RecordLength with integer division, or 0 when
            // RecordLength is 0. Example: RecordLength 40 gives 819.
            ch.RecordsPerBlock = (UInt16)(ch.RecordLength > 0 ? 32764 / ch.RecordLength : 0);

            ld.Channels = ch;
            
            // The selected chapter falls back to the all-data chapter. If neither exists, Interval
            // becomes Intervals.All and DisplayRanges keeps whatever FillTemplate left.
            Evaluation.Chapter selectedChapter = info.Chapters.FindChapter(info.SelectedChapter) ?? info.Chapters.FindChapter(ID.AllDataID);
            
            // Anzeigeoptionen
            LoggerDataEvaluation ev = ld.Evaluation;

            ev.SelectedChapter = info.SelectedChapter;
            ev.SelectedPage = info.SelectedPage;
            ev.TableTitle = info.TableTitle;
            ev.SetShowFlag(EvaluationShowFlag.TableTitle, info.GetTableOption(TableFlags.Title));
            ev.SetShowFlag(EvaluationShowFlag.MinMax, info.GetTableOption(TableFlags.Info));

            ev.SetShowFlag(EvaluationShowFlag.EvalHeadT, info.GetTableOption(TableFlags.HeadLines));
            // The Min, Max, Med and Delta table options are stored inverted as Off flags, so an
            // option that is on clears its flag.
            ev.SetShowFlag(EvaluationShowFlag.InfoMinOff, !info.GetTableOption(TableFlags.Min));
            ev.SetShowFlag(EvaluationShowFlag.InfoMaxOff, !info.GetTableOption(TableFlags.Max));
            ev.SetShowFlag(EvaluationShowFlag.InfoMedOff, !info.GetTableOption(TableFlags.Med));
            ev.SetShowFlag(EvaluationShowFlag.InfoDelOff, !info.GetTableOption(TableFlags.Delta));

            ev.RelativeTime = info.RelativeTime;

            ev.OnlineAscendingTime = info.OnlineAscendingTime;

            ev.ChartTitle = info.ChartTitle;

            if (selectedChapter != null)
            {
                ev.DisplayRanges = selectedChapter.DisplayRanges;
                ev.Interval = selectedChapter.Interval;
            }
            else
            {
                ev.Interval = Intervals.All;
            }

            ev.YAxes = info.YAxes;

            ev.ChartPosition = info.ChartPosition;
            ev.ChartSize = -1;
            ev.LegendWidth = info.LegendWidth;

            ev.SetShowFlag(EvaluationShowFlag.Legend, info.GetGraphicOption(GraphicFlags.Legend));
            ev.SetShowFlag(EvaluationShowFlag.LegendLeft, info.GetGraphicOption(GraphicFlags.LegendSide));
            ev.SetShowFlag(EvaluationShowFlag.HorizGrid, info.GetGraphicOption(GraphicFlags.HorizGrid));
            ev.SetShowFlag(EvaluationShowFlag.VertGrid, info.GetGraphicOption(GraphicFlags.VertGrid));
            ev.SetShowFlag(EvaluationShowFlag.ValueBox, info.GetGraphicOption(GraphicFlags.ValueBox));
            ev.SetShowFlag(EvaluationShowFlag.TimeMarker, info.GetGraphicOption(GraphicFlags.TimeMarker));
            ev.SetShowFlag(EvaluationShowFlag.Crosshairs, info.GetGraphicOption(GraphicFlags.Crosshair));
            ev.SetShowFlag(EvaluationShowFlag.EvalHeadC, info.GetGraphicOption(GraphicFlags.HeadLines));
            // GWVTimeline is always written as off, whatever the evaluation settings hold.
            ev.SetShowFlag(EvaluationShowFlag.GWVTimeline, false);

            ev.OnlineRangeMode = info.OnlineRangeMode;
            ev.OnlineValueSpan = info.OnlineValueSpan;
            ev.OnlineInterval = info.OnlineInterval;
            ev.OnlineTimeSpan = info.OnlineTimeSpan;

            ev.SetAxisWidth(DisplayYAxis.Left, -1);
            ev.SetAxisWidth(DisplayYAxis.Left2, -1);
            ev.SetAxisWidth(DisplayYAxis.Right, -1);
            ev.SetAxisWidth(DisplayYAxis.Right2, -1);

            ld.Evaluation = ev;

            // The extension section is filled only for terminal files; otherwise it keeps what
            // FillTemplate put there.
            if (options.Terminal)
            {
                LoggerDataExtension ex = ld.Extension;

                ex.Version = 0;
                ex.IecLoggerID = logger.Device.Common.IecReportInfo.LoggerID;
                ex.IecFlags = 0;
                // IecFlags gets bit 0x1 for SavedInDataLib and 0x2 for OnlineValuesOnly; with both
                // true it is 0x3.
                if (logger.Device.Common.IecReportInfo.SavedInDataLib) ex.IecFlags |= 0x1;
                if (logger.Device.Common.IecReportInfo.OnlineValuesOnly) ex.IecFlags |= 0x2;
                ex.IeciModemBatteryState = logger.Device.Common.IecReportInfo.iModemBatteryState;
                ex.IeciModemBatteryDate = logger.Device.Common.IecReportInfo.iModemBatteryDate;

                ld.Extension = ex;
            }

            return ld;
        }
        
        /// <summary>
        /// Writes each UTF-16 code unit of text as one word and then a zero word, so null and empty
        /// strings both produce only the terminator; ReadUnicodeString reverses this.
        /// </summary>
        void WriteUnicodeString(File file, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    file.WriteWord(text[i]);
                }
            }

            file.WriteWord(0);
        }

        /// <summary>
        /// Daten im Kanalsystem schreiben
        /// </summary>
        public Result Save(Logger logger, File file, SaveOptions options, Storages storages)
        {
            int id, sz;
            DeviceStruct dev;
            Evaluation.Assistant info;
            Result ret;
            ProgressRange pgr;

            try
            {
                // Writes the sections in the order Load expects. With Parameters other than None
                // it writes the header blocks and the channel, chapter, protocol and earth
                // temperature segments. Only for All does it add the logbook, GPS, phase, headline
                // and annotation segments. Adjustment follows for All or options.Adjustment, and
                // then at most one measurement block. Each segment is an int id, an int size, a
                // payload and a 16-bit check word.
                info = logger.PrepareEvaluation(storages.Evaluation);

                // Prozentuale Range für die GUI feststellen
                pgr = new ProgressRange(0, 1)
                {
                    Width = options.MeasData == OptionRange.None ? 1 : 0.3
                };

                // The first 0.3 of the progress bar, or all of it without measurement data, is
                // split into equal steps. Parameters give 5 steps (two header blocks, channels,
                // and chapters counted twice), All adds 5 more, and adjustment adds 1. Required
                // gives 6 or 5 steps and other settings 11. Example: All with measurement data
                // gives 0.3 / 11, about 0.027 per step.
                pgr.Width /= options.Parameters == OptionRange.Required ? (options.Adjustment ? 6 : 5) : 11;

                logger.Device.Control?.SetProgress(pgr.Start);

                // Abbruch prüfen
                if (logger.Control.IsCancelled)
                {
                    return ret = new Result()
                    {
                        ErrorCode = ErrorCode.Cancelled
                    };
                }

                // Parameterdaten speichern
                if (options.Parameters != OptionRange.None)
                {
                    // The header must come first, LoggerData and then DeviceDataTemplate, each
                    // with its check word, because Load reads exactly these two blocks before any
                    // segment.
                    LoggerData log = CreateLoggerData(logger, options);

                    file.WriteBytes(log.Data);
                    file.WriteWord(log.WordCRC());

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)
                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    DeviceDataTemplate ddt = new DeviceDataTemplate();

                    logger.Device.FillTemplate(ddt);

                    file.WriteBytes(ddt.Data);
                    file.WriteWord(ddt.WordCRC());

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Kanalinformationen speichern
                    foreach (Evaluation.Channels.Channel chn in info.Channels)
                    {
                        Channel cnl = new Channel();
                        cnl.ConvertFrom(logger, chn);

                        id = (int)FileEntryID.Channel;
                        // Channel entries declare Size + 2 as their size, counting the structure
                        // and its check word.
                        sz = cnl.Size + 2;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(cnl.Data);
                        file.WriteWord(cnl.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Abschnitte speichern
                    for (int i = 0; i < info.Chapters.Count; i++)
                    {
                        Evaluation.Chapter cwc = info.Chapters[i];
                        Chapter chp = new Chapter();
                        chp.ConvertFrom(cwc);

                        id = (int)FileEntryID.Chapter;
                        // The chapter's size int is chp.Size without the check word; Load reads
                        // the chapter by its structure size and does not use this value.
                        sz = chp.Size;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(chp.Data);
                        file.WriteWord(chp.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }

                        // The chapter's protocol data is converted and then cut into two segments:
                        // bytes 0 to 2047 tagged ProtocolData and the next 1024 bytes tagged
                        // ProtocolData2. Load expects both of them directly after the chapter.
                        DORREVAN.Protocol prot = new Protocol(logger.Device, cwc.ProtocolData);
                        ProtocolData psg = prot.ConvertTo_NORDELIX3(null);
                        // psg gets the chapter's ID number and origin before its bytes are copied
                        // out, so both protocol segments carry them.
                        psg.ID = cwc.ID.Number;
                        psg.Origin = cwc.ID.Origin;

                        dev = new DeviceStruct(2048);
                        Array.Copy(psg.Data, 0, dev.Data, 0, dev.Size);

                        id = (int)FileEntryID.ProtocolData;
                        sz = dev.Size;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(dev.Data);
                        file.WriteWord(dev.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }

                        dev = new DeviceStruct(1024);
                        Array.Copy(psg.Data, 2048, dev.Data, 0, dev.Size);

                        id = (int)FileEntryID.ProtocolData2;
                        sz = dev.Size;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(dev.Data);
                        file.WriteWord(dev.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                        
                        // Sonderdaten Erdspannungsmessung
                        if (prot.Testtyp == TestType.G469)
                        {
                            // For G469 protocols each filled slot (Index > 0) of each line becomes
                            // its own earth temperature segment, with Leitung j + 1 and Nummer k
                            // from 1 to 5; slot 0 is never written. Load accepts Leitung only from
                            // 1 to 8.
                            for (int j = 0; j < prot.Data.Abschnittdaten.Count; j++)
                            {
                                for (int k = 1; k <= 5; k++)
                                {
                                    DORREVAN.Pipe.PipeValue val = prot.Data.Abschnittdaten[j].Werte[k];

                                    if (val.Index > 0)
                                    {
                                        ProtocolEarthTemperature pet = new ProtocolEarthTemperature();
                                        pet.Abschnitt = cwc.ID;
                                        pet.Leitung = j + 1;
                                        pet.Nummer = k;
                                        pet.Sensor = val.Index;
                                        pet.Wert1 = val.Wert1;
                                        pet.Wert2 = val.Wert2;

                                        id = (int)FileEntryID.EarthTemperature;
                                        sz = pet.Size;

                                        file.WriteInt(id);
                                        file.WriteInt(sz);
                                        file.WriteBytes(pet.Data);
                                        file.WriteWord(pet.WordCRC());
                                    }
                                }

                                // Abbruch prüfen
                                if (logger.Control.IsCancelled)
                                {
                                    return new Result()
                                    {
                                        ErrorCode = ErrorCode.Cancelled
                                    };
                                }
                            }
                        }
                    }
                    
                    // Chapters count as two progress steps, matching the divisor chosen above.
                    pgr.Start += 2 * pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }
                } // parameter != keine

                // These segments are written only for Parameters All, which is also the only
                // setting under which Load keeps them.
                if (options.Parameters == OptionRange.All)
                {
                    // Zusatzdaten speichern ...

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)
                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Ereignisse
                    storages.Data.Logbook.PrepareSelection(EntryMode.All);

                    // The logbook is walked through its selection: PrepareSelection,
                    // GetFirstSelected, GetNextSelected until null, then FinishSelection. GPS,
                    // adjustment and measurement data use the same pattern.
                    Entry le = storages.Data.Logbook.GetFirstSelected();

                    while (le != null)
                    {
                        id = (int)FileEntryID.LogbookEntry;
                        // The size int counts the 32-byte block, the text at two bytes per
                        // character and one word; Load reads this entry by its structure and
                        // terminator and does not use it.
                        sz = 2 + 32 + 2 * le.Text.Length;

                        // The stored DeviceStruct is written as it is, and its check word is
                        // written after the text.
                        dev = le.Data;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(dev.Data);

                        WriteUnicodeString(file, le.Text);

                        file.WriteWord(dev.WordCRC());

                        le = storages.Data.Logbook.GetNextSelected();

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    storages.Data.Logbook.FinishSelection();

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)
                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // GPS
                    storages.Data.GPS.PrepareSelection();

                    GlobalPosition gp = storages.Data.GPS.GetFirstSelected();

                    while (gp != null)
                    {
                        // Each GlobalPosition is wrapped in a GpsPosition so its bytes and check
                        // word can be written.
                        dev = new GpsPosition()
                        {
                            Position = gp
                        };

                        id = (int)FileEntryID.GPS;
                        sz = dev.Size + 2;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(dev.Data);
                        file.WriteWord(dev.WordCRC());

                        gp = storages.Data.GPS.GetNextSelected();

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    storages.Data.GPS.FinishSelection();

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)
                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Wiederholungen

                    dev = new DeviceStruct(8); // EvaluationPhases.Size

                    // Phases come from the logger over the whole time range rather than from a
                    // storage selection, and the single 8-byte buffer is overwritten for each
                    // phase.
                    foreach (TestPhase phase in logger.GetTestPhases(new TimeRange() { Kind = TimeRangeKind.All }))
                    {
                        dev.CopyFrom(phase.Data, 0, 0, 8);

                        id = (int)FileEntryID.Phase;
                        sz = 2 + 8; // 2 + Size des Phase structs

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(dev.Data);
                        file.WriteWord(dev.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Wifi
                    info.HeadLines.Validate();

                    // Validate runs before the count is taken, so the loop writes the list as
                    // Validate leaves it.
                    for (int i = 0; i < info.HeadLines.Count; i++)
                    {
                        HeadLine zl = info.HeadLines[i];

                        id = (int)FileEntryID.EvaluationHeader;
                        // The size counts the two ints and both texts at two bytes per character,
                        // without their terminators.
                        sz = 4 + 4 + 2 * zl.Caption.Length + 2 * zl.Text.Length;

                        file.WriteInt(id);
                        file.WriteInt(sz);

                        // The 1-based position i + 1 is written here and again as the trailing
                        // word in place of a check word; Load compares the two and inserts at i.
                        file.WriteInt(i + 1);

                        WriteUnicodeString(file, zl.Caption);
                        WriteUnicodeString(file, zl.Text);

                        file.WriteWord((UInt16)(i + 1));

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Bilder
                    for (int i = 0; i < info.Annotations.Count; i++)
                    {
                        Evaluation.Chart.Annotation bld = info.Annotations[i];
                        ChartAnnotation ill = new ChartAnnotation();

                        ill.ConvertFrom(bld);

                        // Index is the annotation's position in the list. Kanalnummer carries the
                        // channel number, from which Load decides between device and calculated
                        // channels.
                        ill.Index = i;
                        ill.Kanalnummer = bld.ChannelID.Number;

                        id = (int)FileEntryID.Annotation;
                        sz = ill.Size + 2;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(ill.Data);
                        file.WriteWord(ill.WordCRC());

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)
                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }
                }

                // Adjustment data is written with Parameters All, or on its own when
                // options.Adjustment is set.
                if (options.Parameters == OptionRange.All || options.Adjustment)
                {
                    // Justage
                    storages.Data.Adjustment.PrepareSelection();

                    Adjustment.SensorData sd = storages.Data.Adjustment.GetFirstSelected();

                    int ct = 0;

                    while (sd != null)
                    {
                        ct++;

                        id = (int)FileEntryID.Adjustment;
                        sz = sd.Size + 2;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteBytes(sd.Data);
                        file.WriteWord(sd.WordCRC());

                        sd = storages.Data.Adjustment.GetNextSelected();

                        // Abbruch prüfen
                        if (logger.Control.IsCancelled)
                        {
                            return new Result()
                            {
                                ErrorCode = ErrorCode.Cancelled
                            };
                        }
                    }

                    storages.Data.Adjustment.FinishSelection();

                    pgr.Start += pgr.Width;
                    logger.Device.Control?.SetProgress(pgr.Start);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }
                }
                if (options.MeasData != OptionRange.None)
                {
                    // Progressbar parametrisieren ...
                    pgr.Start = 0.3;
                    // Measurement data takes 0.3 to 1.0 of the progress bar, whatever the
                    // parameter steps used; pgr is passed along with each record's progress.
                    pgr.Width = 0.7;

                    logger.Device.Control?.SetProgress(0, pgr);

                    // Abbruch prüfen
                    if (logger.Control.IsCancelled)

                    {
                        return new Result()
                        {
                            ErrorCode = ErrorCode.Cancelled
                        };
                    }

                    // Messdaten
                    storages.Data.MeasData.PrepareSelection(new Storage.MeasDataSelectionOptions(logger.Device.ChannelCount)
                    {
                        TimeRange = options.TimeRange
                    });

                    // SelectionCount is written first as the record count, so Load reads exactly
                    // that many records; with 0 no measurement block is written at all.
                    long anz = storages.Data.MeasData.SelectionCount;

                    if (anz > 0)
                    {
                        // es existieren Daten

                        // Anzahl Werte pro Messdatensatz
                        int aw = logger.Device.ChannelCount;

                        id = (int)FileEntryID.MeasValues;
                        // The size 16 covers the block header only: the 64-bit count, the values
                        // per record (aw) and the variant id FileEntryID.MeasData. The records
                        // follow outside that size.
                        sz = 16;

                        file.WriteInt(id);
                        file.WriteInt(sz);
                        file.WriteInt64(anz);
                        file.WriteInt(aw);
                        file.WriteInt((int)FileEntryID.MeasData);

                        MeasRecord mz = storages.Data.MeasData.GetFirstSelected();

                        // One MeasRecValue buffer is reused: ApplyTime loads the time entry, then
                        // ApplyValue loads each of the aw values, and each is written straight
                        // away.
                        MeasRecValue mrv = new MeasRecValue();

                        while (mz != null)
                        {
                            // Abbruch prüfen
                            if (logger.Control.IsCancelled)
                            {
                                return new Result()
                                {
                                    ErrorCode = ErrorCode.Cancelled
                                };
                            }

                            mrv.ApplyTime(mz);
                            file.WriteBytes(mrv.Data);

                            for (int j = 0; j < aw; j++)
                            {
                                mrv.ApplyValue(mz, j);
                                file.WriteBytes(mrv.Data);
                            }

                            // The 32-bit CRC is computed from the record; Load recomputes it on
                            // the record it assembles and compares the two.
                            file.WriteUInt32(mz.CalculateCRC());

                            logger.Control.SetProgress(storages.Data.MeasData.SelectionProgress, pgr, mz.Time);

                            mz = storages.Data.MeasData.GetNextSelected();

                            // Abbruch prüfen
                            if (logger.Control.IsCancelled)
                            {
                                return new Result()
                                {
                                    ErrorCode = ErrorCode.Cancelled
                                };
                            }
                        }
                    }

                }

                // FinishSelection is called on the measurement storage whether or not measurement
                // data was selected.
                storages.Data.MeasData.FinishSelection();

                logger.Device.Control?.SetProgress(1);
                // OK is returned only after every enabled section was written, and progress is set
                // to 1 first.
                ret = new Result()
                {
                    ErrorCode = ErrorCode.OK
                };
            }
            catch (Exception ae)
            {
                // Any exception ends the save with Error and its message; what was already written
                // stays in the file.
                ret = new Result()
                {
                    ErrorCode = ErrorCode.Error, ErrorMsg = ae.Message
                };
            }

            return ret;
        }
    }
}
