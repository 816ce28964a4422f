/*
 * Loads Unity assets by path, synchronously or through queued asynchronous requests, from the
 * VersionMgr update directory, from Resources, from encrypted bundles embedded in Resources, or
 * from the local cache. Each loaded path gets a reference-counted AssetInfo in _assets.
 * Asynchronous requests for the same path share one LoadInfo in _loadingInfo. Step must run every
 * frame to advance those requests, fire their callbacks, drain _bundleHandleWaits and run a
 * deferred GC. Paths that failed once go into notExistFiles and are refused until
 * ClearNotExistFiles or Clear. UnLoadAsset frees an entry once its count reaches zero, and Clear
 * tears down everything and forces a GC.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Core.Utilities;
using LuaInterface;

namespace Core
{
	/// <summary>
	/// LoadInfo.onDone looks up already loaded bundles through the static instance, so asynchronous
	/// loads assume that instance is the manager handling them.
	/// </summary>
	public class AssetMgr : IClear
	{
		/// <summary>
		/// Time.realtimeSinceStartup of the last UnloadUnusedAssets; GC_ing skips non-forced runs
		/// within 2 seconds of it.
		/// </summary>
		private float _lastUnloadTime;
		/// <summary>
		/// Bundle path of the level loaded by LoadUpdateScene; together with the group path below
		/// it is released by DestroyLastScene and CleanSceneBundle.
		/// </summary>
		private string _lastBundleLevel;
		private string _lastBundleLevelGroup;
		/// <summary>
		/// Scene directory prefix, computed once when the instance is built and prepended to every
		/// scene level and group path.
		/// </summary>
		private string _sceneDir = AssetConst.GetAssetDir(AssetType.scene);
		// ref2count
		private Dictionary<string, AssetInfo> _assets = new Dictionary<string, AssetInfo>();
		/// <summary>
		/// Objects marked DontDestroyOnLoad, keyed by a caller-chosen name; a duplicate name is
		/// rejected by RegisterDontDestroyObject.
		/// </summary>
		private IDictionary<string, UnityEngine.Object> _residentObjects = new Dictionary<string, UnityEngine.Object>();
		/// <summary>
		/// Countdown in Step calls: GC(false) sets it to 1 so the next Step runs a non-forced
		/// GC_ing, and 0 means nothing is pending.
		/// </summary>
		private int gcFlg;
		private List<AssetInfo> _bundleHandleWaits = new List<AssetInfo>();
		/// <summary>
		/// At most one pending load per path; further requests for a path already here only append
		/// their callbacks.
		/// </summary>
		private Dictionary<string, LoadInfo> _loadingInfo = new Dictionary<string, LoadInfo>();
		/// <summary>
		/// When true, loads first look in the VersionMgr update directory and then in embedded or
		/// local-cache bundles; when false, plain Resources is used.
		/// </summary>
		public static bool useUpdate = false;
		/// <summary>
		/// When set, each newly requested path is added to useAssets, and the whole sorted list is
		/// logged as a warning.
		/// </summary>
		public bool printUseAssets = false;
		public List<string> useAssets = new List<string>();
		/// <summary>
		/// In GetAsset, plain Resources loads are recorded in _assets only when this is set; a
		/// forced GC also dumps the cache contents when it is set.
		/// </summary>
		public static bool debugFlg = Logger.isDebugBuild;
		private List<string> notExistFiles = new List<string>();
		public static readonly AssetMgr instance = new AssetMgr();

		/// <summary>
		/// Counts distinct paths still loading, not the callbacks waiting on them.
		/// </summary>
		public int loadingCount
		{
			get
			{
				return _loadingInfo.Count;
			}
		}

		/// <summary>
		/// 重置不存在的文件.
		/// </summary>
		public void ClearNotExistFiles()
		{
			notExistFiles.Clear();
		}

		/// <summary>
		/// 获取本地资源.
		/// 对应 AssetsHelper.ExportUpdate 导出.
		/// </summary>
		public T GetAsset<T>(string path, AssetType type, bool isPack = false) where T : UnityEngine.Object
		{
			// A path that failed before returns null without retrying until ClearNotExistFiles or
			// Clear empties the list.
			if (notExistFiles.Contains(path))
			{
				return null;
			}
			if (printUseAssets)
			{
				if (!useAssets.Contains(path))
				{
					useAssets.Add(path);
					useAssets.Sort();
					UnityEngine.Debug.LogWarning(string.Join("\n", useAssets.ToArray()));
				}
			}
			// The routing type is derived from the path by AssetConst, not taken from the type
			// argument.
			AssetType t = (AssetType)AssetConst.GetAssetType(path);
			// GetAssetIn increments cite on a hit, so every cache hit is a reference the caller
			// releases with UnLoadAsset.
			AssetInfo info = GetAssetIn(path);
			if (isPack || AssetConst.IsPackBundle(t))
			{
				if (info != null)
				{ // already handle in GetPackAssetAsync<T>.
					return null;
				}
			}
			T res = (info != null) ? (T)info.obj : null;
			if (res == null)
			{
				// With useUpdate on, an updated bundle from VersionMgr takes priority over every
				// other source.
				UnityEngine.AssetBundle ab = useUpdate ? VersionMgr.instance.GetUpdateAssets<T>(path, t) : null;
				if (ab != null)
				{
					res = ab.mainAsset as T;
					UpdateAsset(path, ab, res, t);
				}
				else if (!useUpdate)
				{
					// A plain Resources result is not recorded, and so not reference-counted,
					// unless debugFlg is set.
					res = Resources.Load<T>(path);

					if (debugFlg)
					{
						if (res != null)
						{
							UpdateAsset(path, null, res, t);
						}
					}

					if (res == null)
					{
						Debugger.LogError("getAsset Resources load null :type={0},path={1},resType={2}", t, path, typeof(T));
						if (!notExistFiles.Contains(path))
						{
							notExistFiles.Add(path);
						}
					}
				}
				else if (AssetConst.InResoures(t))
				{ // 嵌入 RES 的资源.
					UnityEngine.Debug.LogWarning("AssetConst.InResoures(t)");
					// Embedded bundles are stored in Resources as TextAssets under a name from the
					// "map" file. Their bytes are read, the TextAsset is released, and the bytes
					// are decrypted and turned into a bundle synchronously.
					string resFile = GetResourceMapFile(path);
					TextAsset ta = Resources.Load<TextAsset>(resFile);
					byte[] bytes = ta != null ? ta.bytes : null;
					if (ta != null)
					{
						Resources.UnloadAsset(ta);
					}
					if (bytes != null)
					{
						bytes = UtResOB.Decrypt(ref bytes);
					}
					ab = bytes != null ? UnityEngine.AssetBundle.CreateFromMemoryImmediate(bytes) : null;
					if (ab != null)
					{
						res = ab.mainAsset as T;
						UpdateAsset(path, ab, res, t);
					}
					else
					{
						// With no embedded bundle, a plain Resources asset is returned directly
						// without being recorded in _assets.
						res = Resources.Load<T>(path);
						if (res)
						{ // 开发.
							return res;
						}
						Debugger.LogError("3 GetAsset ab not find:type={0},path={1},ta={2},bytes={3},ab={4},resType={5}", t, path, ta, bytes, ab, typeof(T));
						if (!notExistFiles.Contains(path))
						{
							notExistFiles.Add(path);
						}
					}
					ta = null;
					bytes = null;
				}
				else
				{ // it need init in start game.
					// The cache file name is localCacheURI + path + ".unity3d"; for example, path
					// "ui/main" gives "<localCacheURI>ui/main.unity3d".
					string fn = string.Format("{0}{1}{2}", AssetConst.localCacheURI, path, ".unity3d");
					UnityEngine.AssetBundle assetBundle = LoadEncryptedAsset(fn);
					if (assetBundle != null)
					{
						res = assetBundle.mainAsset as T;
						UpdateAsset(path, assetBundle, res, t);
					}
					else
					{
						UnityEngine.Debug.LogError(string.Format("5 GetAsset not find:type={0},path={1},fn={2},res={3},ab={4},resType={5}", t, path, fn, res, assetBundle, typeof(T)));
						if (!notExistFiles.Contains(path))
						{
							notExistFiles.Add(path);
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// 加载本地.
		/// 对应 AssetsHelper.ExportUpdate 导出.
		/// </summary>
		public static UnityEngine.AssetBundle LoadEncryptedAsset(string file)
		{
			// Outside the iOS check mode the file is opened directly; in that mode the whole file
			// is decrypted into memory first and the bundle is built synchronously.
			if (!GameConfig.instance.isIosCheck)
			{
				return UnityEngine.AssetBundle.CreateFromFile(file);
			}
			else
			{
				var buff = UtResOB.Instance.Decrypt(file);
				return UnityEngine.AssetBundle.CreateFromMemoryImmediate(buff);
			}
		}

		// Dictionary<val, key> origin pic name => RES path name.
		private Dictionary<string, string> resMap;
		/// <summary>
		/// On the first call this parses the Resources "map" text, one "key:value" per line, into
		/// resMap. If the map is missing, the empty dictionary is kept, so parsing is not retried.
		/// Lookup uses the file name without extension: with the line "icon:r/abc", path
		/// "ui/icon.png" maps to "r/abc". Unknown names return the path unchanged. A repeated key
		/// makes Add throw, and a line without ':' throws on kv[1].
		/// </summary>
		private string GetResourceMapFile(string path)
		{
			if (resMap == null)
			{
				resMap = new Dictionary<string, string>();
				TextAsset ta = Resources.Load<TextAsset>("map");
				if (ta != null)
				{
					string[] ss = ta.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string s in ss)
					{
						string[] kv = s.Split(new char[] { ':' });
						resMap.Add(kv[0], kv[1]);
					}
				}
			}

			string key = Path.GetFileNameWithoutExtension(path);
			if (resMap.ContainsKey(key))
			{
				return resMap[key];
			}

			return path;
		}

		/// <summary>
		/// 异步加载本地资源（更新目录）
		/// @path path不包含资源后缀名
		/// </summary>
		public void GetAssetAsync<T>(string path, AssetType type, Action<T> cb, Action<float> progress = null, bool isPack = false) where T : UnityEngine.Object
		{
			if (notExistFiles.Contains(path))
			{ // 不再尝试打开不存在文件.
				if (cb != null)
				{
					cb(null);
				}
				return;
			}
			if (printUseAssets)
			{
				if (!useAssets.Contains(path))
				{
					useAssets.Add(path);
					useAssets.Sort();
					UnityEngine.Debug.LogWarning(string.Join("\n", useAssets.ToArray()));
				}
			}
			AssetType t = (AssetType)AssetConst.GetAssetType(path);
			AssetInfo info = GetAssetIn(path);
			if (isPack || AssetConst.IsPackBundle(t))
			{
				if (info != null)
				{
					// already handle in GetPackAssetAsync<T>.
					return;
				}
			}
			T res = (info != null) ? (T)info.obj : null;
			// A tracked scene entry has no object, so it counts as loaded and goes straight to cb
			// with null; otherwise a null result starts or joins a load.
			if (res == null && (info == null || t != AssetType.scene))
			{ // a loaded scene bundle has no object.
				// The closure captures this variable, so it logs whichever message the branch
				// below assigns; requests that join an existing load keep this default text.
				string err = "repeat load _____:type={0},path={1},resType={2}";
				// Runs once the shared load finishes. For scenes only the bundle matters and res
				// stays null. UpdateAsset adds one reference per callback: three merged requests
				// leave cite at 3.
				Action<UnityEngine.AssetBundle, UnityEngine.Object> onDone = delegate(UnityEngine.AssetBundle ab, UnityEngine.Object obj)
				{
					if (t == AssetType.scene)
					{
						if (ab != null)
						{
							UpdateAsset(path, ab, res, t);
						}
						else
						{
							Debugger.LogError(err, t, path, typeof(T));
							if (!notExistFiles.Contains(path))
							{
								notExistFiles.Add(path);
							}
						}
					}
					else if (ab != null || obj != null)
					{
						res = obj as T;
						UpdateAsset(path, ab, res, t);
					}
					else
					{
						Debugger.LogError(err, t, path, typeof(T));
						if (!notExistFiles.Contains(path))
						{
							notExistFiles.Add(path);
						}
					}
					// The caller's callback runs after registration, and also on failure, when it
					// receives null.
					if (cb != null)
					{
						cb(res);
					}
				};

				LoadInfo li = null;
				// A load already pending for this path is joined rather than started again.
				_loadingInfo.TryGetValue(path, out li);
				if (li == null)
				{
					li = new LoadInfo();
					// A non-null update path means an updated copy of this asset exists in the
					// update directory.
					string updatePath = useUpdate ? VersionMgr.instance.GetUpdateAssetsPath(path) : null;
					li.path = path;
					if (updatePath != null)
					{
						err = "GetUpdateAssetsAsycn not found:type={0},path={1},resType={2}";
						string fn = string.Format("{0}{1}{2}", updatePath, path, ".unity3d");
						li.isTextAsset = false;
						li.www = new WWW(fn);
					}
					else if (!useUpdate || AssetConst.InResoures(t))
					{
						err = "Resources.LoadAsync not found:type={0},path={1},resType={2}";
						li.isTextAsset = false;
						li.rr = Resources.LoadAsync<T>(path);
						li.rr.allowSceneActivation = false;
					}
					else
					{
						err = "www_localCacheURI not found:type={0},path={1},resType={2}";
						string fn = string.Format("{0}{1}{2}", AssetConst.www_localCacheURI, path, ".unity3d");
						li.isTextAsset = false;
						if (!GameConfig.instance.isIosCheck)
						{
							li.www = new WWW(fn);
						}
						else
						{
							fn = string.Format("{0}{1}{2}", AssetConst.localCacheURI, path, ".unity3d");
							byte[] bytes = UtResOB.Instance.Decrypt(fn);
							li.abRequest = UnityEngine.AssetBundle.CreateFromMemory(bytes);
						}
					}
					li.cbs.Add(onDone);
					// Only the first requester's progress callback is kept; requests that join
					// later are not given progress.
					li.progress = progress;
					_loadingInfo.Add(path, li);
				}
				else
				{
					li.cbs.Add(onDone);
				}
			}
			else
			{
				// A cache hit invokes the callback synchronously within this call.
				if (cb != null)
				{
					cb(res);
				}
			}
		}

		/// <summary>
		/// 异步加载本地资源（不含更新目录）
		/// @path path不包含资源后缀名
		/// </summary>
		public void GetStreamAssetAsycn<T>(string subPath, AssetType type, Action<T> cb, Action<float> progress = null) where T : UnityEngine.Object
		{
		}

		/// <summary>
		/// This lookup also counts a reference, so it is used only where the caller takes
		/// ownership.
		/// </summary>
		private AssetInfo GetAssetIn(string path)
		{
			AssetInfo info = null;
			_assets.TryGetValue(path, out info);
			if (info != null)
			{
				info.cite++;
			}
			return info;
		}

		/// <summary>
		/// The first call for a path creates a pooled AssetInfo. Later calls keep the original ab
		/// and obj and only increment cite, so a second bundle for the same path is not stored.
		/// </summary>
		private void UpdateAsset(string path, UnityEngine.AssetBundle ab, UnityEngine.Object obj, AssetType t)
		{
			AssetInfo info = null;
			_assets.TryGetValue(path, out info);
			if (info == null)
			{
				info = ObjectPool.GetInstance<AssetInfo>(null);
				info.ab = ab;
				info.obj = obj;
				info.type = t;
				_assets.Add(path, info);
			}
			info.cite++;
		}

		/**获取assetbundle，如果将cite设置为>0值，unLoadAsset时不会删除**/
		public UnityEngine.AssetBundle GetAssetsAB(string path)
		{
			// Unlike GetAssetIn, this lookup leaves the reference count unchanged.
			AssetInfo info = null;
			_assets.TryGetValue(path, out info);
			if (info != null)
			{
				return info.ab;
			}
			return null;
		}

		/// <summary>
		/// Keys are snapshotted so finished entries can be removed inside the loop; loads started
		/// by callbacks during this pass wait for the next Step.
		/// </summary>
		private void AsyncLoadHandler()
		{
			int n = _loadingInfo.Count;
			if (n < 1)
			{
				return;
			}

			List<string> paths = new List<string>(_loadingInfo.Keys);
			string key = null;
			for (int i = 0; i < n; i++)
			{
				key = paths[i];
				LoadInfo li = _loadingInfo[key];
				// Step may swap a finished WWW for an AssetBundleCreateRequest, so isDone can take
				// extra frames.
				li.Step();
				if (li.isDone)
				{
					li.onDone();
					_loadingInfo.Remove(key);
				}
			}
		}

		/// <summary>
		/// Disposes every pending WWW and drops the queued callbacks, so those callbacks never
		/// fire.
		/// </summary>
		private void ClearLoaders()
		{
			int n = _loadingInfo.Count;
			if (n < 1)
			{
				return;
			}
			foreach (LoadInfo info in _loadingInfo.Values)
			{
				info.Clear();
			}
			_loadingInfo.Clear();
		}

		private void CheckClearMirror()
		{
			if (_bundleHandleWaits.Count > 0)
			{
				// The list is walked backwards so RemoveAt does not skip the next element.
				for (int i = _bundleHandleWaits.Count - 1; i > -1; i--)
				{
					AssetInfo ai = _bundleHandleWaits[i];
					// Entries already removed from _assets are only dropped from the wait list,
					// with no unload.
					if (!_assets.ContainsValue(ai))
					{
						_bundleHandleWaits.RemoveAt(i);
						continue;
					}

					UnityEngine.AssetBundle ab = ai.ab;
					int step = -1;
					switch (ai.type)
					{
						case AssetType.lua:
						case AssetType.terrain:
							_bundleHandleWaits.RemoveAt(i);
							ai.DestroyBundle(true);
							continue;
						// These types wait before a partial unload: createStep goes 0→1 and 1→2 on
						// two Steps, and on the third it equals 2 and the bundle is unloaded with
						// false.
						case AssetType.scene:
						case AssetType.texture:
						case AssetType.sound:
						case AssetType.anim:
							step = 2;
							break;
						default:
							step = -1;
							break;
					}
					if (ai.createStep == step)
					{
						_bundleHandleWaits.RemoveAt(i);
						ai.DestroyBundle(false);
					}
					else
					{
						ai.createStep++;
					}
				}
			}
		}

		/// <summary>
		/// 关闭某个资源.
		/// </summary>
		public void UnLoadAsset(string path, bool full, int num = 1)
		{
			if (String.IsNullOrEmpty(path))
			{
				return;
			}
			AssetInfo info = null;
			_assets.TryGetValue(path, out info);
			if (info != null)
			{
				// With full, cite drops by num and the asset is freed only at exactly zero; for
				// example cite 2 with num 1 leaves 1. Paths in stayMemery stay tracked at zero.
				// Without full, only the bundle data is released, and the entry and its count
				// stay.
				if (full)
				{
					info.cite -= num;
					if (info.cite == 0)
					{
						if (!AssetConst.stayMemery.Contains(path))
						{
							// The entry is taken out of the dictionary before its AssetInfo goes
							// back to the pool.
							_assets.Remove(path);
							UnloadAsset(info, true);
						}
					}
				}
				else
				{
					info.DestroyBundle(false);
				}
			}
		}

		private void UnloadAsset(AssetInfo info, bool full)
		{
			info.DestroyBundle(full);
			ObjectPool.ReturnInstance(info, null);
		}

		private void UnloadAll()
		{
			foreach (AssetInfo ai in _assets.Values)
			{
				UnloadAsset(ai, true);
			}
			_assets.Clear();
		}

		/// <summary>
		/// GC垃圾控制优化使用.
		/// 建议在新场景加载完毕后调用.
		/// </summary>
		public void GC(bool force = false)
		{
			// A forced GC runs immediately and sets the flag to 0, cancelling any deferred one. A
			// non-forced GC waits for the next Step, which can still skip it under the 2-second
			// limit.
			gcFlg = force ? 0 : 1;
			if (force)
			{
				GC_ing(true);
			}
		}

		private void GC_ing(bool force = false)
		{
			float cur = Time.realtimeSinceStartup;
			// For example, with the last unload at 10.0 s, a non-forced call at 11.5 s does
			// nothing.
			if (!force && cur - _lastUnloadTime < 2f)
			{
				return;
			}
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			_lastUnloadTime = cur;
			if (force)
			{
				if (debugFlg)
				{
					Debugger.Log(GetCacheInfo());
				}
			}
		}

		/// <summary>
		/// One line per tracked path, formatted by AssetInfo.ToString.
		/// </summary>
		private string GetCacheInfo()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (KeyValuePair<string, AssetInfo> kv in _assets)
			{
				sb.Append(kv.Key).Append(':').Append(kv.Value).Append('\n');
			}
			return sb.ToString();
		}

		public bool HasSceneUpdate(string level)
		{
			return VersionMgr.instance.HasUpdate(_sceneDir + level);
		}

		/// <summary>
		/// The group bundle loads first, and the level bundle loads inside its callback. Progress
		/// is split in halves: group 0.4 reports 0.2, and level 0.4 reports 0.7. The group path is
		/// sceneDir + com + "/" + com; for example, com "city" gives "&lt;sceneDir&gt;city/city".
		/// </summary>
		public void LoadUpdateScene(string level, Action<float> onProgress, Action<UnityEngine.Object> onCompleted)
		{
			_lastBundleLevel = _sceneDir + level;
			string lastBundleLevelCom = AssetConst.GetSceneCom(AssetConst.GetSceneGroup(level));
			_lastBundleLevelGroup = string.Format("{0}{1}/{1}", _sceneDir, lastBundleLevelCom);
			GetAssetAsync<UnityEngine.Object>(_lastBundleLevelGroup, AssetType.scene, delegate (UnityEngine.Object obj)
			{
				GetAssetAsync<UnityEngine.Object>(_lastBundleLevel, AssetType.scene, onCompleted, delegate (float pre)
				{
					if (onProgress != null)
					{
						onProgress(0.5f + pre * 0.5f);
					}
				});
			}, delegate (float pre)
			{
				if (onProgress != null)
				{
					onProgress(pre * 0.5f);
				}
			});
		}

		public void DestroyLastScene()
		{
			if (!String.IsNullOrEmpty(_lastBundleLevel))
			{
				// Each full unload takes back the single reference that each load added.
				UnLoadAsset(_lastBundleLevel, true);
				UnLoadAsset(_lastBundleLevelGroup, true);
				_lastBundleLevel = null;
				_lastBundleLevelGroup = null;
			}
		}

		public void CleanSceneBundle()
		{
			if (!String.IsNullOrEmpty(_lastBundleLevel))
			{
				// A non-full unload keeps the entries so DestroyLastScene can still release them
				// later.
				UnLoadAsset(_lastBundleLevel, false);
				UnLoadAsset(_lastBundleLevelGroup, false);
			}
		}

		public bool RegisterDontDestroyObject(string name, UnityEngine.Object o)
		{
			if (name == null || o == null)
			{
				return false;
			}
			if (_residentObjects.ContainsKey(name))
			{
				return false;
			}
			UnityEngine.Object.DontDestroyOnLoad(o);
			_residentObjects.Add(name, o);

			return true;
		}

		public void DestroyDontDestroyObject(string name)
		{
			if (_residentObjects.ContainsKey(name))
			{
				UnityEngine.Object.Destroy(_residentObjects[name]);
				_residentObjects.Remove(name);
			}
		}

		private void DestroyAllDontDestroyObject()
		{
			if (_residentObjects.Count > 0)
			{
				// The values are copied and the dictionary is cleared before destroying, so the
				// loop does not walk a collection that is being changed.
				ICollection<UnityEngine.Object> objs = new List<UnityEngine.Object>(_residentObjects.Values);
				_residentObjects.Clear();
				foreach (UnityEngine.Object o in objs)
				{
					UnityEngine.Object.Destroy(o);
				}
				objs.Clear();
			}
		}

		public void Clear()
		{
			Avtar.Clear();
			ObjectPool.Clear();
			Core.Utilities.Resourcer.Clear();
			DestroyAllDontDestroyObject();
			_bundleHandleWaits.Clear();
			// Pending loads are dropped without firing their callbacks before the tracked assets
			// are unloaded; the forced GC then reclaims the freed memory.
			ClearLoaders();
			UnloadAll();
			notExistFiles.Clear();
			GC(true);
		}

		public void Init()
		{
		}

		/// <summary>
		/// Must be called every frame, because asynchronous loads, deferred bundle unloads and the
		/// deferred GC all advance only here.
		/// </summary>
		public void Step()
		{
			AsyncLoadHandler();
			CheckClearMirror();
			if (gcFlg > 0)
			{
				if (--gcFlg == 0)
				{ // NORMAL
					GC_ing();
				}
			}
		}

		/// <summary>
		/// One pending load for one path. Exactly one of rr, abRequest or www drives it, and Step
		/// and onDone check them in that order.
		/// </summary>
		private class LoadInfo : IClear
		{
			public List<Action<UnityEngine.AssetBundle, UnityEngine.Object>> cbs = new List<Action<UnityEngine.AssetBundle, UnityEngine.Object>>();
			public string path;
			/// <summary>
			/// When this is set together with rr, onDone reads the loaded TextAsset as raw bundle
			/// bytes.
			/// </summary>
			public bool isTextAsset;

			public Action<float> progress;
			/// <summary>
			/// The last value sent to progress, used to suppress repeated reports.
			/// </summary>
			public float lastProgress;
			public bool isDone;
			public UnityEngine.ResourceRequest rr;

			public WWW www;
			public UnityEngine.AssetBundleCreateRequest abRequest;

			public void Clear()
			{
				path = null;
				rr = null;
				if (www != null)
				{
					www.Dispose();
				}
				www = null;
				cbs.Clear();
				progress = null;
				lastProgress = 0f;
				isDone = false;
			}

			/// <summary>
			/// Builds the bundle and object pair from whichever request finished, reusing a bundle
			/// already tracked for the path instead of creating a second one. Each callback runs
			/// inside try/catch, so one that throws does not stop the rest.
			/// </summary>
			public void onDone()
			{
				UnityEngine.AssetBundle ab = null;
				UnityEngine.Object obj = null;
				if (rr != null)
				{
					// A plain Resources load yields an object and no bundle.
					obj = rr.asset;
					rr = null;
					if (isTextAsset)
					{
						TextAsset ta = null;
						ta = obj as TextAsset;
						byte[] buff = ta != null ? ta.bytes : null;

						AssetInfo info = null;
						AssetMgr.instance._assets.TryGetValue(path, out info);
						if (info != null)
						{
							ab = info.ab;
							obj = info.obj;
						}
						else
						{
							ab = buff != null ? UnityEngine.AssetBundle.CreateFromMemoryImmediate(buff) : null;
							if (ab != null)
							{
								obj = ab.mainAsset;
							}
						}
						ta = null;
						buff = null;
					}
				}
				else if (abRequest != null)
				{
					AssetInfo info = null;
					AssetMgr.instance._assets.TryGetValue(path, out info);
					if (info != null)
					{
						ab = info.ab;
						obj = info.obj;
					}
					else
					{
						ab = abRequest.assetBundle;
						if (ab != null)
						{
							obj = ab.mainAsset;
						}
						else
						{
							Debugger.LogError("Load AssetBundle Failed: " + path);
						}
					}
				}
				else
				{
					// On a WWW error both ab and obj stay null, and every callback treats the load
					// as failed.
					if (www.error == null)
					{
						AssetInfo info = null;
						AssetMgr.instance._assets.TryGetValue(path, out info);
						if (info != null)
						{
							ab = info.ab;
							obj = info.obj;
						}
						else
						{
							ab = www.assetBundle;
							if (ab != null)
							{
								obj = ab.mainAsset;
							}
							else
							{
								Debugger.LogError("LoadInfo.onDone:www.assetBundle err" + www.url);
							}
						}
					}
					else
					{
						UnityEngine.Debug.Log(string.Format("www.error: {0} [{1}]", www.error, www.url));
					}
					www.Dispose();
					www = null;
				}
				for (int i = 0, m = cbs.Count; i < m; i++)
				{
					try
					{
						cbs[i](ab, obj);
					}
					catch (Exception e)
					{
						Debugger.LogError(e);
					}
				}
				cbs.Clear();
			}

			/// <summary>
			/// A WWW that finishes without a bundle is converted into an AssetBundleCreateRequest
			/// over its downloaded bytes and disposed. Completion then waits on that request in
			/// later Steps.
			/// </summary>
			public void Step()
			{
				float p = 0;
				if (rr != null)
				{ // Resources.LoadAsync(...)
					if (rr.isDone)
					{
						isDone = true;
					}
					else
					{
						p = rr.progress;
					}
				}
				else if (abRequest != null) 
				{
					if (abRequest.isDone)
					{
						isDone = true;
					}
					else
					{
						p = abRequest.progress;
					}
				}
				else if (www != null)
				{ // www
					if (www.isDone || www.error != null)
					{
						if (www.assetBundle != null)
						{
							isDone = true;
						}
						else
						{
							byte[] buff = www.bytes;
							abRequest = UnityEngine.AssetBundle.CreateFromMemory(buff);
							www.Dispose();
							www = null;
						}
					}
					else
					{
						p = www.progress;
					}
				}
				// A finished load always reports 1.
				updateProgress(isDone ? 1f : p);
			}

			/// <summary>
			/// Reports only on change; for example, 0.3 followed by 0.3 produces one call.
			/// </summary>
			public void updateProgress(float p)
			{
				if (progress == null || p == lastProgress)
				{
					return;
				}
				progress(p);
				lastProgress = p;
			}
		}

		/// <summary>
		/// Pooled per-path record of a loaded bundle, its main object and the reference count that
		/// decides when it is freed.
		/// </summary>
		private class AssetInfo : IClear
		{
			public int cite;
			public UnityEngine.AssetBundle ab;
			public UnityEngine.Object obj;
			public AssetType type;
			// 0 ab object are useing, 1 ab unloaded, 2 object unloaded
			public int createStep;

			public void Clear()
			{
				cite = 0;
				obj = null;
				ab = null;
				type = AssetType.def;
				createStep = 0;
			}

			/// <summary>
			/// With full, the bundle and its loaded objects are unloaded and ab is cleared, and obj
			/// is also unloaded unless it is a GameObject, which Resources.UnloadAsset does not
			/// accept. Without full, only the bundle's file data is released and ab is kept.
			/// </summary>
			public void DestroyBundle(bool full)
			{
				if (ab != null)
				{
					ab.Unload(full);
					if (full) { ab = null; }
				}
				if (full && !(obj is GameObject))
				{
					Resources.UnloadAsset(obj);
				}
			}

			public override string ToString()
			{
				return "[AssetInfo:ab=" + ab + ",obj=" + obj + ",type=" + type + ",cite=" + cite + "]";
			}
		}
	}
}
