using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace SmsServerClient.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PacketFramingSplitsJoinsAndDropsByLength()
        {
            using (RunningProgram program = new RunningProgram())
            using (Server server = program.Connect())
            {
                // Two packets in one read.
                SmsClass first = Server.Sms("+3061", "framed"), second = Server.Sms("+3062", "framed");
                // Both packets go out in one write so they arrive in one read; each must get its
                // own delivery report, in order.
                server.Write(Server.Packet(first.ToString()).Concat(Server.Packet(second.ToString())).ToArray());
                Assert.Equal(first.MessageID, new DeliveryReportClass(server.Receive()).MessageID);
                Assert.Equal(second.MessageID, new DeliveryReportClass(server.Receive()).MessageID);

                // One packet split over two reads.
                SmsClass split = Server.Sms("+3063", "framed");
                byte[] packet = Server.Packet(split.ToString());
                // Cut after 20 bytes, with a pause before the rest, so the program is likely to
                // see the first part alone and must wait for the remainder.
                server.Write(packet.Take(20).ToArray());
                Thread.Sleep(300);
                server.Write(packet.Skip(20).ToArray());
                Assert.Equal(split.MessageID, new DeliveryReportClass(server.Receive()).MessageID);

                // A packet whose length field does not match is dropped; the next one is read.
                SmsClass wrong = Server.Sms("+3064", "framed"), next = Server.Sms("+3065", "framed");
                string message = wrong.ToString();
                server.Write(System.Text.Encoding.UTF8.GetBytes(message + "\x01" + message.Length + "\x02"));
                server.Send(next.ToString());
                Assert.Equal(next.MessageID, new DeliveryReportClass(server.Receive()).MessageID);

                // A full buffer with no delimiter is dropped; the next packet is read.
                SmsClass afterFull = Server.Sms("+3066", "framed");
                // Exactly MaxMessageLength bytes with no delimiter fill the read buffer.
                server.Write(System.Text.Encoding.UTF8.GetBytes(new string('x', (int)Constants.MaxMessageLength)));
                server.Send(afterFull.ToString());
                Assert.Equal(afterFull.MessageID, new DeliveryReportClass(server.Receive()).MessageID);
            }
        }

        /// <summary>
        /// Only '+' and digits survive; null, blank or digitless input gives an empty string, not
        /// null.
        /// </summary>
        [Theory]
        [InlineData("+12 (34) 5-6", "+123456")]
        [InlineData(null, "")]
        [InlineData("   ", "")]
        [InlineData("+ext", "")]
        public void CleanNumberKeepsPlusAndDigits(string number, string clean)
        {
            Assert.Equal(clean, HelperClass.CleanNumber(number));
        }

        [Fact]
        public void FileTimesSplitIntoUnsignedHalvesAndJoinAsUtc()
        {
            DateTime epoch = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // 0x1FFFFFFFE ticks is 1 * 2^32 + 0xFFFFFFFE, so the high half is 1 and the low half
            // 0xFFFFFFFE, which is above int.MaxValue and must stay unsigned.
            FILETIME ft = HelperClass.DateTime2FileTime(epoch.AddTicks(0x1FFFFFFFEL));
            Assert.Equal(new uint[] { 1, 0xFFFFFFFE }, new[] { ft.dwHighDateTime, ft.dwLowDateTime });
            FILETIME same = new FILETIME();
            // The FromDateTime extension must split the same way as DateTime2FileTime.
            same.FromDateTime(epoch.AddTicks(0x1FFFFFFFEL));
            Assert.Equal(ft, same);

            DateTime back = HelperClass.FileTime2DateTime(ft);
            Assert.Equal(epoch.AddTicks(0x1FFFFFFFEL), back);
            // The joined value must come back marked as UTC, not local time.
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }
    }
}
