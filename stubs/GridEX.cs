// Stand-in for the Janus GridEX grid (Janus.Windows.GridEX), a commercial control that can't be had here.
// Only the members that MelviVex calls, built on Windows Forms' own DataGridView.
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace Janus.Windows.GridEX
{
	public class GridEX : DataGridView
	{
		private GridEXTable rootTable = new GridEXTable();
		private GridEXLayout layout;
		private bool checkAll;
		private Dictionary<object, bool> marks = new Dictionary<object, bool>();
		private DataGridViewCheckBoxColumn selector;
		private bool showing;

		public GridEX()
		{
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersVisible = false;
			DataBindingComplete += delegate { ShowMarks(); };
			CurrentCellDirtyStateChanged += delegate { if (IsCurrentCellDirty) CommitEdit(DataGridViewDataErrorContexts.Commit); };
			CellValueChanged += OnCellValueChanged;
			CellFormatting += OnCellFormatting;
		}

		public bool ColumnAutoResize
		{
			get { return AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; }
			set { AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
		}

		public bool GroupByBoxVisible { get; set; }

		public GridEXTable RootTable
		{
			get { return rootTable; }
		}

		// the columns come from the layout's XML: Key, Caption, DataMember, Width, Position, EditType, ActAsSelector
		public GridEXLayout DesignTimeLayout
		{
			get { return layout; }
			set
			{
				layout = value;
				Columns.Clear();
				rootTable.Columns.Clear();
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(value.LayoutString);
				List<XmlNode> nodes = new List<XmlNode>();
				foreach (XmlNode node in doc.SelectNodes("/GridEXLayoutData/RootTable/Columns/*"))
					nodes.Add(node);
				nodes.Sort((a, b) => Int32.Parse(Field(a, "Position", "0")).CompareTo(Int32.Parse(Field(b, "Position", "0"))));
				foreach (XmlNode node in nodes)
				{
					GridEXColumn col = new GridEXColumn(Field(node, "Key", ""), Field(node, "EditType", ""));
					DataGridViewColumn view;
					if (Field(node, "ActAsSelector", "False") == "True")
						view = selector = new DataGridViewCheckBoxColumn();
					else if (col.EditType == "DropDownList")
						view = new DataGridViewComboBoxColumn();
					else
						view = new DataGridViewTextBoxColumn();
					view.Name = col.Key;
					view.HeaderText = Field(node, "Caption", "");
					view.DataPropertyName = Field(node, "DataMember", "");
					view.Width = Int32.Parse(Field(node, "Width", "100"));
					view.FillWeight = view.Width;
					col.View = view;
					rootTable.Columns.Add(col);
					Columns.Add(view);
				}
			}
		}

		private static string Field(XmlNode node, string name, string absent)
		{
			XmlNode child = node.SelectSingleNode(name);
			return child == null ? absent : child.InnerText;
		}

		public void SetDataBinding(object dataSource, string dataMember)
		{
			foreach (GridEXColumn col in rootTable.Columns)
			{
				DataGridViewComboBoxColumn combo = col.View as DataGridViewComboBoxColumn;
				if (combo != null && col.HasValueList && combo.DataSource == null)
				{
					combo.DisplayMember = "Text";
					combo.ValueMember = "Value";
					combo.DataSource = col.ValueList;
				}
			}
			if (DataSource == dataSource && DataMember == dataMember)
				ShowMarks();
			else
			{
				DataSource = dataSource;
				DataMember = dataMember;
			}
		}

		// rows added after CheckAllRecords are checked too; a row the user unchecks stays unchecked
		public void CheckAllRecords()
		{
			checkAll = true;
			marks.Clear();
			ShowMarks();
		}

		public GridEXRow[] GetCheckedRows()
		{
			List<GridEXRow> rows = new List<GridEXRow>();
			foreach (DataGridViewRow row in Rows)
				if (IsChecked(row))
					rows.Add(new GridEXRow(row));
			return rows.ToArray();
		}

		private static object ItemOf(DataGridViewRow row)
		{
			DataRowView view = row.DataBoundItem as DataRowView;
			return view != null ? view.Row : row.DataBoundItem ?? row;
		}

		private bool IsChecked(DataGridViewRow row)
		{
			bool mark;
			return marks.TryGetValue(ItemOf(row), out mark) ? mark : checkAll;
		}

		private void ShowMarks()
		{
			if (selector == null)
				return;
			showing = true;
			foreach (DataGridViewRow row in Rows)
				row.Cells[selector.Index].Value = IsChecked(row);
			showing = false;
		}

		// a column with a value list shows the text of the item whose value the cell holds
		private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			GridEXColumn col = rootTable.Columns[Columns[e.ColumnIndex].Name];
			GridEXValueListItem item = col != null && col.HasValueList ? col.ValueList.Find(i => Equals(i.Value, e.Value)) : null;
			if (item != null)
			{
				e.Value = item.Text;
				e.FormattingApplied = true;
			}
		}

		private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (!showing && selector != null && e.ColumnIndex == selector.Index && e.RowIndex >= 0)
				marks[ItemOf(Rows[e.RowIndex])] = true.Equals(Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
		}
	}

	public class GridEXLayout
	{
		public string LayoutString { get; set; }
	}

	public class GridEXTable
	{
		private GridEXColumnCollection columns = new GridEXColumnCollection();

		public GridEXColumnCollection Columns
		{
			get { return columns; }
		}
	}

	public class GridEXColumnCollection : List<GridEXColumn>
	{
		public GridEXColumn this[string key]
		{
			get { return Find(delegate(GridEXColumn c) { return c.Key == key; }); }
		}
	}

	public class GridEXColumn
	{
		private GridEXValueListItemCollection valueList = new GridEXValueListItemCollection();

		internal GridEXColumn(string key, string editType)
		{
			Key = key;
			EditType = editType;
		}

		public string Key { get; private set; }
		public string EditType { get; private set; }
		public bool HasValueList { get; set; }
		internal DataGridViewColumn View { get; set; }

		public GridEXValueListItemCollection ValueList
		{
			get { return valueList; }
		}
	}

	public class GridEXValueListItemCollection : List<GridEXValueListItem>
	{
	}

	public class GridEXValueListItem
	{
		public GridEXValueListItem(object value, string text)
		{
			Value = value;
			Text = text;
		}

		public object Value { get; private set; }
		public string Text { get; private set; }
	}

	public class GridEXRow
	{
		private DataGridViewRow row;

		internal GridEXRow(DataGridViewRow row)
		{
			this.row = row;
		}

		public DataGridViewCellCollection Cells
		{
			get { return row.Cells; }
		}
	}
}
