// Stand-in for the part of System.Management (WMI) that 002_InstallCleanUpgrade calls; Mono's
// ManagementObjectSearcher.Get throws NotImplementedException. Compiled into the tool where the
// OS is not Windows. The installed products are read from the store file named by the
// environment variable MSI_PRODUCT_STORE: one product a line, "{ProductCode} {UpgradeCode}",
// the same store that the msiexec stand-in (stubs/msiexec) uninstalls from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Answers "SELECT ... FROM Win32_Property WHERE Property='UpgradeCode'": a row per stored
    /// product with its ProductCode, Property and Value (the upgrade code).
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query, @"^\s*SELECT\s+.+\s+FROM\s+(\w+)(?:\s+WHERE\s+Property\s*=\s*'(\w+)')?\s*$",
                RegexOptions.IgnoreCase);
            if (!match.Success || !match.Groups[1].Value.Equals("Win32_Property", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid query");
            }

            string store = Environment.GetEnvironmentVariable("MSI_PRODUCT_STORE");
            if (string.IsNullOrEmpty(store) || !File.Exists(store))
            {
                throw new ManagementException("Invalid namespace");
            }

            string property = match.Groups[2].Success ? match.Groups[2].Value : "UpgradeCode";
            var rows = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines(store))
            {
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2 && property == "UpgradeCode")
                {
                    rows.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "ProductCode", fields[0] }, { "Property", property }, { "Value", fields[1] }
                    }));
                }
            }

            return new ManagementObjectCollection(rows);
        }

        public void Dispose()
        {
        }
    }
}
