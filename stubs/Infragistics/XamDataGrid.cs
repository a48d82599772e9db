// Stand-in for Infragistics' DataPresenter (XamDataGrid), which can't be had here: only the members
// that DalsaTro's Upload Studies window uses, built on WPF's own DataGrid. Each item of DataSource
// is a row (a DataRecordPresenter) with the declared fields; a bool field is a check box, and a field
// is editable where AllowEdit is true. A record's Tag is there for the page's style triggers, setting
// IsActive activates the record and raises RecordActivated, and an edited cell raises CellChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter.Events;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// The nearest element of the type above start (or start itself, when includeStart) in the
        /// visual tree, or null.
        /// </summary>
        public static DependencyObject GetAncestorFromType(DependencyObject start, Type type, bool includeStart)
        {
            DependencyObject current = includeStart ? start : Parent(start);
            while (current != null && !type.IsInstanceOfType(current))
            {
                current = Parent(current);
            }
            return current;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }
            return element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}

namespace Infragistics.Windows.Controls.Events
{
    /// <summary>
    /// The value an edited cell holds.
    /// </summary>
    public class ValueEditor
    {
        public ValueEditor(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordActivatedEventArgs : EventArgs
    {
        public RecordActivatedEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; private set; }
    }

    public class CellChangedEventArgs : EventArgs
    {
        public CellChangedEventArgs(Cell cell, ValueEditor editor)
        {
            Cell = cell;
            Editor = editor;
        }

        public Cell Cell { get; private set; }
        public ValueEditor Editor { get; private set; }
    }
}

namespace Infragistics.Windows.DataPresenter
{
    public enum RecordType
    {
        DataRecord
    }

    public class Record : INotifyPropertyChanged
    {
        private object m_tag;

        internal Record(XamDataGrid owner)
        {
            Owner = owner;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal XamDataGrid Owner { get; private set; }

        public RecordType RecordType
        {
            get { return RecordType.DataRecord; }
        }

        public int Index
        {
            get { return Owner.Records.IndexOf(this); }
        }

        public object Tag
        {
            get { return m_tag; }
            set
            {
                m_tag = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Tag"));
                }
            }
        }

        public bool IsActive
        {
            get { return Owner.ActiveRecord == this; }
            set
            {
                if (value)
                {
                    Owner.Activate(this);
                }
            }
        }
    }

    public class DataRecord : Record
    {
        internal DataRecord(XamDataGrid owner, object dataItem)
            : base(owner)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; private set; }

        public IList<Cell> Cells
        {
            get
            {
                List<Cell> cells = new List<Cell>();
                foreach (Field field in Owner.Fields)
                {
                    PropertyDescriptor property = TypeDescriptor.GetProperties(DataItem)[field.Name];
                    cells.Add(new Cell(this, field, property == null ? null : property.GetValue(DataItem)));
                }
                return cells;
            }
        }
    }

    public class Cell
    {
        public Cell(DataRecord record, Field field, object value)
        {
            Record = record;
            Field = field;
            Value = value;
        }

        public DataRecord Record { get; private set; }
        public Field Field { get; private set; }
        public object Value { get; private set; }
    }

    public class Field
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public FieldSettings Settings { get; set; }
    }

    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
    }

    /// <summary>
    /// The stand-in always shows the declared fields.
    /// </summary>
    public class FieldLayoutSettings
    {
        public bool AutoGenerateFields { get; set; }
    }

    public class FieldLayout
    {
        private readonly Collection<Field> m_fields = new Collection<Field>();

        public Collection<Field> Fields
        {
            get { return m_fields; }
        }
    }

    /// <summary>
    /// Holds a text cell's content, so that a click can be traced to a cell.
    /// </summary>
    public class CellValuePresenter : ContentControl
    {
    }

    /// <summary>
    /// A row of the grid.
    /// </summary>
    public class DataRecordPresenter : DataGridRow
    {
        public static readonly DependencyProperty RecordProperty =
            DependencyProperty.Register("Record", typeof(Record), typeof(DataRecordPresenter));

        public Record Record
        {
            get { return (Record)GetValue(RecordProperty); }
            set { SetValue(RecordProperty, value); }
        }

        public DataRecord DataRecord
        {
            get { return Record as DataRecord; }
        }
    }

    public class XamDataGrid : DataGrid
    {
        private readonly List<Record> m_records = new List<Record>();
        private readonly Collection<FieldLayout> m_fieldLayouts = new Collection<FieldLayout>();
        private readonly Dictionary<DataGridColumn, Field> m_columnFields = new Dictionary<DataGridColumn, Field>();

        public XamDataGrid()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            SelectionMode = DataGridSelectionMode.Single;
            CellEditEnding += OnCellEditEnding;
        }

        public event EventHandler<RecordActivatedEventArgs> RecordActivated;
        public event EventHandler<CellChangedEventArgs> CellChanged;

        /// <summary>
        /// There is no group-by area in the stand-in.
        /// </summary>
        public string GroupByAreaLocation { get; set; }
        public FieldLayoutSettings FieldLayoutSettings { get; set; }
        public FieldSettings FieldSettings { get; set; }
        public Collection<FieldLayout> FieldLayouts
        {
            get { return m_fieldLayouts; }
        }

        public IList<Record> Records
        {
            get { return m_records.AsReadOnly(); }
        }

        internal Record ActiveRecord { get; private set; }

        internal IEnumerable<Field> Fields
        {
            get
            {
                foreach (FieldLayout layout in FieldLayouts)
                {
                    foreach (Field field in layout.Fields)
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>
        /// Setting it makes new records for the items, and none active.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return ItemsSource; }
            set
            {
                m_records.Clear();
                ActiveRecord = null;
                if (value != null)
                {
                    BuildColumns(ItemType(value));
                }
                ItemsSource = value;
                SyncRecords();
            }
        }

        internal void Activate(Record record)
        {
            if (record == ActiveRecord)
            {
                return;
            }
            ActiveRecord = record;
            SelectedItem = ((DataRecord)record).DataItem;
            if (RecordActivated != null)
            {
                RecordActivated(this, new RecordActivatedEventArgs(record));
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRecordPresenter();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((DataRecordPresenter)element).Record = RecordFor(item);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            SyncRecords();
        }

        /// <summary>
        /// Keeps one record per item, in the items' order.
        /// </summary>
        private void SyncRecords()
        {
            List<Record> records = new List<Record>();
            foreach (object item in Items)
            {
                if (item != CollectionView.NewItemPlaceholder)
                {
                    records.Add(RecordFor(item) ?? new DataRecord(this, item));
                }
            }
            m_records.Clear();
            m_records.AddRange(records);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            DataRecord record = RecordFor(SelectedItem);
            if (record != null)
            {
                Activate(record);
            }
        }

        private DataRecord RecordFor(object item)
        {
            foreach (Record record in m_records)
            {
                DataRecord dataRecord = record as DataRecord;
                if (dataRecord != null && ReferenceEquals(dataRecord.DataItem, item))
                {
                    return dataRecord;
                }
            }
            return null;
        }

        private void BuildColumns(Type itemType)
        {
            Columns.Clear();
            m_columnFields.Clear();
            foreach (Field field in Fields)
            {
                bool? allowEdit = field.Settings != null ? field.Settings.AllowEdit : null;
                if (allowEdit == null && FieldSettings != null)
                {
                    allowEdit = FieldSettings.AllowEdit;
                }
                bool editable = allowEdit != false;
                Binding binding = new Binding(field.Name);
                binding.Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay;
                System.Reflection.PropertyInfo property = itemType.GetProperty(field.Name);
                DataGridBoundColumn column;
                if (property != null && property.PropertyType == typeof(bool))
                {
                    column = new DataGridCheckBoxColumn();
                }
                else
                {
                    column = new TextField();
                }
                column.Binding = binding;
                column.Header = field.Label ?? field.Name;
                column.IsReadOnly = !editable;
                Columns.Add(column);
                m_columnFields.Add(column, field);
            }
        }

        private static Type ItemType(IEnumerable source)
        {
            foreach (Type type in source.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Field field;
            DataRecord record = RecordFor(e.Row.Item);
            if (e.EditAction != DataGridEditAction.Commit || CellChanged == null || record == null
                || !m_columnFields.TryGetValue(e.Column, out field))
            {
                return;
            }
            CheckBox checkBox = e.EditingElement as CheckBox;
            TextBox textBox = e.EditingElement as TextBox;
            object value = checkBox != null ? (object)checkBox.IsChecked : textBox != null ? textBox.Text : null;
            CellChanged(this, new CellChangedEventArgs(new Cell(record, field, value), new ValueEditor(value)));
        }

        private class TextField : DataGridTextColumn
        {
            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                CellValuePresenter presenter = new CellValuePresenter();
                presenter.Content = base.GenerateElement(cell, dataItem);
                return presenter;
            }
        }
    }
}
