/*
 * Builds a window with a read-only log box and a tray icon, creates the engine bound to that
 * window, and loads its saved settings before applying any settings files named on the command
 * line. Alert and GenerateHTML handlers are attached next, and the engine starts from the window's
 * Load event. After the message loop ends, the engine is stopped, settings are saved if asked, and
 * the tray icon is removed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DSMon.Lib;

namespace DSMon
{
    static class Program
    {
        /// <summary>
        /// DSMon.exe [/M] [settings-file]: /M starts the window minimised, and a settings file is
        /// imported over the registry's settings.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "Disk Space Monitor";
            TextBox log = new TextBox();
            log.Multiline = true;
            log.ReadOnly = true;
            log.ScrollBars = ScrollBars.Vertical;
            log.Dock = DockStyle.Fill;
            form.Controls.Add(log);
            NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = form.Text;
            notifyIcon.Visible = true;

            DSMonEngine engine = new DSMonEngine(form);
            // Registry settings load first so that each file argument, applied in order,
            // overwrites them; a later file wins over an earlier one.
            engine.LoadSettings();
            foreach (string arg in args)
            {
                // /M matches in any case and is never treated as a file name.
                if (arg.Equals("/M", StringComparison.OrdinalIgnoreCase))
                {
                    form.WindowState = FormWindowState.Minimized;
                    continue;
                }
                try
                {
                    DSMonXmlLoader loader;
                    using (XmlReader reader = XmlReader.Create(arg))
                    {
                        loader = DSMonXmlLoader.Load(reader);
                    }
                    // The mask is All, so every group the file holds replaces the engine's values,
                    // and groups missing from the file are left as they were.
                    loader.OverwriteSettings(engine.Settings, DSMonSettingTypes.All);
                    // Drives is null when the file was saved without the drives group.
                    if (loader.Drives != null)
                    {
                        foreach (DSMonItem item in loader.Drives)
                        {
                            // A drive with the same DriveValue as a monitored one replaces it; any
                            // other drive is added.
                            engine.UpdateMonitoredDrive(item);
                        }
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is IOException)
                {
                    // Only XML and I/O failures are caught; each is logged and the loop moves on
                    // to the next argument.
                    log.AppendText("Could not load " + arg + ": " + ex.Message + Environment.NewLine);
                }
            }

            engine.Alert += delegate(object sender, DSMonAlertEventArgs e)
            {
                log.AppendText(e.Title + Environment.NewLine + e.Text + Environment.NewLine);
                if (engine.Settings.DisplayPopup)
                {
                    // PopupDuration is in seconds, so 15 becomes a 15000 ms balloon.
                    notifyIcon.ShowBalloonTip(engine.Settings.PopupDuration * 1000, e.Title, e.Text, ToolTipIcon.Warning);
                }
            };
            engine.GenerateHTML += delegate
            {
                // The event fires on the engine's schedule, but the page is written only while
                // HTML output is enabled.
                if (engine.Settings.EnableHtmlOutput)
                {
                    engine.GenerateHtmlFile();
                }
            };

            // Started once the window has a handle, so the engine's refresh is marshalled to it.
            form.Load += delegate { engine.Start(); };
            Application.Run(form);
            // Runs only after Application.Run returns, that is, once the window has closed.
            engine.Stop();
            if (engine.Settings.SaveSettingsOnExit)
            {
                engine.SaveSettings();
            }
            notifyIcon.Dispose();
        }
    }
}
