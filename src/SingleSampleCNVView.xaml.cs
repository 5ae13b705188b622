/*
 * Hosts the single-sample CNV user control and loads its XAML layout when it is constructed.
 */
using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// Interaction logic for SingleSampleCNVView.xaml
    /// </summary>
    public partial class SingleSampleCNVView : UserControl
    {
        public SingleSampleCNVView()
        {
            InitializeComponent();
        }
    }
}
