using UnityEngine;

[SLua.UserData]
/// <summary>
/// 运营平台id枚举
/// </summary>
public enum PlatformDataEnum
{
	/// <summary>
	/// Test is 0, so an unset PlatformDataEnum reads as Test.
	/// </summary>
	Test = 0,		/// <summary>
			/// 测试
			/// </summary>		

	AndroidTORBEVIK = 1,  /// <summary>
				/// 安卓KLJ --//android（网页版）
				/// </summary>

	IosTORBEVIK = 2,  		/// <summary>
				/// ios TORBEVIK----//IOS（网页版）
				/// </summary>

	None = 0,
	PC = 1,
	AndroidKLJ = 16,
	IosKLJ = 18,
}
