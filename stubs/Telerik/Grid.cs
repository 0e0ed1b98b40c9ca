// Stand-in for the grid of Telerik.WinControls.UI (Telerik UI for WinForms): RadGridView with its template,
// columns, rows, cells, groups and events, shown through a Windows Forms DataGridView. Rows are bound to the
// items of DataSource (a list); cell values are read from (and written to) the items' properties named by
// the columns' FieldName. Grouped rows are shown under a header row per group, in ascending key order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, DisplayedCells, Fill }

    public enum GridViewSelectionMode { CellSelect, FullRowSelect }

    public class GridViewDataColumn
    {
        private bool _isVisible = true;
        private string _headerText = "";
        internal RadGridView Grid;

        public GridViewDataColumn() { }

        public GridViewDataColumn(string fieldName)
        {
            FieldName = fieldName;
            UniqueName = fieldName;
            HeaderText = fieldName;
        }

        public string FieldName { get; set; } = "";
        public string FieldAlias { get; set; } = "";
        public string UniqueName { get; set; } = "";
        public bool ReadOnly { get; set; }
        public bool AllowSort { get; set; } = true;
        public int Width { get; set; } = 100;

        public string HeaderText
        {
            get { return _headerText; }
            set { _headerText = value; Grid?.RefreshView(); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; Grid?.RefreshView(); }
        }

        /// <summary>Position among all columns of the template, hidden ones included.</summary>
        public int Index { get { return Grid == null ? -1 : Grid.Columns.IndexOf(this); } }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn
    {
        public GridViewTextBoxColumn() { }
        public GridViewTextBoxColumn(string fieldName) : base(fieldName) { }
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        private readonly RadGridView _grid;

        internal GridViewColumnCollection(RadGridView grid) { _grid = grid; }

        public GridViewDataColumn this[string name]
        {
            get { return this.FirstOrDefault(c => c.UniqueName == name) ?? this.FirstOrDefault(c => c.FieldName == name); }
        }

        protected override void InsertItem(int index, GridViewDataColumn item)
        {
            item.Grid = _grid;
            base.InsertItem(index, item);
            _grid.RefreshView();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Grid = null;
            base.RemoveItem(index);
            _grid.RefreshView();
        }

        protected override void ClearItems()
        {
            foreach (GridViewDataColumn c in this) c.Grid = null;
            base.ClearItems();
            _grid.RefreshView();
        }
    }

    /// <summary>The settings of the grid's rows and columns (MasterTemplate / MasterGridViewTemplate).</summary>
    public class GridViewTemplate : ISupportInitialize
    {
        private readonly RadGridView _grid;
        private GridViewAutoSizeColumnsMode _autoSizeColumnsMode;
        private bool _showRowHeaderColumn = true;

        internal GridViewTemplate(RadGridView grid)
        {
            _grid = grid;
            Columns = new GridViewColumnCollection(grid);
        }

        public GridViewColumnCollection Columns { get; private set; }

        /// <summary>
        /// In this stub, AllowAddNewRow, AllowDeleteRow, AllowColumnReorder, AllowDragToGroup,
        /// AllowRowResize, AllowColumnChooser, the two context-menu flags, EnableSorting and
        /// ShowFilteringRow are only stored, unlike Telerik, which acts on each of them.
        /// </summary>
        public bool AllowAddNewRow { get; set; } = true;
        public bool AllowDeleteRow { get; set; } = true;
        /// <summary>Cells can be edited (through GridViewCellInfo.BeginEdit) only while this is true.</summary>
        public bool AllowEditRow { get; set; } = true;
        public bool AllowCellContextMenu { get; set; } = true;
        public bool AllowColumnChooser { get; set; } = true;
        public bool AllowColumnHeaderContextMenu { get; set; } = true;
        public bool AllowColumnReorder { get; set; } = true;
        public bool AllowDragToGroup { get; set; } = true;
        public bool AllowRowResize { get; set; } = true;
        /// <summary>When true and no column is declared, binding makes one text column per public property.</summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public bool EnableSorting { get; set; } = true;
        public bool ShowFilteringRow { get; set; }

        public bool ShowRowHeaderColumn
        {
            get { return _showRowHeaderColumn; }
            set { _showRowHeaderColumn = value; _grid.View.RowHeadersVisible = value; }
        }

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get { return _autoSizeColumnsMode; }
            set
            {
                _autoSizeColumnsMode = value;
                _grid.View.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.DisplayedCells ? DataGridViewAutoSizeColumnsMode.DisplayedCells
                    : value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            }
        }

        /// <summary>Groups are always shown open, so there is nothing left to expand.</summary>
        public void ExpandAllGroups()
        {
            _grid.RefreshView();
        }

        public void BeginInit() { _grid.BeginInit(); }
        public void EndInit() { _grid.EndInit(); }
    }

    public class GridViewCellInfo
    {
        private readonly GridViewRowInfo _row;

        internal GridViewCellInfo(GridViewRowInfo row, GridViewDataColumn column)
        {
            _row = row;
            ColumnInfo = column;
        }

        public GridViewDataColumn ColumnInfo { get; private set; }
        public GridViewRowInfo RowInfo { get { return _row; } }

        /// <summary>The bound item's property named by the column's FieldName.</summary>
        public object Value
        {
            get
            {
                object item = _row.DataBoundItem;
                if (item == null) return null;
                var p = TypeDescriptor.GetProperties(item)[ColumnInfo.FieldName];
                return p == null ? null : p.GetValue(item);
            }
            set
            {
                object item = _row.DataBoundItem;
                if (item == null) return;
                var p = TypeDescriptor.GetProperties(item)[ColumnInfo.FieldName];
                if (p != null && !p.IsReadOnly)
                    p.SetValue(item, value == null || p.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            }
        }

        /// <summary>Opens the cell's editor, when the template allows editing and the column is not read-only.</summary>
        public void BeginEdit()
        {
            _row.Grid.BeginEditCell(_row, ColumnInfo);
        }
    }

    public class GridViewCellInfoCollection : IEnumerable<GridViewCellInfo>
    {
        private readonly List<GridViewCellInfo> _cells;

        internal GridViewCellInfoCollection(GridViewRowInfo row, IEnumerable<GridViewDataColumn> columns)
        {
            _cells = columns.Select(c => new GridViewCellInfo(row, c)).ToList();
        }

        public int Count { get { return _cells.Count; } }
        public GridViewCellInfo this[int index] { get { return _cells[index]; } }

        public GridViewCellInfo this[string name]
        {
            get
            {
                return _cells.FirstOrDefault(c => c.ColumnInfo.UniqueName == name) ?? _cells.FirstOrDefault(c => c.ColumnInfo.FieldName == name);
            }
        }

        public IEnumerator<GridViewCellInfo> GetEnumerator() { return _cells.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _cells.GetEnumerator(); }
    }

    /// <summary>A row: a data row bound to one item, or (with a null DataBoundItem) a group's header row.</summary>
    public class GridViewRowInfo
    {
        private GridViewCellInfoCollection _cells;

        internal GridViewRowInfo(RadGridView grid, object item, int index)
        {
            Grid = grid;
            DataBoundItem = item;
            Index = index;
        }

        internal RadGridView Grid { get; private set; }
        public object DataBoundItem { get; private set; }
        /// <summary>Position among the grid's Rows (data rows in DataSource order); -1 for a group header.</summary>
        public int Index { get; private set; }

        public GridViewCellInfoCollection Cells
        {
            get { return _cells ?? (_cells = new GridViewCellInfoCollection(this, Grid.Columns)); }
        }
    }

    public class GridViewGroupRowInfo : GridViewRowInfo
    {
        internal GridViewGroupRowInfo(RadGridView grid, DataGroup group) : base(grid, null, -1)
        {
            Group = group;
        }

        public DataGroup Group { get; private set; }
    }

    public class GridViewRowCollection : ReadOnlyCollection<GridViewRowInfo>
    {
        internal GridViewRowCollection(IList<GridViewRowInfo> rows) : base(rows) { }
    }

    /// <summary>The rows that share one value of the grouping field.</summary>
    public class DataGroup
    {
        internal DataGroup(object key, List<GridViewRowInfo> rows)
        {
            Key = key;
            Rows = rows;
        }

        public object Key { get; private set; }
        public IList<GridViewRowInfo> Rows { get; private set; }
        public int ItemCount { get { return Rows.Count; } }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row, GridViewDataColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridViewRowInfo Row { get; private set; }
        public GridViewDataColumn Column { get; private set; }
        public int RowIndex { get { return Row == null ? -1 : Row.Index; } }
        public int ColumnIndex { get { return Column == null ? -1 : Column.Index; } }
        public object Value { get { return Row == null || Column == null ? null : Row.Cells[ColumnIndex].Value; } }
    }

    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);

    public class CellValidatingEventArgs : CancelEventArgs
    {
        public CellValidatingEventArgs(GridViewRowInfo row, GridViewDataColumn column, object value, object oldValue)
        {
            Row = row;
            Column = column;
            Value = value;
            OldValue = oldValue;
        }

        public GridViewRowInfo Row { get; private set; }
        public GridViewDataColumn Column { get; private set; }
        public int RowIndex { get { return Row == null ? -1 : Row.Index; } }
        public int ColumnIndex { get { return Column == null ? -1 : Column.Index; } }
        /// <summary>The value the user entered.</summary>
        public object Value { get; private set; }
        public object OldValue { get; private set; }
    }

    public delegate void CellValidatingEventHandler(object sender, CellValidatingEventArgs e);

    public class GroupSummaryEvaluationEventArgs : EventArgs
    {
        public GroupSummaryEvaluationEventArgs(DataGroup group, string formatString)
        {
            Group = group;
            FormatString = formatString;
        }

        public DataGroup Group { get; private set; }
        /// <summary>The text of the group's header row; a handler may replace it.</summary>
        public string FormatString { get; set; }
        public object Value { get { return Group == null ? null : Group.Key; } }
    }

    public delegate void GroupSummaryEvaluateEventHandler(object sender, GroupSummaryEvaluationEventArgs e);

    /// <summary>
    /// A data grid on a DataGridView: binds to a list, shows the visible columns, groups rows by the
    /// GroupDescriptors, and raises the cell events with rows and columns of its own model.
    /// </summary>
    public class RadGridView : UserControl, ISupportInitialize
    {
        private object _dataSource;
        private List<GridViewRowInfo> _rows = new List<GridViewRowInfo>();
        private int _initCount;
        private bool _showGroupPanel = true;

        public RadGridView()
        {
            // Cells enter edit mode only through GridViewCellInfo.BeginEdit in this stub, unlike
            // Telerik, where a keystroke or F2 also opens the editor by default. Rows can never be
            // resized by the user here, whatever AllowRowResize holds.
            View = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                MultiSelect = false
            };
            Controls.Add(View);
            MasterTemplate = new GridViewTemplate(this);
            GroupDescriptors = new GroupDescriptorCollection();
            GroupDescriptors.CollectionChanged += (s, e) => RefreshView();
            View.CellDoubleClick += View_CellDoubleClick;
            View.CellValidating += View_CellValidating;
            View.CellEndEdit += View_CellEndEdit;
        }

        /// <summary>The DataGridView that shows the rows.</summary>
        public DataGridView View { get; private set; }

        public GridViewTemplate MasterTemplate { get; private set; }
        public GridViewTemplate MasterGridViewTemplate { get { return MasterTemplate; } }
        public GridViewColumnCollection Columns { get { return MasterTemplate.Columns; } }
        public GroupDescriptorCollection GroupDescriptors { get; private set; }
        /// <summary>
        /// The theme name is only stored in this stub, unlike Telerik, which applies the named
        /// theme to the grid.
        /// </summary>
        public string ThemeName { get; set; }

        public GridViewRowCollection Rows { get { return new GridViewRowCollection(_rows); } }

        /// <summary>The grid has no group panel of its own; the value is kept.</summary>
        public bool ShowGroupPanel
        {
            get { return _showGroupPanel; }
            set { _showGroupPanel = value; }
        }

        public GridViewSelectionMode SelectionMode
        {
            get { return View.SelectionMode == DataGridViewSelectionMode.FullRowSelect ? GridViewSelectionMode.FullRowSelect : GridViewSelectionMode.CellSelect; }
            set { View.SelectionMode = value == GridViewSelectionMode.FullRowSelect ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect; }
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                // Only an IEnumerable source gives rows in this stub. An IListSource such as a
                // DataTable shows no rows here, unlike Telerik, which binds to it. Changes made to
                // the list later are also not followed until something calls RefreshView, unlike
                // Telerik, which listens to IBindingList changes.
                if (value != null && Columns.Count == 0 && MasterTemplate.AutoGenerateColumns)
                    GenerateColumns(value);
                RefreshView();
            }
        }

        public event GridViewCellEventHandler CellDoubleClick;
        public event GridViewCellEventHandler CellEndEdit;
        public event CellValidatingEventHandler CellValidating;
        public event GroupSummaryEvaluateEventHandler GroupSummaryEvaluate;

        public void BeginInit() { _initCount++; }

        public void EndInit()
        {
            if (_initCount > 0) _initCount--;
            RefreshView();
        }

        private static Type ItemType(IEnumerable list)
        {
            Type t = list.GetType();
            Type itf = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (itf != null) return itf.GetGenericArguments()[0];
            foreach (object o in list) if (o != null) return o.GetType();
            return null;
        }

        private void GenerateColumns(object source)
        {
            Type t = source is IEnumerable ? ItemType((IEnumerable)source) : null;
            if (t == null) return;
            _initCount++;
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(t))
                Columns.Add(new GridViewTextBoxColumn(p.Name) { ReadOnly = p.IsReadOnly });
            _initCount--;
        }

        /// <summary>Rebuilds rows and groups from the data source and shows them.</summary>
        internal void RefreshView()
        {
            if (_initCount > 0 || View == null || MasterTemplate == null) return;
            if (View.IsCurrentCellInEditMode) View.CancelEdit();

            _rows = new List<GridViewRowInfo>();
            if (_dataSource is IEnumerable)
                foreach (object item in (IEnumerable)_dataSource)
                    _rows.Add(new GridViewRowInfo(this, item, _rows.Count));

            View.Rows.Clear();
            View.Columns.Clear();
            foreach (GridViewDataColumn c in Columns)
            {
                if (!c.IsVisible) continue;
                var dc = new DataGridViewTextBoxColumn { HeaderText = c.HeaderText, Name = c.UniqueName, Width = c.Width, Tag = c, ReadOnly = c.ReadOnly };
                // Every column is made not sortable in this stub, whatever EnableSorting and
                // AllowSort hold, unlike Telerik, which sorts on a header click when both allow
                // it.
                dc.SortMode = DataGridViewColumnSortMode.NotSortable;
                View.Columns.Add(dc);
            }
            if (View.Columns.Count == 0) return;

            // Only the first GroupDescriptor and the first field of its expression are used in
            // this stub, unlike Telerik, which nests one level of groups per descriptor and groups
            // by every field a descriptor names.
            GroupDescriptor gd = GroupDescriptors.Count > 0 ? GroupDescriptors[0] : null;
            if (gd == null)
            {
                foreach (GridViewRowInfo r in _rows) AddViewRow(r);
                return;
            }
            SortDescriptor sd = gd.GroupNames.Count > 0 ? gd.GroupNames[0] : null;
            var groups = _rows.GroupBy(r => FieldValue(r.DataBoundItem, sd == null ? null : sd.PropertyName))
                              .Select(g => new DataGroup(g.Key, g.ToList()));
            groups = sd != null && sd.Direction == ListSortDirection.Descending
                ? groups.OrderByDescending(g => g.Key as IComparable)
                : groups.OrderBy(g => g.Key as IComparable);
            foreach (DataGroup group in groups.ToList())
            {
                var args = new GroupSummaryEvaluationEventArgs(group, Convert.ToString(group.Key));
                GroupSummaryEvaluate?.Invoke(this, args);
                int i = View.Rows.Add();
                DataGridViewRow header = View.Rows[i];
                header.Tag = new GridViewGroupRowInfo(this, group);
                header.Cells[0].Value = args.FormatString;
                header.ReadOnly = true;
                header.DefaultCellStyle.Font = new Font(View.Font, FontStyle.Bold);
                foreach (GridViewRowInfo r in group.Rows) AddViewRow(r);
            }
        }

        private static object FieldValue(object item, string field)
        {
            if (item == null || string.IsNullOrEmpty(field)) return null;
            var p = TypeDescriptor.GetProperties(item)[field];
            return p == null ? null : p.GetValue(item);
        }

        private void AddViewRow(GridViewRowInfo row)
        {
            int i = View.Rows.Add();
            DataGridViewRow vr = View.Rows[i];
            vr.Tag = row;
            FillViewRow(vr);
        }

        private void FillViewRow(DataGridViewRow vr)
        {
            var row = (GridViewRowInfo)vr.Tag;
            foreach (DataGridViewColumn dc in View.Columns)
                vr.Cells[dc.Index].Value = row.Cells[((GridViewDataColumn)dc.Tag).Index].Value;
        }

        private GridViewRowInfo RowAt(int viewRow)
        {
            return viewRow >= 0 && viewRow < View.Rows.Count ? View.Rows[viewRow].Tag as GridViewRowInfo : null;
        }

        private GridViewDataColumn ColumnAt(int viewColumn)
        {
            return viewColumn >= 0 && viewColumn < View.Columns.Count ? View.Columns[viewColumn].Tag as GridViewDataColumn : null;
        }

        internal void BeginEditCell(GridViewRowInfo row, GridViewDataColumn column)
        {
            if (!MasterTemplate.AllowEditRow || column.ReadOnly || !column.IsVisible || row.DataBoundItem == null) return;
            foreach (DataGridViewRow vr in View.Rows)
            {
                if (vr.Tag != row) continue;
                DataGridViewCell cell = vr.Cells[View.Columns[column.UniqueName].Index];
                View.CurrentCell = cell;
                View.BeginEdit(true);
                return;
            }
        }

        private void View_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            GridViewRowInfo row = RowAt(e.RowIndex);
            if (row != null) CellDoubleClick?.Invoke(this, new GridViewCellEventArgs(row, ColumnAt(e.ColumnIndex)));
        }

        private void View_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (!View.IsCurrentCellInEditMode) return;
            GridViewRowInfo row = RowAt(e.RowIndex);
            GridViewDataColumn column = ColumnAt(e.ColumnIndex);
            if (row == null || column == null) return;
            var args = new CellValidatingEventArgs(row, column, e.FormattedValue, row.Cells[column.Index].Value);
            CellValidating?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        private void View_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            GridViewRowInfo row = RowAt(e.RowIndex);
            GridViewDataColumn column = ColumnAt(e.ColumnIndex);
            if (row == null || column == null) return;
            row.Cells[column.Index].Value = View.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            CellEndEdit?.Invoke(this, new GridViewCellEventArgs(row, column));
            if (e.RowIndex < View.Rows.Count) FillViewRow(View.Rows[e.RowIndex]);
        }
    }
}
