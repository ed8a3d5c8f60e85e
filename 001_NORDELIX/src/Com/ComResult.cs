/*
 * Holds the outcome of a communication step. CommResult carries a success flag and text, reset to
 * false and an empty string. CommResultEventArgs passes these to event handlers together with the
 * device, copying them at construction so later changes to a CommResult do not reach it.
 */
using System;

namespace NORDELIX.Com
{
    public class CommResult
    {
        public bool Success;
        public string Text;

        public CommResult()
        {
            Reset();
        }

        public void Reset()
        {
            Success = false;
            Text = "";
        }
    }

    public class CommResultEventArgs : EventArgs
    {
        public bool Success;
        public string Text;
        public CommDevice Device;

        public CommResultEventArgs(CommDevice device)
        {
            Success = false;
            Text = "";
            Device = device;
        }

        public CommResultEventArgs(CommDevice device, CommResult result)
        {
            Success = result.Success;
            Text = result.Text;
            Device = device;
        }
    }
}
