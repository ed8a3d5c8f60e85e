/*
 * Keeps a list of channel descriptions for choosing sensors, with a Titles list at the same
 * positions. Both Init overloads rebuild the lists from scratch. Each puts a placeholder with
 * number 0 and title "-" at position 0, then adds only the channels visible to the user. These
 * come either from a datalogger's channel infos or from an evaluation channel list. The lookups
 * search by channel number. IndexOfNumber maps an unknown number to position 0, the placeholder,
 * which is why Available tests for a position above 0.
 */
using NORDELIX.DL;
using NORDELIX.DL.Device;
using NORDELIX.DL.Evaluation.Channels;
using System.Collections.Generic;

namespace NORDELIX.DORREVAN.Base
{
    public class TestSensors : List<ChannelInfo>
    {
        public List<string>  Titles;

        /// <summary>
        /// A null device leaves only the placeholder.
        /// </summary>
        public TestSensors(Datalogger device = null)
        {
            Titles = new List<string>();
            Init(device);
        }

        public void Init(Datalogger device)
        {
            Clear();
            Titles.Clear();
            ChannelInfo ch = default(ChannelInfo);
            ch.Number = 0;
            ch.Name = "-";
            Add(ch);
            Titles.Add("-");
            if (device != null)
            {
                List<ChannelInfo> lst = device.CreateChannelInfos();
                for (int i=0; i<lst.Count; i++)
                {
                    ch = lst[i];
                    // Only visible channels are added, and Titles gets the name with unit at the
                    // same position.
                    if (ch.IsVisibleForUser)
                    {
                        Add(lst[i]);
                        ch = lst[i];
                        Titles.Add(ch.NameAndUnit);
                    }
                }
            }
        }

        public void Init(ChannelList channels)
        {
            Clear();
            Titles.Clear();
            Add(new ChannelInfo() { Number = 0, Name = "-" });
            Titles.Add("-");
            if (channels != null)
            {
                for (int i=0; i< channels.Count; i++)
                {
                    var ch = channels[i];
                    // Visibility is tested for protocol mode, and each kept channel's Device entry
                    // is added.
                    if (
                            (ch.IsVisibleForUser(DL.Evaluation.Mode.Protocol))
                    )
                    {
                        Add(ch.Device);
                        Titles.Add(ch.NameAndUnit(""));
                    }
                }
            }
        }

        /// <summary>
        /// First match by number; 0 when nothing matches, which is also the placeholder's position.
        /// </summary>
        public int IndexOfNumber(int number)
        {
            for (int i = 0; i < Count; i++) if (this[i].Number == number) return i;
            return 0;
        }

        /// <summary>
        /// An out-of-range index gives 0, the placeholder's number.
        /// </summary>
        public int NumberOfIndex(int index)
        {
            return (index >= 0) && (index < Count) ? this[index].Number : 0;
        }

        /// <summary>
        /// Returns "" when nothing matches; number 0 finds the placeholder and returns "-".
        /// </summary>
        public string TitleOfNumber(int number)
        {
            for (int i = 0; i < Count; i++) if (this[i].Number == number) return Titles[i];
            return "";
        }

        /// <summary>
        /// Numbers of 0 or below return def without searching; Status sensors return "" instead of
        /// a unit.
        /// </summary>
        public string UnitOfNumber(int number, string def = "")
        {
            if (number > 0)
            {
                for (int i = 0; i < Count; i++) if (this[i].Number == number)
                    {
                        return this[i].SensorType != SensorType.Status ? this[i].Unit1 : "";
                    }
            }
            return def;
        }

        /// <summary>
        /// Numbers of 0 or below, or numbers not found, return def; otherwise the digits of the
        /// display range.
        /// </summary>
        public int DigitsOfNumber(int number, int def = -1)
        {
            if (number > 0)
            {
                for (int i = 0; i < Count; i++) if (this[i].Number == number)
                {
                        return this[i].DisplayRange.Digits;
                    }
            }
            return def;
        }

        public SensorType SensorTypeOfNumber(int number, SensorType def = SensorType.unknown)
        {
            if (number > 0)
            {
                for (int i = 0; i < Count; i++) if (this[i].Number == number)
                    {
                        return this[i].SensorType;
                    }
            }
            return def;
        }

        /// <summary>
        /// Both number 0 and unknown numbers give false.
        /// </summary>
        public bool Available(int number)
        {
            return IndexOfNumber(number) > 0;
        }
    }
}
