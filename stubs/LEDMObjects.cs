// Stand-in for the toolkit's Com.HP.HPXML.DD.LEDMObjects: reads an LEDM tree from a device
// and fills in the object of that tree.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.IPG.InstanceFinderLib;

namespace Com.HP.HPXML.DD.LEDMObjects
{
    public class LedmXmlObjectManager
    {
        private readonly ClientDevice _device;
        private readonly IHPLaserJetService _service;
        private readonly bool _isConnected;

        public LedmXmlObjectManager(ClientDevice device, Guid devGuid, IHPLaserJetService service, bool isConnected)
        {
            _device = device;
            _service = service;
            _isConnected = isConnected;
        }

        /// <summary>
        /// Reads the tree of an hpLedm[tree] type from the device and returns that type filled in.
        /// </summary>
        public object GetTreeObject(Type treeType)
        {
            if (!_isConnected)
            {
                throw new InvalidOperationException(_device.FriendlyName + " is not connected");
            }
            string treeName = treeType.Name.Substring("hpLedm".Length);
            XElement root = XDocument.Parse(_service.GetLedmTree(_device, treeName)).Root;
            if (root.Name.LocalName != treeName)
            {
                throw new InvalidDataException("Expected the " + treeName + " tree, read " + root.Name.LocalName);
            }
            return Activator.CreateInstance(treeType, root);
        }
    }

    /// <summary>
    /// The ProductConfigDyn tree: product number (SKU) and model from its ProductInformation.
    /// </summary>
    public class hpLedmProductConfigDyn
    {
        private static readonly XNamespace Dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";

        public hpLedmProductConfigDyn(XElement tree)
        {
            XElement information = tree.Elements().FirstOrDefault(e => e.Name.LocalName == "ProductInformation");
            ProductNumber = ReadValue(information, "ProductNumber");
            MakeAndModel = ReadValue(information, "MakeAndModel");
        }

        public string ProductNumber { get; private set; }

        public string MakeAndModel { get; private set; }

        private static string ReadValue(XElement information, string name)
        {
            XElement element = (information == null) ? null : information.Element(Dd + name);
            return (element == null) ? "" : element.Value;
        }
    }
}
