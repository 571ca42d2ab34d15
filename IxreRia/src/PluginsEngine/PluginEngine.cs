using System;
using System.Reflection;
using ISSPlugin;
using Utilities;
using System.Xml.Serialization;

namespace IxreRia.PluginsEngine
{
    [XmlRoot(Namespace = "IxreRia.PluginsEngine")]
    public class PluginEngine
    {
        /// <summary>
        /// Returns null unless the assembly loads and exposes public types for all three
        /// interfaces; on success an instance of the last public ISSPlugin type found is created.
        /// </summary>
        public ISSPlugin.ISSPlugin LoadPlugin(string assemblyPath)
        {
            bool editor = false, detector = false, plugin = false;
            String pluginName = null;
            Assembly loadedAssembly;

            try
            {
                loadedAssembly = Assembly.LoadFrom(assemblyPath);
                if(null == loadedAssembly)
                {
                    return null;
                }
            }
            catch(Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
                return null;
            }

            // GetTypes can throw when a referenced type fails to load; that is outside the try
            // above, so it reaches the caller.
            foreach (Type eachType in loadedAssembly.GetTypes())
            {
                if (eachType.IsPublic)
                {
                    // The else-if chain counts a type for only its first matching interface, so
                    // one class implementing all three still leaves editor and detector unset.
                    if (eachType.GetInterface("ISSPlugin", true) != null)
                    {
                        pluginName = eachType.FullName;
                        plugin = true;
                    }
                    else if (eachType.GetInterface("ISSEditor", true) != null)
                    {
                        editor = true;
                    }
                    else if (eachType.GetInterface("ISSDetector", true) != null)
                    {
                        detector = true;
                    }
                }
            }

            if (!(plugin && editor && detector))
            {
                return null;
            }

            // CreateInstance needs a public parameterless constructor; the "as" cast yields null
            // if the type does not implement the loaded ISSPlugin.
            object newObj = loadedAssembly.CreateInstance(pluginName);

            return newObj as ISSPlugin.ISSPlugin;
        }
    }
}
