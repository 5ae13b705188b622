using System;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Runs a list of actions as one step. Its undo is itself an aggregate of each child's undo.
    /// </summary>
    internal class AggregatedAction : List<ITableAction>, ITableAction
    {
        public AggregatedAction()
        {
        }

        public AggregatedAction(IEnumerable<ITableAction> actions)
            : base(actions)
        {
        }

        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            List<ITableAction> undoActions = new List<ITableAction>(Count);
            foreach (ITableAction action in this)
            {
                undoActions.Add(action.PerformAction(tableVM));
            }

            // We performed the actions in order, so to undo properly, we should do them in reverse order
            undoActions.Reverse();

            // Example: running A then B gives an undo that runs undo(B) and then undo(A).
            return new AggregatedAction(undoActions);
        }
    }
}
