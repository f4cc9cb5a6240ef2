/*
 * Runs DSMonEngine without a window against the temp folder's drive. The tests check that a
 * refresh alerts only for the drive past its threshold, runs the alert file and writes the page,
 * and that the page is built from header, repeated block and footer. They also catch test and
 * periodic mails in SmtpSink, check that timers stay off unless enabled, and check that
 * UpdateMonitoredDrive replaces or adds by DriveValue. Most tests start the engine, wait on an
 * event or a timeout, and stop it before asserting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DSMon.Lib;
using Xunit;

namespace DSMon.Tests
{
    public class EngineTests
    {
        private static readonly string Root = Path.GetPathRoot(Path.GetTempPath());

        /// <summary>
        /// Percent thresholds give fixed outcomes: 100 fires unless the drive is entirely free, and
        /// 0 never fires.
        /// </summary>
        private static DSMonItem Drive(long thresholdPercent, string description)
        {
            DSMonItem item = new DSMonItem(Root, DiskSpaceUnit.GB, thresholdPercent, ThresholdUnit.Percentage);
            item.Description = description;
            return item;
        }

        private static string NewFolder()
        {
            // A fresh folder per call, so scripts and pages from different tests never meet.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// An engine with one drive past its threshold and one not, mailing to the sink.
        /// </summary>
        private static DSMonEngine MailEngine(SmtpSink sink)
        {
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.Sender = "dsmon@localhost";
            engine.Settings.Recipient = "admin@localhost";
            engine.Settings.SMTPServer = "127.0.0.1";
            engine.Settings.Port = sink.Port;
            engine.UpdateMonitoredDrive(Drive(100, "past"));
            // Added straight to the list because both drives share the same DriveValue, and
            // UpdateMonitoredDrive would replace the first.
            engine.MonitoredDisks.Add(Drive(0, "not past"));
            return engine;
        }

        [Fact]
        public void RefreshAlertsForTheDrivePastItsThresholdRunsTheFileAndWritesThePage()
        {
            string folder = NewFolder();
            string script = Path.Combine(folder, "alert.sh");
            // The alert file is a shell script that creates a marker file, so its run can be
            // checked afterwards.
            File.WriteAllText(script, "#!/bin/sh\ntouch \"" + folder + "/ran\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.RefreshPeriod = 1;
            engine.Settings.RunFileOnAlert = true;
            engine.Settings.AlertFilename = script;
            engine.Settings.EnableHtmlOutput = true;
            engine.Settings.HtmlTargetFile = Path.Combine(folder, "page.html");
            engine.UpdateMonitoredDrive(Drive(100, "past"));
            engine.MonitoredDisks.Add(Drive(0, "not past"));
            List<DSMonAlertEventArgs> alerts = new List<DSMonAlertEventArgs>();
            ManualResetEvent raised = new ManualResetEvent(false);
            engine.Alert += (sender, e) => { alerts.Add(e); raised.Set(); };

            engine.Start();
            // Waits up to five seconds for the first alert.
            Assert.True(raised.WaitOne(5000));
            engine.Stop();

            Assert.Equal("Disk Space Monitor Alert", alerts[0].Title);
            Assert.StartsWith("You are running out of space on drive " + Root, alerts[0].Text);
            // Two drives are monitored, but only the one past its threshold appears in the text.
            Assert.Single(Regex.Matches(alerts[0].Text, "running out of space").Cast<Match>());
            Assert.True(File.Exists(engine.Settings.HtmlTargetFile));
            // The script runs in its own process, so the marker is polled for up to 50 × 100 ms.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(folder, "ran")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(folder, "ran")));
        }

        [Fact]
        public void RefreshRaisesNoAlertWhenNoDriveIsPastItsThreshold()
        {
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.RefreshPeriod = 1;
            engine.UpdateMonitoredDrive(Drive(0, "not past"));
            bool raised = false;
            engine.Alert += (sender, e) => raised = true;

            engine.Start();
            // Leaves the engine running for 2.5 s with a drive that can never trip.
            Thread.Sleep(2500);
            engine.Stop();

            Assert.False(raised);
        }

        [Fact]
        public void HtmlPageRepeatsTheAlertBlockForEachDriveBetweenHeaderAndFooter()
        {
            string folder = NewFolder();
            DSMonEngine engine = new DSMonEngine();
            engine.Settings.HtmlHeaderFile = Path.Combine(folder, "header.html");
            engine.Settings.HtmlTemplateFile = Path.Combine(folder, "template.html");
            engine.Settings.HtmlFooterFile = Path.Combine(folder, "footer.html");
            engine.Settings.HtmlTargetFile = Path.Combine(folder, "page.html");
            File.WriteAllText(engine.Settings.HtmlHeaderFile, "<html>\n");
            // The block between the BEGIN and END comments is repeated once per drive; [%Unknown%]
            // names no value.
            File.WriteAllText(engine.Settings.HtmlTemplateFile, "<table>\n<!--[%-BEGIN-ALERT-BLOCK-%]-->\n<tr>[%Drive%]|[%Description%]|[%FreeSpace%]|[%Threshold%]|[%Unknown%]</tr>\n<!--[%-END-ALERT-BLOCK-%]-->\n</table>\n");
            File.WriteAllText(engine.Settings.HtmlFooterFile, "</html>\n");
            DSMonItem first = Drive(100, "first");
            DSMonItem second = Drive(0, "second");
            engine.UpdateMonitoredDrive(first);
            engine.MonitoredDisks.Add(second);

            engine.GenerateHtmlFile();
            // Both drives are listed in order, past their threshold or not. The marker comments
            // and their adjoining line breaks are dropped, rows follow each other with nothing
            // between, the unknown placeholder comes out empty, and the threshold shows as "100
            // %".
            Assert.Equal("<html>\n<table>\n<tr>" + Root + "|first|" + first.FreeSpace + "|100 %|</tr><tr>" + Root + "|second|" + second.FreeSpace + "|0 %|</tr>\n</table>\n</html>\n", File.ReadAllText(engine.Settings.HtmlTargetFile));

            File.Delete(engine.Settings.HtmlTemplateFile);
            // With no template file, the page is just the header followed by the footer.
            engine.GenerateHtmlFile();
            Assert.Equal("<html>\n</html>\n", File.ReadAllText(engine.Settings.HtmlTargetFile));
        }

        [Fact]
        public void TestMailIsSentOnlyWithASender()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                DSMonEngine engine = MailEngine(sink);
                engine.Settings.Subject = "Disk space";
                // TestSMTPClient sends one message with the set subject and reports success.
                Assert.True(engine.TestSMTPClient());
                string[] messages = sink.WaitFor(1, TimeSpan.FromSeconds(5));
                Assert.Single(messages);
                Assert.Contains("Subject: Disk space", messages[0]);
                Assert.Contains("Test message", messages[0]);

                engine.Settings.Sender = "";
                // With an empty sender it reports failure and sends nothing, so after waiting a
                // second for a second message the sink still holds one.
                Assert.False(engine.TestSMTPClient());
                Assert.Single(sink.WaitFor(2, TimeSpan.FromSeconds(1)));
            }
        }

        [Fact]
        public void PeriodicTimersMailTheReportAndTheAlertAndRaiseGenerateHtml()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                DSMonEngine engine = MailEngine(sink);
                engine.Settings.PeriodicReports = true;
                // Every period is one minute, so the 75 s wait below covers each timer's first
                // tick.
                engine.Settings.ReportPeriod = 1;
                engine.Settings.ReportPeriodUnit = PeriodUnit.Minutes;
                engine.Settings.PeriodicAlerts = true;
                engine.Settings.AlertPeriod = 1;
                engine.Settings.AlertPeriodUnit = PeriodUnit.Minutes;
                engine.Settings.PeriodicHTML = true;
                engine.Settings.HtmlPeriod = 1;
                engine.Settings.HTMLPeriodUnit = PeriodUnit.Minutes;
                ManualResetEvent html = new ManualResetEvent(false);
                engine.GenerateHTML += (sender, e) => html.Set();

                engine.Start();
                string[] messages = sink.WaitFor(2, TimeSpan.FromSeconds(75));
                bool htmlRaised = html.WaitOne(5000);
                engine.Stop();

                string report = messages.Single(m => m.Contains("Report"));
                // The report lists both drives, while the alert lists only the one past its
                // threshold.
                Assert.Equal(2, Regex.Matches(report, "Drive: " + Regex.Escape(Root)).Count);
                Assert.Contains("Free Space: ", report);
                string alert = messages.Single(m => m.Contains("Alert"));
                Assert.Single(Regex.Matches(alert, "Drive: ").Cast<Match>());
                Assert.True(htmlRaised);
            }
        }

        [Fact]
        public void TimersStayOffWhenTheirOptionsAreOff()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                DSMonEngine engine = MailEngine(sink);
                bool htmlRaised = false;
                engine.GenerateHTML += (sender, e) => htmlRaised = true;

                engine.Start();
                // Nothing may arrive within three seconds when no periodic option is set.
                string[] messages = sink.WaitFor(1, TimeSpan.FromSeconds(3));
                engine.Stop();

                Assert.Empty(messages);
                Assert.False(htmlRaised);
            }
        }

        [Fact]
        public void UpdateMonitoredDriveReplacesTheSameDriveAndAddsANewOne()
        {
            DSMonEngine engine = new DSMonEngine();
            // The parameterless constructor reads no drive, so made-up drive values are accepted.
            DSMonItem first = new DSMonItem { DriveValue = "A" };
            DSMonItem other = new DSMonItem { DriveValue = "B" };
            DSMonItem replacement = new DSMonItem { DriveValue = "A" };
            engine.UpdateMonitoredDrive(first);
            engine.UpdateMonitoredDrive(other);
            engine.UpdateMonitoredDrive(replacement);
            // Compares by reference and order: the replacement takes the first item's place, ahead
            // of the other.
            Assert.Equal(new[] { replacement, other }, engine.MonitoredDisks);
        }
    }
}
