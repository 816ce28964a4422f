// Stand-in for Unity 4's AssetBundle: a zip of files in the Resources formats; mainAsset is the first entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		ZipArchive _zip;
		readonly Dictionary<ZipArchiveEntry, Object> _loaded = new Dictionary<ZipArchiveEntry, Object>();

		public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? CreateFromMemoryImmediate(File.ReadAllBytes(path)) : null; }
		/// <summary>
		/// The bundle is built at once, so assetBundle is set before isDone; Unity leaves it null
		/// until the request finishes.
		/// </summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) { return new AssetBundleCreateRequest { _bundle = CreateFromMemoryImmediate(binary) }; }

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			try { return new AssetBundle { _zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read) }; }
			catch (Exception e) { Debug.LogError("AssetBundle: data is not a bundle (" + e.Message + ")"); return null; }
		}

		IEnumerable<ZipArchiveEntry> Entries { get { return _destroyed ? new ZipArchiveEntry[0] : _zip.Entries.Where(e => e.Name != ""); } }

		public Object mainAsset { get { var e = Entries.FirstOrDefault(); return e == null ? null : Get(e); } }

		public Object Load(string name)
		{
			var e = Entries.FirstOrDefault(x => string.Equals(Strip(x.FullName), name, StringComparison.OrdinalIgnoreCase));
			return e == null ? null : Get(e);
		}

		static string Strip(string n) { var x = Path.GetExtension(n); return n.Substring(0, n.Length - x.Length); }

		Object Get(ZipArchiveEntry e)
		{
			Object o;
			if (_loaded.TryGetValue(e, out o) && o) return o;
			return _loaded[e] = AssetFile.Read(Path.GetFileName(Strip(e.Name)), Path.GetExtension(e.Name), () =>
			{
				using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); }
			}, typeof(Object));
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var o in _loaded.Values) DestroyImmediate(o);
			_loaded.Clear();
			_zip.Dispose();
			_destroyed = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle _bundle;
		internal AssetBundleCreateRequest() { }
		public AssetBundle assetBundle { get { return _bundle; } }
	}
}
