/*
 * Monitors disk space with four timers. The refresh timer updates every monitored drive; when any
 * drive has triggered and Alert has subscribers, it optionally plays a sound, runs a file and
 * writes HTML, then raises Alert. The other three timers send report mail for all drives, send
 * alert mail for triggered drives, and raise GenerateHTML. The timers share one enabled flag, and
 * the Settings object supplies the drive list, the mail parameters and the timer intervals.
 * ApplySettings recomputes the intervals before the timers start, as Start does. HTML output
 * repeats a template block once per drive, filling in tags from a shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Media;
using System.Reflection;
using System.Net;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Mail;
using Timer = System.Timers.Timer;

namespace DSMon.Lib
{
	#region EventArgs

	/// <summary>
	/// Custom EventArgs for Alert event
	/// </summary>
	[XmlRoot("DSMonAlertEventArgs")]
	public class DSMonAlertEventArgs : EventArgs
	{
		private string _Text;
		/// <summary>
		/// Gets the alert text
		/// </summary>
		[XmlElement("Text")]
		public string Text
		{
			get { return _Text; }
		}

		private string _Title;
		/// <summary>
		/// Gets the alert title
		/// </summary>
		[XmlElement("Title")]
		public string Title
		{
			get { return _Title; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DSMonAlertEventArgs"/> class
		/// </summary>
		public DSMonAlertEventArgs()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DSMonAlertEventArgs"/> class
		/// </summary>
		/// <param name="title">Title</param>
		/// <param name="text">Text</param>
		public DSMonAlertEventArgs(string title, string text)
		{
			_Title = title;
			_Text = text;
		}
	}

	#endregion EventArgs

	#region DSMonEngine
	/// <summary>
	/// DSMon engine
	/// </summary>
	public class DSMonEngine
	{
		/// <summary>
		/// Gets or sets enabled
		/// </summary>
		public bool Enabled
		{
			get { return _Enabled; }
			set
			{				
				// Setting the flag re-derives each mail and HTML timer's state from Settings. A
				// timer runs only when the engine is enabled and its periodic or scheduled option
				// is on, while the refresh timer follows the flag alone.
				this._Enabled = value;
				this._RefreshTimer.Enabled = _Enabled;
				if( Settings.PeriodicReports || Settings.ScheduledReports )
				{
					_EmailReportTimer.Enabled = this._Enabled;
				}
				else
				{
					_EmailReportTimer.Enabled = false;
				}
				if( Settings.PeriodicAlerts || Settings.ScheduledAlerts )
				{
					_EmailAlertTimer.Enabled = this._Enabled;
				}
				else
				{
					_EmailAlertTimer.Enabled = false;
				}
				if( Settings.PeriodicHTML || Settings.ScheduledHTML )
				{
					_HTMLAlertTimer.Enabled = this._Enabled;
				}
				else
				{
					_HTMLAlertTimer.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Gets or sets settings
		/// </summary>
		public DSMonSettings Settings
		{
			get { return _Settings; }
			set { _Settings = value; }
		}

		/// <summary>
		/// Gets monitored disks
		/// </summary>
		public List<DSMonItem> MonitoredDisks
		{
			get
			{
				// Returns the list owned by the current Settings, so replacing Settings through
				// LoadSettings switches the engine to the new list.
				return Settings.MonitoredDisks;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DSMonEngine"/> class
		/// </summary>
		public DSMonEngine()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DSMonEngine"/> class
		/// </summary>
		public DSMonEngine(Form windowsForm)
		{
			// Matches single tags such as [%Drive%] inside the alert block. Tags with no
			// dictionary entry are replaced by empty text.
			_SingleTagRegex = new Regex(@"(\[%\w+%\])", RegexOptions.Multiline | RegexOptions.Compiled);
			_Tags = new Dictionary<string, string>();

			// The keys are the recognised tags. UpdateTagValues overwrites their values for each
			// drive before substitution.
			_Tags["[%Drive%]"] = string.Empty;
			_Tags["[%Description%]"] = string.Empty;
			_Tags["[%Type%]"] = string.Empty;
			_Tags["[%TotalSpace%]"] = string.Empty;
			_Tags["[%UsedSpace%]"] = string.Empty;
			_Tags["[%FreeSpace%]"] = string.Empty;
			_Tags["[%Threshold%]"] = string.Empty;
			_Tags["[%Usage%]"] = string.Empty;

			// STR_WavFile begins with a backslash, so plain concatenation gives the path of the
			// sound file beside the entry assembly.
			STR_AlertFile = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ) + STR_WavFile;
			_Player = new SoundPlayer( STR_AlertFile );

			// A null form means timer callbacks run DoAlert directly on the timer's thread.
			_ParentForm = windowsForm;
			_Settings = new DSMonSettings();
			_RefreshTimer = new Timer();
			_EmailReportTimer = new Timer();
			_EmailAlertTimer = new Timer();
			_HTMLAlertTimer = new Timer();

			_RefreshTimer.Elapsed += new ElapsedEventHandler(_RefreshTimer_Elapsed);
			_EmailReportTimer.Elapsed += new ElapsedEventHandler(_EmailReportTimer_Elapsed);
			_EmailAlertTimer.Elapsed += new ElapsedEventHandler(_EmailAlertTimer_Elapsed);
			_HTMLAlertTimer.Elapsed += new ElapsedEventHandler(_HTMLAlertTimer_Elapsed);
		}
		private static string GetAlertMessage( DSMonItem item )
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine( string.Format( "You are running out of space on drive {0}", item.Drive ) );
			sb.AppendLine( string.Format( "There is less than {0} free space left", item.FreeSpace ) );

			return sb.ToString();
		}
		private static string GetMailMessage( DSMonItem item )
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine( string.Format( "Drive: {0}", item.Drive ) );
			sb.AppendLine( string.Format( "Type: {0}", item.Type ) );
			sb.AppendLine( string.Format( "Total Space: {0}", item.TotalSpace ) );
			sb.AppendLine( string.Format( "Used Space: {0}", item.UsedSpace ) );
			// UsageGraph passes through Math.Abs, so the percentage prints without a sign whatever
			// sign the item stores.
			sb.AppendLine( string.Format( "Used Percent: {0}%", Math.Abs( item.UsageGraph ) ) );
			sb.AppendLine( string.Format( "Free Space: {0}", item.FreeSpace ) );
			sb.AppendLine();

			return sb.ToString();
		}

		/// <summary>
		/// Attempts to send email
		/// </summary>
		/// <param name="title">Title</param>
		/// <param name="messageBody">Message body</param>
		/// <returns>True if sending message succeeded, false otherwise</returns>
		private bool SendEmail(string title, string messageBody )
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine( title );
			sb.AppendLine( DateTime.Now.ToString( "dd/MM/yyyy hh:mm:ss" ) );
			sb.AppendLine();
			sb.AppendLine( messageBody );

			// Returns false without trying to send when the sender, recipient or server is
			// missing. It also returns false when any address fails to parse below.
			if( string.IsNullOrEmpty( Settings.Sender ) || string.IsNullOrEmpty( Settings.Recipient ) || string.IsNullOrEmpty( Settings.SMTPServer ) )
			{
				return false;
			}

			MailMessage mail;
			try
			{
				mail = new MailMessage();
				mail.From = new MailAddress( Settings.Sender );

				// Recipient holds a comma-separated list, so "one, two" splits into two entries,
				// and each entry is trimmed before it is parsed as an address.
				foreach( string s in Settings.Recipient.Split( ',' ) )
				{
					mail.To.Add( new MailAddress( s.Trim() ) );
				}

				mail.Subject = Settings.Subject;
				mail.Body = sb.ToString();
			}
			catch( Exception ex )
			{
				Trace.TraceError( "********************************************************************************" );
				Trace.TraceError( "An error occured while sending email:" );
				Trace.TraceError( ex.ToString() );
				Trace.TraceError( "********************************************************************************" );
				Trace.TraceError( "" );

				return false;
			}

			SmtpClient client = new SmtpClient( Settings.SMTPServer, Settings.Port );

			// Without Login, the client keeps its default credential behaviour.
			if( Settings.Login )
			{
				client.UseDefaultCredentials = false;
				client.Credentials = new NetworkCredential( Settings.Username, Settings.Password );
			}

			try
			{
				client.Send( mail );
			}
			catch( Exception ex )
			{
				Trace.WriteLine( "********************************************************************************" );
				Trace.WriteLine( "An error occured while sending email:" );
				Trace.WriteLine( ex );
				Trace.WriteLine( "********************************************************************************" );
				Trace.WriteLine( "" );
				return false;
			}
			finally
			{
				// Both objects are disposed whether or not the send succeeded. A failure is traced
				// and reported as false.
				mail.Dispose();
				client.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Attempts to send a test email
		/// </summary>
		/// <returns>True if sending email succeeded, false otherwise</returns>
		public bool TestSMTPClient()
		{
			// Uses the same checks and send path as real mail, so false covers missing settings as
			// well as failed sends.
			return SendEmail( "Test", "Test message" );
		}

		/// <summary>
		/// Loads settings from the registry
		/// </summary>
		public void LoadSettings()
		{
			// Replaces the Settings object, but the timers keep their old intervals until
			// ApplySettings runs.
			_Settings = DSMonSettings.ReadSettings();
		}
		/// <summary>
		/// Saves settings to the registry
		/// </summary>
		public void SaveSettings()
		{
			DSMonSettings.WriteSettings( _Settings );
		}
		/// <summary>
		/// Updates monitored drive
		/// </summary>
		public void UpdateMonitoredDrive( DSMonItem dsMonItem )
		{
			bool found = false;
			// Every entry with the same DriveValue is replaced, so duplicates all receive the new
			// item. When nothing matches, the item is appended.
			for( int counter = 0; counter < MonitoredDisks.Count; counter++ )
			{
				DSMonItem item = MonitoredDisks[ counter ];
				if( item.DriveValue.Equals( dsMonItem.DriveValue ) )
				{
					MonitoredDisks[ counter ] = dsMonItem;
					found = true;
				}
			}
			if( !found )
			{
				MonitoredDisks.Add( dsMonItem );
			}
		}

		/// <summary>
		/// Applies the settings
		/// </summary>
		public void ApplySettings()
		{
			// The timers stop while their intervals change and return to the previous state at the
			// end, which also re-evaluates which timers the current Settings allows.
			bool lastEnabled = this.Enabled;

			this.Enabled = false;

			// Scheduled takes precedence over periodic when both are set. With neither set, the
			// interval is left as it was and the Enabled setter keeps the timer off.
			if ( Settings.ScheduledReports )
			{
				_EmailReportTimer.Interval = GetReportScheduledInterval();
			}
			else if ( Settings.PeriodicReports )
			{
				_EmailReportTimer.Interval = Settings.ReportPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.ReportPeriodUnit );
			}

			// The refresh interval is always recomputed, because the refresh timer runs whenever
			// the engine is enabled.
			_RefreshTimer.Interval = Settings.RefreshPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.RefreshUnit );
			if ( Settings.ScheduledAlerts )
			{
				_EmailAlertTimer.Interval = GetAlertScheduledInterval();
			}
			else if( Settings.PeriodicAlerts )
			{
				_EmailAlertTimer.Interval = Settings.AlertPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.AlertPeriodUnit );
			}

			if ( Settings.ScheduledHTML )
			{
				_HTMLAlertTimer.Interval = GetHtmlScheduledInterval();
			}
			else if( Settings.PeriodicHTML )
			{
				_HTMLAlertTimer.Interval = Settings.HtmlPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.HTMLPeriodUnit );
			}

			Enabled = lastEnabled;
		}

		/// <summary>
		/// Returns the milliseconds until the next occurrence of the configured hour, with PM
		/// adding 12. For a 3 PM schedule the hour is 15; at 16:30 that time has passed today, so
		/// the target moves to 15:00 tomorrow and the result is 22 h 30 min, or 81,000,000 ms.
		/// </summary>
		private double GetReportScheduledInterval()
		{
			DateTime now = DateTime.Now;
			int hour = (int)Settings.ReportSchedule;
			if ( Settings.ReportScheduleUnit == DayRange.PM )
			{
				hour += 12;
			}

			DateTime scheduledTime = new DateTime( now.Year, now.Month, now.Day, hour, 0, 0 );
			TimeSpan diff = scheduledTime.Subtract( now );
			// A time already passed today moves to the same hour tomorrow. This keeps the
			// difference under one day, which is why the return line can ignore Days.
			if ( diff.Ticks < 0 )
			{
				scheduledTime = scheduledTime.AddDays( 1 );
			}

			diff = scheduledTime.Subtract( now );
			return ( diff.Hours * 60 * 60 * 1000 ) + ( diff.Minutes * 60 * 1000 ) + ( diff.Seconds * 1000 ) + ( diff.Milliseconds );
		}

		/// <summary>
		/// Same calculation as GetReportScheduledInterval, driven by the alert schedule settings.
		/// </summary>
		private double GetAlertScheduledInterval()
		{
			DateTime now = DateTime.Now;
			int hour = (int)Settings.AlertSchedule;
			if ( Settings.AlertScheduleUnit == DayRange.PM )
			{
				hour += 12;
			}

			DateTime scheduledTime = new DateTime( now.Year, now.Month, now.Day, hour, 0, 0 );
			TimeSpan diff = scheduledTime.Subtract( now );
			if ( diff.Ticks < 0 )
			{
				scheduledTime = scheduledTime.AddDays( 1 );
			}

			diff = scheduledTime.Subtract( now );
			return ( diff.Hours * 60 * 60 * 1000 ) + ( diff.Minutes * 60 * 1000 ) + ( diff.Seconds * 1000 ) + ( diff.Milliseconds );
		}

		/// <summary>
		/// Same calculation again, driven by the HTML schedule settings.
		/// </summary>
		private double GetHtmlScheduledInterval()
		{
			DateTime now = DateTime.Now;
			int hour = (int)Settings.HtmlSchedule;
			if ( Settings.HtmlScheduleUnit == DayRange.PM )
			{
				hour += 12;
			}

			DateTime scheduledTime = new DateTime( now.Year, now.Month, now.Day, hour, 0, 0 );
			TimeSpan diff = scheduledTime.Subtract( now );
			if ( diff.Ticks < 0 )
			{
				scheduledTime = scheduledTime.AddDays( 1 );
			}

			diff = scheduledTime.Subtract( now );
			return ( diff.Hours * 60 * 60 * 1000 ) + ( diff.Minutes * 60 * 1000 ) + ( diff.Seconds * 1000 ) + ( diff.Milliseconds );
		}

		/// <summary>
		/// Starts the engine
		/// </summary>
		public void Start()
		{
			// Intervals are applied and drive figures refreshed before the timers start, so the
			// first tick sees current data.
			ApplySettings();
			UpdateDSMonItems();
			Enabled = true;
		}

		/// <summary>
		/// Stops the engine
		/// </summary>
		public void Stop()
		{
			Enabled = false;
		}

		/// <summary>
		/// Yields the monitored drives that are past their threshold.
		/// </summary>
		private IEnumerable<DSMonItem> TriggeredDisks()
		{
			// Uses the figures from the last Update call, so callers that need fresh data update
			// first, as DoAlert does.
			foreach( DSMonItem item in MonitoredDisks )
			{
				if( item.AlertTriggered )
				{
					yield return item;
				}
			}
		}
		private void UpdateDSMonItems()
		{
			foreach( DSMonItem item in MonitoredDisks )
			{
				item.Update();
			}
		}
		private void DoAlert()
		{
			StringBuilder sb = new StringBuilder();

			// Drives are refreshed on every tick before thresholds are checked, and the email
			// alert timer reuses these figures.
			UpdateDSMonItems();

			foreach( DSMonItem monItem in TriggeredDisks() )
			{
				sb.AppendLine( GetAlertMessage( monItem ) );
			}

			// Nothing happens when no drive has triggered or when Alert has no subscribers.
			if( sb.Length > 0 )
			{
				if( Alert != null )
				{
					try
					{
						if( Settings.AudibleAlert )
						{
							_Player.Play();
						}
						if( Settings.RunFileOnAlert && !string.IsNullOrEmpty( Settings.AlertFilename ) && File.Exists( Settings.AlertFilename ) )
						{
							Process.Start( Settings.AlertFilename, "" );
						}

						if( Settings.EnableHtmlOutput )
						{
							GenerateHtmlFile();
						}
					}
					catch( Exception ex )
					{
						Trace.TraceError( "An error occured when raising alert event:" );
						Trace.TraceError( ex.ToString() );
						Trace.TraceError( "" );
					}
					finally
					{
						// Raising Alert in finally means a failing sound, process start or HTML
						// write still delivers the alert. The text lists each triggered drive,
						// with trailing line breaks trimmed.
						Alert( this, new DSMonAlertEventArgs( "Disk Space Monitor Alert", sb.ToString().Trim() ) );
					}
				}
			}
		}
		/// <summary>
		/// Generates an HTML file based on current settings
		/// </summary>
		public void GenerateHtmlFile()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				// Header, template and footer are each optional. Missing files are skipped, and
				// whatever exists is joined in that order into the target file.
				if ( File.Exists( Settings.HtmlHeaderFile ) )
				{
					sb.Append( File.ReadAllText( Settings.HtmlHeaderFile ) );
				}
				if ( File.Exists( Settings.HtmlTemplateFile ) )
				{
					sb.Append( ParseTemplate( File.ReadAllText( Settings.HtmlTemplateFile ) ) );
				}
				if ( File.Exists( Settings.HtmlFooterFile ) )
				{
					sb.Append( File.ReadAllText( Settings.HtmlFooterFile ) );
				}
				File.WriteAllText( Settings.HtmlTargetFile, sb.ToString() );
			}
			catch( Exception ) { }
		}
		private string TagEvaluator( Match token )
		{
			// Unknown tags, meaning any tag not added in the constructor, are replaced by empty
			// text.
			if( _Tags.ContainsKey( token.Value ) )
			{
				return _Tags[ token.Value ];
			}
			return string.Empty;
		}
		private void UpdateTagValues( DSMonItem item )
		{
			// These values are set for each drive just before its copy of the block is produced,
			// so afterwards the dictionary holds the last drive processed.
			_Tags[ "[%Drive%]" ] = item.Drive;
			_Tags[ "[%Description%]" ] = item.Description;
			_Tags[ "[%Type%]" ] = item.Type;
			_Tags[ "[%TotalSpace%]" ] = item.TotalSpace;
			_Tags[ "[%UsedSpace%]" ] = item.UsedSpace;
			_Tags[ "[%FreeSpace%]" ] = item.FreeSpace;
			_Tags[ "[%Threshold%]" ] = item.Threshold;
			_Tags[ "[%Usage%]" ] = Math.Abs( item.UsageGraph ) + "%";
		}
		private string ParseTemplate( string templateText )
		{
			// A template without the BEGIN and END block markers contributes nothing to the page.
			Match m = Regex.Match( templateText, STR_BlockPattern, RegexOptions.Singleline | RegexOptions.ExplicitCapture );
			if( !m.Success )
			{
				return string.Empty;
			}

			// Singleline lets Contents span several lines, and the greedy match runs to the last
			// END marker. With two drives the block text is emitted twice, once per drive, with
			// that drive's tags filled in.
			string blockText = m.Groups["Contents"].Value;
			StringBuilder sb = new StringBuilder();

			foreach( DSMonItem item in MonitoredDisks )
			{
				UpdateTagValues( item );
				sb.Append( _SingleTagRegex.Replace( blockText, new MatchEvaluator( TagEvaluator ) ) );
			}

			// The replacement text is used as a regex substitution, so each "$" in drive data is
			// doubled to stay a literal "$".
			return Regex.Replace( templateText, STR_BlockPattern, sb.ToString().Replace( "$", "$$" ), RegexOptions.ExplicitCapture | RegexOptions.Singleline );
		}

		/// <summary>
		/// Regex to process tag replacement not in block contents
		/// </summary>
		private Regex _SingleTagRegex;
		private Dictionary<string, string> _Tags;
		private bool _Enabled;
		private Form _ParentForm;
		private DSMonSettings _Settings;
		/// <summary>
		/// Fires DoAlert and, unlike the mail and HTML timers, is not paused while a tick runs.
		/// </summary>
		private Timer _RefreshTimer;
		private Timer _EmailReportTimer;

		/// <summary>
		/// File for BEEP sound
		/// </summary>
		public readonly string STR_AlertFile;
		private Timer _EmailAlertTimer;
		private Timer _HTMLAlertTimer;
		/// <summary>
		/// Sound player
		/// </summary>
		private SoundPlayer _Player;

		/// <summary>
		/// Content in section that is generated for each <see cref="DSMonItem"/>
		/// </summary>
		private const string STR_BlockPattern = @"(?<Block>\<!--\[\%-BEGIN-ALERT-BLOCK-\%\]--\>\r?\n(?<Contents>.*)\r?\n\<!--\[\%-END-ALERT-BLOCK-\%\]--\>)";
		/// <summary>
		/// Filename for sound played on alert.
		/// </summary>
		public const string STR_WavFile = @"\Beep.wav";

		/// <summary>
		/// Occurs on alert
		/// </summary>
		public event DSMonAlertEventHandler Alert;
		/// <summary>
		/// Occurs during generation of HTML
		/// </summary>
		public event DSMonAlertEventHandler GenerateHTML;

		/// <summary>
		/// The timer is stopped during the send and restarted with a fresh interval while the engine
		/// is enabled, so a scheduled report fires once per day and sends cannot overlap.
		/// </summary>
		private void _EmailReportTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_EmailReportTimer.Enabled = false;
			StringBuilder sb = new StringBuilder();

			// A report covers every monitored drive, triggered or not, using figures from the last
			// refresh tick.
			foreach( DSMonItem monItem in MonitoredDisks )
			{
				sb.AppendLine( GetMailMessage( monItem ) );
			}
			if( sb.Length > 0 )
			{
				SendEmail( "Report", sb.ToString() );
			}

			if ( Settings.ScheduledReports )
			{
				_EmailReportTimer.Interval = GetReportScheduledInterval();
			}
			else if ( Settings.PeriodicReports )
			{
				_EmailReportTimer.Interval =  Settings.ReportPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.ReportPeriodUnit );
			}

			_EmailReportTimer.Enabled = this._Enabled;
		}

		private void _EmailAlertTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			// This timer stops during the send and is re-armed at the end, like the report timer.
			// Only drives already marked as triggered are mailed, and nothing is sent when there
			// are none.
			_EmailAlertTimer.Enabled = false;

			StringBuilder sb = new StringBuilder();
			foreach( DSMonItem monItem in TriggeredDisks() )
			{
				sb.AppendLine( GetMailMessage( monItem ) );
			}
			if( sb.Length > 0 )
			{
				SendEmail( "Alert", sb.ToString() );
			}

			if ( Settings.ScheduledAlerts )
			{
				_EmailAlertTimer.Interval = GetAlertScheduledInterval();
			}
			else if ( Settings.PeriodicAlerts )
			{
				_EmailAlertTimer.Interval = Settings.AlertPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.AlertPeriodUnit );
			}

			_EmailAlertTimer.Enabled = this._Enabled;
		}

		private void _RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers events arrive on a worker thread. When a form is given, DoAlert is
			// marshalled onto the form's UI thread so that alert handlers can touch controls.
			if( _ParentForm != null && _ParentForm.InvokeRequired )
			{
				_ParentForm.Invoke( (MethodInvoker)DoAlert );
			}
			else
			{
				DoAlert();
			}
		}

		private void _HTMLAlertTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			// This handler only raises GenerateHTML, passing the timer as the sender, and writes
			// no file itself.
			_HTMLAlertTimer.Enabled = false;

			if( GenerateHTML != null )
			{
				GenerateHTML( sender, new DSMonAlertEventArgs() );
			}

			if ( Settings.ScheduledHTML )
			{
				_HTMLAlertTimer.Interval = GetHtmlScheduledInterval();
			}
			else if ( Settings.PeriodicHTML )
			{
				_HTMLAlertTimer.Interval = Settings.HtmlPeriod * EnumHelper.GetPeriodInMilliseconds( Settings.HTMLPeriodUnit );
			}

			// The timer is re-armed only while the engine is enabled, with the schedule recomputed
			// so the next scheduled run targets the following day's hour.
			_HTMLAlertTimer.Enabled = this._Enabled;
		}

	}
	#endregion DSMonEngine
}
