/*
 * Plays JPEG frames read from one file or from the files of a directory as a live video source.
 * StartStreaming picks FileConn or MultiFileConn from the ReadMode and hooks the data and
 * connection-lost handlers; OnFileData gathers incoming chunks into a MemoryStream and, when a
 * chunk starts a new frame, sends the buffered one to the sinks as a keyframe and sleeps to keep
 * the frame rate. Dispose closes the connection and the buffer under SyncRoot.
 */
using System;
using System.IO;
using System.Threading;

using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media.Http;

namespace Galvoza.Valvitro
{
	internal sealed class ValvitroFileSrc : BaseMedSrc
	{
		// must match with external caller ValvitroAccess.cs
		internal enum ReadMode
		{
			SINGLE,
			SINGLE_REPEAT,
			MULTI,
			MULTI_REPEAT
		}

		private string m_filePath;
		private string m_fileFilter;
		private ReadMode m_fileMode;
		private double m_fps;
		private string m_username;
		private string m_password;

		private BaseConn m_conn;
		/// <summary>
		/// Holds the bytes of the frame being assembled; it is null until the first chunk that
		/// starts a frame arrives.
		/// </summary>
		private MemoryStream m_image;

		/// <summary>
		/// Taken from the first sent frame's timestamp, then advanced by one frame interval after
		/// each sent frame.
		/// </summary>
		private DateTime m_lastFrameTime = DateTime.MinValue;



		internal ValvitroFileSrc(string	strName,
									ReadMode fileMode,
									double		fps,
									string		username,
									string		password,
									string		filePath,
									string		fileFilter)
			: base(strName, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_VALVITRO, ProfileType.PFL_NONE))
		{
			m_filePath = filePath;
			m_fileFilter = fileFilter;
			m_fileMode = fileMode;
			// Zero is accepted and means frames are sent without any sleep between them.
			if (fps < 0)
			{
				throw new ArgumentException("Framerate must be more thn zero!");
			}
			m_fps = fps;
			m_username = username;
			m_password = password;
		}

		protected override bool IsStarted
		{
			get
			{
				lock(base.SyncRoot)
				{
					return (m_conn != null && m_conn.IsReceiving);
				}
			}
		}

		protected override void StartStreaming()
		{
			try
			{
				switch (m_fileMode)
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
				m_conn.StartReceive(new RxDataHandler(OnFileData));
                m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
			}
			catch (Exception e)
			{
				// On failure the source is disposed and the exception rethrown, while the finally
				// still calls base.StartStreaming.
				base.Dispose();
				throw e;
			}
			finally
			{
				base.StartStreaming();
			}
		}

		protected override bool LiveSource
		{
			get
			{
				return true;
			}
		}

		protected override void Dispose(bool fDisposing)
		{
			lock(base.SyncRoot)
			{
				try
				{
					// Owned resources are released only on the first explicit dispose;
					// base.Dispose is called in the finally either way.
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
								catch
								{
								}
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
								catch
								{
								}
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

		private void OnFileData(byte[] buffer, int count, DateTime utcTimestamp)
		{
			// start of JPEG frame
			if (buffer[0] == 0xFF && buffer[1] == 0xD8)
			{
				if (m_image != null)
				{
					if (DateTimeUtil.IsMinDateTime(m_lastFrameTime))
					{
						m_lastFrameTime = utcTimestamp;
					}
					SendImage(utcTimestamp);
					if (m_fps > 0)
					{
						// Example: 25 fps gives 1000 / 25 = 40 ms and 3 fps gives 333 ms; the
						// sleep runs on the thread that delivered the data.
						int interval = (int)(1000 / m_fps);
						Thread.Sleep(interval);
						m_lastFrameTime = m_lastFrameTime.AddMilliseconds(interval);
					}
				}

				CreateImageStream();

				m_image.Write(buffer, 0, count);
			}
			else
			{
				// A continuation chunk is appended to the current frame; the first chunk received
				// must start with the marker, because m_image is still null before then.
				m_image.Write(buffer, 0, count);
			}
		}

		private void SendImage(DateTime utcTimestamp)
		{
			// Ticks count 100 ns units (10,000,000 per second) and are rescaled to a 90 kHz clock,
			// so one second of ticks becomes 90,000.
			ulong outputTime = MediaTime.ConvertTime((ulong)utcTimestamp.Ticks, 10000000u, 90000u);
			SrcProfInfo proInfo = new SrcProfInfo(base.Description, outputTime, 0);
			// GetBuffer returns the whole internal array, which can be longer than the data, so
			// the length is passed separately.
			MediaPacket pktMedia = new MediaPacket(proInfo, m_image.GetBuffer(), 0, (uint)m_image.Length);
			pktMedia.Type = PacketType.PKT_KEYFRAME;

			base.SendMediaToSinks(pktMedia);
		}

		private void CreateImageStream()
		{
			// failover to old image and just overwrite it
			try
			{
				if (m_image != null)
				{
					m_image.Close();
					m_image.Dispose();
				}
			}
			catch
			{}
			finally
			{
				// The finally gives a fresh stream even if closing the old one throws.
				m_image = new MemoryStream();
			}
		}

        private void OnConnectionLost(object sender, EventArgs e)
        {
            // Fire another (corrupted) frame, to clean up the rest of the pipeline.
            if(m_image != null)
            {
                // Sends whatever frame is still buffered, stamped with the current time.
                SendImage(DateTime.UtcNow);
            }
        }
	}
}
