/*
 * Reads text fields out of a 64-byte device header block. Its first 63 bytes hold zero-terminated
 * ASCII strings placed one after another. GetText picks the n-th string. Firmware searches string
 * 0 for a dotted version number, and Hardwareinfo returns string 1 unchanged.
 */
using System;

using NORDELIX.Sys;
using NORDELIX.DL.Device;

namespace NORDELIX.DL.LoRaWan
{
    public class DeviceHeader : DeviceStruct
    {
        #region Construction

        public DeviceHeader() : base(64)
        {
        }

        #endregion Construction

        #region Get Texts

        /// <summary>
        /// Returns the zero-based index-th string by counting zero bytes as separators; for bytes
        /// "1.2.3 A\0HW\0", index 0 gives "1.2.3 A" and index 1 gives "HW". Two zeros in a row
        /// count as an empty string, and a missing string gives "".
        /// </summary>
        private String GetText(int index)
        {
            String result = "";
            int textindex = 0;
            // Only bytes 0 to 62 are scanned, so byte 63 never becomes part of a string.
            for (int i = 0; i < 63; i++)
            {
                if (this.Data[i] == 0)
                {
                    textindex++;
                    if (textindex > index)
                        break;
                }
                else if (textindex == index)
                    result += ((char)this.Data[i]).ToString();
            }
            return result;
        }

        #endregion Get Texts

        #region Firmwareversion und Hardwareinfo

        public Version Firmware
        {
            get
            {
                int fMaj = 0, fMin = 0, fBld = 0;
                try
                {
                    // Takes the first space-separated token that contains a dot, so "FW 2.14.7"
                    // yields 2.14.7. Text without any dot leaves all parts at 0.
                    foreach (String val in GetText(0).Split(' '))
                    {
                        String v = val.Trim();
                        if (v.IndexOf('.') >= 0)
                        {
                            String[] values = v.Split('.');
                            if (values.Length > 0)
                            {
                                if (!int.TryParse(values[0], out fMaj))
                                    fMaj = 0;
                            }
                            if (values.Length > 1)
                            {
                                if (!int.TryParse(values[1], out fMin))
                                    fMin = 0;
                            }
                            // With a two-part token such as "1.2", reading values[2] throws and
                            // the catch keeps the 1 and 2 already parsed, so the build stays 0.
                            if (v.Length > 2)
                            {
                                if (!int.TryParse(values[2], out fBld))
                                    fBld = 0;
                            }
                            break;
                        }
                    }
                }
                catch { }
                // The revision is always 0, because the text carries at most three parts.
                return new Version(fMaj, fMin, fBld, 0);
            }
        }

        public String Hardwareinfo { get { return GetText(1); } }

        #endregion Firmwareversion und Hardwareinfo
    }
}
