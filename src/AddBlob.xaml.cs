/*
 * Dialog that collects a local file path, a blob name and metadata for a new blob. The path and
 * the name are dependency properties, bound through a DataContext that is the window itself.
 * Browse fills in the path and, only while no name has been typed, sets the name to the chosen
 * file's name. On OK, the metadata text box is parsed into Metadata before DialogResult closes the
 * dialog, so callers read Metadata only after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Specialized;
using System.IO;

namespace BlobExplorer
{
    public partial class AddBlob : Window
    {
        public static readonly DependencyProperty FileProperty = DependencyProperty.Register("File", typeof(string), typeof(AddBlob));
        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }
        public static readonly DependencyProperty BlobNameProperty = DependencyProperty.Register("BlobName", typeof(string), typeof(AddBlob));
        public string BlobName
        {
            get { return (string)GetValue(BlobNameProperty); }
            set { SetValue(BlobNameProperty, value); }
        }
        public NameValueCollection Metadata { get; set; }

        public AddBlob()
        {
            InitializeComponent();
            Metadata = new NameValueCollection();
            this.DataContext = this;
            
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            GenerateMetadata();
            DialogResult = true;

        }

        /// <summary>
        /// Parses one key:value pair per line and splits at the first colon, so "a:b:c" gives key
        /// "a" and value "b:c". Lines without a colon are skipped. Only the whole text is trimmed,
        /// not each key or value. A repeated key keeps every value, because NameValueCollection.Add
        /// appends values under the same key.
        /// </summary>
        private void GenerateMetadata()
        {
            string text = metadata.Text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                StringReader reader = new StringReader(text);
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf(':');
                    if (separator < 0)
                    {
                        continue;
                    }
                    string key = line.Substring(0, separator);
                    string value = line.Substring(separator + 1);
                    Metadata.Add(key, value);
                }
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            bool? result = fileDlg.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                File = fileDlg.FileName;
                // A name typed before browsing is kept; only an empty name is replaced by the file
                // name without its folder.
                if (string.IsNullOrEmpty(BlobName))
                {
                    BlobName = fileDlg.SafeFileName;
                }
            }
        }
    }
}
