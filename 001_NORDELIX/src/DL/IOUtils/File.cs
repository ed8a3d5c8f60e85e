/*
 * Wraps a single Stream with read and write helpers that return true or false instead of throwing,
 * covering bytes, integers and zero-terminated 16-bit strings. The stream comes from the path in
 * FullName or is handed in by the caller. Open the stream with OpenRead, OpenWrite or the Stream
 * constructor before reading or writing, because every later call works on that one shared stream
 * and its current position. DetermineVersion picks a file format mostly from the extension and,
 * for some extensions, reads header bytes from the start of the open stream to fill the
 * FileVersion held in Version. Integer helpers use BitConverter and so the machine's byte order.
 */
using System;
using System.IO;

using NORDELIX.DL.NORDELIX2;
using NORDELIX.DL.NORDELIX3;

using G = NORDELIX.DL.Globals;
using static NORDELIX.DL.Globals;

namespace NORDELIX.DL.IOUtils
{
    public class File
    {
        /// <summary>
        /// The one stream that all reads, writes, seeks and size queries use; it is null until an
        /// open succeeds or the Stream constructor supplies it, and is set back to null when an
        /// open fails.
        /// </summary>
        private Stream stream = null;
        protected  bool openedRead = false;
        protected  bool openedWrite = false;
        protected const int timeoutRead = 5000;
        protected const int timeoutWrite = 5000;
        /// <summary>
        /// Message of the exception from the last failed OpenRead; it is cleared at the start of
        /// each OpenRead, so it is "" after a successful open.
        /// </summary>
        public string OpenReadError = "";
        /// <summary>
        /// Message of the exception from the last failed File.Create in OpenWrite, cleared the same
        /// way at the start of each OpenWrite.
        /// </summary>
        public string LastOpenError = "";

        public File()
        {
            FullName = "";
            Version = new FileVersion();
        }

        public File(string path)
        {
            FullName = path;
            Version = new FileVersion();
            stream = null;
        }

        /// <summary>
        /// Wraps a stream the caller has already opened, so reading or writing can start without
        /// OpenRead or OpenWrite; path is used only by the name properties and by
        /// DetermineVersion's extension checks.
        /// </summary>
        public File(string path, Stream source)
        {
            FullName = path;
            Version = new FileVersion();
            stream = source;
        }

        public string FullName { get; set; } = "";

        public string FileName
        {
            get
            {
                return Path.GetFileName(FullName);
            }
        }

        public string DirectoryName
        {
            get
            {
                return Path.GetDirectoryName(FullName);
            }
        }

        public string Extension
        {
            get
            {
                return Path.GetExtension(FullName);
            }
        }

        private FileVersion version;

        public FileVersion Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// Returns 0 when no stream is set; DetermineVersion tells .cfg layouts apart by this
        /// value, so a .cfg file that was never opened falls into its last branch.
        /// </summary>
        public virtual long Size
        {
            get
            {
                if (stream == null)
                    return 0;
                return stream.Length;
            }
        }

        /// <summary>
        /// Returns -1 rather than 0 when no stream is set, which lets Progress tell "no stream"
        /// apart from "at the start".
        /// </summary>
        public virtual long Position
        {
            get
            {
                if (stream == null)
                    return -1;
                return stream.Position;
            }
        }

        /// <summary>
        /// Counts as at the end when there is no stream, so a read loop guarded by EoF stops at
        /// once.
        /// </summary>
        public virtual bool EoF
        {
            get
            {
                return stream == null || !(stream.Position < stream.Length);
            }
        }

        /// <summary>
        /// Fraction of the stream already passed: at position 256 of 1024 bytes it gives 0.25. It
        /// returns 0 with no stream or an empty stream, and also when Position or Length throws, as
        /// they do on a stream that cannot seek.
        /// </summary>
        public double Progress
        {
            get
            {
                try
                {
                    long  pos = Position;
                    if (pos >= 0)
                    {
                        long  size = Size;
                        if (size > 0)
                            return (double)pos / size;
                    }
                }
                catch
                {
                }
                return 0;
            }
        }

        /// <summary>
        /// Flushes before closing so that buffered writes reach the file; errors from either call
        /// are swallowed.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                if (stream != null)
                {
                    stream.Flush();
                    stream.Close();
                }
            }
            catch
            {
            }
        }

        // reading
        public virtual bool OpenRead()
        {
            // Cleared first so that a message from an earlier failed attempt does not survive a
            // successful open.
            OpenReadError = "";
            try
            {
                stream = System.IO.File.OpenRead(FullName);
            }
            catch (Exception ex)
            {
                OpenReadError = ex.Message;
                stream = null;
            }
            // True only when the open succeeded; on failure the reason is in OpenReadError.
            return stream != null;
        }

        /// <summary>
        /// Sets FullName before opening, so the name properties and DetermineVersion see the new
        /// path even when the open fails.
        /// </summary>
        public virtual bool OpenRead(string AFullName)
        {
            FullName = AFullName;
            return OpenRead();
        }

        /// <summary>
        /// Returns null here; the method is virtual, so a derived class can return a File already
        /// opened for the given name.
        /// </summary>
        protected virtual File CreateAndOpenRead(string AFullFileName)
        {
            return null;
        }

        /// <summary>
        /// Every Seek variant does nothing when there is no stream or the stream cannot seek, so
        /// the caller cannot tell whether the position moved.
        /// </summary>
        public virtual void SeekStart()
        {
            if (stream != null && stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
        }

        public virtual void SeekEnd()
        {
            if (stream != null && stream.CanSeek)
                stream.Seek(0, SeekOrigin.End);
        }

        public virtual void Seek(long AOffset)
        {
            if (stream != null && stream.CanSeek)
                stream.Seek(AOffset, SeekOrigin.Begin);
        }

        public virtual void Seek(long offset, SeekOrigin origin)
        {
            if (stream != null && stream.CanSeek)
                stream.Seek(offset, origin);
        }

        /// <summary>
        /// Returns false at end of stream, where ReadByte gives -1, and also when reading throws,
        /// including when no stream is open; AData keeps its old value in those cases.
        /// </summary>
        public virtual bool ReadByte(ref byte  AData, int ATimeOut = timeoutRead)
        {
            try
            {
                int tmp = stream.ReadByte();
                if (tmp >= 0)
                {
                    AData = (byte)tmp;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public virtual bool ReadData(ref byte[] AData, int ADataSize)
        {
            return ReadDataEx(ref AData, ADataSize, timeoutRead);
        }

        /// <summary>
        /// Succeeds only if one Stream.Read call returns exactly ADataSize bytes, so a short read
        /// near end of file gives false even though some bytes were copied into AData. AData must
        /// hold at least ADataSize bytes.
        /// </summary>
        public virtual bool ReadDataEx(ref byte[] AData, int ADataSize, int ATimeOut = timeoutRead)
        {
            try
            {
                return stream.Read(AData, 0, ADataSize) == ADataSize;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads exactly data.Length bytes; data must not be null, because its length is taken
        /// before the read.
        /// </summary>
        public bool ReadBytes(ref byte[] data)
        {
            return ReadDataEx(ref data, data.Length, timeoutRead);
        }

        /// <summary>
        /// Reads two bytes and converts them with BitConverter; AData keeps its old value on
        /// failure. ReadInt, ReadUInt and ReadInt64 follow the same pattern with 4, 4 and 8 bytes.
        /// </summary>
        public bool ReadWord(ref ushort AData)
        {
            byte[] tmp = new byte[2];
            if (ReadData(ref tmp, 2))
            {
                AData = BitConverter.ToUInt16(tmp, 0);
                return true;
            }
            return false;
        }

        public bool ReadInt(ref int AData)
        {
            byte[] tmp = new byte[4];
            if (ReadData(ref tmp, 4))
            {
                AData = BitConverter.ToInt32(tmp, 0);
                return true;
            }
            return false;
        }

        public bool ReadUInt(ref uint AData)
        {
            byte[] tmp = new byte[4];
            if (ReadData(ref tmp, 4))
            {
                AData = BitConverter.ToUInt32(tmp, 0);
                return true;
            }
            return false;
        }

        public bool ReadInt64(ref long data)
        {
            byte[] tmp = new byte[8];
            if (ReadData(ref tmp, 8))
            {
                data = BitConverter.ToInt64(tmp, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads 16-bit character codes until a zero word or a failed read, so text at end of file
        /// without a terminator is still returned. Each code is added to crc, and the terminator
        /// adds nothing. This mirrors WriteString: the words 0x41, 0x42, 0 give "AB" and add 131 to
        /// crc.
        /// </summary>
        public string ReadString(ref ushort crc)
        {
            string result = "";
            ushort w = 0;
            while (ReadWord(ref w))
            {
                if (w == 0)
                    break;
                result += ((char)w).ToString();
                crc += w;
            }
            return result;
        }

        // writing
        public virtual bool OpenWrite()
        {
            // Cleared first, like OpenReadError in OpenRead, so it is "" after a successful open.
            LastOpenError = "";
            try
            {
                // check existing path fist
                String path = Path.GetDirectoryName(FullName);
                // Creates a missing parent folder before File.Create. Any error here is swallowed,
                // including the one CreateDirectory raises for a FullName with no folder part, so
                // File.Create reports the failure instead.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch
            {
            }
            try
            {
                // File.Create makes a new file or truncates an existing one to zero length.
                stream = System.IO.File.Create(FullName);
            }
            catch (Exception ex)
            {
                LastOpenError = ex.Message;
                stream = null;
            }
            return stream != null;
        }

        public virtual bool OpenWrite(string path)
        {
            FullName = path;
            return OpenWrite();
        }

        /// <summary>
        /// Returns false instead of throwing when the write fails or no stream is open.
        /// </summary>
        public virtual bool WriteByte(byte  AData, int ATimeOut = timeoutWrite)
        {
            try
            {
                stream.WriteByte(AData);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the first ADataSize bytes of AData; true means Stream.Write returned without
        /// throwing.
        /// </summary>
        public virtual bool WriteDataEx(byte[] AData, int ADataSize, int ATimeOut = timeoutWrite)
        {
            try
            {
                stream.Write(AData, 0, ADataSize);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool WriteData(byte[] data, int size)
        {
            return WriteDataEx(data, size, timeoutWrite);
        }

        public bool WriteBytes(byte[] data)
        {
            return WriteDataEx(data, data.Length, timeoutWrite);
        }

        /// <summary>
        /// Writes exactly the BitConverter bytes of the value, the same layout the matching Read
        /// methods decode.
        /// </summary>
        public bool WriteWord(ushort data)
        {
            return WriteData(BitConverter.GetBytes(data), 2);
        }

        public bool WriteInt(int data)
        {
            return WriteData(BitConverter.GetBytes(data), 4);
        }

        public bool WriteInt64(long data)
        {
            return WriteData(BitConverter.GetBytes(data), 8);
        }

        public bool WriteUInt32(uint data)
        {
            return WriteData(BitConverter.GetBytes(data), 4);
        }

        /// <summary>
        /// Writes each UTF-16 code unit of text as a two-byte word, then a zero word, and returns
        /// crc plus the sum of the written codes. Null or empty text writes only the terminator and
        /// returns crc unchanged. For example, "AB" writes 0x41, 0x42, 0 and returns crc + 131.
        /// </summary>
        public ushort WriteString(string text, ushort crc)
        {
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    ushort w = text[i];
                    WriteWord(w);
                    crc += w;
                }
            }
            ushort data = 0;
            WriteWord(data); // Terminator
            crc += data;
            return crc;
        }

        /// <summary>
        /// Opens FullName for reading and returns the same stream this object holds, so Close on
        /// this File also closes the returned stream; it returns null when the open fails (see
        /// OpenReadError).
        /// </summary>
        public virtual Stream OpenPictureStream()
        {
            if (OpenRead())
                return stream;
            return null;
        }

        /// <summary>
        /// True for the extensions .!QB and .sub in any letter case, or for an extension of exactly
        /// three characters that int.TryParse reads as 0 to 999: "data.017" gives 17 and matches,
        /// while "data.txt" does not.
        /// </summary>
        public static bool IsFileQB(string AFileName)
        {
            string  ext = Path.GetExtension(AFileName);
            if (string.Compare(ext, ".!QB", true) == 0)
                return true;
            if(string.Compare(ext, ".sub", true) == 0)
                return true;
            ext = ext.TrimStart(new char[]{ '.' });
            if (ext.Length == 3)
            {
                if (int.TryParse(ext, out int d))
                {
                    if (d >= 0 && d <= 999)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for a three-character extension that starts with X or x and whose last two
        /// characters parse as 0 to 99: "run.X05" gives 5 and matches, while "run.XYZ" does not.
        /// </summary>
        public static bool IsFileQX(string AFileName)
        {
            string  ext = Path.GetExtension(AFileName);
            ext = ext.TrimStart(new char[]{ '.' });
            if (ext.Length == 3 && ext.StartsWith("X", System.StringComparison.OrdinalIgnoreCase))
            {
                ext = ext.Substring(1);
                if (int.TryParse(ext, out int d))
                {
                    return (d >= 0 && d <= 99);
                }
            }
            return false;
        }

        /// <summary>
        /// Refills the FileVersion in Version from the extension of FullName and returns it. For
        /// .nordelix, .pwj, .prm, .cfg and .kfg it also reads from the stream, which must already
        /// be open. select supplies optional callbacks for choices the file cannot settle: the
        /// device class of a 512-byte .cfg and the field of a .kfg with several fields. Other
        /// extensions leave version as Reset left it.
        /// </summary>
        public FileVersion DetermineVersion(NORDELIX.DL.IOUtils.LoadSelectFuncs select = null)
        {
            // Saved before Reset because the 512-byte .cfg branch falls back to the device class
            // known before this call.
            DeviceClass devClass = version.DevClass;
            version.Reset();
            // Rewinds so that header bytes come from offset 0 even if the stream was read before.
            SeekStart();
            String ext = Path.GetExtension(FullName);
            bool retval = true;
            if (string.Compare(ext, ".nordelix", true) == 0
            || string.Compare(ext, ".pwj", true) == 0
            || string.Compare(ext, ".prm", true) == 0
            )
            {
                // The first three bytes are Main, Sub and Type. The && stops reading at the first
                // failure, and a short file returns with only the bytes read so far filled in.
                retval = retval && ReadByte(ref version.Main);
                retval = retval && ReadByte(ref version.Sub);
                retval = retval && ReadByte(ref version.Type);
                if (!retval)
                    return Version;

                // Main selects the format family; combinations not listed below leave DevClass as
                // Reset left it.
                switch (version.Main)
                {
                    case (byte) ChannelType.NORDELIX2:
                        switch (version.Sub)
                        {
                            case (byte)NORDELIX2File.nordelix2Standard:
                            case (byte)NORDELIX2File.nordelix2Extended:
                                // For standard and extended files the Type byte alone fixes the
                                // device class.
                                switch (version.Type)
                                {
                                    case (byte)NORDELIX2Type.Mobile:
                                    case (byte)NORDELIX2Type.DruckLog:
                                    case (byte)NORDELIX2Type.RechLog:
                                    case (byte)NORDELIX2Type.BetaLog:
                                    case (byte)NORDELIX2Type.PumpLog:
                                    case (byte)NORDELIX2Type.AquaLog:
                                    case (byte)NORDELIX2Type.RainLog:
                                        version.DevClass = DeviceClass.N5;
                                        break;
                                    case (byte)NORDELIX2Type.Radiation:
                                        version.DevClass = DeviceClass.NQ;
                                        break;
                                    case (byte)NORDELIX2Type.Electro:
                                        version.DevClass = DeviceClass.ELS;
                                        break;
                                    case (byte)NORDELIX2Type.MKUser:
                                    case (byte)NORDELIX2Type.pRTD:
                                    case (byte)NORDELIX2Type.pAIR:
                                        version.DevClass = DeviceClass.N7;
                                        break;
                                    case (byte)NORDELIX2Type.pMV100:
                                        version.DevClass = DeviceClass.N6;
                                        break;
                                    case (byte)NORDELIX2Type.pPMS:
                                        version.DevClass = DeviceClass.N7;
                                        break;
                                }
                                break;
                            case (byte)NORDELIX2File.nordelix2Fixed84:
                                {
                                    // Fixed84 files carry a full GeneralFileParams block from
                                    // offset 0, so the stream is rewound past the three bytes
                                    // already read and the device class is taken from that block;
                                    // if the block cannot be read completely, DevClass is not set.
                                    SeekStart();
                                    var hdr = new GeneralFileParams();
                                    if (ReadData(ref hdr.Data, hdr.Data.Length))
                                    {
                                        version.DevClass = hdr.DevClass;
                                    }
                                }
                                break;
                        }
                        break;
                    case (byte)ChannelType.Combilog:
                        if (version.Sub == (byte)Nordelix3File.nordelix3Standard)
                        {
                            // Same approach as Fixed84, with a LoggerData block read from offset
                            // 0.
                            SeekStart();
                            var hdr = new LoggerData();
                            if (ReadData(ref hdr.Data, hdr.Data.Length))
                            {
                                version.DevClass = hdr.DevClass;
                            }
                        }
                        break;
                }
            }
            else if (string.Compare(ext, ".els", true) == 0)
            {
                // .els files are not read at all; all four values are fixed.
                version.Main = (byte)ChannelType.NORDELIX2;
                version.Sub = (byte)NORDELIX2File.nordelix2Standard;
                version.Type = (byte)NORDELIX2Type.Electro;
                version.DevClass = DeviceClass.ELS;
            }
            else if (string.Compare(ext, ".cfg", true) == 0)
            {
                version.Main = (byte)ChannelType.NORDELIX2;
                version.Sub = (byte)NORDELIX2File.nordelix2Standard;
                // The .cfg layout is told apart by file size; with no open stream Size is 0 and
                // the last branch applies.
                if (Size == 1024)
                {
                    byte x = 0;
                    if (ReadByte(ref x))
                    {
                        // A first byte of 2 or more marks the BetaPlus/I3 layout, and 0 or 1 the
                        // BetaLog/I1 one; if the byte cannot be read, Type and DevClass stay
                        // unset.
                        if (x >= 2)
                        {
                            version.Type = (byte)NORDELIX2Type.BetaPlus;
                            version.DevClass = DeviceClass.I3;
                        }
                        else
                        {
                            version.Type = (byte)NORDELIX2Type.BetaLog;
                            version.DevClass = DeviceClass.I1;
                        }
                    }
                }
                else if (Size == 512)
                {
                    // A 512-byte .cfg keeps the device class known before this call. Only when
                    // that class is unknown is the caller's SelectCfgDevClass asked, and NQ is
                    // used when no callback is given.
                    version.DevClass = devClass;
                    if(version.DevClass == DeviceClass.unknown)
                    {
                        version.DevClass = select != null && select.SelectCfgDevClass != null ? select.SelectCfgDevClass(FullName) : DL.DeviceClass.NQ;
                    }
                    // LoRa devices get LoraLog; every other class gets RainLog.
                    version.Type = (byte)(version.DevClass == DL.DeviceClass.LoRa ? NORDELIX2Type.LoraLog : NORDELIX2Type.RainLog);
                }
                else
                {
                    version.Type = (byte)NORDELIX2Type.RainLog;
                    version.DevClass = DeviceClass.NQ;
                }
            }
            else if (string.Compare(ext, ".eep", true) == 0)
            {
                version.Main = (byte)ChannelType.NORDELIX2;
                version.Sub = (byte)NORDELIX2File.nordelix2Standard;
                version.Type = (byte)NORDELIX2Type.RainLog;
                version.DevClass = DeviceClass.NQ;
            }
            else if (string.Compare(ext, ".kfg", true) == 0)
            {
                version.Main = (byte)G.ChannelType.Modem;
                version.Sub = (byte)G.ModemFileType.Fixed;
                version.Type = (byte)G.FixedFileType.Kfg;
                // KfgFile.ReadFile parses the file through this object's read methods, so the
                // stream is rewound for it first.
                SeekStart();
                var kv7File = new KfgFile();
                if (kv7File.ReadFile(this))
                {
                    version.DevClass = kv7File.Params.DevClass;
                    // The caller picks a field only when there are at least two fields and a
                    // SelectKfgField callback exists; otherwise field 0 is used. If ReadFile
                    // fails, DevClass and SelectedIndex are not set.
                    version.SelectedIndex = kv7File.Fields.Count > 1 && (select != null  && select.SelectKfgField != null) ? select.SelectKfgField(kv7File) : 0;
                }
            }
            else if (string.Compare(ext, ".csv", true) == 0)
            {
                version.Main = (byte)G.ChannelType.Modem;
                version.Sub = (byte)G.ModemFileType.Fixed;
                version.Type = (byte)G.FixedFileType.Csv;
                version.DevClass = DeviceClass.VDL2;
            }
            else if(IsFileQX(FullName))
            {
                version.Main = (byte)ChannelType.NORDELIX2;
                version.Sub = (byte)NORDELIX2File.nordelix2Standard;
                version.Type = (byte)G.GammaType.Virtual;
                version.DevClass = DL.DeviceClass.NQ;
            }
            else if(IsFileQB(FullName))
            {
                version.Main = (byte)ChannelType.NORDELIX2;
                version.Sub = (byte)NORDELIX2File.nordelix2Standard;
                // .sub marks a grouped file; any other QB extension (.!QB or a three-digit number)
                // marks a single one.
                if (string.Compare(ext, ".sub", true) == 0)
                {
                    version.Type = (byte)G.GammaType.Grouped;
                }
                else
                {
                    version.Type = (byte)G.GammaType.Single;
                }
                version.DevClass = DL.DeviceClass.NQ;
            }
            return Version;
        }
    }

}
