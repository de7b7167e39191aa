// Stand-in for DevExpress's editors, containers and message box, built on Windows Forms.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class SplitContainerControl : SplitContainer
    {
    }

    public class GroupControl : GroupBox
    {
    }

    public class BaseEdit : Control
    {
    }

    public class TextEdit : BaseEdit
    {
    }

    public class MemoEdit : TextEdit
    {
    }

    public class MemoExEdit : TextEdit
    {
    }

    public class ComboBoxEdit : TextEdit
    {
    }

    /// <summary>
    /// Hands each call on to the Windows Forms message box, which opens a real dialog.
    /// </summary>
    public static class XtraMessageBox
    {
        /// <summary>
        /// Every overload opens the standard Windows Forms message box, whereas DevExpress's
        /// XtraMessageBox shows its own skinned form.
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(text, caption, buttons);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
        }
    }
}
