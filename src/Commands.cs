/*
 * Defines the routed commands that the explorer's windows share, as static read-only instances, so
 * that menus, buttons and handlers all refer to the same objects. A command does nothing by
 * itself. A window must add a CommandBinding for it, as the connect dialog does, before invoking
 * it has any effect.
 */
using System.Windows.Input;

namespace BlobExplorer
{
    /// <summary>
    /// Holder of command information
    /// </summary>
	public static class Commands
	{
		/// <summary>
		/// The name string identifies the command, and typeof(Commands) records this class as its
		/// owner.
		/// </summary>
		public readonly static RoutedCommand Connect = new RoutedCommand("Connect", typeof(Commands));
        public readonly static RoutedCommand Cancel = new RoutedCommand("Cancel", typeof(Commands));
		public readonly static RoutedCommand Disconnect = new RoutedCommand("Disconnect", typeof(Commands));
		public readonly static RoutedCommand AddContainer = new RoutedCommand("AddContainer", typeof(Commands));
		public readonly static RoutedCommand DeleteContainer = new RoutedCommand("DeleteContainer", typeof(Commands));
		public readonly static RoutedCommand AddBlob = new RoutedCommand("AddBlob", typeof(Commands));
		public readonly static RoutedCommand DeleteBlob = new RoutedCommand("DeleteBlob", typeof(Commands));
		public readonly static RoutedCommand GetBlob = new RoutedCommand("GetBlob", typeof(Commands));
        public readonly static RoutedCommand OpenBlob = new RoutedCommand("OpenBlob", typeof(Commands));
        public readonly static RoutedCommand CopyUri = new RoutedCommand("CopyUri", typeof(Commands));
        public readonly static RoutedCommand ViewMetadata = new RoutedCommand("ViewMetadata", typeof(Commands));
        /// <summary>
        /// Like the others, these stay disabled wherever no binding in the element route handles
        /// them.
        /// </summary>
        public readonly static RoutedCommand Exit = new RoutedCommand("Exit", typeof(Commands));
        public readonly static RoutedCommand Refresh = new RoutedCommand("Refresh", typeof(Commands));
        public readonly static RoutedCommand About = new RoutedCommand("About", typeof(Commands));
	}
}
