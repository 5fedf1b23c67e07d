/*
 * Builds the list of supporting documents for the current scenario and shows the chosen one in a
 * web browser, an XPS viewer or an ink notes pad. The view model gathers file names from the
 * session's unpacked scenario folder, or failing that from the local scenario's support material
 * folder. It puts three fixed action entries in front of them: add document, add link and take
 * notes. Setting the selected index to 0 or 1 opens the add dialogs. The view reacts to the combo
 * box selection, fetching missing files over the network client. Before the list is rebuilt, the
 * view model raises releaseFiles, which the view handles to dispose its browsers and close its XPS
 * package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using CefSharp.Wpf;
using ElteNoPublic.Tools;
using FensaRel.Framework;
using FensaRel.Framework.Internal;
using ObsaVex;
using Microsoft.Win32;
using NetClientLib;
using System.Collections.ObjectModel;
using FensaRel.Properties;
using ElteNoPublic.Base.UserControls;
using NetDataLib;
using Log = ElteNoPublic.Tools.Log;

namespace FensaRel
{
    /// <summary>
    /// Keeps the document list and the selected index; the list's first three entries are always
    /// the action entries, so real documents start at index 3.
    /// </summary>
    public class ScriptPanelViewModel : Base_VM
    {
        string defaultDocName;
        /// <summary>
        /// Static, so it is shared by every instance; it tracks the names added during this session
        /// and is emptied by UpdateSupportDocuments.
        /// </summary>
        public static List<string> AddedSupporDocuments = new List<string>();

        public delegate void ReleaseFiles();
        /// <summary>
        /// The view subscribes its Release method here once it receives this object as its
        /// DataContext.
        /// </summary>
        public ReleaseFiles releaseFiles;

        /// <summary>
        /// Sends a HEAD request with redirects off. Any response makes the default document the
        /// .url variant; a WebException (for example, no network) makes it the .html variant.
        /// </summary>
        public ScriptPanelViewModel()
        {
            HttpWebRequest request = WebRequest.Create("https://www.google.com/") as HttpWebRequest;
            request.AllowAutoRedirect = false;
            request.Method = "HEAD";
            try
            {
                request.GetResponse();
                defaultDocName = "SupportDocumentsIntro.url";
            }
            catch (WebException)
            {
                defaultDocName = "SupportDocumentsIntro.html";
            }

        }


        public void ReleaseResources()
        {
            if (releaseFiles != null)
                releaseFiles();
        }


        /// <summary>
        /// Empties both lists and sets the index to -1 first. The view reads an empty list at index
        /// -1 as a reset and clears its ink notes. ReleaseResources then runs before any files are
        /// touched.
        /// </summary>
        public void UpdateSupportDocuments()
        {
            AddedSupporDocuments.Clear();
            AvailableDocuments.Clear();
            CurrentSupportDocIndex = -1;

            ReleaseResources();

            String[] allAUMFiles = NetClientManager.sGet().getFilesInDirectory(@"{Session}..\UnpackedScenario", true, "*.*"); // A recursive file search will ensure that we will find all supporting documents no matter where they are stored in the scenario file.

            List<string> avail = new List<string>();
            // Only the file name is kept, so two files with the same name in different subfolders
            // show up as two equal entries.
            if (allAUMFiles != null && allAUMFiles.Length > 0)
            {
                for (int i = 0; i < allAUMFiles.Length; i++)
                {
                    if (allAUMFiles[i].Contains("SupportDocuments"))
                    {
                        var fi = new FileInfo(allAUMFiles[i]);
                        avail.Add(fi.Name);
                    }
                }

                avail.Sort();
            }

            // AUMs without packed scenario or AUMs that are malbehaving regardless of this (#4322 for an example)
            if (avail.Count == 0)
            {
                // Look locally for SimStore scenario, then check for support material within the SimStore folder
                string scenPath = SessionManager.get().ScenarioFilePath;
                // Fallback when the remote search finds nothing: find the scenario by its local
                // path and list every PDF (extension checked case-insensitively) next to its
                // support material file.
                if (string.IsNullOrEmpty(scenPath) == false)
                {
                    var scenario = SimStore.SimStore2020.SimStore2020Manager.Get().FindScenarioByPath(scenPath);
                    if (scenario != null)
                    {
                        string supportMatPath = SimStore.SimStore2020.SimStore2020Manager.Get()._ContentManager.GetSupportMaterialFilename(scenario);
                        if (File.Exists(supportMatPath))
                        {
                            string dir = Path.GetDirectoryName(supportMatPath);
                            string[] paths = Directory.GetFiles(dir);
                            foreach (string path in paths)
                            {
                                if (path.ToLowerInvariant().EndsWith(".pdf"))
                                {
                                    avail.Add(Path.GetFileName(path));
                                    string dest = Path.Combine(Path.Combine("UnpackedScenario", "SupportDocuments"), Path.GetFileName(path));
                                    // Each PDF is also uploaded into
                                    // UnpackedScenario\SupportDocuments, the folder that
                                    // ComboBox_SelectionChanged later downloads from.
                                    NetClientManager.sGet().uploadFile(path, dest, (s, o, b) =>
                                    {
                                    }, null);
                                }
                            }
                            avail.Sort();
                        }
                    }
                }
            }

            // The action entries go in after sorting so they stay at indices 0 to 2. For example,
            // ["a.pdf","b.xps"] becomes [add, link, notes, "a.pdf", "b.xps"].
            avail.Insert(0, "➕ " + Properties.Resources.ScriptView_AddDoc);
            avail.Insert(1, "➕ " + Properties.Resources.ScriptView_AddLink);
            avail.Insert(2, "✎ " + Properties.Resources.ScriptView_TakeNotes);

            AvailableDocuments = new ObservableCollection<string>(avail);

            // More than three entries means at least one real document exists, so the first one
            // (index 3) is selected; otherwise the default intro document is installed and
            // selected.
            if (avail.Count > 3)
            {
                CurrentSupportDocIndex = 3;
            }
            else
            {
                AddDefaultDocument();
            }
        }

        ObservableCollection<string> availableDocuments = new ObservableCollection<string>();
        public ObservableCollection<string> AvailableDocuments
        {
            get
            {
                return availableDocuments;
            }
            set
            {
                if (availableDocuments == value)
                    return;

                availableDocuments = value;
                NotifyPropertyChanged(() => AvailableDocuments);
            }
        }

        Visibility clearBrowsers = Visibility.Collapsed;
        public Visibility ClearBrowsers
        {
            get
            {
                return clearBrowsers;
            }
            set
            {
                clearBrowsers = value;
                NotifyPropertyChanged(() => ClearBrowsers);
            }
        }

        int currentSupportDocIndex = -1;
        public int CurrentSupportDocIndex
        {
            get
            {
                return currentSupportDocIndex;
            }
            // Setting 0 or 1 runs the add dialog before the change notification goes out. The
            // dialog then sets this property again, to the new document's index or to -1, so the
            // value notified last is the dialog's result.
            set 
            {
                if (currentSupportDocIndex == value)
                    return;

                currentSupportDocIndex = value;

                if (currentSupportDocIndex == 0)
                {
                    AddDocument();
                }
                else if (currentSupportDocIndex == 1)
                {
                    AddLink();
                }

                NotifyPropertyChanged(() => CurrentSupportDocIndex);
            }
        }

        /// <summary>
        /// Shared by AddDocument and AddLink so that repeated selection events open at most one
        /// dialog at a time.
        /// </summary>
        bool isAdding = false;

        /// <summary>
        /// Lets user pick another support document from the file system and adds it to the support documents list
        /// </summary>
        public void AddDocument()
        {
            if (isAdding)
                return; // Can think of situations where SelectionChanged is invoked more than once. We don't want to uselessly queue several dialogs.
            isAdding = true;

            // The default intro document is deleted before the dialog opens, so it disappears even
            // if the user cancels.
            RemoveDefaultDocument();

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".pdf";
            dlg.Filter = "Documents (*.pdf;*.xps;*.txt;*.hml;*.htm;*.html;*.jpg;*.jpeg;*.bmp;*.gif;*.png)|*.pdf;*.xps;*.txt;*.hml;*.htm;*.html;*.jpg;*.jpeg;*.bmp;*.gif;*.png|All Files|*.*";

            try
            {
            if (dlg.ShowDialog() == true)
            {
                if (dlg.FileName.Length > 0)
                {
                    string name = new FileInfo(dlg.FileName).Name;
                    string localDocPath = FolderManager.Get().GetSupportDocumentsFolder();
                    if (!Directory.Exists(localDocPath))
                    {
                        Directory.CreateDirectory(localDocPath);
                    }
                    string newPath = System.IO.Path.Combine(localDocPath, name);
                    // The file is copied with overwrite. A name that is already in the folder is
                    // not added to the list a second time, but its entry is still selected below.
                    bool alreadyExisted = File.Exists(newPath);

                    File.Copy(dlg.FileName, newPath, true);

                    if (!alreadyExisted)
                        AddToSupportDocuments(name);

                    CurrentSupportDocIndex = AvailableDocuments.IndexOf(name); // After adding the doc, show it
                }
            }
            else
            {
                // On cancel the selection returns to -1 so the action entry does not stay
                // selected.
                CurrentSupportDocIndex = -1;
            }

            }
            finally
            {
                // Reset in finally so that a failed copy does not block later dialogs.
                isAdding = false;
            }
        }

        /// <summary>
        /// Copies the chosen default document from the common files' SupportDocuments folder into
        /// the local support folder, lists it and selects it. If the source file is missing,
        /// nothing is selected.
        /// </summary>
        void AddDefaultDocument()
        {
            string sourcePath = System.IO.Path.Combine(
                System.IO.Path.Combine(FolderManager.Get().GetCommonFilesFolder(), "SupportDocuments"),
                defaultDocName);

            if (File.Exists(sourcePath))
            {
                string name = new FileInfo(sourcePath).Name;
                string localDocPath = FolderManager.Get().GetSupportDocumentsFolder();
                if (!Directory.Exists(localDocPath))
                {
                    Directory.CreateDirectory(localDocPath);
                }
                string newPath = System.IO.Path.Combine(localDocPath, name);
                bool alreadyExisted = File.Exists(newPath);

                File.Copy(sourcePath, newPath, true);

                if (!alreadyExisted)
                    AddToSupportDocuments(name);

                CurrentSupportDocIndex = AvailableDocuments.IndexOf(name); // After adding the doc, show it
            }
        }

        /// <summary>
        /// Deletes only the local copy of the default document, then removes its name from both
        /// lists.
        /// </summary>
        void RemoveDefaultDocument()
        {
            string sourcePath = System.IO.Path.Combine(FolderManager.Get().GetSupportDocumentsFolder(), defaultDocName);

            if (File.Exists(sourcePath))
            {
                File.Delete(sourcePath);
                AddedSupporDocuments.Remove(defaultDocName);
                AvailableDocuments.Remove(defaultDocName);
                NotifyPropertyChanged(() => AvailableDocuments);
            }
        }


        /// <summary>
        /// Precondition: AvailableDocuments already holds the three action entries. They are taken
        /// off, the new name is appended, the rest is sorted and the three are put back. For
        /// example, [add, link, notes, "b.pdf"] plus "a.pdf" gives [add, link, notes, "a.pdf",
        /// "b.pdf"].
        /// </summary>
        void AddToSupportDocuments(string name)
        {
            AddedSupporDocuments.Add(name);

            // Re-sort list of available docs
            var list = new List<string>(AvailableDocuments);
            var new1 = list[0];
            var new2 = list[1];
            var new3 = list[2];
            list.RemoveAt(0);
            list.RemoveAt(0);
            list.RemoveAt(0);
            list.Add(name);
            list.Sort();
            list.Insert(0, new1);
            list.Insert(1, new2);
            list.Insert(2, new3);
            // A new collection replaces the old one so that the setter raises the property change.
            AvailableDocuments = new ObservableCollection<string>(list);
        }

        /// <summary>
        /// Same guard and default-document removal as AddDocument, but the result is a web shortcut
        /// file rather than a copied file.
        /// </summary>
        public void AddLink()
        {
            if (isAdding)
                return; // Can think of situations where SelectionChanged is invoked more than once. We don't want to uselessly queue several dialogs.
            isAdding = true;

            RemoveDefaultDocument();

            EditWebLink_VM vm = new EditWebLink_VM();
            IDialog dialog = WindowManager.CreateDialog(vm);
            // The dialog's view model closes its own window through this callback; the result it
            // passes becomes the dialog's return value.
            vm.RequestClose = (result) =>
            {
                (dialog as DialogView).DialogResult = result;
                dialog.Close();
            };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    string name = vm.NewWebDocName;
                    // The extension check ignores case, so "Guide" becomes "Guide.url" while
                    // "Guide.URL" stays as it is.
                    if (!name.ToLower().EndsWith(".url"))
                        name += ".url";

                    string localDocPath = FolderManager.Get().GetSupportDocumentsFolder();
                    if (!Directory.Exists(localDocPath))
                    {
                        Directory.CreateDirectory(localDocPath);
                    }
                    string newPath = System.IO.Path.Combine(localDocPath, name);
                    bool alreadyExisted = File.Exists(newPath);

                    // Writes a two-line internet shortcut; ShowWebDoc later takes everything after
                    // the first '=' as the address.
                    File.WriteAllText(newPath, "[InternetShortcut]" + System.Environment.NewLine  + "URL=" + vm.NewWebDocURL);

                    if (!alreadyExisted)
                        AddToSupportDocuments(name);

                    CurrentSupportDocIndex = AvailableDocuments.IndexOf(name); // After adding the doc, show it
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Failed to write web link");
                    MessageBox.Show(Properties.Resources.Warning_FailedSaveWebLink);
                }
            }
            else
            {
                // On cancel the selection returns to -1. A write failure, by contrast, is logged
                // and reported and leaves the selection unchanged.
                CurrentSupportDocIndex = -1;
            }

            isAdding = false;
        }
    }

    /// <summary>
    /// Interaction logic for ScriptPanelView.xaml
    /// </summary>
    public partial class ScriptPanelView : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Pack URI of the XPS package that is currently open, or null; ShowXPSDoc and Release keep
        /// it in step with PackageStore.
        /// </summary>
        Uri _xpsDocUri = null;
        /// <summary>
        /// One browser per distinct address or file URL. Each is created and loaded once, then only
        /// shown or hidden.
        /// </summary>
        Dictionary<string, ChromiumWebBrowser> browserMap = new Dictionary<string, ChromiumWebBrowser>();

        public ScriptPanelView()
        {
            InitializeComponent();

            this.DataContextChanged += ScriptPanelView_DataContextChanged;
        }

        /// <summary>
        /// Wires Release to the first non-null DataContext only, then unsubscribes, so later
        /// DataContext changes add no second subscription.
        /// </summary>
        private void ScriptPanelView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                (this.DataContext as ScriptPanelViewModel).releaseFiles += Release;
                this.DataContextChanged -= ScriptPanelView_DataContextChanged;
            }
        }

        private void Release()
        {
            // Clearing the grid removes the browsers from the visual tree, and they are
            // disposed here.
            foreach (ChromiumWebBrowser b in browserMap.Values)
                b.Dispose();
            // The map is emptied along with the disposal so that ShowBrowser creates fresh
            // browsers afterwards.
            browserMap.Clear();
            webBrowserGrid.Children.Clear();

            ReleaseXpsDoc(ref _xpsDocUri);            
            documentViewer1.Document = null;
        }

        /// <summary>
        /// Closes the package and removes it from PackageStore. Errors are ignored, and the
        /// caller's field is set to null through the ref parameter.
        /// </summary>
        private void ReleaseXpsDoc(ref Uri theDocUri)
        {
            if (theDocUri != null)
            {
                try
                {
                    Package currentPackageDelFirst = PackageStore.GetPackage(theDocUri);
                    if (currentPackageDelFirst != null) currentPackageDelFirst.Close();
                    PackageStore.RemovePackage(theDocUri);
                }
                catch (Exception) { };
                theDocUri = null;
            }
        }

        /// <summary>
        /// Display the documentName, using either XAML or Web Browser
        /// </summary>
        private void ShowDoc(string docName)
        {

            // Path.GetExtension keeps the dot and is case-sensitive here, so only a lower-case
            // "xps" extension opens the XPS viewer; every other file goes to the browser.
            if (Path.GetExtension(docName).EndsWith("xps"))
            {
                //disable the other other type of viewer:
                ShowXPSDoc(docName);
            }
            else
            {
                ShowWebDoc(docName);
            }
        }

        /// <summary>
        /// Display the webDocumentName, using the embedded chromium/web support
        /// </summary>
        private void ShowWebDoc(string docName)
        {
            HideAllBrowsers();
            documentViewer1.Visibility = System.Windows.Visibility.Hidden;
            inkGrid.Visibility = System.Windows.Visibility.Hidden;
            printButton.Visibility = System.Windows.Visibility.Hidden;

            // For a file written by AddLink, "[InternetShortcut]" + newline + "URL=x" reduces to
            // "x". An address that itself contains '=' is kept whole because only the first '=' is
            // cut at.
            if (docName.EndsWith(".url"))
            {
                string text;
                using (StreamReader sr = File.OpenText(docName))
                {
                    text = sr.ReadToEnd();
                }
                text = text.Substring(text.IndexOf('=') + 1);

                ShowBrowser(text);
            }
            else
            {
                // Local files are opened in the browser through a file URL made from the full
                // path.
                ShowBrowser("file://" + docName);
            }
        }


        void HideAllBrowsers()
        {
            foreach (ChromiumWebBrowser i in browserMap.Values)
            {
                i.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The name is both the map key and the address to load, so selecting a document again
        /// shows the existing page as the user left it rather than reloading it.
        /// </summary>
        void ShowBrowser(string name)
        {
            ChromiumWebBrowser board;


            if (!browserMap.TryGetValue(name, out board))
            {
                board = new ChromiumWebBrowser();
                // The tag is set on every browser this view creates.
                board.Tag = "ConsumesSpace";

                board.LoadUrl(name);

                webBrowserGrid.Children.Add(board);
                browserMap.Add(name, board);
            }

            webBrowserGrid.Visibility = System.Windows.Visibility.Visible;
            board.Visibility = System.Windows.Visibility.Visible;
        }


        /// <summary>
        /// Display the xpsDocName in the XPS viewer widget
        /// </summary>
        private void ShowXPSDoc(string docName)
        {
            webBrowserGrid.Visibility = System.Windows.Visibility.Collapsed;
            documentViewer1.Visibility = System.Windows.Visibility.Visible;
            inkGrid.Visibility = System.Windows.Visibility.Hidden;
            printButton.Visibility = System.Windows.Visibility.Hidden;

            // Selecting the open document again leaves the viewer as it is; any other document
            // first closes the previous package.
            if (_xpsDocUri != null)
            {
                // prevent reallocating the same document in case of refresh calls
                Uri newDocUri = new Uri(docName);
                if (_xpsDocUri.Equals(newDocUri))
                {
                    return;
                }
                else
                {
                    ReleaseXpsDoc(ref _xpsDocUri);
                }
            }

            // Opened read-only. The package's own URI is stored so that ReleaseXpsDoc can find it
            // in PackageStore later.
            XpsDocument fDocument = new XpsDocument(docName, FileAccess.Read, CompressionOption.NotCompressed);
            _xpsDocUri = fDocument.Uri;
            var fixedDocSeq = fDocument.GetFixedDocumentSequence();
            documentViewer1.Document = fixedDocSeq;
        }

        /// <summary>
        /// Shows the ink notes and the print button, and hides both document viewers.
        /// </summary>
        void ShowScribblePad()
        {
            webBrowserGrid.Visibility = System.Windows.Visibility.Collapsed;
            documentViewer1.Visibility = System.Windows.Visibility.Hidden;
            inkGrid.Visibility = System.Windows.Visibility.Visible;
            printButton.Visibility = System.Windows.Visibility.Visible;
        }
        #region Other


        /// <summary>
        /// Looked up once on first use and cached for the lifetime of the view.
        /// </summary>
        private string LocalDocPath
        {
            get
            {
                if (localDocPath == null)
                {
                    this.localDocPath = FolderManager.Get().GetSupportDocumentsFolder();
                }
                return localDocPath;
            }
        }
        private string localDocPath = null;


        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // display selected document in viewer
            if (combo.SelectedIndex >= 3)
            {
                // Indices 3 and up are document names, resolved against the local support folder
                // first.
                string localFileName =  combo.SelectedItem as string;
                string localPath = Path.Combine(LocalDocPath, localFileName);
                if (!File.Exists(localPath))
                {
                    string rmPath = Path.Combine("UnpackedScenario", "SupportDocuments");
                    // The file is missing locally, so the session's unpacked scenario is searched
                    // for that name. If found, it is downloaded from
                    // UnpackedScenario\SupportDocuments and shown when the download completes.
                    var filesInDir = NetClientManager.sGet().getFilesInDirectory(@"{Session}..\UnpackedScenario", true, localFileName);
                    if (filesInDir != null && filesInDir.Length > 0)
                    {
                        NetClientManager.sGet().downloadFile(Path.Combine(rmPath, localFileName), localPath, downloadForViewCompleted, null);
                    }
                    else
                    {
                        ClientWarningManager.get().reportTrace("ScriptPanel selection changed but the file can't be found locally or remotely! Just ignored...");
                    }
                    // Returns without changing the viewers; downloadForViewCompleted shows the
                    // document later.
                    return;
                }
                ShowDoc(localPath);

            }
            else if (combo.SelectedIndex == 2)
            {
                ShowScribblePad();
            }
            else if (combo.SelectedIndex == -1 && combo.Items.Count == 0)
            {
                // Index -1 on an emptied list follows a reset, so the notes are wiped; a cancelled
                // add keeps them.
                ink.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the local path from the file name alone. On failure nothing is shown and the
        /// previous view stays.
        /// </summary>
        private void downloadForViewCompleted(string file, object data, bool success)
        {
            if (success)
            {
                // The completion callback may arrive off the UI thread; in that case ShowDoc is
                // marshalled onto the dispatcher synchronously.
                if (!CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowDoc(Path.Combine(LocalDocPath, new FileInfo(file).Name));
                    }));
                }
                else
                {
                    ShowDoc(Path.Combine(LocalDocPath, new FileInfo(file).Name));
                }
            }
            return;
        }

        /// <summary>
        /// Prints the ink notes on a single page, scaled to fit the printer's imageable area.
        /// </summary>
        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);

            PrintDialog pDialog = new PrintDialog();

            if (pDialog.ShowDialog() == true)
            {
                // Get available print area
                System.Printing.PrintCapabilities sSCaps = pDialog.PrintQueue.GetPrintCapabilities(
                    pDialog.PrintTicket);
                Size sPSize = new Size(pDialog.PrintableAreaWidth, pDialog.PrintableAreaHeight);
                Size vPSize = new Size(sSCaps.PageImageableArea.ExtentWidth, sSCaps.PageImageableArea.ExtentHeight);

                // This has been changed to have the printer fit the area of the draw
                FixedDocument doc = new FixedDocument();
                // Uniform scale that fits both dimensions. For example, an imageable area of
                // 700x900 and ink of 1400x1200 give min(0.5, 0.75) = 0.5.
                double scaler = Math.Min(sSCaps.PageImageableArea.ExtentWidth / ink.ActualWidth, sSCaps.PageImageableArea.ExtentHeight / ink.ActualHeight);
                Thickness inkOldThickness = ink.BorderThickness;

                // The border is removed so the brush captures only the ink area; it is restored
                // after printing.
                ink.BorderThickness = new Thickness(0);
                VisualBrush visualBrush = new VisualBrush(ink)
                {
                    Stretch = Stretch.Uniform,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    TileMode = TileMode.None,
                    Viewbox = new Rect(0, 0, ink.ActualWidth, ink.ActualHeight),
                    Viewport = new Rect(0, 0, ink.ActualWidth, ink.ActualHeight),
                    ViewportUnits = BrushMappingMode.Absolute,
                    Transform = new ScaleTransform(scaler, scaler)
                };

                PageContent page = new PageContent();
                FixedPage fixedPage = new FixedPage();

                ((System.Windows.Markup.IAddChild)page).AddChild(fixedPage);
                doc.Pages.Add(page);

                // The page takes the dialog's printable area, while the grid carrying the brush
                // takes the imageable extent from the print capabilities.
                fixedPage.Width = sPSize.Width;
                fixedPage.Height = sPSize.Height;

                Grid fpGrid = new Grid() {
                    Width = vPSize.Width,
                    Height = vPSize.Height,
                    Background = visualBrush
                };

                fixedPage.Children.Add(fpGrid);
                
                try
                {
                    // Printing errors are swallowed, so a failed job leaves no message, but the
                    // border is still restored.
                    pDialog.PrintDocument(doc.DocumentPaginator, "Printing notes.");
                }
                catch (Exception)
                {
                }
                ink.BorderThickness = inkOldThickness;
            }
        }
        #endregion
    }
}
