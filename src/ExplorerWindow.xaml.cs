/*
 * Main window for browsing blob storage. It connects to an account, lists its containers and the
 * blobs of the selected one, and creates, downloads, opens and deletes them. Containers, Blobs and
 * the Connected property are bound from XAML through a DataContext that is the window itself, and
 * menu commands reach the On* handlers through command bindings. Blob listing, upload and download
 * run as delegates on the thread pool via BeginInvoke. Their results are posted back through the
 * SynchronizationContext captured in the constructor, and names of running transfers are kept in
 * two locked lists that drive the status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Samples.ServiceHosting.StorageClient;
using Microsoft.Win32;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading;

namespace BlobExplorer
{
    /// <summary>
    /// Interaction logic for ExplorerWindow.xaml
    /// </summary>
    public partial class ExplorerWindow : Window
    {
        /// <summary>
        /// Bound container list, filled by PopulateContainers and edited by the container add and
        /// delete handlers, all on the UI thread.
        /// </summary>
        public ObservableCollection<BlobContainer> Containers { get; set; }
        /// <summary>
        /// Blobs of the selected container; worker threads never touch it directly but post their
        /// changes to the UI thread.
        /// </summary>
        public ObservableCollection<BlobProperties> Blobs { get; set; }

        /// <summary>
        /// Registered without metadata, so it reads false until OnConnect succeeds.
        /// </summary>
        public static readonly DependencyProperty ConnectedProperty = DependencyProperty.Register("Connected", typeof(bool), typeof(ExplorerWindow));

        /// <summary>
        /// Taken from the constructor's thread; the window must be created on the UI thread so that
        /// posted callbacks can touch controls and bound collections.
        /// </summary>
        private SynchronizationContext syncCtx;
        /// <summary>
        /// Set by a successful OnConnect and cleared by OnDisconnect.
        /// </summary>
        private BlobStorage storage;

        /// <summary>
        /// Names of uploads and downloads in progress. Each list is also its own lock, taken alone
        /// by the add and remove helpers and in upload-then-download order by UpdateStatus.
        /// </summary>
        private List<string> uploadNames = new List<string>();
        private List<string> downloadNames = new List<string>();

        // Counts the blob listings started, so that only the latest one fills the list.
        private int blobListings;

        /// <summary>
        /// Title prefix: OnConnect appends the endpoint after a dash, and OnDisconnect restores the
        /// plain value.
        /// </summary>
        private string standardTitle = "Azure Blob Storage Explorer";

        /// <summary>
        /// Called on the UI thread before a transfer starts, while the remove helpers run on pool
        /// threads, which is why the list is locked.
        /// </summary>
        private void AddUpload(string name)
        {
            lock (uploadNames)
            {
                uploadNames.Add(name);
            }
            UpdateStatus();
        }

        private void RemoveUpload(string name)
        {
            lock (uploadNames)
            {
                // List.Remove drops only the first matching entry, so two uploads of the same name
                // stay listed until both have finished.
                uploadNames.Remove(name);
            }
            UpdateStatus();
        }

        private void AddDownload(string name)
        {
            lock (downloadNames)
            {
                downloadNames.Add(name);
            }
            UpdateStatus();
        }

        private void RemoveDownload(string name)
        {
            lock (downloadNames)
            {
                downloadNames.Remove(name);
            }
            UpdateStatus();

        }

        /// <summary>
        /// Builds the status text under both locks, downloads first: with downloads running and one
        /// upload it is "Downloading: " plus the delimited list, then " : ", then "Uploading: "
        /// plus the upload's name. With nothing running the text is empty. The result is posted
        /// rather than assigned, because most callers are worker threads.
        /// </summary>
        private void UpdateStatus()
        {
            string statusText = "";
            lock (uploadNames)
            {
                lock (downloadNames)
                {
                    if (downloadNames.Count > 0)
                    {
                        statusText = string.Format("Downloading: {0}", downloadNames.GetDelimitedList());
                        if (uploadNames.Count > 0)
                        {
                            statusText += " : ";
                        }
                    }
                    if (uploadNames.Count > 0)
                    {
                        statusText += string.Format("Uploading: {0}", uploadNames.GetDelimitedList());
                    }
                }
            }
            this.syncCtx.Post(delegate(object unused) { status.Text = statusText; }, null);
        }

        public bool Connected
        {
            get { return (bool)GetValue(ConnectedProperty); }
            set { SetValue(ConnectedProperty, value); }
        }

        /// <summary>
        /// Each command from Commands is bound to its handler, and the blob list's drag and
        /// double-click events and the container list's selection change are hooked up before the
        /// sync context is captured.
        /// </summary>
        public ExplorerWindow()
        {
            InitializeComponent();
            Containers = new ObservableCollection<BlobContainer>();
            Blobs = new ObservableCollection<BlobProperties>();

            this.DataContext = this;

            this.CommandBindings.Add(new CommandBinding(Commands.Connect, OnConnect));
            this.CommandBindings.Add(new CommandBinding(Commands.Disconnect, OnDisconnect));
            this.CommandBindings.Add(new CommandBinding(Commands.AddContainer, OnAddContainer));
            this.CommandBindings.Add(new CommandBinding(Commands.DeleteContainer, OnDeleteContainer));
            this.CommandBindings.Add(new CommandBinding(Commands.AddBlob, OnAddBlob));
            this.CommandBindings.Add(new CommandBinding(Commands.DeleteBlob, OnDeleteBlob));
            this.CommandBindings.Add(new CommandBinding(Commands.GetBlob, OnGetBlob));
            this.CommandBindings.Add(new CommandBinding(Commands.OpenBlob, OnOpenBlob));
            this.CommandBindings.Add(new CommandBinding(Commands.Refresh, OnRefresh));
            this.CommandBindings.Add(new CommandBinding(Commands.About, OnAbout));
            this.CommandBindings.Add(new CommandBinding(Commands.CopyUri, OnCopyUri));
            this.CommandBindings.Add(new CommandBinding(Commands.ViewMetadata, OnViewMetadata));
            this.CommandBindings.Add(new CommandBinding(Commands.Exit, OnExit));

            details.DragEnter += new DragEventHandler(details_DragEnter);
            details.MouseDoubleClick += new MouseButtonEventHandler(details_MouseDoubleClick);
            contents.SelectionChanged += new SelectionChangedEventHandler(ContainerSelected);
            syncCtx = SynchronizationContext.Current;
        }

        private void details_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenBlob();
        }

        /// <summary>
        /// Accepts every drag over the blob list as a copy, whatever its data; the format is
        /// checked only on drop.
        /// </summary>
        private void details_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Uploads each dropped file into the selected container, named after its file name and
        /// with no metadata. A DataObject supplies the full drop list; any other data object falls
        /// back to the FileNameW format, of which only the first name is used.
        /// </summary>
        private void details_Drop(object sender, DragEventArgs e)
        {
            if (contents.SelectedItem == null)
            {
                MessageBox.Show("You must select a container to add blobs to");
                return;
            }
            string[] formats = e.Data.GetFormats();
            if (formats.Contains("FileDrop"))
            {
                DataObject obj = e.Data as DataObject;
                StringCollection strings = null;
                if (obj != null)
                {
                    strings = obj.GetFileDropList();
                }
                else
                {
                    string[] fileNames = (string[])e.Data.GetData("FileNameW");
                    strings = new StringCollection();
                    strings.Add(fileNames[0]);
                }
                foreach (string s in strings)
                {
                    AddBlob(Path.GetFileName(s), s, null);
                }
            }
        }

        /// <summary>
        /// Re-reads the blob's properties by name from the selected container, synchronously on the
        /// UI thread, and shows their Metadata in the dialog.
        /// </summary>
        private void OnViewMetadata(object sender, ExecutedRoutedEventArgs e)
        {
            BlobProperties props = (BlobProperties)details.SelectedItem;
            if (props == null)
            {
                MessageBox.Show("You must select a blob to open");
                return;
            }
            props = ((BlobContainer)contents.SelectedItem).GetBlobProperties(props.Name);

            ViewMetadata metaDlg = new ViewMetadata(props.Metadata);
            metaDlg.ShowDialog();
        }

        private void OnCopyUri(object sender, ExecutedRoutedEventArgs e)
        {
            Clipboard.SetText(((BlobProperties)details.SelectedItem).Uri.ToString());
        }


        /// <summary>
        /// Every selection change restarts the blob listing, which also empties the current list at
        /// once.
        /// </summary>
        private void ContainerSelected(object sender, SelectionChangedEventArgs e)
        {
            PopulateBlobs();
        }

        private void OnOpenBlob(object sender, ExecutedRoutedEventArgs e)
        {
            OpenBlob();
        }

        /// <summary>
        /// Only blobs in non-private containers are opened, by handing the blob URI to the shell
        /// with no credentials; a private container gets a message pointing to Get Blob instead.
        /// </summary>
        private void OpenBlob()
        {
            BlobProperties props = (BlobProperties)details.SelectedItem;
            if (props == null)
            {
                MessageBox.Show("You must select a blob to open");
                return;
            }

            if (((BlobContainer)contents.SelectedItem).GetContainerAccessControl() == ContainerAccessControl.Private)
            {
                MessageBox.Show("This container is private. You must download the blob using Get Blob and open the local copy", "Open Blob");
                return;
            }
            Process.Start(new ProcessStartInfo(props.Uri.ToString()));
        }

        /// <summary>
        /// Suggests the part of the blob name after the last '/', so "docs/sub/a.txt" offers
        /// "a.txt", and starts in the user's Personal folder.
        /// </summary>
        private void OnGetBlob(object sender, ExecutedRoutedEventArgs e)
        {
            BlobProperties prop = (BlobProperties)details.SelectedItem;
            if (prop == null)
            {
                MessageBox.Show("You must select a blob to retrieve");
                return;
            }

            SaveFileDialog fileDlg = new SaveFileDialog();
            if (prop.Name.Contains('/'))
            {
                fileDlg.FileName = prop.Name.Substring(prop.Name.LastIndexOf('/') + 1);
            }
            else
            {
                fileDlg.FileName = prop.Name;
            }
            fileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            bool? result = fileDlg.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                // The container is read now, so changing the selection during the download does
                // not change which container is read.
                BlobContainer container = (BlobContainer)contents.SelectedItem;
                // The file is created before the download starts and closed by the worker once
                // GetBlob returns or throws.
                FileStream fs = File.Create(fileDlg.FileName);
                BlobContents blob = new BlobContents(fs);
                // Shown in the status before the worker starts; the worker's finally block removes
                // it whether GetBlob succeeds or throws.
                AddDownload(prop.Name);

                Action asyncAct = new Action(delegate()
                {
                    try
                    {
                        container.GetBlob(prop.Name, blob, false);
                    }
                    finally
                    {
                        RemoveDownload(prop.Name);
                        fs.Close();
                    }
                });
                asyncAct.BeginInvoke(delegate(IAsyncResult ar)
                {
                    // EndInvoke rethrows any exception from the worker here, on the thread-pool
                    // callback, where it is caught so that it does not end the program.
                    try
                    {
                        asyncAct.EndInvoke(ar);
                    }
                    catch (Exception)
                    {
                        syncCtx.Post(delegate(object o) { MessageBox.Show(string.Format("Download failed: {0}", prop.Name)); }, null);
                    }
                }, null);
            }
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            PopulateContainers();
        }

        private void OnExit(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void OnAbout(object sender, ExecutedRoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// Deletes every selected blob with one request each, synchronously on the UI thread, then
        /// relists the container. SelectedItem is checked only to catch the case of nothing being
        /// selected.
        /// </summary>
        private void OnDeleteBlob(object sender, ExecutedRoutedEventArgs e)
        {
            BlobProperties prop = (BlobProperties)details.SelectedItem;
            if (prop == null)
            {
                MessageBox.Show("You must select a blob to delete");
                return;
            }
            foreach (BlobProperties blob in details.SelectedItems)
            {
                BlobContainer container = (BlobContainer)contents.SelectedItem;
                container.DeleteBlob(blob.Name);
            }
            PopulateBlobs();
        }

        /// <summary>
        /// Empties the list at once, then lists the selected container on the thread pool. Each
        /// call takes a new number from blobListings, and a result is shown only if its number is
        /// still the latest. If container A's listing ends after B was selected, A's blobs are
        /// dropped. When disconnected or when no container is selected, the list stays empty.
        /// </summary>
        private void PopulateBlobs()
        {
            Blobs.Clear();
            // Incremented only on the UI thread, and the compare in the posted callback also runs
            // there, so no lock is needed.
            int listing = ++blobListings;
            if (Connected && contents.SelectedItem != null)
            {
                BlobContainer container = (BlobContainer)contents.SelectedItem;
                IEnumerable<object> items = null;

                Action asyncAct = new Action(delegate()
                {
                    // Written by the worker and read only after EndInvoke has succeeded, inside
                    // the posted callback.
                    items = container.ListBlobs("", false);
                });

                asyncAct.BeginInvoke(delegate(IAsyncResult ar)
                {
                    try
                    {
                        asyncAct.EndInvoke(ar);
                    }
                    catch (Exception)
                    {
                        syncCtx.Post(delegate(object o) { MessageBox.Show(string.Format("Listing failed: {0}", container.ContainerName)); }, null);
                        return;
                    }
                    // Blobs is bound to the ListView, so items are added on the UI thread only, and
                    // only while no later listing has started.
                    syncCtx.Post(new SendOrPostCallback(delegate(object cb)
                    {
                        if (listing != blobListings)
                        {
                            return;
                        }
                        foreach (object b in items)
                        {
                            // Entries from ListBlobs that are not BlobProperties are skipped.
                            BlobProperties p = b as BlobProperties;
                            if (p != null)
                            {
                                Blobs.Add(p);
                            }
                        }
                    }), null);
                }, null);
            }
        }

        /// <summary>
        /// Waits for the AddBlob dialog to close, then uploads its file under the chosen name with
        /// the parsed metadata.
        /// </summary>
        private void OnAddBlob(object sender, ExecutedRoutedEventArgs e)
        {
            if (contents.SelectedItem == null)
            {
                MessageBox.Show("You must select a container to add blobs to");
                return;
            }
            AddBlob dlg = new AddBlob();
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                AddBlob(dlg.BlobName, dlg.File, dlg.Metadata);
            }
        }

        /// <summary>
        /// The file is opened here on the UI thread, uploaded on the thread pool and closed once the
        /// upload ends; CreateBlob's true argument asks it to overwrite an existing blob of the same
        /// name.
        /// </summary>
        private void AddBlob(string blobName, string fileName, System.Collections.Specialized.NameValueCollection metadata)
        {
            // The container is captured before the upload starts; the posted callback later
            // compares it with the selection at that time.
            BlobContainer container = (BlobContainer)contents.SelectedItem;
            FileInfo info = new FileInfo(fileName);
            BlobProperties props = new BlobProperties(blobName);
            // The content type comes from the file's extension, so "report.png" looks up ".png".
            props.ContentType = GetContentType(Path.GetExtension(fileName));
            props.Metadata = metadata;
            // Opened synchronously, so a missing or locked file throws here on the UI thread
            // before anything is queued or shown in the status.
            FileStream fs = info.OpenRead();
            BlobContents blob = new BlobContents(fs);
            BlobProperties prop = null;

            Action asyncAct = new Action(delegate()
            {
                container.CreateBlob(props, blob, true);
                // The properties are read back after the upload, so the list shows the server's
                // view of the blob rather than the props built above.
                prop = container.GetBlobProperties(blobName);
            });
            AsyncCallback cb = new AsyncCallback(delegate(IAsyncResult ar)
            {
                // The stream is closed first, whether the upload succeeded or failed.
                fs.Close();
                try
                {
                    asyncAct.EndInvoke(ar);
                }
                catch (Exception)
                {
                    RemoveUpload(blobName);
                    syncCtx.Post(delegate(object o) { MessageBox.Show(string.Format("Upload failed: {0}", blobName)); }, null);
                    return;
                }
                SendOrPostCallback callback = new SendOrPostCallback(delegate(object o)
                {
                    // The blob is listed only while its container is still selected.
                    if (contents.SelectedItem != container)
                    {
                        return;
                    }
                    // Replaces an existing entry of the same name so that an overwrite is not
                    // listed twice. Exactly one match is removed; with several matches, all of
                    // them are kept.
                    var sameName = Blobs.Where(delegate(BlobProperties y)
                    {
                        return prop.Name == y.Name;
                    });
                    if (sameName.Count() == 1)
                    {
                        BlobProperties y = sameName.First();
                        Blobs.Remove(y);
                    }
                    Blobs.Add(prop);
                });
                syncCtx.Post(callback, null);
                // Runs on the pool thread right after the post, so the status can clear just
                // before the list shows the blob.
                RemoveUpload(blobName);
            });
            // Added to the status before BeginInvoke, so the callback's RemoveUpload can never run
            // first.
            AddUpload(blobName);
            asyncAct.BeginInvoke(cb, null);
        }

        /// <summary>
        /// Reads the "Content Type" value of the extension's key under HKEY_CLASSES_ROOT. Without
        /// that value, ".xap" maps to the Silverlight type and anything else to
        /// application/unknown. The fixed png, jpeg and doc mappings below apply only when the
        /// registry read throws SecurityException.
        /// </summary>
        private string GetContentType(string extension)
        {
            string contentType = "application/unknown";
            try
            {
                using (RegistryKey reg = Registry.ClassesRoot.OpenSubKey(extension, false))
                {
                    if (reg != null && reg.GetValue("Content Type") != null)
                    {
                        contentType = reg.GetValue("Content Type").ToString();
                    }
                    else
                    {
                        switch (extension)
                        {
                            case ".xap":
                                contentType = "application/x-silverlight-app";
                                break;
                        }
                    }
                }
                // Returning inside the try means the switch below is reached only through the
                // SecurityException catch.
                return contentType;
            }
            // Permissions failure is expected when running as partial trust in the browser. Use default values
            catch (System.Security.SecurityException)
            {
            }
            switch (extension)
            {
                case ".png":
                    contentType = "image/png";
                    break;
                case ".jpg":
                case ".jpeg":
                    contentType = "image/jpeg";
                    break;
                case ".doc":
                case ".docx":
                    contentType = "application/msword";
                    break;
            }
            return contentType;
        }

        /// <summary>
        /// Clears both lists and the title and drops the storage reference, so a new Connect is
        /// needed before any container action.
        /// </summary>
        private void OnDisconnect(object sender, ExecutedRoutedEventArgs e)
        {
            Connected = false;
            Blobs.Clear();
            Containers.Clear();
            this.Title = standardTitle;
            this.storage = null;
        }

        /// <summary>
        /// Deletes synchronously on the UI thread. Confirmation is asked only when the loaded blob
        /// list is non-empty. The container leaves the bound list before the delete request is
        /// sent.
        /// </summary>
        private void OnDeleteContainer(object sender, ExecutedRoutedEventArgs e)
        {
            if (contents.SelectedItem == null)
            {
                MessageBox.Show("You must select a container to delete");
                return;
            }
            if (Blobs.Count > 0)
            {
                MessageBoxResult answer = MessageBox.Show("This container contains blobs, are you sure you wish to delete it?", "Delete Container", MessageBoxButton.YesNo);
                if (answer == MessageBoxResult.No) return;
            }
            BlobContainer container = (BlobContainer)contents.SelectedItem;
            Containers.Remove(container);
            container.DeleteContainer();
        }
        private void OnAddContainer(object sender, ExecutedRoutedEventArgs e)
        {
            AddContainer dlg = new AddContainer();
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                AddNewContainer(dlg.ContainerName, dlg.PublicContainer);
            }
        }

        /// <summary>
        /// Container names are lowercased first, so "Photos" creates "photos". The new container is
        /// appended to the list without a full refresh.
        /// </summary>
        private void AddNewContainer(string name, bool publicContainer)
        {
            BlobContainer blobContainer = storage.GetBlobContainer(name.ToLower());
            // An empty metadata collection is sent along with the chosen access level.
            blobContainer.CreateContainer(new System.Collections.Specialized.NameValueCollection(), publicContainer ? ContainerAccessControl.Public : ContainerAccessControl.Private);
            Containers.Add(blobContainer);
        }

        /// <summary>
        /// The command parameter chooses between the local endpoint, which has a fixed account name
        /// and key, and the cloud endpoint, which takes its account and key from app settings. If
        /// the resulting account info is incomplete, the Connect dialog asks for it, and cancelling
        /// aborts. An exception while creating the storage or listing containers shows a message
        /// and leaves Connected as it was.
        /// </summary>
        private void OnConnect(object sender, ExecutedRoutedEventArgs e)
        {
            // bool.Parse accepts only "true" or "false", ignoring case, and throws on anything
            // else, including null.
            bool isLocal = bool.Parse((string)e.Parameter);
            Uri blobStorageEndpoint = null;
            string accountName = null;
            string accountSharedKey = null;
            if (isLocal)
            {
                accountName = "devstoreaccount1";
                accountSharedKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
                // The devBlobStorageUri setting replaces the default local endpoint on port 10000.
                if (ConfigurationManager.AppSettings["devBlobStorageUri"] != null)
                {
                    blobStorageEndpoint = new Uri(ConfigurationManager.AppSettings["devBlobStorageUri"]);
                }
                else
                {
                    blobStorageEndpoint = new Uri("http://127.0.0.1:10000");
                }
            }
            else
            {
                blobStorageEndpoint = new Uri("http://blob.core.windows.net");
                // Missing cloudAccount or cloudKey settings leave those values null.
                if (ConfigurationManager.AppSettings["cloudAccount"] != null)
                {
                    accountName = ConfigurationManager.AppSettings["cloudAccount"];
                }
                if (ConfigurationManager.AppSettings["cloudKey"] != null)
                {
                    accountSharedKey = ConfigurationManager.AppSettings["cloudKey"];
                }
            }
            StorageAccountInfo info = new StorageAccountInfo(blobStorageEndpoint, null, accountName, accountSharedKey, true);
            if (!info.IsCompleteSetting())
            {
                Connect expConnect = new Connect(info);
                bool? result = expConnect.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    info = expConnect.StorageInfo;
                }
                else
                {
                    return;
                }
            }
            try
            {
                storage = BlobStorage.Create(info);
                // A five-minute timeout, set before the first listing.
                storage.Timeout = TimeSpan.FromMinutes(5);
                // Connected and the title change only after this listing has succeeded.
                PopulateContainers();
                string tmpTitle = null;

                if (isLocal)
                {
                    tmpTitle = info.BaseUri.ToString();
                }
                else
                {
                    tmpTitle = string.Format("http://{0}.{1}", info.AccountName, info.BaseUri.DnsSafeHost);
                }
                this.Title = string.Format("{0} - {1}", standardTitle, tmpTitle);
                Connected = true;
            }
            catch (Exception)
            {
                MessageBox.Show("Connect failed: credential mismatch");
            }
        }

        /// <summary>
        /// Lists containers synchronously on the UI thread, after first clearing the bound list.
        /// </summary>
        private void PopulateContainers()
        {
            Containers.Clear();
            foreach (BlobContainer container in storage.ListBlobContainers())
            {
                Containers.Add(container);
            }
        }
    }
}
