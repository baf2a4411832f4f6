/*
 * Holds separate bit flags for IP, port and password, which can be combined.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class NET_INFO
{
	public const UInt32    IP	= 0x00000001;
	public const UInt32    PORT	= 0x00000002;
	public const UInt32    PWD 	= 0x00000004;
}
}
