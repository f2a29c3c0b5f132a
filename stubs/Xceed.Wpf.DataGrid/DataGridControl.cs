// Replacement of the grid vendor's Xceed.Wpf.DataGrid: a data grid over WPF's own DataGrid with
// the vendor's names (columns by field name, auto-created columns, selection events with a
// cancellable SelectionChanging) and its licence check, which accepts no key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    /// <summary>The vendor's licence check: this replacement accepts no key.</summary>
    public static class Licenser
    {
        public static string LicenseKey
        {
            get { return null; }
            set { throw new LicenseException(typeof(DataGridControl), null, "Xceed.Wpf.DataGrid: la chiave di licenza non è valida."); }
        }
    }

    public class SelectionInfo
    {
        public SelectionInfo(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public class DataGridSelectionChangedEventArgs : EventArgs
    {
        public DataGridSelectionChangedEventArgs(IList<SelectionInfo> selectionInfos)
        {
            SelectionInfos = selectionInfos;
        }

        public IList<SelectionInfo> SelectionInfos { get; private set; }
    }

    public class DataGridSelectionChangingEventArgs : CancelEventArgs
    {
        public DataGridSelectionChangingEventArgs(IList<SelectionInfo> selectionInfos)
        {
            SelectionInfos = selectionInfos;
        }

        public IList<SelectionInfo> SelectionInfos { get; private set; }
    }

    /// <summary>A column showing the FieldName property of each item.</summary>
    public class Column
    {
        private DataGridLength m_Width = DataGridLength.Auto;
        private bool m_bVisible = true;
        private int m_iVisiblePosition = -1;

        public string FieldName { get; set; }
        public object Title { get; set; }
        public DataTemplate CellContentTemplate { get; set; }

        internal DataGridColumn GridColumn { get; private set; }

        public DataGridLength Width
        {
            get { return GridColumn != null ? GridColumn.Width : m_Width; }
            set { m_Width = value; if (GridColumn != null) { GridColumn.Width = value; } }
        }

        public bool Visible
        {
            get { return GridColumn != null ? GridColumn.Visibility == Visibility.Visible : m_bVisible; }
            set { m_bVisible = value; if (GridColumn != null) { GridColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        }

        /// <summary>The column's place among the shown columns.</summary>
        public int VisiblePosition
        {
            get { return GridColumn != null ? GridColumn.DisplayIndex : m_iVisiblePosition; }
            set
            {
                m_iVisiblePosition = value;
                try
                {
                    if (GridColumn != null)
                    {
                        GridColumn.DisplayIndex = value;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }

        /// <summary>The value this column shows for item.</summary>
        public object GetCellValue(object item)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(item)[FieldName];
            return property != null ? property.GetValue(item) : null;
        }

        internal DataGridColumn CreateGridColumn()
        {
            if (CellContentTemplate != null)
            {
                var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(FieldName));
                presenter.SetValue(ContentPresenter.ContentTemplateProperty, CellContentTemplate);
                GridColumn = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = presenter }, SortMemberPath = FieldName };
            }
            else
            {
                GridColumn = new DataGridTextColumn { Binding = new Binding(FieldName) };
            }
            GridColumn.Header = Title ?? FieldName;
            GridColumn.Width = m_Width;
            GridColumn.Visibility = m_bVisible ? Visibility.Visible : Visibility.Collapsed;
            return GridColumn;
        }
    }

    /// <summary>
    /// Here a ContentControl whose content is a WPF DataGrid, and Columns is the XAML content; the
    /// vendor's DataGridControl is itself an ItemsControl.
    /// </summary>
    [ContentProperty("Columns")]
    public class DataGridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGridControl), new PropertyMetadata(null, (d, e) => ((DataGridControl)d).OnItemsSourceChanged()));

        private readonly System.Windows.Controls.DataGrid m_Grid = new System.Windows.Controls.DataGrid { AutoGenerateColumns = false, CanUserAddRows = false };
        private bool m_bRevertingSelection;

        public DataGridControl()
        {
            Columns.CollectionChanged += (s, e) => BuildGridColumns();
            m_Grid.SelectionChanged += OnGridSelectionChanged;
            Content = m_Grid;
        }

        public event EventHandler ItemsSourceChangeCompleted;
        public event EventHandler<DataGridSelectionChangingEventArgs> SelectionChanging;
        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<Column> Columns { get; } = new ObservableCollection<Column>();

        /// <summary>When true, a new items source gets one column for each simple property of its items.</summary>
        public bool AutoCreateColumns { get; set; } = true;

        public bool ReadOnly
        {
            get { return m_Grid.IsReadOnly; }
            set { m_Grid.IsReadOnly = value; }
        }

        /// <summary>
        /// Multiple is stored as Extended and reads back as Extended, while the vendor's grid keeps
        /// Multiple as a mode of its own.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return m_Grid.SelectionMode == DataGridSelectionMode.Single ? SelectionMode.Single : SelectionMode.Extended; }
            set { m_Grid.SelectionMode = value == SelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended; }
        }

        /// <summary>
        /// Stored only and never read by this grid, and the views here are empty; in the vendor's
        /// grid the view sets the layout and carries settings of its own.
        /// </summary>
        public Views.ViewBase View { get; set; } = new Views.TableView();

        public ItemCollection Items { get { return m_Grid.Items; } }

        public object SelectedItem
        {
            get { return m_Grid.SelectedItem; }
            set { m_Grid.SelectedItem = value; }
        }

        public IList SelectedItems { get { return m_Grid.SelectedItems; } }

        public void SelectAll()
        {
            m_Grid.SelectAll();
        }

        private void OnItemsSourceChanged()
        {
            m_Grid.ItemsSource = ItemsSource;
            if (AutoCreateColumns && ItemsSource != null)
            {
                Columns.Clear();
                foreach (PropertyDescriptor property in GetItemProperties(ItemsSource))
                {
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal))
                    {
                        Columns.Add(new Column { FieldName = property.Name, Title = property.DisplayName });
                    }
                }
            }
            ItemsSourceChangeCompleted?.Invoke(this, EventArgs.Empty);
        }

        private static PropertyDescriptorCollection GetItemProperties(IEnumerable source)
        {
            var typedList = source as ITypedList;
            if (typedList != null)
            {
                return typedList.GetItemProperties(null);
            }
            Type itemType = source.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
            return itemType != null ? TypeDescriptor.GetProperties(itemType, new Attribute[] { BrowsableAttribute.Yes }) : PropertyDescriptorCollection.Empty;
        }

        private void BuildGridColumns()
        {
            m_Grid.Columns.Clear();
            foreach (Column column in Columns)
            {
                m_Grid.Columns.Add(column.CreateGridColumn());
            }
        }

        /// <summary>SelectionChanging comes first; when it is cancelled the change is undone and SelectionChanged is not raised.</summary>
        private void OnGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (m_bRevertingSelection)
            {
                return;
            }
            // Always a single SelectionInfo, with no DataGridContext, whereas the vendor's grid
            // gives one for each DataGridContext whose selection changed.
            var infos = new List<SelectionInfo> { new SelectionInfo(e.AddedItems, e.RemovedItems) };
            var changing = new DataGridSelectionChangingEventArgs(infos);
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                m_bRevertingSelection = true;
                try
                {
                    foreach (object item in e.AddedItems)
                    {
                        m_Grid.SelectedItems.Remove(item);
                    }
                    foreach (object item in e.RemovedItems)
                    {
                        m_Grid.SelectedItems.Add(item);
                    }
                }
                finally
                {
                    m_bRevertingSelection = false;
                }
                return;
            }
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(infos));
        }
    }
}

namespace Xceed.Wpf.DataGrid.Views
{
    public abstract class ViewBase : DependencyObject
    {
    }

    /// <summary>The table layout: one row an item, one column a field.</summary>
    public class TableView : ViewBase
    {
    }
}

namespace Xceed.Wpf.DataGrid.Settings
{
    [Flags]
    public enum UserSettings
    {
        None = 0,
        ColumnPositions = 1,
        ColumnWidths = 2,
        ColumnVisibilities = 4,
        FullSettings = ColumnPositions | ColumnWidths | ColumnVisibilities
    }
}
