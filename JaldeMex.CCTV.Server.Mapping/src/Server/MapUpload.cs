/*
 * Receives a mapset zip in numbered chunks, appending each to a file and feeding it into a running
 * SHA-1 hash. CompleteUpload finishes the hash, compares its Base64 form with the caller's value,
 * closes the file and unpacks it into the target folder through RCMapsetParser.ExtractMapset.
 * Chunks must arrive in order starting at 0, and CompleteUpload comes after the last one. Cleanup
 * deletes both the uploaded file and the extraction folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.Zip;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
	internal sealed class MapUpload : BaseDisposable
	{
        private FileStream m_fs;
        private SHA1Managed m_hash;
        private int m_expectedID;
        private string m_filepath;
        private string m_dirname;
        private string m_mapsetName;
        private RCMapset m_existing;

        public MapUpload(string filepath, string dirname, string mapsetName, RCMapset existing)
        {
            ParamCheck.NotNullOrEmpty(filepath);
            ParamCheck.DirectoryExists(dirname);
            ParamCheck.NotNullOrEmpty(mapsetName);

            m_filepath = filepath;
            m_dirname = dirname;
            m_mapsetName = mapsetName;
            m_existing = existing;

        	m_fs = File.OpenWrite(filepath);
        	m_hash = new SHA1Managed();
        	m_hash.Initialize();
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    // Close can run again after CompleteUpload has already closed the stream.
                    m_fs.Close();
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        public bool IsReplacement
        {
            // True only when the upload was constructed with a non-null existing mapset.
            get { return m_existing != null; }
        }

        public RCMapset Existing
        {
            get { return m_existing; }
        }

        public string Folder
        {
            get { return m_dirname; }
        }

        public string Filename
        {
            get { return m_filepath; }
        }

        public string MapsetName
        {
            get { return m_mapsetName; }
        }

        /// <summary>
        /// Each deletion is tried on its own and failures are only logged, so a failed file delete
        /// still lets the folder removal run.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                File.Delete(m_filepath);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to delete file {0}: {1}", m_filepath, e.Message);
            }

            try
            {
                // Recursive, so everything extracted into the folder is removed too.
                Directory.Delete(m_dirname, true);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to delete directory {0}: {1}", m_dirname, e.Message);
            }
        }

        public void AddChunk(byte[] data, int chunkID)
        {
            // The post-increment compares before advancing: with the counter at 0, chunk 0 passes
            // and the next call needs 1. The counter also advances when the IDs differ.
            if (m_expectedID++ != chunkID)
            {
                LOG.ERROR(true, "Expected chunk {0} but received chunk {1}", m_expectedID - 1, chunkID);
                throw new ArgumentException("Unexpected chunk received");
            }

            m_fs.Write(data, 0, data.Length);
            // Passing data as its own output buffer copies the bytes onto themselves, so the chunk
            // is unchanged while the hash state accumulates.
            m_hash.TransformBlock(data, 0, data.Length, data, 0);
        }

        public void CompleteUpload(string hash)
        {
            try
            {
				// An empty final block completes the hash so Hash can be read. The caller's value
				// must be the Base64 of SHA-1 over all chunks in order.
				m_hash.TransformFinalBlock(new byte[0], 0, 0);
				string str = Convert.ToBase64String(m_hash.Hash);
				if (str != hash)
				{
					LOG.ERROR(true, "Hash codes don't match, invalid file uploaded");
					throw new ArgumentException("Hash codes don't match");
				}
            }
			finally
			{
				// The stream is closed whether or not the hashes match, so extraction reads a
				// fully written file.
				m_fs.Close();
			}

        	// Reached only when the hashes matched, since a mismatch throws above.
        	RCMapsetParser.ExtractMapset(m_filepath, m_dirname);
        }

        public void Dispose()
        {
            base.BaseDispose();
        }
    }
}
