// Stand-in for OpenNETCF's message filters (ApplicationEx) and SoundPlayer, as the client uses
// them.
using System;
using System.Collections.Generic;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace OpenNETCF.Windows.Forms
{
    public interface IMessageFilter
    {
        bool PreFilterMessage(ref Message m);
    }

    public class ApplicationEx
    {
        private static readonly Dictionary<IMessageFilter, Adapter> filters = new Dictionary<IMessageFilter, Adapter>();

        /// <summary>Hands each Windows Forms message to the filter; it is dropped when the filter returns true.</summary>
        public static void AddMessageFilter(IMessageFilter filter)
        {
            Adapter adapter = new Adapter(filter);
            filters[filter] = adapter;
            System.Windows.Forms.Application.AddMessageFilter(adapter);
        }

        public static void RemoveMessageFilter(IMessageFilter filter)
        {
            Adapter adapter;
            if (filters.TryGetValue(filter, out adapter))
            {
                filters.Remove(filter);
                System.Windows.Forms.Application.RemoveMessageFilter(adapter);
            }
        }

        private class Adapter : System.Windows.Forms.IMessageFilter
        {
            private readonly IMessageFilter filter;

            public Adapter(IMessageFilter filter)
            {
                this.filter = filter;
            }

            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
                Message message = new Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam };
                return filter.PreFilterMessage(ref message);
            }
        }
    }
}

namespace OpenNETCF.Media
{
    /// <summary>The speaker's stand-in prints the sound it would play.</summary>
    public class SoundPlayer
    {
        public string SoundLocation { get; set; }

        public void Play()
        {
            Console.WriteLine("SoundPlayer: " + SoundLocation);
        }
    }
}
