/*
 * Loads user settings once, at first GetInstance, from a file stored as "key:value" pairs joined
 * by commas, and keeps them in configDic. GetValue and SetConfig work only in memory. Save
 * rewrites the whole file from the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.IO;

/// <summary>
/// 用于设置用户相关的客户端配置
/// </summary>
public class UserConfig
{
	/// <summary>
	/// 客户端设置持久化文件路径
	/// </summary>
	private string dbPath = "/User/user_config.bytes";

	/// <summary>
	/// 客户端设置项
	/// </summary>
	public Dictionary<string, string> configDic = new Dictionary<string, string>();


	private UserConfig()
	{
		// OpenOrCreate makes a missing file read as empty content instead of failing.
		var stream = IOStream.OpenStream (dbPath, System.IO.FileMode.OpenOrCreate);
		string content = stream.ReadString ();
		stream.Close ();
		stream.Dispose ();
		if (!string.IsNullOrEmpty (content)) {
			string[] linesFromText = content.Split(',');
			for (int i = 0; i < linesFromText.Length; i++) {
				string[] dataFromText = linesFromText[i].Split(':');
				// Pairs without exactly one colon are skipped; for a repeated key the first one
				// read is kept.
				if(dataFromText.Length == 2 && !configDic.ContainsKey(dataFromText[0])){
					configDic.Add(dataFromText[0], dataFromText[1]);
				}
			}
		}
	}

	/// <summary>
	/// 私有静态变量
	/// </summary>
	private static UserConfig instance = null;

	/// <summary>
	/// 获得唯一实例
	/// </summary>
	/// <returns></returns>
	public static UserConfig GetInstance()
	{
		// Created lazily on first call; later calls share the same dictionary.
		if(instance == null)
			instance = new UserConfig ();

		return instance;
	}

	/// <summary>
	/// 将UserConfig对象中的配置保存到文件
	/// </summary>
	public void Save()
	{
		string strToSave = string.Empty;
		bool firstLine = true;
		foreach (var record in configDic) {
			// Builds, for example, "vol:5,lang:en". Keys or values containing ',' or ':' will not
			// read back as written.
			strToSave += (firstLine?string.Empty:",") + record.Key + ":" + record.Value;
			firstLine = false;
		}
		var stream = IOStream.OpenStream (dbPath, System.IO.FileMode.OpenOrCreate);
		stream.WriteString (strToSave, true);
		stream.Flush ();
		stream.Close ();
		stream.Dispose ();
	}

	/// <summary>
	/// 获得指定键的值
	/// </summary>
	/// <param name="key">指定的键值.</param>
	/// <returns>The value.</returns>
	public string GetValue(string key)
	{
		// A missing key gives an empty string, the same as a stored empty value.
		string value = string.Empty;
		if(configDic.ContainsKey(key)){
			value = configDic[key];
		}
		return value;
	}

	/// <summary>
	/// 设置指定键值的配置
	/// </summary>
	/// <param name="key">指定键值</param>
	/// <param name="value">新的值</param>
	public void SetConfig(string key, string value)
	{
		if(!configDic.ContainsKey(key)){
			configDic.Add(key,value);
		}else{
			configDic[key] = value;
		}
	}
}
