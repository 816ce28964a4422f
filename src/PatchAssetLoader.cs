/*
 * Downloads a list of patch assets on a worker thread, then fetches version.txt, md5md5.txt and
 * the md5 list that md5md5.txt names. The constructor sums asset sizes into the total used for
 * progress, and StartDownload starts the thread. The worker never calls the callbacks itself:
 * Update passes on the byte count and then reports either the error or the done flag. The worker
 * and Update share download, error and isDone without locks. Each asset is saved as a .pack file
 * and checked against its MD5; .unity3d names are then decompressed to their final path.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Collections.Generic;
using Core;

class PatchAssetLoader 
{
    List<AssetFileInfo> assets;
    /// <summary>
    /// Position of the asset being fetched; DownloadAsset reads the path from assets[index], so
    /// this must match the asset passed in.
    /// </summary>
    int index;
    System.Action<long, long> onUpdateProcess;
    System.Action<string> onUpdateError;
    System.Action<bool> onComplete;
    /// <summary>
    /// Sum of AssetSize over the assets; the three text files are not counted.
    /// </summary>
    long totalSize;
    /// <summary>
    /// Only asset downloads add to this; on an MD5 mismatch it is set back to the sizes of the
    /// assets before the failing one.
    /// </summary>
    long download;
    /// <summary>
    /// While set, every Update reports failure, until StartDownload clears it.
    /// </summary>
    string error;
    /// <summary>
    /// Set only after every asset and all three text files are written.
    /// </summary>
    bool isDone;
    System.Threading.Thread thread;

    public PatchAssetLoader(List<AssetFileInfo> assets, System.Action<long, long> onUpdateProcess, System.Action<bool> onComplete, System.Action<string> onUpdateError)
    {
        this.assets = assets;
        this.onUpdateProcess = onUpdateProcess;
        this.onComplete = onComplete;
        this.onUpdateError = onUpdateError;
        foreach (var a in assets)
        {
            this.totalSize = this.totalSize + a.AssetSize;
        }
    }

    public long TotalSize
    {
        get
        {
            return totalSize;
        }
    }

    /// <summary>
    /// 1 KB copy buffer for DownloadFile, used by the worker thread.
    /// </summary>
    byte[] buffer = new byte[1024];

    public void StartDownload()
    {
        // An empty list returns before any state is reset or a thread is started.
        if (assets.Count <= 0)
        {
            return;
        }
        // Reset so a retry starts from the first asset with no stale error.
        index = 0; isDone = false; error = null; download = 0;
        if(thread != null)
            thread.Abort();
        thread = new System.Threading.Thread(DownloadAsync);
        thread.Start();
        Threader.RunFunc(thread);
    }



    private void DownloadAsync()
    {
        LoadingPanel.OnReset();
		index = 0;

		// Stops at the first asset that fails, leaving error for Update to report.
		while (index < assets.Count)
		{
			var asset = assets[index];
            bool ok = DownloadAsset(asset);
			if (!ok) {
				return;
			}
			++index;
		}
		LoadingPanel.OnClearList();

		//下载 version.txt
		{
			// version.txt and md5md5.txt come from newVerUrl, while assets and the md5 list come
			// from versionUrl.
			string url = string.Format("{0}{1}/version.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim(new char[]{'/'}));
			string file = Path.Combine(AssetConst.localCacheURI, "version.txt");

			bool ok = DownloadFile(url, file);
			if (!ok) {
				return;
			}
		}
		Logger.LogWarning("PatchAssetLoader:DownloadAsync version.txt");
		//下载 md5md5.txt
		{
			string url = string.Format("{0}{1}/md5md5.txt", GameConfig.instance.platformData.newVerUrl, AssetConst.RELEASE_PLATFORM.Trim(new char[]{'/'}));
			string file = Path.Combine(AssetConst.localCacheURI, "md5md5.txt");

			bool ok = DownloadFile(url, file);
			if (!ok) {
				return;
			}
		}
		Logger.LogWarning("PatchAssetLoader:DownloadAsync md5md5 ");
		{
			// The file's text forms the name of the md5 list: text abc fetches abc.txt and stores
			// it as md5.txt.
			string md5File = File.ReadAllText(Path.Combine(AssetConst.localCacheURI, "md5md5.txt"));

			string url = string.Format("{0}{1}/{2}.txt", GameConfig.instance.platformData.versionUrl, AssetConst.RELEASE_PLATFORM.Trim(new char[]{'/'}), md5File);
			string file = Path.Combine(AssetConst.localCacheURI, "md5.txt");

				bool ok = DownloadFile(url, file);
				if (!ok) {
					return;
				}
			}
		Logger.LogWarning("PatchAssetLoader:DownloadAsync md5 ");
		
        // Set last, so Update reports completion only once all files exist.
        isDone = true;
    }

    
    private bool DownloadAsset(AssetFileInfo asset)
    {
        // FileName must contain '/'; without one, Substring(0, -1) throws.
        var path = assets[index].FileName.Substring(0, assets[index].FileName.LastIndexOf("/"));
        // Example: FileName ui/main.unity3d with MD5 abc fetches ui/abc.unity3d and stores it as
        // ui/main.unity3d.pack.
        var newName = path + "/" + asset.AssetMD5 + ".unity3d";

		string url = string.Format("{0}{1}/{2}", GameConfig.instance.platformData.versionUrl, AssetConst.RELEASE_PLATFORM.Trim(new char[] { '/' }), newName);

        string file = Path.Combine(AssetConst.localCacheURI, asset.FileName) + ".pack";
        // Rejects names that resolve outside the cache folder, such as ones with .. segments.
        if (!IsInsideCache(file))
        {
            error = string.Format("Invalid asset file name: {0}", asset.FileName);
            Logger.LogError("PatchAssetLoader: " + error);
            return false;
        }
        // Every path through the body returns, so it runs once.
        while (true)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            // Passing true counts asset bytes toward download.
            bool ok = DownloadFile(url, file, true);
            if (!ok)
            {
                return false;
            }

            if (File.Exists(file))
            {
                var md5 = Util.md5file(file);
                if (asset.AssetMD5.Equals(md5))
                {
                    try
                    {
                        // Only .unity3d assets are decompressed and have their .pack removed;
                        // other assets keep the .pack name.
                        if (asset.FileName.EndsWith(".unity3d"))
                        {
                            var filedst = Path.Combine(AssetConst.localCacheURI, asset.FileName);

                            var fileSrc = string.Format("{0}.pack", filedst);

                            LZ4Helper.DeCompress(fileSrc, filedst, 0);

                            File.Delete(fileSrc);
                        }
                        LoadingPanel.UpdateMD5(asset);
                    }
                    catch (System.Exception ex)
                    {
                        error = ex.Message;
                        Logger.LogError("UnpackFiles: UnpackFiles " + ex.Message);
                        return false;
                    }
                    return true;
                }
            }
			Logger.LogWarning("PatchAssetLoader:Download fail={0}", url);

            // Example: with sizes 100 and 200 and a mismatch on the second asset, download becomes
            // 100.
            long downloadSize = 0;
            for (int i = 0; i < index; i++)
            {
				downloadSize += assets [i].AssetSize;
            }
            download = downloadSize;
            // A file that does not match its md5 is reported, and the error dialog's OK starts the update again.
            error = string.Format("MD5 mismatch: {0}", url);
            return false;
        }
    }
    

    private static bool IsInsideCache(string file)
    {
        // An empty cache path means the working directory; the trailing separator keeps a sibling
        // folder such as cache2 from matching cache.
        string root = Path.GetFullPath(string.IsNullOrEmpty(AssetConst.localCacheURI) ? "." : AssetConst.localCacheURI);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        return Path.GetFullPath(file).StartsWith(root, System.StringComparison.Ordinal);
    }

    private bool DownloadFile(string url, string file, bool postProgress = false)
    {

        try
        {
            Debug.LogWarning(string.Format("Download: {0}", url));
            HttpWebRequest myHttpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            // Limits of 5 seconds for the response and for each stream read or write.
            myHttpWebRequest.Timeout = 5000;
            myHttpWebRequest.ReadWriteTimeout = 5000;
            HttpWebResponse myHttpWebResponse = myHttpWebRequest.GetResponse() as HttpWebResponse;
            // A non-200 status returns false without setting error.
            if (myHttpWebResponse.StatusCode != HttpStatusCode.OK)
            {
                myHttpWebResponse.Close();
                return false;
            }
            using (Stream dataStream = myHttpWebResponse.GetResponseStream())
            {
                // Creates missing folders; FileMode.Create truncates an existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream fs = new FileStream(file, FileMode.Create))
                {
                    int read = 0;
                    do
                    {
                        read = dataStream.Read(buffer, 0, buffer.Length);
                        fs.Write(buffer, 0, read);
                        // Counted per chunk, so Update sees progress within a single asset.
                        if (postProgress) download += read;
                    }
                    while (read > 0);
                }
            }
            return true;
        }
        catch (System.Exception e)
        {
            error = e.Message;
            Debug.LogError(error);
        }
        return false;
    }

    public void Update()
    {
		PostProgress();
        // An error wins over isDone and is reported with a fixed message, not the stored text.
        if (!string.IsNullOrEmpty(error))
        {
            if (onUpdateError != null) onUpdateError.Invoke("更新下载失败，请重试");
        }
        else if (isDone)
        {
            // Called on each Update while isDone stays set, always with true.
            if (onComplete != null)
                onComplete.Invoke(isDone);
        }
    }

    void PostProgress()
    {
        if (onUpdateProcess != null)
            onUpdateProcess.Invoke(download, totalSize);
    }
}
