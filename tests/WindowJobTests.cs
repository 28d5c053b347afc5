using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SmsServerClient.Tests
{
    public class WindowJobTests
    {
        [Fact]
        public void SetValueSavesTheNamedSettingAtOnce()
        {
            // SetValue writes the settings file, so its text is kept and restored at the end.
            string before = File.ReadAllText(RunningProgram.SettingsFile);
            string[] names = { "DeleteInbox", "AdminNumber", "InformClient", "InformAdmin", "BlockNonNumberic" };
            using (RunningProgram program = new RunningProgram())
            using (Server server = program.Connect())
            {
                try
                {
                    foreach (string name in names)
                    {
                        server.Send(Server.Command(CommandTypeEnum.SetValue, name, "set-" + name));
                        RunningProgram.WaitFor(() => File.ReadAllText(RunningProgram.SettingsFile).Contains("key=\"" + name + "\" value=\"set-" + name + "\""));
                    }
                    string saved = File.ReadAllText(RunningProgram.SettingsFile);
                    // An unknown name must leave the file unchanged; the AdminNumber change sent
                    // after it serves as the point to wait for.
                    server.Send(Server.Command(CommandTypeEnum.SetValue, "Colour", "red"));
                    server.Send(Server.Command(CommandTypeEnum.SetValue, "AdminNumber", "\"A&B\" <last>"));
                    RunningProgram.WaitFor(() => File.ReadAllText(RunningProgram.SettingsFile).Contains("last"));
                    // Only AdminNumber may differ, with its value XML-escaped.
                    Assert.Equal(saved.Replace("set-AdminNumber", "&quot;A&amp;B&quot; &lt;last&gt;"), File.ReadAllText(RunningProgram.SettingsFile));
                }
                finally
                {
                    // Settings are static and are reset so later tests start from "false" and an
                    // empty admin number.
                    Settings.DeleteInbox = Settings.InformClient = Settings.InformAdmin = Settings.BlockNonNumberic = "false";
                    Settings.AdminNumber = "";
                    File.WriteAllText(RunningProgram.SettingsFile, before);
                }
            }
        }

        [Fact]
        public void CloseApplicationEndsTheProgram()
        {
            using (RunningProgram program = new RunningProgram())
            using (Server server = program.Connect())
            {
                server.Send(Server.Command(CommandTypeEnum.CloseApplication, "", ""));
                // Receive returns null once the program has closed the connection.
                Assert.Null(server.Receive());
                Assert.True(program.Ended);
                Assert.Contains("Closing Application", program.Info);
            }
        }

        [Fact]
        public void ExitMenuEndsTheProgram()
        {
            using (RunningProgram program = new RunningProgram())
            using (Server server = program.Connect())
            {
                // Form.Invoke runs the click on the window's own thread, as Windows Forms
                // requires; the first menu item ends the program.
                program.Form.Invoke(new Action(program.Form.Menu.MenuItems[0].PerformClick));
                Assert.Null(server.Receive());
                Assert.True(program.Ended);
            }
        }

        [Fact]
        public void ServerGoneStopsCaptureInformsTheAdminAndListensAgain()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // With InformAdmin and an admin number, losing the server sends the admin "Info:
                // The Sms Server is down".
                Settings.InformAdmin = "true";
                Settings.AdminNumber = "+30999";
                try
                {
                    using (Server server = program.Connect())
                    {
                        server.Send(Server.Command(CommandTypeEnum.StartFilter, "", ""));
                        RunningProgram.WaitFor(() => program.Info.Contains("Capture Started:True"));
                    }
                    RunningProgram.WaitFor(() => program.Status == "Listening port:" + Settings.TcpPort);
                }
                finally
                {
                    Settings.InformAdmin = "false";
                    Settings.AdminNumber = "";
                }
                Assert.Contains("Capture Stopped:True", program.Info);
                Assert.Equal("+30999\tInfo: The Sms Server is down\n", File.ReadAllText(program.PhoneFile("sent.txt")));
                // Capture ended with the lost server, so a new connection without StartFilter must
                // leave incoming.txt as written.
                File.WriteAllText(program.PhoneFile("incoming.txt"), "+306977\tNot caught\n");
                using (program.Connect())
                {
                    Thread.Sleep(500);
                }
                Assert.Equal("+306977\tNot caught\n", File.ReadAllText(program.PhoneFile("incoming.txt")));
            }
        }

        [Fact]
        public void OtherMessagesAreShownAsTheyCame()
        {
            using (RunningProgram program = new RunningProgram())
            using (Server server = program.Connect())
            {
                server.Send("7\x01hello");
                RunningProgram.WaitFor(() => program.Info.Contains("7\u0001hello\u00018"));
            }
        }
    }
}
