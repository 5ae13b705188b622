/*
 * Keeps a set of distinct column keys and raises ColumnAdded only when a key not already present
 * is registered. Clear empties the set without raising the event.
 */
using System;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    class AttributeColumns
    {
        HashSet<string> _columns;

        public AttributeColumns()
        {
            _columns = new HashSet<string>();
        }

        public IEnumerable<string> ColumnKeys
        {
            get
            {
                // This returns the live set, not a copy, so a key registered while a caller is
                // still enumerating invalidates that enumeration.
                return _columns;
            }
        }

        public void Clear()
        {
            if (_columns != null)
            {
                _columns.Clear();
            }
        }

        /// <summary>
        /// Registering a key that is already present does nothing and raises no event.
        /// </summary>
        public void RegisterColumnIfNotAdded(string columnKey)
        {
            if (!_columns.Contains(columnKey))
            {
                _columns.Add(columnKey);
                if (ColumnAdded != null)
                {
                    ColumnAdded();
                }
            }
        }
        public event Action ColumnAdded;

    }
}
