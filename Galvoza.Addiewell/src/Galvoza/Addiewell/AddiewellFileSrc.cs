/*
 * Plays JPEG-framed video read from one file or a set of files as a media source. StartStreaming
 * opens a FileConn or MultiFileConn according to the read mode and routes each received buffer to
 * OnFileData. OnFileData scans for FF D8 start and FF D9 end markers and collects each frame in a
 * MemoryStream, even when a frame spans several buffers. Each complete image goes to SendImage,
 * which timestamps it, walks its marker segments to flag keyframes, and passes it to the sinks.
 * Frames are paced by sleeping 1000/fps milliseconds, and the source disposes itself once the
 * connection reports that receiving is complete.
 */
using System;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using System.IO;

namespace Galvoza.Addiewell
{
    sealed class AddiewellFileSrc : BaseMedSrc
    {
        /// <summary>
        /// SINGLE and SINGLE_REPEAT open a FileConn; MULTI and MULTI_REPEAT open a MultiFileConn.
        /// The REPEAT variants pass true as the connection's last argument.
        /// </summary>
        internal enum ReadMode
        {
            SINGLE,
            SINGLE_REPEAT,
            MULTI,
            MULTI_REPEAT
        }

        /// <summary>
        /// The scanner state persists between OnFileData calls, so a frame whose end marker arrives
        /// in a later buffer continues in FIND_END.
        /// </summary>
        private enum State
		{
			FIND_START,
			FIND_END
		}

        private string m_filePath;
        private string m_fileFilter;
        private ReadMode m_fileMode;
        private double m_fps;
        private string m_username;
        private string m_password;
        private BaseConn m_conn;

        // Recieved Data
        private MemoryStream m_image;
        /// <summary>
        /// Holds the timestamp for the next frame. It is seeded from the first buffer's timestamp
        /// and afterwards advanced only by the pacing delay, never by later buffer timestamps.
        /// </summary>
        private DateTime m_lastFrameTime;

		private State m_state = State.FIND_START;
        
        internal AddiewellFileSrc(string strName, ReadMode fileMode, double fps, string username, string password, string filePath, string fileFilter) : base(strName, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_ADDIEWELL))
        {
            m_filePath = filePath;
            m_fileFilter = fileFilter;
            m_fileMode = fileMode;
            m_fps = fps;
            m_username = username;
            m_password = password;
        }

        #region Overrides

        /// <summary>
        /// True only while a connection exists and reports receiving; it is read under SyncRoot
        /// because Dispose clears m_conn under the same lock.
        /// </summary>
        protected override bool IsStarted
        {
            get
            {
                bool fStarted;

                lock (SyncRoot)
                {
                    fStarted = m_conn != null && m_conn.IsReceiving;
                }

                return fStarted;
            }
        }

        protected override void StartStreaming()
        {
            try
            {
                try
                {

                    switch(m_fileMode)
                    {
                        case ReadMode.SINGLE:
                            m_conn = new FileConn(m_filePath, false);
                            break;
                        case ReadMode.SINGLE_REPEAT:
                            m_conn = new FileConn(m_filePath, true);
                            break;
                        case ReadMode.MULTI:
                            m_conn = new MultiFileConn(m_filePath, m_fileFilter, false);
                            break;
                        case ReadMode.MULTI_REPEAT:
                            m_conn = new MultiFileConn(m_filePath, m_fileFilter, true);
                            break;
                    }

                    // The image stream must exist before StartReceive, since OnFileData writes
                    // into it as soon as data arrives.
                    CreateImageStream();

                    m_conn.StartReceive(new RxDataHandler(OnFileData));

                    m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
                    m_conn.ReceiveComplete += new EventHandler(OnReceiveComplete);
                }
                catch(System.Exception e)
                {
                    // On failure the source disposes itself, closing any connection it opened, and
                    // rethrows; the finally block runs base.StartStreaming in both cases.
                    this.Dispose();
                    throw e;
                }
            }
            finally
            {
                base.StartStreaming();
            }
        }

        protected override bool LiveSource
        {
            get { return true; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Under SyncRoot, closes the connection and the image stream once, ignores errors from
        /// either, and clears both fields; base.Dispose runs even if this fails.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
				try
				{
					if (!IsDisposed)
					{
						if (fDisposing)
						{

							if (m_conn != null)
							{
								try
								{
									m_conn.Close();
								}
								catch { }
								finally
								{
									m_conn = null;
								}
							}

                            if (m_image != null)
                            {
                                try
                                {
                                    m_image.Close();
                                    m_image.Dispose();
                                }
                                catch { }
                                finally
                                {
                                    m_image = null;
                                }
                            }
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
        }

        #endregion 

        #region Jpeg Processing
        /// <summary>
        /// Returns the index of the first FF D8 pair at or after offset, or -1 if there is none.
        /// Both bytes must lie before count, so a pair split across two buffers is not found.
        /// </summary>
        private int FindStart(byte[] buffer, int offset, int count)
		{
			try
			{
				for (int x = offset; x < count - 1; x++)
				{
					if (buffer[x] == 0xff && buffer[x + 1] == 0xd8)
					{
						return x;
					}
				}
			}
			catch (Exception)
			{
			}

			return -1;
		}

		/// <summary>
		/// Returns the index just past the first FF D9 pair, so it can serve as an exclusive end.
		/// For example, a pair at 10 gives 12.
		/// </summary>
		private int FindEnd(byte[] buffer, int offset, int count)
		{
			try
			{
				for (int x = offset; x < count - 1; x++)
				{
					if (buffer[x] == 0xff && buffer[x + 1] == 0xd9)
					{
						return x + 2;
					}
				}
			}
			catch (Exception)
			{
			}

			return -1;
		}

        /// <summary>
        /// Can emit several frames from one buffer, because offset jumps to each frame's end before
        /// the loop continues.
        /// </summary>
        private void OnFileData(byte[] buffer, int count, DateTime utcTimestamp)
        {
            try
            {
                int offset = 0;

                if (DateTimeUtil.IsMinDateTime(m_lastFrameTime))
                {
                    m_lastFrameTime = utcTimestamp;
                }

                int jpegStart = -1;

                while (offset < count)
                {
                    switch(m_state)
                    {
                        case State.FIND_START:
                            // Without a start marker, the rest of the buffer is skipped, since
                            // those bytes belong to no frame.
                            jpegStart = FindStart(buffer, offset, count);
                            if (jpegStart >= 0)
                            {
                                m_state = State.FIND_END;
                                offset = jpegStart;
                            }
                            else
                            {
                                offset = count;
                            }
                            break;

                        case State.FIND_END:
                            // If jpegStart is set, the frame began in this buffer; if it is -1,
                            // the frame began in an earlier buffer and continues from byte 0.
                            int packetEnd = FindEnd(buffer, offset, count);
                            if (packetEnd >= 0)
                            {
                                try
                                {
                                    if (jpegStart >= 0)
                                    {
                                        // For example, a start at 4 and an end at 12 write 8
                                        // bytes.
                                        m_image.Write(buffer, jpegStart, packetEnd - jpegStart);
                                    }
                                    else
                                    {
                                        m_image.Write(buffer, 0, packetEnd);
                                    }
                                }
                                catch (Exception)
                                {

                                }
                                // GetBuffer can return an array longer than the data, so Length
                                // bounds the bytes sent.
                                SendImage(m_image.GetBuffer(), 0, (int)m_image.Length, m_lastFrameTime);
                                if (m_fps > 0)
                                {
                                    // At 25 fps this sleeps 40 ms; at 30 fps it sleeps 33 ms after
                                    // integer division, and the timestamp advances by the same
                                    // rounded amount. A framerate of zero or less skips both
                                    // steps. The sleep blocks this callback.
                                    int sleep = (int)(1000 / m_fps);
                                    
                                    System.Threading.Thread.Sleep(sleep);
                                    m_lastFrameTime = m_lastFrameTime.AddMilliseconds(sleep);
                                }

                                // A fresh stream per frame stops the next frame's bytes from being
                                // appended to the one just sent.
                                CreateImageStream();

                                offset = packetEnd;
                                jpegStart = -1;
                                packetEnd = -1;
                                m_state = State.FIND_START;
                            }
                            else
                            {
                                // With no end marker, the whole remainder is appended and the
                                // state stays FIND_END, so the next buffer continues the frame.
                                try
                                {
                                    if (jpegStart >= 0)
                                    {
                                        m_image.Write(buffer, jpegStart, count - jpegStart);
                                    }
                                    else
                                    {
                                        m_image.Write(buffer, 0, count);
                                    }
                                }
                                catch (Exception)
                                {
                                    
                                }

                                offset = count;
                            }
                            break;

                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Mxpeg Processing
        /// <summary>
        /// Starts at index 2, just past the FF D8 marker that begins the image stream. Each segment
        /// stores a big-endian length at index+2 that counts itself but not its marker, so a length
        /// of 16 at index 2 moves index to 20. The identifier at index+4 decides the keyframe flag,
        /// and the first unrecognised identifier ends the walk. Any out-of-range read is caught and
        /// returns false.
        /// </summary>
        bool ProcessMxPEGPacket(MediaPacket mp)
        {
			int index = 2;

			// Verify this is really a JPEG
			string subtype = System.Text.Encoding.ASCII.GetString(mp.MediaData, index + 4, 4);
            // An image whose first segment lacks the JFIF identifier is not sent.
            if (subtype != "JFIF") return false;

			while (true)
			{
                try
                {
                    index += 2 + GetLength(mp.MediaData, index + 2);
                    subtype = System.Text.Encoding.ASCII.GetString(mp.MediaData, index + 4, 7);
                    if (subtype.StartsWith("#:M1IMG"))
                    {
                        // this is the image block!
                        mp.Type |= PacketType.PKT_KEYFRAME;
                    }
                    else if (subtype.StartsWith("MXF"))
                    {
                        // ignore placeholder block
                    }
                    else if (subtype.StartsWith("MXM"))
                    {
                        // motion detect information:
                        // this block tells us whether full frames or delta background
                        // frames were embedded.

                        if (index + 12 > mp.MediaData.Length) return false;

                        // The MCU sizes are read without a byte swap. The mask holds one bit per
                        // MCU, so 40 by 30 MCUs give 1200 bits, or 150 bytes, starting at
                        // index+16.
                        int mcuWidth = GetLength(mp.MediaData, index + 8, false);        // macroblocks aka mcus
                        int mcuHeight = GetLength(mp.MediaData, index + 10, false);

                        // make sure we've got the whole critter
                        int maskLength = (mcuWidth * mcuHeight) >> 3;
                        // The ">=" test requires at least one byte after the mask.
                        if (index + 16 + maskLength >= mp.MediaData.Length) return false;

                        // if mask is all ones, it's a full i-frame
                        if (IsFullMCUs(mp, index + 16, maskLength))
                        {
                            mp.Type |= PacketType.PKT_KEYFRAME;
                        }
                    }
                    else
                    {
                        // assume this is the beginning of data; exit loop
                        break;
                    }
                }
                catch
                {
                    return false;
                }
            }

			// decided to send packet after all.
			return true;
		}

		int GetLength(byte[] abData, int nStartIndex)
		{
			return GetLength(abData, nStartIndex, true);
		}

		/// <summary>
		/// With the swap, bytes 01 02 give 0x0102 (258); without it, BitConverter uses machine byte
		/// order, which gives 0x0201 on a little-endian machine.
		/// </summary>
		UInt16 GetLength(byte[] abData, int nStartIndex, bool fSwapEndian)
		{
			UInt16 ushtReturn = 0;

			if (fSwapEndian)
			{
				byte[] abTemp = new byte[2];

				// copy data
				Array.Copy(abData, nStartIndex, abTemp, 0, 2);

				// swap bytes
				Array.Reverse(abTemp);

				// convert to short
				ushtReturn = BitConverter.ToUInt16(abTemp, 0);
			}
			else
			{
				//Do not reverse bytes
				ushtReturn = BitConverter.ToUInt16(abData, nStartIndex);
			}

			return ushtReturn;
		}
        
        /// <summary>
        /// Compares mask bytes in chunks of 8, 4, 2 and 1 up to, but not including, the last byte,
        /// and stops at the first chunk that is not all ones. For a 13-byte mask it checks 8 bytes,
        /// then 4, then stops. The last byte is never compared, and lengths 0 and 1 return true
        /// without reading.
        /// </summary>
        unsafe bool IsFullMCUs(MediaPacket mp, int nBitMaskOffset, int nBitMaskLength)
		{
			if (nBitMaskOffset < 0 || nBitMaskLength < 0 ||
				nBitMaskOffset >= mp.MediaData.Length ||
				nBitMaskLength > mp.MediaData.Length - nBitMaskOffset)
				return false;

			fixed (byte* pData = &mp.MediaData[nBitMaskOffset])
			{
				byte* pBitMask = pData;
				byte* pEnd = pData + (nBitMaskLength - 1);

				// run through in beats of 8
				int len;
				while (pBitMask < pEnd)		// must leave at least one byte for tail
				{
					len = (int)(pEnd - pBitMask);
					if (len >= 8)
					{
						if (*((long*)pBitMask) != -1)
							break;
						pBitMask += 8;
					}
					else if (len >= 4)
					{
						if (*((int*)pBitMask) != -1)
							break;
						pBitMask += 4;
					}
					else if (len >= 2)
					{
						if (*((short*)pBitMask) != -1)
							break;
						pBitMask += 2;
					}
					else
					{
						if (*pBitMask != 0xFF)
							break;
						pBitMask++;
					}
				}
				return (pBitMask >= pEnd);
			}
		}
		#endregion

        /// <summary>
        /// Rescales UTC ticks to 90000 units per second, so one second of ticks, 10,000,000,
        /// becomes 90000. Errors from building or sending the packet are swallowed.
        /// </summary>
        private void SendImage(byte[] buffer, int offset, int count, DateTime utcTimestamp)
        {
            try
            {
                ulong tsMPEGTimestamp = MediaTime.ConvertTime((ulong)utcTimestamp.Ticks, (uint)TimeSpan.TicksPerSecond, 90000);
                SrcProfInfo soInfo = new SrcProfInfo(Description, tsMPEGTimestamp, 0);
                MediaPacket mp = new MediaPacket(soInfo, buffer, (uint)offset, (uint)count);
                mp.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.MEDIA_datATTR;
                if (ProcessMxPEGPacket(mp))
                {
                    //send media packet to sink
                    SendMediaToSinks(mp);
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// The finally block creates a new stream even if closing the old one throws.
        /// </summary>
        private void CreateImageStream()
        {
            try
            {
                if (m_image != null)
                {
                    m_image.Close();
                    m_image.Dispose();
                }
            }
            catch
            {

            }
            finally
            {
                m_image = new MemoryStream();
            }
        }

        private void OnConnectionLost(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Disposes the whole source once the connection reports that receiving is complete.
        /// </summary>
        private void OnReceiveComplete(object sender, EventArgs e)
        {
            Dispose();
        }
    }
}
