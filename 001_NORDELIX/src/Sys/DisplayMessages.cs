using System;

namespace NORDELIX.Sys
{
    /// <summary>
    /// Hands state, error, extended, progress and activity messages to whoever listens (usually a
    /// page); a message without a listener is dropped.
    /// </summary>
    public class DisplayMessages
    {
        public Action<string> OnStateMsg;
        public Action<string> OnErrorMsg;
        public Action<ExtendedDisplayMessage> OnExtMsg;
        public Action<double, DateTime> OnProgress;
        public Action<int> OnActivity;

        private Action<string> savedStateMsg;
        private Action<string> savedErrorMsg;
        private Action<ExtendedDisplayMessage> savedExtMsg;
        private Action<double, DateTime> savedProgress;
        private Action<int> savedActivity;

        public void WriteStateMsg(string text)
        {
            OnStateMsg?.Invoke(text);
        }

        public void WriteErrorMsg(string text)
        {
            OnErrorMsg?.Invoke(text);
        }

        /// <summary>
        /// Sends text as a debug message, as an error when error is set.
        /// </summary>
        public void WriteExtDebugMsg(string text, bool error = false)
        {
            OnExtMsg?.Invoke(new ExtendedDisplayMessage(text, error ? DisplayMessageType.Error : DisplayMessageType.State, DisplayMessageOptions.Debug));
        }

        public void WriteProgress(double progress, DateTime time)
        {
            OnProgress?.Invoke(progress, time);
        }

        public void WriteActivity(int id)
        {
            OnActivity?.Invoke(id);
        }

        /// <summary>
        /// Saves all handlers, so they can be replaced for a while and put back by Restore.
        /// </summary>
        public void Backup()
        {
            savedStateMsg = OnStateMsg;
            savedErrorMsg = OnErrorMsg;
            savedExtMsg = OnExtMsg;
            savedProgress = OnProgress;
            savedActivity = OnActivity;
        }

        public void Restore()
        {
            OnStateMsg = savedStateMsg;
            OnErrorMsg = savedErrorMsg;
            OnExtMsg = savedExtMsg;
            OnProgress = savedProgress;
            OnActivity = savedActivity;
        }
    }
}
