/*
 * Carries one recording request: the observer, file name, time and operation are fixed by the
 * constructor and exposed read-only, while a category, data string and time can be attached later
 * through settable properties.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	internal class RecordInfo 
	{
		private string m_strName;
		private DateTime m_recTime;
		private RecordOperation m_opType;
		private IRecObserver m_observer;
		private string m_category;
		private string m_strData;
		private	DateTime m_evTimeUTC;

		internal RecordInfo(IRecObserver objObserver, string strName, DateTime recDateTime, 
			RecordOperation recOp)
		{
			m_strName = strName;
			m_recTime = recDateTime;
			m_opType = recOp;
			m_observer =  objObserver;
		}

		/// <summary>
		/// Until assigned, both meta strings stay null and MetaTime stays default(DateTime), since
		/// the constructor never sets them.
		/// </summary>
		internal string MetaCategory {get {return m_category;} set{m_category = value;}}
		internal string MetaData {get {return m_strData;} set {m_strData =value;}}
		internal DateTime MetaTime{get {return m_evTimeUTC;} set {m_evTimeUTC = value;}}	
		internal IRecObserver Observer{get {return m_observer;}}
		internal RecordOperation RecType{get{return m_opType;}}
		internal string RecordFileName{get{return m_strName;}}
		internal DateTime RecordTime{get {return m_recTime;}}
	}
}
