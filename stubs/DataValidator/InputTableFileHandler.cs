// Stand-in for the host's batch file reader (Zensaro.Data.Common.DataValidator). A batch file is
// tab-delimited: its first line names the columns (InputColumn.ColumnName), then one line a row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.Data.Common.DataValidator
{
    public static class InputTableFileHandler
    {
        /// <summary>
        /// Reads the rows of a batch file into rows of the given columns. A value that ends in one of
        /// its column's extensions loses it, as the input table keeps its paths.
        /// </summary>
        /// <param name="fileName">Path of the batch file.</param>
        /// <param name="columns">The columns the file may hold.</param>
        /// <param name="data">The rows read.</param>
        /// <param name="message">
        /// Why the file could not be read; or, on success, the header names that match no column.
        /// </param>
        /// <returns>False when the file cannot be read or its header names none of the columns.</returns>
        public static bool ReadInputFile(string fileName, IEnumerable<InputColumn> columns, out IEnumerable<InputRow> data, out string message)
        {
            data = Enumerable.Empty<InputRow>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            }
            catch (Exception ex)
            {
                message = string.Format("The batch file {0} cannot be read: {1}", fileName, ex.Message);
                return false;
            }

            string[] header = lines.Length > 0 ? lines[0].Split('\t') : new string[0];
            InputColumn[] headerColumns = header
                .Select(h => columns.FirstOrDefault(c => c.ColumnName.Equals(h.Trim(), StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            if (headerColumns.All(c => c == null))
            {
                message = string.Format("The batch file {0} names none of the columns {1}.", fileName, string.Join(", ", columns.Select(c => c.ColumnName)));
                return false;
            }

            var rows = new List<InputRow>();
            foreach (string line in lines.Skip(1))
            {
                string[] values = line.Split('\t');
                var row = new InputRow();
                for (int i = 0; i < headerColumns.Length && i < values.Length; i++)
                {
                    InputColumn column = headerColumns[i];
                    if (column != null)
                    {
                        string value = values[i].Trim();
                        string extension = column.Extensions.FirstOrDefault(e => value.EndsWith(e, StringComparison.OrdinalIgnoreCase));
                        row[column] = extension == null ? value : value.Substring(0, value.Length - extension.Length);
                    }
                }
                rows.Add(row);
            }

            string[] ignored = header.Where((h, i) => headerColumns[i] == null).ToArray();
            message = ignored.Length == 0 ? string.Empty : string.Format("These columns of the batch file were ignored: {0}", string.Join(", ", ignored));
            data = rows;
            return true;
        }
    }
}
