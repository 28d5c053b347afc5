using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SmsServerClient.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does, with the stand-in phone's files in a working folder
    /// of its own, and reads its window.
    /// </summary>
    internal sealed class RunningProgram : IDisposable
    {
        public static readonly string SettingsFile = Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "Settings.xml");
        public readonly string Folder;
        public readonly ConnectForm Form;
        private readonly ManualResetEvent m_ended = new ManualResetEvent(false);
        private readonly Control m_status, m_info, m_stats;

        // Mono's Windows Forms posts the quit message of Application.Exit to the thread that made its
        // first window, so the programs of a test run take turns on one thread of their own.
        private static readonly BlockingCollection<Action> s_windowThread = StartWindowThread();

        private static BlockingCollection<Action> StartWindowThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
            return work;
        }

        public RunningProgram()
        {
            Folder = Path.Combine(Path.GetTempPath(), "SmsServerClientTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            ConnectForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            s_windowThread.Add(() =>
            {
                form = new ConnectForm();
                form.Shown += delegate { shown.Set(); };
                Application.Run(form);
                m_ended.Set();
            });
            Assert.True(shown.WaitOne(10000), "the window was not shown");
            Form = form;
            m_status = Form.Controls["ConnectionStatusTextBox"];
            m_info = Form.Controls["InfoTextBox"];
            m_stats = Form.Controls["StatTextBox"];
            WaitFor(() => Status == "Listening port:" + Settings.TcpPort);
        }

        public string Status { get { return Text(m_status); } }
        public string Info { get { return Text(m_info); } }
        public string Stats { get { return Text(m_stats); } }
        public bool Ended { get { return m_ended.WaitOne(10000); } }

        public string PhoneFile(string name)
        {
            return Path.Combine(Folder, name);
        }

        public Server Connect()
        {
            Server server = new Server(Settings.TcpPort);
            WaitFor(() => Status == "Connected via TCP");
            return server;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "waited 10 s in vain");
        }

        private string Text(Control box)
        {
            return !m_ended.WaitOne(0) ? (string)Form.Invoke(new Func<string>(() => box.Text)) : box.Text;
        }

        public void Dispose()
        {
            if (!m_ended.WaitOne(0))
            {
                try
                {
                    // The server's connection is closed first; the window closes once the program listens again.
                    WaitFor(() => Status == "Listening port:" + Settings.TcpPort);
                }
                finally
                {
                    Form.Invoke(new Action(Form.Close));
                }
            }
            Assert.True(m_ended.WaitOne(10000), "the program did not end");
        }
    }

    /// <summary>The desktop SMS server's end of the connection.</summary>
    internal sealed class Server : IDisposable
    {
        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;

        public Server(int port)
        {
            m_client = new TcpClient("127.0.0.1", port);
            m_stream = m_client.GetStream();
            m_stream.ReadTimeout = 10000;
        }

        /// <summary>Frames a message as the program does: byte 1, the length + 1, byte 2.</summary>
        public static byte[] Packet(string message)
        {
            return Encoding.UTF8.GetBytes(message + "\x01" + (message.Length + 1) + "\x02");
        }

        /// <summary>An SMS as the program's own SmsClass writes it.</summary>
        public static SmsClass Sms(string number, string body)
        {
            SmsClass sms = new SmsClass();
            sms.Number = number;
            sms.Body = body;
            return sms;
        }

        /// <summary>A command as the program's own CommandClass writes it.</summary>
        public static string Command(CommandTypeEnum type, string name, string value)
        {
            CommandClass command = new CommandClass();
            command.Type = type;
            command.Name = name;
            command.Value = value;
            return command.ToString();
        }

        public void Send(string message)
        {
            Write(Packet(message));
        }

        public void Write(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        /// <summary>The next packet's fields without its length, or null when the connection ended.</summary>
        public string[] Receive()
        {
            List<byte> packet = new List<byte>();
            int b;
            while ((b = m_stream.ReadByte()) != 2)
            {
                if (b < 0)
                {
                    return null;
                }
                packet.Add((byte)b);
            }
            string[] fields = Encoding.UTF8.GetString(packet.ToArray()).Split('\x01');
            Array.Resize(ref fields, fields.Length - 1);
            return fields;
        }

        public void Dispose()
        {
            m_client.Close();
        }
    }
}
