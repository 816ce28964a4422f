// Stand-in for SLua's UserDataAttribute: the game only tags two enums with it.
using System;

namespace SLua
{
	public sealed class UserDataAttribute : Attribute
	{
	}
}
