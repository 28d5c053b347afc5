/*
 * Sends one text SMS through the native sms.dll: SendSms builds a destination address buffer, a
 * 12-byte provider data block and a UTF-16 body, then opens a send handle, sends and closes it.
 * Each call opens and closes its own handle, so no state is kept between calls. The result is 0 on
 * success, -1 if opening fails, -2 if sending fails and -3 if closing fails.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SmsServerClient
{

    public class SmsSender
    {
        private const string SMS_MSGTYPE_TEXT = "Microsoft Text SMS Protocol";
        private const Int32 SMS_MODE_SEND = 0x02;
        private const Int32 SMSDE_GSM = 0x01;
        private const Int32 SMSAT_UNKNOWN = 0x00;
        private const Int32 SMSAT_INTERNATIONAL = 0x01;
        private const Int32 PS_MESSAGE_OPTION_NONE = 0x00;
        private const Int32 PS_MESSAGE_CLASS0 = 0x00;
        private const Int32 PS_MESSAGE_CLASS1 = 0x01;
        private const Int32 PSRO_NONE = 0x00;
        private const Int32 SMS_OPTION_DELIVERY_NONE = 0x00;
        private const Int32 SMS_MAX_ADDRESS_LENGTH = 128;

        /// <summary>
        /// Returns zero on success and writes the opened handle through the ref argument; the last
        /// argument is passed as 0 here, so no message-available event is given.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern int SmsOpen(String ptsMessageProtocol, Int32 dwMessageModes, ref IntPtr psmshHandle, Int32 phMessageAvailableEvent);

        /// <summary>
        /// Pointer arguments that this code only ever sends as null are declared as Int32 so the
        /// call can pass 0.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern int SmsSendMessage(IntPtr smshHandle, Int32 psmsaSMSCAddress,
                                                 Byte[] psmsaDestinationAddress, Int32 pstValidityPeriod,
                                                 Byte[] pbData, Int32 dwDataSize,
                                                 Byte[] pbProviderSpecificData, Int32 dwProviderSpecificDataSize,
                                                 Int32 smsdeDataEncoding, Int32 dwOptions, Int32 psmsmidMessageID);

        [DllImport("sms.dll")]
        private static extern int SmsClose (IntPtr smshHandle);

        public static int SendSms(string Number, string Message)
        {
            int retVal = 0;
            IntPtr pmshHandle = new IntPtr(0);
            // The address buffer is a 4-byte address type, SMSAT_UNKNOWN, followed
            // by the number as UTF-16 and zeros up to the native structure's SMS_MAX_ADDRESS_LENGTH
            // characters, so the number always ends with a NUL. For example, "12" gives 4 + 256 bytes.
            Byte[] addressType = BitConverter.GetBytes(SMSAT_UNKNOWN);

            Byte[] destinationNumber = System.Text.Encoding.Unicode.GetBytes(Number);
            // Math.Max keeps room for the terminating NUL even when the number is longer than the
            // fixed size: a 130-character number needs 262 bytes, more than 256, so the buffer
            // becomes 4 + 262.
            Byte[] smsaDestinationAddress = new Byte[addressType.Length + Math.Max(SMS_MAX_ADDRESS_LENGTH * 2, destinationNumber.Length + 2)];
            Array.Copy(addressType, 0, smsaDestinationAddress, 0, addressType.Length);
            Array.Copy(destinationNumber, 0, smsaDestinationAddress, addressType.Length, destinationNumber.Length);

            // The provider data is the message options, message class and replace option, three
            // 4-byte ints giving 12 bytes. Their order must not change.
            Byte[] messageOptions = BitConverter.GetBytes(PS_MESSAGE_OPTION_NONE);
            Byte[] messageClass = BitConverter.GetBytes(PS_MESSAGE_CLASS1);
            Byte[] replaceOption = BitConverter.GetBytes(PSRO_NONE);
            Byte[] providerSpecificData = new Byte[messageOptions.Length + messageClass.Length + replaceOption.Length];
            Array.Copy(messageOptions, 0, providerSpecificData, 0, messageOptions.Length);
            Array.Copy(messageClass, 0, providerSpecificData, messageOptions.Length, messageClass.Length);
            Array.Copy(replaceOption, 0, providerSpecificData, messageOptions.Length + messageClass.Length, replaceOption.Length);

            // The body is UTF-16 with no terminator and its size is given in bytes, so "Hi" sends
            // 4 bytes.
            Byte[] data = System.Text.Encoding.Unicode.GetBytes(Message);

            int lret = SmsOpen(SMS_MSGTYPE_TEXT, SMS_MODE_SEND, ref pmshHandle, 0);
            // On open failure the handle is not closed later, since nothing was opened.
            if (lret != 0)
            {
                retVal = -1;
            }
            if(retVal == 0)
            {
                // The SMSC address, validity period and message ID are passed as null or zero
                // values.
                int sendResult = SmsSendMessage(pmshHandle, 0, smsaDestinationAddress, 0, data, data.Length, providerSpecificData, providerSpecificData.Length, SMSDE_GSM, SMS_OPTION_DELIVERY_NONE, 0);
                if (sendResult != 0)
                {
                    retVal = -2;
                }
            }
            // Closing also runs after a failed send; a close failure then replaces -2 with -3.
            if(retVal == 0 || retVal == -2)
            {
                if (SmsClose(pmshHandle) != 0)
                {
                    retVal = -3;
                }
            }
            pmshHandle = IntPtr.Zero;
            return retVal;
        }
    }
}
