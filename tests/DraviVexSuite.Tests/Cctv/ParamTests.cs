using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Cctv
{
    public class ParamTests
    {
        public static IEnumerable<object[]> TypedValues()
        {
            yield return new object[] { "PelviVel.Devices.Param.Username.String", "a, b\\c" };
            yield return new object[] { "PelviVel.Recording.Param.Path.StringPath", "C:\\Recordings" };
            yield return new object[] { "PelviVel.Devices.Param.NetworkPort.Integer", -8080L };
            yield return new object[] { "PelviVel.Devices.Param.EventState.Bool", true };
            yield return new object[] { "PelviVel.Param.Ratio.Double", 0.1 };
            yield return new object[] { "PelviVel.Param.Timeout.TimeSpan", new TimeSpan(1, 2, 3, 4, 500) };
            yield return new object[] { "PelviVel.Param.LastLogin.DateTime", new DateTime(2020, 1, 2, 13, 4, 5, 500, DateTimeKind.Utc) };
            yield return new object[] { "PelviVel.Devices.Param.PtzEnabledIndexes.StringArray", new string[] { "Enabled", "", "a,b" } };
            yield return new object[] { "PelviVel.Param.Layout.ByteArray", new byte[] { 0, 1, 254, 255 } };
            yield return new object[] { "PelviVel.Event.Param.ImageFull.Image", new byte[] { 137, 80, 78, 71 } };
            yield return new object[] { "PelviVel.Param.Active.Days", RCDays.MONDAY | RCDays.FRIDAY };
        }

        [Theory]
        [MemberData(nameof(TypedValues))]
        public void FromStringPair_SerializeValue_RoundTripsEachType(string name, object value)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                RCParam param = new RCParam(name, value);
                string text = param.SerializeValue();
                RCParam back = RCParam.FromStringPair(name, text);

                Assert.Equal(text, back.SerializeValue());
                Assert.Equal(value, back.AsObject);
                Assert.Equal(name.Substring(name.LastIndexOf('.') + 1), back.Type);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SerializeValue_WritesInvariantText()
        {
            // JaldeMex.CCTV.UIControls writes Bool params as "true"/"false" and stores compare the texts.
            Assert.Equal("false", RCParam.FromStringPair("A.B.Bool", "false").SerializeValue());
            Assert.True(RCParam.FromStringPair("A.B.Bool", "True").AsBoolean);
            Assert.Equal("42", new RCParam("A.B.Integer", 42).SerializeValue());
            Assert.Equal("1.5", new RCParam("A.B.Double", 1.5).SerializeValue());
            Assert.Equal("01:30:00", new RCParam("A.B.TimeSpan", TimeSpan.FromMinutes(90)).SerializeValue());
        }

        [Fact]
        public void XmlParams_RoundTripTheObjectTheirNameCarries()
        {
            RCDevPtzProtocolList list = new RCDevPtzProtocolList(new RCDevPtzProtocol[] {
                new RCDevPtzProtocol("Direct", "IP", "direct"), new RCDevPtzProtocol("Pelco D", "Serial", "pelcod") });
            RCParam param = new RCParam(RCDevConst.Params.PtzProtocolSupported, list);
            Assert.Equal("Xml", param.Type);
            Assert.Equal("PtzProtocolSupported", param.FriendlyName);

            RCParam back = RCParam.FromStringPair(param.FullName, param.SerializeValue());
            RCDevPtzProtocolList read = (RCDevPtzProtocolList)back.AsObject;
            Assert.Equal(2, read.Count);
            Assert.Equal("pelcod", read.Protocols[1].Value);
            Assert.Equal("Serial", read.Protocols[1].Kind);
            Assert.Equal(param.SerializeValue(), back.SerializeValue());

            RCDragOperation drag = new RCDragOperation(RCDragOperation.DragOp.Playback);
            drag.AddTarget(new RCDragTarget("box", "cam", "rec1", "r42"));
            RCParam dragParam = RCParam.FromStringPair(RCDevConst.Params.AssociatedDragOperation,
                new RCParam(RCDevConst.Params.AssociatedDragOperation, drag).SerializeValue());
            RCDragOperation readDrag = (RCDragOperation)dragParam.AsObject;
            Assert.True(readDrag.IsRecording);
            Assert.Equal("r42", readDrag.GetLocalRecording().RecID);
        }

        [Fact]
        public void Constructor_NormalisesValuesToTheirType()
        {
            Assert.IsType<long>(new RCParam("A.B.Integer", 7).AsObject);
            Assert.IsType<long>(new RCParam("A.B.Integer", (short)7).AsObject);
            Assert.Equal(7L, new RCParam("A.B.Integer", "7").AsObject);

            List<string> list = new List<string> { "x", "y" };
            RCParam arr = new RCParam("A.B.StringArray", list);
            list[0] = "changed";
            Assert.Equal(new string[] { "x", "y" }, (string[])arr.AsObject);
            Assert.Equal(new byte[] { 1, 2 }, (byte[])new RCParam("A.B.ByteArray", new List<byte> { 1, 2 }).AsObject);

            DateTime local = new DateTime(2021, 6, 30, 23, 59, 1, DateTimeKind.Local);
            Assert.Equal(DateTimeKind.Utc, new RCParam("A.B.DateTime", local).AsDateTime.Kind);
            Assert.Equal(local.ToUniversalTime(), new RCParam("A.B.DateTime", local).AsDateTime);

            // No value: an empty text for a non-string type (JaldeMex.CCTV.UIControls's cleared box) and null.
            RCParam empty = RCParam.FromStringPair("A.B.Integer", "");
            Assert.True(empty.IsNull);
            Assert.Equal("", empty.SerializeValue());
            Assert.Throws<InvalidOperationException>(() => empty.AsInt32);
            Assert.True(new RCParam("A.B.String", null).IsNull);
            Assert.Equal("", RCParam.FromStringPair("A.B.String", "").AsString);

            Assert.Throws<ArgumentException>(() => new RCParam("A.B.Unknown", 1));
            Assert.Throws<FormatException>(() => RCParam.FromStringPair("A.B.Integer", "seven"));

            RCParam custom = RCParam.CustomParam("CameraInput", 3L);
            Assert.Equal(RCConst.CoreParams.CustomParamRoot + ".CameraInput.Integer", custom.FullName);
            Assert.True(custom.IsInteger);
        }
    }
}
