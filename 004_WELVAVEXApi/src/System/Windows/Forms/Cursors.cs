/*
 * An internal enum in System.Windows.Forms with only Default and WaitCursor members.
 */
namespace System.Windows.Forms
{
    enum Cursors
    {
        Default,
        WaitCursor
    }
}
