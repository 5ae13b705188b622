/*
 * Changes the table's selected attribute and returns an action that restores the previous
 * attribute, which gives undo and redo in one type.
 */
namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Sets the selected attribute from the column filter drop down.
    /// </summary>
    internal class SetSelectedAttributeAction : ITableAction
    {
        private readonly string _selectedAttribute;

        public SetSelectedAttributeAction(string selectedAttribute)
        {
            _selectedAttribute = selectedAttribute;
        }

        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            string oldAttribute = tableVM.SelectedAttribute;
            tableVM.SetSelectedAttribute(_selectedAttribute);

            return new SetSelectedAttributeAction(oldAttribute);
        }
    }
}
