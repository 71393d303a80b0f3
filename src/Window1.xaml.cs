/*
 * Shows the folders that IndexerCore finds in the Windows Search crawl scope and lets the user add
 * or remove them. The window can take an owner window handle from the command line, creates one
 * IndexerCore, and binds its list view straight to FolderItems. Adding uses the native shell
 * folder browser through P/Invoke, with a callback that centres the dialog over this window, and
 * only folders on fixed drives are passed to AddPath. Removing asks for confirmation, then passes
 * the selected item's display name to RemovePath.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Interop;

namespace IndexedFolders
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        private IndexerCore _core;

        // Displays a dialog box that enables the user to select a shell folder.
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHBrowseForFolder(BROWSEINFO bi);

        // Converts an item identifier list to a file system path
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        /// <summary>
        /// Contains the parameters for the folder browse dialog.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class BROWSEINFO
        {
            /// <summary>
            /// The fields are marshalled in declaration order, so their order must follow the
            /// native BROWSEINFO layout the shell expects.
            /// </summary>
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public BrowseFolderFlags ulFlags;
            public BrowseCallBackProc lpfn;
            public IntPtr lParam;
            public int iImage;
            /// <summary>
            /// Signature the dialog calls back through lpfn; OnBrowseEvent is the method supplied.
            /// </summary>
            public delegate int BrowseCallBackProc(IntPtr hwnd, BrowserFolderMessage msg, IntPtr lpParam, IntPtr lpData);
        }

        public enum BrowseFolderFlags : int
        {
            BIF_DEFAULT = 0x0000,
            BIF_BROWSEFORCOMPUTER = 0x1000,
            BIF_BROWSEFORPRINTER = 0x2000,
            BIF_BROWSEINCLUDEFILES = 0x4000,
            BIF_BROWSEINCLUDEURLS = 0x0080,
            BIF_DONTGOBELOWDOMAIN = 0x0002,
            BIF_EDITBOX = 0x0010,
            BIF_NEWDIALOGSTYLE = 0x0040,
            BIF_NONEWFOLDERBUTTON = 0x0200,
            BIF_RETURNFSANCESTORS = 0x0008,
            BIF_RETURNONLYFSDIRS = 0x0001,
            BIF_SHAREABLE = 0x8000,
            BIF_STATUSTEXT = 0x0004,
            BIF_UAHINT = 0x0100,
            BIF_VALIDATE = 0x0020,
            BIF_NOTRANSLATETARGETS = 0x0400,
        }

        public enum BrowserFolderMessage : uint
        {
            BFFM_INITIALIZED = 1,
        }

        public enum SetWindowPosFlags : uint
        {
            // ReSharper disable InconsistentNaming
            SWP_None = 0,
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOREDRAW = 0x0008,
            SWP_NOACTIVATE = 0x0010,
            SWP_FRAMECHANGED = 0x0020,  /* The frame changed: send WM_NCCALCSIZE */
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080,
            SWP_NOCOPYBITS = 0x0100,
            SWP_NOOWNERZORDER = 0x0200,  /* Don’t do owner Z ordering */
            SWP_NOSENDCHANGING = 0x0400,  /* Don’t send WM_WINDOWPOSCHANGING */
            // ReSharper restore InconsistentNaming
        }

        [StructLayout(LayoutKind.Sequential)]
        [Serializable]
        public struct RECT
        {
            /// <summary>
            /// Sequential layout lets GetWindowRect fill the four edges in this order.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public Window1()
        {
            // The optional first argument is a window handle written as a decimal integer: 0 means
            // no owner, and a non-numeric value makes Convert.ToInt32 throw.
            string[] args = System.Environment.GetCommandLineArgs();

            if (args.Count() > 1)
            {
                // if the optional parameter was entered, use it to set the parent window
                int parentHandle = Convert.ToInt32(args[1]);

                if (parentHandle != 0)
                {
                    // The owner is set before the window is shown, so it opens owned by that
                    // handle.
                    WindowInteropHelper helper = new WindowInteropHelper(this);
                    helper.Owner = new IntPtr(parentHandle);
                }
            }

            InitializeComponent();

            this._TitleText.Text = String.Format(ALE.Resources.UIStrings.txtMediaFolderTitle, ALE.Resources.UIStrings.txtAppName);

            this._core = new IndexerCore();

            // Binding to the collection itself means each UpdateCollection run inside IndexerCore
            // updates this list with no further code here.
            this._LVFolders.ItemsSource = this._core.FolderItems;
        }

        private void _btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Closes the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private void _btnRemove_Click(object sender, RoutedEventArgs e)
        {
            IndexedFolder item = this._LVFolders.SelectedItem as IndexedFolder;

            if (item != null)
            {
                String displayName = item.DisplayName;

                if (displayName != null && displayName.Length > 0)
                {
                    if (MessageBox.Show(String.Format(ALE.Resources.UIStrings.txtRemoveConfirm, displayName),
                        Application.Current.MainWindow.Title, MessageBoxButton.YesNo, MessageBoxImage.Question)
                        == MessageBoxResult.Yes)
                    {
                        this.Cursor = Cursors.Wait;
                        this._core.RemovePath(displayName);
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        private void _btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            WindowInteropHelper helper = new WindowInteropHelper(this);

            BROWSEINFO bi = new BROWSEINFO();
            bi.hwndOwner = helper.Handle;
            bi.lpszTitle = ALE.Resources.UIStrings.txtSelectIndexFolderLabel; // Title of dialog
            // Restricts the choice to file system folders, uses the newer dialog style and hides
            // the New Folder button.
            bi.ulFlags = BrowseFolderFlags.BIF_RETURNONLYFSDIRS | BrowseFolderFlags.BIF_DONTGOBELOWDOMAIN | BrowseFolderFlags.BIF_STATUSTEXT | BrowseFolderFlags.BIF_NEWDIALOGSTYLE | BrowseFolderFlags.BIF_NONEWFOLDERBUTTON;
            // The window's own handle goes in lParam; the dialog hands it back to OnBrowseEvent as
            // lpData, which centres the dialog over this window.
            bi.lParam = helper.Handle;
            bi.lpfn = new BROWSEINFO.BrowseCallBackProc(OnBrowseEvent);
            IntPtr result = IntPtr.Zero;
            IntPtr parsedName = IntPtr.Zero;

            try
            {
                // Allocate memory for our name
                bi.pszDisplayName = Marshal.AllocHGlobal(260 * Marshal.SystemDefaultCharSize);

                // Display the dialog
                result = SHBrowseForFolder(bi);

                // If we received a result
                if (result != IntPtr.Zero)
                {
                    parsedName = Marshal.AllocHGlobal(260 * Marshal.SystemDefaultCharSize);

                    // Get the path from the IDList
                    SHGetPathFromIDList(result, parsedName);

                    // Save the result to our string
                    string dir = Marshal.PtrToStringAuto(parsedName);
                    // This stays Unknown when dir is empty or no drive root matches, and that case
                    // is refused like any mapped network or removable drive.
                    DriveType driveType = DriveType.Unknown;

                    if (!string.IsNullOrEmpty(dir))
                    {
                        foreach (DriveInfo drive in DriveInfo.GetDrives())
                        {
                            // Roots are compared as strings such as "C:\".
                            if (drive.RootDirectory.Root.Name == Path.GetPathRoot(dir))
                            {
                                driveType = drive.DriveType;
                                break;
                            }
                        }
                    }

                    if (driveType != DriveType.Fixed)
                    {
                        MessageBox.Show(String.Format(ALE.Resources.UIStrings.txtLocationCantBeSelected, Path.GetPathRoot(dir)),
                            Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // False means the folder was already in the crawl scope.
                        if (!this._core.AddPath(dir))
                        {
                            MessageBox.Show(ALE.Resources.UIStrings.txtDuplicateFolderIndex,
                                Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failed search service call or save is shown, so the user doesn't believe the
                // folder was added.
                MessageBox.Show(ex.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Clean up
                if (result != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(result);
                // Both name buffers came from AllocHGlobal and are freed with FreeHGlobal, while
                // the shell's ID list above is released with FreeCoTaskMem.
                if (parsedName != IntPtr.Zero)
                    Marshal.FreeHGlobal(parsedName);
                if (bi != null)
                    Marshal.FreeHGlobal(bi.pszDisplayName);
            }

            // Reached after a caught exception too, so the wait cursor set at the start is always
            // reset here.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Called by the shell dialog; only the initialization message is handled, and it centres
        /// the dialog over the window whose handle arrives in lpData.
        /// </summary>
        private static int OnBrowseEvent(IntPtr hwnd, BrowserFolderMessage msg, IntPtr lpParam, IntPtr lpData)
        {
            if (msg == BrowserFolderMessage.BFFM_INITIALIZED)
            {
                RECT rc, rcDlg;
                GetWindowRect(hwnd, out rcDlg);
                GetWindowRect(lpData, out rc);
                // Centre of the owner minus half the dialog size: with the owner at left 100,
                // right 900 and a dialog 400 wide, left = 100 + 400 - 200 = 300.
                int left = rc.left + (rc.right - rc.left) / 2 - (rcDlg.right - rcDlg.left) / 2;
                int top = rc.top + (rc.bottom - rc.top) / 2 - (rcDlg.bottom - rcDlg.top) / 2;
                // SWP_NOSIZE and SWP_NOZORDER make the zero width, height and insert-after handle
                // ignored, so only the position changes.
                SetWindowPos(hwnd, IntPtr.Zero, left, top, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOZORDER);
            }
            return 1;
        }
    }
}
