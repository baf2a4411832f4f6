/*
 * Converts 16-bit linear PCM samples to 8-bit mu-law bytes, one byte per sample, by scaling,
 * clipping and biasing each sample, finding its segment in a table of upper bounds, and packing
 * sign, segment and four mantissa bits.
 */
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.Sockets;
using Galvoza.Core.Media;
using Galvoza.NetMedEx;
using Galvoza.SDKs.NMClientSDK;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK {
	#region Classes

	internal class MuLawEncoder {
	    private static readonly int[] anSegEnd = {0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF};

	    private static readonly int BIAS = 0x84;
	    private static readonly int CLIP = 8159;

	    private MuLawEncoder() {}

	    public static byte[] Encode(short[] abSpeech) {
	    	byte[] encoded = new byte[abSpeech.Length];
			for(int i=0;i<abSpeech.Length;i++) {
				encoded[i] = (byte)Linear2uLaw(abSpeech[i]);
			}
			return encoded;
	    }

	    private static int Search(int val, int[] table) {
	    	for(int i=0;i<table.Length;i++) {
	    		if(val <= table[i]) {
	    			return i;
	    		}
	    	}
	    	return table.Length;
	    }

	    private static int Linear2uLaw(int nPcmVal) {
	    	// Drops to 14 bits; the mask later inverts the low seven bits for negatives and all
	    	// eight for positives, so only positive samples set bit 7.
	    	nPcmVal >>= 2;
	    	int nMask;
	    	if(nPcmVal < 0) {
	    		nPcmVal = -nPcmVal;
	    		nMask = 0x7F;
	    	}
	    	else {
	    		nMask = 0xFF;
	    	}
	    	if(nPcmVal > CLIP) {
	    		nPcmVal = CLIP;
	    	}
	    	nPcmVal += (BIAS >> 2);
	    	int nSeg = Search(nPcmVal, anSegEnd);
	    	// Clipped input plus the bias is 8159 + 33 = 8192, past the last bound 0x1FFF, so it
	    	// lands here.
	    	if(nSeg >= 8) {
	    		return (0x7F ^ nMask);
	    	}
	    	else {
	    		// Example: sample 0 becomes 33 after the bias, segment 0, mantissa (33>>1)&0xF =
	    		// 0, output 0 ^ 0xFF = 0xFF.
	    		int nUval = (nSeg << 4) | ((nPcmVal>>(nSeg+1)) & 0xF);
	    		return (nUval ^ nMask);
	    	}
	    }
	}
	
	#endregion
}
