/*
 * Dialog whose inputs bind to its own properties; OK closes it reporting success.
 */
using System.Windows;

namespace BlobExplorer
{
	public partial class AddContainer : Window
	{
		public string ContainerName {get;set;}
		public bool PublicContainer {get;set;}

		public AddContainer()
		{
			this.InitializeComponent();
			// Makes this window's own properties the binding source.
			this.DataContext = this;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
