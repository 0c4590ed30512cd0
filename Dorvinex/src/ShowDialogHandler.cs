/*
 * Delegate types matching a form's ShowDialog with an owner and the MessageBox.Show overloads,
 * each returning the chosen DialogResult.
 */
using System.Windows.Forms;

namespace Dorvinex
{
	public delegate DialogResult ShowDialogHandler(IWin32Window owner);
	public delegate DialogResult ShowMessageHandler(IWin32Window Owner, string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon, MessageBoxDefaultButton DefaultButton);
    public delegate DialogResult ShowSimpleMessageHandler(IWin32Window Owner, string Text, string Caption);
}
