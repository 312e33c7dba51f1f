using System.Data;
using System.Windows.Forms;

namespace Galrolor.Quamevel.HometaxPDF
{
    /// <summary>
    /// 작업 결과를 표로 보여주는 창
    /// </summary>
    public class GridDlg : Form
    {
        private DataGridView grid = new DataGridView() { Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public GridDlg()
        {
            Width = 800;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Controls.Add(grid);
        }

        public void SetTitle(string title)
        {
            Text = title;
        }

        /// <summary>
        /// dt 의 열을 순서대로 columnHeaders 의 이름으로 보인다.
        /// </summary>
        public void SetDataTable(DataTable dt, string[] columnHeaders)
        {
            grid.Columns.Clear();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn() { DataPropertyName = dt.Columns[i].ColumnName, Name = dt.Columns[i].ColumnName, HeaderText = i < columnHeaders.Length ? columnHeaders[i] : dt.Columns[i].ColumnName });
            }
            grid.DataSource = dt;
        }
    }
}
