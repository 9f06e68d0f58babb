// Stand-in for WMI (System.Management): answers Win32_Service queries by name from the services of
// stubs/Windows, with their ProcessId, and their ChangeStartMode method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    public class PropertyData
    {
        public PropertyData(object value)
        {
            this.Value = value;
        }

        public object Value { get; }
    }

    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        public object this[string propertyName]
        {
            get { return this.Properties[propertyName].Value; }
            set { this.Properties[propertyName] = new PropertyData(value); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private static readonly Dictionary<string, string> StartModes = new Dictionary<string, string>
        {
            ["Automatic"] = "auto",
            ["Manual"] = "demand",
            ["Disabled"] = "disabled",
        };

        private readonly ServiceController service;

        internal ManagementObject(ServiceController service)
        {
            this.service = service;
            this["Name"] = service.ServiceName;
            this["ProcessId"] = (uint)service.RunningProcessId();
        }

        /// <summary>
        /// The method name is ignored and the result starts with no parameters, which the caller's
        /// indexer sets then add, whereas WMI returns the method's declared in-parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// Only ChangeStartMode with Automatic, Manual or Disabled is carried out; it rewrites the
        /// service's start file and always reports ReturnValue 0, and anything else throws.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            if (methodName != "ChangeStartMode" || !StartModes.TryGetValue((string)inParameters["startmode"], out var start))
            {
                throw new ManagementException("Invalid method or parameter: " + methodName);
            }

            File.WriteAllText(Path.Combine(this.service.Folder, "start"), start);
            var result = new ManagementBaseObject();
            result["ReturnValue"] = 0u;
            return result;
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly IEnumerable<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return this.objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex ServiceQuery = new Regex(@"^SELECT .+ FROM Win32_Service WHERE Name = '((?:[^'\\]|\\.)*)'$");

        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            this.query = queryString;
        }

        /// <summary>
        /// Only a SELECT on Win32_Service filtered by one quoted Name matches; any other query
        /// throws here, while WMI accepts any valid WQL.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var match = ServiceQuery.Match(this.query);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + this.query);
            }

            var name = Regex.Unescape(match.Groups[1].Value);
            return new ManagementObjectCollection(ServiceController.GetServices()
                .Where(service => service.ServiceName == name)
                .Select(service => new ManagementObject(service))
                .ToList());
        }

        public void Dispose()
        {
        }
    }
}
