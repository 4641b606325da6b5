/*
 * Keeps a bounded in-memory cache of data objects in front of a DataBaseWrapper. Get looks in the
 * cache first and, on a miss, loads the object through a wrapper and caches it. _objectList holds
 * the objects by id and _objectIdList holds their ids in the order used for eviction; the two are
 * changed together.
 */
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;

namespace EVDENIX.Unity
{
	public class DataBuffer<T> where T : IDataObject
	{
		private string       _xmlPath;
		private int          _bufferSize;
		private DataBaseWrapper _database;
		private Dictionary<string, T> 	_objectList = new Dictionary<string, T>();
		private List<string>			_objectIdList = new List<string>();

		private DataBuffer() { }

		public DataBuffer(string p_xmlPath, int p_bufferSize)
		{
			_xmlPath = p_xmlPath;
			_bufferSize = p_bufferSize;
		}

		public DataBuffer(DataBaseWrapper p_databse, int p_bufferSize)
		{
			_database = p_databse;
			_bufferSize = p_bufferSize;
		}

		public void ClearDataBuffer()
		{
			_objectList.Clear();
			_objectIdList.Clear();
		}

		/// <summary>
		/// On a cache miss this overload opens its own wrapper from the XML path and keeps it for
		/// later calls; after the database constructor, the given wrapper is used instead.
		/// </summary>
		public T Get(string p_id, string p_listNodeName, string p_nodeName)
		{
			T _object = GetFromCache(p_id);
			if (_object == null)
			{
				if (_database == null)
				{
					_database = new DataBaseWrapper(_xmlPath);
				}
				_object = GetFromDatabase(_database, p_id, p_listNodeName, p_nodeName);
			}
			return _object;
		}

		/// <summary>
		/// Uses the given wrapper for a miss without storing it, so _database is left as it was.
		/// </summary>
		public T Get(string p_id, DataBaseWrapper p_database, string p_listNodeName, string p_nodeName)
		{
			T _object = GetFromCache(p_id);
			if (_object == null)
			{
				_object = GetFromDatabase(p_database, p_id, p_listNodeName, p_nodeName);
			}
			return _object;
		}

		private T GetFromCache(string p_id)
		{
			T _object = default(T);

			if (_objectList.ContainsKey(p_id))
			{
				Debug.Log("has object");
				_objectIdList.Remove(p_id);
				_objectIdList.Insert(0, p_id); // MRU.
				_object = _objectList[p_id];
			}
			return _object;
		}

		private T GetFromDatabase(DataBaseWrapper p_database, string p_id, string p_listNodeName, string p_nodeName)
		{
			T _object = default(T);
			Debug.Log("fetch object in database");
			_object = p_database.Get<T>(p_id, p_listNodeName, p_nodeName, true);
			if (_object == null)
			{
				return _object;
			}
			// When the id list already holds _bufferSize entries, the id at index 0 is evicted
			// before the new one is added. Cache hits move to index 0, and new loads are appended
			// at the end. Example: with size 2, loading A then B gives [A, B], and loading C then
			// evicts A.
			if (_objectIdList.Count == _bufferSize)
			{
				_objectList.Remove(_objectIdList[0]);
				_objectIdList.RemoveAt(0);
			}
			// The object is cached under its own GetId() rather than under p_id, so a later lookup
			// hits only when the two match; Dictionary.Add throws if that id is already cached.
			string id = _object.GetId();
			_objectList.Add(id, _object);
			_objectIdList.Add(id);

			return _object;
		}
	}
}
