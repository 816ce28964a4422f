// Stand-in for Unity's small enums (camera, render and fog settings), attributes, UnityException and SleepTimeout.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2 }
	public enum DepthTextureMode { None = 0 }
	public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }
	public enum FogMode { Linear = 1, ExponentialSquared = 3 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public class UnityException : Exception
	{
		public UnityException() : base("A Unity Runtime error occurred!") { }
		public UnityException(string message) : base(message) { }
	}

	public sealed class SerializeField : Attribute { }

	public sealed class HideInInspector : Attribute { }

	public sealed class ContextMenu : Attribute
	{
		/// <summary>
		/// The item name is dropped here, while Unity keeps it in menuItem.
		/// </summary>
		public ContextMenu(string itemName) { }
	}
}
