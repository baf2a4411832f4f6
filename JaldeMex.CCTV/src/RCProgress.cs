using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Simple class which wraps the semantics of a progress value.
    /// </summary>
    [Serializable]
    public sealed class RCProgress : RCObject
    {
        public const double MinValue = 0;
        public const double MaxValue = 1;

        double m_value;

        /// <summary>
        /// Initializes the progress value with a number that must
        /// range between 0 and 1.
        /// </summary>
        /// <param name="value"></param>
        public RCProgress(double value)
        {
            // Both ends are inclusive; NaN fails both comparisons and is accepted.
            if (value < MinValue || value > MaxValue)
            {
                LOG.ERROR(true, "Value '{0}' must be between '{1}' and '{2}'",
                    value, MinValue, MaxValue);

                throw new ArgumentException("Progress value was out of range");
            }
            m_value = value;
        }

        /// <summary>
        /// Gets the progress value which ranges between 0 and 1
        /// </summary>
        public double Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// Scales the progress value against a scale to give
        /// a number to set onto a progress bar, for example.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public int Scaled(int scale)
        {
            // Truncates toward zero: 0.999 scaled by 100 gives 99, and only 1.0 reaches the full
            // scale.
            return (int)(m_value * scale);
        }
    }
}
