// Stand-in for Stan's Assets Android Native plug-in: storage paths, permissions and local notifications.
// The device here is this machine: the internal storage path is Application.persistentDataPath, the
// external one the setting ExternalStoragePath (default persistentDataPath + "/external"); paths answer
// through the static events on the next frame, as the native callbacks do. Every permission is granted.
// Scheduled local notifications are recorded in AndroidNotificationManager.Scheduled.
using System;
using System.Collections.Generic;
using System.IO;
using PluginStandIns;
using UnityEngine;

public class AndroidNativeUtility : SA_Singleton<AndroidNativeUtility>
{
	// The external storage folder; null means Application.persistentDataPath + "/external".
	public static string ExternalStoragePath;

	public static event Action<string> InternalStoragePathLoaded;
	public static event Action<string> ExternalStoragePathLoaded;

	public void GetInternalStoragePath()
	{
		string path = Application.persistentDataPath;
		PluginRunner.NextFrame(() => InternalStoragePathLoaded?.Invoke(path));
	}

	public void GetExternalStoragePath()
	{
		string path = ExternalStoragePath ?? Application.persistentDataPath + "/external";
		Directory.CreateDirectory(path);
		PluginRunner.NextFrame(() => ExternalStoragePathLoaded?.Invoke(path));
	}
}

public enum AN_ManifestPermission { READ_EXTERNAL_STORAGE, WRITE_EXTERNAL_STORAGE }

public static class PermissionsManager
{
	public static bool IsPermissionGranted(AN_ManifestPermission permission) => true;
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	public class ScheduledNotification
	{
		public int Id;
		public string Title;
		public string Message;
		public int Seconds;
	}

	public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
	static int _lastId;

	public int ScheduleLocalNotification(string title, string message, int seconds)
	{
		ScheduledNotification notification = new ScheduledNotification { Id = ++_lastId, Title = title, Message = message, Seconds = seconds };
		Scheduled.Add(notification);
		Debug.Log("Local notification " + notification.Id + " in " + seconds + " s: " + title + " / " + message);
		return notification.Id;
	}

	public void CancelAllLocalNotifications()
	{
		Scheduled.Clear();
	}
}
