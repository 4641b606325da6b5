/*
 * Resolves Android internal and external storage paths through AndroidNativeUtility, then moves
 * six data files from external to internal storage before setting the static IsInitialized. Awake
 * stores the instance that PersistentDataPath reads, so that property needs an awakened
 * PathManager. Start requests both paths; each callback normalises its path, unsubscribes itself
 * and raises its flag, while the coroutine polls once per frame until both flags are set.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class PathManager : MonoBehaviour {
	private bool _iinitialized = false;
	private bool _einitialized = false;

	private static bool _isInitialized = false;
	private string _internalDataPath = "/";
	private string _externalDataPath = "/";

	public static bool IsInitialized { get { return _isInitialized; } }
	public static string PersistentDataPath { get { return _instance._internalDataPath; } }

	static PathManager _instance = null;
	
	void Awake()
	{
		_instance = this;
	}

	IEnumerator Start() {
		// Each handler is attached before its request, so a result raised during the call is still
		// caught.
		AndroidNativeUtility.InternalStoragePathLoaded += InternalStoragePathLoaded;
		SA_Singleton<AndroidNativeUtility>.instance.GetInternalStoragePath();
		AndroidNativeUtility.ExternalStoragePathLoaded += ExternalStoragePathLoaded;
		SA_Singleton<AndroidNativeUtility>.instance.GetExternalStoragePath();

		do {
			yield return new WaitForEndOfFrame();
		} while (!_instance._iinitialized || !_instance._einitialized);
		CheckFile("ga.dat");
		CheckFile("gab.dat");
		CheckFile("cr.dat");
		CheckFile("push.dat");
		CheckFile("user.dat");
		CheckFile("audio.dat");
		_isInitialized = true;
	}
	void InternalStoragePathLoaded (string path) {
		_internalDataPath = path;
		// Appends a slash and collapses doubles, so "/a/b" and "/a/b/" both become "/a/b/".
		_internalDataPath = (_internalDataPath + "/").Replace("//", "/");
		AndroidNativeUtility.InternalStoragePathLoaded -= InternalStoragePathLoaded;
		_iinitialized = true;
	}

	void ExternalStoragePathLoaded (string path) {
		_externalDataPath = path;
		_externalDataPath = (_externalDataPath + "/").Replace("//", "/");
		AndroidNativeUtility.ExternalStoragePathLoaded -= ExternalStoragePathLoaded;
		_einitialized = true;
	}

	/// <summary>
	/// Copies a file only when read permission is held, the internal file is missing and the
	/// external one exists. The external copy is deleted only when write permission is also held.
	/// </summary>
	void CheckFile(string fileName) {
		if (PermissionsManager.IsPermissionGranted(AN_ManifestPermission.READ_EXTERNAL_STORAGE)) {
			if (!File.Exists(_instance._internalDataPath + fileName)) {
				if (File.Exists(_instance._externalDataPath + fileName)) {
					File.Copy(_instance._externalDataPath + fileName, _instance._internalDataPath + fileName);
					if (PermissionsManager.IsPermissionGranted(AN_ManifestPermission.WRITE_EXTERNAL_STORAGE)) {
						File.Delete(_instance._externalDataPath + fileName);
					}
				}
			}
		}
	}
}
