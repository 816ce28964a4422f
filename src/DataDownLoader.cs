/*
 * Downloads one zip file on a background thread into localCacheURI, resuming from the bytes
 * already on disk with an HTTP range request. The main thread calls Update each frame to report
 * progress, detect a stalled download and fire the completion or error callback. The worker thread
 * writes download, totalSize, error and isDone, and Update reads them. The static isStop flag is
 * shared by every instance and ends the read loop when set.
 */
using System;
using System.Net;
using System.IO;

using UnityEngine;
using System.Threading;

internal class DataDownLoader
{
    private readonly byte[] buffer = new byte[1024];
    private System.Action<long, long> onUpdateProcess;
    private readonly System.Action<string> onUpdateError;
    private readonly System.Action<bool> onComplete;
    private long totalSize;
    private long download;
    private string error;
    private bool isDone;
    private Thread thread;
    private FileStream fs;
    public long TotalSize
    {
        get { return totalSize; }
    }
    public static bool isStop = false;
    public DataDownLoader(Action<long, long> onUpdateProcess,
        Action<bool> onComplete,
        Action<string> onUpdateError)
    {
        this.onUpdateProcess = onUpdateProcess;
        this.onComplete = onComplete;
        this.onUpdateError = onUpdateError;
    }

    /// <summary>
    /// Resets the counters and aborts any previous worker before starting a new one; the retry
    /// button shown after a stall calls this again.
    /// </summary>
    public void StartDownload()
    {
        error = string.Empty;
        stallCount = 0;
        download = 0;
        isDone = false;
        if (thread != null)
        {
            thread.Abort();
        }
        thread = new Thread(DownloadAsync);
        thread.Start();
        Core.Threader.RunFunc(thread);
    }

    private void DownloadAsync()
    {
        // The remote file name is fixed and appended to versionUrl, and the local copy is always
        // saved as And.zip.
        string webUri = GameConfig.instance.platformData.versionUrl + "And_1.0.29(1).zip";
        string saveFile = Path.Combine(AssetConst.localCacheURI, "And.zip");
        string flagFile = Path.Combine(AssetConst.localCacheURI, "DownloadFlg");

        DateTime startTime = DateTime.Now;
        var downloaded = DownloadFile(webUri, saveFile);
        DateTime endTime = DateTime.Now;
        TimeSpan time = endTime.Subtract(startTime);
        Logger.LogWarning("DownloadFile()总共花费{0}s.", time.TotalMilliseconds / 1000);

        // isDone is set only on success. A stopped or short download leaves both isDone and error
        // unset, so Update fires neither callback.
        if (!downloaded) return;

        isDone = true;

    }


    /// <summary>
    /// Reads Content-Length from a HEAD request without downloading the body.
    /// </summary>
    static long GetLength(string url)
    {
        HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
        request.Method = "HEAD";

        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
        long length = response.ContentLength;
        response.Close();
        return length;
    }

    /// <summary>
    /// The file is opened without truncation so a partial download resumes. For example, a server
    /// size of 10,000 with 4,000 bytes on disk gives totalSize 6,000, a seek to 4,000 and a range
    /// request from byte 4,000. Success requires that all remaining bytes arrive in this run.
    /// </summary>
    private bool DownloadFile(string url, string savePath, bool postProgress = true)
    {
        Stream stream = null;
        try
        {
            string saveDir = Path.GetDirectoryName(savePath);
            if (!Directory.Exists(saveDir))
                Directory.CreateDirectory(saveDir);

            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }
            fs = new FileStream(savePath, FileMode.OpenOrCreate, FileAccess.Write);
            long localFileLen = fs.Length;

            long serverFileLen = GetLength(url);
            totalSize = serverFileLen - localFileLen;

            if (localFileLen < serverFileLen)
            {
                // isStop is cleared only here, when bytes remain to fetch.
                isStop = false;
                fs.Seek(localFileLen, SeekOrigin.Begin);

                var req = WebRequest.Create(url) as HttpWebRequest;
                req.AddRange((int)localFileLen);
                stream = req.GetResponse().GetResponseStream();

                byte[] bytes = new byte[4096];
                int n = stream.Read(bytes, 0, bytes.Length);
                while (n > 0)
                {
                    // Stopping leaves the partial file on disk for the next resume.
                    if (isStop)
                    {
                        break;
                    }
                    fs.Write(bytes, 0, n);
                    localFileLen += n;
                    if (postProgress)
                    {
                        this.download += n;
                    }

                    n = stream.Read(bytes, 0, bytes.Length);
                }

                stream.Close();
                stream.Dispose();
            }
            else
            {
                if (postProgress)
                {
                    // Nothing remains, so download is set to totalSize and the completion check
                    // below passes.
                    this.download = totalSize;
                }
            }

            fs.Close();
            fs.Dispose();

            if (this.download == totalSize)
                return true;
        }
        catch (Exception e)
        {
            // A non-empty error is picked up by Update on the main thread.
            error = e.Message;
            Debug.LogError(error);
            if (fs != null)
                fs.Close();
            if (stream != null)
                stream.Close();
        }

        return false;
    }

    public void Update()
    {
        PostProgress();

        // An error takes priority over completion. Neither flag is cleared here, so the matching
        // callback fires on every call while the state lasts.
        if (!string.IsNullOrEmpty(error))
        {
            if (onUpdateError != null)
            {
                onUpdateError("更新下載失敗，請重試");
            }
            return;
        }

        if (isDone)
        {
            if (onComplete != null)
                onComplete(isDone);
        }
    }

    private long lastDownload = 0;
    private int stallCount = 0;
    /// <summary>
    /// Counts consecutive calls where download has not moved while it is between 0 and totalSize.
    /// After 501 such calls it shows a dialog to retry or quit and sets isStop, which ends the
    /// worker loop and further progress reports; at 60 calls per second this is about 8 seconds.
    /// </summary>
    private void PostProgress()
    {
        
        if (isStop)
        {
            return;
        }

        if (download > 0 && download < totalSize)
        {
            if (download == lastDownload)
            {
                stallCount++;
                if (stallCount > 500)
                {
                    Debug.Log("更新下載失敗，請重試");
                    AssetsBehaviour.Confirm(GameConfig.instance.GetLanguageById(LanguageId.Notice), "下载失败，請重啟遊戲", string.Empty, delegate
                    {
                        StartDownload();
                    }, delegate
                    {
                        Application.Quit();
                    },true,null, GameConfig.instance.GetLanguageById(LanguageId.ExitGame));
                    isStop = true;
                }
            }
            else
            {
                stallCount = 0;
            }
        
        }
        
        
        
        if (onUpdateProcess != null)
        {
            // Reports the bytes received in this run against the bytes that remained when it
            // started.
            this.onUpdateProcess(download, totalSize);
        }
        lastDownload = download;

    }
}
