/*
 * Sorts the files of a single column, by file name or by a named attribute, without moving the
 * other columns. The sort is turned into a permutation, which is applied by InternalSortAction. It
 * is grouped with SetSortDirectionAction, so the returned undo puts back both the old order and
 * the old sort direction.
 */
using Zensaro.WorkflowFramework;
using System;
using System.ComponentModel;
using System.Linq;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    internal class SortColumnAction : ITableAction
    {
        private readonly ColumnViewModel _column;
        private readonly ListSortDirection _direction;
        private readonly string _attributeName;

        public SortColumnAction(ColumnViewModel column, ListSortDirection direction, string attributeName)
        {
            _column = column;
            _direction = direction;
            _attributeName = attributeName;
        }

        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            if (tableVM.Rows.Count < 2)
            {
                // An empty or single-row table throws here rather than doing nothing.
                throw new Exception("SortColumnAction can only be performed when there are at least two rows.");
            }

            SortLocation[] locations = new SortLocation[tableVM.Rows.Count];
            int sortIndex = 0;
            foreach (CelFileViewModel celFile in tableVM.Rows.Select(r => r[_column.CelFileIndex]))
            {
                // NewSortOrder is only a placeholder of -1 until the sorted positions are assigned
                // below.
                locations[sortIndex] = new SortLocation(sortIndex, -1, celFile);
                sortIndex++;
            }


            // A blank attribute name means the file name column, which is compared in lower case.
            if (string.IsNullOrWhiteSpace(_attributeName))
            {
                // The column to sort is the filename column, so we are sorting by file name
                locations = (_direction == ListSortDirection.Ascending ?
                    locations.OrderBy(s => s.CelFile.FileName.ToLower(), new AlphaNumericComparer(true)) :
                    locations.OrderByDescending(s => s.CelFile.FileName.ToLower(), new AlphaNumericComparer(false))).ToArray();
            }
            else
            {
                // We are sorting by attribute value
                locations = _direction == ListSortDirection.Descending ?
                    locations.OrderByDescending(s => s.CelFile.Attributes[_attributeName], new AlphaNumericComparer(false)).ToArray() :
                    locations.OrderBy(s => s.CelFile.Attributes[_attributeName], new AlphaNumericComparer(true)).ToArray();
            }

            sortIndex = 0;
            while (sortIndex < locations.Length)
            {
                // Each entry's new order is its position in the sorted array.
                locations[sortIndex].NewSortOrder = sortIndex;
                sortIndex++;
            }

            AggregatedAction action = new AggregatedAction();
            // Ordering by original row gives, for each row, the row its file moves to. For
            // example, files [c, a, b] sorted ascending become a=0, b=1, c=2, so the array is [2,
            // 0, 1].
            action.Add(new InternalSortAction(locations.OrderBy(s => s.OriginalSortOrder).Select(s => s.NewSortOrder).ToArray(), _column.CelFileIndex));
            // The direction is set after the files are sorted, so the column's fingerprint records
            // the sorted order.
            action.Add(new SetSortDirectionAction(_column, _direction));

            return action.PerformAction(tableVM);
        }

        private class InternalSortAction : ITableAction
        {
            private readonly int[] _sortOrder;
            private readonly int _columnIndex;

            public InternalSortAction(int[] sortOrder, int columnIndex)
            {
                _sortOrder = sortOrder;
                _columnIndex = columnIndex;
            }

            public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
            {
                int sortIndex = 0;
                // This assumes _sortOrder has one entry for each current row.
                SortLocation[] sortLocations = new SortLocation[tableVM.Rows.Count];
                foreach (CelFileViewModel celFile in tableVM.Rows.Select(r => r[_columnIndex]))
                {
                    sortLocations[sortIndex] = new SortLocation(sortIndex, _sortOrder[sortIndex], celFile);
                    sortIndex++;
                }
                sortLocations = sortLocations.OrderBy(s => s.NewSortOrder).ToArray();

                sortIndex = 0;
                while (sortIndex < tableVM.Rows.Count)
                {
                    tableVM.Rows[sortIndex][_columnIndex] = sortLocations[sortIndex].CelFile;
                    sortIndex++;
                }

                // After ordering, position k holds the original row of the file now in row k, so
                // this array moves every file back to where it was.
                return new InternalSortAction(sortLocations.Select(s => s.OriginalSortOrder).ToArray(), _columnIndex);
            }
        }

        private class SortLocation
        {
            public int OriginalSortOrder, NewSortOrder;
            public CelFileViewModel CelFile;

            public SortLocation(int originalOrder, int newOrder, CelFileViewModel celFile)
            {
                OriginalSortOrder = originalOrder;
                NewSortOrder = newOrder;
                CelFile = celFile;
            }
        }
    }
}
