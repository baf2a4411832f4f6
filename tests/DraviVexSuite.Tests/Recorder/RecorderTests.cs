using System.ComponentModel;
using System.Linq;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using Xunit;

namespace DraviVexSuite.Tests.Recorder
{
    /// <summary>
    /// The recorder service stays behind its licence; what clients see of it is the set of event
    /// types it registers with the server.
    /// </summary>
    public class RecorderTests
    {
        [Fact]
        public void Recorder_RefusedWithoutLicence()
        {
            Assert.Throws<LicenseException>(() => new RCRecorder());
        }

        [Fact]
        public void Events_TheClientListensFor_ReachClients()
        {
            // Read as RCServerBase registers a service's events: only those marked PropagateToClient
            // are passed on to the clients.
            string[] propagated = typeof(RCRecorder).GetCustomAttributes(typeof(RCEventAttribute), true)
                .Cast<RCEventAttribute>().Where(a => a.PropagateToClient).SelectMany(a => a.EventTypes).ToArray();

            // The events the recorder client handles (RCRecorderClient.OnEvent).
            string[] handled =
            {
                RCRecConst.Events.RecordingTagged, RCRecConst.Events.RecordingSourceClosed,
                RCRecConst.Events.RecordingDeleted, RCRecConst.Events.RecordingStarted,
                RCRecConst.Events.RecordingStopped, RCRecConst.Events.RecordingStartChange,
                RCRecConst.Events.JobCreated, RCRecConst.Events.JobFinished,
                RCRecConst.Events.DiskSpaceLow, RCRecConst.Events.DiskSpaceCritical,
            };
            Assert.Empty(handled.Except(propagated));
        }
    }
}
