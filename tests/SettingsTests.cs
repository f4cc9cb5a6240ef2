/*
 * Exercises settings storage: a save and load through the registry, including the startup Run
 * entry; export and import of XML by settings group, with rejection of unknown content; round
 * trips of command objects through XmlSerializer; and EnumHelper's period and description lookups.
 * The registry tests write to the local machine hive, and the XML tests go through strings by way
 * of Export and Import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using DSMon.Lib;
using Microsoft.Win32;
using Xunit;

namespace DSMon.Tests
{
    public class SettingsTests
    {
        private static readonly string Root = Path.GetPathRoot(Path.GetTempPath());

        private static DSMonItem Drive(string description)
        {
            DSMonItem item = new DSMonItem(Root, DiskSpaceUnit.MB, 20, ThresholdUnit.GB);
            item.Description = description;
            return item;
        }

        private static void AssertIsDriveSystem(DSMonItem drive)
        {
            Assert.Equal(Root, drive.DriveValue);
            Assert.Equal(20, drive.ThresholdValue);
            Assert.Equal(ThresholdUnit.GB, drive.ThresholdUnit);
            Assert.Equal(DiskSpaceUnit.MB, drive.DisplayUnit);
            Assert.Equal("System", drive.Description);
        }

        /// <summary>
        /// Writes the chosen groups to a string; disposing the writer flushes it before the text is
        /// read.
        /// </summary>
        private static string Export(DSMonSettings settings, DSMonSettingTypes types)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                DSMonXmlSaver.Save(settings, writer, types);
            }
            return text.ToString();
        }

        private static DSMonXmlLoader Import(string xml)
        {
            return DSMonXmlLoader.Load(XmlReader.Create(new StringReader(xml)));
        }

        /// <summary>
        /// Serializes the value and reads it back, so only what XmlSerializer carries survives.
        /// </summary>
        private static T SerializeAndBack<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter text = new StringWriter();
            serializer.Serialize(text, value);
            return (T)serializer.Deserialize(new StringReader(text.ToString()));
        }

        [Fact]
        public void RegistryKeepsSettingsAndDrivesAsSaved()
        {
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.SMTPServer = "smtp.localdomain";
            engine.Settings.Port = 2525;
            engine.Settings.Login = true;
            engine.Settings.Password = "s3cret";
            engine.Settings.SaveSettingsOnExit = false;
            engine.Settings.ThresholdUnit = ThresholdUnit.MB;
            engine.Settings.AlertSchedule = DayHour.H09;
            engine.Settings.AlertScheduleUnit = DayRange.PM;
            engine.MonitoredDisks.Add(Drive("System"));
            // A description with a pipe checks that the stored drive line keeps it whole.
            engine.MonitoredDisks.Add(Drive("Second | copy"));
            engine.SaveSettings();

            // A second engine, so nothing is shared with the one that saved.
            DSMonEngine loaded = new DSMonEngine();
            loaded.LoadSettings();
            Assert.Equal("smtp.localdomain", loaded.Settings.SMTPServer);
            Assert.Equal(2525, loaded.Settings.Port);
            Assert.True(loaded.Settings.Login);
            Assert.Equal("s3cret", loaded.Settings.Password);
            // The stored Password value must not contain the plain text.
            Assert.DoesNotContain("s3cret", (string)Registry.LocalMachine.OpenSubKey(@"Software\DSMon").GetValue("Password"));
            Assert.False(loaded.Settings.SaveSettingsOnExit);
            Assert.Equal(ThresholdUnit.MB, loaded.Settings.ThresholdUnit);
            Assert.Equal(DayHour.H09, loaded.Settings.AlertSchedule);
            Assert.Equal(DayRange.PM, loaded.Settings.AlertScheduleUnit);
            Assert.Equal(new[] { "System", "Second | copy" }, loaded.MonitoredDisks.Select(d => d.Description));
            Assert.Equal(20, loaded.MonitoredDisks[0].ThresholdValue);

            // The reloaded engine already held two drives and shows one after this. So the save
            // drops the removed entry, and the load replaces the list rather than appending to it.
            engine.MonitoredDisks.RemoveAt(1);
            engine.SaveSettings();
            loaded.LoadSettings();
            Assert.Equal(new[] { "System" }, loaded.MonitoredDisks.Select(d => d.Description));
        }

        [Fact]
        public void RunOnStartupWritesAndRemovesTheRunEntry()
        {
            const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Makes sure the Run key exists before SaveSettings writes to it.
            Registry.LocalMachine.CreateSubKey(RunKey).Close();
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.RunOnStartup = true;
            engine.SaveSettings();
            // The entry is the program's path followed by /M, so a start at logon opens minimised.
            Assert.Equal(Assembly.GetEntryAssembly().Location + " /M", Registry.LocalMachine.OpenSubKey(RunKey).GetValue("Disk Space Monitor"));

            engine.Settings.RunOnStartup = false;
            engine.SaveSettings();
            Assert.Null(Registry.LocalMachine.OpenSubKey(RunKey).GetValue("Disk Space Monitor"));
        }

        [Fact]
        public void ExportedGroupsAndDrivesImportAndOverwriteOnlyTheGroupsAsked()
        {
            DSMonSettings settings = new DSMonSettings();
            settings.Sender = "dsmon@localhost";
            settings.PopupDuration = 5;
            settings.EnableHtmlOutput = true;
            settings.MonitoredDisks.Add(Drive("System"));

            DSMonXmlLoader loader = Import(Export(settings, DSMonSettingTypes.Email | DSMonSettingTypes.Options | DSMonSettingTypes.Drives));
            Assert.Equal(DSMonSettingTypes.Email | DSMonSettingTypes.Options | DSMonSettingTypes.Drives, loader.SettingTypes);
            DSMonSettings target = new DSMonSettings();
            // Only groups both exported and asked for are applied. Email sets Sender; Options was
            // not asked, so PopupDuration keeps its default of 15; HTML was asked but not
            // exported, so EnableHtmlOutput stays false.
            loader.OverwriteSettings(target, DSMonSettingTypes.Email | DSMonSettingTypes.HTML);
            Assert.Equal("dsmon@localhost", target.Sender);
            Assert.Equal(15, target.PopupDuration);
            Assert.False(target.EnableHtmlOutput);
            // Drives are read whatever mask is later given to OverwriteSettings.
            AssertIsDriveSystem(Assert.Single(loader.Drives));

            loader = Import(Export(settings, DSMonSettingTypes.All));
            loader.OverwriteSettings(target, DSMonSettingTypes.All);
            Assert.Equal(5, target.PopupDuration);
            Assert.True(target.EnableHtmlOutput);
            // A file without the drives group gives null Drives, not an empty list.
            Assert.Null(Import(Export(settings, DSMonSettingTypes.AllSettings)).Drives);
        }

        [Fact]
        public void ImportRejectsUnknownElementsAndVersionsAndSkipsMissingDrives()
        {
            DSMonSettings settings = new DSMonSettings();
            settings.MonitoredDisks.Add(Drive("System"));
            string xml = Export(settings, DSMonSettingTypes.All);

            // An unknown element and a version other than 1.0 throw XmlException, but a drive that
            // does not exist is skipped, leaving an empty list.
            Assert.Throws<XmlException>(() => Import(xml.Replace("<Drives>", "<Unknown /><Drives>")));
            Assert.Throws<XmlException>(() => Import(xml.Replace("Version=\"1.0\"", "Version=\"2.0\"")));
            Assert.Empty(Import(xml.Replace("<DriveValue>" + Root + "<", "<DriveValue>no-such-drive<")).Drives);
        }

        [Fact]
        public void CommandsKeepSettingsDrivesAndTextThroughXmlSerializer()
        {
            // The command must carry nested settings, an enum and a drive list through
            // XmlSerializer.
            UpdateSettingsCommand command = new UpdateSettingsCommand();
            command.Settings = new DSMonSettings();
            command.Settings.Subject = "Disk space";
            command.Settings.ThresholdUnit = ThresholdUnit.GB;
            command.Settings.MonitoredDisks.Add(Drive("System"));
            DSMonSettings back = SerializeAndBack(command).Settings;
            Assert.Equal("Disk space", back.Subject);
            Assert.Equal(ThresholdUnit.GB, back.ThresholdUnit);
            AssertIsDriveSystem(Assert.Single(back.MonitoredDisks));

            AlertCommand alert = new AlertCommand();
            alert.Text = "You are running out of space on drive " + Root;
            Assert.Equal(alert.Text, SerializeAndBack(alert).Text);
        }

        [Fact]
        public void EnumHelperGivesPeriodsInMilliseconds()
        {
            // Each unit becomes milliseconds; for example, a week is 7 × 86400000 = 604800000.
            Assert.Equal(1000, EnumHelper.GetPeriodInMilliseconds(RefreshPeriodUnit.Seconds));
            Assert.Equal(60000, EnumHelper.GetPeriodInMilliseconds(RefreshPeriodUnit.Minutes));
            Assert.Equal(3600000, EnumHelper.GetPeriodInMilliseconds(RefreshPeriodUnit.Hours));
            Assert.Equal(60000, EnumHelper.GetPeriodInMilliseconds(PeriodUnit.Minutes));
            Assert.Equal(3600000, EnumHelper.GetPeriodInMilliseconds(PeriodUnit.Hours));
            Assert.Equal(86400000, EnumHelper.GetPeriodInMilliseconds(PeriodUnit.Days));
            Assert.Equal(604800000, EnumHelper.GetPeriodInMilliseconds(PeriodUnit.Weeks));
        }

        [Fact]
        public void EnumHelperListsValuesWithTheirDescriptions()
        {
            Assert.Equal("%", EnumHelper.GetDescription(ThresholdUnit.Percentage));
            // ToList gives pairs of enum value and description in declaration order.
            Assert.Equal(new[] { new KeyValuePair<Enum, string>(DayRange.AM, "AM"), new KeyValuePair<Enum, string>(DayRange.PM, "PM") }, EnumHelper.ToList(typeof(DayRange)).Cast<KeyValuePair<Enum, string>>());
            Assert.Equal(new[] { "%", "MB", "GB" }, EnumHelper.ToList(typeof(ThresholdUnit)).Cast<KeyValuePair<Enum, string>>().Select(p => p.Value));
        }
    }
}
