/*
 * Keeps an input table for a workflow and rebuilds it from database column definitions whenever
 * the analysis type changes to a non-null value, then tells bindings that IsEnabled may have
 * changed. HaveSameItems compares two column sets by name, counting only CEL file columns whose
 * display index is not -1 and reference-model columns.
 */
using System.Linq;
using System.Collections.Generic;
using Unity;
using Microsoft.Practices.Prism.Events;
using Zensaro.AnalysisApplication.ViewModel;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.WorkflowFramework;
using Zensaro.Calvin.Parameter;
using System;
using System.Collections;
using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    internal abstract class OncoWorkflowViewModel : WorkflowViewModel
    {
        /// <summary>
        /// Stays null until an analysis type is first set, and keeps its last table if the type
        /// later becomes null.
        /// </summary>
        private InputTable _inputTable;

        #region Properties

        public InputTable Table
        {
            get
            {
                return _inputTable;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return CurrentAnalysisType != null;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OncoWorkflowViewModel" /> class.
        /// </summary>
        /// 
        /// <param name="container">
        /// Unity container.
        /// </param>
        /// <param name="eventAggregator">
        /// Prism event aggregator.
        /// </param>
        public OncoWorkflowViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
        }
        #endregion

        /// <summary>
        /// The base handler runs first, and the notification is raised whether or not a new table
        /// was built.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            base.OnAnalysisTypeChanged();

            if (CurrentAnalysisType != null)
            {
                DBWorkflowDataAccess accessor = new DBWorkflowDataAccess();
                // The analysis type's DbName selects which data source's columns form the table.
                List<InputColumn> tableColumns = accessor.GetDataSourceColumns(CurrentAnalysisType.DbName);

                _inputTable = new InputTable(tableColumns);
            }

            OnPropertyChanged("IsEnabled");
        }

        internal bool HaveSameItems(IEnumerable<InputColumn> self, IEnumerable<InputColumn> other)
        {
            // Hidden CEL file columns (DisplayIndex -1) and columns of any other type are ignored
            // on both sides.
            self = self.Where(c => (c.ColumnType == ColumnType.CELFile && c.DisplayIndex != -1) || (c.ColumnType == ColumnType.RefModelFile));
            other = other.Where(c => (c.ColumnType == ColumnType.CELFile && c.DisplayIndex != -1) || (c.ColumnType == ColumnType.RefModelFile));

            // Counts are taken after filtering, so differing numbers of relevant columns fail at
            // once.
            if (self.Count() != other.Count())
            {
                return false;
            }

            // Names are checked in both directions but not per occurrence, so {A, A, B} and {A, B,
            // B} pass as equal.
            var haveSameItems = self.FirstOrDefault(s => !other.Select(o => o.ColumnName).Contains(s.ColumnName));
            if (haveSameItems != null)
            {
                return false;
            }

            haveSameItems = other.Where(o => !self.Select(s => s.ColumnName).Contains(o.ColumnName)).FirstOrDefault();
            if (haveSameItems != null)
            {
                return false;
            }

            return true;
        }
    }
}
