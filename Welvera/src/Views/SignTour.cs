/*
 * Asks the user to confirm before a sign-up form closes while DirtyClosing is set, which it is
 * from the start.
 */
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace Welvera.Views
{
	static class SignTour
	{
		static SignTour()
		{
			DirtyClosing = true;
		}

		// ReSharper disable once InconsistentNaming
		public const string DefaultFolderName = "Welvera";
		public static bool DirtyClosing { get; set; }

		/// <summary>
		/// Meant as a FormClosing handler. Any answer but Yes cancels the close.
		/// </summary>
		public static void CheckClosing(object sender, FormClosingEventArgs e)
		{
			if (DirtyClosing)
			{
				if (DialogResult.Yes != MessageBox.Show(Properties.Resources.tWarnCloseSignForm, Properties.Resources.tWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
				{
					e.Cancel = true;
				}
			}
		}

	}
}
