/*
 * Loads an iSens firmware image from either a hex text file or a binary file, and fills Data, Size
 * and the start Address. LoadResult is set to the code that is returned. A binary image is placed
 * so that it ends at 0x10000. A text file is parsed into a 256 KiB buffer prefilled with 0xFF. The
 * slice kept runs from the first '@' address up to the rounded top of the written data.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.IOUtils;
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.iSens.Boot
{
    public class BootFileInfo : NORDELIX.DL.Boot.BootFileInfo
    {
        public int Address;

        public override NORDELIX.DL.Boot.ErrorCode ReadFile()
        {
            // Starts as a read error, so an exception caught below leaves that as the result.
            LoadResult = NORDELIX.DL.Boot.ErrorCode.ReadFileError;
            Address = 0;
            Size = -1;
            try
            {
                if (string.Compare(System.IO.Path.GetExtension(Path), ".txt", true) == 0)
                {
                    LoadResult = ReadTextFile();
                }
                else
                {
                    var file = new File() { FullName = Path };
                    if (file.OpenRead())
                        LoadResult = ReadFile(file);
                    file.Close();
                    if (LoadResult == NORDELIX.DL.Boot.ErrorCode.OK)
                    {
                        // Example: a 0x4000-byte image gets Address 0xC000. An image of 0x10000
                        // bytes or more gives an Address of 0 or less and is rejected.
                        Address = 0x00010000 - (int)Size;
                        if (Address <= 0) LoadResult = NORDELIX.DL.Boot.ErrorCode.InvalidAddress;
                    }
                }
            }
            catch { }

            return LoadResult;
        }

        const int _buffersize = 0x00040000;
        NORDELIX.DL.Boot.ErrorCode ReadTextFile()
        {
            Address = 0;
            Size = -1;
            var max = 0;
            var data = new byte[_buffersize];
            for (int i = 0; i < data.Length; ++i) data[i] = 0xFF;
            try
            {
                // Address suchen:
                var filedata = System.IO.File.ReadAllLines(Path);
                // First pass: only the first '@' line sets Address. Its hex digits are read until
                // a character that HexCharToByte maps to 0xFF. If there is no such line, or the
                // address is 0, the load fails.
                for (int i = 0; i < filedata.Length; ++i)
                {
                    var line = filedata[i];
                    if (!string.IsNullOrWhiteSpace(line) && line[0] == '@')
                    {
                        for (int c = 1; c < line.Length; ++c)
                        {
                            byte b = CryptEncoding.HexCharToByte(line[c]);
                            if (b == 0xFF) break;
                            Address = (Address << 4) | b;
                        }
                        break;
                    }
                }
                if (Address <= 0) return NORDELIX.DL.Boot.ErrorCode.InvalidAddress;

                int n = 0;
                // Second pass: each '@' line moves the write position n to its hex address,
                // reading until a space or line break; a non-hex character before that fails with
                // InvalidData. Other lines are read as hex digit pairs stored at n onward, and are
                // skipped while n is 0. A line starting with 'q' ends parsing.
                for (int i = 0; i < filedata.Length; ++i)
                {
                    var line = filedata[i];
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        if (line[0] == 'q') break;
                        else if (line[0] == '@')
                        {
                            n = 0;
                            for (int c = 1; c < line.Length; ++c)
                            {
                                var ch = line[c];
                                if (ch == ' ' || ch == '\n' || ch == '\r') break;
                                byte b = CryptEncoding.HexCharToByte(line[c]);
                                if (b == 0xFF) return NORDELIX.DL.Boot.ErrorCode.InvalidData;
                                n = (n << 4) | b;
                            }
                            continue;
                        }
                        else if (n > 0)
                        {
                            // Spaces are skipped only between digit pairs. A lone last digit reads
                            // past the line end, and the catch turns that into ReadFileError.
                            for (int c = 0; c < line.Length; ++c)
                            {
                                var ch = line[c];
                                if (ch == ' ' || ch == '\n' || ch == '\r') continue;

                                byte b = CryptEncoding.HexCharToByte(line[c]);
                                if (b == 0xFF) return NORDELIX.DL.Boot.ErrorCode.InvalidData;
                                byte b16 = (byte)(b << 4);
                                c++;
                                ch = line[c];
                                b = CryptEncoding.HexCharToByte(line[c]);
                                if (b == 0xFF) return NORDELIX.DL.Boot.ErrorCode.InvalidData;
                                b16 |= b;
                                // A byte at or beyond 256 KiB fails the whole load. max tracks the
                                // highest index written so far.
                                if (n < _buffersize)
                                {
                                    data[n] = b16;
                                    max = Math.Max(n, max);
                                    n++;
                                }
                                else return NORDELIX.DL.Boot.ErrorCode.InvalidData;
                            } // for c
                        }
                    }
                } // for i
            }
            catch
            {
                return NORDELIX.DL.Boot.ErrorCode.ReadFileError;
            }

            // Trailing 0xFF bytes are trimmed only while max is above 0xFFFF; at or below that
            // point, the highest written index stays as the top.
            try
            {
                //letztes segment von oben ermitteln - alle bytes dazwischen werden übertragen
                while (max > 0xffff && data[max] == 0xff)
                    max--;
                //letztes byte = gesamtlänge - 1, bis 512 Range runden (sonst flasht fw nicht)
                for (; (max & 0x1ff) != 0x1ff; ++max);

                // Example: with Address 0xC000 and the highest written byte at 0xC123, max rounds
                // up to 0xC1FF and Size becomes 0x200. The cap of 0x10000 - 0xC000 = 0x4000 does
                // not apply.
                if (Address < max && Address < _buffersize && max < _buffersize)
                {
                    Size = max - Address + 1;
                    // The cap keeps the slice from running past 0x10000, the same end the binary
                    // path uses.
                    Size = Math.Min(Size, 0x00010000 - Address);
                    Data = new byte[Size];
                    for (int i = 0; i < Size; ++i)
                        Data[i] = data[Address + i];
                }
                else
                {
                    return NORDELIX.DL.Boot.ErrorCode.InvalidData;
                }
            }
            catch { return NORDELIX.DL.Boot.ErrorCode.InvalidData; }
            return NORDELIX.DL.Boot.ErrorCode.OK;
        }
    }
}
