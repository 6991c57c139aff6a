// Stand-in for the toolkit's Com.HP.App.HPToolkit and Com.HP.App.HPToolkit.HPDevice
// namespaces: the program's folder, and a printer installed on this computer.
using System;

namespace Com.HP.App.HPToolkit
{
    /// <summary>
    /// Keeps the program's folder, where the other stand-ins find their files.
    /// </summary>
    public class Preferences
    {
        public Preferences(string folder)
        {
            Folder = folder;
        }

        public static string Folder { get; private set; }
    }
}

namespace Com.HP.App.HPToolkit.HPDevice
{
    /// <summary>
    /// A printer installed on this computer. Address is the root URI of its LEDM web service,
    /// empty when the printer is not connected.
    /// </summary>
    public class ClientDevice
    {
        public string FriendlyName { get; set; }

        public string Address { get; set; }

        public Guid DevGuid { get; } = Guid.NewGuid();

        public bool IsConnected
        {
            get
            {
                return !string.IsNullOrEmpty(Address);
            }
        }
    }
}
