using System;
using System.IO;
using System.Threading;
using Xunit;

namespace SmsServerClient.Tests
{
    public class SmsJobTests
    {
        [Fact]
        public void SendsAnSmsAndReportsItsDelivery()
        {
            using (RunningProgram program = new RunningProgram())
            {
                using (Server server = program.Connect())
                {
                    // The non-ASCII "é" checks that the body reaches sent.txt unchanged.
                    SmsClass sms = Server.Sms("+306912345", "Hello, café");
                    server.Send(sms.ToString());
                    DeliveryReportClass report = new DeliveryReportClass(server.Receive());
                    Assert.Equal(sms.MessageID, report.MessageID);
                    Assert.Equal(DeliveryStatusEnum.Sent, report.Status);
                    // Each sent SMS is one "number<TAB>body" line in sent.txt.
                    Assert.Equal("+306912345\tHello, café\n", File.ReadAllText(program.PhoneFile("sent.txt")));
                    RunningProgram.WaitFor(() => program.Stats == "Sent:1 Recd:0 Fail:0");

                    // An empty number must be reported Failed, add nothing to sent.txt and raise
                    // only the Fail count.
                    SmsClass noNumber = Server.Sms("", "to nobody");
                    server.Send(noNumber.ToString());
                    report = new DeliveryReportClass(server.Receive());
                    Assert.Equal(noNumber.MessageID, report.MessageID);
                    Assert.Equal(DeliveryStatusEnum.Failed, report.Status);
                    Assert.Equal("+306912345\tHello, café\n", File.ReadAllText(program.PhoneFile("sent.txt")));
                    RunningProgram.WaitFor(() => program.Stats == "Sent:1 Recd:0 Fail:1");
                }
            }
        }

        [Fact]
        public void ReadsTheInboxLaterThanTheGivenTime()
        {
            // "since" is one hour back, while inbox lines carry Unix seconds: the line at now -
            // 7200 is older and must be skipped, and the lines at now - 60 and now come back in
            // file order.
            DateTime since = DateTime.UtcNow.AddHours(-1);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            using (RunningProgram program = new RunningProgram())
            {
                File.WriteAllText(program.PhoneFile("inbox.txt"), (now - 7200) + "\t+301111\tOld\n" + (now - 60) + "\tBANK\tNews\n" + now + "\t+302222\tNew\n");
                using (Server server = program.Connect())
                {
                    // The time is sent as DateTime ticks in decimal text.
                    server.Send(Server.Command(CommandTypeEnum.GetInboxMessage, "", since.Ticks.ToString()));
                    SmsClass bank = new SmsClass(server.Receive());
                    SmsClass last = new SmsClass(server.Receive());
                    Assert.Equal(new[] { "BANK", "News", "+302222", "New" }, new[] { bank.Number, bank.Body, last.Number, last.Body });
                    // Unix seconds from the inbox become the SMS time counted from 1970.
                    Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(now), last.Time);
                    RunningProgram.WaitFor(() => program.Info.Contains("Finished reading Inbox") && program.Stats == "Sent:0 Recd:2 Fail:0");

                    // With BlockNonNumberic, "BANK" is not returned and Recd rises by one only;
                    // with DeleteInbox, the blocked and the returned line both leave the file, and
                    // only the line older than "since" stays.
                    Settings.BlockNonNumberic = "true";
                    Settings.DeleteInbox = "true";
                    try
                    {
                        server.Send(Server.Command(CommandTypeEnum.GetInboxMessage, "", since.Ticks.ToString()));
                        Assert.Equal("+302222", new SmsClass(server.Receive()).Number);
                        RunningProgram.WaitFor(() => program.Stats == "Sent:0 Recd:3 Fail:0");
                    }
                    finally
                    {
                        Settings.BlockNonNumberic = "false";
                        Settings.DeleteInbox = "false";
                    }
                    Assert.Equal((now - 7200) + "\t+301111\tOld\n", File.ReadAllText(program.PhoneFile("inbox.txt")));

                    // A time that is not ticks makes the command fail; the next SMS must still be
                    // handled on the same connection.
                    server.Send(Server.Command(CommandTypeEnum.GetInboxMessage, "", "yesterday"));
                    RunningProgram.WaitFor(() => program.Info.Contains("GetInboxMessage Failed:"));
                    server.Send(Server.Sms("+3069", "still here").ToString());
                    Assert.Equal(DeliveryStatusEnum.Sent, new DeliveryReportClass(server.Receive()).Status);
                }
            }
        }

        [Fact]
        public void ForwardsArrivingSmsWhileCapturing()
        {
            using (RunningProgram program = new RunningProgram())
            {
                string incoming = program.PhoneFile("incoming.txt");
                using (Server server = program.Connect())
                {
                    // While capturing, a line written to incoming.txt is forwarded to the server,
                    // the file is emptied and Recd rises.
                    server.Send(Server.Command(CommandTypeEnum.StartFilter, "", ""));
                    RunningProgram.WaitFor(() => program.Info.Contains("Capture Started:True"));
                    File.WriteAllText(incoming, "+306977\tCaught\n");
                    SmsClass caught = new SmsClass(server.Receive());
                    Assert.Equal(new[] { "+306977", "Caught" }, new[] { caught.Number, caught.Body });
                    Assert.Equal("", File.ReadAllText(incoming));
                    RunningProgram.WaitFor(() => program.Stats == "Sent:0 Recd:1 Fail:0");

                    server.Send(Server.Command(CommandTypeEnum.StopFilter, "", ""));
                    RunningProgram.WaitFor(() => program.Info.Contains("Capture Stopped:True"));
                    File.WriteAllText(incoming, "+306978\tLater\n");
                    // After StopFilter the file must stay untouched; the pause gives the program
                    // time to act if it still captured.
                    Thread.Sleep(500);
                    Assert.Equal("+306978\tLater\n", File.ReadAllText(incoming));
                }
            }
        }
    }
}
