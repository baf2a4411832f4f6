/*
 * Shared core of the license types. It holds a LicenseData dataset whose LicenseInfo table must
 * contain exactly one row, with Param and Product rows linked to it. Derived classes fill the
 * dataset. A read-only flag set at construction makes SetParam and AddProduct throw, so a license
 * read from file cannot be altered. The explicit IRapidLicense members expose the info row and
 * treat a non-empty AssemblyName, Certificate, StrongName or MachineID as a lock. CompareTo lays
 * out the fields of two licenses side by side as text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Serialization;

using JaldeMex.Activate;
namespace JaldeMex.Activate
{
	using JaldeMex.Activate.Native;
	using JaldeMex.Activate.Xsd;

	/// <summary>
	/// Summary description for LicenseBase.
	/// </summary>
	internal abstract class LicenseBase : License, IRapidLicense
	{
		/// <summary>
		/// Lines starting with this marker, and empty lines, are skipped before the encrypted body
		/// when a license file is read.
		/// </summary>
		protected const string CommentMarker = "#";
		/// <summary>
		/// Placeholder license ID written into partial licenses; the reader rejects any license
		/// still carrying it.
		/// </summary>
		protected const string PartialLicenseID = "PartialLicenseID";
		/// <summary>
		/// Format version stamped into every info row; it must match exactly when a license is read
		/// or a partial one is completed.
		/// </summary>
		protected const string Version = "1.0";

		private LicenseData m_data = new LicenseData();
		private bool m_readOnly;

		/// <summary>
		/// Constructor
		/// </summary>
		protected LicenseBase(bool readOnly)
		{
			m_readOnly = readOnly;
		}

		/// <summary>
		/// Checks the readonly
		/// </summary>
		private void CheckReadOnly()
		{
			if (m_readOnly)
			{
				throw new InvalidOperationException("License is read only");
			}
		}

		/// <summary>
		/// Accessor
		/// </summary>
		protected LicenseData Data
		{
			get { return m_data; }
		}

		/// <summary>
		/// Accesor
		/// </summary>
		protected LicenseData.ParamDataTable Params
		{
			get { return Data.Param; }
		}

		/// <summary>
		/// Accessor
		/// </summary>
		protected LicenseData.ProductDataTable Products 
		{
			get { return Data.Product; }
		}

		/// <summary>
		/// Checks for a VM environment or not.
		/// </summary>
		protected void CheckVirtualMachine()
		{
			// When AllowVM is false, this throws if NativeLib reports a virtual machine; LicInfo
			// throws first if the dataset lacks a single info row.
			if (LicInfo.AllowVM)
			{
				LOG.INFO("License is allowed to run on virtual machines");
			}
			else
			{
				if (NativeLib.IsRunningInVM)
				{
					throw new InvalidOperationException("Cannot run this license on a virtual machine");
				}
			}
		}

		/// <summary>
		/// Sets or adds a named certificate parameter
		/// </summary>
		protected void SetParam(string name, string value)
		{
			CheckReadOnly();

			if (name == null || name == string.Empty) 
			{
				throw new ArgumentException("Must supply a valid parameter name");
			}

			// see if a param exists
			LicenseData.ParamRow row = Params.FindByName(name);
				
			if (row != null) 
			{
				row.Value = value;
			} 
			else 
			{
				// add a new row
				Params.AddParamRow(name, value, LicInfo);
			}

			// Commits the edit; only the name is checked, so a null or empty value is stored as
			// given.
			m_data.AcceptChanges();
		}

		/// <summary>
		/// Adds a product requirement to the certificate
		/// </summary>
		protected void AddProduct(string name, RAInstanceType instanceModel)
		{
			CheckReadOnly();

			if (name == null || name == string.Empty) 
			{
				throw new ArgumentException("Must supply a valid product name");
			}

			// The enum is checked because a cast can carry any integer; only the three known
			// models are stored, as their int value.
			switch (instanceModel) 
			{
				case RAInstanceType.Multiple:
				case RAInstanceType.SinglePerLicense:
				case RAInstanceType.SinglePerMachine:
					try 
					{
						Products.AddProductRow(name, (int)instanceModel, LicInfo);
					} 
					catch (ConstraintException) 
					{
						throw new InvalidOperationException("Product has already been added to this license");
					}
					break;
				default:
					throw new ArgumentException("Unknown instance model type");
			}
		}

		/// <summary>
		/// Get certificate product
		/// </summary>
		protected LicenseData.ProductRow GetProduct(string name)
		{
			return Products.FindByName(name);
		}
		/// <summary>
		/// Gets the certificate parameter
		/// </summary>
		protected LicenseData.ParamRow GetParam(string name)
		{
			return Params.FindByName(name);
		}

		/// <summary>
		/// Gets the first and only license info in the license
		/// </summary>
		protected LicenseData.LicenseInfoRow LicInfo
		{
			get 
			{
				// Zero rows occur before a derived constructor has added or read one; more than
				// one could come from reading XML. Either case throws.
				if (Data.LicenseInfo.Count != 1) 
				{
					throw new InvalidOperationException("Cannot operate on invalid license");
				}

				return Data.LicenseInfo[0];
			}
		}

		protected string CustomerID
		{
			get { return LicInfo.CustomerID; }
		}

		public string LicenseID
		{
			get { return LicInfo.LicenseID; }
		}

		public override void Dispose()
		{
		}

		public override string LicenseKey
		{
			get{ return null; }
		}

		/// <summary>
		/// Both licenses need a valid info row. The creation and expiry lines parse stored strings
		/// and throw on an empty or malformed one. Machine ID differences are then described in
		/// detail by Utility.CompareMachineIDs after the summary.
		/// </summary>
		public void CompareTo(LicenseBase otherLic, 
			out string comparisonText)
		{ 
			string result = "";

			IRapidLicense card = this;
			IRapidLicense cardOther = otherLic;
			
			result += "\nIRapidLicense Members:\n\n";

			result += string.Format("AssemblyLocked:\nLicense1: {0}\nLicense2: {1}\n", 
				card.AssemblyLocked, cardOther.AssemblyLocked);

			result += string.Format("CertificateLocked:\nLicense1: {0}\nLicense2: {1}\n", 
				card.CertificateLocked, cardOther.CertificateLocked);

			result += string.Format("CreationUTC:\nLicense1: {0}\nLicense2: {1}\n", 
				card.CreationUTC, cardOther.CreationUTC);

			result += string.Format("CustomerID:\nLicense1: {0}\nLicense2: {1}\n", 
				card.CustomerID, cardOther.CustomerID);

			result += string.Format("DesignTime:\nLicense1: {0}\nLicense2: {1}\n", 
				card.DesignTime, cardOther.DesignTime);

			result += string.Format("ExpiryUTC:\nLicense1: {0}\nLicense2: {1}\n", 
				card.ExpiryUTC, cardOther.ExpiryUTC);

			result += string.Format("LicenseID:\nLicense1: {0}\nLicense2: {1}\n", 
				card.LicenseID, cardOther.LicenseID);

			result += string.Format("MachineHash:\nLicense1: {0}\nLicense2: {1}\n", 
				card.MachineHash, cardOther.MachineHash);
	
			result += string.Format("MachineLocked:\nLicense1: {0}\nLicense2: {1}\n", 
				card.MachineLocked, cardOther.MachineLocked);

			result += string.Format("StrongNameLocked:\nLicense1: {0}\nLicense2: {1}\n", 
				card.StrongNameLocked, cardOther.StrongNameLocked);

			result += string.Format("VMAllowed:\nLicense1: {0}\nLicense2: {1}\n", 
				card.VMAllowed, cardOther.VMAllowed);	

			result += "\nLicenseBase Members:\n\n";

			result += string.Format("AssemblyName:\nLicense1: {0}\nLicense2: {1}\n", 
				this.LicInfo.AssemblyName, otherLic.LicInfo.AssemblyName);

			result += string.Format("Certificate:\nLicense1: {0}\nLicense2: {1}\n", 
				this.LicInfo.Certificate, otherLic.LicInfo.Certificate);

			result += string.Format("StrongName:\nLicense1: {0}\nLicense2: {1}\n", 
				this.LicInfo.StrongName, otherLic.LicInfo.StrongName);
		
			result += string.Format("Version:\nLicense1: {0}\nLicense2: {1}\n", 
				this.LicInfo.Version, otherLic.LicInfo.Version);
		
			result += string.Format("MachineID:\nLicense1: {0}\nLicense2: {1}\n", 
				this.LicInfo.MachineID, otherLic.LicInfo.MachineID);

			result += "\nMachineID Detail:\n";

			string detail;

			Utility.CompareMachineIDs(this.LicInfo.MachineID, 
				otherLic.LicInfo.MachineID, out detail);

			result += detail;

			comparisonText = result;
		}
	
		#region IRapidLicense Members

		RAProduct[] IRapidLicense.GetProducts()
		{
			ArrayList list = new ArrayList();

			// Each row becomes an RAProduct, whose constructor validates the stored int again, so
			// an unknown instance type in the data throws ArgumentException.
			foreach (LicenseData.ProductRow row in this.Products)
			{
				list.Add(
					new RAProduct(row.Name, 
						(RAInstanceType)row.InstanceType));
			}

			return (RAProduct[])list.ToArray(typeof(RAProduct));
		}

		string IRapidLicense.GetParam(string name)
		{
			LicenseData.ParamRow param = GetParam(name);
			// Null means the parameter is absent.
			return param == null ? null : param.Value;
		}

		string IRapidLicense.CustomerID
		{
			get { return this.LicInfo.CustomerID; }
		}

		string IRapidLicense.LicenseID
		{
			get { return this.LicInfo.LicenseID; }
		}

		string IRapidLicense.MachineHash
		{
			get { return this.LicInfo.MachineIDHash; }
		}

		DateTime IRapidLicense.CreationUTC
		{
			get 
			{ 
				// Dates are stored by the writers as strings in the "U" universal full pattern and
				// parsed back here.
				return DateTime.Parse(this.LicInfo.CreatedUTC);
			}
		}

		DateTime IRapidLicense.ExpiryUTC
		{
			get 
			{ 
				return DateTime.Parse(this.LicInfo.ExpiryUTC);
			}
		}

		bool IRapidLicense.DesignTime
		{
			get { return this.LicInfo.DesignTime; }
		}

		bool IRapidLicense.AssemblyLocked
		{
			// Empty and null both mean the license is not locked to an assembly name;
			// LicenseWriter stores empty strings for unlocked fields.
			get 
			{ 
				return 
					LicInfo.AssemblyName != null && 
					LicInfo.AssemblyName != string.Empty;
			}
		}

		bool IRapidLicense.CertificateLocked
		{
			get 
			{ 
				return 
					LicInfo.Certificate != null && 
					LicInfo.Certificate != string.Empty;
			}
		}

		bool IRapidLicense.StrongNameLocked
		{
			get 
			{ 
				return
					LicInfo.StrongName != null && 
					LicInfo.StrongName != string.Empty;
			}
		}

		bool IRapidLicense.MachineLocked
		{
			// A machine ID left empty means the license runs on any machine.
			get 
			{ 
				return 
					this.LicInfo.MachineID != null && 
					this.LicInfo.MachineID != string.Empty; 
			}
		}

		bool IRapidLicense.VMAllowed
		{
			get { return LicInfo.AllowVM; }
		}

		#endregion
	}
}
