/*
 * Defines internal enumerations for delimiters, command kinds, delivery outcomes and message
 * kinds, plus a constant capping message length at 4096.
 */
namespace SmsServerClient
{


    internal enum Delim
    {

        /// <summary>
        /// Starts at 1, so a zero value matches no member.
        /// </summary>
        Field = 1,
        Packet = 2

    }

    internal enum CommandTypeEnum
    {
        StartFilter = 0,
        StopFilter = 1,
        CloseApplication = 2,
        SetValue = 3,
        GetInboxMessage = 4

    }

    internal enum DeliveryStatusEnum
    {
        Sent = 0,
        Failed = 1
    }
    internal enum MessageTypeEnum
    {
        SMS = 0,
        Command = 1,
        DeliveryReport = 2,
        UnKnown = 3

    }

    internal enum Constants
    {
        MaxMessageLength = 4096
    }

}
