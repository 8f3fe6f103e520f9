// Stand-in for the Ookii.Dialogs library, which no registry here serves: its two dialogs, handed on
// to Windows Forms' own.
using System.Windows.Forms;

namespace Ookii.Dialogs
{
	public class VistaOpenFileDialog
	{
		private readonly OpenFileDialog dialog = new OpenFileDialog();

		public string Title
		{
			get { return dialog.Title; }
			set { dialog.Title = value; }
		}

		public string Filter
		{
			get { return dialog.Filter; }
			set { dialog.Filter = value; }
		}

		public string FileName
		{
			get { return dialog.FileName; }
			set { dialog.FileName = value; }
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			return dialog.ShowDialog(owner);
		}

		public void Dispose()
		{
			dialog.Dispose();
		}
	}

	public class VistaFolderBrowserDialog
	{
		private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

		/// <summary>
		/// Read-only in this stub; Ookii's VistaFolderBrowserDialog also lets SelectedPath be set
		/// to choose the starting folder.
		/// </summary>
		public string SelectedPath
		{
			get { return dialog.SelectedPath; }
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			return dialog.ShowDialog(owner);
		}

		public void Dispose()
		{
			dialog.Dispose();
		}
	}
}
