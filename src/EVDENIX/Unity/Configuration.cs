using UnityEngine;

namespace EVDENIX.Unity
{
	/// <summary>
	/// Configuration.
	/// Scripted object - there is an asset created in Resources dir
	/// </summary>
	[System.Serializable]
	public class Configuration : ScriptableObject
	{
		/// <summary>
		/// One server base URL per environment, set on the asset kept in a Resources folder.
		/// </summary>
		public string m_urlStaging;

		public string m_urlProd;

		public string m_urlPreprod;
	}
}
