/*
 * Packs four characters into a uint, first character in the lowest byte.
 */
namespace Galvoza.Core.Media
{
	public class MAKEFOURCC 
	{
		public static uint
			MakeFourCC(char c1, char c2, char c3, char c4)
		{
			return
				((byte)(c1) |
				((uint)(byte)(c2) << 8) |
				((uint)(byte)(c3) << 16) |
				((uint)(byte)(c4) << 24)) ;
		}
	}
}
