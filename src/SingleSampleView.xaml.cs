/*
 * Code-behind for a WPF user control whose only logic is loading its XAML-declared layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
	/// <summary>
	///     Interaction logic for SingleSampleView.xaml
	/// </summary>
	public partial class SingleSampleView : System.Windows.Controls.UserControl
	{
		#region Initialization

		public SingleSampleView()
		{
			// Builds the elements declared in the XAML; without this call the control shows
			// nothing.
			InitializeComponent();
       
        }
		#endregion
	}
}
