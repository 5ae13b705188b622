/*
 * Tests the workflow base class through a small subclass with no view and a submit that returns
 * false, built on a container that holds only a logger and a system configuration. One test sets
 * and clears the analysis type, then checks IsEnabled, its change notice and the table built from
 * the workflow file. The other test checks how HaveSameItems compares two column lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Unity;
using Xunit;
using Zensaro.AnalysisApplication.Host;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.ViewModel;
using Zensaro.Core.Common;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// The workflow base the three workflow view models share, through a subclass that builds no view.
    /// </summary>
    public class OncoWorkflowViewModelTests
    {
        private class WorkflowWithoutView : OncoWorkflowViewModel
        {
            public WorkflowWithoutView(IUnityContainer container)
                : base(container, new EventAggregator())
            {
            }

            public override object View
            {
                get { return null; }
            }

            /// <summary>
            /// Neither test submits, so OnSubmit only returns false with a null message.
            /// </summary>
            protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
            {
                message = null;
                return false;
            }
        }

        private static WorkflowWithoutView CreateWorkflow()
        {
            var container = new UnityContainer();
            container.RegisterInstance<ILogger>(new Logger());
            container.RegisterInstance<ISystemConfigurationInfo>(new SystemConfigurationInfo());
            return new WorkflowWithoutView(container);
        }

        private static InputColumn Column(string name, ColumnType type, int displayIndex = 0)
        {
            // Each column gets its name as its display name, is required, and has no extensions,
            // related column or analysis. Only the type and display index vary between calls.
            return new InputColumn(name, name, type, displayIndex, false, null, new string[0], false, false, null);
        }

        [Fact]
        public void SettingTheAnalysisTypeBuildsTheTableFromTheWorkflowFileAndEnablesTheWorkflow()
        {
            WorkflowWithoutView workflow = CreateWorkflow();
            var changed = new List<string>();
            workflow.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            Assert.False(workflow.IsEnabled);

            workflow.CurrentAnalysisType = new AnalysisType
            {
                ArrayType = "OncoScan", DbName = Path.Combine(AppContext.BaseDirectory, TableFixture.ReferenceModelWorkflow)
            };

            Assert.True(workflow.IsEnabled);
            Assert.Contains("IsEnabled", changed);
            // The table's columns come from the reference-model workflow file in this order.
            Assert.Equal(new[] { "ATChannelCelFile", "ATChannelArrFile", "GCChannelCelFile", "GCChannelArrFile" }, workflow.Table.Columns.Select(c => c.ColumnName));
            InputTable table = workflow.Table;

            // Clearing the analysis type disables the workflow but keeps the same table instance.
            workflow.CurrentAnalysisType = null;
            Assert.False(workflow.IsEnabled);
            Assert.Same(table, workflow.Table);
        }

        [Fact]
        public void HaveSameItemsComparesTheShownCelColumnsAndTheReferenceModelColumnsByName()
        {
            WorkflowWithoutView workflow = CreateWorkflow();
            var self = new[] { Column("A", ColumnType.CELFile), Column("M", ColumnType.RefModelFile), Column("X", ColumnType.Result) };

            // The first comparison matches despite its different order, because column H, with
            // display index -1, is not compared, and neither is the Result column X. Dropping the
            // reference-model column, or naming the CEL column B, makes the lists differ.
            Assert.True(workflow.HaveSameItems(self, new[] { Column("M", ColumnType.RefModelFile), Column("A", ColumnType.CELFile), Column("H", ColumnType.CELFile, -1) }));
            Assert.False(workflow.HaveSameItems(self, new[] { Column("A", ColumnType.CELFile) }));
            Assert.False(workflow.HaveSameItems(self, new[] { Column("B", ColumnType.CELFile), Column("M", ColumnType.RefModelFile) }));
        }
    }
}
