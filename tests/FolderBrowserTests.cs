/*
 * Tests FolderBrowser in two ways: filter rules checked directly, and a full modal run over a
 * temporary directory. In the modal run, the Shown handler drives the open dialog and records the
 * listed names, and the SelectionChanged handler captures the path to compare with SelectedPath.
 */
using System;
using System.IO;
using System.Windows.Forms;
using UtilityLibrary.WinControls;
using Xunit;

public class FolderBrowserTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so these fields start fresh, and listed starts
    /// empty so names can be appended.
    /// </summary>
    private FolderBrowser browser = new FolderBrowser();
    private string listed = "";
    private string selected = null;

    [Fact]
    public void RulesHideEntriesPerKind(){
        FileFilterSpecificationCollection items = new FileFilterSpecificationCollection();
        FolderBrowserFilter filter = new FolderBrowserFilter( items );
        items.Add( new FileFilterSpecification( "txt$", true, false ) );
        // With only a file rule, a file that matches no rule is hidden, while folders stay visible
        // because no folder rule exists.
        Assert.True( filter.ShouldFilter( "a.md", false ) );
        Assert.False( filter.ShouldFilter( "logs", true ) );
        items.Add( new FileFilterSpecification( "^src$", false, true ) );
        Assert.True( filter.ShouldFilter( "logs", true ) );
        Assert.False( filter.ShouldFilter( "src", true ) );
        items.Add( new FileFilterSpecification( "log$", true, false ) );
        Assert.False( filter.ShouldFilter( "a.txt", false ) );
        // An unbalanced pattern is expected to be rejected on assignment; ThrowsAny also accepts
        // derived exception types.
        Assert.ThrowsAny<ArgumentException>( delegate { new FileFilterSpecification().Filter = "("; } );
    }

    [Fact]
    public void DialogListsFilteredEntriesAndReturnsTheChosenOne(){
        string root = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
        string sub = Path.Combine( root, "sub" );
        Directory.CreateDirectory( sub );
        File.WriteAllText( Path.Combine( root, "keep.txt" ), "" );
        File.WriteAllText( Path.Combine( root, "drop.log" ), "" );
        browser.RootFolder = root;
        browser.Filter.ApplyFilter = true;
        browser.Filter.Items.Add( new FileFilterSpecification( "txt$", true, false ) );
        browser.Shown += new EventHandler( OnShown );
        browser.SelectionChanged += new SelectionChangedEventHandler( OnSelectionChanged );
        Assert.Equal( DialogResult.OK, browser.ShowDialog() );
        // drop.log should be hidden by the txt$ rule, and sub should stay because no folder rule
        // exists.
        Assert.Equal( "keep.txt sub ", listed );
        Assert.Equal( sub, browser.SelectedPath );
        Assert.Equal( sub, selected );
        Directory.Delete( root, true );
    }

    /// <summary>
    /// Runs once the form is shown, while ShowDialog is still blocking, and relies on the tree view
    /// being the form's first control.
    /// </summary>
    private void OnShown( object sender, EventArgs e ){
        TreeView tree = (TreeView) browser.Controls[0];
        tree.Nodes[0].Expand();
        foreach( TreeNode node in tree.Nodes[0].Nodes ){
            listed += node.Text + " ";
        }
        tree.SelectedNode = tree.Nodes[0].LastNode;
        browser.AcceptButton.PerformClick();
    }

    private void OnSelectionChanged( object sender, SelectionChangedEventArgs e ){
        selected = e.Path;
    }
}
