// Stand-in for DevExpress's tree list: WinTranslate only imports its namespace.
using System.Windows.Forms;

namespace DevExpress.XtraTreeList
{
    public class TreeList : Control
    {
    }
}
