// Stand-in for Unity's rendering types (Renderer, Material, Shader, Mesh, RenderTexture, Projector, Skybox, ParticleSystem, ...): plain data, nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Bounds bounds;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] _materials = new Material[0];

		public Material[] materials { get { return _materials; } set { _materials = value ?? new Material[0]; } }
		/// <summary>
		/// The shared and plain accessors give the same array and the same materials here. Unity's
		/// materials and material make copies for this renderer.
		/// </summary>
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
		public Material material
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
			}
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
		public Mesh sharedMesh;
		public bool updateWhenOffscreen;
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader;
		public int renderQueue = -1;

		/// <summary>From ShaderLab source: only the shader's name is kept.</summary>
		public Material(string contents)
		{
			Match m = Regex.Match(contents ?? "", "Shader\\s*\"([^\"]*)\"");
			shader = new Shader { name = m.Success ? m.Groups[1].Value : "" };
		}

		public Material(Material source)
		{
			_props = new Dictionary<string, object>(source._props);
			shader = source.shader;
			renderQueue = source.renderQueue;
		}

		/// <summary>
		/// True only for properties set on this material. Unity asks the shader whether it declares
		/// the property.
		/// </summary>
		public bool HasProperty(string propertyName) { return _props.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { _props[propertyName] = color; }
		public Color GetColor(string propertyName)
		{
			object v;
			return _props.TryGetValue(propertyName, out v) && v is Color ? (Color)v : new Color(0, 0, 0, 0);
		}
		public void SetFloat(string propertyName, float value) { _props[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { _props[propertyName] = texture; }
		public bool SetPass(int pass) { return true; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader, whereas Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public sealed class Mesh : Object
	{
		public int subMeshCount = 1;
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { }
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return new RenderTexture { width = width, height = height };
		}

		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Projector : Behaviour
	{
		public float nearClipPlane = 0.1f;
		public float farClipPlane = 100;
		public float fieldOfView = 60;
		public float aspectRatio = 1;
		public bool orthographic;
		public float orthographicSize = 10;
		public Material material;
	}

	public sealed class Skybox : Behaviour
	{
		public Material material;
	}

	public sealed class RenderSettings : Object
	{
		public static FogMode fogMode = FogMode.ExponentialSquared;
	}

	public sealed class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}

	public sealed class ParticleSystem : Component
	{
		public float duration = 5;
		public float emissionRate = 10;
		public bool enableEmission = true;
		public bool loop = true;
		public float startDelay;
		public float startLifetime = 5;
		public float startRotation;
		public float startSize = 1;
		public float startSpeed = 5;

		public void Play(bool withChildren) { }
		public void Pause(bool withChildren) { }
		public void Simulate(float t, bool withChildren) { }
	}
}
