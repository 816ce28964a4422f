/*
 * Runs the game's startup content pipeline as a singleton state machine that Step advances once
 * per call. It asks a server whether the app must be updated, compares local and remote version
 * files, and downloads either the differing asset bundles or, on a first run, a whole archive. It
 * unpacks the results on a worker thread into the local cache, then loads a listed set of assets
 * before reporting completion. StartUpdate stores the caller's callbacks and picks the first
 * state; later states are entered by assigning `state`, whose setter raises a flag so Step can
 * notify onState and run one-shot transitions. Worker threads only write shared fields
 * (_processSize, _fileSize, _error, _unZipDone), which the main-thread handlers poll.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using AlvaNia.Json;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Core
{
    public class VersionMgr : IClear, IInit, IStep
    {
        /// <summary>
        /// Category passed to onError: net is used for request failures, timeouts and loader
        /// errors, io for bundle read, decompress and unpack failures.
        /// </summary>
        public enum ErrorType
        {
            net = 1,
            io = 2,
            other = 3
        }

        /// <summary>
        /// The numeric values do not follow the order in which states are visited; for example init
        /// (12) is entered before check (2). Step dispatches on the current value, and a state with
        /// no case there, such as wait or app_update, leaves the machine idle until a caller or
        /// callback changes it.
        /// </summary>
        public enum UpdateState
        {
            none = 1,
            init = 12,// 初始化，檢查是否彈窗提示
            check = 2,
            load = 3,
            code = 4,
            done = 5,
            error = 6,
            preload = 7,
            wait = 8,
            deCodeApp = 9,
            loadAppSplit = 10,
            deCodeAppSplit = 11,
            obb = 13,
            obbUpZip = 14,
            _update = 15,
            app_update = 16 // 確認app強制更新
        }

        /// <summary>
        /// Raised from Step on the first call after a change, and once more directly by Done with
        /// the done state.
        /// </summary>
        public System.Action<UpdateState> onState;
        /// <summary>
        /// Receives (current, total) pairs from decoding, the downloaders, the unpack progress and
        /// Preload, so its scale differs from phase to phase.
        /// </summary>
        public System.Action<long, long> onProcess;
        public System.Action onComplete;
        public System.Action<ErrorType, string> onError;

        /// <summary>
        /// Called with true when _updateSize is above zero and false otherwise. The machine then
        /// stays in wait until the caller calls UpdateNextVersion or LoadPreload.
        /// </summary>
        public System.Action<bool> onCheckedUpdate;    //返回检测更新是否成功，是否重新更新
        public System.Action<bool> onAppUpdate;    //app检查更新
        /// <summary>
        /// Filled from the server's updateUrl field when InitHandler reports a forced app update,
        /// and set to empty when that field is missing.
        /// </summary>
        public string appUpdateURL { get; private set; }
        private UpdateState _state = UpdateState.none;

        public UpdateState state
        {
            get
            {
                return _state;
            }
            // The flag is overwritten rather than accumulated: assigning the value the state
            // already holds clears a pending change that Step has not yet seen.
            set
            {
                stateChanged = _state != value;
                _state = value;
            }
        }

        /// <summary>
        /// Created eagerly when the type is first used; every caller shares this one instance and
        /// its state.
        /// </summary>
        public static readonly VersionMgr instance = new VersionMgr();

        /// <summary>
        /// Set when the update starts from version 1.0.0. CodeHandler then answers an unpack
        /// failure with a quit prompt and a cache wipe instead of onError.
        /// </summary>
        public static bool isFirst = false;

        /// <summary>
        /// Builds the bundled file table on the first call. A path accepted by AssetConst counts as
        /// bundled; otherwise the table is searched for "&lt;path&gt;.unity3d", so "ui/login" looks
        /// up "ui/login.unity3d".
        /// </summary>
        public bool InAppSource(string path)
        {
            Debug.LogWarning(" InAppSource " + path);
            if (assetFileDic == null)
            {
                InitAppFiles();
            }
            if (AssetConst.IsAppSources(path))
                return true;

            string key = string.Format("{0}.unity3d", path);
            return assetFileDic.ContainsKey(key);
        }

        /// <summary>
        /// Parses md5.txt into a lookup by FileName and a list in file order. The list index is
        /// what LoadNextAppFile walks. RemoveEmptyEntries drops blank lines, but a FileName that
        /// appears twice makes Dictionary.Add throw.
        /// </summary>
        private void InitAppFiles()
        {
            string txt = ReadStreamingAssetsFile("md5.txt");
            string[] lines = txt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            assetFileDic = new Dictionary<string, AssetFileInfo>();
            assetFileList = new List<AssetFileInfo>();
            foreach (string line in lines)
            {
                AssetFileInfo info = AssetFileInfo.ParseLine(line);
                assetFileDic.Add(info.FileName, info);
                assetFileList.Add(info);
            }
        }

        //检测是否需要更新app
        private bool CheckAppDecode()
        {
            string checkVersionFile = AssetConst.localCacheURI + "version.txt";
            
            Debug.LogWarning("CheckAppDecode versionFile = " + checkVersionFile);

            if (!File.Exists(checkVersionFile))
                return true;
            string ver_cache = File.ReadAllText(checkVersionFile);
            Version v1 = new Version(ver_cache);
            string ver_res = ReadStreamingAssetsFile("version.txt");
            Version v2 = new Version(ver_res);
            Debug.Log(string.Format("Cache version: {0}. Resources version: {1}", v1, v2));
            if (v2 > v1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start time of a decode pass, kept only to log how long the pass took.
        /// </summary>
        private float decodeapptime;
        /// <summary>
        /// Entering deCodeApp makes Step call DeCodeApp each frame. On a repeat pass the load index
        /// restarts at decodeNum, so files already counted as finished are not requested again.
        /// </summary>
        private void DecodeApp()
        {
            decodeapptime = Time.realtimeSinceStartup;
            state = UpdateState.deCodeApp;
            if (assetFileDic == null)
            {
                InitAppFiles();
            }
            else
            {
                decodeLoadIndex = decodeNum;
            }
            LoadNextAppFiles();
        }

        private EncryptKeys ReadEncryptKey()
        {
            return null;
        }

        /// <summary>
        /// Starts wwwNum requests at once. Each successful file in DeCodeApp starts one more, so at
        /// most that many reads are in flight.
        /// </summary>
        private void LoadNextAppFiles()
        {
            for (int i = 0; i < wwwNum; i++)
            {
                LoadNextAppFile();
            }
        }

        /// <summary>
        /// Returns once every table entry has been started. Requests are keyed by MapFile, and that
        /// key later becomes the output file name in DeCodeFile.
        /// </summary>
        private void LoadNextAppFile()
        {
            if (decodeLoadIndex == assetFileDic.Count)
            {
                return;
            }
            streamingCurrentFile = assetFileList[decodeLoadIndex];
            string path = string.Format("{0}{1}", AssetConst.www_localStreamURI, streamingCurrentFile.FileName);
            WWW www = new WWW(path);
            _wwwdic.Add(streamingCurrentFile.MapFile, www);
            decodeLoadIndex++;
        }

        /// <summary>
        /// Polled every frame while decoding. Completion is decodeNum reaching the table size, and
        /// decodeNum counts failed files as well as written ones. The three index files are copied
        /// into the cache last, so later reads of version and preload data see this build's copies
        /// before the remote check starts.
        /// </summary>
        private void DeCodeApp()
        {
            if (decodeNum == assetFileDic.Count)
            {
                CopyStreamingAssetsFile("md5.txt");
                CopyStreamingAssetsFile("preload.txt");
                CopyStreamingAssetsFile("version.txt");
                state = UpdateState.wait;
                Logger.LogWarning("DeCodeApp:decodeapptime={0}", Time.realtimeSinceStartup - decodeapptime);
                GC.Collect();
                GetUpdateVersion();
            }
            else
            {
                if (onProcess != null)
                {
                    onProcess(decodeNum, assetFileDic.Count);
                }
                // Iterates over a snapshot of the keys because entries are removed inside the
                // loop, and removing from a dictionary while enumerating it would throw.
                List<String> keys = new List<string>(_wwwdic.Keys);
                for (int i = keys.Count - 1; i >= 0; i--)
                {
                    string key = keys[i];
                    WWW www = _wwwdic[key];
                    if (www != null && www.isDone)
                    {
                        string wwwerror = www.error;
                        if (wwwerror != null)
                        {
                            www.Dispose();
                            www = null;
                            _wwwdic.Remove(key);
                            // Counts the failed file so the total can still be reached. OnError
                            // then clears the state, so Step stops calling this method.
                            decodeNum++;
                            OnError(ErrorType.io, string.Format(stringFormat3, key, ";", wwwerror));
                        }
                        else
                        {
                            byte[] webData = www.bytes;
                            // Bundled files are decrypted first, then handed to DeCodeFile to
                            // decompress.
                            webData = UtResOB.Decrypt(ref webData);
                            www.Dispose();
                            www = null;
                            _wwwdic.Remove(key);
                            DeCodeFile(ref webData, key);
                            webData = null;
                            // Refills the freed request slot to keep the number of parallel reads
                            // constant.
                            LoadNextAppFile();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only in the isIosCheck mode, deletes every subdirectory of the cache root and its
        /// contents; files directly in the root are kept.
        /// </summary>
        private void ClearCacheEmptyFolder()
        {
			if (GameConfig.instance.isIosCheck) {
				string[] folders = Directory.GetDirectories (AssetConst.localCacheURI);
				foreach (string f in folders) {
					Directory.Delete (f, true);
				}
			}
        }

        /// <summary>
        /// 拷貝文件到緩存目錄
        /// </summary>
        /// <param name="fileName"></param>
        private void CopyStreamingAssetsFile(string fileName)
        {
            string path = string.Format("{0}{1}", AssetConst.www_localStreamURI, fileName);
            WWW www = new WWW(path);
            while (!www.isDone)
            {
                Thread.Sleep(10);
            }
            string txtPath = string.Format("{0}{1}", AssetConst.localCacheURI, fileName);
            File.WriteAllText(txtPath, www.text);
            www.Dispose();
        }

        /// <summary>
        /// On platform id 0, a cache copy wins; otherwise the file comes from Resources under the
        /// part before the first dot, so "md5.txt" loads "md5". Every other platform reads it from
        /// streaming assets with a blocking poll.
        /// </summary>
        private string ReadStreamingAssetsFile(string fileName)
        {
            if (GameConfig.instance.platformData.id == 0)
            {
                string localPath = string.Format("{0}{1}", AssetConst.localCacheURI, fileName);
                if (File.Exists(localPath))
                {
                    return File.ReadAllText(localPath);
                }
                else
                {
                    string[] strs = fileName.Split(".".ToCharArray());
                    TextAsset ta = Resources.Load<TextAsset>(strs[0]);
                    return ta.text;
                }
            }
            string path = string.Format("{0}{1}", AssetConst.www_localStreamURI, fileName);
            WWW w = new WWW(path);
            while (!w.isDone)
            {
                Thread.Sleep(10);
            }
            string text = w.text;
            w.Dispose();
            return text;
        }

        /// <summary>
        /// Writes one decoded file under the cache at its key path. decodeNum rises exactly once
        /// per file: either in the failure branch, which returns early, or at the end.
        /// </summary>
        private void DeCodeFile(ref byte[] bs, string fileName)
        {
            string outPath = string.Format(stringFormat2, AssetConst.localCacheURI, fileName);
            if (AssetConst.app_stream_lz4)
            {
                byte[] unCompressed = null;
                try
                {
                    // Any exception from decompression is swallowed and treated like a null or
                    // empty result, so it is reported as a decompress error below.
                    unCompressed = LZ4Helper.DeCompress(bs, 0);
                }
                catch { }
                
                if(unCompressed == null || unCompressed.Length <= 0)
                {
                    string err = string.Format("Error decompress: {0}", fileName);
                    Debug.LogError(err);
                    decodeNum++;
                    OnError(ErrorType.io, err);
                    return;
                }

                // Creates parent folders first because keys can contain subdirectories.
                Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                FileTool.WriteBytesToFile(outPath, unCompressed, false);

                if (GameConfig.instance.isIosCheck)
                {
                    // In the isIosCheck mode, the freshly written file is encrypted again in
                    // place.
                    UtResOB.Instance.Encrypt(outPath, true);
                }

                unCompressed = null;

                // Forces a collection only after inputs of at least 5 MiB (5,242,880 bytes), to
                // release large buffers without collecting after every file.
                if (bs.Length >= 5 * 1024 * 1024)
                {
                    GC.Collect();
                }
            }
            else
            {
                FileTool.CreateDirectory(outPath);
                LZMAHelper.DeCompress(bs, outPath);
                if (bs.Length >= 5 * 1024 * 1024)
                {
                    GC.Collect();
                }
            }
            decodeNum++;
        }

        private void AppSplitLoading()
        {
        }

        private void AppSplitComplete()
        {
        }

        public bool AppSplitLoaded()
        {
            return true;
        }

        /// <summary>
        /// Replaces any callbacks from an earlier call. localVersion comes from Init; if Init has
        /// not run, it is null and so not "1.0.0", and the check request goes out with an empty
        /// ver. When useUpdate is false, the list is read and the next Preload call finishes at
        /// once, because Preload exits when updating is off.
        /// </summary>
        public void StartUpdate(Action OnUpdateComplete, Action<long, long> OnUpdateProcess,
            Action<UpdateState> onUpdateState, Action<ErrorType, string> OnUpdateError, 
            bool useUpdate, System.Action<bool> onCheckedUpdate, System.Action<bool> onAppUpdate)
        {
            this.onComplete = OnUpdateComplete;
            this.onState = onUpdateState;
            this.onProcess = OnUpdateProcess;
            this.onError = OnUpdateError;
            this.onCheckedUpdate = onCheckedUpdate;
            this.onAppUpdate = onAppUpdate;

            AssetMgr.useUpdate = useUpdate;

            Debug.LogWarning("StartUpdate  ver= " + useUpdate + localVersion);

            if (useUpdate)
            {
                // Starts the 10-second limit that InitHandler measures against.
                timeOutTime = Time.realtimeSinceStartup;
                // Keeps the screen from sleeping during long downloads and unpacks.
                Screen.sleepTimeout =  UnityEngine.SleepTimeout.NeverSleep;
                // Version 1.0.0 marks a first run, which downloads the full archive instead of
                // asking the server about app updates.
                if (localVersion == "1.0.0")
                {
                    isFirst = true;
                    this.state = UpdateState.obb;
                    Debug.LogWarning("StartUpdate UpdateState.obb ver=" + localVersion);
                }
                else
                {
                    this.state = UpdateState.init;

                    string remoteVersionURL = string.Format("{0}server/checkUpdate?channel_id={1}&ver={2}", 
                        GameConfig.instance.platformData.host, LogHelp.instance.channel_id, localVersion);

                    Logger.Log("checkUpdate:remoteVersionURL={0}", remoteVersionURL);
                    this._www = new WWW(remoteVersionURL);
                    this.state = UpdateState.init;
                }
            }
            else
            {
                LoadPreload();
            }
        }


        /// <summary>
        /// In the isIosCheck mode all remote version work is skipped and CheckUpdate decides from
        /// the current _updateSize. Otherwise it requests state.txt, the first step of the chain in
        /// VersionHandler.
        /// </summary>
        private void GetUpdateVersion()
        {
            Debug.LogWarning ("GetUpdateVersion()");
            this.state = UpdateState.check;
            if (GameConfig.instance.isIosCheck)
            {
                CheckUpdate();
            }
            else
            {
                this.timeOutTime = Time.realtimeSinceStartup;
                this.checkUpdateState = CheckUpdateState.CheckUpdateServerState;
                string url = string.Format("{0}{1}/state.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim('/'));
                this._www = new WWW(url);
            }
        }

        /// <summary>
        /// Builds the archive downloader and reads its total size before starting, so
        /// GetUpdateTotal can report it. Step then drives the downloader with Update, and success
        /// arrives in OnDownLoaded.
        /// </summary>
        private void ObbDownloadHandler()
        {
            Logger.LogWarning("ObbDownloadHandler()");
            var savePath = System.IO.Path.Combine(AssetConst.localCacheURI, "And.zip");
            dataLoader = new DataDownLoader(OnProgress, OnDownLoaded, OnError);
            _updateSize = dataLoader.TotalSize;
            this.dataLoader.StartDownload();
        }

        /// <summary>
        /// Polls the app-update request started by StartUpdate. The timeout is checked before
        /// completion, so a reply that is still pending after 10 seconds is reported as a net
        /// error. Flag 0 continues, flag 1 with updateUrl stops in app_update after
        /// onAppUpdate(true), flag 2 turns on the isIosCheck mode, and any other value continues
        /// like 0.
        /// </summary>
        private void InitHandler()
        {
            if (Time.realtimeSinceStartup - timeOutTime > 10)
            {
                string curFile = _www.url;
                this._www.Dispose();
                this._www = null;
                OnError(ErrorType.net, curFile + ":load timeout");
                return;
            }
            if (this._www == null || !this._www.isDone)
            {
                return;
            }
            string error = this._www.error;
            if (error != null)
            {
                string curFile = _www.url;
                this._www.Dispose();
                this._www = null;
                OnError(ErrorType.net, curFile + ":" + error);
                return;
            }
            string result = _www.text;
            this._www.Dispose();

            JsonData jsonData = JsonMapper.ToObject(result);
            if (!jsonData.HasKey("flag"))
            {
                OnError(ErrorType.net, "初始化失敗，無法訪問版本信息");
                return;
            }
            int updateFlag = (int)jsonData["flag"];

            // Reset first so that every flag value decides the mode from scratch.
            GameConfig.instance.isIosCheck = false;
            if (updateFlag == 0)
            {
                GameConfig.instance.isIosCheck = false;
            }
            else if (updateFlag == 1) // 1是强制更新
            {
                if (jsonData["updateUrl"] != null)
                {
                    appUpdateURL = (string)jsonData["updateUrl"];
                    onAppUpdate(true);
                    // app_update has no case in Step, so the machine idles here until the caller
                    // acts on onAppUpdate.
                    state = UpdateState.app_update;
                    return;
                }
                else
                {
                    appUpdateURL = string.Empty;
                    GameConfig.instance.isIosCheck = false;
                }
            }
            else if (updateFlag == 2)
            {
                GameConfig.instance.isIosCheck = true;
                Logger.LogWarning("GameConfig.instance.isIosCheck = true");
            }
            Logger.LogWarning("GameConfig.instance.isIosCheck =" + GameConfig.instance.isIosCheck);
            GetUpdateVersion();

        }

        /// <summary>
        /// Polls each request of the remote version chain, with a 20-second limit restarted for
        /// every request. The chain runs state.txt, version.txt, md5md5.txt, then the file list it
        /// names. Each step disposes the finished request and replaces _www, so only one request
        /// exists at a time.
        /// </summary>
        private void VersionHandler()
        {
            if (Time.realtimeSinceStartup - timeOutTime > 20)
            {
                string curFile = _www.url;
                this._www.Dispose();
                this._www = null;
                OnError(ErrorType.net, curFile + ":load timeout");
                return;
            }
            if (this._www == null || !this._www.isDone)
            {
                return;
            }
            string error = this._www.error;
            if (error != null)
            {
                string curFile = _www.url;
                this._www.Dispose();
                this._www = null;
                OnError(ErrorType.net, curFile + ":" + error);
                return;
            }

            if (this.checkUpdateState == CheckUpdateState.CheckUpdateServerState)
            {
                string str = this._www.text.Trim();
                // Any non-empty state.txt skips updating entirely and goes straight to preload;
                // only an empty one continues to the version compare.
                if (!string.IsNullOrEmpty(str))
                {
                    this.LoadPreload();
                    return;
                }
                Logger.LogWarning("PatchAssetLoader:CheckUpdateState.CheckUpdateServerState");

                this.checkUpdateState = CheckUpdateState.CompareVersion;
                this.timeOutTime = Time.realtimeSinceStartup;
                string url = string.Format("{0}{1}/version.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim('/'));
                this._www.Dispose();
                this._www = new WWW(url);
                return;
            }
            else if (this.checkUpdateState == CheckUpdateState.CompareVersion)
            {
                this.serverVersion = _www.text;
                // An empty local version is treated as 1.0.0 so that System.Version can parse it.
                if (string.IsNullOrEmpty(localVersion))  // first
                {
                    localVersion = "1.0.0";
                    Debug.LogWarning("CheckUpdateState.CompareVersion localVersion = empty ");
                }
                Version v1 = new Version(localVersion);
                Version v2 = new Version(serverVersion);
                // For example, local 1.0.5 against server 1.0.5 goes to CheckUpdate with nothing
                // to download, while local 1.0.3 against server 1.0.5 fetches the file lists.
                if (v1 >= v2)//自己版本號大於服務器時，無更新版本，加載游戲
                {
                    CheckUpdate();
                    return;
                }
                Logger.LogWarning("PatchAssetLoader:CheckUpdateState.CompareVersion");

                this.checkUpdateState = CheckUpdateState.GetMD5;
                this.timeOutTime = Time.realtimeSinceStartup;
                string url = string.Format("{0}{1}/md5md5.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim('/'));
                this._www.Dispose();
                this._www = new WWW(url);
                return;
            }
            else if (this.checkUpdateState == CheckUpdateState.GetMD5)
            {
                // The text of md5md5.txt is used as the base name of the list file; a body "abc"
                // requests "<versionUrl><platform>/abc.txt".
                string md5file = _www.text; //获取文件列表名
                Logger.LogWarning("PatchAssetLoader:CheckUpdateState.GetMD5");

                this.checkUpdateState = CheckUpdateState.CheckMD5;
                this.timeOutTime = Time.realtimeSinceStartup;
                string url = string.Format("{0}{1}/{2}.txt", GameConfig.instance.platformData.versionUrl, AssetConst.RELEASE_PLATFORM.Trim('/'), md5file);
                this._www.Dispose();
                this._www = new WWW(url);
                return;
            }
            else if (this.checkUpdateState == CheckUpdateState.CheckMD5)
            {
                // Cleared so that a repeated check does not add entries twice.
                diff.Clear();
                List<AssetFileInfo> serverList = AssetFileInfo.LoadFromText(_www.text);
                List<AssetFileInfo> localList = AssetFileInfo.LoadAssetFileList();
                string diffList = string.Empty;
                foreach (var item in serverList)
                {
                    var asset = item;
                    // Entries whose names start with MAIN or Font are never added to the diff
                    // here, whatever their MD5.
                    if (asset.FileName.StartsWith("MAIN") || asset.FileName.StartsWith("Font")) //MAIN 為app default 資源的主包，需要強制更新
                        continue;

                    // Linear search for each server entry, so the comparison costs server count
                    // times local count.
                    AssetFileInfo localAsset = localList.Find((AssetFileInfo afi) =>
                    {
                        return afi.FileName.Equals(asset.FileName);
                    });
                    // A file missing locally or with a different MD5 joins the diff; files present
                    // only locally are ignored.
                    if (localAsset == null)
                    {
                        diff.Add(asset);
                    }
                    else if (!localAsset.AssetMD5.Equals(asset.AssetMD5))
                    {
                        diffList += asset.FileName + "\r\n";
                        diff.Add(asset);
                    }
                }
                Logger.LogWarning("PatchAssetLoader:PatchAssetLoader diff.count = " + diff.Count);
                // The loader is only built here; the download starts in UpdateNextVersion, and its
                // TotalSize decides whether CheckUpdate offers an update.
                patchLoader = new PatchAssetLoader(diff, OnProgress, OnLoaded, OnError);
                _updateSize = patchLoader.TotalSize;
                CheckUpdate();
            }
        }

        /// <summary>
        /// Decides among four paths. With onCheckedUpdate set, the machine parks in wait and the
        /// caller chooses; without it, a positive size starts the download and zero goes straight
        /// to preload.
        /// </summary>
        public void CheckUpdate()
        {
            Logger.LogWarning("VersionMgr CheckUpdate()");
            if (this._updateSize > 0L)//大于0有可下载的文件，检测是否有下载界面，有则弹下载界面，没有则直接下载
            {
                Logger.LogWarning("VersionHandler:updateSize={0}", _updateSize);
                if (onCheckedUpdate != null)
                {
                    state = UpdateState.wait;
                    onCheckedUpdate(true);
                }
                else
                {
                    UpdateNextVersion();
                }
            }
            else
            {
                if (onCheckedUpdate != null)
                {
                    state = UpdateState.wait;
                    onCheckedUpdate(false);
                }
                else
                {
                    LoadPreload();
                }
            }
        }

        private void ClearCache()
        {
            // The flag is set only by a successful delete, so later calls do nothing after one
            // success.
            if (clearCacheFlg)
            {
                return;
            }
            clearCacheFlg = FileTool.DeleteDirectory(AssetConst.localCacheURI, true);
            Logger.LogWarning("ClearCache(),path={0},res={1}", AssetConst.localCacheURI, clearCacheFlg);
        }

        /// <summary>
        /// Does nothing without a patch loader, as in the isIosCheck mode or the first-run archive
        /// path. Setting load makes Step drive patchLoader.Update each frame.
        /// </summary>
        public void UpdateNextVersion()
        {
            if (this.patchLoader == null)
            {
                return;
            }
            this.state = UpdateState.load;
            this.checkUpdateState = CheckUpdateState.Downloading;
            this.patchLoader.StartDownload();
        }

        /// <summary>
        /// The caller's handler runs before Clear, so callbacks it registers again from inside the
        /// handler are wiped; Clear also sets the state back to none, which stops every Step
        /// handler.
        /// </summary>
        private void OnError(ErrorType type, string error)
        {
            state = UpdateState.error;
            if (onError != null)
            {
                onError(type, error);
            }
            Clear();
        }

        /// <summary>
        /// Single-argument form for the loaders' error callback; such errors are always classed as
        /// net.
        /// </summary>
        private void OnError(string error)
        {
            OnError(ErrorType.net, error);
        }

        private void OnProgress(long cur, long total)
        {
            if (onProcess != null)
            {
                onProcess(cur, total);
            }
        }

        public long GetUpdateTotal() { return _updateSize; }

        public string GetShowVersion() { return localVersion; }
        public void SaveShowVersion()
        {
        }

        public string GetShowNewVersion() { return serverVersion; }

        /// <summary>
        /// Runs when the patch download ends; on failure nothing changes here. The counters restart
        /// at 1 and 0 so CodeHandler cannot see them as equal before the worker reports. Any
        /// earlier unpack thread is aborted before a new one starts.
        /// </summary>
        private void OnLoaded(bool success)
        {
            Logger.LogWarning("OnLoaded:flg={0}", success);
            if (success)
            {
                this._error = null;
                this._codeDone = false;
                this._fileSize = 1;
                this._processSize = 0;
                this.state = UpdateState.code;
                if (this.LoadedThread != null)
                {
                    this.LoadedThread.Abort();
                }
                this.LoadedThread = new Thread(new ThreadStart(this.UnpackFiles));
                this.LoadedThread.Start();
                Threader.RunFunc(this.LoadedThread);
            }
        }

        /// <summary>
        /// Same set-up for the first-run archive, except the state is obbUpZip. Step waits there
        /// until _unZipDone or _error is set, then moves to code.
        /// </summary>
        private void OnDownLoaded(bool success)
        {
            Logger.LogWarning("OnDownLoaded:flg={0}", success);
            if (success)
            {
                this._error = null;
                this._codeDone = false;
                this._unZipDone = false;
                this._fileSize = 1;
                this._processSize = 0;
                this.state = UpdateState.obbUpZip;
                if (this.downLoadedThread != null)
                {
                    this.downLoadedThread.Abort();
                }
                this.downLoadedThread = new Thread(new ThreadStart(this.UnpackObb));
                this.downLoadedThread.Start();
                Threader.RunFunc(this.downLoadedThread);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Every ".unity3d" entry in diff has its "&lt;name&gt;.pack"
        /// expanded to "&lt;name&gt;" and then deleted; entries without a pack file are skipped.
        /// The underscore-named index files are renamed into place only after all bundles are
        /// unpacked. On an exception the stack trace goes into _error, which CodeHandler reports on
        /// the main thread.
        /// </summary>
        private void UnpackFiles()
        {
            Logger.LogWarning("UnpackFiles:localUPKURL={0}", AssetConst.localCacheURI);

            try
            {
                for (int index = 0; index < this.diff.Count; index++)
                {
                    var file = this.diff[index];
                    if (file.FileName.EndsWith(".unity3d"))
                    {
                        // An abort request leaves without setting full progress, so CodeHandler
                        // never marks the unpack done.
                        if (Thread.CurrentThread.ThreadState == ThreadState.AbortRequested)
                        {
                            return;
                        }
                        this.SetDecompressProgress(index, diff);
                        string outPath = Path.Combine(AssetConst.localCacheURI, file.FileName);
                        var zipFilePath = outPath + ".pack";
                        if (!File.Exists(zipFilePath))
                        {
                            continue;
                        }
                        LZ4Helper.DeCompress(zipFilePath, outPath);
                        File.Delete(zipFilePath);
                        System.GC.Collect();
                    }
                }
                MoveFile("_md5.txt", "md5.txt");
                MoveFile("_md5md5.txt", "md5md5.txt");
                MoveFile("_preload.txt", "preload.txt");
                MoveFile("_state.txt", "state.txt");
                MoveFile("_version.txt", "version.txt");

                if (File.Exists(AssetConst.localCacheURI + "And.zip"))
                {
                    File.Delete(AssetConst.localCacheURI + "And.zip");
                }
                // Full progress only now, after the last file and the renames, so CodeHandler sees the end.
                SetProgressPercent(_fileSize, _fileSize);
            }
            catch (Exception ex)
            {
                Logger.LogError("UnpackFiles: UnpackFiles " + ex.Message);
                this._error = ex.StackTrace;
            }
        }

        /// <summary>
        /// Replaces an existing target and does nothing when the source is missing.
        /// </summary>
        private void MoveFile(string file, string newFile)
        {
            string newNamePath = AssetConst.localCacheURI + newFile;
            string oldNamePath = AssetConst.localCacheURI + file;
            if (File.Exists(oldNamePath))
            {
                if (File.Exists(newNamePath))
                {
                    File.Delete(newNamePath);
                }
                File.Move(oldNamePath, newNamePath);
            }
        }

        /// <summary>
        /// Runs on a worker thread: it extracts the archive into the cache and then treats every
        /// listed local file as pending. The index files are renamed to their underscore names so
        /// that UnpackFiles, called at the end on this same thread, puts them back only after its
        /// own unpack finishes.
        /// </summary>
        private void UnpackObb()
        {
            Logger.LogWarning("UnpackObb:localUPKURL={0}", AssetConst.localCacheURI);
            try
            {
                var outPath = AssetConst.localCacheURI;
                var zipFilePath = Path.Combine(AssetConst.localCacheURI, "And.zip");
                ZIPHelper.DecompressZip(zipFilePath, outPath, SetProgressPercent, downLoadedThread);

                if (downLoadedThread.ThreadState == ThreadState.AbortRequested){return;}

                System.GC.Collect();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("UnpackObb: UnpackObb " + ex.Message);
                this._error = ex.StackTrace;
                return;
            }

            diff.Clear();
            List<AssetFileInfo> localList = AssetFileInfo.LoadAssetFileList();
            foreach (var item in localList)
            {
                diff.Add(item);
            }
            
            MoveFile("md5.txt", "_md5.txt");
            MoveFile("md5md5.txt", "_md5md5.txt");
            MoveFile("preload.txt", "_preload.txt");
            MoveFile("state.txt", "_state.txt");
            MoveFile("version.txt", "_version.txt");

            Logger.LogWarning("UnpackObb: ZipDecompress diff.Count " + diff.Count);
            SetProgressPercent(0, 1);    // the unzip's full progress is not the unpack's
            // Must follow the progress reset, because Step switches to code as soon as it sees
            // this flag, and CodeHandler would otherwise take the unzip's equal totals as the end
            // of unpacking.
            _unZipDone = true;
            UnpackFiles();
        }

        /// <summary>
        /// Progress is the summed AssetSize of the entries before index against the sum of all
        /// entries, non-bundles included; with sizes 100, 200 and 300 and index 2, that is 300 of
        /// 600. Each call rescans the whole list.
        /// </summary>
        private void SetDecompressProgress(int index, List<AssetFileInfo> assetList)
        {
            // 计算解压总长度和当前解压进度
            long processSize = 0;
            long fileSize = 0;
            for (int assetIndex = 0; assetIndex < assetList.Count; assetIndex++)
            {
                AssetFileInfo assetInfo = assetList[assetIndex];
                if (assetIndex < index)
                {
                    processSize = processSize + assetInfo.AssetSize;
                }
                fileSize = fileSize + assetInfo.AssetSize;
            }
            SetProgressPercent(processSize, fileSize);
        }

        /// <summary>
        /// Written by worker threads and by OnLoaded; CodeHandler and Step read the values on the
        /// main thread.
        /// </summary>
        private void SetProgressPercent(long processSize, long fileSize)
        {
            _fileSize = fileSize;
            _processSize = processSize;
            _processChange = true;
        }

        /// <summary>
        /// Polled while in code. Equal processed and total sizes mark the unpack finished, and the
        /// next call acts on that. A first run reloads the version from the cache and enters
        /// _update, which starts the normal remote check. Otherwise the server version is adopted
        /// and preload begins.
        /// </summary>
        private void CodeHandler()
        {
            if (_codeDone)
            {
                if (localVersion == "1.0.0")
                {
                    InitLocalVer();
                    state = UpdateState._update;
                }
                else
                {
                    LogHelp.instance.SetAppVer(serverVersion);
                    AssetMgr.instance.ClearNotExistFiles();
                    localVersion = serverVersion;
                    _updateSize = 0L;
                    diff.Clear();
                    Logger.LogWarning("_codeDone:localUpdateVer={0}", localVersion);

                    LoadPreload();
                }
            }
            else
            {
                // Skips reporting while the total is zero, so listeners never get a zero
                // denominator.
                if (_fileSize > 0L)
                {
                    OnProgress(_processSize, _fileSize);
                }
                if (_fileSize == _processSize)
                {
                    _codeDone = true;
                }
                if (_error != null)
                {
                    // On a first run, the cache is emptied and a dialog whose buttons both quit
                    // the app is shown instead of onError. _error is cleared so the dialog is
                    // shown only once while the state stays code.
                    if (isFirst)
                    {
                        string path = AssetConst.localCacheURI;
                        // Assumes localCacheURI ends with a single separator.
                        path = path.Remove(path.Length - 1, 1);    //去掉最後的/
                        if (Directory.Exists(path))//存在則刪除
                        {
                            DelectDir(path);
                        }
                        AssetsBehaviour.Confirm(GameConfig.instance.GetLanguageById(LanguageId.Notice), 
                            "解壓失败，請重啟遊戲", string.Empty, Application.Quit, Application.Quit, true, null, 
                            GameConfig.instance.GetLanguageById(LanguageId.ExitGame));
                        _error = null;
                    } else
                    {
                        OnError(ErrorType.io, _error);
                        _error = null;
                    }
                }
            }
        }

        //删除指定文件夹下所有文件
        public static void DelectDir(string srcPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();//返回目录中所有文件和子目录   
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹   
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件   
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件   
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("删除文件失败 " + e.Message);
            }

        }

        /// <summary>
        /// A cache copy of preload.txt wins over the bundled one. ReadAllLines keeps blank lines,
        /// while the split in the other branch drops them. A non-empty list enters preload; an
        /// empty one completes at once.
        /// </summary>
        public void LoadPreload()
        {
            string relativePath = string.Format("{0}preload.txt", AssetConst.localCacheURI);
            if (File.Exists(relativePath))
            {
                string[] files = System.IO.File.ReadAllLines(relativePath);//一次性读取所有行
                _preloadFiles = new List<string>(files);
            }
            else
            {
                string txt = ReadStreamingAssetsFile("preload.txt");
                string[] files = txt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                _preloadFiles = new List<string>(files);
            }

            if (_preloadFiles.Count > 0)
            {
                _preloadIndex = 0;
                state = UpdateState.preload;
            }
            else
            {
                UnityEngine.Debug.LogWarning("LoadPreload  Done()");
                Done();
            }
        }

        /// <summary>
        /// Loads one listed asset per Step call. With three entries it reports 0/3, 1/3 and 2/3,
        /// then finishes on the third call.
        /// </summary>
        private void Preload()
        {
            if (!AssetMgr.useUpdate)
            {
                UnityEngine.Debug.LogWarning("Preload !useUpdate Done()");
                Done();
                return;
            }
            OnProgress(_preloadIndex, _preloadFiles.Count);
            string p = _preloadFiles[_preloadIndex];
            Object o = AssetMgr.instance.GetAsset<Object>(p, (AssetType)AssetConst.GetAssetType(p));
            // Assets that AssetConst allows to be unloaded are released right away after loading.
            if (AssetConst.CanUnLoadAsset(p))
            {
                AssetMgr.instance.UnLoadAsset(p, false, 1);
            }
            ++_preloadIndex;
            if (_preloadIndex == _preloadFiles.Count)
            {
                _preloadFiles = null;
                UnityEngine.Debug.LogWarning("Preload Done()");
                Done();
            }
        }

        /// <summary>
        /// The completion callback is taken before every callback field is nulled, so it can call
        /// StartUpdate again without its new callbacks being wiped.
        /// </summary>
        private void Done()
        {
            state = UpdateState.done;
            if (onState != null)
            {
                onState(state);
            }
            Action cb = onComplete;
            onComplete = null;
            onProcess = null;
            onState = null;
            onError = null;
            onCheckedUpdate = null;
            onAppUpdate = null;
            if (cb != null)
            {
                cb();
            }
        }

        /// <summary>
        /// Returns false for every path, so GetUpdateAssets, GetUpdateAssetsPath and
        /// GetUpdateAssetsAsycn return null or false.
        /// </summary>
        public bool HasUpdate(string subPath)
        {
            return false;
        }

        public AssetBundle GetUpdateAssets<T>(string subPath, AssetType type) where T : Object
        {
            if (!HasUpdate(subPath))
            {
                return null;
            }
            return CreateFromCache(subPath);
        }

        /// <summary>
        /// Opens "&lt;cache&gt;&lt;subPath&gt;.unity3d" synchronously; a missing file is logged and
        /// gives null.
        /// </summary>
        public AssetBundle CreateFromCache(string subPath)
        {
            string path = string.Format("{0}{1}{2}", AssetConst.localCacheURI, subPath, ".unity3d");

            if (FileTool.IsExistFile(path) == false)
            {
                Logger.LogError("createFromCache not found:{0}", path);
                return null;
            }

            return AssetBundle.CreateFromFile(path);
        }

        public string GetUpdateAssetsPath(string subPath)
        {
            if (!HasUpdate(subPath))
            {
                return null;
            }
            return AssetConst.www_localCacheURI;
        }

        public bool GetUpdateAssetsAsycn<T>(string subPath, AssetType type, System.Action<AssetBundle, T> cb,
            System.Action<float> progress = null)
            where T : Object
        {
            if (!HasUpdate(subPath))
            {
                return false;
            }
            GetAssetAsycn<T>(subPath, AssetConst.www_localCacheURI, type, cb, progress);
            return true;
        }

        public void GetStreamAssetAsycn<T>(string subPath, AssetType type, System.Action<AssetBundle, T> cb,
            System.Action<float> progress = null)
            where T : Object
        {
            GetAssetAsycn<T>(subPath, AssetConst.www_localStreamURI, type, cb, progress);
        }

        private void GetAssetAsycn<T>(string subPath, string dir, AssetType type, System.Action<AssetBundle, T> cb,
            System.Action<float> progress = null)
            where T : Object
        {
            T o = (T)null;
            string updatePath = string.Format("{0}{1}{2}",
                dir, subPath, ".unity3d");
        }

        /// <summary>
        /// Stops the machine by setting the state to none. onAppUpdate and patchLoader are not
        /// reset here.
        /// </summary>
        public void Clear()
        {
            onState = null;
            onProcess = null;
            onComplete = null;
            onError = null;
            onCheckedUpdate = null;
            _www = null;
            dataLoader = null;
            state = UpdateState.none;
        }

        /// <summary>
        /// Must run before StartUpdate, because that call decides between the first-run and normal
        /// paths from localVersion.
        /// </summary>
        public void Init()
        {
            state = UpdateState.none;
            InitLocalVer();
        }

        /// <summary>
        /// The cached version.txt wins over the bundled one. The text is used untrimmed, so the
        /// "1.0.0" checks are exact string matches.
        /// </summary>
        private void InitLocalVer()
        {
            string path = string.Format("{0}{1}", AssetConst.localCacheURI, "version.txt");
            if (File.Exists(path))
            {
                localVersion = File.ReadAllText(path);
            }
            else
            {
                localVersion = ReadStreamingAssetsFile("version.txt");
            }
        }

        /// <summary>
        /// Has two phases: first, after a state change, it notifies onState and runs one-shot
        /// transitions; then it runs the handler for the current state. A transition that sets a
        /// new state is handled in the same call.
        /// </summary>
        public void Step()
        {
            if (stateChanged)
            {
                stateChanged = false;
                if (onState != null)
                {
                    onState(_state);
                }

                switch (state)
                {
                    // Reached after a first-run unpack: the isIosCheck mode is reset and the
                    // normal state.txt request starts, so the fresh install still checks for
                    // patches.
                    case UpdateState._update:
                        {
                            GameConfig.instance.isIosCheck = false;
                            this.timeOutTime = Time.realtimeSinceStartup;
                            this.checkUpdateState = CheckUpdateState.CheckUpdateServerState;
                            string url = string.Format("{0}{1}/state.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim('/'));
                            this._www = new WWW(url);
                            state = UpdateState.check;
                        }
                        break;
                }
            }
            switch (state)
            {
                case UpdateState.obb:
                    // The downloader is created on the first frame of obb and driven every later
                    // frame.
                    if (dataLoader == null)
                    {
                        Logger.LogWarning("UpdateState.obb ObbDownloadHandler()");
                        ObbDownloadHandler();
                    } else
                    {
                        dataLoader.Update();
                    }
                    break;
                case UpdateState.obbUpZip:
                    OnProgress(_processSize, _fileSize);
                    // Leaves on either success or error; CodeHandler then finishes the work or
                    // reports the stored error.
                    if (_unZipDone || _error != null)
                    {
                        state = UpdateState.code;
                    }
                    break;

                case UpdateState.init: InitHandler(); break;
                case UpdateState.check: VersionHandler(); break;
                case UpdateState.load:
                    if (patchLoader != null)
                    {
                        patchLoader.Update();
                    }
                    break;
                case UpdateState.code: CodeHandler(); break;
                case UpdateState.preload: Preload(); break;
                case UpdateState.deCodeApp:
                    Logger.LogWarning("UpdateState.deCodeApp DeCodeApp()");
                    DeCodeApp();
                    break;
                case UpdateState.loadAppSplit:
                    Logger.LogWarning("UpdateState.loadAppSplit AppSplitLoading()");
                    AppSplitLoading();
                    break;
                case UpdateState.deCodeAppSplit:
                    Logger.LogWarning("UpdateState.deCodeAppSplit AppSplitComplete()");

                    AppSplitComplete();
                    break;
            }
        }

        /// <summary>
        /// Sub-steps of the check state. VersionHandler handles CheckUpdateServerState through
        /// CheckMD5, and UpdateNextVersion sets Downloading.
        /// </summary>
        public enum CheckUpdateState
        {
            NotStat = 0,
            CheckVersionState = 1,          
            CheckUpdateServerState = 2,   
            CompareVersion = 3,
            GetMD5 = 4,
            CheckMD5 = 5,
            Downloading = 6,
            Done = 99
        }

        private long _processSize = 0;
        private bool _processChange = false;
        private string _error = null;
        private bool _codeDone = false;
        private bool _unZipDone = false;
        private List<string> _preloadFiles = null;
        private int _preloadIndex = 0;
        private string localVersion;
        private string serverVersion;
        private long _updateSize;
        private float timeOutTime;
        /// <summary>
        /// Starts at 1 so that it cannot equal the initial processed size of 0.
        /// </summary>
        private long _fileSize = 1;
        private CheckUpdateState checkUpdateState;
        /// <summary>
        /// Pending files, filled on the main thread by VersionHandler or on the worker by
        /// UnpackObb, read by UnpackFiles, and cleared after a successful patch.
        /// </summary>
        private List<AssetFileInfo> diff = new List<AssetFileInfo>();
        string stringFormat2 = "{0}{1}";
        string stringFormat3 = "{0}{1}{2}";
        string stringFormat5 = "{0}{1}{2}{3}{4}";
        string stringFormat6 = "{0}{1}{2}{3}{4}{5}";
        PatchAssetLoader patchLoader;
        DataDownLoader dataLoader;

        bool stateChanged = false;

        /// <summary>
        /// Upper bound on parallel reads of bundled files during decoding.
        /// </summary>
        private int wwwNum = 10;

        /// <summary>
        /// Decode requests in flight, keyed by MapFile; an entry is removed as soon as its request
        /// finishes.
        /// </summary>
        private Dictionary<string, WWW> _wwwdic = new Dictionary<string, WWW>();
        private AssetFileInfo streamingCurrentFile;
        /// <summary>
        /// decodeLoadIndex counts requests started and decodeNum counts files finished or failed;
        /// the decode ends when decodeNum reaches the table size.
        /// </summary>
        private int decodeLoadIndex = 0;
        private int decodeNum = 0;
        private bool clearCacheFlg;

        private Dictionary<string, AssetFileInfo> assetFileDic;
        private List<AssetFileInfo> assetFileList;
        /// <summary>
        /// Single request shared by the init and check handlers; each new request replaces it.
        /// </summary>
        private WWW _www;
        private System.Threading.Thread LoadedThread;
        private System.Threading.Thread downLoadedThread;

    }
}
