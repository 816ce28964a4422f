/*
 * Plain packet holder with an id, sequence, error code and byte payload.
 */
using System;

public class MsgPacket {	
	public UInt16 id = 0;
	public int seq = 0;
	public UInt16 errno = 0;
	public LuaStringBuffer data;
	public MsgPacket() { }
}
