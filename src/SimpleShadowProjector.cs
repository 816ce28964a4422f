/*
 * Renders the layers chosen by SetCullingMask into a RenderTexture from the projector's own
 * viewpoint. It feeds that texture to a cloned projector material as _ShadowTex, so the Projector
 * casts the image. The GameObject needs a Projector component, and the projector follows trfTarget
 * each frame.
 */
using UnityEngine;


//最核心的就是 一个放影子的材质
public class SimpleShadowProjector : MonoBehaviour
{
	//需要跟随角色移动的目标
	public Transform trfTarget;
	public int projectorWidth;		// 0: the screen's width, read in Awake
	public int projectorHeight;		// 0: the screen's height, read in Awake
	public Vector3 projectorAngle = new Vector3(145, 45, 0);
	public Vector3 offsetPos = Vector3.back * 10.0f;

	#region cache
	Transform _trf;
	Camera _pjCamera;
	RenderTexture _shadowRT;
	Projector _projector;
	Material _pjMaterial;
	Color _color = new Color(1, 1, 1, 0);
	#endregion

	private void Awake()
	{
		_trf = transform;
		if (projectorWidth == 0)
		{
			projectorWidth = Screen.width;
		}
		if (projectorHeight == 0)
		{
			projectorHeight = Screen.height;
		}
		//阴影投射器
		_projector = gameObject.GetComponent<Projector>();
		// A copy of its own, so projectors that share a material each keep their own shadow texture.
		_pjMaterial = new Material(_projector.material);
		_projector.material = _pjMaterial;

		_pjCamera = gameObject.AddComponent<Camera>();
		// Disabled so Unity never renders it on its own; Update calls Render once per frame
		// instead.
		_pjCamera.enabled = false;
	}

	private void Start()
	{   // 生成一个RenderTexture
		_shadowRT = RenderTexture.GetTemporary(projectorWidth, projectorHeight, 0, RenderTextureFormat.ARGB32);
		_shadowRT.hideFlags = HideFlags.DontSaveInEditor;               
        _pjCamera.targetTexture = _shadowRT;


		// Each render clears to white with alpha 0, so the texture's alpha stays 0 wherever
		// nothing is drawn.
		_pjCamera.clearFlags = CameraClearFlags.Color;
        _pjCamera.backgroundColor = _color;

        
        // The camera copies the projector's frustum so the rendered image lines up with the area
        // the projector covers.
        _pjCamera.farClipPlane = _projector.farClipPlane;
        _pjCamera.nearClipPlane = _projector.nearClipPlane; 
       
        _pjCamera.orthographic = _projector.orthographic;
        _pjCamera.fieldOfView = _projector.fieldOfView; 
        _pjCamera.aspect = _projector.aspectRatio; 
        _pjCamera.orthographicSize = _projector.orthographicSize; 

		_pjCamera.depthTextureMode = DepthTextureMode.None;
		_pjCamera.renderingPath = RenderingPath.Forward;

	
		UpdateAngle();
		UpdatePos();
	}

	void OnDestroy()
	{
		if (_shadowRT != null) {
			// The texture came from GetTemporary, so it is returned with ReleaseTemporary.
			RenderTexture.ReleaseTemporary(_shadowRT);
			_shadowRT = null;
		}
		Destroy(_pjMaterial);
	}

	private void Update()
	{
		UpdatePos();
		_pjMaterial.SetTexture("_ShadowTex", _shadowRT);
		_pjCamera.Render();
	}

	public void SetCullingMask(int mask) {
		_pjCamera.cullingMask = mask;
	}

	public void UpdatePos()
	{
		if (trfTarget == null)
			return;

		_trf.position = trfTarget.position;
		// Translate works in local space here, so offsetPos runs along the projector's rotated
		// axes. The default moves it 10 units back along its own facing.
		_trf.Translate(offsetPos);
	}

	public void UpdateAngle()
	{
		// Only Start calls this, so a later change to projectorAngle takes effect only when this
		// is called again.
		_trf.rotation = Quaternion.Euler(projectorAngle);
	}
}
