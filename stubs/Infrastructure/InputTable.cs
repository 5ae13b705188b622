// Stand-in for the host framework's input table (Zensaro.AnalysisApplication.Infrastructure): the
// columns of a workflow and the rows of files the user selected for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// The kinds of workflow column.
    /// </summary>
    public enum ColumnType
    {
        CELFile,
        ARRFile,
        Result,
        RefModelFile
    }

    /// <summary>
    /// One column of a workflow's input table, as the workflow file defines it.
    /// </summary>
    public class InputColumn
    {
        public InputColumn(string columnName, string displayName, ColumnType columnType, int displayIndex, bool isOptional,
            string relatedColumnName, string[] extensions, bool requireLock, bool isPrimaryResult, string analysis)
        {
            ColumnName = columnName;
            DisplayName = displayName;
            ColumnType = columnType;
            DisplayIndex = displayIndex;
            IsOptional = isOptional;
            RelatedColumnName = relatedColumnName;
            Extensions = extensions;
            RequireLock = requireLock;
            IsPrimaryResult = isPrimaryResult;
            Analysis = analysis;
        }

        public string ColumnName { get; private set; }

        public string DisplayName { get; private set; }

        public ColumnType ColumnType { get; private set; }

        /// <summary>
        /// Position among the shown columns; -1 for a hidden column.
        /// </summary>
        public int DisplayIndex { get; private set; }

        public bool IsOptional { get; private set; }

        /// <summary>
        /// Name of the column that belongs with this one, such as the ARR column of a CEL column.
        /// </summary>
        public string RelatedColumnName { get; private set; }

        /// <summary>
        /// File extensions of the column, each with its dot.
        /// </summary>
        public string[] Extensions { get; private set; }

        public bool RequireLock { get; private set; }

        public bool IsPrimaryResult { get; private set; }

        /// <summary>
        /// The analysis a result column belongs to.
        /// </summary>
        public string Analysis { get; private set; }
    }

    /// <summary>
    /// One row of an input table. Values are kept by column name, so columns that share a name
    /// share the value.
    /// </summary>
    public class InputRow
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Gets the value of the column, or null when none is set.
        /// </summary>
        public string this[InputColumn column]
        {
            get
            {
                string value;
                return _values.TryGetValue(column.ColumnName, out value) ? value : null;
            }
            set
            {
                _values[column.ColumnName] = value;
            }
        }

        internal InputRow Copy()
        {
            InputRow copy = new InputRow();
            foreach (KeyValuePair<string, string> pair in _values)
            {
                copy._values.Add(pair.Key, pair.Value);
            }
            return copy;
        }
    }

    /// <summary>
    /// The columns of a workflow and the rows selected for it.
    /// </summary>
    public class InputTable
    {
        private InputRow[] _rows = new InputRow[0];

        public InputTable(List<InputColumn> columns)
        {
            Columns = columns;
        }

        public List<InputColumn> Columns { get; private set; }

        /// <summary>
        /// Gets or sets the rows; setting them raises <see cref="TableUpdated" />.
        /// </summary>
        public InputRow[] Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
                if (TableUpdated != null)
                {
                    TableUpdated();
                }
            }
        }

        public event Action TableUpdated;

        /// <summary>
        /// Copies the table, so that later changes to either leave the other as it is.
        /// </summary>
        public object Clone()
        {
            return new InputTable(new List<InputColumn>(Columns)) { _rows = _rows.Select(r => r.Copy()).ToArray() };
        }
    }
}
