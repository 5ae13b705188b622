// Stand-in for the host's CEL file header reader (Zensaro.Data.Calvin, Zensaro.Calvin.Parameter).
// Its CEL header is UTF-8 text, one parameter a line: header level id<TAB>parameter name<TAB>value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zensaro.Calvin.Parameter;

namespace Zensaro.Calvin.Parameter
{
    /// <summary>
    /// A named parameter of a CEL header.
    /// </summary>
    public class NameValueParameter
    {
        public NameValueParameter(string valueString)
        {
            ValueString = valueString;
        }

        public string ValueString { get; private set; }
    }
}

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// One level of a CEL header and its parameters by name.
    /// </summary>
    public class DataHeader
    {
        public DataHeader()
        {
            Parameters = new Dictionary<string, NameValueParameter>();
        }

        public Dictionary<string, NameValueParameter> Parameters { get; private set; }
    }

    /// <summary>
    /// The header of a CEL file, its levels by id.
    /// </summary>
    public class CalvinData
    {
        public CalvinData()
        {
            DataHeaderLevels = new Dictionary<string, DataHeader>();
        }

        public Dictionary<string, DataHeader> DataHeaderLevels { get; private set; }
    }

    public static class CalvinProcessor
    {
        /// <summary>
        /// Reads the header of a CEL file from the stream, and closes the stream.
        /// </summary>
        public static void OpenCalvinData(Stream stream, out CalvinData calvinData)
        {
            calvinData = new CalvinData();
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split('\t');
                    if (fields.Length < 3)
                    {
                        continue;
                    }

                    DataHeader header;
                    if (!calvinData.DataHeaderLevels.TryGetValue(fields[0], out header))
                    {
                        header = new DataHeader();
                        calvinData.DataHeaderLevels.Add(fields[0], header);
                    }
                    header.Parameters[fields[1]] = new NameValueParameter(fields[2]);
                }
            }
        }
    }
}
