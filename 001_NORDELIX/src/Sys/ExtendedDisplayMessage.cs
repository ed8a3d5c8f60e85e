/*
 * ResultTemplate carries an operation's outcome, treating Code 0 as success and Text as the error
 * message. ExtendedDisplayMessage holds a typed, timestamped text for display, with Options flags
 * marking debug and sub-messages. Every ExtendedDisplayMessage constructor stamps the current
 * local time and sets Val to -1 unless a value is given.
 */
using System;

namespace NORDELIX.Sys
{
    public class ResultTemplate
    {
        public string Title;            // für die MessageBox - Title, solte immer ausgefüllt sein
        public string Text;             // für die MessageBox - Text, bei Error ist das die ErrorMessage
        public int Code;
        public object Data;

        public bool Success => (Code == 0);

        /// <summary>
        /// Returns Text when it is non-empty, otherwise def, so callers can supply a generic
        /// fallback message.
        /// </summary>
        public string ErrorText(string def = "")
        {
            if (!String.IsNullOrEmpty(Text)) return Text;
            return def;
        }

        public ResultTemplate()
        {
            Title = "";
            Text = "";
        }

    }
    public class ExtendedDisplayMessage
    {
        public DisplayMessageType Type;
        public DisplayMessageOptions Options;
        public string Text;
        public long Val;
        public DateTime TimeStamp;

        public ExtendedDisplayMessage()
        {
            Type = DisplayMessageType.State;
            Options = DisplayMessageOptions.None;
            Text = "";
            Val = -1;
            TimeStamp = DateTime.Now;
        }

        public ExtendedDisplayMessage(string text, DisplayMessageType msgtype)
        {
            Type = msgtype;
            Options = DisplayMessageOptions.None;
            Text = text;
            Val = -1;
            TimeStamp = DateTime.Now;
        }

        public ExtendedDisplayMessage(string text, DisplayMessageType msgtype, DisplayMessageOptions options, long value = -1)
        {
            Type = msgtype;
            Options = options;
            Text = text;
            Val = value;
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Copies every field, including TimeStamp, so the copy keeps the source's time rather than
        /// its own creation time.
        /// </summary>
        public void CopyFrom(ExtendedDisplayMessage source)
        {
            Type = source.Type;
            Options = source.Options;
            Text = source.Text;
            Val = source.Val;
            TimeStamp = source.TimeStamp;
        }

        public bool IsTitleMsg => Type == DisplayMessageType.Title;
        public bool IsErrorMsg => Type == DisplayMessageType.Error;
        /// <summary>
        /// True when the Debug or Sub bit is set in Options, whatever other flags are combined with
        /// it.
        /// </summary>
        public bool IsDebugMsg => ((Options & DisplayMessageOptions.Debug) > 0);
        public bool IsSubMsg => ((Options & DisplayMessageOptions.Sub) > 0);

        /// <summary>
        /// The time part follows the current culture's long time pattern, with the separator
        /// character placed between the time and the text.
        /// </summary>
        public string TimeAndText(char separator)
        {
            return TimeStamp.ToLongTimeString() + separator + Text;
        }

    }
}
