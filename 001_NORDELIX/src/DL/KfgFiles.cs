/*
 * Loads and saves configuration files made of a 512-byte header followed by device-specific data
 * blocks, and keeps them in memory as a header object plus a list of per-device fields. ReadFile
 * first fills the header, then reads one block per pass until the end of the stream. Each block's
 * size and field type follow from the header's file version and, for the NORDELIX3 format, from
 * the device class stored at the start of the block itself. SaveFile writes the header back and
 * appends each field's serialized block in list order. Update fills the header from a logger and
 * must see the intended version first, because the block size is derived from it.
 */
using System.Collections.Generic;
using System;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.IOUtils;

namespace NORDELIX.DL
{
    public class KfgFile
    {
        /// <summary>
        /// Full path of the file last read, or the target of the last SaveFile call; Reset sets it
        /// to an empty string.
        /// </summary>
        public string Path;
        public KfgFileParams Params;

        /// <summary>
        /// Parsed data blocks in file order; SaveFile writes them in this order, and SelectedIndex
        /// and the ConvertToDeviceData overloads index into this list.
        /// </summary>
        public List<KfgFileField> Fields;

        /// <summary>
        /// True only after ReadFile has read the header and at least one block without an
        /// exception; a header with nothing after it leaves this false.
        /// </summary>
        public bool Valid;
        /// <summary>
        /// Index into Fields used by SelectedField; -1 means nothing is selected.
        /// </summary>
        public int SelectedIndex;

        /// <summary>
        /// Params and Fields are created once here, and Reset clears them rather than replacing
        /// them, so references to them held elsewhere still see the current contents after a
        /// reload.
        /// </summary>
        public KfgFile()
        {
            Params = new KfgFileParams();
            Fields = new List<KfgFileField>();
            
            Reset();
        }
        public void Reset()
        {
            Path = "";

            Params.Reset();

            Fields.Clear();

            Valid = false;
            SelectedIndex = -1;
        }

        /// <summary>
        /// Fills the header from a logger: device class code, logger letter, both serial number
        /// copies, current field count, the current time and the program version. The block size is
        /// taken from whatever Params.Version already holds, so set the version first or use the
        /// overload that takes one.
        /// </summary>
        public void Update(Logger logger)
        {
            Params.DevClass = logger.DevClass;

            // Classes not listed below leave the letter as '0'; several classes share one letter,
            // e.g. N5 and N6 both give 'X'.
            char ch = '0';
            switch (Params.DevClass)
            {
                case DeviceClass.N1: ch = 'Q'; break;
                case DeviceClass.NQ: ch = 'Q'; break;
                case DeviceClass.N5: ch = 'X'; break;
                case DeviceClass.N6: ch = 'X'; break;
                case DeviceClass.N7: ch = '7'; break;
                case DeviceClass.VDL2: ch = 'V'; break;
                case DeviceClass.VDL3: ch = 'V'; break;
                case DeviceClass.iModem: ch = 'I'; break;
                case DeviceClass.I1: ch = 'I'; break;
                case DeviceClass.I3: ch = 'I'; break;
                case DeviceClass.ELS: ch = 'E'; break;
                case DeviceClass.Group: ch = 'G'; break;
                case DeviceClass.iSens: ch = 'S'; break;
                case DeviceClass.LoRa: ch = 'I'; break;
            }

            Params.LoggerLetter = ch;

            Params.WithHeader = true;
            Params.SerialNumber = logger.SerialNumber;
            Params.SerialNumberUncrypted = logger.SerialNumber;
            Params.Count = Fields.Count;
            Params.Valid = true;
            Params.Date = DateTime.Now;
            Params.BlockSize = (uint)KfgFileBlockSize.Size(Params.Version);

            Params.ProgMajor = Settings.ProgVersion.Major;
            Params.ProgMinor = Settings.ProgVersion.Minor;
        }
        /// <summary>
        /// Sets the version before delegating so that the block size written by Update matches it.
        /// </summary>
        public void Update(KfgFileVersion version, Logger logger)
        {
            Params.Version = version;
            Update(logger);
        }

        /// <summary>
        /// Returns false for a null or empty path, a missing file, a file that fails to open, or
        /// any read error; in each of these cases the object ends up reset.
        /// </summary>
        public bool ReadFile(string path)
        {
            try
            {
                Reset();

                if ((!string.IsNullOrEmpty(path)) && System.IO.File.Exists(path))
                {
                    File file = new File(path);
                    if (file.OpenRead())
                    {
                        // ReadFile(File) catches its own exceptions, so control always returns
                        // here and the file gets closed.
                        Valid = ReadFile(file);
                        file.Close();
                    }
                }
            }
            catch
            {
                Reset();
            }

            return Valid;
        }
        /// <summary>
        /// Reads from the given file starting at its beginning. Any exception, including the
        /// InvalidDataException thrown for an unknown version or a bad block size, resets all state
        /// and returns false.
        /// </summary>
        public bool ReadFile(File file)
        {
            try
            {
                Reset();
                Path = file.FullName;

                file.SeekStart();
                // The header goes straight into the Params buffer, so the Version, DevClass and
                // BlockSize values used below come from the bytes just loaded.
                file.ReadData(ref Params.Data, 512);

                // Each pass consumes exactly one block; a file holding only a header never enters
                // the loop and leaves Valid false.
                while (!file.EoF)
                {
                    switch (Params.Version)
                    {
                        case KfgFileVersion.Simple:
                        case KfgFileVersion.NORDELIX2:
                            {
                                // Simple and NORDELIX2 files use 1024-byte blocks whose type
                                // follows the header class; other classes are read and discarded.
                                int n = 1024;

                                DataStruct block = new DataStruct(n);
                                file.ReadData(ref block.Data, n);

                                switch (Params.DevClass)
                                {
                                    case DeviceClass.NQ:
                                    case DeviceClass.N1:
                                        NQ.KfgFileField fieldNQ = new NQ.KfgFileField(Params.DevClass);
                                        fieldNQ.SetData(Params, block);
                                        Fields.Add(fieldNQ);
                                        break;

                                    case DeviceClass.N5:
                                    case DeviceClass.N6:
                                        NX.KfgFileField fieldNX = new NX.KfgFileField(Params.DevClass);
                                        fieldNX.SetData(Params, block);
                                        Fields.Add(fieldNX);
                                        break;

                                    case DeviceClass.ELS:
                                        ELS.KfgFileField fieldELS = new ELS.KfgFileField(Params.DevClass);
                                        fieldELS.SetData(Params, block);
                                        Fields.Add(fieldELS);
                                        break;
                                }
                            }
                            break;

                        // N6IM blocks are always parsed as N6 fields, whatever class the header
                        // names.
                        case KfgFileVersion.N6IM:
                            {
                                int n = 3584;

                                DataStruct block = new DataStruct(n);
                                file.ReadData(ref block.Data, n);

                                NX.KfgFileField field = new NX.KfgFileField(DeviceClass.N6);
                                field.SetData(Params, block);
                                Fields.Add(field);
                            }
                            break;

                        case KfgFileVersion.N7:
                        case KfgFileVersion.N7X:
                            {
                                // N7X blocks are 5632 bytes long and plain N7 blocks 5120.
                                int n = (Params.Version == KfgFileVersion.N7X ? 5632 : 5120);

                                DataStruct block = new DataStruct(n);
                                file.ReadData(ref block.Data, n);

                                N7.KfgFileField field = new N7.KfgFileField(DeviceClass.N7);
                                field.SetData(Params, block);
                                Fields.Add(field);
                            }
                            break;

                        default:
                            if (Params.Version == KfgFileVersion.NORDELIX3)
                            {
                                // Rejects a zero size, under which a pass would consume no bytes,
                                // and a size larger than the whole file; either case throws, and
                                // the catch resets the object.
                                if ((Params.BlockSize == 0) || (Params.BlockSize > FileLength(file)))
                                    throw new System.IO.InvalidDataException();

                                var n = (int)Params.BlockSize;
                                DataStruct block = new DataStruct(n);
                                file.ReadData(ref block.Data, n);

                                Device.DeviceDataTemplate devdata = new Device.DeviceDataTemplate();        // place device data in a standard form
                                // Copies no more than the template holds, so a block shorter than
                                // the template fills only its first bytes.
                                devdata.CopyFrom(block.Data, 0, 0, Math.Min(block.Size, devdata.Size));

                                // In this format the class comes from each block rather than from
                                // the header, so one file may hold fields of several classes;
                                // blocks of other classes are read and skipped.
                                switch (devdata.DevClass)
                                {
                                    case DeviceClass.NQ:
                                    case DeviceClass.N1:
                                        KfgFileField fieldNQ = new NQ.KfgFileField(devdata.DevClass);
                                        fieldNQ.SetData(Params, block);
                                        Fields.Add(fieldNQ);
                                        break;

                                    case DeviceClass.N5:
                                    case DeviceClass.N6:
                                        KfgFileField fieldNX = new NX.KfgFileField(devdata.DevClass);
                                        fieldNX.SetData(Params, block);
                                        Fields.Add(fieldNX);
                                        break;

                                    case DeviceClass.N7:
                                        KfgFileField fieldN7 = new N7.KfgFileField(devdata.DevClass);
                                        fieldN7.SetData(Params, block);
                                        Fields.Add(fieldN7);
                                        break;

                                    case DeviceClass.ELS:
                                        ELS.KfgFileField fieldELS = new ELS.KfgFileField(devdata.DevClass);
                                        fieldELS.SetData(Params, block);
                                        Fields.Add(fieldELS);
                                        break;
                                }
                            }
                            else
                                throw new System.IO.InvalidDataException();
                            break;
                    }

                    // Set after every block, so an exception in a later block still ends in Reset
                    // and a false result.
                    Valid = true;
                }
            }
            catch
            {
                Reset();
            }

            return Valid;
        }
        /// <summary>
        /// Falls back to int.MaxValue when FileInfo reports no file at the path, so the block-size
        /// check then only rejects sizes above that value.
        /// </summary>
        private static long FileLength(File file)
        {
            var info = new System.IO.FileInfo(file.FullName);
            return info.Exists ? info.Length : int.MaxValue;
        }
        /// <summary>
        /// Writes the header, then every field's block for the header's version. Returns true only
        /// when all writes finish; any exception is swallowed and yields false. Path is updated
        /// even when saving fails.
        /// </summary>
        public bool SaveFile(string path)
        {
            bool result = false;

            try
            {
                Path = path;
                // Refreshed so that the header written next states the real number of fields.
                Params.Count = (ushort)Fields.Count;

                File file = new File(Path);
                if (file.OpenWrite())
                {
                    try
                    {
                        file.WriteData(Params.Data, 512);
                        for (int i = 0; i < Fields.Count; i++)
                        {
                            // A field whose GetData returns an empty block adds no bytes to the
                            // file.
                            DataStruct field = Fields[i].GetData(Params.Version);
                            file.WriteData(field.Data, field.Size);
                        }
                        result = true;
                    }
                    catch { }
                    file.Close();
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Null is ignored; otherwise the header count is kept equal to the list length.
        /// </summary>
        public void AddField(KfgFileField field)
        {
            if (field != null)
            {
                Fields.Add(field);
                Params.Count = Fields.Count;
            }
        }
        /// <summary>
        /// Appends a new field of the type that matches the class. Classes without a dedicated type
        /// get a base field marked unknown, which serializes to bytes only in the NORDELIX3 format.
        /// </summary>
        public KfgFileField AddField(DeviceClass devclass)
        {
            KfgFileField field;

            switch (devclass)
            {
                case DeviceClass.N1: field = new NQ.KfgFileField(devclass); break;
                case DeviceClass.NQ: field = new NQ.KfgFileField(devclass); break;
                case DeviceClass.N5: field = new NX.KfgFileField(devclass); break;
                case DeviceClass.N6: field = new NX.KfgFileField(devclass); break;
                case DeviceClass.N7: field = new N7.KfgFileField(devclass); break;
                case DeviceClass.ELS: field = new ELS.KfgFileField(devclass); break;
                default: field = new KfgFileField(DeviceClass.unknown); break;
            }

            Fields.Add(field);
            Params.Count = Fields.Count;

            return field;
        }

        /// <summary>
        /// Null when SelectedIndex is -1 or no longer inside Fields, e.g. after Reset.
        /// </summary>
        public KfgFileField SelectedField
        {
            get
            {
                if ((SelectedIndex < 0) || (SelectedIndex >= Fields.Count))
                    return null;
                else
                    return Fields[SelectedIndex];
            }
        }

        /// <summary>
        /// Returns false for an index outside Fields or when the field's conversion throws;
        /// otherwise returns the field's own result, with the header passed along.
        /// </summary>
        public bool ConvertToDeviceData(int fieldindex, Device.DeviceData devdata)
        {
            try
            {
                if ((fieldindex >= 0) && (fieldindex < Fields.Count))
                    return Fields[fieldindex].ConvertToDeviceData(Params, devdata);
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Same guard and exception handling as the DeviceData overload, but the field fills a
        /// Configurator instead.
        /// </summary>
        public bool ConvertToDeviceData(int fieldindex, Configurator configurator)
        {
            try
            {
                if ((fieldindex >= 0) && (fieldindex < Fields.Count))
                    return Fields[fieldindex].ConvertToDeviceData(Params, configurator);
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// Pairs a data storage with an evaluation storage, both starting as the simple
    /// implementations.
    /// </summary>
    public class Storages
    {
        public Storage.DataStorage Data;
        public Evaluation.StorageBase Evaluation;

        public Storages()
        {
            Data = new Storage.SimpleDataStorage();
            Evaluation = new Evaluation.SimpleStorage();
        }

        /// <summary>
        /// Open and Close do nothing here and always report success; they are virtual so derived
        /// storages can replace them.
        /// </summary>
        public virtual bool Open()
        {
            return true;
        }
        public virtual bool Close()
        {
            return true;
        }

        /// <summary>
        /// Clears the parameters and measurement data of the data storage, then the evaluation
        /// storage.
        /// </summary>
        public virtual void Reset()
        {
            Data.ResetParameters();
            Data.ResetMeasData();
            Evaluation.Reset();
        }
    }
}
