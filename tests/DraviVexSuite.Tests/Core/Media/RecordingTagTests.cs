using System;
using System.IO;
using System.Xml.Serialization;
using Galvoza.Core.Recording;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// Record tags go into the recording metadata as XML written with the serializer of their
	/// DerivedType, as the recorder does for media gaps and events.
	/// </summary>
	public class RecordingTagTests
	{
		private static T RoundTrip<T>(ZenviTixTagDataBase tag)
		{
			XmlSerializer serializer = new XmlSerializer(tag.DerivedType);
			StringWriter sw = new StringWriter();
			serializer.Serialize(sw, tag);
			return (T)serializer.Deserialize(new StringReader(sw.ToString()));
		}

		[Fact]
		public void EventAndGapTagsRoundTripThroughXml()
		{
			ZenviTixTagEventInfo evt = new ZenviTixTagEventInfo();
			evt.EventType = "devmotiondetect";
			evt.EventTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			evt.PreAlarmLength = 50;
			evt.PostAlarmLength = 100;
			evt.EventParameters.Add(new ZenviTixParam("zone", 3));

			ZenviTixTagEventInfo evtBack = RoundTrip<ZenviTixTagEventInfo>(evt);
			Assert.Equal(typeof(ZenviTixTagEventInfo), evtBack.DerivedType);
			Assert.Equal("devmotiondetect", evtBack.EventType);
			Assert.Equal(evt.EventTime, evtBack.EventTime.ToUniversalTime());
			Assert.Equal(50, evtBack.PreAlarmLength);
			Assert.Equal(100, evtBack.PostAlarmLength);
			Assert.Single(evtBack.EventParameters);
			Assert.Equal("zone", evtBack.EventParameters[0].Name);
			Assert.Equal("3", evtBack.EventParameters[0].Value);

			ZenviTixTagGapInfo gap = new ZenviTixTagGapInfo();
			gap.GapStartTime = new DateTime(2024, 5, 6, 7, 0, 0, DateTimeKind.Utc);
			gap.GapEndTime = gap.GapStartTime.AddMinutes(5);
			ZenviTixTagGapInfo gapBack = RoundTrip<ZenviTixTagGapInfo>(gap);
			Assert.Equal(TimeSpan.FromMinutes(5), gapBack.GapEndTime - gapBack.GapStartTime);
		}

		[Fact]
		public void ParamWithoutNameIsInvalid()
		{
			Assert.Throws<ArgumentException>(() => new ZenviTixParam("", "x").CheckIsValid());
			new ZenviTixParam("zone", "x").CheckIsValid();
		}
	}
}
