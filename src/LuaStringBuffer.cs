/*
 * Holds a byte array, either copied from native memory for a given length or wrapping a given
 * array.
 */
using System;
using System.Runtime.InteropServices;

public class LuaStringBuffer
{
	public byte[] buffer;
	public LuaStringBuffer(IntPtr source, int len)
	{
		buffer = new byte[len];
		Marshal.Copy(source, buffer, 0, len);
	}
	
	public LuaStringBuffer(byte[] buf)
	{
		this.buffer = buf;
	}
}
