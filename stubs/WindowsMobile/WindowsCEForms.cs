// Stand-in for the phone's Microsoft.WindowsCE.Forms: the members the client uses.
using System;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>The soft input panel; a desktop has a keyboard, so there is nothing to show.</summary>
    public class InputPanel
    {
        public InputPanel() { }
    }

    /// <summary>A window message as a message filter sees it.</summary>
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
    }

    public class ResponseSubmittedEventArgs : EventArgs
    {
        public ResponseSubmittedEventArgs(string response)
        {
            Response = response;
        }

        public string Response { get; private set; }
    }

    public delegate void ResponseSubmittedEventHandler(object sender, ResponseSubmittedEventArgs e);
}
