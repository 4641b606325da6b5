/*
 * Sends JSON POST requests to the configured server from a Unity singleton that survives scene
 * loads, and hands the replies to ParseManager. Request names are looked up in the loaded
 * RequestConfigurationSetting to get their method and path. SendEvent posts one request at once,
 * while BatchEvent queues entries that BatchSend posts together to "/batch". Each request carries
 * device headers and a SHA-256 checksum and runs as a coroutine. On completion, ParseResponse
 * derives a status code and either parses the body or fails the listeners.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Networking;
using UnityEngine;
using System;
using MiniJSON;

namespace EVDENIX.Unity
{
    public class RequestManager : MonoBehaviour
    {	
        private static string _environmentName;
		/// <summary>
		/// Maps known environment keys to display labels, so "qa" gives "QA". Production becomes an
		/// empty string, and any other value is stored unchanged, so "test" stays "test".
		/// </summary>
		public static string EnvironmentName
		{
			get { return _environmentName; }
			set
			{
                if (value == "pc_beta")
                {
                    _environmentName = "Beta";
                }
                else if (value == "qa")
                {
                    _environmentName = "QA";
                }
                else if (value == "production")
                {
                    _environmentName = string.Empty;
                }
                else if (value == "staging")
                {
                    _environmentName = "Staging";
                }
                else if (value == "development")
                {
                    _environmentName = "Dev";
                }
                else
                {
                    _environmentName = value;
                }	
			}
		}
		
		private RequestConfigurationSetting _setting;
		private string _url;
		public static string Url 
		{ 
			get 
			{
				if (Instance != null)
				{
					return Instance._url;
				}
				
				return null;
			}
		}
		
		private static ServerType _server;

		/// <summary>
		/// Returns true only when a previously set value is replaced. Starting from an empty URL,
		/// setting one saves it but returns false and publishes nothing; a later different URL
		/// returns true and publishes RequestServerUpdateEvent. The same rule applies to the server
		/// type measured against Undefined, and each changed part triggers its own SaveLocal.
		/// </summary>
		public static bool SetApiUrl(string p_url, ServerType p_server)
        {
			bool hasChanged = false;
			
            if (Instance._url != p_url)
            {
				if (!string.IsNullOrEmpty(Instance._url))
				{	
					hasChanged = true;
				}
				
                Instance._url = p_url;
				Instance.SaveLocal();
            }
			
			if (_server != p_server)
			{
				if (_server != ServerType.Undefined)
				{
					hasChanged = true;
				}
				
				_server = p_server;
				Instance.SaveLocal();
			}
			
			if (hasChanged)
			{
				NotificationSystem.Publish(new RequestServerUpdateEvent());
			}
			
			return hasChanged;
        }
		
		public string SettingName
		{
			get { return _setting.m_currentrequestConfiguration.m_settingName; }
		}
		
		/// <summary>
		/// Setting this directly skips the SaveLocal and the update event that SetApiUrl performs.
		/// </summary>
		public static ServerType Server
		{
			set { _server = value; }
			get { return _server; }
		}
		
		private static RequestManager _instance;		
		/// <summary>
		/// Creates a GameObject with this component on first use; AddComponent runs Awake at once,
		/// which assigns _instance and loads the settings. ReferenceEquals bypasses Unity's
		/// overloaded null check, so a destroyed instance is only replaced after OnDestroy clears
		/// the field.
		/// </summary>
		public static RequestManager Instance
		{
			get
			{
				if (object.ReferenceEquals(null, _instance))
				{
					GameObject go = new GameObject();
					_instance = go.AddComponent<RequestManager>();
				}
				return _instance;
			}
		}

        public string Token { get; set; }

        private string _advertisingID;
        public static string AdvertisingID
        {
            get{ return Instance._advertisingID; }
        }
		
		/// <summary>
		/// Returns true only when the file exists, passes CryptoSystem.Decryption and JSON parsing,
		/// and holds both "url" and "server". Read, decryption and parse failures are caught and
		/// give false. _server is reset to Undefined first, so a failed load leaves no server type,
		/// while _url keeps its old value.
		/// </summary>
		public static bool LoadLocal()
        {
            string pathFileServer = PathManager.PersistentDataPath + "/serv.dat";

			bool load = false;
			
			_server = ServerType.Undefined;
			
            if (System.IO.File.Exists(pathFileServer))
            {
                IDictionary server = null;

                try
                {
                    string jsonEncrypted = System.IO.File.ReadAllText(pathFileServer);
                    string stringJson = CryptoSystem.Decryption(jsonEncrypted);
                    server = Json.Deserialize(stringJson) as IDictionary;
                }
                catch (Exception)
                {
                    server = null;
                }

                if (server != null && server.Contains("url") && server.Contains("server"))
                {
                    Instance._url = server["url"].ToString();
                    _server = (ServerType)Enum.Parse(typeof(ServerType), server["server"].ToString());
					
					load = true;
                }
            }
			
			return load;
        }

        /// <summary>
        /// Rewrites the file from scratch. An empty URL or an Undefined server leaves its key out,
        /// and LoadLocal then returns false because it needs both keys.
        /// </summary>
        public void SaveLocal()
        {
            string pathFileServer = PathManager.PersistentDataPath + "/serv.dat";

            if (System.IO.File.Exists(pathFileServer))
            {
                System.IO.File.Delete(pathFileServer);
            }

            Dictionary<string, string> values = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(_url))
            {
                values.Add("url", _url);
            }

            if (_server != ServerType.Undefined)
            {
                values.Add("server", _server.ToString());
            }
				
            string stringJson = Json.Serialize(values);
            string jsonEncrypted = CryptoSystem.Encryption(stringJson);
            System.IO.File.WriteAllText(pathFileServer, jsonEncrypted);
        }

        /// <summary>
        /// Replies are parsed inside the request coroutines, so the listeners of requests stopped
        /// here are never called.
        /// </summary>
        public static void CancelAllRequests()
        {
            Instance.StopAllCoroutines();
        }

        /// <summary>
        /// The first instance keeps itself across scene loads and loads "Request Setting" twice,
        /// once as the settings asset and once as the text asset that asset imports. Later copies
        /// destroy their own GameObject. The parse class list is cleared here and refilled in
        /// Start.
        /// </summary>
        void Awake()
        {
            if (object.ReferenceEquals(null, _instance))
            {
                _instance = this;
                _instance._setting = Resources.Load<RequestConfigurationSetting>("Request Setting");
                _instance._setting.ImportXML(Resources.Load<TextAsset>("Request Setting"));
                _instance._parseManager.m_parseMethods.Clear();

                DontDestroyOnLoad(this.transform.gameObject);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Waits frame by frame until PathManager is initialized, since LoadLocal needs the
        /// persistent data path. The parse class list then comes from the comma-separated
        /// m_parsing, trimmed with empty items dropped, so "A, B,,C" gives A, B and C.
        /// </summary>
        IEnumerator Start()
        {
            do
            {
                yield return new WaitForEndOfFrame();
            }
            while (PathManager.IsInitialized == false);

            LoadLocal();

            string[] selectors = _instance._setting.m_currentrequestConfiguration.m_parsing.Split(',');

            foreach (string className in selectors)
            {
                string name = className.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    _instance._parseManager.m_parseMethods.Add(name);
                }
            }

            Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>{
            _instance._advertisingID = advertisingId;
            });
        }

        /// <summary>
        /// Only the registered instance clears the field, so destroying a duplicate in Awake leaves
        /// the singleton in place.
        /// </summary>
        void OnDestroy()
        {
            if (object.ReferenceEquals(this, _instance))
            {
                _instance.StopAllCoroutines();
                _instance = null;
            }
        }

        public static RequestConfiguration GetConfiguration()
        {
            RequestConfiguration request = null;

            if (Instance != null)
            {
                request = Instance._setting.m_currentrequestConfiguration;
            }

            return request;
        }

        /// <summary>
        /// Pending batch queue: entry i of _arrayEvent pairs with name i of _arrayMethodName.
        /// Listeners are keyed by name, so two queued events with the same name share the later
        /// handler.
        /// </summary>
        private readonly List<Dictionary<string, object>> _arrayEvent = new List<Dictionary<string, object>>();
        private readonly List<string> _arrayMethodName = new List<string>();
        private readonly Dictionary<string, Action<IDictionary, bool>> _dicListener = new Dictionary<string, Action<IDictionary, bool>>();

        private readonly UTF8Encoding _encoding = new UTF8Encoding();

        /// <summary>
        /// The platform header is fixed to "android", the token header appears only when Token is
        /// non-empty, and the checksum covers the body string passed in.
        /// </summary>
        private Dictionary<string, string> GetHeadersForRequests(string jsonStream)
        {
            Dictionary<string, string> header = new Dictionary<string, string>();
            header.Add("Content-Type", "application/json");
            header.Add("X_APP_DEVICE_OS", SystemInfo.operatingSystem);
            header.Add("X_APP_DEVICE_MODEL", SystemInfo.deviceModel);
            header.Add("X_APP_DEVICE_ID", AdvertisingID);
            
            if (!string.IsNullOrEmpty(this.Token))
            {
                header.Add("X_API_TOKEN", this.Token);
            }

            header.Add("X_APP_PLATFORM", "android");
            header.Add("X_APP_VERSION", Session.Data.m_buildVersion.ToString());
            header.Add("X_APP_CHECKSUM", this.CreateChecksumForRequests(jsonStream));

            return header;
        }

        /// <summary>
        /// SHA-256 over the UTF-8 bytes of CryptoSystem.KeyRequest followed by the body, written as
        /// 64 uppercase hex characters with BitConverter's dashes removed.
        /// </summary>
        private string CreateChecksumForRequests(string p_jsonStream)
        {
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            byte[] hash = sha.ComputeHash(_encoding.GetBytes(CryptoSystem.KeyRequest + p_jsonStream));
            return System.BitConverter.ToString(hash).Replace("-", string.Empty);
        }
		
		/// <summary>
		/// Names not found in the settings are ignored. The entry holds the method name, a path
		/// built like "/api/v2/users" for API version 2 and path "users", and the body. Because
		/// "now" is always written into p_data, the caller's dictionary is changed and the body is
		/// always included. Nothing is sent until BatchSend runs.
		/// </summary>
		public static void BatchEvent(string p_name, IDictionary p_data = null, Action<IDictionary, bool> p_handler = null)
		{
            var dicRequest = new Dictionary<string, object>();
            var requestEvent = Instance._setting.m_listRequestEvent.Find(e => e.m_name == p_name);
            
            if (requestEvent != null)
            {
                dicRequest.Add("method", requestEvent.m_method.ToString());
                dicRequest.Add("path", $"/api/v{Instance._setting.m_currentrequestConfiguration.m_apiVersion}/{requestEvent.m_path}");

                if (p_data == null)
                {
                    p_data = new Dictionary<string, object>();
                }

                p_data["now"] = Utils.Timestamp(true);

                if (p_data.Count > 0)
                {
                    dicRequest.Add("body", p_data);
                }

                Instance._arrayEvent.Add(dicRequest);
                Instance._arrayMethodName.Add(requestEvent.m_name);

                if (p_handler == null)
                {
                    // Para evitar errores, aunque no se reciba handler.
                    p_handler = new Action<IDictionary, bool>(_instance.EmptyHandler);
                }

                Instance._dicListener[p_name] = p_handler;
            }
        }
		
		/// <summary>
		/// Copies the queues before clearing them, so events queued after this call start a new
		/// batch instead of changing the one in flight. The batch goes to _url plus "/batch"
		/// without the API version prefix, and it is sent even when the queue is empty.
		/// </summary>
		public static void BatchSend()
		{
			var arrayEvent = new List<Dictionary<string, object>>(Instance._arrayEvent);
			var arrayMethodName = new List<string>(Instance._arrayMethodName);
			var dicListener = new Dictionary<string, Action<IDictionary, bool>>(Instance._dicListener);
			
			Instance.StartCoroutine(Instance.SendCoroutineBatch(Instance._url + "/batch", arrayEvent, arrayMethodName, dicListener));
			
			Instance._arrayEvent.Clear();
			Instance._arrayMethodName.Clear();
			Instance._dicListener.Clear();
		}
		
		/// <summary>
		/// Posts {"requests": [...]} and parses the reply in batching mode, where a JSON array
		/// reply is matched to the names by position.
		/// </summary>
		private IEnumerator SendCoroutineBatch(string p_url, List<Dictionary<string, object>> p_arrayEvent, List<string> p_arrayMethodName, Dictionary<string, Action<IDictionary, bool>> p_dicListener)
        {
            var rootObject = new Dictionary<string, IList>
            {
                {"requests", p_arrayEvent},
            };

            string json = Json.Serialize(rootObject);
            Utils.Log(p_url);
            Utils.Log(json);

            var headers = this.GetHeadersForRequests(json);
            var postRequest = new WWW(p_url, this._encoding.GetBytes(json), headers);
            yield return postRequest;

            ParseResponse(postRequest, p_arrayMethodName, p_dicListener, true);
        }

        /// <summary>
        /// Unlike SendEvent, this appends the path to the caller's base URL without the API version
        /// prefix and adds no "now" field; unknown event names are ignored.
        /// </summary>
        public static void SendRequest(string p_url, string p_event, Dictionary<string, object> p_data, Action<IDictionary, bool> p_handler)
        {
            var requestEvent = Instance._setting.m_listRequestEvent.Find(e => e.m_name == p_event);
            
            if (requestEvent != null)
            {
                string url = p_url + "/" + requestEvent.m_path;

                var dicListener = new Dictionary<string, Action<IDictionary, bool>>();
                dicListener[requestEvent.m_name] = p_handler;

                Instance.StartCoroutine(Instance.SendCoroutine(url, p_data, requestEvent.m_name, dicListener));
            }
        }
		
		/// <summary>
		/// Events configured as BATCH are queued and flushed at once, which also sends anything
		/// queued earlier by BatchEvent. Other events are posted to _url/api/v{apiVersion}/{path}
		/// with "now" added to the body, and the dictionary is created when p_data is null.
		/// </summary>
		public static void SendEvent(string p_name, Dictionary<string, object> p_data, Action<IDictionary, bool> p_handler)
		{
            var requestEvent = Instance._setting.m_listRequestEvent.Find(e => e.m_name == p_name);
            
            if (requestEvent != null)
            {
                if (requestEvent.m_method == METHOD_TYPE.BATCH)
				{
					BatchEvent(p_name, p_data, p_handler);
					BatchSend();
				}
				else
				{
					string url = Instance._url + "/api/v" + Instance._setting.m_currentrequestConfiguration.m_apiVersion + "/" + requestEvent.m_path;
	                
                    if (p_data == null)
                    {
                        p_data = new Dictionary<string, object>();
                    }

                    p_data["now"] = Utils.Timestamp(true);

	                var dicListener = new Dictionary<string, Action<IDictionary, bool>>();
	                dicListener[requestEvent.m_name] = p_handler;

	                Instance.StartCoroutine(Instance.SendCoroutine(url, p_data, requestEvent.m_name, dicListener));
				}
            }
        }

        private IEnumerator SendCoroutine(string p_url, Dictionary<string, object> p_data, string p_methodName, Dictionary<string, Action<IDictionary, bool>> p_dicListener)
        {
            byte[] data = null;

            string json = Json.Serialize(p_data);

            if (p_data != null)
            {
                json = Json.Serialize(p_data);
                data = this._encoding.GetBytes(json);
            }

            Utils.Log(p_url);
            Utils.Log(json);

            var headers = this.GetHeadersForRequests(json);
            var postRequest = new WWW(p_url, data, headers);
            yield return postRequest;
            
            ParseResponse(postRequest, new List<string>(){p_methodName}, p_dicListener, false);
        }
		
		private readonly ParseManager _parseManager = new ParseManager();
		
		/// <summary>
		/// Works out a status code before touching the body, with 1000 meaning none was found. The
		/// STATUS header gives its first three-digit run, so "HTTP/1.1 404 Not Found" yields 404.
		/// Failing that, an error text starting with three digits, such as "500 Internal Server
		/// Error", yields 500.
		/// </summary>
		private void ParseResponse(WWW p_postRequest, List<string> p_arrayMethodName, Dictionary<string, Action<IDictionary, bool>> p_dicListener, bool p_batching)
		{
			string requestID = null;
			
			if (p_postRequest.responseHeaders.ContainsKey("HTTP_X_REQUEST_ID"))
			{
				requestID = p_postRequest.responseHeaders["HTTP_X_REQUEST_ID"].ToString();
        	}
			
			if (p_postRequest.responseHeaders.ContainsKey("TIMESTAMP"))
			{
				int timestampResponse = int.Parse(p_postRequest.responseHeaders["TIMESTAMP"].ToString());

                // Stores local time minus server time for later timestamp correction.
                Utils.m_timestampOffset = Utils.Timestamp(false) - timestampResponse;
			}
			
            int carrierStatus = 1000;

			if (p_postRequest.responseHeaders.ContainsKey("STATUS"))
			{
    			string message = p_postRequest.responseHeaders["STATUS"];
    			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(message, @"(\d{3})");

                if (match.Groups.Count > 0 && match.Groups[0].Length > 0)
                {
                    carrierStatus = int.Parse(match.Groups[0].Value);
                }
			}

			if (carrierStatus == 1000 && p_postRequest.error != null)
			{
				System.Text.RegularExpressions.Match matchError = System.Text.RegularExpressions.Regex.Match(p_postRequest.error, @"^(\d{3})");

				if (matchError.Groups.Count > 0 && matchError.Groups[0].Length > 0) 
				{
					carrierStatus = int.Parse(matchError.Groups[0].Value);
				}
			}

            object rootObject = null;

            if (p_postRequest.error == null)
            {
                // The body is parsed only when there is no transport error and the status is 100
                // or 2xx. A reply whose status stays at 1000 takes the failure path with code
                // "1000".
                if (carrierStatus == 100 || (carrierStatus >= 200 && carrierStatus < 300))
                {
                    Utils.Log(p_postRequest.text);
                    rootObject = Json.Deserialize(p_postRequest.text);
                }
            }

            if (rootObject != null)
            {
                // Batching needs the root to be a List<object>, the type MiniJSON gives arrays;
                // any other root goes to Parse, which uses only the first name.
                if (p_batching && rootObject.GetType() == typeof(List<object>))
                {
                    _parseManager.ParseBatching(rootObject as List<object>, p_arrayMethodName, p_dicListener, requestID);
                }
                else
                {
                    _parseManager.Parse(rootObject as IDictionary, p_arrayMethodName, p_dicListener, requestID);
                }
            }
            else
            {
                // The failure payload holds "code" and "error". "error" is null when the status
                // was not 2xx but no transport error was reported.
                var errorObject = new Dictionary<string, string>();
				errorObject.Add("code", carrierStatus.ToString());
				errorObject.Add("error", p_postRequest.error);
				
                Utils.Log(carrierStatus.ToString() + " " + p_postRequest.error);

                _parseManager.ParseFailed(errorObject, p_arrayMethodName, p_dicListener, requestID);
            }
        }
		
		// Para lo casos en que no se pase ninguna función para handle
		public void EmptyHandler(IDictionary p_values, bool p_success)
		{
		}
    }
}
