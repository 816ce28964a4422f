/*
 * Downloads a URL to a file in chunks, resuming from the bytes already on disk with an HTTP Range
 * request. LoadAssets records the target and callback, then ResumeDownload opens the file and the
 * response stream. After that, Step, called by ThreadRun on a timer or directly, reads one buffer
 * per call, writes it and reports progress until the expected length is reached. Errors set error
 * and isDone and reach OnUpdateError and the completion callback only after a delay counted in
 * steps. ThreadRun, Clear and Pause take lockObj so that a Step does not overlap them.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;

namespace Core
{
/// <summary>
/// WebLoader
/// </summary>
public class WebLoader:IClear
{
    private HttpWebRequest _request;
    private HttpWebResponse _response;
    private Stream _responseStream;
    private FileStream _fileStream;
    private Action<bool> _onComplete;
    //buffer
    private byte[] _bufferBytes;
    private int _bufferSize;
    //超时
    public int timeout = 10000;//10秒
    //循环检测的间隔
    public int readSleep = 300;
    //break-onerror
    private int _errorDelay;
    private int _loadGap = 10;//monotouch中意味着_loadGap*readSleep=3秒

    private bool loading;
    private string uri;
    private string saveFile;

    /// <summary>
    /// Set by InitWebRequest; the first LoadAssets calls it with a limit of 5 if that has not yet
    /// happened.
    /// </summary>
    private static bool _inited = false;

    /// <summary>
    /// 可设置ServicePointManager配置
    /// </summary>
    /// <param name="limitConnection"></param>
    public static void InitWebRequest(int limitConnection)
    {
        // The limit is clamped to at least 1 and applied process-wide through ServicePointManager,
        // along with the certificate callback.
        if (limitConnection < 1)
        {
            limitConnection = 1;
        }
        if (ServicePointManager.DefaultConnectionLimit != limitConnection)
        {
            ServicePointManager.DefaultConnectionLimit = limitConnection;
        }
        _inited = true;

        ServicePointManager.ServerCertificateValidationCallback = TrustCertificate;
    }
    private static bool TrustCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // A server certificate is accepted only when the TLS layer reports no policy errors.
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }
    /// <summary>
    /// 注册更新
    /// </summary>
    public Action<int, int> OnUpdateProcess;
    public Action<string> OnUpdateError;

    /// <summary>
    /// 加载错误
    /// </summary>
    public string error { get; private set; }

    public bool isDone { get; private set; }

    public long countLength { get; private set; }

    public long currentLength { get; private set; }

    public void LoadAssets(string url, string savePath, Action<bool> onComplete, int bufferSize = 1024, int loadGap = 30)
    {
        if (!_inited)
        {
            InitWebRequest(5);
        }

        uri = url;
        saveFile = savePath;
        _onComplete = onComplete;
        _loadGap = loadGap;
        // bufferSize is in kilobytes; the default 1024 gives a 1,048,576-byte read buffer.
        _bufferSize = bufferSize * 1024;

        ResumeDownload();
    }
    /// <summary>
    /// 下始化下载点
    /// </summary>
    private void ResumeDownload()
    {
        // Resets state and opens the file. An existing file is opened for writing and its length
        // becomes the resume point; otherwise the directory is created and an empty file made.
        loading = true;
        isDone = false;
        error = null;
        currentLength = 0;
        long fileLen = 0;
        if (File.Exists(saveFile))
        {
            _fileStream = File.OpenWrite(saveFile);
            fileLen = _fileStream.Length;
        }
        else
        {
            string direc = Path.GetDirectoryName(saveFile);
            if (!string.IsNullOrEmpty(direc) && !Directory.Exists(direc))
            {
                Directory.CreateDirectory(direc);
            }
            _fileStream = new FileStream(saveFile, FileMode.Create);
        }
        try
        {
            // The connect and read/write timeouts both use timeout milliseconds; a null proxy
            // sends the request directly.
            _request = WebRequest.Create(uri) as HttpWebRequest;
            _request.Timeout = timeout;
            _request.Proxy = null;
            _request.ReadWriteTimeout = timeout;
            _request.ServicePoint.ConnectionLimit = System.Net.ServicePointManager.DefaultConnectionLimit;
        }
        catch (Exception ex)
        {
            Close();
            Err("--create--", ex);
            return;
        }
        //request
        try
        {
			if (fileLen > 0)
			{
				// Asks for bytes from fileLen to the end, so a 400-byte file resumes at offset
				// 400.
				_request.AddRange((int)fileLen);
			}
            _response = (HttpWebResponse)_request.GetResponse();
        }
        catch (WebException ex)
        {
            // A range past the end is taken as the file being complete; any other status is an error.
            if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                Logger.LogWarning(string.Format("load completed:uri={0},fileLen={1}", uri, fileLen));
                // Completion here is reported synchronously, from inside LoadAssets or Pause.
                isDone = true;
                Close();
                if (_onComplete != null)
                {
                    _onComplete(true);
                }
                loading = false;
            }
            else
            {
                Close();
                Err("--" + ex.Status + "--", ex,true);
            }
            return;
        }
        catch (Exception ex)
        {
            Close();
            Err("--GetResponse--", ex);
            return;
        }
        //response
        try
        {
            countLength = _response.ContentLength;
			// Fails when a resumed request gets neither 206 nor 200, or when ContentLength is
			// unknown (negative). The partial file is deleted so the next attempt starts from
			// zero.
			if ((fileLen > 0 && _response.StatusCode != HttpStatusCode.PartialContent && _response.StatusCode != HttpStatusCode.OK) || countLength < 0)
			{
				if (File.Exists (saveFile)) {
					File.Delete (saveFile);
				}
				Close ();
				Err ("--ContentLength=" + countLength + ",fileLen=" + fileLen,null,true);
				return;
			}
			// A 200 on resume carries the whole file, so it replaces the bytes on disk.
			if (fileLen > 0 && _response.StatusCode == HttpStatusCode.OK)
			{
				_fileStream.SetLength(0);
				fileLen = 0;
			}
			_responseStream = _response.GetResponseStream();
			// File.OpenWrite leaves the position at 0, so seeking by fileLen from the current
			// position lands at the end of the existing bytes, or at 0 after truncation.
			_fileStream.Seek(fileLen, SeekOrigin.Current);
        }
        catch (Exception ex)
        {
            Close();
            Err("--GetResponseStream--", ex, true);
            return;
        }

        // countLength becomes the full file size: a 600-byte 206 response on a 400-byte file gives
        // 1000, matching the file length that currentLength is read from.
        countLength += fileLen;
        _bufferBytes = new byte[_bufferSize];
    }

    private object lockObj = new object();

    /// <summary>
    /// Runs until Clear sets uri to null, one Step every readSleep milliseconds; the lock keeps a
    /// Step from overlapping Clear or Pause.
    /// </summary>
    public void ThreadRun()
    {
        while (uri != null)
        {
            lock (lockObj)
            {
                Step();
            }
            System.Threading.Thread.Sleep(readSleep);
        }
    }

    public void Step()
    {
        if (!loading)
        {
            return;
        }

        if (error != null)
        {
            // The post-increment compares the old count, so with _loadGap 30 the error is reported
            // on the 31st Step after it, about 9.3 seconds at 300 ms per step. Without a
            // completion callback, error and loading stay set and the report repeats every 31
            // steps.
            if (_errorDelay++ == _loadGap)
            {
                _errorDelay = 0;
                if (OnUpdateError != null)
                {
                    OnUpdateError(error);
                }
                //重连
                Close();
                if (_onComplete != null)
                {
                    error = null;//reset
                    _onComplete(false);
                    loading = false;
                }
            }
            return;
        }
        // Success path. Because Err also sets isDone, the error check above must come first.
        if (isDone)
        {
            Close();
            if (_onComplete != null)
            {
                _onComplete(true);
            }
            loading = false;
            return;
        }
        Read();
    }

    private void Read()
    {
        int readSize = 0;
        // currentLength starts at 0, so the first Step reads even on a resume. Once it reaches
        // countLength, this call marks isDone and the next Step completes.
        if (currentLength < countLength)
        {
            try
            {
                readSize = _responseStream.Read(_bufferBytes, 0, _bufferSize);
            }
            catch (Exception ex)
            {
                Close();
                Err("--read--", ex);
                return;
            }
            if (readSize > 0)
            {
                _fileStream.Write(_bufferBytes, 0, readSize);
            }
            else
            {
                // The stream ended before countLength: the server closed the connection early.
                Close();
                Err("--read end--", null);
                return;
            }
            // Progress is taken from the file length, so it counts bytes saved before a resume;
            // both values are cast to int for the callback.
            currentLength = _fileStream.Length;
            if (OnUpdateProcess != null)
            {
                OnUpdateProcess((int)currentLength, (int)countLength);
            }
        }
        else
        {
            isDone = true;
        }
    }
    /// <summary>
    /// 发生错误
    /// </summary>
    /// <param name="str"></param>
    /// <param name="e"></param>
    private void Err(string str, Exception e, bool report = false)
    {
        // Records the exception's message, or str when there is none, and sets isDone; Step turns
        // both into callbacks after the delay.
        error = e != null ? e.Message : str;
        isDone = true;
    }

    #region clear

    /// <summary>
    /// Closes the file first, then the response stream and response, and aborts the request. Every
    /// reference is nulled, so a later Close does nothing.
    /// </summary>
    private void Close()
    {
        try
        {
            if (_fileStream != null)
            {
                _fileStream.Close();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(string.Format("WebLoader.Clear,msg={0}",ex.Message));
        }
        // The connection is released even if closing the file threw.
        try
        {
            if (_responseStream != null)
            {
                _responseStream.Close();
            }
            if (_response != null)
            {
                _response.Close();
            }
            if (_request != null)
            {
                _request.Abort();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(string.Format("WebLoader.Clear,msg={0}",ex.Message));
        }
        _request = null;
        _response = null;
        _responseStream = null;
        _fileStream = null;
    }

    public void Clear()
    {
        lock (lockObj)
        {
            // Close runs only while a request is held; clearing uri ends ThreadRun's loop.
            if (_request != null)
            {
                Close();
            }
            _onComplete = null;
            _bufferBytes = null;
            OnUpdateProcess = null;
            OnUpdateError = null;
            loading = false;
            uri = null;
            error = null;
            saveFile = null;
        }
    }

    public void Pause(bool val)
    {
        lock (lockObj)
        {
            // Nothing happens when already in the requested state. Pausing closes the connection
            // and file; resuming reopens them through ResumeDownload, which issues a new Range
            // request from the current file length.
            if (loading == !val)
            {
                return;
            }
            loading = !val;
            Close();
            if (!val)
            {
                ResumeDownload();
            }
        }
    }

    #endregion
}
}
