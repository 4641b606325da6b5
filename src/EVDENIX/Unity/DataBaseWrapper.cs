/*
 * Keeps one XML document as a small local data store. The file lives in
 * Application.persistentDataPath and is copied there from the packaged assets on first use. It is
 * then parsed on a background thread. Get and GetAll turn XML nodes into objects with
 * XmlSerializer, while Insert, Delete and Save change the in-memory document and write it back to
 * disk. Each method that reads the document, and EraseXML, first joins the loading thread, so
 * callers may use the wrapper right after construction.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace EVDENIX.Unity
{
	public class DataBaseWrapper
	{
		/// <summary>
		/// Parsed document; stays null when no file was found at construction, and is set back to
		/// null by EraseXML.
		/// </summary>
		protected XmlDocument mXmlRoot;		

		protected string mXmlName;
		
		private string mPrivXmlPath;

        /// <summary>
        /// Background loader started by InitializeXML; joined before the document is used, so
        /// callers never read a half-parsed document.
        /// </summary>
        protected Thread mXmlLoadingThread;

        private DataBaseWrapper() { }

		/// <summary>
		/// Full path of the file in the persistent data folder, computed once on first access;
		/// stays null while mXmlName is null.
		/// </summary>
		protected string mXmlPath 
		{
			get
			{
				if (mPrivXmlPath == null && mXmlName != null)
				{
					mPrivXmlPath = System.IO.Path.Combine(Application.persistentDataPath, mXmlName);
				}
				return mPrivXmlPath;
			}
		}
        
		/// <summary>
		/// Loading starts here, so the file name must match the file both in the persistent folder
		/// and in the packaged assets.
		/// </summary>
		public DataBaseWrapper(string p_xmlFileName)
		{
			mXmlName = p_xmlFileName;
			InitializeXML();
		}

		/// <summary>
		/// Subclasses may override this to save elsewhere, but reads on construction still come
		/// from mXmlPath.
		/// </summary>
		protected virtual string GetWriteXMLPath()
        {
			return mXmlPath;
		}

		/// <summary>
		/// Returns the persistent copy, creating it from the packaged file first when it is absent,
		/// so later runs read the copy that saves update.
		/// </summary>
		protected string GetReadXMLPath()
        {
			if (File.Exists(mXmlPath))
            {
				return mXmlPath;
			}
			else
            {				
				WWW www = new WWW("jar:file://" + Application.dataPath + "!/assets/" + mXmlName);
                // Blocks the calling thread until the request finishes, because this method must
                // return a path synchronously.
                while (!www.isDone)    //cannot use "yield return www" here
                {
                }
                // Copies the packaged file into the writable folder; from then on File.Exists
                // above succeeds and this branch is skipped.
                File.WriteAllBytes(mXmlPath, www.bytes);

				return mXmlPath;
			}
		}

		private void LoadXMLThreaded()
        {
			mXmlRoot.Load(mXmlPath);
		}

		// Init/open DataSet File
		protected void InitializeXML()
        {  
            string xmlPath = GetReadXMLPath ();

			// A document that is already loaded is kept; a missing file leaves mXmlRoot null,
			// which Insert and Delete check for.
			if(mXmlRoot == null && File.Exists(xmlPath))
			{
				mXmlRoot = new XmlDocument();
				// With no resolver, DTDs or external entities referenced by the file are not
				// fetched.
				mXmlRoot.XmlResolver = null;
                // Parsing runs off the calling thread.
                mXmlLoadingThread = new Thread(LoadXMLThreaded);
                mXmlLoadingThread.Start();
			}else{
				Debug.LogError("DataBaseWrapper : InitializeXML - XML File not found : " + xmlPath);
			}
		}
        
		/// <summary>
		/// Writes the whole in-memory document to the write path, replacing that file.
		/// </summary>
		public void SaveXML()
        {
			mXmlRoot.Save(GetWriteXMLPath());
		}
		
		public void EraseXML()
        {            
            // Waits for a load in progress before the document is dropped and its file deleted.
            if (mXmlLoadingThread != null)
            {
                if (mXmlLoadingThread.IsAlive)
                {
                    mXmlLoadingThread.Join();
                }
            }

			mXmlRoot = null;

			string writePath = GetWriteXMLPath();

			if(File.Exists(writePath))
            {
				// With the default write path this is the persistent copy, so the next
				// construction copies the packaged file in again.
				File.Delete(writePath);
			}
		}

        /// <summary>
        /// Tells whether the given type implements IEnumerable
        /// </summary>
        /// <param name="p_t">the type to test</param>
        /// <returns><c>true</c> if the type implements IEnumerable, <c>false</c> otherwise.</returns>
        private bool TestClassImplementsIEnumerable(Type p_t)
        {
            return typeof(IEnumerable).IsAssignableFrom(p_t);
        }

        /// <summary>
        /// Reads every child of the element named after T's full type name plus "s" (type Game.Item
        /// reads &lt;Game.Items&gt;), deserialising each child with T's full name as root element.
        /// Returns null, not an empty list, when the root, the list element or its items are
        /// missing.
        /// </summary>
        public List<T> GetAll<T>(string p_listNodeName, string p_nodeName, bool p_isNullable = true)
        {
            if (mXmlLoadingThread != null && mXmlLoadingThread.IsAlive)
            {
                mXmlLoadingThread.Join();
            }

            XmlNode rootNode = mXmlRoot.DocumentElement;

            var retValue = new List<T>();

            if (rootNode != null)
            {
                XmlNode xmlMaps = rootNode.SelectSingleNode(typeof(T).ToString() + "s");
                if (xmlMaps != null)
                {
                    var xRoot = new XmlRootAttribute();
                    xRoot.ElementName = typeof(T).ToString();
                    xRoot.IsNullable = p_isNullable;
                    var serializer = new XmlSerializer(typeof(T), xRoot);
                    foreach (XmlNode node in xmlMaps)
                    {
                        var reader = new XmlNodeReader(node);
                        var data = (T)serializer.Deserialize(reader);
                        reader.Close();
                        retValue.Add(data);
                    }
                }
            }

            if (retValue.Count == 0)
                retValue = null;
            return retValue;
        }

		/// <summary>
		/// Finds one record by id and deserialises it with p_nodeName as root element name; returns
		/// default(T), which is null for classes, when nothing matches.
		/// </summary>
		public T Get<T>(string p_id, string p_listNodeName, string p_nodeName, bool p_isNullable = true)
		{
            if (mXmlLoadingThread != null && mXmlLoadingThread.IsAlive)
            {
                mXmlLoadingThread.Join();
            }

			XmlNode rootNode = mXmlRoot.DocumentElement;
            T retValue = default(T);

			if (rootNode != null)
			{
                var xRoot = new XmlRootAttribute();
                xRoot.ElementName = p_nodeName;
                xRoot.IsNullable = p_isNullable;
                var serializer = new XmlSerializer(typeof (T), xRoot);

                // Single objects are looked up inside the list element; types that implement
                // IEnumerable are looked up directly under the root.
                if (!TestClassImplementsIEnumerable(typeof(T)))
                {
                    XmlNode xmlMap = rootNode.SelectSingleNode(p_listNodeName);
                    if (xmlMap != null)
                    {
                        // The id goes into the XPath as given: node "Item" and id "3" give
                        // Item[@id=3], which compares the attribute as a number.
                        XmlNode data = xmlMap.SelectSingleNode(p_nodeName + "[@id=" + p_id + "]");
                        if (data != null)
                        {
                            var reader = new XmlNodeReader(data);
                            retValue = (T)serializer.Deserialize(reader);
                            reader.Close();
                        }
                    }
                }
                else
                {
                    Debug.Log("check " + p_nodeName + "[@id=" + p_id + "]");
                    XmlNode data = rootNode.SelectSingleNode(p_nodeName + "[@id=" + p_id + "]");
                    if (data != null)
                    {
                        var reader = new XmlNodeReader(data);
                        retValue = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    else
                        Debug.LogError("Node not found");
                }
			}

			return retValue;
		}
		
		/// <summary>
		/// Adds or replaces a record and saves the whole file. With a list element, any p_nodeName
		/// child whose id equals p_object.GetId() is removed and the new record appended there.
		/// Without one, the first root child named p_nodeName is replaced. If the list element is
		/// missing, nothing is written or saved.
		/// </summary>
		public void Insert(IDataObject p_object, string p_listNodeName, string p_nodeName, bool p_isNullable = true)
		{
			if(mXmlRoot == null)
            {
				Debug.LogError("DataBaseWrapper : Insert" + p_object.GetType() + " - No xml file found.");
				return;
			}

            if (mXmlLoadingThread != null)
            {
                if (mXmlLoadingThread.IsAlive)
                {
                    mXmlLoadingThread.Join();
                }
            }
			// Built for the runtime type, so the element name comes from that type or its XML
			// attributes, not from p_nodeName.
			XmlSerializer serializer = new XmlSerializer(p_object.GetType());
			
			// Find the root node
			XmlNode rootNode = mXmlRoot.DocumentElement;
			XPathNavigator writer = null;

			if(p_listNodeName != null)
            {
				XmlNode xmlMap = rootNode.SelectSingleNode(p_listNodeName);
				if(xmlMap != null)
                {
					//Check if id already in the xml then remove it
					XmlNode data = xmlMap.SelectSingleNode(p_nodeName + "[@id=" + p_object.GetId() + "]");
					if(data != null){
						xmlMap.RemoveChild(data);
					}
					writer = xmlMap.CreateNavigator();
				}
                else
                {
                    Debug.LogError("[DataBaseWrapper Insert] Could not find list node " + p_listNodeName);
                }
			}
            else
            {
				XmlNode data = rootNode.SelectSingleNode(p_nodeName);
				
				if(data != null)
                {
					rootNode.RemoveChild(data);
				}
				writer = rootNode.CreateNavigator();
			}
			
			if(writer != null)
            {
				// The returned writer adds its output as a new last child of the navigator's node;
				// the Close call below commits it.
				XmlWriter writerObj = writer.AppendChild();
				// Keeps an XML declaration from being written inside the document.
				writerObj.Settings.OmitXmlDeclaration = true;
							
				XmlSerializerNamespaces emptyNamespace = new XmlSerializerNamespaces();
                if (p_listNodeName != null)
                {
                    // An empty prefix and namespace pair stops XmlSerializer from adding xsi and
                    // xsd declarations to records in a list; records appended under the root still
                    // get them.
                    emptyNamespace.Add(String.Empty, String.Empty);
                }
				
				serializer.Serialize(writerObj, p_object, emptyNamespace);
				
				writerObj.Close();
				
				SaveXML();
			}
		}

        /// <summary>
        /// Replaces the whole file with p_object serialised as its root element, then reloads the
        /// document synchronously from that file, so earlier records are gone.
        /// </summary>
        public void Save(IDataObject p_object)
        {
            if (mXmlLoadingThread != null)
            {
                if (mXmlLoadingThread.IsAlive)
                {
                    mXmlLoadingThread.Join();
                }
            }

            string path = GetWriteXMLPath();
            using (var stream = new StreamWriter(path))
            {
                var serializer = new XmlSerializer(p_object.GetType());
                serializer.Serialize(stream, p_object);
                stream.Close();
            }
            mXmlRoot = new XmlDocument();
            mXmlRoot.XmlResolver = null;
            mXmlRoot.Load(path);
        }

        /// <summary>
        /// Removes the record matching p_object, then saves. When p_listNodeName is non-null, the
        /// list element and record are found by the runtime type name plus 's' and by the type name
        /// with its id. Otherwise the first root child named after the type is removed. The file is
        /// saved even when nothing was removed.
        /// </summary>
        public void Delete(IDataObject p_object, string p_listNodeName, string p_nodeName)
        {
			if(mXmlRoot == null)
            {
				Debug.LogError("DataBaseWrapper : Delete" + p_object.GetType() + " - No xml file found for UserData.");
				return;
			}

            if (mXmlLoadingThread != null)
            {
                if (mXmlLoadingThread.IsAlive)
                {
                    mXmlLoadingThread.Join();
                }
            }

			//Find the root node
			XmlNode rootNode = mXmlRoot.DocumentElement;
			
			if(p_listNodeName != null)
            {
				XmlNode xmlMap = rootNode.SelectSingleNode(p_object.GetType().ToString() + 's');
				if(xmlMap != null)
                {
					XmlNode data = xmlMap.SelectSingleNode(p_object.GetType().ToString() + "[@id=" + p_object.GetId() + "]");
					if(data != null)
						xmlMap.RemoveChild(data);
					else
						Debug.LogError("DataBaseWrapper : Delete - No " + p_object.GetType() + " with ID" + p_object.GetId() + " found");
				}
                else
                {
                    Debug.LogError("DataBaseWrapper : Delete - " + p_object.GetType() + "s node not found");
                }
			}
            else
            {
				XmlNode data = rootNode.SelectSingleNode(p_object.GetType().ToString());
				
				if(data != null)
					rootNode.RemoveChild(data);
			}
			
			SaveXML();
		}
	}
}
