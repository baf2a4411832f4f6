using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// RCConstLookup: display texts of the dot-path constants (JaldeMex.CCTV.UIControls, JALRINEX.DraviVexSuite.Manager show device params and events).
	/// </summary>
	public class ConstLookupTests
	{
		[Fact]
		public void UnlocalisedConstants_FallBackToTheirLastToken()
		{
			// The resource set is empty, so every lookup falls back.
			Assert.Equal("EventState", RCConstLookup.GetLocalized(RCDevConst.Params.EventState));
			Assert.Equal("MotionDetection", RCConstLookup.GetLocalized(RCDevConst.Events.MotionDetection));
			Assert.Equal("MotionDetection", RCConstLookup.GetLocalizedPlural(RCDevConst.Events.MotionDetection));
			Assert.Null(RCConstLookup.GetLocalizedExact(RCDevConst.Params.EventState));

			Assert.Equal(RCDevConst.Params.EventState.Replace('.', '_'), RCConstLookup.MakeResourceName(RCDevConst.Params.EventState));
			Assert.Equal("A.B", RCConstLookup.RemoveLastToken("A.B.C"));
			Assert.Null(RCConstLookup.RemoveLastToken("C"));
		}
	}
}
