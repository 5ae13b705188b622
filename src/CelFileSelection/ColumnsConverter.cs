/*
 * Builds and attaches the columns of the CEL file selection grid. ColumnViewModelConverter takes a
 * list of column view models plus the table view and produces a new set of DataGridColumns, where
 * input columns show the row's CEL file at a given index and result columns show an editable,
 * truncated result file name. DataGridColumnsExtension is an attached property that copies such a
 * collection into a DataGrid's own Columns and then mirrors later adds and removes. FixedSizeStack
 * is a last-in-first-out store that discards its oldest item once it reaches capacity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Class that converts an array of two objects (namely, an <see cref="IEnumerable{ColumnViewModel}"/> and
    /// a <see cref="CelFileSelectionTableView"/>) and returns a set of WPF <see cref="DataGridColumn"/>s.
    /// 
    /// The converter uses the headers given in the IEnumerable and binds the cells to corresponding column in the table view.
    /// </summary>
    internal class ColumnViewModelConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // An empty collection is returned rather than null when the inputs don't match, so the
            // attached Columns property still receives a collection and clears the grid's columns.
            ObservableCollection<DataGridColumn> dataGridColumns = new ObservableCollection<DataGridColumn>();
            // The order of the multi-binding matters: index 0 must be the column view models and
            // index 1 the table view; any other count yields no columns.
            if (values != null && values.Length == 2)
            {
                // two inputs: the column view models and the table view
                var columnHeaders = values[0] as IEnumerable<ColumnViewModel>;
                var view = values[1] as CelFileSelectionTableView;

                // Each column gets an equal share of the view's width minus 40, e.g. ActualWidth
                // 440 with 4 columns gives (440 - 40) / 4 = 100. The width is read once here, so
                // it only changes when the binding converts again.
                if (columnHeaders != null && view != null)
                {
                    // compute the width of each header
                    double colWidth = (view.ActualWidth - 40) / columnHeaders.Count();

                    // FindResource searches up from the view and throws if the key isn't found;
                    // the "as" cast leaves the style null if the resource isn't a Style.
                    Style headerStyle = view.FindResource("ColumnHeaderStyleKey") as Style;
                    foreach (var columnViewModel in columnHeaders)
                    {
                        // Only input and result columns produce a DataGrid column; any other type
                        // is skipped but still counted in the width division above.
                        switch (columnViewModel.ColumnType)
                        {
                            case ColumnViewModelType.InputColumn:
                                var col = new DataGridTemplateColumn();
                                // The header is the column view model itself, so the header style
                                // works against its properties.
                                col.Header = columnViewModel;
                                col.CellStyle = view.FindResource("DragDropCellStyleKey") as Style;

                                DataTemplate dt =
                                    new DataTemplate(typeof (CelFileSelectionRowViewModel));
                                FrameworkElementFactory celFilePresenter = new FrameworkElementFactory(typeof (ContentPresenter));
                                // The binding path indexes the row view model, e.g. CelFileIndex 2
                                // gives ".[2]", which calls the row's indexer with 2 and shows
                                // that CEL file.
                                celFilePresenter.SetBinding(ContentPresenter.ContentProperty,
                                                            new Binding(".[" + columnViewModel.CelFileIndex + "]"));

                                // A ContentPresenter is used so the indexed object is displayed
                                // through whatever data template matches its type.
                                dt.VisualTree = celFilePresenter;

                                col.Width = colWidth;
                                col.CellTemplate = dt;
                                col.CanUserReorder = true;
                                col.CanUserSort = true;
                                col.IsReadOnly = true;
                                // Sorting uses the same indexer path as the cell binding, so rows
                                // sort by the value shown in this column.
                                col.SortMemberPath = ".[" + columnViewModel.CelFileIndex + "]";
                                col.HeaderStyle = headerStyle;
                                dataGridColumns.Add(col);
                                break;
                            case ColumnViewModelType.ResultColumn:
                                // The result cell style is based on the shared cell style, with a
                                // Gainsboro background that the trigger turns gray whenever the
                                // row's HighlightResultFileName is true.
                                var style = new Style(typeof(DataGridCell), view.FindResource("CellStyleKey") as Style);
                                style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.Gainsboro));
                                var dataTrigger = new DataTrigger { Binding = new Binding("HighlightResultFileName"), Value = true, Setters = { new Setter(DataGridCell.BackgroundProperty, Brushes.Gray) } };
                                style.Triggers.Add(dataTrigger);

                                dataGridColumns.Add(CreateResultFileNameColumn(columnViewModel, colWidth, style, headerStyle));
                                break;
                        }
                    }
                }
            }

            return dataGridColumns;
        }

        /// <summary>
        /// Creates a result column to display and allow changing the result file name.
        /// </summary>
        /// <param name="column">The column view model associated with the column</param>
        /// <param name="width">The column width</param>
        /// <param name="cellStyle">The column cell style</param>
        /// <param name="headerStyle">The column header style</param>
        /// <returns></returns>
        private DataGridColumn CreateResultFileNameColumn(ColumnViewModel column, double width, Style cellStyle, Style headerStyle)
        {
            // The display template shows the final file name through a truncating converter that
            // also receives the TextBlock itself and the enclosing cell's ActualWidth, so the text
            // is recomputed as the cell is resized.
            var cellTemplate = new DataTemplate(typeof (TextBlock));
            var visualTree = new FrameworkElementFactory(typeof (TextBlock));
            visualTree.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            visualTree.SetValue(TextBlock.PaddingProperty, new Thickness(3, 0, 3, 0));
            visualTree.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
            MultiBinding binding = new MultiBinding { Converter = new LongStringToTruncatedStringConverter() };
            binding.Bindings.Add(new Binding("ResultFileName.FinalFileName"));
            // RelativeSource.Self binds to the TextBlock being created.
            binding.Bindings.Add(new Binding {RelativeSource = RelativeSource.Self});
            binding.Bindings.Add(new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof (DataGridCell)
                },
                Path = new PropertyPath("ActualWidth")
            });
            visualTree.SetBinding(TextBlock.TextProperty, binding);
            cellTemplate.VisualTree = visualTree;

            // The editing template binds FileName, not FinalFileName, so the user edits the base
            // name while the display shows the final one.
            var  cellEditTemplate = new DataTemplate(typeof (TextBox));
            var cellEditTree = new FrameworkElementFactory(typeof(TextBox));
            cellEditTree.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            cellEditTree.SetValue(TextBox.PaddingProperty, new Thickness(0));
            cellEditTree.SetValue(TextBox.MarginProperty, new Thickness(0));
            cellEditTree.SetValue(TextBox.ForegroundProperty, Brushes.Black);
            // With LostFocus the source only receives the typed name when the text box loses
            // focus, not on each keystroke.
            cellEditTree.SetBinding(TextBox.TextProperty, new Binding("ResultFileName.FileName") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            // The Loaded handler runs each time an editing text box is created for a cell.
            cellEditTree.AddHandler(TextBox.LoadedEvent, new RoutedEventHandler(TextBox_Loaded));
            cellEditTemplate.VisualTree = cellEditTree;

            // Unlike input columns, this column is editable and can't be sorted.
            var col = new DataGridTemplateColumn
                          {
                              Width = width,
                              IsReadOnly = false,
                              CanUserSort = false,
                              Header = column,
                              CellTemplate = cellTemplate,
                              CellEditingTemplate = cellEditTemplate,
                              CellStyle = cellStyle,
                              HeaderStyle = headerStyle
                          };
            return col;
        }

        /// <summary>
        /// Focusing and selecting all text when the editor loads lets the first keystroke replace
        /// the whole existing name.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                ((TextBox) sender).Focus();
                ((TextBox) sender).SelectAll();
            }
        }

        /// <summary>
        /// The converter is one-way; the grid never writes columns back to the view models.
        /// </summary>
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #region DataGridColumnsExtension
    /// <summary>
    /// DataGrid extension to bind collection of DataGridColumn.
    /// It is very helpful so as to make sure there is no circular reference.
    /// </summary>
    public static class DataGridColumnsExtension
    {
        #region Static fields and constructors

        /// <summary>
        /// Register Columns as a DependencyProperty for DataGrid, when the columns collection changed, update DataGrid columns.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.RegisterAttached(
                "Columns",
                typeof(ObservableCollection<DataGridColumn>),
                typeof(DataGridColumnsExtension),
                new UIPropertyMetadata(
                    new ObservableCollection<DataGridColumn>(),
                    OnDataGridColumnsPropertyChanged));
        #endregion

        #region Methods
        /// <summary>
        /// Get ObservableCollection(Of DataGridColumn) attach to DataGridColumnsProperty dependency property.
        /// </summary>
        /// <param name="obj">Dependency Object.</param>
        /// <returns>Return value.</returns>
        public static ObservableCollection<DataGridColumn> GetColumns(DependencyObject obj)
        {
            // The cast fails if a value other than a column collection was stored under this
            // property.
            return (ObservableCollection<DataGridColumn>)obj.GetValue(ColumnsProperty);
        }

        /// <summary>
        /// Set ObservableCollection(Of DataGridColumn) attach to DataGridColumnsProperty dependency property.
        /// </summary>
        /// <param name="obj">Dependency Object.</param>
        /// <param name="value">Value to be set, here use a collection of DataGridColumn.</param>
        public static void SetColumns(DependencyObject obj, ObservableCollection<DataGridColumn> value)
        {
            obj.SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// When dependency property change, update DataGrid columns collection.
        /// </summary>
        /// <param name="d">DependencyObject instance.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnDataGridColumnsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The exact type check means classes derived from DataGrid are ignored.
            if (d.GetType() == typeof(DataGrid))
            {
                DataGrid myGrid = (DataGrid)d;
                var newValue = (ObservableCollection<DataGridColumn>)e.NewValue;
                // A null new value leaves the grid's existing columns untouched.
                if (null != newValue)
                {
                    // The grid's columns are replaced by the new collection's contents, in the
                    // collection's order.
                    myGrid.Columns.Clear();
                    if (null != newValue && newValue.Count > 0)
                    {
                        foreach (var column in newValue)
                        {
                            myGrid.Columns.Add(column);
                        }
                    }

                    // For the subsequent changes of the columns.
                    newValue.CollectionChanged +=
                        delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
                        {
                            // Add new columns.
                            if (null != args.NewItems)
                            {
                                // Added columns are appended to the end of the grid, whatever
                                // their index in the source collection.
                                foreach (var column in args.NewItems.Cast<DataGridColumn>())
                                {
                                    myGrid.Columns.Add(column);
                                }
                            }

                            // Remove the old columns.
                            if (null != args.OldItems)
                            {
                                foreach (var column in args.OldItems.Cast<DataGridColumn>())
                                {
                                    // Removal is by column instance, so only columns that were
                                    // copied in from the collection are matched.
                                    myGrid.Columns.Remove(column);
                                }
                            }
                        };
                }
            }
        }
        #endregion
    }
    #endregion
   

    /// <summary>
    /// Holds at most the given number of items; pushing onto a full stack drops the oldest. For
    /// example, with size 3, pushing a, b, c, d leaves b, c, d and Pop returns d.
    /// </summary>
    internal class FixedSizeStack<T> 
    {
        private readonly int _size;
        private readonly List<T> _items; 

        public FixedSizeStack(int size)
        {
            // A capacity below 1 is rejected so Push always has room after its removal step.
            if (size < 1)
            {
                throw new ArgumentException("size cannot be less than 1");
            }
            _size = size;
            _items = new List<T>(size);
        }

        public void Push(T item)
        {
            // The oldest item sits at index 0 and the newest at the end, so removing index 0
            // discards the oldest.
            if (_items.Count == _size)
            {
                _items.RemoveAt(0);
            }
            _items.Add(item);
        }

        /// <summary>
        /// Popping an empty stack returns default(T) instead of throwing, so a caller can't tell an
        /// empty stack from a stored default value.
        /// </summary>
        public T Pop()
        {
            if (_items.Count > 0)
            {
                var item = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                return item;
            }
            return default(T);
        }

        public int Count
        {
            get { return _items.Count; }
        }
    }
}
