using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using K4os.Compression.LZ4;
using SharpCompress.Common;
using SharpCompress.Writers.Zip;

/// <summary>
/// Update data as VersionMgr, PatchAssetLoader and DataDownLoader read it. A file of the md5 list is
/// "FileName;SourceMD5;AssetMD5;AssetSize": FileName "dir/name.unity3d", SourceMD5 and AssetSize of the bundle,
/// AssetMD5 of its LZ4 .pack, which the server holds as "And/dir/AssetMD5.unity3d".
/// </summary>
public static class UpdateData
{
	public const string FirstInstallZip = "And_1.0.29(1).zip";

	/// <summary>A bundle (the stand-in's zip) holding one file, stored uncompressed as bundles are before LZ4.</summary>
	public static byte[] Bundle(string entry, byte[] content)
	{
		MemoryStream m = new MemoryStream();
		using (ZipWriter zip = new ZipWriter(m, new ZipWriterOptions(CompressionType.None)))
		{
			zip.Write(entry, new MemoryStream(content), new System.DateTime(2020, 1, 1));
		}
		return m.ToArray();
	}

	public static byte[] Lua(string name, string source)
	{
		return Bundle(name + ".lua", Encoding.UTF8.GetBytes(source));
	}

	public static byte[] Pack(byte[] bundle)
	{
		return LZ4Pickler.Pickle(bundle);
	}

	public static string Md5List(IDictionary<string, byte[]> bundles)
	{
		return string.Concat(bundles.Select(kv => string.Format("{0};{1};{2};{3}\n", kv.Key, Md5(kv.Value), Md5(Pack(kv.Value)), kv.Value.Length)));
	}

	/// <summary>The server's "And/" folder of a version: state.txt (empty: no maintenance), version.txt, md5md5.txt, the list, the packs.</summary>
	public static void Server(string root, string version, IDictionary<string, byte[]> bundles)
	{
		string list = Md5List(bundles);
		string listMd5 = Util.md5(list);
		TestEnv.Write(root, "And/state.txt", new byte[0]);
		TestEnv.Write(root, "And/version.txt", Encoding.UTF8.GetBytes(version));
		TestEnv.Write(root, "And/md5md5.txt", Encoding.UTF8.GetBytes(listMd5));
		TestEnv.Write(root, "And/" + listMd5 + ".txt", Encoding.UTF8.GetBytes(list));
		foreach (KeyValuePair<string, byte[]> kv in bundles)
		{
			byte[] pack = Pack(kv.Value);
			TestEnv.Write(root, "And/" + kv.Key.Substring(0, kv.Key.LastIndexOf('/') + 1) + Md5(pack) + ".unity3d", pack);
		}
	}

	/// <summary>The first-install zip at the server's root: version.txt, md5.txt, md5md5.txt, preload.txt and each bundle's .pack.</summary>
	public static void FirstInstall(string root, string version, string preload, IDictionary<string, byte[]> bundles)
	{
		string list = Md5List(bundles);
		Directory.CreateDirectory(root);
		using (ZipArchive zip = ZipFile.Open(Path.Combine(root, FirstInstallZip), ZipArchiveMode.Create))
		{
			Entry(zip, "version.txt", Encoding.UTF8.GetBytes(version));
			Entry(zip, "md5.txt", Encoding.UTF8.GetBytes(list));
			Entry(zip, "md5md5.txt", Encoding.UTF8.GetBytes(Util.md5(list)));
			Entry(zip, "preload.txt", Encoding.UTF8.GetBytes(preload));
			foreach (KeyValuePair<string, byte[]> kv in bundles)
			{
				Entry(zip, kv.Key + ".pack", Pack(kv.Value));
			}
		}
	}

	/// <summary>A player's cache (persistentDataPath/And/) after an install of version: bundles, md5.txt, version.txt, preload.txt.</summary>
	public static void Cache(string persistent, string version, string preload, IDictionary<string, byte[]> bundles)
	{
		TestEnv.Write(persistent, "And/version.txt", Encoding.UTF8.GetBytes(version));
		TestEnv.Write(persistent, "And/md5.txt", Encoding.UTF8.GetBytes(Md5List(bundles)));
		TestEnv.Write(persistent, "And/preload.txt", Encoding.UTF8.GetBytes(preload));
		foreach (KeyValuePair<string, byte[]> kv in bundles)
		{
			TestEnv.Write(persistent, "And/" + kv.Key, kv.Value);
		}
	}

	public static string Md5(byte[] data)
	{
		string file = Path.GetTempFileName();
		File.WriteAllBytes(file, data);
		string md5 = Util.md5file(file);
		File.Delete(file);
		return md5;
	}

	private static void Entry(ZipArchive zip, string name, byte[] data)
	{
		using (Stream s = zip.CreateEntry(name).Open())
		{
			s.Write(data, 0, data.Length);
		}
	}
}
