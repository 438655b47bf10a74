/*
 * Shows a dialog whose tree lists the folders and files under a root folder, reading each folder's
 * entries only when its node is first expanded. Each node's Name holds the entry's full path and
 * its Text the bare name. With the filter on, names are tested against regular-expression
 * specifications, and an entry is hidden when specifications apply to its kind and none matches.
 * Selecting a node raises SelectionChanged with the path held in unmanaged memory, and closing
 * with OK stores the selected path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls {
    public class FolderBrowserFilter {
        /// <summary>
        /// Off by default; FolderBrowser calls ShouldFilter only while this is true, and only for
        /// nodes expanded afterwards.
        /// </summary>
        public bool ApplyFilter {
            get { return applyFilter; }
            set { applyFilter = value; }
        }
        /// <summary>
        /// Returns true to hide the entry. Only specifications whose flag fits the entry's kind are
        /// tried; the first match stops the loop with false, and a miss sets true. With file specs
        /// "\.txt$" and "\.cs$", "a.cs" misses then matches and stays, while "a.png" misses both
        /// and is hidden. With no applicable spec, nothing is hidden. Each spec tried needs its
        /// Filter set, since RegularExpression is null until then.
        /// </summary>
        public virtual bool ShouldFilter( string file, bool isFolder ){

            bool shouldFilter = false;

            if( items.Count > 0 ){
                foreach( FileFilterSpecification item in items ){
                    if( isFolder ){
                        if( item.ApplyToFolder ){
                            if( item.RegularExpression.IsMatch( file ) ){
                                shouldFilter = false;
                                break;
                            } else {
                                shouldFilter = true;
                            }
                        }
                    } else if( item.ApplyToFile ){
                        if( item.RegularExpression.IsMatch( file ) ){
                            shouldFilter = false;
                            break;
                        } else {
                            shouldFilter = true;
                        }
                    }
                }
            }

            return shouldFilter;

        }
        public FileFilterSpecificationCollection Items {
            get { return items; }
        }
        private bool applyFilter = false;
        private FileFilterSpecificationCollection items = null;
        public FolderBrowserFilter() {
            items = new FileFilterSpecificationCollection();
        }
        /// <summary>
        /// The collection is used as given; ShouldFilter reads its Count, so it must be non-null.
        /// </summary>
        public FolderBrowserFilter( FileFilterSpecificationCollection items ) {
            this.items = items;
        }
    }

    public class FileFilterSpecification {
        private Regex regularExpression = null;
        private string filter = "";
        private bool applyToFile = true;
        /// <summary>
        /// A new specification applies to files only until these flags change.
        /// </summary>
        private bool applyToFolder = false;
        public bool ApplyToFile {
            get { return applyToFile; }
            set { applyToFile = value; }
        }
        public bool ApplyToFolder {
            get { return applyToFolder; }
            set { applyToFolder = value; }
        }
        /// <summary>
        /// Setting the pattern compiles it at once, so an invalid pattern throws here rather than
        /// while filtering; an unanchored pattern matches anywhere in the name.
        /// </summary>
        public string Filter {
            get { return filter; }
            set {
                filter = value;
                regularExpression = new Regex( filter );
            }
        }
        internal Regex RegularExpression {
            get { return regularExpression; }
        }
        public FileFilterSpecification() {
        }
        public FileFilterSpecification( string filter, bool applyToFile, bool applyToFolder ) {
            // Goes through the property so the pattern is compiled.
            this.Filter = filter;
            this.applyToFile = applyToFile;
            this.applyToFolder = applyToFolder;
        }
    }

    /// <summary>
    /// Pidl points to a UTF-16 copy of the path owned by the SafePidl, valid while this object
    /// keeps it reachable.
    /// </summary>
    public class SelectionChangedEventArgs {
        private FolderBrowser.SafePidl pidl = null;
        public IntPtr Pidl {
            get { return pidl.Pidl; }
        }
        public string Path {
            get { return pidl.Path; }
        }
        internal SelectionChangedEventArgs( FolderBrowser.SafePidl pidl ) {
            this.pidl = pidl;
        }
    }

    public class FileFilterSpecificationCollection : System.Collections.CollectionBase {
        /// <summary>
        /// Returns the stored index; the order of adds is the order ShouldFilter tries them.
        /// </summary>
        public int Add( FileFilterSpecification item ){
            return List.Add( item );
        }
    }

    public delegate void SelectionChangedEventHandler( object sender, SelectionChangedEventArgs e );

    public class FolderBrowser : Form {
        /// <summary>
        /// Allocates the path string in COM task memory and frees it in the finalizer once
        /// collected; Path reads it back up to its terminating null.
        /// </summary>
        internal class SafePidl {
            private IntPtr pidl = IntPtr.Zero;
            public IntPtr Pidl {
                get { return pidl; }
            }
            public string Path {
                get { return Marshal.PtrToStringUni( pidl ); }
            }
            public SafePidl( string path ) {
                pidl = Marshal.StringToCoTaskMemUni( path );
            }
            ~SafePidl() {
                Marshal.FreeCoTaskMem( pidl );
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Defaults to the user's Personal folder; a change takes effect on the next load, since
        /// OnLoad rebuilds the tree.
        /// </summary>
        private string rootFolder = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
        private FolderBrowserFilter filter = new FolderBrowserFilter();
        private string selectedPath = "";
        private TreeView tree = new TreeView();
        public string RootFolder {
            get { return rootFolder; }
            set { rootFolder = value; }
        }
        public FolderBrowserFilter Filter {
            get { return filter; }
            set { filter = value; }
        }
        public string SelectedPath {
            get { return selectedPath; }
        }
        public FolderBrowser() {
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            tree.Dock = DockStyle.Fill;
            tree.BeforeExpand += new TreeViewCancelEventHandler( OnBeforeExpand );
            tree.AfterSelect += new TreeViewEventHandler( OnAfterSelect );
            Controls.Add( tree );
            Controls.Add( ok );
            AcceptButton = ok;
        }
        protected override void OnLoad( EventArgs e ){
            tree.Nodes.Clear();
            // The root's key is its path, read back as Name on expand; the empty child gives it an
            // expand button.
            tree.Nodes.Add( rootFolder, rootFolder ).Nodes.Add( "" );
            base.OnLoad( e );
        }
        protected override void OnFormClosed( FormClosedEventArgs e ){
            // File nodes can be selected too, so SelectedPath may name a file; any other close
            // keeps the earlier value.
            if( DialogResult == DialogResult.OK && tree.SelectedNode != null ){
                selectedPath = tree.SelectedNode.Name;
            }
            base.OnFormClosed( e );
        }
        // A folder holds one empty placeholder node until its entries are read on first expand.
        private void OnBeforeExpand( object sender, TreeViewCancelEventArgs e ){
            // A real child's Name is a full path and never empty, so a folder with one real entry
            // is not reloaded.
            if( e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Name != "" ){
                return;
            }
            e.Node.Nodes.Clear();
            string[] entries = Directory.GetFileSystemEntries( e.Node.Name );
            Array.Sort( entries );
            foreach( string entry in entries ){
                bool isFolder = Directory.Exists( entry );
                string name = Path.GetFileName( entry );
                // The filter sees only the name, such as "notes.txt", not the full path.
                if( filter.ApplyFilter && filter.ShouldFilter( name, isFolder ) ){
                    continue;
                }
                TreeNode node = e.Node.Nodes.Add( entry, name );
                if( isFolder ){
                    // Only folders get a placeholder, so file nodes show no expand button.
                    node.Nodes.Add( "" );
                }
            }
        }
        private void OnAfterSelect( object sender, TreeViewEventArgs e ){
            if( SelectionChanged != null ){
                // A fresh SafePidl is made per selection, and only when there are subscribers.
                SelectionChanged( this, new SelectionChangedEventArgs( new SafePidl( e.Node.Name ) ) );
            }
        }
    }

}
