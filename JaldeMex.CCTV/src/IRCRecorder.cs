/*
 * Contract for the recorder service on top of IRCClientService, covering jobs, tags, clips,
 * playbacks, and clip export and import. Every method takes a string token first. CreateJob
 * returns a string, and later job calls take a string jobID. Clips are addressed by clipID and
 * playbacks by playID.
 */
using System;

namespace JaldeMex.CCTV {
    public interface IRCRecorder : IRCClientService {

        bool CanRecordDevice(string token, string deviceID);

        string CreateJob(string token, RCRecJob job);

        /// <summary>
        /// TagRecording returns a bool and works on a jobID, while TagPlayback returns nothing and
        /// also takes the tag's DateTime.
        /// </summary>
        bool TagRecording(string token, string jobID, string tagType, string tagData);
        void TagPlayback(string token, string playID, string tagType, string tagData, DateTime tagTimeUTC);

        RCRecTag[] QueryTags(string token, RCRecTagQuery query);

        void FinishJob(string token, string jobID);

        RCRecJob GetJobInfo(string token, string jobID);

        RCRecJob[] QueryJobs(string token, RCRecJobQuery query);

        RCRecClip[] QueryClips(string token, RCRecClipQuery query);

        RCRecClip GetClipInfo(string token, string clipID);

        void DeleteClips(string token, string [] clipIDs);

        RCRecPlay CreatePlayback(string token, string clipID);

        RCRecPlay[] ListPlaybacks(string token, string recIDFilter);

        RCRecPlay GetPlaybackInfo(string token, string playID);

        void ClosePlayback(string token, string playID);

        void ExportClip (string token, string clipID, string uncPath, string progressID);

        /// <summary>
        /// Takes start and end DateTime bounds in addition to everything ExportClip takes.
        /// </summary>
        void ExportPartialClip (string token, string clipID,
                                              DateTime startUTC, DateTime endUTC,
                                              string uncPath, string progressID);

        /// <summary>
        /// ImportClip takes a uncPath and returns a string, while both export methods take a
        /// uncPath and return nothing.
        /// </summary>
        string ImportClip(string token, string uncPath, string progressID);

        RCRecStatus GetStatus( string token );
    }
}
