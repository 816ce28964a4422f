/*
 * Describes one resource file as a semicolon-separated record and converts between records and
 * text. ParseLine and ParseToString convert single records. LoadFromText applies ParseLine to each
 * non-empty line. Save writes one record per line to a file. LoadAssetFileList reads the local
 * md5.txt through LoadFromText and gives an empty list if reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// 单个资源文件信息
/// </summary>
public class AssetFileInfo
{
    //源文件名（原始文件名）
    public string FileName { get; set; }
    //源文件MD5（该MD5值用于判断资源是否有更新）
    public string SourceMD5 { get; set; }
    //资源MD5（该MD5值用于校验下载资源的完整性）
    public string AssetMD5 { get; set; }
    //源文件大小
    public long AssetSize { get; set; }
    //资源文件名（Android平台的XSplits简体中文版拆分了.obb文件，故需要用该字段）
    public string MapFile { get; set; }

    //解析资源信息至字符串
    public string ParseToString()
    {
        // A missing MapFile, or one equal to FileName, is written as four fields. So
        // "a.bundle;s;d;1024" read back by ParseLine (MapFile set to FileName) is written out
        // unchanged.
        if (string.IsNullOrEmpty(MapFile) || FileName.Equals(MapFile))
        {
            return string.Format("{0};{1};{2};{3}", FileName, SourceMD5, AssetMD5, AssetSize);
        }
        else
        {
            return string.Format("{0};{1};{2};{3};{4}", FileName, SourceMD5, AssetMD5, AssetSize, MapFile);
        }
    }

    //从字符串解析资产信息
    public static AssetFileInfo ParseLine(string line)
    {
        // Null or empty input gives null rather than an empty record.
        if (string.IsNullOrEmpty(line)) { return null; };

        AssetFileInfo info = new AssetFileInfo();
        string[] strArray = line.Split(';');
        // With fewer than four fields, the new object is still returned, with null strings and
        // size 0.
        if (strArray.Length >= 4)
        {
            info.FileName = strArray[0];
            info.SourceMD5 = strArray[1];
            info.AssetMD5 = strArray[2];
            long size = 0;
            // A non-numeric size field rejects the whole line with null.
            if (long.TryParse(strArray[3], out size))
            {
                info.AssetSize = size;
            }
            else { return null; }

            // A fifth field is used only when exactly five fields exist; six or more fields fall
            // back to FileName.
            if (strArray.Length == 5 && !string.IsNullOrEmpty(strArray[4]))
            {
                info.MapFile = strArray[4];
            }
            else { info.MapFile = info.FileName; }
        }

        return info;
    }

    //从字符串文档解析列表
    public static List<AssetFileInfo> LoadFromText(string text)
    {
        if (string.IsNullOrEmpty(text)) { return new List<AssetFileInfo>(); };

        // Splitting on both CR and LF and dropping empties handles both "\r\n" and "\n" endings
        // and blank lines.
        string[] lines = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        List<AssetFileInfo> list = new List<AssetFileInfo>();
        foreach (string line in lines)
        {
            // ParseLine results are added as returned, so a rejected line becomes a null entry.
            list.Add(ParseLine(line));
        }
        return list;
    }

    //将列表存储至文件
    public static void Save(List<AssetFileInfo> assetList, string file)
    {
        StringBuilder builder = new StringBuilder();
        foreach (AssetFileInfo assetInfo in assetList)
        {
            builder.AppendLine(assetInfo.ParseToString());
        }

        File.WriteAllText(file, builder.ToString());
    }

    //读本地MD5打包记录
    public static List<AssetFileInfo> LoadAssetFileList()
    {
        try
        {
            // The path is built by appending "md5.txt" directly to localCacheURI, so that value
            // must already end with a separator.
            string path = string.Format("{0}md5.txt", AssetConst.localCacheURI);
            return LoadFromText(File.ReadAllText(path));
        }
        catch (Exception e)
        {
            Logger.LogWarning("LoadAssetFileList " + e.Message);
            return new List<AssetFileInfo>();
        }
    }


}
