/*
 * Immutable event data pairing a source size with the size it was scaled to; both are set once in
 * the constructor and exposed read-only.
 */
using System;
using System.Security;
using System.Drawing;

using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal sealed class ResChangeArgs : EventArgs
	{
		Size m_sourceSize;
		Size m_scaledSize;

		internal ResChangeArgs(Size sourceSize, Size scaledSize)
		{
			m_sourceSize = sourceSize;
			m_scaledSize = scaledSize;
		}

		public Size SourceSize
		{
			get { return m_sourceSize; }
		}

		public Size ScaledSize
		{
			get { return m_scaledSize; }
		}
	}
}
