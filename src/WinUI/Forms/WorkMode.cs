/*
 * Declares three working modes with explicit underlying values zero, one and two.
 */
namespace Pribetix.WinUI.Forms
{
    public enum WorkMode
    {
        New = 0,
        Edit = 1,
        Read = 2
    }
}
