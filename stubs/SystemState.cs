// Stand-in for the phone SDK's Microsoft.WindowsMobile.Status: only the members SmsServerClient calls.
// The phone is in its cradle while no file named "undocked" exists in the working folder.
using System.IO;
using System.Threading;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        CradlePresent
    }

    public class ChangeEventArgs : System.EventArgs
    {
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class SystemState
    {
        private readonly Timer m_timer;
        private readonly string m_undockedPath;
        private bool m_lastValue;

        public event ChangeEventHandler Changed;

        public SystemState(SystemProperty property)
        {
            // Watches the working folder that the phone had when this object was made.
            m_undockedPath = Path.GetFullPath("undocked");
            m_lastValue = CradlePresent;
            // Checks about once a second and raises Changed when the value flips.
            m_timer = new Timer(Check, null, 1000, 1000);
        }

        public static bool CradlePresent
        {
            get { return !File.Exists("undocked"); }
        }

        private void Check(object state)
        {
            bool value = !File.Exists(m_undockedPath);
            if (value != m_lastValue)
            {
                m_lastValue = value;
                ChangeEventHandler handler = Changed;
                if (handler != null)
                {
                    handler(this, new ChangeEventArgs());
                }
            }
        }
    }
}
