using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace EVDENIX.Unity
{
	/// <summary>
	/// How a request event is sent. BATCH sends it through /batch at once; the HTTP names go into
	/// the batch entry's "method".
	/// </summary>
	public enum METHOD_TYPE
	{
		BATCH,
		GET,
		POST,
		PUT,
		DELETE
	}

	/// <summary>
	/// One request event: its name (also the parser method name), its path under the api url and
	/// its method.
	/// </summary>
	[Serializable]
	public class RequestEvent
	{
		public string m_name;
		public string m_path;
		public METHOD_TYPE m_method = METHOD_TYPE.POST;
	}

	/// <summary>
	/// The request setting asset ("Request Setting" in Resources), filled from the XML of the same
	/// name:
	/// &lt;RequestSetting name=".." parsing="ParserUser,.." apiVersion="1"&gt;
	///   &lt;Event name="login" path="login" method="POST"/&gt; ...
	/// &lt;/RequestSetting&gt;
	/// </summary>
	public class RequestConfigurationSetting : ScriptableObject
	{
		public RequestConfiguration m_currentrequestConfiguration = new RequestConfiguration();

		public List<RequestEvent> m_listRequestEvent = new List<RequestEvent>();

		/// <summary>
		/// A null asset keeps the values the asset already has. A missing attribute keeps the
		/// configuration's value; an event's method defaults to POST.
		/// </summary>
		public void ImportXML(TextAsset p_xml)
		{
			if (p_xml == null)
			{
				return;
			}

			XmlDocument document = new XmlDocument();
			document.LoadXml(p_xml.text);
			XmlElement root = document.DocumentElement;

			if (m_currentrequestConfiguration == null)
			{
				m_currentrequestConfiguration = new RequestConfiguration();
			}

			if (root.HasAttribute("name"))
			{
				m_currentrequestConfiguration.m_settingName = root.GetAttribute("name");
			}

			if (root.HasAttribute("parsing"))
			{
				m_currentrequestConfiguration.m_parsing = root.GetAttribute("parsing");
			}

			if (root.HasAttribute("apiVersion"))
			{
				m_currentrequestConfiguration.m_apiVersion = int.Parse(root.GetAttribute("apiVersion"));
			}

			m_listRequestEvent = new List<RequestEvent>();

			foreach (XmlNode node in root.SelectNodes("Event"))
			{
				XmlElement element = (XmlElement)node;

				RequestEvent requestEvent = new RequestEvent();
				requestEvent.m_name = element.GetAttribute("name");
				requestEvent.m_path = element.HasAttribute("path") ? element.GetAttribute("path") : requestEvent.m_name;

				if (element.HasAttribute("method"))
				{
					requestEvent.m_method = (METHOD_TYPE)Enum.Parse(typeof(METHOD_TYPE), element.GetAttribute("method"), true);
				}

				m_listRequestEvent.Add(requestEvent);
			}
		}
	}
}
