/*
 * Modal dialog for picking a folder, or a file when an extension is given, from a drive tree that
 * fills in as it is expanded. On load it lists the drives, each with a "*" placeholder child so it
 * shows an expander. It then reopens the folder last confirmed, which is kept Base64-encoded in
 * DIRECTORY.TMP. Expanding a node swaps the placeholder for real subfolders and, in file mode,
 * matching files. Each selection rebuilds FullPath and DirPath by walking up the tree, and
 * confirming saves DirPath and clears IsCancelled.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno;

public partial class BrowseFolder : Window
{
    /// <summary>
    /// Window_Loaded also turns this on whenever Extension is non-empty.
    /// </summary>
    public bool IsFile { get; set; } = false;
    /// <summary>
    /// Bare extension without dot or star, such as "txt"; Window_Loaded rewrites it into the search
    /// pattern "*.txt".
    /// </summary>
    public string Extension { get; set; } = "";

    /// <summary>
    /// Upper-case suffixes a listed file must end with; when empty, every file matching Extension
    /// is listed. It is created only in file mode.
    /// </summary>
    private List<string> ImageExtensions;

    /// <summary>
    /// FullPath is the selected node's path, file or folder, while DirPath is the deepest folder on
    /// it, so for a file it is the file's folder.
    /// </summary>
    public string FullPath = "";
    public string DirPath = "";
    /// <summary>
    /// Only Save_Click sets this to false, so closing by any other route leaves it true.
    /// </summary>
    public bool IsCancelled = true;

    /// <summary>
    /// A relative name, so it resolves against the process's current directory each time it is
    /// used.
    /// </summary>
    string TempFile = "DIRECTORY.TMP";

    public BrowseFolder()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// False until the start-up navigation ends, so the expand and selection handlers do not repeat
    /// the ShowDirectory and GetFilePath calls that GoDirectory makes itself.
    /// </summary>
    private bool Started = false;

    #region Window Events
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (!String.IsNullOrEmpty(Extension))
            IsFile = true;

        if (IsFile)
        {
            Title = "Select File";
            Caption.Text = "Select File";

            ImageExtensions = [];

            // Reached only when a caller set IsFile without an extension: every file is searched,
            // but only image suffixes are kept.
            if (String.IsNullOrEmpty(Extension))
            {
                Extension = "*.*";

                ImageExtensions.Add("BMP");
                ImageExtensions.Add("JPG");
                ImageExtensions.Add("PNG");
                ImageExtensions.Add("GIF");
                ImageExtensions.Add("JPEG");
            }
            else
                Extension = "*." + Extension;

            OpenButton.Visibility = Visibility.Visible;
            OKButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            OpenButton.Visibility = Visibility.Collapsed;
            OKButton.Visibility = Visibility.Visible;
        }

        FillTree();
        GoDirectory();
        Started = true;
    }
    #endregion

    #region Methods and Functions
    public void FillTree()
    {
        foreach (DriveInfo di in DriveInfo.GetDrives())
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = di;
            item.Header = di.ToString().Replace(@"\", "");
            item.Items.Add("*");
            FileExplorer.Items.Add(item);
        }
    }

    private void GoDirectory()
    {
        try
        {
            TreeViewItem item = null;
            // C:\Data\Reports splits into C:, Data and Reports; the drive segment is matched by
            // Contains against headers such as C:, and each later segment by exact name among the
            // children filled so far.
            string[] list = LastPath().Split(['\\']);

            for (int i = 0; i < list.Length; i++)
            {
                bool Found = false;

                if (i == 0)
                {
                    foreach (TreeViewItem node in FileExplorer.Items)
                    {
                        if (((string)node.Header).Contains(list[0]))
                        {
                            Found = true;
                            item = node;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (TreeViewItem node in item.Items)
                    {
                        if ((string)node.Header == list[i])
                        {
                            Found = true;
                            item = node;
                            break;
                        }
                    }
                }

                // Stops at the first missing segment, leaving the deepest matched folder selected.
                if (!Found)
                    break;

                // Filling this level first is what makes its real children available when the next
                // segment is searched.
                ShowDirectory(item);
                item.IsSelected = true;
                item.IsExpanded = true;
                item.Focus();
                GetFilePath();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the saved folder if it still exists; a missing file, a read or decode failure or a
    /// vanished folder all fall back to the current directory.
    /// </summary>
    public string LastPath()
    {
        string path = "";
        try
        {
            if (File.Exists(TempFile))
            {
                string line = File.ReadAllText(TempFile);
                line = Utility.Base64StringToString(line);
                if (Directory.Exists(line))
                    path = line;
            }
        }
        catch
        {
            path = "";
        }
        finally
        {
            if (string.IsNullOrEmpty(path))
                path = Directory.GetCurrentDirectory();
        }
        return path;
    }

    /// <summary>
    /// Each expansion after start-up rereads the folder, so its contents are never cached.
    /// </summary>
    private void DIR_Expanded(object sender, RoutedEventArgs e)
    {
        if (Started)
        {
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            ShowDirectory(item);
        }
    }

    /// <summary>
    /// Nodes with a null Tag are files and are left alone. For drives and folders the children,
    /// placeholder included, are cleared and rebuilt: each subfolder gets its own placeholder, and
    /// in file mode the files matching Extension follow, filtered by ImageExtensions when that list
    /// has entries. An access error ends the listing and keeps what was added before it.
    /// </summary>
    private void ShowDirectory(TreeViewItem Item)
    {
        if (Item.Tag != null)
        {
            Item.Items.Clear();
            DirectoryInfo di;
            if (Item.Tag is DriveInfo)
                di = ((DriveInfo)Item.Tag).RootDirectory;
            else
                di = (DirectoryInfo)Item.Tag;
            try
            {
                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    TreeViewItem node = new TreeViewItem();
                    node.Tag = dir;
                    node.Header = dir.Name;
                    if (IsFile)
                        node.Items.Add("*");
                    else
                        node.Items.Add("*");
                    Item.Items.Add(node);
                }
                if (IsFile)
                {
                    foreach (FileInfo file in di.GetFiles(Extension))
                    {
                        bool IsImage = false;

                        if (ImageExtensions.Count > 0)
                        {
                            foreach (string ext in ImageExtensions)
                            {
                                // Names shorter than an extension simply do not match.
                                if (file.Name.ToUpper().EndsWith(ext, StringComparison.Ordinal))
                                {
                                    IsImage = true;
                                    break;
                                }
                            }
                        }
                        else
                            IsImage = true;

                        if (IsImage)
                        {
                            TreeViewItem node = new TreeViewItem();
                            node.Tag = null;
                            node.Header = file.Name;
                            Item.Items.Add(node);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        FullPath = "";
        DirPath = "";
        Close();
    }

    private void Selection_Changed(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (Started)
        {
            GetFilePath();
        }
    }

    /// <summary>
    /// Collects the selected node and its ancestors, then walks them from the drive down. The drive
    /// header plus a backslash starts the path, and each lower header is joined with Path.Combine.
    /// Only nodes with a Tag move DirPath, so selecting a.txt under C:\Data gives FullPath
    /// C:\Data\a.txt and DirPath C:\Data.
    /// </summary>
    private void GetFilePath()
    {
        try
        {
            FullPath = "";
            DirPath = "";

            if (FileExplorer.SelectedItem != null)
            {
                List<TreeViewItem> names = [];

                TreeViewItem path = (TreeViewItem)FileExplorer.SelectedItem;
                names.Add(path);

                while (path.Parent is TreeViewItem)
                {
                    path = (TreeViewItem)path.Parent;
                    names.Add(path);
                }

                for (int i = names.Count - 1; i >= 0; i--)
                {
                    path = names[i];
                    if (path.Tag is DriveInfo)
                    {
                        FullPath = path.Header.ToString() + "\\";
                        DirPath = FullPath;
                    }
                    else
                    {
                        FullPath = Path.Combine(FullPath, path.Header.ToString());
                        if (path.Tag != null)
                            DirPath = FullPath;
                    }
                }
                FullPathText.Text = (IsFile ? "File" : "Folder") + " : " + FullPath;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Accepts only a non-empty path that still exists as the expected kind and only after the user
    /// agrees; the folder is then saved for the next opening.
    /// </summary>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (!String.IsNullOrEmpty(FullPath))
        {
            bool IsOK = false;

            if (IsFile)
            {
                if (File.Exists(FullPath))
                    IsOK = true;
            }
            else
            {
                if (Directory.Exists(FullPath))
                    IsOK = true;
            }

            if (IsOK)
            {
                if (AlertBox.MessageBoxEx("Select\n" + FullPath, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    File.WriteAllText(TempFile, Utility.StringToBase64String(DirPath));
                    IsCancelled = false;
                    Close();
                }
            }
            else
                AlertBox.MessageBoxEx("Invalid selection !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);

        }
    }
    #endregion
}
