/*
 * Compares two ListViewItem rows by the text of one column, case-insensitively in the current
 * culture, and negates the result for descending order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace BF2AutoLoader
{
	/// <summary>
	/// Orders ListView rows by the text of one column: "text" ascending (the default),
	/// "textDESC" descending.
	/// </summary>
	public class ColumnSorter : IComparer
	{
		private int currentColumn;
		private bool descending;

		/// <summary>
		/// Leaves column 0 and ascending order.
		/// </summary>
		public ColumnSorter()
		{
		}

		public ColumnSorter(int _column, string _sortType)
		{
			this.currentColumn = _column;
			this.descending = _sortType == "textDESC";
		}

		public int Compare(object x, object y)
		{
			int result = String.Compare(CellText((ListViewItem)x), CellText((ListViewItem)y), StringComparison.CurrentCultureIgnoreCase);
			// Comparing "a" with "B" gives a negative value, which becomes positive when
			// descending.
			return this.descending ? -result : result;
		}

		private string CellText(ListViewItem item)
		{
			// Rows with fewer subitems than the column index compare as empty text, so they come
			// first when ascending.
			if (this.currentColumn < item.SubItems.Count)
				return item.SubItems[this.currentColumn].Text;
			return "";
		}

		public int CurrentColumn
		{
			get { return this.currentColumn; }
			set { this.currentColumn = value; }
		}
	}
}
