/*
 * Carries a URL and a snapshot of header name/value pairs to callbacks of the HttpHeaderValidator
 * delegate, which can reject the request by setting IsValid to false.
 */
using System;
using System.Collections;

namespace JaldeMex.CCTV.Server
{
	internal delegate void HttpHeaderValidator(object sender, HttpHeaderValidateArgs args);

	internal class HttpHeaderValidateArgs : EventArgs
	{
		private Hashtable m_nameValues;
		private Uri m_url;
        private bool m_isValid = true;

		public HttpHeaderValidateArgs(Uri url, Hashtable nameValues)
		{
			this.m_url = url;
			// The table is copied, so later changes to the caller's Hashtable do not change what
			// validators read.
			this.m_nameValues = new Hashtable(nameValues);
		}

		public bool IsValid
		{
			get { return m_isValid; }
			set { m_isValid = value; }
		}
		public Uri Url
		{
			get { return m_url; }
		}
		public string this[string name]
		{
			// Yields null both for a missing name and for a value that is not a string.
			get { return this.m_nameValues.Contains(name) ? this.m_nameValues[name] as string : null; }
		}
	}
}
