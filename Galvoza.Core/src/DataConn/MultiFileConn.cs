/*
 * Streams the contents of every file under a directory tree that matches a pattern into the base
 * connection's data queue, one file after another. ScanFiles builds a sorted list of paths.
 * SubStartReceive starts a chain in which BeginFileRx opens the next file and issues an
 * asynchronous read, and OnFileData queues each filled buffer and calls BeginFileRx again. A
 * zero-byte read closes the current file, so the next call opens the following one. After the last
 * file, the list is rescanned and restarted when repeating; otherwise an end marker is queued.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{
	public class MultiFileConn : BaseConn
	{
		private const int FILE_QUEUE_SIZE = 10;

		private SortedList<string, string>	m_fileNames;
		private string						m_initPath;
		private string						m_filePattern;
		private IComparer<string>			m_compare;

		private FileStream					m_file;
		private int							m_bufLen;
		private bool						m_repeat;
		private int							m_fileIndex;

		/// <summary>
		/// Uses the default string ordering (null comparer) and a 655360-byte read buffer.
		/// </summary>
		public MultiFileConn(
			string path,
			string filePattern,
			bool repeat
			) : this(path, filePattern, null, repeat, 655360)
		{
			m_fFlush = false;
		}


		public MultiFileConn(
			string path,
			string filePattern,
			IComparer<string> compare,
			bool repeat,
			int bufLen
			) : base(Path.GetDirectoryName(path), FILE_QUEUE_SIZE)
		{
			m_bufLen = bufLen;
			m_repeat = repeat;
			m_initPath = path;
			m_filePattern = filePattern;
			m_compare = compare;

			// The path must name an existing directory; it is searched recursively for files
			// matching the pattern.
			if(!Directory.Exists(path))
				throw new ArgumentException("MultiFileConn: Directory does not exist!");

			ScanFiles();

			m_fFlush = false;
		}


		private void ScanFiles()
		{
			// Keys and values are both the full path, so the comparer alone decides the order in
			// which files are played.
			m_fileNames = new SortedList<string, string>(m_compare);
			string[] fileNames = Directory.GetFiles(m_initPath, m_filePattern, SearchOption.AllDirectories);
			foreach(string fileName in fileNames)
			{
				m_fileNames.Add(fileName, fileName);
			}
		}


		private void BeginFileRx()
		{
			if(m_file == null)
			{
				// m_fileIndex counts the files already opened, so a count equal to it means every
				// listed file has been read.
				if(m_fileNames.Count <= m_fileIndex)
				{
					if(m_repeat)
					{
						m_fileIndex = 0;
						ScanFiles();
					}
					else
					{
						AddQueueEndMarker(false);
						return;
					}
				}

				m_file = new FileStream(m_fileNames.Values[m_fileIndex++], FileMode.Open, FileAccess.Read, FileShare.Read, m_bufLen, true);
			}

			// Each read gets its own buffer, carried as the async state, so OnFileData queues
			// exactly the buffer that read filled while the next read uses a new one.
			byte[] buffer = new byte[m_bufLen];
			
			try
			{

				m_file.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnFileData), buffer);
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to receive from file", ex);
				OnConnectionLost();
				throw;
			}
		}


		private void OnFileData(
			IAsyncResult ar
			)
		{
			// In this implementation, we *MUST* call EndRead
			// before returning from this custom call-back.

			int nBytes = 0;

			if(m_file==null)
			{
				OnConnectionLost();
				return;
			}

			try
			{
				nBytes = m_file.EndRead(ar);

				// Queue the data
				if(nBytes == 0)
				{
					// A zero-byte read means end of file; clearing m_file makes the following
					// BeginFileRx open the next file in the list.
					try
					{
						m_file.Close();
					}
					catch{
					}
					finally
					{
						m_file=null;
					}
				}
				else
				{
					QueueData((byte[]) ar.AsyncState, nBytes, m_file.Name);
				}
			}
			catch(Exception ex)
			{
				LOG.WARN("Failed to receive data", ex);
				LOG.WARN_EX("Connection {0} not restarting receive", this.ConnectionName);
				OnConnectionLost();
				return;
			}

			// Set up for more data
			try
			{
				// An exception that BeginFileRx rethrows after reporting the lost connection ends
				// up here, where it is only logged and no further read is started.
				BeginFileRx();
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to restart file read", ex);
			}
		}


		protected override void SubStartReceive()
		{
			BeginFileRx();
		}


		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(m_file!=null)
				{
					m_file.Close();
					m_file = null;
				}
			}

			base.Dispose(disposing);
		}


		public override int RxBufferLength
		{
			get { return m_bufLen; }
		}
	}
}
