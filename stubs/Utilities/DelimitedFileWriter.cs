// Stand-in for the host's batch file writer (Utilities): writes a tab-delimited file whose first
// line names the columns, then one line a row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utilities
{
    public class DelimitedFileWriter
    {
        public string FileFullName { get; set; }

        /// <summary>
        /// Why the last write failed.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Writes the column names, then row i of the file from entry i of each column's values.
        /// </summary>
        /// <returns>False, with <see cref="Message" />, when the file cannot be written.</returns>
        public bool Write(IList<KeyValuePair<string, IList<string>>> columns)
        {
            var lines = new List<string> { string.Join("\t", columns.Select(c => c.Key)) };
            int rowCount = columns.Count == 0 ? 0 : columns.Max(c => c.Value.Count);
            for (int i = 0; i < rowCount; i++)
            {
                lines.Add(string.Join("\t", columns.Select(c => i < c.Value.Count ? c.Value[i] : string.Empty)));
            }

            try
            {
                File.WriteAllLines(FileFullName, lines);
                Message = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Message = string.Format("The file {0} cannot be written: {1}", FileFullName, ex.Message);
                return false;
            }
        }
    }
}
