/*
 * Holds every monitor setting, with defaults set in the constructor, and persists them to the
 * registry under HKEY_LOCAL_MACHINE. ReadSettings starts from a default instance and overwrites
 * each writable property that has a registry value of the same name, then rebuilds the disk list
 * from an indexed Drives subkey. WriteSettings walks the same properties by reflection, encrypts
 * the password with machine-scope DPAPI, rewrites the Drives subkey from scratch, and then adds or
 * removes the Windows startup entry. Registry value names are the property names, so the two
 * methods must stay symmetric.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace DSMon
{
    /// <summary>
    /// The Xml attributes shape XmlSerializer output only. The registry code ignores them, and it
    /// also ignores the DSMonSettingType categories, keying values by property name alone.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("DSMonSettings")]
    public class DSMonSettings
    {
        /// <summary>
        /// Value name of the startup entry written under the Run key.
        /// </summary>
        private const string STR_DiskSpaceMonitorName = "Disk Space Monitor";
        /// <summary>
        /// Root subkey under HKEY_LOCAL_MACHINE; the drive list lives in its Drives child key.
        /// </summary>
        private const string STR_RootKey = @"Software\DSMon";
        /// <summary>
        /// The per-machine Run key, whose values Windows launches at logon.
        /// </summary>
        private const string STR_StartupKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Backing fields. Persistence goes through the public properties, never through these
        /// fields directly.
        /// </summary>
        private string _HtmlTargetFile;
        private string _HtmlTemplateFile;
        private string _HtmlHeaderFile;
        private string _HtmlFooterFile;
        private bool _EnableHtmlOutput;
        private RefreshPeriodUnit _RefreshUnit;
        private List<DSMonItem> _MonitoredDisks;
        private int _PopupDuration;
        private bool _DisplayPopup;
        /// <summary>
        /// WriteSettings reads this field directly, after saving, to add or remove the Run key
        /// entry.
        /// </summary>
        private bool _RunOnStartup;
        private bool _SaveSettingsOnExit;
        private string _SMTPServer;
        private int _Port;
        private string _Username;
        /// <summary>
        /// Kept in plain text in memory; only the registry copy is encrypted.
        /// </summary>
        private string _Password;
        private string _Sender;
        private string _Recipient;
        private string _Subject;
        private bool _Login;
        /// <summary>
        /// Exposed as Threshold, with its unit exposed as ThresholdUnit; those property names are
        /// the registry value names.
        /// </summary>
        private int _FreeSpaceThreshold;
        private ThresholdUnit _FreeSpaceThresholdUnit;
        /// <summary>
        /// Exposed as DisplayUnit, which is also its registry value name.
        /// </summary>
        private DiskSpaceUnit _DiskSpaceUnit;
        private bool _PeriodicReports;
        private bool _PeriodicAlerts;
        private bool _PeriodicHTML;
        private bool _ScheduledHTML;
        private bool _ScheduledReports;
        private bool _ScheduledAlerts;
        private bool _AudibleAlert;
        private bool _RunFileOnAlert;
        private int _AlertPeriod;
        private int _ReportPeriod;
        private int _RefreshPeriod;
        private int _HtmlPeriod;
        private string _AlertFilename;
        private PeriodUnit _ReportPeriodUnit;
        private PeriodUnit _AlertPeriodUnit;
        private PeriodUnit _HTMLPeriodUnit;
        private DayRange _ReportScheduleUnit;
        private DayRange _AlertScheduleUnit;
        private DayRange _HtmlScheduleUnit;
        private DayHour _ReportSchedule;
        private DayHour _AlertSchedule;
        private DayHour _HtmlSchedule;

        /// <summary>
        /// Each property's name doubles as its registry value name. Renaming a property leaves its
        /// previously saved value unread, so the default is used instead.
        /// </summary>
        [System.Xml.Serialization.XmlElement("EnableHtmlOutput"), DSMonSettingType(DSMonSettingTypes.HTML)]
        public bool EnableHtmlOutput
        {
            get { return _EnableHtmlOutput; }
            set { _EnableHtmlOutput = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlFooterFile"), DSMonSettingType(DSMonSettingTypes.HTML)]
        public string HtmlFooterFile
        {
            get { return _HtmlFooterFile; }
            set { _HtmlFooterFile = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlHeaderFile"), DSMonSettingType(DSMonSettingTypes.HTML)]
        public string HtmlHeaderFile
        {
            get { return _HtmlHeaderFile; }
            set { _HtmlHeaderFile = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlTemplateFile"), DSMonSettingType(DSMonSettingTypes.HTML)]
        public string HtmlTemplateFile
        {
            get { return _HtmlTemplateFile; }
            set { _HtmlTemplateFile = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlTargetFile"), DSMonSettingType(DSMonSettingTypes.HTML)]
        public string HtmlTargetFile
        {
            get { return _HtmlTargetFile; }
            set { _HtmlTargetFile = value; }
        }

        /// <summary>
        /// Like every bool in this class, these flags are stored as the text True or False rather
        /// than as a DWORD.
        /// </summary>
        [System.Xml.Serialization.XmlElement("PeriodicAlerts"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool PeriodicAlerts
        {
            get { return _PeriodicAlerts; }
            set { _PeriodicAlerts = value; }
        }

        [System.Xml.Serialization.XmlElement("ScheduledAlerts"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool ScheduledAlerts
        {
            get { return _ScheduledAlerts; }
            set { _ScheduledAlerts = value; }
        }

        [System.Xml.Serialization.XmlElement("ScheduledReports"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool ScheduledReports
        {
            get { return _ScheduledReports; }
            set { _ScheduledReports = value; }
        }

        [System.Xml.Serialization.XmlElement("PeriodicReports"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool PeriodicReports
        {
            get { return _PeriodicReports; }
            set { _PeriodicReports = value; }
        }

        [System.Xml.Serialization.XmlElement("ScheduledHTML"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool ScheduledHTML
        {
            get { return _ScheduledHTML; }
            set { _ScheduledHTML = value; }
        }

        [System.Xml.Serialization.XmlElement("PeriodicHTML"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool PeriodicHTML
        {
            get { return _PeriodicHTML; }
            set { _PeriodicHTML = value; }
        }

        /// <summary>
        /// Enum-typed properties are written as DWORDs holding the member's numeric value, so
        /// reordering an enum's members changes what saved settings mean.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AlertPeriodUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public PeriodUnit AlertPeriodUnit
        {
            get { return _AlertPeriodUnit; }
            set { _AlertPeriodUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("AlertScheduleUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayRange AlertScheduleUnit
        {
            get { return _AlertScheduleUnit; }
            set { _AlertScheduleUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("ReportPeriodUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public PeriodUnit ReportPeriodUnit
        {
            get { return _ReportPeriodUnit; }
            set { _ReportPeriodUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("ReportScheduleUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayRange ReportScheduleUnit
        {
            get { return _ReportScheduleUnit; }
            set { _ReportScheduleUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("HTMLPeriodUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public PeriodUnit HTMLPeriodUnit
        {
            get { return _HTMLPeriodUnit; }
            set { _HTMLPeriodUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlScheduleUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayRange HtmlScheduleUnit
        {
            get { return _HtmlScheduleUnit; }
            set { _HtmlScheduleUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("AlertFilename"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public string AlertFilename
        {
            get { return _AlertFilename; }
            set { _AlertFilename = value; }
        }
        
        [System.Xml.Serialization.XmlElement("RefreshPeriod"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public int RefreshPeriod
        {
            get { return _RefreshPeriod; }
            set { _RefreshPeriod = value; }
        }

        [System.Xml.Serialization.XmlElement("RefreshUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public RefreshPeriodUnit RefreshUnit
        {
            get { return _RefreshUnit; }
            set { _RefreshUnit = value; }
        }

        [System.Xml.Serialization.XmlElement("ReportPeriod"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public int ReportPeriod
        {
            // Defaults to 7 with unit Days; AlertPeriod and HtmlPeriod default to 30 Minutes.
            get { return _ReportPeriod; }
            set { _ReportPeriod = value; }
        }

        [System.Xml.Serialization.XmlElement("ReportSchedule"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayHour ReportSchedule
        {
            get { return _ReportSchedule; }
            set { _ReportSchedule = value; }
        }

        [System.Xml.Serialization.XmlElement("AlertPeriod"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public int AlertPeriod
        {
            get { return _AlertPeriod; }
            set { _AlertPeriod = value; }
        }

        [System.Xml.Serialization.XmlElement("AlertSchedule"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayHour AlertSchedule
        {
            get { return _AlertSchedule; }
            set { _AlertSchedule = value;}
        }

        [System.Xml.Serialization.XmlElement("HtmlPeriod"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public int HtmlPeriod
        {
            get { return _HtmlPeriod; }
            set { _HtmlPeriod = value; }
        }

        [System.Xml.Serialization.XmlElement("HtmlSchedule"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DayHour HtmlSchedule
        {
            get { return _HtmlSchedule; }
            set { _HtmlSchedule = value; }
        }

        [System.Xml.Serialization.XmlElement("RunFileOnAlert"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool RunFileOnAlert
        {
            get { return _RunFileOnAlert; }
            set { _RunFileOnAlert = value; }
        }

        [System.Xml.Serialization.XmlElement("AudibleAlert"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public bool AudibleAlert
        {
            get { return _AudibleAlert; }
            set { _AudibleAlert = value; }
        }

        /// <summary>
        /// The property and its type share a name; the registry value is ThresholdUnit, while the
        /// backing field is _FreeSpaceThresholdUnit.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ThresholdUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public ThresholdUnit ThresholdUnit
        {
            get { return _FreeSpaceThresholdUnit; }
            set { _FreeSpaceThresholdUnit = value; }
        }

        /// <summary>
        /// Stored under the name Threshold; it defaults to 10 with unit Percentage.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Threshold"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public int Threshold
        {
            get { return _FreeSpaceThreshold; }
            set { _FreeSpaceThreshold = value; }
        }

        [System.Xml.Serialization.XmlElement("DisplayUnit"), DSMonSettingType(DSMonSettingTypes.Notifications)]
        public DiskSpaceUnit DisplayUnit
        {
            get { return _DiskSpaceUnit; }
            set { _DiskSpaceUnit = value; }
        }

        /// <summary>
        /// Int properties go to the registry as DWORDs and come back as Int32, so they load without
        /// conversion.
        /// </summary>
        [System.Xml.Serialization.XmlElement("PopupDuration"), DSMonSettingType(DSMonSettingTypes.Options)]
        public int PopupDuration
        {
            get { return _PopupDuration; }
            set { _PopupDuration = value; }
        }

        [System.Xml.Serialization.XmlElement("DisplayPopup"), DSMonSettingType(DSMonSettingTypes.Options)]
        public bool DisplayPopup
        {
            get { return _DisplayPopup; }
            set { _DisplayPopup = value; }
        }

        [System.Xml.Serialization.XmlElement("RunOnStartup"), DSMonSettingType(DSMonSettingTypes.Options)]
        public bool RunOnStartup
        {
            get { return _RunOnStartup; }
            set { _RunOnStartup = value; }
        }

        [System.Xml.Serialization.XmlElement("SaveSettingsOnExit"), DSMonSettingType(DSMonSettingTypes.Options)]
        public bool SaveSettingsOnExit
        {
            get { return _SaveSettingsOnExit; }
            set { _SaveSettingsOnExit = value; }
        }

        /// <summary>
        /// Among these Email settings, any string left null is skipped on save.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Login"), DSMonSettingType(DSMonSettingTypes.Email)]
        public bool Login
        {
            get { return _Login; }
            set { _Login = value; }
        }

        [System.Xml.Serialization.XmlElement("Subject"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        [System.Xml.Serialization.XmlElement("Recipient"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string Recipient
        {
            get { return _Recipient; }
            set { _Recipient = value; }
        }

        [System.Xml.Serialization.XmlElement("Sender"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }

        /// <summary>
        /// Written to the registry encrypted for this machine (DPAPI) and kept as base64 text.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Password"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        [System.Xml.Serialization.XmlElement("Username"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        /// <summary>
        /// Defaults to 25 in the constructor, the standard SMTP port.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Port"), DSMonSettingType(DSMonSettingTypes.Email)]
        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        [System.Xml.Serialization.XmlElement("SMTPServer"), DSMonSettingType(DSMonSettingTypes.Email)]
        public string SMTPServer
        {
            get { return _SMTPServer; }
            set { _SMTPServer = value; }
        }
        
        /// <summary>
        /// Has no setter, so both reflection loops skip it; the list is saved separately under the
        /// Drives subkey as one string per item.
        /// </summary>
        [System.Xml.Serialization.XmlElement("MonitoredDisks")]
        public List<DSMonItem> MonitoredDisks
        {
            get
            {
                return _MonitoredDisks;
            }
        }

        /// <summary>
        /// These defaults remain for any setting that the registry lacks or that fails to load in
        /// ReadSettings.
        /// </summary>
        public DSMonSettings()
        {
            Port = 25;
            Threshold = 10;
            // The namespace prefix names the enum type, because the property being set is also
            // called ThresholdUnit.
            this.ThresholdUnit = DSMon.ThresholdUnit.Percentage;
            DisplayUnit = DiskSpaceUnit.GB;
            ReportPeriod = 7;
            ReportPeriodUnit = PeriodUnit.Days;
            AlertPeriod = 30;
            AlertPeriodUnit = PeriodUnit.Minutes;
            RefreshUnit = RefreshPeriodUnit.Seconds;
            RefreshPeriod = 30;
            DisplayPopup = true;
            PopupDuration = 15;
            HtmlPeriod = 30;
            HTMLPeriodUnit = PeriodUnit.Minutes;
            SaveSettingsOnExit = true;
            // Created once and never replaced; ReadSettings appends into it through the getter.
            _MonitoredDisks = new List<DSMonItem>();
            // All three schedules default to hour 00 in the AM range.
            AlertSchedule = DayHour.H00;
            ReportSchedule = DayHour.H00;
            HtmlSchedule = DayHour.H00;
            AlertScheduleUnit = DayRange.AM;
            ReportScheduleUnit = DayRange.AM;
            HtmlScheduleUnit = DayRange.AM;
        }

        /// <summary>
        /// Adds or removes this program's value in the machine Run key, and needs write access to
        /// HKEY_LOCAL_MACHINE. A missing Run key makes the call do nothing, and because false is
        /// passed to DeleteValue, a missing entry is not an error.
        /// </summary>
        private static void RunOnWindowsStartup(bool runOnStartup)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(STR_StartupKey, true);
            if (rk == null) return;
            else if (runOnStartup)
            {
                // The launch command is the entry assembly's full path followed by the /M switch.
                rk.SetValue(STR_DiskSpaceMonitorName, Assembly.GetEntryAssembly().Location + " /M", RegistryValueKind.String);
            }
            else
                rk.DeleteValue(STR_DiskSpaceMonitorName, false);
            rk.Close();
        }

        /// <summary>
        /// Builds a default instance, then overwrites properties one at a time from the registry.
        /// Any single value that is missing, of the wrong type or unreadable keeps its default and
        /// does not stop the others from loading.
        /// </summary>
        public static DSMonSettings ReadSettings()
        {
            DSMonSettings s = new DSMonSettings();
            // CreateSubKey opens the key or creates it, so a first run finds an empty key and
            // returns pure defaults; an access failure here is not caught.
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(STR_RootKey);
            // Only writable public properties are loaded, which excludes MonitoredDisks.
            PropertyInfo[] pInfo = s.GetType().GetProperties();
            foreach (PropertyInfo pi in pInfo)
            {
                if (pi.CanWrite)
                {
                    try
                    {
                        // GetValue returns null for an absent name, which leaves the default in
                        // place.
                        object val = rk.GetValue(pi.Name);
                        if (val != null)
                        {
                            // A password that does not decrypt is one stored as plain text.
                            if (pi.Name == "Password")
                            {
                                try
                                {
                                    // Reverses WriteSettings: base64 text to bytes, then
                                    // machine-scope DPAPI decryption, then UTF-8 text. If any step
                                    // throws, val stays the raw stored string.
                                    val = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String((string)val), null, DataProtectionScope.LocalMachine));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Bools were saved as the strings True and False, so a string compare
                            // restores them. Any other text yields false, and a non-string value
                            // throws and is ignored.
                            if (pi.PropertyType == typeof(bool))
                            {
                                pi.SetValue(s, (string)val == "True", null);
                            }
                            else
                                pi.SetValue(s, val, null);
                        }
                    }
                    catch (Exception)
                    { 
                    }
                }
            }
            rk.Close();
            rk = Registry.LocalMachine.CreateSubKey(STR_RootKey + @"\Drives");
            // Values are read by the index names 0 to ValueCount-1, matching the contiguous names
            // WriteSettings creates; for example, values named 0, 1 and 2 become three items in
            // that order.
            for (int i = 0; i < rk.ValueCount; i++)
            {
                try
                {
                    object value = rk.GetValue(i.ToString());
                    // If reading or DSMonItem.Parse throws, only that one entry is dropped.
                    s.MonitoredDisks.Add(DSMonItem.Parse((string)value));
                }
                catch (Exception)
                { 
                }
            }
            rk.Close();
            return s;
        }

        /// <summary>
        /// Saves every writable non-null property under the root key, then the drive list, then the
        /// startup entry. A null string property leaves whatever value was stored there before.
        /// </summary>
        public static void WriteSettings(DSMonSettings settings)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(STR_RootKey);

            PropertyInfo[] pInfo = settings.GetType().GetProperties();
            foreach (PropertyInfo pi in pInfo)
            {
                if (pi.CanWrite)
                {
                    object val = pi.GetValue(settings, null);
                    // The Password branch below encrypts with machine-scope DPAPI and
                    // base64-encodes the bytes, so the value can be decrypted under any account on
                    // this computer but not on another one.
                    if (val != null)
                    {
                        // Enums are detected by their base type Enum and forced to DWORD. For
                        // other values SetValue chooses the kind: DWORD for int, and string text
                        // for bool and string.
                        if (pi.PropertyType.BaseType == typeof(Enum))
                            rk.SetValue(pi.Name, val, RegistryValueKind.DWord);
                        else if (pi.Name == "Password")
                            rk.SetValue(pi.Name, Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes((string)val), null, DataProtectionScope.LocalMachine)));
                        else
                            rk.SetValue(pi.Name, val);
                    }
                }
            }
            rk.Close();

            // The Drives subkey is emptied first, so a shorter list leaves no stale higher indices
            // for ReadSettings to pick up.
            rk = Registry.LocalMachine.CreateSubKey(STR_RootKey + @"\Drives");
            string[] valueNames = rk.GetValueNames();
            foreach (string vn in valueNames)
            {
                rk.DeleteValue(vn, false);
            }
            // Items get the contiguous names 0 to Count-1, each holding the item's ToString text,
            // which is the form ReadSettings hands back to DSMonItem.Parse.
            for (int i = 0; i < settings.MonitoredDisks.Count; i++)
            {
                rk.SetValue(i.ToString(), settings.MonitoredDisks[i].ToString());
            }
            rk.Close();
            // The Run key is updated last, after both settings keys are closed.
            RunOnWindowsStartup(settings._RunOnStartup);
        }
    }
}
