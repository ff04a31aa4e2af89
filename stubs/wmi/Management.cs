// WMI stand-in: a small System.Management for a non-Windows OS, where there is no WMI service.
// It answers the WQL forms "SELECT * FROM C" and "SELECT P1, P2 FROM C" from a text repository named
// by the environment variable WMI_REPOSITORY (unset or a missing file: no instances). A query for
// CIM_X also returns the Win32_X instances, as WMI's classes derive. The repository holds instances:
//
//   [Win32_Processor]
//   Name = string Example CPU
//   NumberOfCores = uint32 4
//   UserName = string
//
// Types are string, uint16, uint32 and uint64 (values come back as String, UInt16, UInt32 and UInt64);
// a type with no value is null. Blank lines and lines starting with '#' are skipped.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    /// <summary>
    /// One instance. Reading a property that it lacks, or that the query did not select, throws.
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!properties.TryGetValue(propertyName, out object value))
                {
                    throw new ArgumentException("Not found", propertyName);
                }
                return value;
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Wql = new Regex(@"^\s*SELECT\s+(?<props>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)\s*$", RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, Func<string, object>> Parsers = new Dictionary<string, Func<string, object>>
        {
            ["string"] = text => text,
            ["uint16"] = text => ushort.Parse(text, CultureInfo.InvariantCulture),
            ["uint32"] = text => uint.Parse(text, CultureInfo.InvariantCulture),
            ["uint64"] = text => ulong.Parse(text, CultureInfo.InvariantCulture),
        };

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            Match m = Wql.Match(query.QueryString);
            if (!m.Success)
            {
                throw new ArgumentException("Unsupported query: " + query.QueryString);
            }
            string className = m.Groups["class"].Value;
            string[] selected = m.Groups["props"].Value == "*" ? null : Regex.Split(m.Groups["props"].Value, @"\s*,\s*");

            var result = new List<ManagementBaseObject>();
            foreach (var (instanceClass, properties) in ReadRepository())
            {
                if (!IsA(instanceClass, className)) continue;
                if (selected != null)
                {
                    var kept = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (string name in selected)
                    {
                        if (properties.TryGetValue(name, out object value)) kept[name] = value;
                    }
                    result.Add(new ManagementBaseObject(kept));
                }
                else
                {
                    result.Add(new ManagementBaseObject(properties));
                }
            }
            return result;
        }

        private static bool IsA(string instanceClass, string queriedClass)
        {
            return string.Equals(instanceClass, queriedClass, StringComparison.OrdinalIgnoreCase) ||
                (queriedClass.StartsWith("CIM_", StringComparison.OrdinalIgnoreCase) &&
                 string.Equals(instanceClass, "Win32_" + queriedClass.Substring(4), StringComparison.OrdinalIgnoreCase));
        }

        private static List<(string, Dictionary<string, object>)> ReadRepository()
        {
            var instances = new List<(string, Dictionary<string, object>)>();
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return instances;

            Dictionary<string, object> current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    instances.Add((line.Substring(1, line.Length - 2).Trim(), current));
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq < 0)
                {
                    throw new FormatException("Bad repository line: " + raw);
                }
                string typed = line.Substring(eq + 1).Trim();
                int space = typed.IndexOf(' ');
                string type = space < 0 ? typed : typed.Substring(0, space);
                string text = space < 0 ? null : typed.Substring(space + 1).Trim();
                if (!Parsers.TryGetValue(type, out Func<string, object> parse))
                {
                    throw new FormatException("Bad repository line: " + raw);
                }
                current[line.Substring(0, eq).Trim()] = text == null ? null : parse(text);
            }
            return instances;
        }

        public void Dispose()
        {
        }
    }
}
