// Stand-in for WPF's PresentationFramework, which Mono lacks: only the ResourceDictionary type and
// Application.LoadComponent, which finds a compiled page in an assembly's <assembly>.g.resources.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;

namespace System.Windows
{
    public class ResourceDictionary
    {
    }

    public class Application
    {
        // Resolves "/<assembly>;component/<path>.xaml" to the entry "<path, lower case>.baml" that
        // the WPF build writes; a page that is not there throws an IOException, as WPF does.
        public static object LoadComponent(Uri resourceLocator)
        {
            string uri = resourceLocator.OriginalString.TrimStart('/');
            int split = uri.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            string assemblyName = uri.Substring(0, split);
            string path = uri.Substring(split + ";component/".Length).ToLowerInvariant();
            string entry = Path.ChangeExtension(path, ".baml");

            Assembly assembly = Assembly.Load(assemblyName);
            using (Stream stream = assembly.GetManifestResourceStream(assemblyName + ".g.resources"))
            {
                if (stream != null)
                    using (ResourceReader reader = new ResourceReader(stream))
                    {
                        IDictionaryEnumerator e = reader.GetEnumerator();
                        while (e.MoveNext())
                            if ((string)e.Key == entry)
                                return new ResourceDictionary();
                    }
            }
            throw new IOException("Cannot locate resource '" + path + "'.");
        }
    }
}
