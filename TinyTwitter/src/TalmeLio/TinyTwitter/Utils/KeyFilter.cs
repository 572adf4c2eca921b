/*
 * Filters window messages before they reach the form and turns a few key codes into events. For
 * message 257, Escape raises MessageCaught, and Left and Right raise Navigate with false and true.
 * For message 786 with parameter 2, the message is swallowed and nothing is raised.
 */
using System;

using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Keys = System.Windows.Forms.Keys;

namespace TalmeLio.TinyTwitter.Utils
{
    public class KeyFilter : IMessageFilter
    {
        public delegate void TapEvent();
        public event TapEvent TapCaught;

        public delegate void MessageEvent();
        public event MessageEvent MessageCaught;

        public delegate void NavigateEvent(bool next);
        public event NavigateEvent Navigate;

        /// <summary>
        /// Returning true consumes the message so the form never receives it. Each handled case
        /// returns true even when no handler is attached, so those keys are swallowed whether or
        /// not anyone subscribes.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == 786)
            {
                // WParam carries the code that the switch compares.
                int keyPress = m.WParam.ToInt32();

                switch (keyPress)
                {
                    // Tap event: Middle button, selects on hyperlinks work
                    case 2:
                        return true;
                }
            }
            else if (m.Msg == 257)
            {
                // WParam holds the key code, which is matched against the Keys values below.
                int keyPress = m.WParam.ToInt32();

                switch (keyPress)
                {
                    case (int)Keys.Escape:
                        {
                            if (MessageCaught != null)
                            {
                                MessageCaught();
                            }

                            return true;
                        }

                    case (int)Keys.Left:
                        {
                            if (Navigate != null)
                            {
                                Navigate(false);
                            }

                            return true;
                        }

                    case (int)Keys.Right:
                        {
                            if (Navigate != null)
                            {
                                Navigate(true);
                            }

                            return true;
                        }

                }

            }

            // Any other message, or any other code for messages 786 and 257, ends up here and is
            // delivered normally.
            return false;

        }
    }
}
