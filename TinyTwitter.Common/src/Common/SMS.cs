/*
 * Sends one text message through the Windows Mobile SMS API in sms.dll by platform invoke.
 * SendMessage opens a send-mode handle for the text SMS protocol and builds the destination
 * address structure by hand in a byte buffer. It then passes the message as UTF-16 bytes together
 * with a zeroed provider-specific block. The handle is closed in a finally block. Each call opens
 * and closes its own handle, so nothing is shared between calls, and a non-zero HRESULT from
 * either native call becomes an Exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TinyTwitter.Common
{
    public class SMS
    {
        #region SMS Constants

        /// <summary>
        /// Protocol name given to SmsOpen to select plain text messages.
        /// </summary>
        private static String SMS_MSGTYPE_TEXT = "Microsoft Text SMS Protocol";
        private static long SMS_MODE_SEND = 2;
        private static long SMS_OPTION_DELIVERY_NONE = 0;
        private static long SMS_OPTION_DELIVERY_NO_RETRY = 1;
        private static long PS_MESSAGE_OPTION_NONE = 0;

        #endregion

        #region SMS Enumerations

        private enum PROVIDER_SPECIFIC_MESSAGE_CLASS
        {
            PS_MESSAGE_CLASS0               = 0,    // Immediate display
            PS_MESSAGE_CLASS1               = 1,    // Mobile-specific SMS
            PS_MESSAGE_CLASS2               = 2,    // SIM/USIM SMS
            PS_MESSAGE_CLASS3               = 3     // Default - the application decides
        };

        private enum PROVIDER_SPECIFIC_REPLACE_OPTION
        {
            PSRO_NONE                       = 0,    // Normal message - no replacement
            PSRO_REPLACE_TYPE1              = 1,    // If replace option is between 1 and 7
            PSRO_REPLACE_TYPE2              = 2,    // message's type is set to
            PSRO_REPLACE_TYPE3              = 3,    // Telematic_Replace_Short_Message
            PSRO_REPLACE_TYPE4              = 4,    // _Type1 thorough 
            PSRO_REPLACE_TYPE5              = 5,    // Telermatic_Replace_Short_Message
            PSRO_REPLACE_TYPE6              = 6,    // _Type7.
            PSRO_REPLACE_TYPE7              = 7,
            PSRO_RETURN_CALL                = 8,
            PSRO_DEPERSONALIZATION          = 9
        }

        private enum SMS_DATA_ENCODING
        {
            SMSDE_OPTIMAL                   = 0,    // Let the machine choose encoding
            SMSDE_GSM                       = 1,    // GSM 7-bit alphabet encoding
            SMSDE_UCS2                      = 2,    // UCS2 encoding - UTF-16LE, little endian
        }

        #endregion

        #region SMS Structures

        /// <summary>
        /// Managed form of the provider-specific block. SendMessage does not fill it, but passes a
        /// 12-byte zero array instead, which matches three 4-byte fields on a 32-bit device. Zeroes
        /// there line up with PS_MESSAGE_CLASS0 and PSRO_NONE in the enums above.
        /// </summary>
        private struct TEXT_PROVIDER_SPECIFIC_DATA 
        {
            public IntPtr dwMessageOptions;
            public PROVIDER_SPECIFIC_MESSAGE_CLASS psMessageClass;
            public PROVIDER_SPECIFIC_REPLACE_OPTION psReplaceOption;
        }

        #endregion

        #region PInvokes from SMS API

        /// <summary>
        /// Every import returns an HRESULT carried in an IntPtr, where zero means success.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern IntPtr SmsOpen(string ptsMessageProtocol, IntPtr dwMessageModes, ref IntPtr psmshHandle, IntPtr phMessageAvailableEvent);

        /// <summary>
        /// Addresses and the validity period are raw pointers; IntPtr.Zero is passed for the
        /// service-centre address, the validity period and the message id.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern IntPtr SmsSendMessage(IntPtr smshHandle, IntPtr psmsaSMSCAddress, IntPtr psmsaDestinationAddress, IntPtr pstValidityPeriod, Byte[] pbData, IntPtr dwDataSize, Byte[] pbProviderSpecificData, IntPtr dwProviderSpecificDataSize, SMS_DATA_ENCODING smsdeDataEncoding, IntPtr dwOptions, IntPtr psmsmidMessageID);

        [DllImport("sms.dll")]
        private static extern IntPtr SmsClose(IntPtr smshHandle);

        #endregion

        #region SMS Methods

        /// <summary>
        /// Marked unsafe for the pinned pointer arithmetic, so the assembly must be built with
        /// unsafe code allowed.
        /// </summary>
        public static unsafe void SendMessage(string sPhoneNumber, string sMessage)
        {
            // Stays zero if SmsOpen fails, so the finally block skips SmsClose.
            IntPtr hSMS = IntPtr.Zero;

            try
            {
                // Open connection to SMS API
                IntPtr hResult = SmsOpen(SMS_MSGTYPE_TEXT, (IntPtr)SMS_MODE_SEND, ref hSMS, IntPtr.Zero);

                // If HRESULT is not S_OK, throw an exception
                if (hResult != IntPtr.Zero) throw new Exception("Could not open SMS.");

                // Convert phone number into unmanaged byte array
                byte[] buffer = new byte[516];
                // Pinning keeps the buffer from moving while its address is used by
                // SmsSendMessage. The layout is a 4-byte address type followed by the number in
                // UTF-16.
                fixed (byte* pDestinationAddress = buffer)
                {
                    // A separate cursor, so pDestinationAddress still points at the start of the
                    // structure when it is passed to the API.
                    byte* pData = pDestinationAddress;

                    // Zero for SMS message
                    Marshal.WriteInt32((System.IntPtr)pData, 0);
                    // Skips past the 4-byte address type just written as zero.
                    pData += sizeof(Int32);
                    
                    // Copy in destination phone number
                    foreach (byte b in System.Text.UnicodeEncoding.Unicode.GetBytes(sPhoneNumber))
                    {
                        // Copies the number two bytes per character. For "12345" that is 10 bytes
                        // at offsets 4 to 13, and offset 14 onward stays zero, ending the string.
                        Marshal.WriteByte((System.IntPtr)pData, b);
                        pData += 1;
                    }

                    // Zero-filled by allocation; its length is passed as the provider data size.
                    byte[] providerData = new byte[12];

                    // Convert message to unmanaged string and send
                    byte[] cMessage = System.Text.UnicodeEncoding.Unicode.GetBytes(sMessage);
                    // The length is in bytes, not characters: "hi" gives 4.
                    int nMessageLength = cMessage.Length;

                    // SMSDE_OPTIMAL leaves the choice of encoding to the API, and no delivery
                    // notification is requested.
                    hResult = SmsSendMessage(hSMS, IntPtr.Zero, (System.IntPtr)pDestinationAddress, IntPtr.Zero, cMessage, (System.IntPtr)nMessageLength, providerData, (System.IntPtr)providerData.Length, SMS_DATA_ENCODING.SMSDE_OPTIMAL, (System.IntPtr)SMS_OPTION_DELIVERY_NONE,System.IntPtr.Zero);

                    // If HRESULT is not S_OK, throw an exception
                    if (hResult != IntPtr.Zero) throw new Exception("SMS send failed.");
                }
            }
            finally
            {
                // Close connection
                if (hSMS != IntPtr.Zero)
                {
                    // Runs whether sending succeeded or threw, so the handle is closed on every
                    // path after a successful open.
                    SmsClose(hSMS);
                }
            }
        }
        #endregion
    }
}
