/*
 * Code-behind for the reference model generation user control, whose constructor only loads its
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// Interaction logic for RefModelGenerationView.xaml
    /// </summary>
    public partial class ReferenceModelGenerationView : UserControl
    {
        public ReferenceModelGenerationView()
        {
            InitializeComponent();
        }
    }
}
