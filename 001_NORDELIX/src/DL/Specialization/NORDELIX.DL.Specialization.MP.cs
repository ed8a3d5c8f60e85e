/*
 * Turns the MP device buffer into editable lists and packs them back. Prepare must run first: it
 * creates the lists, reads 32 twelve-byte signal records and splits the zero-terminated text area
 * from byte 386 into 16 channel names with units and 16 machine names. Callers then edit Channels,
 * Units, Machines and Signals, and Update writes them into the same bytes. ValidateLists keeps the
 * three text lists at exactly 16 entries and Signals at 32, which Update's fixed loops depend on.
 * Each signal takes its Unit from its channel before converting, because StandardSignal reads the
 * time base from that unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDELIX.Sys;
using NORDELIX.DL;

namespace NORDELIX.DL.Specialization
{
    /// <summary>Specialization for Messplatz</summary>
    public class MP : SpecializationBase
    {
        //------------------------------------------------------------------------------
        #region Fields

        //Signal vector
        public List<StandardSignal> Signals;
        //Lists for texts in variable area
        public List<string> Channels;
        /// <summary>
        /// Units[i] belongs to Channels[i]; both come from one buffer string split at a tab.
        /// </summary>
        public List<string> Units;
        /// <summary>
        /// Indexed by each signal's Machine number, which StandardSignal limits to 0 to 15.
        /// </summary>
        public List<string> Machines;

        #endregion
        //------------------------------------------------------------------------------
        #region Construction

        /// <summary>Initializes the instance of class MP</summary>
        /// <param name="devclass"></param>
        /// <param name="data"></param>
        public MP(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.MP)
        {
        }
        /// <summary>Make a copy from other specialization</summary>
        /// <param name="source"></param>
        public void CopyFrom(MP source)
        {
            // A null source copies nothing, but the lists are still brought to their fixed
            // lengths.
            if (source != null)
            {
                DevData.CopyFrom(source.DevData, true);
                // The lists must already exist, so Prepare has to have run on this instance.
                Channels.Clear();
                for (int i = 0; i < source.Channels.Count; i++) Channels.Add(source.Channels[i]);
                Units.Clear();
                for (int i = 0; i < source.Units.Count; i++) Units.Add(source.Units[i]);
                Machines.Clear();
                for (int i = 0; i < source.Machines.Count; i++) Machines.Add(source.Machines[i]);
                Signals.Clear();
                // Signals are copied into new objects, so later edits on one instance do not reach
                // the other.
                for (int i = 0; i < source.Signals.Count; i++) Signals.Add(new StandardSignal(source.Signals[i]));
            }
            ValidateLists();
        }

        /// <summary>Prepare virtual buffer from real buffer</summary>
        public override void Prepare()
        {
            //Extract texts
            Channels = new List<string>();
            Units = new List<string>();
            Machines = new List<string>();
            string text = "";
            int index = 0;
            //Extract text sequences from buffer
            for (int i = 386; i < Math.Min(1534, DevData.Size); i++)
            {
                // A string ends at a zero byte or at the last byte of the area, min(1534, Size) -
                // 1. A nonzero last byte is still appended so that a text running to the end is
                // kept.
                if ((DevData.Data[i] == 0) || (i == (Math.Min(1534, DevData.Size) - 1)))
                {
                    if (DevData.Data[i] != 0) text += LcdEncoding.ByteToChar(DevData.Data[i], true).ToString();
                    int pos = text.IndexOf('\t');
                    // The position of the string decides its meaning: strings 0 to 15 are
                    // channels, 16 to 31 are machines, and later strings are dropped.
                    switch (index)
                    {
                        case int j when (j >= 0 && j <= 15): //Channel
                            if (pos >= 0)
                            {
                                Channels.Add(text.Substring(0, pos));
                                Units.Add(text.Substring(pos + 1));
                            }
                            else
                            {
                                Channels.Add(text);
                                Units.Add("");
                            }
                            break;
                        case int j when (j >= 16 && j <= 31): //machine
                            Machines.Add(pos >= 0 ? text.Substring(0, pos) : text);
                            break;
                    }
                    // Every terminator advances index, so two zero bytes in a row give an empty
                    // entry rather than being skipped.
                    index++;
                    text = "";
                }
                else
                {
                    text += LcdEncoding.ByteToChar(DevData.Data[i], true).ToString();
                }
            }
            //Extract standard signals
            Signals = new List<StandardSignal>();
            for (int i = 0; i < 32; i++)
            {
                StandardSignal s = new StandardSignal();
                // Record i starts at byte i*12+2, so the 32 records fill bytes 2 to 385 and end
                // where the text area begins.
                Array.Copy(DevData.Data, i * 12 + 2, s.Data, 0, 12);
                // Unit must be set before Init, because Init scales impulse values by the time
                // base that TimeBase reads from Unit.
                s.Unit = GetChannelUnit(s.Channel);
                s.Init();
                Signals.Add(s);
            }
            // Pads the lists with empty entries when the buffer held fewer strings than needed.
            ValidateLists();

        }

        /// <summary>Update real buffer from virtual</summary>
        public override void Update()
        {
            string s;
            ValidateLists();
            //Concatenate texts for channels, units and machines
            int len = Math.Min(DevData.Size - 388, 1536 - 388);
            // pos is counted from byte 386. With a 2048-byte buffer, len is 1148, so the last
            // writable byte is 1533, the same last byte Prepare reads.
            int pos = 0;
            for (int i = 0; i < 16; i++)
            {
                s = Channels[i].Trim();
                // The name ends with byte 9, the tab Prepare splits on, and the unit ends with 0,
                // so both form one buffer string.
                pos = InsertText(s, pos, len, 9);
                s = Units[i].Trim();
                pos = InsertText(s, pos, len, 0);
            }
            for (int i = 0; i < 16; i++)
            {
                s = Machines[i].Trim();
                pos = InsertText(s, pos, len, 0);
            }
            //Convert signals to block data
            for (int i = 0; i < 32; i++)
            {
                // A signal whose conversion or copy throws is skipped, and the loop goes on with
                // the next one.
                try
                {
                    Signals[i].Unit = GetChannelUnit(Signals[i].Channel);
                    Signals[i].Update();
                    Array.Copy(Signals[i].Data, 0, DevData.Data, i * 12 + 2, 12);
                }
                catch { };
            }
        }

        /// <summary>Bring lists in correct length</summary>
        private void ValidateLists()
        {
            while (Channels.Count < 16) Channels.Add("");
            // Entries beyond 16 are cut off, so Update never writes more than 16 channel pairs or
            // machines.
            if (Channels.Count > 16) Channels.RemoveRange(16, Channels.Count - 16);
            while (Units.Count < 16) Units.Add("");
            if (Units.Count > 16) Units.RemoveRange(16, Units.Count - 16);
            while (Machines.Count < 16) Machines.Add("");
            if (Machines.Count > 16) Machines.RemoveRange(16, Machines.Count - 16);
            while (Signals.Count < 32) Signals.Add(new StandardSignal());
            if (Signals.Count > 32) Signals.RemoveRange(32, Signals.Count - 32);
        }

        /// <summary>Insert a astring and return new position</summary>
        /// <param name="text"></param>
        /// <param name="textpos"></param>
        /// <param name="maxlength"></param>
        /// <param name="endbyte"></param>
        /// <returns></returns>
        private int InsertText(string text, int textpos, int maxlength, byte endbyte)
        {
            try
            {
                if ((text.Length > 0) && (textpos < maxlength))
                {
                    byte[] bytes = LcdEncoding.StringToBytes(text);
                    // The copy is cut at the limit, but textpos still advances by the full encoded
                    // length. Once one text overflows, every later text and terminator is skipped.
                    Array.Copy(bytes, 0, DevData.Data, 386 + textpos, Math.Min(bytes.Length, maxlength - textpos));
                    textpos += bytes.Length;
                }
                // The terminator is written only inside the limit but is always counted. For
                // example, a text encoding to three bytes at position 6 fills bytes 392 to 394,
                // puts the end byte at 395 and returns 10.
                if (textpos < maxlength) DevData.Data[386 + textpos] = endbyte;
                textpos++;
            }
            catch { };
            return textpos;
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Methods


        public string GetChannelName(int index, string def = "")
        {
            return (index >= 0 && index < Channels.Count) ? Channels[index] : def;
        }
        public string GetChannelUnit(int index, string def = "")
        {
            return (index >= 0 && index < Units.Count) ? Units[index] : def;
        }
        public string GetChannelNameAndUnit(int index, string def = "")
        {
            if (index >= 0 && index < Channels.Count)
            {
                string unit = GetChannelUnit(index);
                // A blank unit gives just the name; otherwise the result looks like Pressure
                // [bar].
                return (String.IsNullOrWhiteSpace(unit)) ? Channels[index] : (Channels[index] + " [" + unit + "]");
            }
            return def;
        }

        public string GetMachineName(int index, string def = "")
        {
            return (index >= 0 && index < Machines.Count) ? Machines[index] : def;
        }

        /// <summary>Make text for signal details</summary>
        /// <param name="index"></param>
        /// <param name="complete"></param>
        /// <returns></returns>
        public string SignalInfotext(int index, bool complete = true)
        {
            string result = complete ? index.ToString() : "";
            if ((index >= 0) && (index < Signals.Count))
            {
                StandardSignal sig = Signals[index];
                // An unused or out-of-range signal yields just the index, or an empty string when
                // complete is false.
                if (sig.Used)
                {
                    if (complete)
                    {
                        result += " - ";
                        result += GetMachineName(sig.Machine, "-");
                        result += " / ";
                        result += GetChannelName(sig.Channel, "-");
                        // IW marks an impulse signal shown as numerator/denominator. MB marks a
                        // measuring range shown as start..end with the signal's Digits.
                        result += sig.Impulse ? " (IW: " : " (MB: ";
                    }
                    if (sig.Impulse)
                    {
                        result += Text.FloatToStr(sig.ImpulseNumerator, 0, "");
                        result += "/";
                        result += Text.FloatToStr(sig.ImpulseDenominator, 0, "");
                    }
                    else
                    {
                        result += Text.FloatToStr(sig.MeasRangeStart, sig.Digits, "");
                        result += "..";
                        result += Text.FloatToStr(sig.MeasRangeEnd, sig.Digits, "");
                    }
                    if (complete)
                    {
                        result += " ";
                        result += GetChannelUnit(sig.Channel, "");
                        result += " )";
                    }
                }
            }
            return result;
        }

        /// <summary>Roughly check if text length will be to big for repacking</summary>
        /// <returns></returns>
        public bool CheckTextLength()
        {
            int len = 0;
            // Each entry counts one extra for the tab or zero that InsertText writes after it.
            for (int i = 0; i < Channels.Count; i++) len += Channels[i].Length + 1;
            for (int i = 0; i < Units.Count; i++) len += Units[i].Length + 1;
            for (int i = 0; i < Machines.Count; i++) len += Machines[i].Length + 1;
            // The bound 1148 equals Update's len for buffers of at least 1536 bytes; lengths here
            // count characters, not encoded bytes.
            return len <= 1536 - 388;
        }

        #endregion
        //------------------------------------------------------------------------------

    }
}
