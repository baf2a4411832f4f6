using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Checks on method arguments. A failed check throws an ArgumentException (an
	/// ArgumentNullException for a null or zero value) and returns nothing to the caller.
	/// </summary>
	public static class ParamCheck
	{
		#region null and empty

		public static void NotNull(object value)
		{
			if (value == null)
				throw new ArgumentNullException(null, "Value cannot be null");
		}

		/// <summary>
		/// A native pointer counts as null when it is zero.
		/// </summary>
		public static void NotNull(IntPtr value)
		{
			if (value == IntPtr.Zero)
				throw new ArgumentNullException(null, "Pointer cannot be zero");
		}

		public static void NotNullOrEmpty(string value)
		{
			NotNull(value);
			if (value.Length == 0)
				LOG.ArgumentException("String cannot be empty");
		}

		public static void NotNullOrEmpty(Array value)
		{
			NotNull(value);
			if (value.Length == 0)
				LOG.ArgumentException("Array cannot be empty");
		}

		#endregion

		#region numeric ranges

		public static void NotNegative(long value)
		{
			if (value < 0)
				LOG.ArgumentException("Value {0} cannot be negative", value);
		}

		public static void NotNegative(TimeSpan value)
		{
			if (value < TimeSpan.Zero)
				LOG.ArgumentException("Period {0} cannot be negative", value);
		}

		/// <summary>
		/// Passes when 0 &lt;= value &lt; max, as for an index into max items.
		/// </summary>
		public static void WithinRange(long value, long max)
		{
			if (value < 0 || value >= max)
				LOG.ArgumentException("Value {0} is not within 0 to {1} (exclusive)", value, max);
		}

		/// <summary>
		/// Passes when min &lt;= value &lt;= max.
		/// </summary>
		public static void WithinRange(long min, long value, long max)
		{
			if (value < min || value > max)
				LOG.ArgumentException("Value {0} is not within {1} to {2}", value, min, max);
		}

		public static void GreaterThan(IComparable value, IComparable bound)
		{
			NotNull(value);
			if (value.CompareTo(bound) <= 0)
				LOG.ArgumentException("Value {0} must be greater than {1}", value, bound);
		}

		public static void IsValidRange(DateTime start, DateTime end)
		{
			if (start > end)
				LOG.ArgumentException("Start {0} is after end {1}", start, end);
		}

		#endregion

		#region conditions

		public static void True(bool test)
		{
			if (!test)
				LOG.ArgumentException("Condition must be true");
		}

		public static void False(bool test)
		{
			if (test)
				LOG.ArgumentException("Condition must be false");
		}

		/// <summary>
		/// Numbers of different types are compared by value.
		/// </summary>
		public static void AreEqual(long expected, long actual)
		{
			if (expected != actual)
				LOG.ArgumentException("Expected {0} but was {1}", expected, actual);
		}

		public static void AreEqual(object expected, object actual)
		{
			if (!object.Equals(expected, actual))
				LOG.ArgumentException("Expected '{0}' but was '{1}'", expected, actual);
		}

		public static void AreSame(object expected, object actual)
		{
			if (!object.ReferenceEquals(expected, actual))
				LOG.ArgumentException("Not the same instance");
		}

		#endregion

		#region types

		/// <summary>
		/// For a Type argument, checks that it is assignable to type; for any other value, that
		/// the value is an instance of type.
		/// </summary>
		public static void IsInstanceOf(object value, Type type)
		{
			NotNull(value);
			NotNull(type);
			Type valueType = value as Type;
			bool ok = (valueType != null) ? type.IsAssignableFrom(valueType) : type.IsInstanceOfType(value);
			if (!ok)
				LOG.ArgumentException("'{0}' is not an instance of '{1}'", (valueType != null) ? valueType : value.GetType(), type);
		}

		public static void IsInterface(Type type)
		{
			NotNull(type);
			if (!type.IsInterface)
				LOG.ArgumentException("Type '{0}' is not an interface", type);
		}

		#endregion

		#region network

		public static void IsMulticast(string address)
		{
			NotNullOrEmpty(address);
			IPAddress parsed;
			if (!IPAddress.TryParse(address, out parsed))
				LOG.ArgumentException("'{0}' is not an IP address", address);
			IsMulticast(parsed);
		}

		public static void IsMulticast(IPEndPoint endPoint)
		{
			NotNull(endPoint);
			IsMulticast(endPoint.Address);
		}

		private static void IsMulticast(IPAddress address)
		{
			bool ok;
			if (address.AddressFamily == AddressFamily.InterNetworkV6)
				ok = address.IsIPv6Multicast;
			else
				ok = (address.GetAddressBytes()[0] & 0xF0) == 0xE0;	// 224.0.0.0 - 239.255.255.255
			if (!ok)
				LOG.ArgumentException("'{0}' is not a multicast address", address);
		}

		#endregion

		#region file system

		public static void FileExists(string path)
		{
			NotNullOrEmpty(path);
			if (!File.Exists(path))
				LOG.ArgumentException("File '{0}' does not exist", path);
		}

		public static void DirectoryExists(string path)
		{
			NotNullOrEmpty(path);
			if (!Directory.Exists(path))
				LOG.ArgumentException("Directory '{0}' does not exist", path);
		}

		/// <summary>
		/// Creates the directory when it is missing and checks that a file can be written in it.
		/// The directory stays in place.
		/// </summary>
		public static void CanCreateWritableDirectory(string path)
		{
			NotNullOrEmpty(path);
			try
			{
				Directory.CreateDirectory(path);
				string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
				File.WriteAllBytes(probe, new byte[0]);
				File.Delete(probe);
			}
			catch (Exception ex)
			{
				LOG.ArgumentException("Cannot create a writable directory '{0}': {1}", path, ex.Message);
			}
		}

		#endregion
	}
}
