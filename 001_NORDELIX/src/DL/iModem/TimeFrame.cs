/*
 * Stores a daily time window as four bytes (start hour, start minute, duration hours, duration
 * minutes) and offers it both as seconds and as "HH:MM" text. TimeFrameInfo pairs two such windows
 * with a day of the week and formats them for display. Only whole minutes are kept, and the
 * seconds and text views read and write the same bytes.
 */
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.iModem
{
    public class TimeFrame : DeviceStruct
    {
        public TimeFrame()
            : base(4)
        {
        }

        /// <summary>
        /// Accepts "MM" or "HH:MM"; parts after the second are ignored and a part that does not
        /// parse counts as 0. TimeSpan carries overflow over, so "1:90" gives 2 h 30 min, and null
        /// text is caught and gives zero.
        /// </summary>
        TimeSpan TextToTimeSpan(String text)
        {
            Int32 hour = 0;
            Int32 min = 0;
            try
            {
                String[] parts = text.Split(':');
                int len = parts.Length;
                if (len == 1)
                    Int32.TryParse(parts[0], out min);
                else if (len >= 2)
                {
                    Int32.TryParse(parts[0], out hour);
                    Int32.TryParse(parts[1], out min);
                }
            }
            catch
            { }
            return new TimeSpan(hour,min,0);
        }

        public Int32 StartAsSeconds
        {
            get { return Data[0]*3600 + Data[1]*60; }
            // Drops leftover seconds: 27000 s is 450 min, giving minute byte 30 and hour byte 7,
            // which read back as 27000. The hour passes through Core.RangeByte with limits 0 and
            // 23.
            set
            {
                value /= 60;
                Data[1] = Core.RangeByte(value % 60);
                value /= 60;
                Data[0] = Core.RangeByte(value, 0, 23);
            }
        }
        
        public String StartAsText
        {
            get { return String.Format("{0:D2}:{1:D2}", Data[0], Data[1]); }
            // Takes the Hours and Minutes of the parsed TimeSpan, so "07:30" sets bytes 7 and 30.
            set
            {
                TimeSpan ets = TextToTimeSpan(value);
                Data[0] = Core.RangeByte(ets.Hours, 0, 23);
                Data[1] = Core.RangeByte(ets.Minutes, 0, 59);
            }
        }
        
        public Int32 DurationAsSeconds
        {
            get { return Data[2]*3600 + Data[3]*60; }
            set
            {
                // Same split as StartAsSeconds, but the hour byte gets no 0 to 23 limit.
                value /= 60;
                Data[3] = Core.RangeByte(value % 60);
                value /= 60;
                Data[2] = Core.RangeByte(value);
            }
        }
        
        public String DurationAsText
        {
            get { return String.Format("{0:D2}:{1:D2}", Data[2], Data[3]); }
            set
            {
                TimeSpan ets = TextToTimeSpan(value);
                Data[2] = Core.RangeByte(ets.Hours);
                Data[3] = Core.RangeByte(ets.Minutes, 0, 59);
            }
        }
       
    }

    public class TimeFrameInfo
    {
        public DayOfWeek Day;
        public TimeFrame Frame1;
        public TimeFrame Frame2;

        public TimeFrameInfo(DayOfWeek dayOfWeek, TimeFrame frame1, TimeFrame frame2)
        {
            Day = dayOfWeek;
            Frame1 = frame1;
            Frame2 = frame2;
        }

        public string Title
        {
            get { return DayName(Day); }
        }

        /// <summary>
        /// Maps each weekday to its localised name; any other value, such as an integer cast
        /// outside the enum, gets the IDS.taeglich text.
        /// </summary>
        public static string DayName(DayOfWeek day)
        {
            string txt;
            switch (day)
            {
                case DayOfWeek.Sunday:
                    txt = Localization.Text(IDS.Sonntag);
                    break;
                case DayOfWeek.Monday:
                    txt = Localization.Text(IDS.Montag);
                    break;
                case DayOfWeek.Tuesday:
                    txt = Localization.Text(IDS.Dienstag);
                    break;
                case DayOfWeek.Wednesday:
                    txt = Localization.Text(IDS.Mittwoch);
                    break;
                case DayOfWeek.Thursday:
                    txt = Localization.Text(IDS.Donnerstag);
                    break;
                case DayOfWeek.Friday:
                    txt = Localization.Text(IDS.Freitag);
                    break;
                case DayOfWeek.Saturday:
                    txt = Localization.Text(IDS.Samstag);
                    break;
                default:
                    txt = Localization.Text(IDS.taeglich);
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Numbers 1 and 2 format Frame1 or Frame2 as "start|duration"; any other number joins both
        /// with three spaces, for example "07:30|01:00   18:00|00:30". The default case needs both
        /// frames to be non-null.
        /// </summary>
        public string InfoText(int framenumber = -1)
        {
            String result;
            switch (framenumber)
            {
                case 1:// Zeile 1
                    result = string.Format("{0}|{1}", Frame1.StartAsText, Frame1.DurationAsText);
                    break;
                case 2:// Zeile 2
                    result = string.Format("{0}|{1}", Frame2.StartAsText, Frame2.DurationAsText);
                    break;
                default:// Einzeilig
                    result = InfoText(1) + "   " + InfoText(2);
                    break;
            }
            return result;
        }
    }
}
