using System.Threading;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Meta media source for data
	/// </summary>
	internal class DataSource : BaseMedSrc
	{
		/// <summary>
		/// Shared by every instance. Interlocked keeps the ids unique even when several instances
		/// are built on different threads.
		/// </summary>
		private static int	m_nDataSourceID;	// Counter used to provide unique source ids

		/// <summary>
		/// Constructs a local data source
		/// </summary>
		internal DataSource() : base("localDataSource/" + Interlocked.Increment(ref m_nDataSourceID) , new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_DATA_SERIAL, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE))
		{
			//initialise parameters
			RxTimeout = Timeout.Infinite; // Set default receive timout to infinite, data is not time variant
	        InitTimeout = Timeout.Infinite;	// Initialise must always happen
			CleanUp = false; //cleanup happens after receive starts
			//config and register control interfaces
			SetControlInterface(new BaseLiveSrcCtrl(null));
		}// constructor

		/// <summary>
		/// Adds data to the source, send it to all sinks
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="off"></param>
		/// <param name="count"></param>
		public void SendData(byte[] buffer, int off, int count)
		{
			//package into media packet
			SrcProfInfo mpInfo = new SrcProfInfo(Description, Get90KHzTimestamp(), 0);
            // The caller's data is copied, so the caller can reuse its buffer once this returns.
            byte[] data = new byte[count];
            System.Buffer.BlockCopy(buffer, off, data, 0, count);
			MediaPacket mp = new MediaPacket(mpInfo, data, 0);
    
			// Send it to interested recipients
            SendMediaToSinks(mp);
        } // method SendData
    }
}
