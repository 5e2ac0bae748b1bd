// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the plug-in base class and its
// log source, which writes each entry as one line to standard output. Not the real library.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(String GUID, String Name, String Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}

		public String GUID { get; }
		public String Name { get; }
		public String Version { get; }
	}

	public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}

		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly String sourceName;

		public ManualLogSource(String sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogWarning(Object data) => Log("Warning", data);

		public void LogError(Object data) => Log("Error", data);

		private void Log(String level, Object data) => Console.WriteLine("[" + level + ":" + sourceName + "] " + data);
	}
}
