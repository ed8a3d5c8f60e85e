/*
 * Converts two 32-bit words of a system channel, at offsets 2 and 6, to and from the doubles Val1
 * and Val2. Force-pressure channels keep both unscaled. Other types divide by 10^Digits, and the
 * word at 6 is added to the first, so Val2 is an end value. Init reads the words and clears
 * Online; Update writes them back, storing invalid values as 0, or 1 for a force-pressure Val2.
 */
using System;
namespace NORDELIX.DL.NX
{
    public class ConfigSystemChannel : NORDELIX.DL.NX.DeviceSystemChannel
    {
        /// <summary>
        ///  Gets or sets the first value
        /// </summary>
        public double Val1 { get; set; }

        /// <summary>
        /// Gets or sets the second value
        /// </summary>
        public double Val2 { get; set; }

        public void Init()
        {
            Val1 = (Type == SystemChannelType.ForcePressure)? GetInt32(2): GetInt32(2) / Math.Pow(10, Digits);
            Val2 = (Type == SystemChannelType.ForcePressure) ? GetInt32(6): (GetInt32(2) + GetInt32(6)) / Math.Pow(10, Digits);

            Online = false;
        }

        public void Update()
        {
            int v = 0;
            try
            {
                if (Type == SystemChannelType.ForcePressure)
                {
                    v = NORDELIX.Sys.Core.IsValid(Val1) ? (int)Math.Round(Val1) : 0;
                }
                else if (NORDELIX.Sys.Core.IsValid(Val1))
                {
                    v = (int)Math.Round(Val1 * Math.Pow(10, Digits));
                }
            }
            catch
            {
            }
            SetInt32(2, v);

            v = 0;
            try
            {
                if (Type == SystemChannelType.ForcePressure)
                {
                    v = NORDELIX.Sys.Core.IsValid(Val2) ? (int)Math.Round(Val2) : 1;
                }
                else if (NORDELIX.Sys.Core.IsValid(Val2))
                {
                    // The word at offset 6 holds the span Val2 − Val1, with an invalid Val1
                    // counted as 0. Example: Digits 1, Val1 2.5 and Val2 4.0 give 15.
                    v = (int)Math.Round((Val2 - NORDELIX.Sys.Core.Validate(Val1, 0d)) * Math.Pow(10, Digits));
                }
            }
            catch
            {
            }
            SetInt32(6, v);
        }

        private bool online;

        /// <summary>
        /// Gets or sets a value indicating whether the channel is online.
        /// </summary>
        public bool Online
        {
            // OnlineAvailable is checked again on read, so Online reads false if Type later
            // becomes 0 or ForcePressure.
            get => online && OnlineAvailable;

            set => online = value && OnlineAvailable;
        }

        /// <summary>
        /// Gets a value indicating whether the channel can be online.
        /// </summary>
        public bool OnlineAvailable => Type != 0 && Type != SystemChannelType.ForcePressure;

        public ConfigSystemChannel()
        {
        }
    }
}
