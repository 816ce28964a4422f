/*
 * Starts WWW downloads for version bundles and keeps one loader per bundle id in _loaders, then
 * reports once a batch is finished. Loads creates loaders only for ids not yet in the map. _Wait,
 * running as a coroutine on Engine, waits until each new WWW is done. It then drops the failed
 * loaders, so a later Loads call makes fresh ones for those ids, and calls onError if any failed
 * or onComplete otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads VersionBundles from their urls by WWW, one loader per bundle id. A bundle already loaded is
/// not loaded again; a failed one is dropped, so the next Loads retries it.
/// </summary>
public class BundleManager
{
    private static readonly BundleManager _instance = new BundleManager();
    private Dictionary<string, IBundleLoader> _loaders = new Dictionary<string, IBundleLoader>();

    public static BundleManager instance { get { return _instance; } }

    public IDictionary<string, IBundleLoader> GetAllBundleLoader()
    {
        return _loaders;
    }

    /// <summary>
    /// Ids already present are skipped, including a duplicate later in the same list, and are not
    /// waited on. If every id is already present, the batch is empty and onComplete runs during the
    /// StartCoroutine call.
    /// </summary>
    public void Loads(List<VersionBundle> bundles, Action onComplete, Action onError)
    {
        List<BundleLoader> loading = new List<BundleLoader>();
        foreach (VersionBundle bundle in bundles)
        {
            IBundleLoader loader;
            if (!_loaders.TryGetValue(bundle.id, out loader))
            {
                BundleLoader bl = new BundleLoader(bundle);
                _loaders.Add(bundle.id, bl);
                loading.Add(bl);
            }
        }
        Engine.instance.StartCoroutine(_Wait(loading, onComplete, onError));
    }

    private IEnumerator _Wait(List<BundleLoader> loading, Action onComplete, Action onError)
    {
        // Yielding null resumes on the next frame, so this checks completion once per frame.
        while (loading.Exists(it => !it.www.isDone))
        {
            yield return null;
        }
        bool failed = false;
        foreach (BundleLoader loader in loading)
        {
            if (loader.www.error != null)
            {
                Logger.LogError(loader.www.url + " : " + loader.www.error);
                // Only the failed ids leave the map; loaders that succeeded in the same batch
                // stay.
                _loaders.Remove(loader.versionBundle.id);
                failed = true;
            }
        }
        // One failure in the batch means only onError runs; onComplete is not called.
        Action cb = failed ? onError : onComplete;
        if (cb != null)
        {
            cb();
        }
    }

    private class BundleLoader : IBundleLoader
    {
        public readonly WWW www;
        private VersionBundle _bundle;

        public BundleLoader(VersionBundle bundle)
        {
            _bundle = bundle;
            www = new WWW(bundle.url);
        }

        public VersionBundle versionBundle { get { return _bundle; } }

        public bool isLoadComplete { get { return www.isDone && www.error == null; } }

        public float GetProgress()
        {
            // A finished download reports 1 even when it failed; isLoadComplete tells success
            // apart.
            return www.isDone ? 1f : www.progress;
        }
    }
}
