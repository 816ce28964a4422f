/*
 * Asset holding one text table per language; each entry pairs a language with id-to-text data and
 * the font names GameConfig loads.
 */
using UnityEngine;



public class LanguageConfigs : ScriptableObject
{
    public LanguageConfig[] tpls;
}

[System.Serializable]
public class LanguageConfig
{
    public Language language;
    public LanguageData[] datas;
    public string[] fonts;
}

[System.Serializable]
public class LanguageData
{
    public LanguageId id;
    public string value;
}
