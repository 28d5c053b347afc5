using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace SmsServerClient.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void AcceptsTheServerOnItsPort()
        {
            using (RunningProgram program = new RunningProgram())
            using (program.Connect())
            {
                Assert.Equal("Sent:0 Recd:0 Fail:0", program.Stats);
            }
        }

        [Fact]
        public void MovesToAnotherPortWhenItsPortIsTaken()
        {
            // Read before the program starts, because the program rewrites Settings.TcpPort when
            // it moves.
            short taken = Settings.TcpPort;
            TcpListener other = new TcpListener(IPAddress.Any, taken);
            try
            {
                other.Start();
            }
            catch (SocketException)
            {
                // An earlier program of this test run holds it already.
            }
            using (RunningProgram program = new RunningProgram())
            {
                Assert.NotEqual(taken, Settings.TcpPort);
                // InRange is inclusive, so the new port must lie from 10000 to 31999.
                Assert.InRange(Settings.TcpPort, 10000, 31999);
                // The moved port must be saved both in the settings file and, as a string, under
                // Software\ELVILIA in the machine registry.
                Assert.Contains("key=\"TcpPort\" value=\"" + Settings.TcpPort + "\"", File.ReadAllText(RunningProgram.SettingsFile));
                Assert.Equal(Settings.TcpPort.ToString(), Registry.LocalMachine.OpenSubKey(@"Software\ELVILIA").GetValue("TcpPort"));
                using (program.Connect())
                {
                }
            }
            other.Stop();
        }

        [Fact]
        public void UndockingDropsTheConnectionAndDockingListensAgain()
        {
            using (RunningProgram program = new RunningProgram())
            {
                using (Server server = program.Connect())
                {
                    // An empty "undocked" file in the phone folder stands for removing the cradle;
                    // the open connection must drop, so Receive returns null.
                    File.WriteAllText(program.PhoneFile("undocked"), "");
                    RunningProgram.WaitFor(() => program.Status == "Cradle Removed");
                    Assert.Null(server.Receive());
                }
                // Removing the file docks again, and the program must listen on the same port as
                // before.
                File.Delete(program.PhoneFile("undocked"));
                RunningProgram.WaitFor(() => program.Status == "Listening port:" + Settings.TcpPort);
                using (program.Connect())
                {
                }
            }
        }
    }
}
