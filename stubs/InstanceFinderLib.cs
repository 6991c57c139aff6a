// Stand-in for the toolkit's Com.HP.IPG.InstanceFinderLib: the printers installed on this
// computer, read from ClientDevices.txt, and the service that reads LEDM trees from a printer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.IPG.InstanceFinderLib
{
    public interface IEnumerateClientDeviceList
    {
        IEnumerable<ClientDevice> EnumerateClientDevices();
    }

    public interface IHPLaserJetService
    {
        /// <summary>
        /// Returns the XML of one LEDM tree, such as ProductConfigDyn, read from the device.
        /// </summary>
        string GetLedmTree(ClientDevice device, string treeName);
    }

    /// <summary>
    /// Reads ClientDevices.txt in the Preferences folder: one printer a line, tab-separated
    /// friendly name, driver name and address. A relative address is a folder beside the list.
    /// </summary>
    public class EnumerateClientDeviceList : IEnumerateClientDeviceList
    {
        public IEnumerable<ClientDevice> EnumerateClientDevices()
        {
            string listPath = Path.Combine(Preferences.Folder, "ClientDevices.txt");
            Uri listUri = new Uri(Path.GetFullPath(listPath));
            List<ClientDevice> devices = new List<ClientDevice>();
            foreach (string line in File.ReadAllLines(listPath))
            {
                string[] fields = (line + "\t\t").Split('\t');
                string address = fields[2].Trim();
                devices.Add(new ClientDevice
                {
                    FriendlyName = fields[0],
                    Address = address.Length > 0 ? new Uri(listUri, address).AbsoluteUri : ""
                });
            }
            return devices;
        }
    }

    /// <summary>
    /// Fetches DevMgmt/[tree].xml under the device's address, over http or from a folder.
    /// </summary>
    public class HPLaserJetService : IHPLaserJetService
    {
        public string GetLedmTree(ClientDevice device, string treeName)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(device.Address.TrimEnd('/') + "/DevMgmt/" + treeName + ".xml");
            }
        }
    }

    /// <summary>
    /// Selects the installed printer with the given friendly name or, when none has it and
    /// useFallback is true, the first printer in the list. The driver name is not used here.
    /// </summary>
    public class DeviceList
    {
        public DeviceList(string friendlyName, bool useFallback, string drivername, IEnumerateClientDeviceList ecd)
        {
            HPLJServiceInstance = new HPLaserJetService();
            List<ClientDevice> devices = (ecd ?? new EnumerateClientDeviceList()).EnumerateClientDevices().ToList();
            SelectedDevice = devices.FirstOrDefault(d => d.FriendlyName == friendlyName);
            if ((SelectedDevice == null) && useFallback)
            {
                SelectedDevice = devices.FirstOrDefault();
            }
            if (SelectedDevice == null)
            {
                HPDebug.DebugOutput.WriteLine("DeviceList: no installed printer is named {0}", 1, friendlyName);
            }
        }

        public ClientDevice SelectedDevice { get; private set; }

        public IHPLaserJetService HPLJServiceInstance { get; private set; }
    }
}
