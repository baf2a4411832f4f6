/*
 * Converts NmrMetaFlags to and from a ulong bit mask, through static methods only.
 */
namespace Galvoza.SDKs.NMRecordSDK {
	using System;
	using Galvoza.Shared;

	public sealed class NMRClientLib {
		public static NmrMetaFlags ConvertMFlags(ulong flags) {
			// Enum.ToObject keeps bits that match no named member, so any ulong converts.
			return (NmrMetaFlags)Enum.ToObject(typeof(NmrMetaFlags), flags);
		}

		public static ulong ConvertMFlags(NmrMetaFlags flags) {
			return (ulong)flags;
		}

		private NMRClientLib() {	/* Static-only class */
			// Throws so that no instance can be created.
			throw new InvalidOperationException("Cannot instantiate this class");
		}
	}
}
