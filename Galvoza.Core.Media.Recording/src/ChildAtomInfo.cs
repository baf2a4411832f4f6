/*
 * Plain mutable record describing one expected child atom of a container: its four-character name,
 * whether it must be present, whether it may repeat, and a count.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for ChildAtomInfo.
	/// </summary>
	public class ChildAtomInfo
	{
		private string m_AtomName;
		private bool m_fMandatory;
		private bool m_fMultiple;
		/// <summary>
		/// The constructor leaves this at zero; only the Count setter changes it.
		/// </summary>
		private ushort m_nCount;

		public ChildAtomInfo(string strAtomName, bool fMandatoryAtom, bool fMultiple)
		{
			m_AtomName = strAtomName;
			m_fMandatory = fMandatoryAtom;
			m_fMultiple = fMultiple;
		}

		public string AtomName
		{
			get{return m_AtomName;}
			set{m_AtomName = value;}
		}
		
		public bool Mandatory
		{
			get{return m_fMandatory;}
			set{m_fMandatory = value;}
		}

		public bool Multiple
		{
			get{return m_fMultiple;}
			set{m_fMultiple = value;}
		}

		public ushort Count
		{
			get{return m_nCount;}
			set{m_nCount = value;}
		}
	}
}
