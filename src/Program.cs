/*
 * Command-line entry point that sets up library file locations from the executable's folder. When
 * a /LaunchSureSupply argument is given, it opens the default browser at a supplies-ordering URL
 * for one printer. Launch pulls the printer's friendly name and driver name from the /prfn and
 * /prod pairs into fields. LaunchSureSupply then uses them through GetDevice to find a
 * ClientDevice, and GetProductConfigDynInfo reads that device's product number and make-and-model
 * into _sku and _model, which fill the placeholders of a URL template kept in _commandline. The
 * property setters and both setEnumerateClientDeviceList overloads store values only once
 * usingMock is true, so substitute device sources and values can be injected before Launch.
 */
using System;

using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.IPG.InstanceFinderLib;
using Com.HP.HPXML.DD.LEDMObjects;
using System.Windows.Forms;
using System.IO;

namespace Com.HP.IPG.LJDxpHelper
{
    /// <summary>
    /// Main program class
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main launch method
        /// </summary>
        /// <param name="args">optional, unnamed args</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Set File location for .exe,.dll, and .pdb files
            // Instantiating from new object Preferences sets the DLL and PDB file locations.
            // The DLLs and PDBs must exist in the directory separate from the EXE.
            Preferences preferences = new Preferences(Path.GetDirectoryName(Application.ExecutablePath));

            LJDxpHelper ljDxpHelper = new LJDxpHelper();
            // Launch does nothing beyond logging unless args holds /LaunchSureSupply; an empty
            // array returns at once.
            ljDxpHelper.Launch(args);
        }

    }


    /// <summary>
    /// This class is used to launch SureSupply for a given device.
    /// </summary>
    public class LJDxpHelper
    {
        /// <summary>
        /// Values passed as the second argument of the HPDebug.DebugOutput calls: 1 with errors, 3
        /// with general progress, 5 with echoed argument values.
        /// </summary>
        private const int DebugError = 1;
        private const int DebugGeneral = 3;
        private const int DebugArgs = 5;
        /// <summary>
        /// Success code of GetProductConfigDynInfo, whose other results are -1 for an empty SKU and
        /// -2 for an empty model.
        /// </summary>
        private const int ResultOk = 0;

        /// <summary>
        /// Gates the other public setters: until this is true, assignments through FriendlyName,
        /// DriverName, LaunchCommandLine, DeviceSku, Model and both setEnumerateClientDeviceList
        /// overloads are silently dropped.
        /// </summary>
        private bool _usingMock = false;
        /// <summary>
        /// These reach GetDevice only when _usingMock is true; otherwise LaunchSureSupply passes
        /// nulls. After a lookup, _hsc is filled from the DeviceList if it is still null.
        /// </summary>
        private IEnumerateClientDeviceList _ecd = null;
        private IHPLaserJetService _hsc = null;
        /// <summary>
        /// Once a device is found, later LaunchSureSupply calls on this instance skip the lookup.
        /// </summary>
        private ClientDevice _device = null;
        private LedmXmlObjectManager _xmlObjects = null;

        private string _friendlyName = "";
        private string _drivername = "";
        /// <summary>
        /// Filled by GetProductConfigDynInfo or a mock setter and substituted into the URL
        /// placeholders; an empty value can stop the launch.
        /// </summary>
        private string _sku = string.Empty;
        private string _model = string.Empty; // LaserJet 500 colorMFP M575
        /// <summary>
        /// Holds the final URL after LaunchSureSupply, or an empty string when the launch was
        /// refused.
        /// </summary>
        private string _commandline = "";

        public LJDxpHelper()
        {
        }

        public string FriendlyName 
        {
            get 
            { 
                return _friendlyName; 
            }
            set 
            { 
                // Outside mock mode this value comes only from Launch, which writes the field
                // directly from /prfn.
                if (_usingMock) 
                { 
                    _friendlyName = value; 
                } 
            }
        }

        public string DriverName
        {
            get
            {
                return _drivername;
            }
            set
            {
                if (_usingMock)
                {
                    _drivername = value;
                }
            }
        }

        public string LaunchCommandLine
        {
            get
            {
                return _commandline;
            }
            set
            {
                if (_usingMock)
                {
                    _commandline = value;
                }
            }
        }

        public string DeviceSku
        {
            get
            {
                return _sku;
            }
            set
            {
                if (_usingMock)
                {
                    _sku = value;
                }
            }
        }

        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_usingMock)
                {
                    _model = value;
                }
            }
        }

        /// <summary>
        /// Accepted only when usingMock is already true, so usingMock must be set first; the stored
        /// list is handed to GetDevice.
        /// </summary>
        public void setEnumerateClientDeviceList(IEnumerateClientDeviceList ecd)
        {
            if (_usingMock)
            {
                _ecd = ecd;
            }
        }

        /// <summary>
        /// Shares its name with the overload above but stores an IHPLaserJetService into _hsc,
        /// again only under usingMock. A service stored here is not replaced by the DeviceList's
        /// instance.
        /// </summary>
        public void setEnumerateClientDeviceList(IHPLaserJetService hsc)
        {
            if (_usingMock)
            {
                _hsc = hsc;
            }
        }

        public bool usingMock
        {
            get
            {
                return _usingMock;
            }
            set
            {
                _usingMock = value;
            }
        }

        public void Launch(string[] args)
        {
            int count = args.Length;
            HPDebug.DebugOutput.WriteLine("LJDxpHelper::Launch args count = {0}", DebugGeneral, count);
            for (int i = 0; i < count; i++)
            {
                HPDebug.DebugOutput.WriteLine("     args[{0}] = {1}", DebugGeneral, i, args[i]);
            }

            if (count > 0)
            {
                int iArg = -1;

                // Launch writes the backing fields directly, bypassing the mock-only setters.
                _friendlyName = GetFriendlyName(args);
                _drivername = GetDrivername(args);

                // check for LaunchSureSupply
                // The flag can be anywhere in args. Launch reads /prfn and /prod first and stores
                // them, whether or not this flag is present.
                iArg = Array.IndexOf(args, "/LaunchSureSupply");
                // IndexOf gives -1 when the flag is absent, so only an exact, case-sensitive match
                // triggers the launch.
                if ((iArg >= 0) && (iArg < count))
                {
                    LaunchSureSupply();
                }
            }

            return;
        }

        /// <summary>
        /// Returns the argument right after the first /prfn, or an empty string when the flag is
        /// missing or last; for example {"/prfn", "Office", "/LaunchSureSupply"} yields "Office".
        /// </summary>
        protected string GetFriendlyName(string[] args)
        {
            string rtn = "";
            int argsLength = args.Length;

            if (argsLength > 0)
            {  // find /prfn 
                int index = Array.IndexOf(args, "/prfn");
                // The index + 1 test keeps a trailing /prfn with no value from reading past the
                // end of the array.
                if ((index >= 0) && (index < argsLength) && ((index + 1) < argsLength))
                {
                   rtn = args[index + 1];
                   HPDebug.DebugOutput.Write("LJDxpHelper Main: args prfn = {0}", DebugArgs,
                       rtn);
                }
            }
            return rtn;
        }

        /// <summary>
        /// Same lookup as GetFriendlyName, but for the value after /prod; in LaunchSureSupply,
        /// whether this value is empty decides the useFallback flag.
        /// </summary>
        protected string GetDrivername(string[] args)
        {
            string rtn = "";
            int argsLength = args.Length;

            if (argsLength > 0)
            {  // find /prod
                int index = Array.IndexOf(args, "/prod");
                if ((index >= 0) && (index < argsLength) && ((index + 1) < argsLength))
                {
                    rtn = args[index + 1];
                    HPDebug.DebugOutput.Write("LJDxpHelper Main: args prod = {0}", DebugArgs,
                        rtn);
                }
            }
            return (rtn);
        }

        // The "fallback" is the IMF.
        protected ClientDevice GetDevice(string friendlyName, bool useFallback, string drivername, IEnumerateClientDeviceList ecd, IHPLaserJetService hsc)
        {
            // An empty friendly name yields null, which LaunchSureSupply treats as no device, so
            // it switches to the model-only URL.
            if (friendlyName.Length <= 0)
            {
                HPDebug.DebugOutput.WriteLine("Missing arguments, need /prfn <printerFriendlyname>",
                    DebugError);
                // We MUST exit here!
                return null;
            }

            // DeviceList searches with the given name, fallback choice, driver name and device
            // source; its SelectedDevice, possibly null, is the result.
            DeviceList dl = new DeviceList(friendlyName, useFallback, drivername, ecd);

            // If the IHPLaserJetService needs to be created, it will be AFTER the above call
            if (_hsc == null)
            {
                // Only an unset service is replaced, so one injected through the mock setter
                // survives.
                _hsc = dl.HPLJServiceInstance;
            }

            return (dl.SelectedDevice);
        }

        /// <summary>
        /// Builds the LEDM object manager for the device and copies ProductNumber and MakeAndModel
        /// into _sku and _model. Returns ResultOk, -1 for an empty SKU or -2 for an empty model;
        /// the model check runs last, so both empty gives -2. If the tree object is null or an
        /// exception is caught, the result stays ResultOk with the fields unchanged.
        /// LaunchSureSupply then refuses to launch if _sku or _model is still empty.
        /// </summary>
        protected int GetProductConfigDynInfo(ClientDevice device, IHPLaserJetService hsc) 
        {
            int rtn = ResultOk;
            _xmlObjects = new LedmXmlObjectManager(device, device.DevGuid, hsc, device.IsConnected);

            if (_xmlObjects != null)
            {
                HPDebug.DebugOutput.WriteLine("_xmlObjects is not null", DebugGeneral);

                try
                {
                    // A failed cast or fetch lands in the catch blocks below and is only logged.
                    hpLedmProductConfigDyn tmpObj = (hpLedmProductConfigDyn)_xmlObjects.GetTreeObject(typeof(hpLedmProductConfigDyn));
                    if (tmpObj != null)
                    {
                        _sku = tmpObj.ProductNumber;
                        _model = tmpObj.MakeAndModel;
                        if (_sku.Length <= 0)
                        {
                            rtn = -1;
                        }
                        if (_model.Length <= 0)
                        {
                            rtn = -2;
                        }

                        if (rtn == ResultOk)
                        {
                            HPDebug.DebugOutput.WriteLine("GetProductConfigDynInfo SKU is {0}, model is {1}", 
                                DebugGeneral, _sku, _model);
                        }
                    }
                }
                catch (InvalidDataException e)
                {
                    HPDebug.DebugOutput.WriteLine("GetProductConfigDynInfo caught exception System.IO.InvalidDataException ({0}), while requesting hpLedmProductConfigDyn info: {1}",
                            DebugError, device.FriendlyName, e.Message);
                }
                catch (Exception e)
                {
                    HPDebug.DebugOutput.WriteLine("GetProductConfigDynInfo caught exception System.Exception ({0}), while requesting hpLedmProductConfigDyn info: {1}",
                            DebugError, device.FriendlyName, e.Message);
                }
            }

            return rtn;
        }

        /// <summary>
        /// LaunchSureSupply
        /// 
        /// Launch SureSupply using pregenerated Urls.
        /// The device is looked up by the friendlyname given to this helper; if a device is found,
        /// its sku and model are read from it. Otherwise the model alone is used.
        /// We need not support options in which we pass a drivername
        /// </summary>
        protected void LaunchSureSupply()
        {
            // The [**SKU**] and [**MDL**] placeholders are filled by plain string replacement; the
            // second template is used only when no device was found.
            string sureSupplyUrl = @"http://supplies.example/post-embed/ordersupplies-na?AppName=WDXP&Product_Name=[**MDL**]&Printer_SKU=[**SKU**]";
            string sureSupplyUrlModOnly = @"http://supplies.example/post-embed/ordersupplies-na?AppName=WDXP&Product_Name=[**MDL**]";
            bool launchUrl = false;
            bool usingModOnly = false;

            IEnumerateClientDeviceList ecd = null;
            IHPLaserJetService hsc = null;
            int result = -1;

            // Get device info if we are given a friendlyname device id
            if (_device == null)
            {
                // Injected sources are used only in mock mode; otherwise nulls are passed.
                if (usingMock)
                {
                    ecd = _ecd;
                    hsc = _hsc;
                }

                // The "fallback" is the IMF.
                if (_drivername.Length <= 0)
                {
                    _device = GetDevice(_friendlyName, true, string.Empty, ecd, hsc);
                }
                else
                {
                    // We need to avoid the use of the IMF which would result in the UI selecting the "first" 
                    // device in the fallback list; we know we have a valid device.
                    _device = GetDevice(_friendlyName, false, _drivername, ecd, hsc);
                }
            }

            if (_device != null)
            {
                hsc = _hsc;
                // hsc is read from _hsc after GetDevice, so it is the service the lookup stored
                // when none had been set.
                result = GetProductConfigDynInfo(_device, hsc);
                if (result == ResultOk)
                {
                    launchUrl = true;
                }
            }
            else
            {
                // Without a device no SKU can be read, so the model-only URL is chosen. It still
                // needs a non-empty _model, which on this path can only come from the mock Model
                // setter.
                usingModOnly = true;
                launchUrl = true;
            }

            if (launchUrl == true)
            {
                // With a device, an empty SKU cancels the launch; in model-only mode the SKU is
                // ignored.
                if (_sku.Length > 0)
                {  // replace SKU
                    sureSupplyUrl = sureSupplyUrl.Replace("[**SKU**]", _sku);
                }
                else
                {
                    if (!usingModOnly)
                    {
                        launchUrl = false;
                    }

                }

                // The chosen template becomes _commandline; an empty model cancels the launch in
                // either mode.
                if (_model.Length > 0)
                {  // replace model
                    if (usingModOnly)
                    {
                        sureSupplyUrlModOnly = sureSupplyUrlModOnly.Replace("[**MDL**]", _model);
                        _commandline = sureSupplyUrlModOnly;
                    }
                    else
                    {
                        sureSupplyUrl = sureSupplyUrl.Replace("[**MDL**]", _model);
                        _commandline = sureSupplyUrl;
                    }
                }
                else
                {
                    launchUrl = false;
                }
            }

            // Only spaces are escaped before launch: a model of LaserJet 500 colorMFP M575 goes
            // into the URL as LaserJet%20500%20colorMFP%20M575, and other characters pass through
            // as they are.
            if (launchUrl == true)
            {
                // replace " " with "%20"
                _commandline = _commandline.Replace(" ", "%20");

                // actually launch the desired URL
                HPDebug.DebugOutput.WriteLine("LaunchSureSupply sureSupplyUrl is {0}", DebugGeneral,
                    _commandline);
                OSUtils.LaunchDefaultBrowser(_commandline);
            }
            else
            {
                // An empty LaunchCommandLine marks a refused launch. The log shows the device
                // template as far as it was filled, even in model-only mode.
                _commandline = "";
                HPDebug.DebugOutput.WriteLine("LaunchSureSupply ERROR Launching sureSupplyUrl {0}", DebugError,
                    sureSupplyUrl);
            }

            return;
        }


    }
}
