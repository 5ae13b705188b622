/*
 * Multi-binding converter that expects a cel file and the selection table, in that order, and
 * yields that cel file's value for the table's currently selected attribute. Any other input, or
 * no selected attribute, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    class AttributeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                CelFileViewModel celFile = values[0] as CelFileViewModel;
                CelFileSelectionTableViewModel table = values[1] as CelFileSelectionTableViewModel;
                // Both casts must succeed and an attribute must be chosen, because the selected
                // attribute name is the key for the lookup.
                if (celFile != null && table != null && !string.IsNullOrEmpty(table.SelectedAttribute))
                {
                    return celFile.Attributes[table.SelectedAttribute];
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way, so values are never written back.
            throw new NotSupportedException();
        }
    }
}
