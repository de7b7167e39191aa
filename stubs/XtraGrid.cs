// Stand-in for DevExpress's grid: only the members WinTranslate uses, on Windows Forms controls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : Control
    {
        public GridView MainView { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : Component
    {
        /// <summary>
        /// A plain list in this stub, whereas DevExpress's GridView.Columns is a
        /// GridColumnCollection.
        /// </summary>
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string Caption { get; set; }

        public string FieldName { get; set; }
    }
}
