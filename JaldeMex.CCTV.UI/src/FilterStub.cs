/*
 * Provides two shared IFilter instances whose Belongs ignores its argument: AllFilter accepts
 * every object and NoneFilter rejects every object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace JaldeMex.CCTV.UI
{
    public class FilterStub
        : IFilter
    {
        public static readonly FilterStub AllFilter = new FilterStub(true);
        public static readonly FilterStub NoneFilter = new FilterStub(false);

        bool _value;

        /// <summary>
        /// The constructor is private, so these two static instances are the only ones.
        /// </summary>
        FilterStub(bool value)
        {
            _value = value;
        }

        #region IFilter Members

        public bool Belongs(object o)
        {
            return _value;
        }

        #endregion
    }
}
