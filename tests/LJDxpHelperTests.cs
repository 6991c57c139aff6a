using System;
using System.Collections.Generic;
using System.IO;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.IPG.InstanceFinderLib;
using Com.HP.IPG.LJDxpHelper;
using Xunit;

public class LJDxpHelperTests : IDisposable
{
    private const string Url = "http://supplies.example/post-embed/ordersupplies-na?AppName=WDXP&Product_Name=";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    private class InjectedList : IEnumerateClientDeviceList
    {
        public string Address;

        public IEnumerable<ClientDevice> EnumerateClientDevices()
        {
            return new[] { new ClientDevice { FriendlyName = "Injected", Address = Address } };
        }
    }

    public LJDxpHelperTests()
    {
        // xdg-open hands the URL to $BROWSER, so a browser launch runs the true command and exits
        // without opening anything.
        Environment.SetEnvironmentVariable("BROWSER", "true");
        WritePrinter("good", "<dd:MakeAndModel>Color MFP M575</dd:MakeAndModel><dd:ProductNumber>CD644A</dd:ProductNumber>");
        WritePrinter("nosku", "<dd:MakeAndModel>Color MFP M575</dd:MakeAndModel><dd:ProductNumber></dd:ProductNumber>");
        WritePrinter("nomodel", "<dd:MakeAndModel></dd:MakeAndModel><dd:ProductNumber>CD644A</dd:ProductNumber>");
        Directory.CreateDirectory(Path.Combine(_folder, "wrong", "DevMgmt"));
        File.WriteAllText(Path.Combine(_folder, "wrong", "DevMgmt", "ProductConfigDyn.xml"), "<ConsumableConfigDyn/>");
        // Addresses are folders relative to the list. "Office" comes first, so it is the one any
        // fallback picks. "Offline" has an empty address, so IsConnected is false. The "wrong"
        // folder holds a ConsumableConfigDyn root, which GetTreeObject rejects.
        File.WriteAllText(Path.Combine(_folder, "ClientDevices.txt"), "Office\tM575 PCL 6\tgood\nNo SKU\tX\tnosku\n"
            + "No model\tX\tnomodel\nWrong tree\tX\twrong/\nOffline\tX\t\n");
        // The constructor is used only to set the static Folder that EnumerateClientDeviceList
        // reads.
        new Preferences(_folder);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private void WritePrinter(string name, string information)
    {
        Directory.CreateDirectory(Path.Combine(_folder, name, "DevMgmt"));
        // The root uses a made-up prefix namespace, since the tree is matched by local name. The
        // values must be in the dd namespace for ReadValue to find them.
        File.WriteAllText(Path.Combine(_folder, name, "DevMgmt", "ProductConfigDyn.xml"),
            "<p:ProductConfigDyn xmlns:p=\"urn:p\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">"
            + "<p:ProductInformation>" + information + "</p:ProductInformation></p:ProductConfigDyn>");
    }

    private static string Launch(LJDxpHelper helper, params string[] args)
    {
        helper.Launch(args);
        return helper.LaunchCommandLine;
    }

    [Fact]
    public void ListedPrinterLaunchesUrlWithSkuAndModel()
    {
        // "Office" maps to the good folder; the spaces in the model are escaped as %20 in the URL.
        Assert.Equal(Url + "Color%20MFP%20M575&Printer_SKU=CD644A",
            Launch(new LJDxpHelper(), "/prfn", "Office", "/LaunchSureSupply"));
    }

    [Fact]
    public void UnlistedPrinterFallsBackToFirstOnlyWithoutProd()
    {
        Assert.Equal(Url + "Color%20MFP%20M575&Printer_SKU=CD644A",
            Launch(new LJDxpHelper(), "/prfn", "Unlisted", "/LaunchSureSupply"));
        // The same unlisted name with /prod given is expected to launch nothing instead of falling
        // back.
        Assert.Equal("", Launch(new LJDxpHelper(), "/prfn", "Unlisted", "/prod", "M575 PCL 6", "/LaunchSureSupply"));
    }

    [Fact]
    public void WithoutLaunchFlagNothingIsLaunched()
    {
        Assert.Equal("", Launch(new LJDxpHelper(), "/prfn", "Office"));
    }

    [Fact]
    public void MockModelGivesModelOnlyUrlForUnlistedPrinter()
    {
        LJDxpHelper helper = new LJDxpHelper { usingMock = true, Model = "Color MFP M575" };
        // Only a model is supplied and no printer matches, so the expected URL has no Printer_SKU
        // part.
        Assert.Equal(Url + "Color%20MFP%20M575", Launch(helper, "/prfn", "Unlisted", "/prod", "X", "/LaunchSureSupply"));
    }

    [Fact]
    public void MockInjectedDeviceListIsSearched()
    {
        LJDxpHelper helper = new LJDxpHelper { usingMock = true };
        // A file URI with a trailing slash, so the service finds DevMgmt under the good folder.
        helper.setEnumerateClientDeviceList(new InjectedList { Address = new Uri(Path.Combine(_folder, "good") + "/").AbsoluteUri });
        Assert.Equal(Url + "Color%20MFP%20M575&Printer_SKU=CD644A", Launch(helper, "/prfn", "Injected", "/LaunchSureSupply"));
    }

    [Fact]
    public void SettersChangeNothingWithoutMock()
    {
        LJDxpHelper helper = new LJDxpHelper { Model = "Color MFP M575", DeviceSku = "CD644A" };
        helper.setEnumerateClientDeviceList(new InjectedList { Address = "" });
        // Without usingMock, the Model and DeviceSku set above have no effect, and Model reads
        // back empty.
        Assert.Equal("", Launch(helper, "/prfn", "Injected", "/prod", "X", "/LaunchSureSupply"));
        Assert.Equal("", helper.Model);
    }

    [Theory]
    [InlineData("/LaunchSureSupply")]
    [InlineData("/LaunchSureSupply", "/prfn")]
    public void MissingPrinterNameLaunchesNothing(params string[] args)
    {
        Assert.Equal("", Launch(new LJDxpHelper(), args));
    }

    [Theory]
    [InlineData("No SKU")]
    [InlineData("No model")]
    [InlineData("Offline")]
    [InlineData("Wrong tree")]
    public void UnreadablePrinterLaunchesNothing(string printer)
    {
        // Each case fails differently: an empty SKU, an empty model, no address, or the wrong tree
        // root.
        Assert.Equal("", Launch(new LJDxpHelper(), "/prfn", printer, "/LaunchSureSupply"));
    }
}
