// Stand-in for the Unity engine: Screen (a fixed 1280x720 window at 96 dpi) and SystemInfo (this machine).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 96f;
		// One of the SleepTimeout values.
		public static int sleepTimeout { get; set; } = -2;
	}

	public static class SystemInfo
	{
		public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");

		public static string deviceModel
		{
			get
			{
				try
				{
					const string dmi = "/sys/class/dmi/id/product_name";
					if (File.Exists(dmi))
					{
						string name = File.ReadAllText(dmi).Trim();
						if (name.Length > 0) return name;
					}
				}
				catch (Exception) { }
				return Environment.MachineName;
			}
		}
	}
}
