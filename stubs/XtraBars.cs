// Stand-in for DevExpress's bars and ribbon: only the members WinTranslate uses.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class BarManager : Component
    {
        /// <summary>
        /// A plain list here; in DevExpress, Items is a BarItems collection.
        /// </summary>
        public List<BarItem> Items { get; } = new List<BarItem>();
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }

        public string Hint { get; set; }
    }

    public class BarButtonItem : BarItem
    {
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonControl : Control
    {
        public List<BarItem> Items { get; } = new List<BarItem>();
    }
}
