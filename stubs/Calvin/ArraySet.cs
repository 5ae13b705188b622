// Stand-in for the host's ARR file reader (Zensaro.Calvin.ArraySetIO). Its ARR file is XML:
// <ArraySet>
//   <PhysicalArray GUID=".."/>…
//   <UserAttribute Name=".."><Value>..</Value>…</UserAttribute>…
// </ArraySet>
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zensaro.Calvin.ArraySetIO
{
    /// <summary>
    /// An array an ARR file describes.
    /// </summary>
    public class PhysicalArray
    {
        public string GUID { get; set; }
    }

    /// <summary>
    /// A user attribute of an ARR file and its values.
    /// </summary>
    public class UserAttribute
    {
        public string Name { get; set; }

        public List<string> Values { get; set; }

        public int UserAttrValueCount
        {
            get { return Values.Count; }
        }

        public IEnumerable<string> UserAttrValueIterator
        {
            get { return Values; }
        }
    }

    /// <summary>
    /// The arrays and user attributes of an ARR file.
    /// </summary>
    public class ArraySetData
    {
        public ArraySetData()
        {
            PhysicalArrays = new List<PhysicalArray>();
            UserAttributes = new List<UserAttribute>();
        }

        public List<PhysicalArray> PhysicalArrays { get; private set; }

        public List<UserAttribute> UserAttributes { get; private set; }

        public int PhysicalArrayCount
        {
            get { return PhysicalArrays.Count; }
        }

        public IEnumerable<PhysicalArray> PhysArrayIterator
        {
            get { return PhysicalArrays; }
        }

        public int UserAttrCount
        {
            get { return UserAttributes.Count; }
        }

        public IEnumerable<UserAttribute> UserAttrIterator
        {
            get { return UserAttributes; }
        }
    }

    public static class ArraySetParser
    {
        /// <summary>
        /// Reads the ARR file into <paramref name="data" />.
        /// </summary>
        public static void Parse(string path, ArraySetData data)
        {
            XElement root = XDocument.Load(path).Root;
            data.PhysicalArrays.AddRange(root.Elements("PhysicalArray").Select(a => new PhysicalArray { GUID = (string)a.Attribute("GUID") }));
            data.UserAttributes.AddRange(root.Elements("UserAttribute").Select(a => new UserAttribute
            {
                Name = (string)a.Attribute("Name"),
                Values = a.Elements("Value").Select(v => v.Value).ToList()
            }));
        }
    }
}
