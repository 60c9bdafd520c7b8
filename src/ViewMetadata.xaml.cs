/*
 * Shows metadata read-only: the constructor writes one key:value line per entry into a text box,
 * and clicking closes the window with a true result.
 */
using System;
using System.Windows;
using System.Collections.Specialized;
using System.Text;

namespace BlobExplorer
{
    public partial class ViewMetadata : Window
	{
        public ViewMetadata(NameValueCollection data)
		{
			this.InitializeComponent();
            this.PopulateMetadata(data);
		}

        private void PopulateMetadata(NameValueCollection data)
        {
            // A null collection leaves the text box untouched.
            if (data != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in data.Keys)
                {
                    // A key with several values appears once, because the indexer returns its
                    // values joined by commas.
                    sb.Append(string.Format("{0}:{1}\r\n", key, data[key]));
                }
                this.metadata.Text = sb.ToString();
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            this.DialogResult = true;
        }
	}
}
