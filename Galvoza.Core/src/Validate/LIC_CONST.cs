/*
 * Names and values of license parameters as string constants grouped by product prefix, in a class
 * that cannot be instantiated.
 */
using System;
using Galvoza.Core.Media;


namespace Galvoza.Core.Validate
{
    public sealed class LIC_CONST
    {
        // NMR_ license parameters
        #region NMR license parameters
        public const string NMR_PLAY_SESSIONS = "PlaySessions";
        public const string NMR_RECORD_SESSIONS = "RecordSessions";
        #endregion

        // NMC_ license parameters
        #region NMC license parameters
        public const string NMC_CLIENT_MODE = "ClientMode";
        public const string NMC_CLIENT_MODE_FULL = "Full";
        public const string NMC_CLIENT_MODE_LIGHT = "Light";
        #endregion

        // NMB_ license parameters
        #region NMB license parameters
        public const string NMB_BROADCASTS_SESSIONS = "BroadcastSessions";
        #endregion

        /// <summary>
        /// Private and throwing, so even an instance created through reflection fails.
        /// </summary>
        private LIC_CONST()
        {
            throw new System.InvalidOperationException();
        }

   }
}
