/*
 * Contract for map sets. StartMapsetUpload yields a string, and UploadChunk, CompleteMapsetUpload
 * and CancelUpload each take a string cookie. Completion also takes a sha1Hash string and a
 * progressID and returns the RCMapset.
 */
namespace JaldeMex.CCTV {
    public interface IRCMapService : IRCClientService {
        void UpdateMapset (string token, string mapsetID, RCMapObject [] mappings);

        string StartMapsetUpload (string token, string mapsetName, string existID);
        byte[] DownloadMapset (string token, string mapsetID);
        /// <summary>
        /// Chunks are numbered by an int chunkID and carry raw bytes, whereas DownloadMapset
        /// returns one whole byte array.
        /// </summary>
        void UploadChunk (string token, string cookie, int chunkID, byte[] chunkData);
        RCMapset CompleteMapsetUpload (string token, string cookie, string sha1Hash, string progressID);
        void CancelUpload (string token, string cookie);

        void DeleteMapset (string token, string mapsetID);

        RCMapset[] ListMapsets (string token);
        RCMapset GetMapset (string token, string mapsetID);
    }
}
