/*
 * Holds a brand code and the NTSC and PAL video format flags.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class CMS 
{
	/*
	 * Brands
	 */
	public const UInt16    BRD_OEM_PRIVAZA		= 0x02;

	/*
	 * Video Format
	 */
	public const UInt16	VRF_NTSC	= 0x0100;
	public const UInt16	VRF_PAL  	= 0x0200;
}
}
