using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Cctv
{
    public class DeviceTests
    {
        static RCDevice MakeCamera()
        {
            RCDevice dev = new RCDevice("cam1", RCDevConst.Types.Camera, "/lanririx/10.0.0.1/video/0",
                "Site/Gate/Camera 1", "Gate camera", "box1",
                new string[] { RCDevConst.Events.MotionDetection, RCDevConst.Events.VideoLost });
            dev.EventsToRaise = new string[] { RCDevConst.Events.MotionDetection };
            dev.SetParam(RCDevConst.Params.NetworkAddress, "10.0.0.1");
            dev.SetParam(RCDevConst.Params.NetworkPort, 8080);
            dev.SetParam(RCDevConst.Params.PtzEnabledIndexes, new List<string> { "Enabled", "" });
            dev.SetParam(RCDevConst.Params.PtzProtocolSupported,
                new RCDevPtzProtocolList(new RCDevPtzProtocol[] { new RCDevPtzProtocol("Direct", "IP", "direct") }));
            return dev;
        }

        [Fact]
        public void Device_HoldsAndReturnsItsParams()
        {
            RCDevice dev = MakeCamera();

            Assert.Equal("Camera 1", dev.Name);
            Assert.Equal("Site/Gate", dev.Location);
            Assert.Equal(8080L, dev.GetIntegerValue(RCDevConst.Params.NetworkPort, 0));
            Assert.Equal("10.0.0.1", dev.GetStringValue(RCDevConst.Params.NetworkAddress, null));
            // A param of another type gives the default.
            Assert.Equal(-1L, dev.GetIntegerValue(RCDevConst.Params.NetworkAddress, -1));
            Assert.Equal("none", dev.GetStringValue(RCDevConst.Params.NetworkPort, "none"));
            Assert.Equal(4, dev.Parameters.Length);
            Assert.Equal("8080 at 10.0.0.1 {unknown}",
                dev.GetFormatedParams("{NetworkPort:int} at {networkaddress} {unknown}"));

            dev.SetParam(RCDevConst.Params.NetworkPort, 9090L);
            Assert.Equal(4, dev.Count);
            Assert.Equal(9090, dev[RCDevConst.Params.NetworkPort].AsInt32);
            Assert.Throws<ArgumentException>(() => dev[RCDevConst.Params.NetworkPort] = new RCParam(RCDevConst.Params.LocalPort, 1));

            // The copy made when a device is moved keeps ID, events and params.
            RCDevice moved = new RCDevice(dev, RCDevice.GetFullName("Camera 1", "Site/Yard"), dev.Description);
            Assert.Equal("cam1", moved.DeviceID);
            Assert.Equal("Site/Yard/Camera 1", moved.FullName);
            Assert.Equal(dev.EventsToRaise, moved.EventsToRaise);
            Assert.True(moved.HasEvents && moved.HasContainer && moved.HasTarget);
            Assert.Equal("9090", moved[RCDevConst.Params.NetworkPort].AsString);
            Assert.Null(new RCDevice(RCDevConst.Types.Client, "", "Temp Client", "").Location);

            // A device added by a client gets its ID before the server stores it.
            Assert.False(string.IsNullOrEmpty(new RCDevice(RCDevConst.Types.ComplexDevice, null, "X", null, null).DeviceID));
        }

        [Fact]
        public void Device_LeaseLimitComesFromMaxLeaseCount()
        {
            RCDevice dev = MakeCamera();
            Assert.False(dev.RequiresLease);
            Assert.Equal(int.MaxValue, dev.MaxLeaseCount);

            dev.SetParam(RCConst.CoreParams.MaxLeaseCount, 1);
            Assert.True(dev.RequiresLease);
            RCLease lease = new RCLease(dev);
            Assert.True(lease.Expires);
            Assert.Equal("cam1", lease.ResourceID);
            Assert.InRange(lease.ExpiryUtc, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5));
            RCLease renewed = new RCLease(lease);
            Assert.Equal(lease.LeaseID, renewed.LeaseID);
            Assert.True(renewed.ExpiryUtc >= lease.ExpiryUtc);

            Assert.False(new RCLease(new RCBroadcast("t", "r", "n", "d", int.MaxValue, 0, null)).Expires);
        }

        [Fact]
        public void Locations_AreCheckedAndCompared()
        {
            Assert.True(RCDevice.IsValidLocationString("Site/Gate"));
            Assert.False(RCDevice.IsValidLocationString("Site//Gate"));
            Assert.False(RCDevice.IsValidLocationString("Site/ "));
            Assert.False(RCDevice.IsValidLocationString(""));
            Assert.Equal(3L, RCDevice.CompareLocations("A/B/C", "A/D"));
            Assert.Equal(0L, RCDevice.CompareLocations("A/B", "A/B"));
            Assert.Equal(2L, RCDevice.CompareLocations(null, "A/B"));
            Assert.Equal("Gate", RCDevice.GetFullName("Gate", null));

            // Placeholders read the assembly's resources.
            RCDevice deleted = RCDevice.DeletedDevice("cam9");
            Assert.Equal("Deleted/Deleted", deleted.FullName);
            Assert.Equal("Device deleted", deleted.Description);
            Assert.Equal("Unknown", RCDevice.UnknownDevice.DeviceID);
            Assert.Equal("Unknown", new RCDeviceInfo().Description);
        }

        [Fact]
        public void ParamGroup_QualifiesFriendlyNamesUnderItsRoot()
        {
            RCParamGroup group = new RCParamGroup("PelviVel.Audit.Profile", "Low");
            Assert.Equal("Low", group.ParamGroupName);
            group.SetParam("EventsToAudit.StringArray", new string[] { RCDevConst.Events.DeviceAdded });

            string full = RCParamGroup.MakeGroupParamName("PelviVel.Audit.Profile", group.ParamGroupID, "EventsToAudit.StringArray");
            Assert.Equal(full, group["EventsToAudit.StringArray"].FullName);
            Assert.True(RCParamGroup.IsGroupIdParam("PelviVel.Audit.Profile",
                RCParamGroup.MakeGroupIdParam("PelviVel.Audit.Profile", group.ParamGroupID)));

            List<RCParam> stored = new List<RCParam>();
            foreach (RCParam p in group)
            {
                stored.Add(RCParam.FromStringPair(p.FullName, p.SerializeValue()));
            }
            RCParamGroup loaded = new RCParamGroup("PelviVel.Audit.Profile", group.ParamGroupID, stored.ToArray());
            Assert.Equal("Low", loaded.ParamGroupName);
            Assert.Equal(new string[] { RCDevConst.Events.DeviceAdded }, loaded["EventsToAudit.StringArray"].AsStringArray);
        }

        [Fact]
        public void Device_SurvivesBinaryRemotingRoundTrip()
        {
            RCDevice dev = MakeCamera();
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, new RCDevice[] { dev, RCDevice.DeletedDevice("gone") });
            stream.Position = 0;
            RCDevice[] back = (RCDevice[])formatter.Deserialize(stream);

            Assert.Equal(dev.DeviceID, back[0].DeviceID);
            Assert.Equal(dev.FullName, back[0].FullName);
            Assert.Equal(dev.RaisableEvents, back[0].RaisableEvents);
            Assert.Equal(dev.EventsToRaise, back[0].EventsToRaise);
            Assert.Equal(dev.Count, back[0].Count);
            foreach (RCParam p in dev)
            {
                Assert.Equal(p.SerializeValue(), back[0][p.FullName].SerializeValue());
            }
            Assert.Equal("Deleted/Deleted", back[1].FullName);
        }
    }
}
