/*
 * Serves named strings and objects from the resource table of the library file in the
 * application's base folder. GetString and GetObject share one ResourceManager, which is built on
 * first use and reused afterwards.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Resources;
using Custom.Resources.Properties;

namespace Custom.Resources
{
    public static class Resource
    {
        private static Assembly m_assembly = null;
        private static ResourceManager m_mgr = null;

        private static void loadCustomAssembly()
        {
            if (m_assembly == null)
            {
                // LoadFrom throws if the file is missing, leaving both fields null so the next
                // call tries again.
                m_assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Custom.Resources.dll"));
            }

            if (m_mgr == null)
            {
                m_mgr = new ResourceManager("Custom.Resources.Properties.Resources", m_assembly);
            }
        }

        public static string GetString(string name)
        {
            if (m_mgr == null)
            {
                loadCustomAssembly();
            }

            // Unknown names return null rather than throwing.
            return m_mgr.GetString(name);
        }

        public static object GetObject(string name)
        {
            if (m_mgr == null)
            {
                loadCustomAssembly();
            }

            return m_mgr.GetObject(name);
        }
    }
}
