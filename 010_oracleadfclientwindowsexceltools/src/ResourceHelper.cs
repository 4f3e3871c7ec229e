/*
 * Lets the executable load assemblies, including satellite resource assemblies, that are stored as
 * its own manifest resources. HandleResolveAssembly is attached to AssemblyResolve at startup; it
 * maps a requested assembly name to a resource name, reads those bytes and loads them.
 * DefaultCulture gives a fixed en-US culture for text conversion.
 */
using System;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    internal sealed class ResourceHelper
    {
        private ResourceHelper()
        {
        }

        internal static CultureInfo DefaultCulture
        {
            // Returns a new CultureInfo instance on every access.
            get { return new CultureInfo("en-US"); }
        }

        /// <summary>
        /// The resources are not alongside HealthCheck.exe, so make sure they are found.
        /// </summary>
        internal static Assembly HandleResolveAssembly(Object sender, ResolveEventArgs args)
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();

            AssemblyName assemblyName = new AssemblyName(args.Name);
            String resourceName = assemblyName.Name + ".dll";

            // The ResourceManager looks for resources in a culture-sensitive parent directory under the application directory.
            if (!assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                // Satellite requests get a culture folder prefix, so X.resources with culture
                // fr-FR is looked up as fr-FR\X.resources.dll.
                resourceName = String.Format("{0}\\{1}", assemblyName.CultureInfo, resourceName);
            }

            using (Stream stream = thisExe.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    // Returning null leaves resolution to the runtime, which then reports its
                    // normal load failure.
                    return null;
                }
                
                byte[] assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
