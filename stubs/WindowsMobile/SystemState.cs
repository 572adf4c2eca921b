// Stand-in for the phone's Microsoft.WindowsMobile.Status.SystemState: the two properties the
// client reads, taken from environment variables on each read.
using System;

namespace Microsoft.WindowsMobile.Status
{
    public class SystemState
    {
        /// <summary>PHONE_ACTIVE_CALL_COUNT, 0 when unset.</summary>
        public static int PhoneActiveCallCount
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("PHONE_ACTIVE_CALL_COUNT");
                return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
        }

        /// <summary>PHONE_PROFILE, empty when unset: no phone service.</summary>
        public static string PhoneProfile
        {
            get { return Environment.GetEnvironmentVariable("PHONE_PROFILE") ?? string.Empty; }
        }
    }
}
