#define CS_LOGGING_FULL
using System;
using System.Reflection;
using System.Collections.Generic;
/* 
 * Master Branding Code
 * 
 * */

namespace Galvoza.Branding
{
	/// <summary>
	/// 
	/// This class manages the current brand.
	/// 
	/// To obtain the branding manager call BrandingManager.GetManager();
	/// 
	/// </summary>
	public class BrandingManager
	{
        /// <summary>
        /// The sync object
        /// </summary>
        private static object sm_lock = new object();

        /// <summary>
        /// Our singleton instance
        /// </summary>
        private static BrandingManager sm_manager;

        /// <summary>
        /// The current brand
        /// </summary>
        private Brand m_currentBrand = null;


        /// <summary>
        /// Retrieves the branding manager.
        /// </summary>
        /// <returns></returns>
        public static BrandingManager GetManager()
		{
            lock (sm_lock)
            {

                if (sm_manager == null)
                    sm_manager = new BrandingManager();

                if (sm_manager == null)
                    throw new BrandException("Unable to Construct BrandingManager!");

                return sm_manager;
            }
		}

        /// <summary>
        /// Sets the default Brand Type
        /// </summary>
        /// <param name="type"></param>
        public static void SetDefaultType(Type type)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                LOG.INFO("Setting the default brand should only be called in DEBUG mode. Returning.");
                return;
            }

            LOG.DEBUG("Setting default brand type : " + type);
            sm_defaultType = type;
        }

        /// <summary>
        /// Sets the default brand name.
        /// 
        /// If set, the first brand assembly containing this name will be used, if no brand assembly contains
        /// this name, the first available brand will be used.
        /// </summary>
        /// <param name="name">The name to set as default</param>
        public static void SetDefaultName(string name)
        {
            SetDefaultName(name, false);
        }

        /// <summary>
        /// Sets the default brand name.
        /// 
        /// If set, the first brand assembly containing this name will be used, if no brand assembly contains
        /// this name, the first available brand will be used.
        /// </summary>
        /// <param name="name">The name to set as default</param>
        /// <param name="force">whether to force the setting, regardless of debug mode</param>
        public static void SetDefaultName(string name, bool force)
        {
            if (!System.Diagnostics.Debugger.IsAttached && !force)
            {
                LOG.INFO("Setting the default brand should only be called in DEBUG mode. Returning.");
                return;
            }

            LOG.DEBUG("Setting default brand name : " + name);
            sm_defaultName = name;
        }

        private static Type sm_defaultType = null;

        private static string sm_defaultName = string.Empty;


        /// <summary>
        /// Private Constructor
        /// </summary>
        private BrandingManager()
        {
            LOG.INFO("Constructing the Branding Manager");

            LOG.INFO("Begining scan for Brand");
            try
            {
                if (AppDomain.CurrentDomain != null) {
                    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(OnReflectionOnlyAssemblyResolve);
                }
                LOG.DEBUG("Looking for entry point directory");
                Assembly a = Assembly.GetEntryAssembly();

                if (a == null)
                {
                    LOG.DEBUG("Looking for excecuting directory");
                    a = Assembly.GetExecutingAssembly();
                }

                if (a != null)
                {
                    string codebase = new Uri(a.CodeBase).LocalPath;
                    codebase = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(codebase));
                    LOG.DEBUG("Search for brand in " + codebase);

                    string[] files = System.IO.Directory.GetFiles(codebase, "*.dll");

                    List<string> candidates = new List<string>();
                    List<string> fallbacks = new List<string>();

                    foreach (string f in files)
                    {
                        try
                        {
                            Assembly assem = Assembly.ReflectionOnlyLoadFrom(f);
                            if (FindBrandType(assem) != null)
                                candidates.Add(f);
                            else if (FindAnyBrandType(assem) != null)
                                fallbacks.Add(f);
                        }
                        catch (BadImageFormatException)
                        {
                            /*Ignore these errors, they are always the result of unmanaged assemblies being loaded. */
                        }
                        catch {}
                    }

                    if (candidates.Count == 0)
                        candidates = fallbacks;

                    if (candidates.Count >= 1)
                    {
                        String path = candidates[0];
                        LOG.INFO("Creating brand from " + path);
                        Assembly assem = Assembly.LoadFrom(path);
                        Type brandType = FindBrandType(assem);
                        if (brandType == null)
                            brandType = FindAnyBrandType(assem);
                        m_currentBrand = (Brand)Activator.CreateInstance(brandType);

                    }
                }

                if (m_currentBrand == null && sm_defaultType != null)
                {
                    LOG.INFO("Creating brand from default type " + sm_defaultType);
                    m_currentBrand = (Brand)Activator.CreateInstance(sm_defaultType);
                }

            }
            catch (Exception e)
            {
                throw new BrandException("Error Constructing BrandManager!", e);
            }
            
        }

        private Assembly OnReflectionOnlyAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            try
            {
                return Assembly.ReflectionOnlyLoad(args.Name);
            }
            catch {
                LOG.DEBUG("Searching for dependent brand type : " + args.Name);
                throw new BrandException("Failed to find a dependent type during brand search!");
            }
        }

        private Type FindBrandType(Assembly assem)
        {
            Type[] types = assem.GetTypes();

            foreach (Type t in types)
            {
                if (t.BaseType != null && (t.BaseType.FullName == (typeof(Brand).FullName)))
                {
                    if (string.IsNullOrEmpty(sm_defaultName))
                        return t;

                    if (assem.FullName.StartsWith(sm_defaultName))
                        return t;
                }
            }

            return null;
        }

        /// <summary>
        /// The brand of a manager that already exists, else null. Never creates a manager nor throws,
        /// so BrandException can read it while the manager is being built.
        /// </summary>
        internal static Brand ExistingBrand
        {
            get
            {
                BrandingManager m = sm_manager;
                return (m == null) ? null : m.m_currentBrand;
            }
        }

        private Type FindAnyBrandType(Assembly assem)
        {
            foreach (Type t in assem.GetTypes())
            {
                if (t.BaseType != null && (t.BaseType.FullName == (typeof(Brand).FullName)))
                    return t;
            }

            return null;
        }

        public Brand CurrentBrand
        {
            get
            {
                if (m_currentBrand == null)
                    throw new BrandException("Current brand is not set! Check a DLL with the type Brand is available.");

                return m_currentBrand;
            }

        }

	}
}
