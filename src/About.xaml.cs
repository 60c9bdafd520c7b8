/*
 * Shows the About dialog; a click on any of its hyperlinks wired to this handler passes the link's
 * NavigateUri string to Process.Start, which opens it through the shell.
 */
using System.Windows;
using System.Diagnostics;

namespace BlobExplorer
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Documents.Hyperlink link = (System.Windows.Documents.Hyperlink)sender;
            Process.Start(link.NavigateUri.ToString());
        }
    }
}
