/*
 * Declares two XML-serializable command objects mapped to named root elements: one carries a
 * complete settings object, the other carries an alert text.
 */
using System.Xml.Serialization;

namespace DSMon.Lib
{
	[XmlRoot( "UpdateSettingsCommand" )]
	public class UpdateSettingsCommand : ICommand
	{
		private DSMonSettings _Settings;
		[XmlElement( "Settings" )]
		public DSMonSettings Settings
		{
			get { return _Settings; }
			set { _Settings = value; }
		}
	}

	[XmlRoot( "AlertCommand" )]
	public class AlertCommand : ICommand
	{
		private string _Text;
		[XmlElement( "Text" )]
		public string Text
		{
			get { return _Text; }
			set { _Text = value; }
		}
	}
}
