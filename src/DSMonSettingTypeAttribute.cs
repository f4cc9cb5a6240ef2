/*
 * Marks a settings property with the category flags that the XML saver and loader use to decide
 * which properties they handle.
 */
using System;

namespace DSMon
{
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	sealed class DSMonSettingTypeAttribute : Attribute
	{
		private readonly DSMonSettingTypes _settingType;

		public DSMonSettingTypeAttribute(DSMonSettingTypes settingType)
		{
			_settingType = settingType;
		}

		public DSMonSettingTypes SettingType
		{
			get { return _settingType; }
		}
	}
}
