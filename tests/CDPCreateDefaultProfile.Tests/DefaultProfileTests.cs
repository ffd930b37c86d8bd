using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

// Each test runs the built exe under Mono with the stand-ins of stubs/bin, in a working directory
// and a registry folder of its own, and then reads what the run wrote.
public class DefaultProfileTests : IDisposable
{
    /// <summary>
    /// On Linux "C:" is no root and the backslash no separator, so Path.Combine(dir, AppIni) and
    /// the like give one file in dir whose name is this whole string, with its oem or OEM casing.
    /// </summary>
    const string AppIni = @"C:\ProgramData\oem\ConceptD Palette\ConceptD Palette.ini";
    const string FeatureIni = @"C:\ProgramData\oem\ConceptD Palette\Feature.ini";
    const string ColorXml = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\ColorProfile.xml";
    const string KeyXml = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\ConceptDKeyProfile.xml";
    const string MainIni = @"C:\ProgramData\oem\ConceptD Palette\ProfilePool\AppCenterProfilePool\Main.ini";
    const string Firmware = "AlririoGamingFunction.txt";

    const string Colors = "<ROOT><Profile><Code>0</Code></Profile><Profile><Code>3</Code></Profile></ROOT>";
    /// <summary>
    /// With these inputs the tests expect ConceptDKey 9, the APP_ID of Profile2 named by
    /// default="2", and CurrentProfile 3, the one Code in Colors other than 0.
    /// </summary>
    const string Keys = "<ROOT default=\"2\"><Profile1><APP_ID>7</APP_ID></Profile1><Profile2><APP_ID>9</APP_ID></Profile2></ROOT>";

    static readonly string Root = FindRoot();
    readonly string dir = Directory.CreateTempSubdirectory("cdp").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Walks up from the test's output folder to the folder holding the solution file; if no folder
    /// holds it, GetDirectoryName ends at null and Path.Combine throws, which fails every test of
    /// the class.
    /// </summary>
    static string FindRoot()
    {
        string d = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "CDPCreateDefaultProfile.slnx")))
            d = Path.GetDirectoryName(d);
        return d;
    }

    /// <summary>
    /// gmInput 2 is answered with gpu and gmInput 6 with animation, so the defaults write
    /// "2=0x0100\n6=0x0000\n"; a null gpu deletes the firmware file, whatever animation is.
    /// </summary>
    void Inputs(string gpu = "0x0100", string animation = "0x0000", string colors = Colors, string keys = Keys)
    {
        File.WriteAllText(Path.Combine(dir, AppIni), "[OC_CPU]\r\nCount=1\r\nCPUName1=i9-9900K\r\n");
        File.WriteAllText(Path.Combine(dir, FeatureIni), "[MachineType]\r\nType=0\r\n");
        Write(Firmware, gpu == null ? null : "2=" + gpu + "\n6=" + animation + "\n");
        Write(ColorXml, colors);
        Write(KeyXml, keys);
    }

    void Write(string name, string text)
    {
        if (text == null)
            File.Delete(Path.Combine(dir, name));
        else
            File.WriteAllText(Path.Combine(dir, name), text);
    }

    void Run()
    {
        string stubs = Path.Combine(Root, "stubs", "bin");
        string configuration = typeof(DefaultProfileTests).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
        var start = new ProcessStartInfo("mono", Path.Combine(Root, "src", "bin", configuration, "net48", "CDPCreateDefaultProfile.exe"))
        {
            WorkingDirectory = dir,
            RedirectStandardError = true,
        };
        start.Environment["MONO_PATH"] = stubs;
        start.Environment["LD_LIBRARY_PATH"] = stubs;
        start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
        using Process run = Process.Start(start);
        // Stderr is read to the end before waiting, so a run can't block on a full pipe, and its
        // text becomes the failure message when the exit code is not 0.
        string errors = run.StandardError.ReadToEnd();
        Assert.True(run.WaitForExit(60000), "the run did not end");
        Assert.True(run.ExitCode == 0, errors);
    }

    // A value under HKLM\SOFTWARE\OEM\ConceptD Palette, as Mono's registry keeps it, or null.
    string Value(string key, string name)
    {
        // Key paths are lower-cased, with backslashes as folders: UEIP\ColorProfile gives
        // .../conceptd palette/ueip/colorprofile/values.xml. Path.Combine skips the empty key "",
        // which leaves the ConceptD Palette key itself.
        string file = Path.Combine(dir, "registry", "LocalMachine", "software", "oem", "conceptd palette", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
        if (!File.Exists(file))
            return null;
        return XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Value;
    }

    /// <summary>
    /// Each line carries the file, name, type and value, sorted ordinally, so two snapshots match
    /// only if no value was added or removed and none changed in content or kind.
    /// </summary>
    string[] AllValues() =>
        Directory.GetFiles(Path.Combine(dir, "registry"), "values.xml", SearchOption.AllDirectories)
            .SelectMany(file => XDocument.Load(file).Root.Elements("value")
                .Select(v => file + " " + v.Attribute("name").Value + " " + v.Attribute("type").Value + " " + v.Value))
            .OrderBy(s => s, StringComparer.Ordinal).ToArray();

    [Theory]
    [InlineData("[OC_CPU]\r\nCount=1\r\nCPUName1=i9-9900K\r\n")]
    [InlineData(null)] // no ini, so no [OC_CPU] Count
    public void FreshRunWritesDefaultsAndMainIni(string appIni)
    {
        Inputs();
        Write(AppIni, appIni);
        Run();

        Assert.Equal("0", Value("AdvanceSettings", "Degree"));
        Assert.Equal("1", Value("AdvanceSettings", "WinAndMenuKey"));
        Assert.Equal("255", Value("AdvanceSettings", "ColorPickerHotkey"));
        Assert.Equal("1", Value("AdvanceSettings", "Backlight"));
        Assert.Equal("36", Value("ColorPicker", "Scale"));
        Assert.Equal("0", Value("", "Promotion_Information"));
        Assert.Equal("0,0", Value(@"UEIP\ColorProfile", "CurrentColorProfile"));
        Assert.Equal("1,0", Value(@"UEIP\AdvanceSettings", "WinAndMenuKey"));
        Assert.Equal("-1,-1", Value(@"UEIP\AppCenter", "CurrentAppCenterStatus"));
        Assert.Equal("1", Value("ColorProfile", "AutoApplyProfile"));
        Assert.Equal("1", Value("DisplayWidget", "Enable"));
        Assert.Equal("0", Value("DisplayWidget", "AlreadyShowToast"));
        Assert.Equal("1", Value(@"DisplayWidget\ColorSync", "EnableAutoSyncToast"));
        Assert.Equal("\uFEFF[APPCenterAdd]\r\nCount=0\r\n", Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(dir, MainIni))));
    }

    [Fact]
    public void SecondRunKeepsEveryValue()
    {
        Inputs(gpu: "0x0100", animation: "0x0100");
        Run();
        string[] first = AllValues();

        // On a fresh run these inputs would give other values, such as 2 for gpu 0x0200 in the
        // firmware test, yet the first run's 1 and 9 must stay and AllValues must not change.
        Inputs(gpu: "0x0200", animation: "0x0000", colors: Colors.Replace(">3<", ">5<"), keys: Keys.Replace(">9<", ">4<"));
        Run();

        Assert.Equal("1", Value("AdvanceSettings", "discrete_gpu_support"));
        Assert.Equal("9", Value("AdvanceSettings", "ConceptDKey"));
        Assert.Equal(first, AllValues());
    }

    [Theory]
    [InlineData("0x0201", "0x0001", "0", "0")] // a nonzero low byte writes 0 first
    [InlineData("0x0000", "0x0000", "0", "1")]
    [InlineData("0x0100", "0x0100", "1", "2")]
    [InlineData("0x0200", "0x0200", "2", "0")]
    [InlineData("0xFF00", "0xFF00", "0", "0")]
    [InlineData(null, null, "0", "0")] // no firmware: both unsupported
    public void FirmwareMapsToGpuAndAnimationSupport(string gpu, string animation, string gpuSupport, string animationSupport)
    {
        Inputs(gpu, animation);
        Run();

        Assert.Equal(gpuSupport, Value("AdvanceSettings", "discrete_gpu_support"));
        Assert.Equal(animationSupport, Value("AdvanceSettings", "post_animation_support"));
    }

    [Theory]
    [InlineData(Colors, Keys, "3", "9")]
    [InlineData(null, null, "1", "1")] // missing files
    [InlineData("<ROOT><Profile><Code>0</Code></Profile></ROOT>", "<ROOT default=\"1\"><Profile1><APP_ID>-5</APP_ID></Profile1></ROOT>", "1", "1")]
    public void ProfileXmlsGiveDefaultProfiles(string colors, string keys, string colorProfile, string keyProfile)
    {
        Inputs(colors: colors, keys: keys);
        Run();

        Assert.Equal(colorProfile, Value("ColorProfile", "CurrentProfile"));
        Assert.Equal(keyProfile, Value("AdvanceSettings", "ConceptDKey"));
    }
}
