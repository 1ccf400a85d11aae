/*
 * Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the plug-in base class and a
 * log source that writes to the console.
 */
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string guid, string name, string version)
		{
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			Logger = new ManualLogSource(GetType().Name);
		}

		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogInfo(object data) => Write("Info", data);

		public void LogWarning(object data) => Write("Warning", data);

		public void LogError(object data) => Write("Error", data);

		private void Write(string level, object data)
		{
			Console.WriteLine($"[{level}: {sourceName}] {data}");
		}
	}
}
