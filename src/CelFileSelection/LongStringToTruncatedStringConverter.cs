/*
 * Shortens text so that it fits the usable width of a TextBlock. Each pass cuts characters out of
 * the middle and puts an ellipsis there, then measures the text again with the block's font.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    public class LongStringToTruncatedStringConverter : IMultiValueConverter
    {
        private const string _ellipses = "...";

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // While any binding is not yet resolved, the unset value is passed on instead of a
            // result.
            if (values.Any(v => v == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            string text = (string)values[0];
            if (string.IsNullOrEmpty(text))
            {
                return DependencyProperty.UnsetValue;
            }

            TextBlock textBlock = values[1] as TextBlock;

            // The bound width minus the left and right padding gives the space the text can use.
            double actualWidth = ((double)values[2]) - textBlock.Padding.Left - textBlock.Padding.Right;
            if (actualWidth <= 0) return string.Empty; // the cell is too small to show anything

            // The loop ends once the text is no longer than the ellipsis itself, so a very narrow
            // cell can still get text wider than the space.
            while (text.Length > _ellipses.Length && GetTextWidth(text, textBlock) > actualWidth)
            {
                text = GetTrimmedText(text, text.Length - 1);
            }

            return text;
        }

        private double GetTextWidth(string text, TextBlock textBlock)
        {
            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, null)
                {
                    MaxLineCount = 1
                };

            return formattedText.Width;
        }

        private string GetTrimmedText(string text, int length)
        {
            // The result is three characters shorter than the input. For example, 20 characters
            // keep the first 7, add "..." and keep the last 7, giving 17.
            return new string(text.Take(text.Length/2 - 3).ToArray()) + _ellipses + new string(text.Skip(text.Length/2 + 3).ToArray());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
