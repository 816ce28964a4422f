/*
 * Scene keeps a single current instance that finds the main and 2D UI cameras and the UI layer
 * transforms at Start. Start keeps both cameras across scene loads. It also provides camera
 * masking, a counted touch disable, and skybox material switching. Awake must run before the
 * static disableTouch setter, which calls through the instance.
 */
using UnityEngine;
using System.Collections;

public class Scene : MonoBehaviour
{
	public struct Tags {
		public const string Map = "Map";
		public const string Layer = "Layer";
		public const string Tile = "Tile";
		public const string Overlay = "Overlay";
		public const string UICamera2D = "UICamera2D";
	}
	
	private Camera _mainCamera = null, _uiCamera2D = null, _uiCameraFx = null;
	private Transform _uiLayer2D = null, _uiLayer2DTop = null, _uiNameParent = null, _uiDropParent = null, _uiHurtNumParent = null, _uiLayerFx = null;

	private string _skyBoxPath = string.Empty;
	public Skybox _skybox;

	/// <summary>
	/// These hold the culling masks saved by ClearCamera. RevertCamera restores whatever was last
	/// saved, or 0 if nothing was saved.
	/// </summary>
	int uiCameraMask;
	int mainMask;
	/// <summary>
	/// Nesting counter shared by all callers of disableTouch; touch is disabled while it is above
	/// zero.
	/// </summary>
	static int _disableTimes = 0;

	public Camera mainCamera { get{ return _mainCamera; } }
	public Camera uiCamera2D { get{ return _uiCamera2D; } }
	public Camera uiCameraFx { get{ return _uiCameraFx; } }
	public Transform uiLayer2D { get{ return _uiLayer2D; } }
	public Transform uiLayer2DTop { get{ return _uiLayer2DTop; } }
	public Transform uiNameParent { get{ return _uiNameParent; } }
	public Transform uiDropParent { get{ return _uiDropParent; } }
	public Transform uiHurtNumParent { get{ return _uiHurtNumParent; } }
	public Transform uiLayerFx { get { return _uiLayerFx; } }
	UICamera _eventSystem;

	static Scene _instance = null;
	
	/// <summary>
	/// Looked up lazily from Camera.main on first use unless assigned in advance.
	/// </summary>
	private Skybox skybox{
		get{
			if (_skybox == null) {
				_skybox = Camera.main.GetComponent<Skybox>();
			}
			return _skybox;
		}
	}
	
	public static Scene instance { get { return _instance; } }

	void Awake()
	{
		// Only the older Scene component is destroyed, not its GameObject.
		if (_instance != null) {
			GameObject.Destroy (_instance);
		}

		_instance = this;
	}

	public void ClearCamera() {

		if (uiCamera2D) {
			uiCameraMask = uiCamera2D.cullingMask;
			uiCamera2D.cullingMask = 0;
		}

		if (_mainCamera) {
			mainMask = _mainCamera.cullingMask;
			_mainCamera.cullingMask = 0;
		}
	}

	public void RevertCamera() {
		if (uiCamera2D) {
			uiCamera2D.cullingMask = uiCameraMask;
		}

		if (_mainCamera) {			
			_mainCamera.cullingMask = mainMask;
		}
	}

	private void _InitLayer()
	{
		// If several cameras carry the tag, the last one found wins. Both layer fields point to
		// that camera's parent.
		foreach (Camera camera in Camera.allCameras) {
			if (camera.gameObject.CompareTag(Tags.UICamera2D))
			{
				_uiCamera2D = camera;
				_uiLayer2D = _uiCamera2D.transform.parent;

				_uiLayer2DTop = _uiCamera2D.transform.parent;
				_uiHurtNumParent = _uiLayer2D.Find("HurtNumPanel");
				_uiDropParent = _uiLayer2D.Find("DropPanel");
				_uiNameParent = _uiLayer2D.Find("NamePanel");
			}
		}
	}
	void Start()
	{
		_mainCamera = Camera.main;
		DontDestroyOnLoad(_mainCamera.gameObject);

		_InitLayer();
		// This relies on _InitLayer having found a tagged camera; otherwise _uiCamera2D is null
		// here.
		_uiCamera2D.rect = _mainCamera.rect;
		if (_uiCameraFx != null) {
			_uiCameraFx.rect = _mainCamera.rect;
		}

		StartCoroutine(_DelayUpdateLayout());
	}

	IEnumerator _DelayUpdateLayout()
	{
		// Waits one frame before reading UIRoot and marking it to persist.
		yield return null;
		_UpdateLayout();
	}

	void _UpdateLayout()
	{
		UIRoot root2D = _uiCamera2D.transform.parent.GetComponent<UIRoot>();

		DontDestroyOnLoad(root2D.gameObject);
	}

	/// <summary>
	/// <para>禁用屏幕点击/触摸</para>
	/// <para>单线程实现，无需考虑线程安全问题</para>
	/// </summary>
	public static bool disableTouch {
		set {
			// Each true must be matched by a false. For example, true, true, false leaves the
			// count at 1, so touch stays off. Extra false values clamp at 0.
			_disableTimes += value ? 1 : -1;
			if (_disableTimes < 0) {
				_disableTimes = 0;
			}
			instance._AdjustEventSystem();
		}
		get { return _disableTimes > 0; }
	}
	
	/// <summary>
	/// 当切换场景等出错时，在加载代码内调用此方法，增强健壮性
	/// </summary>
	public static void ResetDisableTouch() {
		// Only the counter is cleared; the UICamera enabled state is not changed until the next
		// disableTouch assignment.
		_disableTimes = 0;
	}
	
	public static void EnableCameraOpreate(bool val)
	{
		CameraZoom.Enable(val);
	}
	
	/// <summary>
	/// 调节点击事件器
	/// 包括2d 3d
	/// </summary>
	private void _AdjustEventSystem() {
		// Caches the UICamera from the 2D UI camera the first time it is needed.
		if (_eventSystem == null) {
			_eventSystem = uiCamera2D.GetComponent<UICamera>();
		}
		if (disableTouch) {
			if (_eventSystem.enabled) {
				_eventSystem.enabled = false;
			}
		} else {
			if (!_eventSystem.enabled) {
				_eventSystem.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// 新手引导用
	/// </summary>
	/// <param name="val"></param>
	public void SetJesture(bool val) {
		CameraZoom.Enable (val);
	}
	
	public void CameraResetDefault ()
	{
		CameraZoom.CameraResetDefault ();
	}
	
	public void SetSkyBox(string skyBoxPath)
	{
		// The old material is recycled and cleared before the new path is stored. Passing null or
		// empty therefore just removes the skybox.
		if( !string.IsNullOrEmpty(_skyBoxPath) ){
			Core.Utilities.Resourcer.Recycle(_skyBoxPath);
			skybox.material = null;
			_skyBoxPath = string.Empty;
		}
		
		_skyBoxPath = skyBoxPath;

		if( !string.IsNullOrEmpty(_skyBoxPath) )
		{
			skybox.material = Core.Utilities.Resourcer.GetMaterial(skyBoxPath);
		}
	}
	
	public void SetSkyBoxEnable(bool enable)
	{
		skybox.enabled = enable;
	}
}
