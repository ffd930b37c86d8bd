/*
 * Seeds first-run defaults for a desktop app under HKLM and its ProgramData folder. Main picks a
 * WPF language dictionary from the UI culture or a registry override, checks CPU overclock support
 * against an ini list and the WMI processor name, and reads two packed setting words through a WMI
 * method. SetInitialReg then turns those words and two XML-derived profile IDs into registry
 * defaults, and SetAppCenterInitialIni creates an app-center ini when it is absent. Each registry
 * writer sets a value only when it is absent, so reruns keep existing values and, within one run,
 * the first write of a name wins. When direct registry access throws, writes go through an
 * external helper once the background service is seen running, and Main swallows every exception,
 * so failures end the run silently.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Management;
using System.Xml;
using System.Windows;

using Microsoft.Win32;
using System.Security.Permissions;
using System.Security.Principal;

using System.IO;
using System.Net.NetworkInformation;

using System.Threading;


using System.Globalization;

namespace CDPCreateDefaultProfile
{
    class Program
    {
        public enum MachineType
        {
            GrolschC = 0,
            GhibliC = 1,
            RaptorC = 2,
            PidgeyC = 3,
            AlphardC = 4,
            CitigoC = 5,
            Sparks = 6,
            Beatles = 7,
            Oasis = 8,
            cMacchiato = 32768,
            cMaserati = 32769,
            cEspresso = 32770,
            cCarlos = 32771,
            Other = 65535
        }
        /// <summary>
        /// Base HKLM subkey; SetInitialReg appends child keys such as \AdvanceSettings to it.
        /// </summary>
        public static string gAPP_REG = @"SOFTWARE\OEM\ConceptD Palette";
        public static string lighting_profile_path = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\LightProfilePool\";
        public static uint gAssign_none_index = 6;

        public static ResourceDictionary langRd = null;

        public static string default_content_name = "Default";

        public static string conceptdpalette_exe_location = "";
        /// <summary>
        /// Caches a positive result of check_SVC_exist for the rest of the process; a negative
        /// result is never cached.
        /// </summary>
        public static bool _svc_exist = false;
        public static string[] ZoneName = { "_Zone1", "_Zone2", "_Zone3", "_Zone4" };

        public static string appcenter_profile_path = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\AppCenterProfilePool\";
        public static string appcenter_profile_path_ini = @"C:\ProgramData\oem\ConceptD Palette\ProfilePool\AppCenterProfilePool\Main.ini";
        public static string hotkey_profile_path = "C:\\ProgramData\\oem\\ConceptD Palette\\ProfilePool\\HotkeyProfilePool\\";

        public static string conceptdpalette_profile_path_ini = "C:\\ProgramData\\oem\\ConceptD Palette\\ConceptD Palette.ini";

        public static bool cpu_oc_support = false;
        public const int MACHINE_TYPE_DT_INDEX = 0x8000;
        /// <summary>
        /// Set from Feature.ini in Main; stays 0 when the file or key is missing or the text is not
        /// an integer.
        /// </summary>
        public static int _feature_type = 0;

        /// <summary>
        /// Replaced in SetInitialReg by GetDefaultColorProfileFromXml before it is written.
        /// </summary>
        public static UInt32 default_color_profile = 1;

        /// <summary>
        /// Replaced in SetInitialReg by GetDefaultConceptDKeyProfileFromXml before it is written.
        /// </summary>
        public static UInt32 default_Dkey_profile = 65537;

        public static string conceptdpalette_color_profile_path_xml = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\ColorProfile.xml";
        public static string conceptdpalette_DKey_profile_path_xml = @"C:\ProgramData\OEM\ConceptD Palette\ProfilePool\ConceptDKeyProfile.xml";

        /// <summary>
        /// Packed result of the WMI misc-setting call with input 2; SetInitialReg reads byte 0 and
        /// byte 1, and 0xFF00 is what a failed query leaves.
        /// </summary>
        public static UInt64 discrete_gpu_support = 0;
        /// <summary>
        /// Same layout as discrete_gpu_support, queried with input 6.
        /// </summary>
        public static UInt64 post_animation_support = 0;

        /// <summary>
        /// WPF resource loading through Application.LoadComponent needs a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            // Every exception lands in the empty catch at the bottom, so a failure here skips all
            // later steps without any output.
            try
            {
                string locale = "en";

                try
                {
                    IniFile FeatureINI = new IniFile("C:\\ProgramData\\oem\\ConceptD Palette\\Feature.ini");
                    // A missing file or key makes Read return "", which leaves the type 0 and
                    // still lets the culture and the registry pick the language.
                    int.TryParse(FeatureINI.Read("MachineType", "Type"), out _feature_type);

                    // The parent of the UI culture gives the neutral language, e.g. en-US gives en
                    // and loads Lang/en.xaml; a missing dictionary throws and falls to the English
                    // load in the catch.
                    langRd = Application.LoadComponent(new Uri("/CDPCreateDefaultProfile;component/Lang/" + CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    locale = CultureInfo.CurrentUICulture.Parent.Name;

                    // A Lang value in the registry overrides the culture; if that dictionary fails
                    // to load, the catch resets both langRd and locale to English.
                    RegistryKey APP_REG = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\ConceptD Palette", false);
                    if (APP_REG != null)
                    {
                        object Lang = APP_REG.GetValue("Lang");
                        APP_REG.Close();
                        if (Lang != null)
                        {
                            locale = Lang.ToString();

                            langRd = Application.LoadComponent(new Uri("/CDPCreateDefaultProfile;component/Lang/" + locale + ".xaml", UriKind.Relative)) as ResourceDictionary;
                        }
                    }
                }
                catch
                {
                    langRd = Application.LoadComponent(new Uri("/CDPCreateDefaultProfile;component/Lang/en.xaml", UriKind.Relative)) as ResourceDictionary;
                    locale = "en";
                }



                string Model_Name = "";
                // Model_Name stays empty when the value is absent.
                if (TsDotNetLib.Registry.ValueExistsLM(@"SOFTWARE\OEM\ConceptD Palette", "Model_Name_1st"))
                {
                    Model_Name = TsDotNetLib.Registry.GetStringLM(@"SOFTWARE\OEM\ConceptD Palette", "Model_Name_1st");
                }


                // These three probes must run before SetInitialReg, which reads
                // discrete_gpu_support and post_animation_support.
                cpu_oc_support = search_cpu_oc_list();
                discrete_gpu_support = WMIAlririoGamingFunction("GetGamingMiscSetting", 2);
                post_animation_support = WMIAlririoGamingFunction("GetGamingMiscSetting", 6);

                conceptdpalette_exe_location = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Alririo\\ConceptD Palette\\ConceptD Palette.exe";



                SetInitialReg();
                SetAppCenterInitialIni();


            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Writes defaults only where a value is absent, so when a name is written twice the first
        /// call decides and later calls for it do nothing.
        /// </summary>
        public static void SetInitialReg()
        {
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Degree", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "EnableLighting", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Reminder_Restart", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Dont_Reminder", 0);
            // Example: 0x0101 has a nonzero byte 0, so 0 is written here and the byte-1 chain
            // below finds the value present and changes nothing. 0x0100 has byte 0 zero and byte 1
            // equal to 1, so the chain writes 1; the WMI failure value 0xFF00 writes 0.
            if ((discrete_gpu_support & 0xFF) != 0)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "discrete_gpu_support", 0);

            // Byte 1 maps 1 to 1 and 2 to 2; 0xFF and any other value give 0.
            if ( ((discrete_gpu_support >> 8) & 0xFF) == 255)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "discrete_gpu_support", 0);
            else if ( ((discrete_gpu_support >> 8) & 0xFF) == 0x01)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "discrete_gpu_support", 1);
            else if (((discrete_gpu_support >> 8) & 0xFF) == 0x02)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "discrete_gpu_support", 2);
            else
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "discrete_gpu_support", 0);


            // Same first-write rule as above: a nonzero byte 0 fixes the value at 0.
            if ((post_animation_support & 0xFF) != 0)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "post_animation_support", 0);

            // This mapping differs from the one above: byte 1 of 0 gives 1, 1 gives 2, and 0xFF or
            // anything else gives 0. So a query returning 0 stores 1, while the failure value
            // 0xFF00 stores 0.
            if (((post_animation_support >> 8) & 0xFF) == 255)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "post_animation_support", 0);
            else if (((post_animation_support >> 8) & 0xFF) == 0x00)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "post_animation_support", 1);
            else if (((post_animation_support >> 8) & 0xFF) == 0x01)
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "post_animation_support", 2);
            else
                SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "post_animation_support", 0);

            // Degree was already written at the top of this method, so this call changes nothing.
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Degree", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "WinAndMenuKey", 1);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "MacroHistoryRemind", 0);

            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "GoMacroEditRemind", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "LCDOverDrive", 0);

            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Backlight", 1);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "ColorPickerItem", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "ColorPickerHotkey", 0xFF);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "ShortCutItem", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "ShortCutHotKey", 0xFF);

            // Reading the XML first makes the stored ConceptDKey the file's default profile, or 1
            // when the file cannot be used.
            default_Dkey_profile = GetDefaultConceptDKeyProfileFromXml();
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "ConceptDKey", default_Dkey_profile);
            SetDWORDREG(gAPP_REG + "\\ColorPicker", "Scale", 36);
            SetDWORDREG(gAPP_REG , "Promotion_Information", 0);


            // The UEIP values are comma-separated pairs stored as strings.
            SetStringREG(gAPP_REG + "\\UEIP\\ColorProfile", "CurrentColorProfile", "0,0");

            SetStringREG(gAPP_REG + "\\UEIP\\Sound", "CurrentSoundMode", "0,0");

            SetStringREG(gAPP_REG + "\\UEIP\\Monitor", "MouseHover", "0,0");
            SetStringREG(gAPP_REG + "\\UEIP\\AdvanceSettings", "LCDOverDrive", "0,0");
            SetStringREG(gAPP_REG + "\\UEIP\\AdvanceSettings", "StickyKey", "0,0");
            SetStringREG(gAPP_REG + "\\UEIP\\AdvanceSettings", "WinAndMenuKey", "1,0");
            SetStringREG(gAPP_REG + "\\UEIP\\AdvanceSettings", "Degree", "0,0");

            SetStringREG(gAPP_REG + "\\UEIP\\AppCenter", "CurrentAppCenterStatus", "-1,-1");
            SetStringREG(gAPP_REG + "\\UEIP\\PerformanceControl", "CurrentPerformanceControlMode", "1,0");
            SetStringREG(gAPP_REG + "\\UEIP\\FunctionKeyBehavior", "CurrentFunctionKeyBehavior", "0,0");


            /*** <Widget> ***/
            default_color_profile = GetDefaultColorProfileFromXml();

            // Stores the first nonzero color profile code from the XML, or 1.
            SetDWORDREG(@"SOFTWARE\OEM\ConceptD Palette\ColorProfile", "CurrentProfile", default_color_profile);
            SetDWORDREG(@"SOFTWARE\OEM\ConceptD Palette\ColorProfile", "AutoApplyProfile", 1);
            SetDWORDREG(@"SOFTWARE\OEM\ConceptD Palette\DisplayWidget", "Enable", 1);
            SetDWORDREG(@"SOFTWARE\OEM\ConceptD Palette\DisplayWidget", "AlreadyShowToast", 0);
            SetDWORDREG(@"SOFTWARE\OEM\ConceptD Palette\DisplayWidget\ColorSync", "EnableAutoSyncToast", 1);
            /*** </Widget> ***/
        }

        /// <summary>
        /// Returns at once when the ini already exists; otherwise makes sure the folder exists and
        /// creates the ini with an APPCenterAdd Count of 0. Errors are swallowed.
        /// </summary>
        public static void SetAppCenterInitialIni()
        {
            try
            {
                if (File.Exists(appcenter_profile_path + @"\Main.ini"))
                    return;

                // The directory is created when missing, and then the ini when it is missing.
                if (Directory.Exists(appcenter_profile_path))
                {

                }
                else
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(appcenter_profile_path);
                }
                if (File.Exists(appcenter_profile_path_ini))
                {

                }
                else
                {
                    // IniFile.Write creates the file before calling the Win32 writer.
                    IniFile appcenter_ini = new IniFile(appcenter_profile_path_ini);
                    appcenter_ini.Write("APPCenterAdd", "Count", "0");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Creates the key if needed and writes the string only when the value name is absent. If
        /// any step throws, for example when the process cannot write HKLM, it waits for the
        /// service and then uses the external helper, again only when the value is absent.
        /// </summary>
        public static void SetStringREG(string key, string value_name, string value)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(key, true);
                if (rk == null)
                {
                    rk = Registry.LocalMachine.CreateSubKey(key);
                }
                // An existing value, even of another type, is left as it is.
                if (rk.GetValue(value_name) == null)
                    rk.SetValue(value_name, value, RegistryValueKind.String);
                if (rk != null)
                {
                    rk.Close();
                    rk = null;
                }
            }
            catch (System.Exception)
            {
                // This can block for about 40 seconds while the service is polled, and again on
                // every later failed write.
                if (check_SVC_exist())
                {
                    if (!TsDotNetLib.Registry.ValueExistsLM(key, value_name))
                    {
                        TsDotNetLib.Registry.SetStringLM(key, value_name, value);
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
        }

        /// <summary>
        /// DWORD counterpart of SetStringREG, with the same create-if-missing and write-if-absent
        /// rules and the same service-gated fallback.
        /// </summary>
        public static void SetDWORDREG(string key, string value_name, UInt32 value)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(key, true);
                if (rk == null)
                {
                    rk = Registry.LocalMachine.CreateSubKey(key);
                }
                if (rk.GetValue(value_name) == null)
                    rk.SetValue(value_name, value, RegistryValueKind.DWord);
                if (rk != null)
                {
                    rk.Close();
                    rk = null;
                }
            }
            catch (System.Exception)
            {
                if (check_SVC_exist())
                {
                    if (!TsDotNetLib.Registry.ValueExistsLM(key, value_name))
                    {
                        TsDotNetLib.Registry.SetValueLM(key, value_name, value);
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
        }


        /// <summary>
        /// Returns true at once after an earlier success. Otherwise polls the service status up to
        /// 20 times, sleeping 2 seconds after each check that does not find it running, so a
        /// stopped service costs about 40 seconds. Any exception, such as the service not being
        /// installed, returns false at once.
        /// </summary>
        private static bool check_SVC_exist()
        {
            if (!_svc_exist)
            {
                for (int trying = 0; trying < 20; trying++)
                {
                    ServiceController sc = new ServiceController();

                    try
                    {
                        // Setting the name does not query the service; the Status read below does,
                        // and it throws when the service is absent.
                        sc.ServiceName = "ConceptD Palette Svc";
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            _svc_exist = true;
                            return true;
                        }

                        Thread.Sleep(2000);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        // Runs before every return inside the loop, so each controller is closed.
                        sc.Close();
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// True when any CPUName1..CPUNameN entry of the OC_CPU section occurs in the processor
        /// name. Example: with Count 2 and CPUName2 set to X-100, a processor named "Vendor X-100
        /// CPU" matches. The match is a case-sensitive substring search, and empty entries are
        /// skipped.
        /// </summary>
        public static bool search_cpu_oc_list()
        {
            IniFile conceptdpalette_ini = new IniFile(conceptdpalette_profile_path_ini);
            // Exceptions from the WMI lookup are not caught here; they reach Main's catch and end
            // the run before any settings are written.
            string processor_name = GetCPUNameFromWMI("Win32_Processor", "Name");

            // A missing section or key reads as "", which counts as no CPUs, so the run goes on
            // to write the settings.
            int.TryParse(conceptdpalette_ini.Read("OC_CPU", "Count"), out int cpu_count);
            for (int i = 1 ; i <= cpu_count; i++)
            {
                string cpu_name = conceptdpalette_ini.Read("OC_CPU", "CPUName" + i.ToString());
                if (cpu_name != String.Empty && processor_name.IndexOf(cpu_name, 0) >= 0)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Queries every instance of the class in root\cimv2 and returns the property text of the
        /// last instance whose property is not null, or "unknown" when none has it.
        /// </summary>
        public static string GetCPUNameFromWMI(string wmiClass, string wmiProperty)
        {
            ConnectionOptions connection = new ConnectionOptions();

            connection.Impersonation = System.Management.ImpersonationLevel.Impersonate;
            connection.EnablePrivileges = true;

            ManagementScope scope = new ManagementScope(@"\root\cimv2", connection);
            scope.Connect();

            ObjectQuery query = new WqlObjectQuery("Select * from " + wmiClass);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

            string value = "unknown";
            if (searcher != null)
            {
                foreach (ManagementObject info in searcher.Get())
                {
                    if (info[wmiProperty] != null)
                        value = info[wmiProperty].ToString();
                }
                searcher.Dispose();
            }

            return value;

        }

        /// <summary>
        /// Returns the gmOutput of the last AlririoGamingFunction instance, or 0xFF00 if WMI, the
        /// class or the method is unavailable. Callers then see 0xFF in byte 1, which means
        /// unsupported.
        /// </summary>
        private static UInt64 WMIAlririoGamingFunction(string function, uint dataInput)
        {
            // Kept when the connection, query or method call throws, or when no instance exists.
            UInt64 result = 0xFF00;
            try
            {
                ManagementScope scope = new ManagementScope(@"\root\wmi", null);
                scope.Connect();
                ObjectQuery query = new ObjectQuery("SELECT * FROM AlririoGamingFunction");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection queryCollection = searcher.Get();
                // Every instance is called with the same input, and only the last output is kept.
                foreach (ManagementObject m in queryCollection)
                {
                    ManagementBaseObject methodParams = m.GetMethodParameters(function);
                    // gmInput carries the selector; Main passes 2 and 6.
                    methodParams["gmInput"] = dataInput;

                    ManagementBaseObject outParams = m.InvokeMethod(function, methodParams, null);

                    result = Convert.ToUInt64(outParams.Properties["gmOutput"].Value);
                }
                searcher.Dispose();
            }
            catch (System.Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns the Code of the first root child whose Code is nonzero, or 1 when all are zero,
        /// the file cannot be loaded, or an error occurs before a match, such as a child that is
        /// not an element or lacks a Code node.
        /// </summary>
        private static UInt32 GetDefaultColorProfileFromXml()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(conceptdpalette_color_profile_path_xml);

                foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                {
                    XmlElement profile = (XmlElement)node;
                    // Example: Codes 0, 0, 5 return 5; Codes that are all 0 return 1.
                    UInt32 default_profile = Convert.ToUInt32(profile.SelectSingleNode("Code").InnerText);

                    if (default_profile != 0)
                        return default_profile;
                }

                return 1;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Reads the root's default attribute, selects ROOT/Profile followed by that value, and
        /// returns its APP_ID. Example: default="3" selects ROOT/Profile3. A missing file, an
        /// absent selected node or APP_ID, or non-numeric text throws and returns 1.
        /// </summary>
        private static UInt32 GetDefaultConceptDKeyProfileFromXml()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(conceptdpalette_DKey_profile_path_xml);

                XmlElement root = xml.DocumentElement;
                // The path matches only when the root element is named ROOT.
                XmlElement node = (XmlElement)xml.SelectSingleNode("ROOT/Profile" + root.GetAttribute("default"));
                Int32 _app_id = Convert.ToInt32(node.SelectSingleNode("APP_ID").InnerText);


                // An APP_ID of 0 or less also returns 1, since only positive IDs are used.
                if (_app_id > 0)
                    return (UInt32)_app_id;

                return 1;
            }
            catch
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Reads and writes Windows ini files for the one path held in filePath, through the Kernel32
    /// private-profile functions.
    /// </summary>
    class IniFile
    {
        string filePath;

        [DllImport("Kernel32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileStringW(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        [DllImport("Kernel32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);

        /// <summary>
        ///     INIFile Constructor.
        /// </summary>
        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        public long Write(string section, string key, string value)
        {
            // Creates an empty file with a UTF-16 writer when it is missing, before the Win32
            // writer adds the section and key.
            if (!File.Exists(filePath))
            {
                StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.Unicode);
                sw.Close();
            }

            return (WritePrivateProfileStringW(section, key, value, filePath));
        }

        public string Read(string section, string key)
        {
            // Values longer than 254 characters come back truncated, since the buffer of 255
            // includes the terminator.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(255);
            // A missing file, section or key yields the "" default, which callers treat as absent.
            GetPrivateProfileStringW(section, key, "", sb, 255, filePath);
            return sb.ToString();
        }

        /// <summary>
        /// Changing the path makes later Read and Write calls use the new file.
        /// </summary>
        public String FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }


    }
}
