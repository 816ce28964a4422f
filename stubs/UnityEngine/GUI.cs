// Stand-in for Unity's immediate-mode drawing (GL, Gizmos, GUI, GUIStyle): calls are accepted, nothing is drawn.
namespace UnityEngine
{
	public sealed class GL
	{
		public const int QUADS = 7;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void LoadOrtho() { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public sealed class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public class GUI
	{
		/// <summary>
		/// This always returns false here, while Unity returns true on the frame the button is
		/// clicked.
		/// </summary>
		public static bool Button(Rect position, string text) { return false; }
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static string TextField(Rect position, string text) { return text; }
	}

	public sealed class GUIStyle
	{
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public sealed class GUIStyleState
	{
		public Color textColor = Color.black;
	}
}
