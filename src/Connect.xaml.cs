using System.Windows;
using System.Windows.Input;
using Microsoft.Samples.ServiceHosting.StorageClient;

namespace BlobExplorer
{
    /// <summary>
    /// Interaction logic for Connect.xaml
    /// </summary>
    public partial class Connect : Window
    {
        private StorageAccountInfo storageInfo;

        /// <summary>
        /// The account name and key boxes edit the account info through StorageInfo, which the
        /// window reads back once the dialog is confirmed.
        /// </summary>
        public Connect(StorageAccountInfo info)
        {
            this.storageInfo = info;
            this.InitializeComponent();
            // Handles the Connect command routed from the Connect button; closing with true is the
            // only way to confirm.
            this.CommandBindings.Add(new CommandBinding(Commands.Connect, this.OnConnect));
            this.DataContext = this;
        }

        public StorageAccountInfo StorageInfo
        {
            get
            {
                return (this.storageInfo);
            }
        }

        void OnConnect(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
