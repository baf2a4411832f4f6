/*
 * Immutable pair of product name and instance model, validated once in the constructor.
 */
using System;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Summary description for RAProduct.
	/// </summary>
	public sealed class RAProduct
	{
		private string m_name;
		private RAInstanceType m_instance;

		public RAProduct(string name, RAInstanceType instanceType)
		{
			if (name == null || name == string.Empty) 
			{
				throw new ArgumentException("Must supply a valid product name");
			}

			// Any value outside the three defined models, such as an integer cast from stored
			// data, throws ArgumentException.
			switch (instanceType) 
			{
				case RAInstanceType.Multiple:
				case RAInstanceType.SinglePerLicense:
				case RAInstanceType.SinglePerMachine:
					m_name = name;
					m_instance = instanceType;
					break;
				default:
					throw new ArgumentException("Unknown instance type");
			}
		}

		public string Name
		{
			get { return m_name; }
		}

		public RAInstanceType InstanceType
		{
			get { return m_instance; }
		}
	}
}
