/*
 * Holds a native pointer together with an integer reference number.
 */
using System;

/*
	引用lua里的一个对象
*/
public class LuaRef
{
	public IntPtr L;
	public int reference;
	public LuaRef(IntPtr L, int reference)
	{
		this.L = L;
		this.reference = reference;
	}
}
