using System;

namespace EVDENIX.Unity
{
	/// <summary>
	/// Serializable so Unity can show and save these fields in the inspector.
	/// </summary>
	[Serializable]
	public class RequestConfiguration
	{
		/// <summary>
		/// Name of the setting requested
		/// </summary>
		public string m_settingName = string.Empty;

		public string m_parsing = string.Empty;

		/// <summary>
		/// Current version for this request
		/// </summary>
		public int m_apiVersion = 1;
	}
}
