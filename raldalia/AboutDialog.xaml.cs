using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace raldalia {
	/// <summary>
	/// Logic to show about dialog of "Purentro"
	/// </summary>
	public partial class AboutDialog : Window {

		/// <summary>
		/// OpenURI command
		/// </summary>
		public static readonly RoutedUICommand OpenURI = new RoutedUICommand();
		
		/// <summary>
		/// Constructor
		/// </summary>
		public AboutDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// OpenURI command executed logic
		/// </summary>
		private void ExecOpenURI(object sender, ExecutedRoutedEventArgs e)
		{
			// The link target is read from the project resources, so it can change without
			// touching this handler.
			Process.Start(raldalia.Properties.Resources.DenasuURL);
		}

		/// <summary>
		/// Close command executed logic
		/// </summary>
		private void ExecClose(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}
	}
}
