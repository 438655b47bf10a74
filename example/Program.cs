/*
 * Shows a FolderBrowser dialog: the first argument, if given, becomes the root folder, and the
 * second adds one file rule. Each selection change is printed, and so is the accepted path when
 * the dialog ends with OK.
 */
using System;
using System.Windows.Forms;
using UtilityLibrary.WinControls;

public class Program {
    private static void OnSelectionChanged( object sender, SelectionChangedEventArgs e ){
        Console.WriteLine( "selected " + e.Path );
    }
    [STAThread]
    public static void Main( string[] args ){
        FolderBrowser browser = new FolderBrowser();
        if( args.Length > 0 ){
            browser.RootFolder = args[0];
        }
        browser.Filter.ApplyFilter = true;
        if( args.Length > 1 ){
            // The flags true, false make the pattern apply to files rather than folders.
            browser.Filter.Items.Add( new FileFilterSpecification( args[1], true, false ) );
        }
        browser.SelectionChanged += new SelectionChangedEventHandler( OnSelectionChanged );
        if( browser.ShowDialog() == DialogResult.OK ){
            Console.WriteLine( "chosen " + browser.SelectedPath );
        }
    }
}
