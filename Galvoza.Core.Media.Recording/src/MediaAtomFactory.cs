/*
 * Maps four-character atom types to MediaAtom subclasses and builds atoms from them. The single
 * instance is created on the first CreateMediaAtomFactory call. It scans the calling assembly once
 * for concrete MediaAtom subclasses, instantiates each one to read its AtomType, and records the
 * type-to-class pairs. CreateAtom then looks a name up in that table, falling back to RootAtom for
 * null and to a plain MediaAtom for unknown names.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for MediaAtomFactory.
	/// </summary>
	public class MediaAtomFactory
	{
		//
		// singleton instance of factory object
		//
		static private MediaAtomFactory m_Factory = null;

		//
		// reference between four character atom types and corresponding classes
		//
		private Hashtable m_AtomTypes = null;

		//
		// constructor is private because we are a singleton
		//
		private MediaAtomFactory()
		{
			m_AtomTypes = new Hashtable();
			InitialiseAtomFactory();
		}

		/// <summary>
		/// Synchronized locks on the type, so concurrent first calls build only one factory.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static MediaAtomFactory CreateMediaAtomFactory()
		{
			if(null!=m_Factory)
				return m_Factory;

			return (m_Factory = new MediaAtomFactory());
		}
		
		private void InitialiseAtomFactory()
		{
			Type AtomBase = typeof(MediaAtom);
			MediaAtom atom = null;
			
			Module[] modules = Assembly.GetCallingAssembly().GetModules();
			foreach(Module m in modules)
			{
				Type[] types = m.GetTypes();
				foreach(Type t in types)
				{
					if(t.IsClass && t.IsSubclassOf(AtomBase) && !t.IsAbstract)
					{
						// Each subclass needs a parameterless constructor here. Hashtable.Add
						// below throws if two classes report the same AtomType.
						atom = (MediaAtom)Activator.CreateInstance(t);
						if(null != atom.AtomType)
						{
							m_AtomTypes.Add(atom.AtomType, t);
						}

						atom = null;
					}
				}
			}
		}		

		public bool IsRegisteredType(string strAtomType)
		{
			return null != m_AtomTypes[strAtomType];
		}

		public MediaAtom CreateAtom(Type AtomType)
		{
			return (MediaAtom)Activator.CreateInstance(AtomType);
		}

		public MediaAtom CreateAtom(Type AtomType, string strArg)
		{
			return (MediaAtom)Activator.CreateInstance(AtomType, new object[1]{strArg});
		}

		public MediaAtom CreateAtom(string strAtomType)
		{
			Type t = null;
			if(null != strAtomType)
			{
				t = (Type)m_AtomTypes[strAtomType];
			}
			else
			{
				t = typeof(RootAtom);
			}

			if(null == t)
			{
				return new MediaAtom(strAtomType);
			}

			return CreateAtom(t);
		}
	}
}
