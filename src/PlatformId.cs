using UnityEngine;


[SLua.UserData]
/// <summary>
/// 平台
/// </summary>
public enum PlatformId
{
	/// <summary>
	/// ak is 0, so an unset PlatformId equals ak; values run 0 to 4.
	/// </summary>
	ak = 0,			/// <summary>
			/// Mac本地账号
			/// </summary>

	/// <summary>
	/// 谷歌登录方式
	/// </summary>
	af = 1,			/// <summary>
			/// AF安卓SDK
			/// </summary>

	/// <summary>
	/// 苹果登录方式
	/// </summary>
	afIOS = 2,		/// <summary>
			/// AFiOS用户
			/// </summary>

	/// <summary>
	/// google账户登录方式
	/// </summary>
	kgoogle = 3, 	/// <summary>
					/// KGOOGLE安卓谷歌登录用户
					/// </summary>

	SF = 4 			/// <summary>
				/// SF登录
				/// </summary>
}
