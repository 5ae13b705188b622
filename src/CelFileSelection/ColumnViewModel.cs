/*
 * Presents one input column of the CEL file table: it exposes the column's names, commands and
 * file extension, and tracks the column's current sort direction. When a direction is set, it also
 * stores a hash of the column's file paths at that moment. Callers can later pass the current
 * entries to HasColumnChanged to learn whether the column still holds the same files in the same
 * order as when it was sorted.
 */
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.WorkflowFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    internal class ColumnViewModel : ViewModelBase
    {
        #region Fields

        private readonly InputColumn _column;

        private readonly InputColumn _arrColumn;
        /// <summary>
        /// A null value means the column is not currently sorted.
        /// </summary>
        private ListSortDirection? _sortDirection;

        /// <summary>
        /// Fingerprint of the column's file paths, taken the last time a non-null sort direction
        /// was set.
        /// </summary>
        private int _sortHashCode;

        #endregion

        #region Properties

        public InputColumn Column
        {
            get
            {
                return _column;
            }
        }

        public InputColumn ArrColumn
        {
            get
            {
                return _arrColumn;
            }
        }

        public string ColumnName
        {
            get
            {
                return _column.ColumnName;
            }
        }

        public string ColumnDisplayName
        {
            get
            {
                return _column.DisplayName;
            }
        }

        public int CelFileIndex { get; private set; }

        public string Extension { get; private set; }

        public ColumnViewModelType ColumnType { get; private set; }

        public ICommand Command { get; private set; }

        public ICommand AddFilesCommand { get; private set; }

        public ListSortDirection? SortDirection
        {
            get
            {
                return _sortDirection;
            }
        }

        #endregion

        /// <summary>
        /// Returns true when the joined file paths of the given entries hash to a different value
        /// than the stored fingerprint, for example after a file was added, removed or reordered.
        /// </summary>
        public bool HasColumnChanged(IEnumerable<CelFileViewModel> columnEntries)
        {
            int currentHashCode = ComputeHashCode(columnEntries);

            return !(_sortHashCode == currentHashCode);
        }

        public void SetSortDirection(ListSortDirection? sortDirection, IEnumerable<CelFileViewModel> columnEntries)
        {
            _sortDirection = sortDirection; // Must happen before OnPropertyChanged as new direction info is used to
                                            // determine column sort icons.
            OnPropertyChanged("SortDirection");

            // The entries are read only for a non-null direction, so callers may pass null when
            // clearing the sort; clearing keeps the old fingerprint.
            if (_sortDirection != null)
            {
                _sortHashCode = ComputeHashCode(columnEntries);
            }
        }

        private int ComputeHashCode(IEnumerable<CelFileViewModel> columnEntries)
        {
            // Joining in order makes the hash order-sensitive, so "a,b" and "b,a" give different
            // fingerprints.
            string fullPath = string.Join(",", columnEntries.Select(c => c.FilePath));

            return fullPath.GetHashCode();
        }

        public ColumnViewModel(InputColumn column, InputColumn arrColumn, int celFileIndex, ColumnViewModelType columnType, string extension,
            Action<ColumnViewModel> addFilesAction, ICommand command)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException("column");
            }

            _column = column;
            _arrColumn = arrColumn;
            CelFileIndex = celFileIndex;
            Command = command;
            ColumnType = columnType;
            Extension = extension;
            // Without an add-files action, AddFilesCommand stays null.
            if (addFilesAction != null)
            {
                AddFilesCommand = new GenericCommand<ColumnViewModel>(addFilesAction, null);
            }
        }
    }
}
