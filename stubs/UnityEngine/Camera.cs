// Stand-in for Unity's Camera: holds its settings, projects points with real maths; renders nothing.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public float fieldOfView = 60;
		public bool orthographic;
		public float orthographicSize = 5;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		float _aspect = -1;

		/// <summary>Width over height of the viewport unless set.</summary>
		public float aspect
		{
			get { return _aspect > 0 ? _aspect : pixelWidth / pixelHeight; }
			set { _aspect = value; }
		}

		float pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width * rect.width; } }
		float pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height * rect.height; } }
		float pixelX { get { return targetTexture != null ? 0 : Screen.width * rect.x; } }
		float pixelY { get { return targetTexture != null ? 0 : Screen.height * rect.y; } }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")); }
		}

		/// <summary>Enabled cameras on active objects.</summary>
		public static Camera[] allCameras
		{
			get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		/// <summary>
		/// Nothing is drawn here, unlike Unity, which renders the camera's view to its target.
		/// </summary>
		public void Render() { }

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfView
		{
			get
			{
				float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.PI / 360f);
				return new Vector2(h * aspect, h);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
			Vector2 h = HalfView;
			float s = orthographic ? 1 : l.z;
			return new Vector3(l.x / (s * h.x) * 0.5f + 0.5f, l.y / (s * h.y) * 0.5f + 0.5f, l.z);
		}

		/// <summary>
		/// This method is private here, whereas Unity exposes ViewportToWorldPoint publicly.
		/// </summary>
		Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 h = HalfView;
			float s = orthographic ? 1 : position.z;
			var l = new Vector3((position.x * 2 - 1) * h.x * s, (position.y * 2 - 1) * h.y * s, position.z);
			Transform t = transform;
			return t.position + t.rotation * l;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(pixelX + v.x * pixelWidth, pixelY + v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3((position.x - pixelX) / pixelWidth, (position.y - pixelY) / pixelHeight, position.z));
		}
	}
}
