/*
 * A counter reading paired with its timestamp. Two samples are equal only when both value and
 * timestamp match, but < and > compare the value alone.
 */
using System;

namespace Galvoza.Core.Media
{
	internal class CounterSample
	{
		public double nValue;
		public DateTime sampleDate;

		public CounterSample()
		{
		}

		public CounterSample(double nVal, System.DateTime ctrTime)
		{
			nValue = nVal;
			sampleDate = ctrTime;
		}

		#region Operators
        public static bool operator ==(CounterSample cs1, CounterSample cs2)
		{
			// Also covers both sides being null, which counts as equal.
			if (ReferenceEquals(cs1, cs2))
				return true;
			if (ReferenceEquals(cs1, null) || ReferenceEquals(cs2, null))
				return false;
			return cs1.nValue == cs2.nValue && cs1.sampleDate == cs2.sampleDate;
		}

		public static bool operator !=(CounterSample cs1, CounterSample cs2)
		{
			return !(cs1 == cs2);
		}

		public override bool Equals(object obj)
		{
			CounterSample cs;

			cs = obj as CounterSample;
			if (ReferenceEquals(cs, null))
				return false;
			else
				return this == cs;
		}

		public override int GetHashCode()
		{
			// Equal samples give the same text, so they get the same hash.
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			// Doubled braces print literal braces, giving "{3.5,<date>}" with the date as
			// yyyyMMddTHHmmss.ff followed by a literal Z.
			return string.Format("{{{0},{1}}}", this.nValue, this.sampleDate.ToString("yyyyMMddTHHmmss.ffZ"));
		}

		public static bool operator <(CounterSample cs1, CounterSample cs2)
		{
			// Timestamps are ignored, and neither operand may be null.
			return cs1.nValue < cs2.nValue;
		}

		public static bool operator >(CounterSample cs1, CounterSample cs2)
		{
			return cs1.nValue > cs2.nValue;
		}

		#endregion
	}
}
