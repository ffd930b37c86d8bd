// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException. It answers
// the two queries that the tool makes: Win32_Processor, from /proc/cpuinfo, and the firmware's
// AlririoGamingFunction, a device that can't be had here, from the file AlririoGamingFunction.txt in
// the working directory: one "gmInput=gmOutput" line each, numbers in decimal or 0x-hex.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        /// <summary>
        /// The path and options are ignored and Connect does nothing in this stub, while
        /// System.Management connects to the WMI namespace and throws a ManagementException on
        /// failure.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
        }

        public void Connect()
        {
        }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query)
        {
        }
    }

    public class InvokeMethodOptions
    {
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            // A name that was never set throws KeyNotFoundException in this stub, where
            // System.Management throws a ManagementException for an unknown property.
            get { return new PropertyData { Value = Values[propertyName] }; }
        }
    }

    public class ManagementBaseObject : Component
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Properties.Values[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal const string GamingFile = "AlririoGamingFunction.txt";

        /// <summary>
        /// methodName is ignored and the object starts with no properties, while System.Management
        /// returns the method's declared in-parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        // GetGamingMiscSetting answers with the gmOutput that the file gives for gmInput; an input
        // it doesn't list, or another method, fails the call.
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "GetGamingMiscSetting")
                throw new NotSupportedException(methodName);
            ulong input = Convert.ToUInt64(inParameters["gmInput"]);
            foreach (string line in File.ReadAllLines(GamingFile))
            {
                string[] pair = line.Split('=');
                if (pair.Length == 2 && ParseNumber(pair[0]) == input)
                {
                    ManagementBaseObject result = new ManagementBaseObject();
                    result["gmOutput"] = ParseNumber(pair[1]);
                    return result;
                }
            }
            throw new ArgumentException("gmInput " + input + " is not in " + GamingFile);
        }

        static ulong ParseNumber(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return ulong.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class ManagementObjectSearcher : Component
    {
        readonly ObjectQuery query;

        /// <summary>
        /// The scope is ignored, and Get takes only the text after the last " from " as the class
        /// name, where WMI runs the whole WQL query, its where clause and selected properties
        /// included.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            string text = query.QueryString;
            string wmiClass = text.Substring(text.LastIndexOf(" from ", StringComparison.OrdinalIgnoreCase) + 6).Trim();

            if (wmiClass.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    string[] pair = line.Split(new[] { ':' }, 2);
                    if (pair.Length == 2 && pair[0].Trim() == "model name")
                    {
                        ManagementObject processor = new ManagementObject();
                        processor["Name"] = pair[1].Trim();
                        found.Add(processor);
                    }
                }
            }
            else if (wmiClass.Equals("AlririoGamingFunction", StringComparison.OrdinalIgnoreCase) && File.Exists(ManagementObject.GamingFile))
            {
                found.Add(new ManagementObject());
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            List<ManagementObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return inner.Current; }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Dispose()
            {
            }
        }
    }
}
