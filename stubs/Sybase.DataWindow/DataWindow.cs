// STAND-IN for Sybase.DataWindow, PowerBuilder's DataWindow .NET: a commercial renderer that no
// registry here serves. Only the members that OutBoundCallConfig's Set_up uses. The control
// shows the object that DataWindowObject names, read from the library that LibraryList names in
// this stand-in's own plain text form (not PowerBuilder's):
//   datawindow <name>
//   sort <column> A|D
//   column <name> "<header>" [checkbox <on> <off>] [hidden]
//   button "<text>"
//   end
// Rows are 1-based; InsertRow(0) appends; Sort orders by the object's sort criteria. A user's
// edit of a cell raises ItemChanged before the new value is stored; the row's button raises
// ButtonClicked with that row under the mouse. A library that can't be read leaves no columns.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Sybase.DataWindow
{
    /// <summary>
    /// Keeps the named object's columns and 1-based rows in lists, redraws the DataGridView after
    /// each change, and turns grid clicks into the EditItem and ClickButton paths that raise
    /// ItemChanged and ButtonClicked.
    /// </summary>
    public enum DataWindowScrollBars { None, Horizontal, Vertical, Both }

    public class ItemChangedEventArgs : EventArgs
    {
        public readonly int RowNumber;
        public readonly string ColumnName;
        public readonly string Data;

        public ItemChangedEventArgs(int rowNumber, string columnName, string data)
        {
            RowNumber = rowNumber;
            ColumnName = columnName;
            Data = data;
        }
    }

    public class ButtonClickedEventArgs : EventArgs
    {
        public readonly int RowNumber;

        public ButtonClickedEventArgs(int rowNumber)
        {
            RowNumber = rowNumber;
        }
    }

    public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);
    public delegate void ButtonClickedEventHandler(object sender, ButtonClickedEventArgs e);

    /// <summary>What is under the mouse: the row of the last clicked cell or button.</summary>
    public class ObjectAtPointer
    {
        public int RowNumber;
    }

    public class DataWindowControl : Control
    {
        private class Column
        {
            public string Name, Header, OnValue, OffValue;
            public bool CheckBox, Hidden;
        }

        private readonly DataGridView grid = new DataGridView();
        private readonly List<Column> columns = new List<Column>();
        private readonly List<object[]> rows = new List<object[]>();
        private string sortColumn;
        private bool sortDescending;
        private string buttonText;
        private string dataWindowObject = String.Empty;
        private string libraryList = String.Empty;

        public event ItemChangedEventHandler ItemChanged;
        public event ButtonClickedEventHandler ButtonClicked;
        public readonly ObjectAtPointer ObjectUnderMouse = new ObjectAtPointer();
        public Icon Icon;
        public DataWindowScrollBars ScrollBars;

        public DataWindowControl()
        {
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.EditMode = DataGridViewEditMode.EditProgrammatically;
            grid.CellContentClick += new DataGridViewCellEventHandler(grid_CellContentClick);
            grid.CellClick += delegate(object sender, DataGridViewCellEventArgs e) { OnClick(EventArgs.Empty); };
            Controls.Add(grid);
        }

        public string DataWindowObject
        {
            get { return dataWindowObject; }
            set { dataWindowObject = value; Load(); }
        }

        public string LibraryList
        {
            get { return libraryList; }
            set { libraryList = value; Load(); }
        }

        public int RowCount
        {
            get { return rows.Count; }
        }

        /// <summary>Reads the object from the library; what can't be read leaves no columns.</summary>
        private void Load()
        {
            columns.Clear();
            rows.Clear();
            sortColumn = null;
            buttonText = null;
            try
            {
                bool inObject = false;
                foreach (string raw in File.ReadAllLines(libraryList))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    List<string> words = new List<string>();
                    foreach (Match word in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
                        words.Add(word.Groups[1].Success ? word.Groups[1].Value : word.Groups[2].Value);
                    if (words[0] == "datawindow") inObject = words[1] == dataWindowObject;
                    else if (!inObject) continue;
                    else if (words[0] == "end") inObject = false;
                    else if (words[0] == "sort") { sortColumn = words[1]; sortDescending = words.Count > 2 && words[2] == "D"; }
                    else if (words[0] == "button") buttonText = words[1];
                    else if (words[0] == "column")
                    {
                        Column column = new Column();
                        column.Name = words[1];
                        column.Header = words[2];
                        int checkBox = words.IndexOf("checkbox");
                        if (checkBox > 0)
                        {
                            column.CheckBox = true;
                            column.OnValue = words[checkBox + 1];
                            column.OffValue = words[checkBox + 2];
                        }
                        column.Hidden = words.Contains("hidden");
                        columns.Add(column);
                    }
                }
            }
            catch (Exception)
            {
                columns.Clear();
            }
            BuildGrid();
        }

        private void BuildGrid()
        {
            grid.Columns.Clear();
            foreach (Column column in columns)
            {
                DataGridViewColumn shown = column.CheckBox ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                shown.Name = column.Name;
                shown.HeaderText = column.Header;
                shown.Visible = !column.Hidden;
                shown.SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns.Add(shown);
            }
            if (buttonText != null && columns.Count > 0)
            {
                DataGridViewButtonColumn button = new DataGridViewButtonColumn();
                button.Name = "button";
                button.HeaderText = "";
                button.Text = buttonText;
                button.UseColumnTextForButtonValue = true;
                grid.Columns.Add(button);
            }
            ShowRows();
        }

        private void ShowRows()
        {
            grid.Rows.Clear();
            foreach (object[] row in rows)
            {
                int index = grid.Rows.Add();
                for (int c = 0; c < columns.Count; c++)
                    grid.Rows[index].Cells[c].Value = columns[c].CheckBox
                        ? (object)(Convert.ToString(row[c], CultureInfo.InvariantCulture) == columns[c].OnValue)
                        : row[c];
            }
        }

        private int ColumnIndex(string name)
        {
            int index = columns.FindIndex(c => c.Name == name);
            if (index < 0)
                throw new ArgumentException("DataWindow '" + dataWindowObject + "' has no column '" + name + "'");
            return index;
        }

        private object[] Row(int row)
        {
            if (row < 1 || row > rows.Count)
                throw new ArgumentOutOfRangeException("row", "No row " + row);
            return rows[row - 1];
        }

        /// <summary>Inserts an empty row before row, or appends for 0; returns its number.</summary>
        public int InsertRow(int row)
        {
            int at = row == 0 ? rows.Count : row - 1;
            rows.Insert(at, new object[columns.Count]);
            ShowRows();
            return at + 1;
        }

        private void SetItem(int row, string column, object value)
        {
            Row(row)[ColumnIndex(column)] = value;
            ShowRows();
        }

        public void SetItemString(int row, string column, string value) { SetItem(row, column, value); }
        public void SetItemDouble(int row, string column, double value) { SetItem(row, column, value); }
        public void SetItemDecimal(int row, string column, decimal value) { SetItem(row, column, value); }

        public string GetItemString(int row, string column)
        {
            object value = Row(row)[ColumnIndex(column)];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public double GetItemDouble(int row, string column)
        {
            return Convert.ToDouble(Row(row)[ColumnIndex(column)], CultureInfo.InvariantCulture);
        }

        public bool IsItemNull(int row, string column)
        {
            return Row(row)[ColumnIndex(column)] == null;
        }

        /// <summary>Ends an edit in progress; values are stored as they are edited.</summary>
        public void AcceptText()
        {
            // This stub only ends the grid's edit and raises nothing, whereas DataWindow's
            // AcceptText moves the pending edit text into the row buffer and raises ItemChanged.
            grid.EndEdit();
        }

        /// <summary>Orders the rows by the object's sort criteria.</summary>
        public void Sort()
        {
            if (sortColumn == null) return;
            int c = ColumnIndex(sortColumn);
            List<object[]> sorted = new List<object[]>(rows);
            sorted.Sort(delegate(object[] a, object[] b)
            {
                // This stub compares every column's values as text, ignoring case, so 10 sorts
                // before 9, whereas DataWindow sorts a numeric column by number.
                int order = String.Compare(Convert.ToString(a[c], CultureInfo.InvariantCulture), Convert.ToString(b[c], CultureInfo.InvariantCulture), StringComparison.CurrentCultureIgnoreCase);
                return sortDescending ? -order : order;
            });
            rows.Clear();
            rows.AddRange(sorted);
            ShowRows();
        }

        /// <summary>A user's edit: ItemChanged sees the old value still stored, then the new one is.</summary>
        public void EditItem(int row, string column, string data)
        {
            ObjectUnderMouse.RowNumber = row;
            ItemChangedEventHandler itemChanged = ItemChanged;
            if (itemChanged != null)
                itemChanged(this, new ItemChangedEventArgs(row, column, data));
            Column edited = columns[ColumnIndex(column)];
            SetItem(row, column, edited.CheckBox ? (object)Double.Parse(data, CultureInfo.InvariantCulture) : data);
        }

        /// <summary>A click on the row's button.</summary>
        public void ClickButton(int row)
        {
            Row(row);
            ObjectUnderMouse.RowNumber = row;
            ButtonClickedEventHandler buttonClicked = ButtonClicked;
            if (buttonClicked != null)
                buttonClicked(this, new ButtonClickedEventArgs(row));
        }

        private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || !Enabled) return;
            if (e.ColumnIndex >= columns.Count)
            {
                ClickButton(e.RowIndex + 1);
                return;
            }
            Column column = columns[e.ColumnIndex];
            if (!column.CheckBox) return;
            bool isOn = Convert.ToString(rows[e.RowIndex][e.ColumnIndex], CultureInfo.InvariantCulture) == column.OnValue;
            EditItem(e.RowIndex + 1, column.Name, isOn ? column.OffValue : column.OnValue);
        }
    }
}
