/*
 * Downloads URLs one at a time on a background thread into the local cache folder. Download
 * records the callback and a fresh progress record for a URL and queues it under a lock. The
 * thread started by Init polls that queue and, for each URL, blocks on a WebClient download while
 * the progress and completion events update the record and fire the callback. The handlers find
 * their URL through _currDownloadFile, since only one download runs at a time. Dispose ends the
 * loop after its current pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Net;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DownloadManager
{
    public class DownloadData
    {
        public long bytesReceived;
        public long totalBytesToReceive;
        public int progressPercentage;
    }

    public DownloadManager()
    {
        if (_instance != null)
        {
            Debug.LogError("Please use instance to get DownloadManager");
            return;
        }
    }

    /// <summary>
    /// The initializer runs the constructor while _instance is still null, so building the
    /// singleton logs nothing.
    /// </summary>
    private static DownloadManager _instance = new DownloadManager();
    public static DownloadManager instance
    {
        get { return _instance; }
    }

    private Thread _thread;
    private bool _isAlive;
    private readonly object _locker = new object();
    private Queue<string> _queue = new Queue<string>();
    private string _currDownloadFile = string.Empty;
    private Stopwatch _sw = new Stopwatch();

    /// <summary>
    /// An entry lives from Download until its completion handler runs, and its presence is what
    /// rejects a second request for the same URL.
    /// </summary>
    private IDictionary<string, Action<bool>> _callbacks = new Dictionary<string, Action<bool>>();
    /// <summary>
    /// Entries are kept after completion so GetDownloadData still returns the final figures; a new
    /// request for the URL replaces its record with a zeroed one.
    /// </summary>
    private IDictionary<string, DownloadData> _downloadDatas = new Dictionary<string, DownloadData>();

    public void Init()
    {
        _isAlive = true;
        _thread = new Thread(_OnUpdate);
        _thread.Start();
    }

    public void Download(string url, Action<bool> callback)
    {
        if (_callbacks.ContainsKey(url))
        {
            Debug.LogError("Error: Please wait download complete !");
            return;
        }

        lock (_locker)
        {
            _callbacks.Add(url, callback);
            if (_downloadDatas.ContainsKey(url))
                _downloadDatas[url] = new DownloadData();
            else
                _downloadDatas.Add(url, new DownloadData());
            _queue.Enqueue(url);
        }
    }

    private void _OnUpdate()
    {
        while (_isAlive)
        {
            // The lock is held for the whole download, so a Download call made meanwhile waits
            // until that file finishes.
            lock (_locker)
            {
                if (_queue.Count > 0)
                {
                    string url = _queue.Dequeue();
                    try
                    {
                        _OnDownloadFile(url);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError(ex.Message);
                    }
                }
            }

            Thread.Sleep(1);
        }

        _thread = null;
    }

    private void _OnDownloadFile(string url)
    {
        _currDownloadFile = url;

        using (WebClient client = new WebClient())
        {
            _sw.Start();
            client.DownloadProgressChanged += _ProgressChanged;
            client.DownloadFileCompleted += _DownloadFileCompleted;
            // The file keeps the last segment of the URL path, e.g. a URL ending in /res/a.zip is
            // saved as localCacheURI + "a.zip".
            Uri uri = new Uri(url);
            // The handlers above run before Wait returns; a failed download then throws to _OnUpdate.
            client.DownloadFileTaskAsync(uri, AssetConst.localCacheURI + System.IO.Path.GetFileName(uri.LocalPath)).Wait();
        }
    }

    private void _DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        _sw.Reset();

        if (_callbacks.ContainsKey(_currDownloadFile))
        {
            // Reports true only when the download was neither cancelled nor failed.
            _callbacks[_currDownloadFile].Invoke(!(e.Cancelled || e.Error != null));
            _callbacks.Remove(_currDownloadFile);
        }
    }

    private void _ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        if (_downloadDatas.ContainsKey(_currDownloadFile))
        {
            _downloadDatas[_currDownloadFile].bytesReceived = e.BytesReceived;
            _downloadDatas[_currDownloadFile].totalBytesToReceive = e.TotalBytesToReceive;
            _downloadDatas[_currDownloadFile].progressPercentage = e.ProgressPercentage;
        }
    }

    public DownloadData GetDownloadData(string url)
    {
        if (_downloadDatas.ContainsKey(url))
            return _downloadDatas[url];
        return null;
    }

    public void Dispose()
    {
        _isAlive = false;
    }
}
