using UnityEngine;

[SLua.UserData]
/// <summary>
/// 语言
/// </summary>
public enum Language
{
    /// <summary>
    /// No member is 0, so default(Language) matches no named language.
    /// </summary>
    ZH_CN = 0x1,		/// <summary>
			/// 简体汉语
			/// </summary>

    KR = 0x2 		/// <summary>
					/// 韩语
					/// </summary>
}
