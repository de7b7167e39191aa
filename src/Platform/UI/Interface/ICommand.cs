/*
 * Defines a contract exposing a list of Windows Forms binding sources.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pribetix.Platform.UI.Interface
{
    /// <summary>
    /// 命令接口
    /// </summary>
    public interface ICommand
    {
        IList<BindingSource> ObjectLists { get; }
    }
}
