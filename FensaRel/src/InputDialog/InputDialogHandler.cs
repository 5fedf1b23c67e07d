/*
 * A WPF user control that shows dialog content as plain text, as an HTML string in `wb`, or as
 * browser media in the CefSharp browser `wb2`. It also sizes and places the `DialogView` window
 * that hosts it. `ViewUpdatedInsidePanel` sets the size limits, loads any media and navigates the
 * HTML. For HTML, `UserControl_WebBrowserLoadCompleted` measures the page body, sizes `wb` and
 * runs one layout pass directly. `UserControl_LayoutUpdated` then runs on each layout pass: it
 * measures `mainGrid`, clamps the result, pins the window to that size and centres it. It stops
 * after ten counted passes by setting `vm.DialogResized`. Loading media or HTML clears that flag,
 * so sizing runs again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using mshtml;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Controls;
using CefSharp;
using FensaRel.Framework.Internal;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.InputDialog {
    /// <summary>
    /// Interaction logic for InputDialog_View.xaml
    /// </summary>
    public partial class InputDialog_View : LleapBaseSpecialIotUserControl
    {
        public InputDialog_View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets a 10x10 minimum and takes the main window's maximum, and
        /// `UserControl_LayoutUpdated` clamps to these limits. It then loads any browser media by
        /// calling the handler directly with null arguments and, for HTML content, navigates `wb`
        /// to the view model's `Content`. A `DataContext` that is not an `InputDialog_VM` throws
        /// `InvalidCastException` on the cast.
        /// </summary>
        public void ViewUpdatedInsidePanel() {
            MinWidth = 10; MinHeight = 10; // hack to make resize smoothly
            MaxWidth = System.Windows.Application.Current.MainWindow.MaxWidth; MaxHeight = System.Windows.Application.Current.MainWindow.MaxHeight;
            UserControl_WebBrowser2Loaded(null, null);
            if (DataContext != null && ((InputDialog_VM)DataContext).ShowHtml) {
                wb.NavigateToString(((InputDialog_VM)DataContext).Content);
                UpdateLayout();
            }
        }
        
        /// <summary>
        /// Set only once `UserControl_WebBrowserLoadCompleted` has measured the HTML. Until then,
        /// layout passes for HTML dialogs return early and `UserControl_WebBrowserLoaded` may
        /// navigate again.
        /// </summary>
        private bool browserLoaded;
        /// <summary>
        /// Counts the sizing passes. On the tenth pass it goes back to 0 and `DialogResized` is
        /// set, which holds off sizing until a load handler clears the flag.
        /// </summary>
        private int LayoutUpdatedCalls;
        private void UserControl_LayoutUpdated(object sender, EventArgs e) {
		    try {
                if( DataContext != null ) {
                    // Keeps the browser filling its border on every pass, even when the gate below
                    // returns early.
                    wb.Width = textContentBorder.ActualWidth;
                    wb.Height = textContentBorder.ActualHeight;
                }

                var vm = DataContext as InputDialog_VM;
                // Sizing is skipped when there is no view model, when sizing is already finished,
                // or when HTML is still loading and its size is not yet known.
                if( vm == null || vm.DialogResized || (vm.ShowHtml && !browserLoaded) )
                    return;

                LayoutUpdatedCalls++;
                // Calls 1 to 9 fall through and resize. The tenth call only resets the counter and
                // marks the dialog as resized.
                if( LayoutUpdatedCalls >= 10 ) { // call self 10 times after creation in order to have everything in the right place/size
                    LayoutUpdatedCalls = 0;
                    vm.DialogResized = true;
                    return;
                }
                    

                if( mainContent.Content is TextBlock ) { // non-html, scroller is used.
                    // Measuring with unbounded space gives the grid's natural size rather than the
                    // size of its current window.
                    var size = new Size(double.MaxValue, double.MaxValue); //hack: force visual changes if we have set scrollbar to visible earlier.
                    // Plain text is measured with the scrollbar hidden and content scrolling off,
                    // so the text reports its full extent. Both settings go back to `Auto`/`true`
                    // after `mainGrid` is measured, so overflowing text can still scroll.
                    if( !vm.ShowHtml ) {
                        if( plainTextScroller.CanContentScroll == true ) {
                            plainTextScroller.CanContentScroll = false;
                        }
                        if( plainTextScroller.VerticalScrollBarVisibility != ScrollBarVisibility.Hidden ) {
                            plainTextScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                        plainTextScroller.Measure(size);
                    }
                    mainGrid.Measure(size);
                    if( !vm.ShowHtml ) {
                        if( plainTextScroller.CanContentScroll == false ) {
                            plainTextScroller.CanContentScroll = true;
                        }
                        if( plainTextScroller.VerticalScrollBarVisibility != ScrollBarVisibility.Auto ) {
                            plainTextScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                        }
                    }
                    // `Dlg` is null when this control is not inside a `DialogView`, and then the
                    // window is neither sized nor moved.
                    if( Dlg != null) {

                        var calcW = mainGrid.DesiredSize.Width;
                        var calcH = mainGrid.DesiredSize.Height;

                        // Clamp example: a desired width of 1200 with `MaxWidth` 1000 becomes
                        // 1000, and a desired width of 5 with `MinWidth` 10 becomes 10.
                        if( calcW > MaxWidth ) calcW = MaxWidth;
                        if( calcH > MaxHeight ) calcH = MaxHeight;
                        if( calcW < MinWidth ) calcW = MinWidth;
                        if( calcH < MinHeight ) calcH = MinHeight;

			            // do theese checks for html docs, not pd.
                        if( vm.ShowHtml ) {
                            // Widens the browser to at least 40 less than `subGrid`'s desired
                            // width; for example, `subGrid` at 600 gives `wb` at least 560.
                            if( wb.Width < subGrid.DesiredSize.Width - 40 )
                                wb.Width = subGrid.DesiredSize.Width - 40;
				        }

                        // Setting the minimum, maximum and actual size to one value pins the
                        // window at the computed size. Each assignment happens only when the size
                        // changed.
                        if( dlg.Width != calcW )
                            dlg.MinWidth =  dlg.MaxWidth = dlg.Width = calcW;
                        if( dlg.Height != calcH )
                            dlg.MinHeight = dlg.MaxHeight = dlg.Height = calcH;
                        if(dlg.ResizeMode != ResizeMode.NoResize)
                            dlg.ResizeMode = ResizeMode.NoResize; // disable resize-possibility after initial size calc

                        // Patient-monitor placement uses the view model's `PM_Pos` and `PM_Size`.
                        // Example: a 800x600 area at (100,50) with a 400x300 dialog gives top
                        // 50+150=200 and left 100+200=300, while a dialog taller than 600 goes to
                        // (100,50).
                        if(vm.isPM) { // is Patient monitor popup
                            double top, left;
                            if( dlg.ActualHeight > vm.PM_Size.Height ) { //puts the PD in a Corner of the PM screen
                                top  = vm.PM_Pos.Y;
                                left = vm.PM_Pos.X;
                            } else { // if it is a small PD, puts in in the middle.
                                top  = vm.PM_Pos.Y + ((vm.PM_Size.Height - dlg.ActualHeight) / 2);
                                left = vm.PM_Pos.X + ((vm.PM_Size.Width - dlg.ActualWidth) / 2);
                            }
                            if( dlg.Top != top )
                                dlg.Top = top;
                            if( dlg.Left != left )
                                dlg.Left = left;
                        } else {
                            Window owner   = dlg.Owner;
                            Screen monitor = Screen.FromHandle(new WindowInteropHelper(owner).Handle);
                            double top, left;
                            // A maximized owner, or one larger than its monitor, is centred
                            // against the monitor's working area using the owner's actual size.
                            // Otherwise the dialog is centred on the owner's own position.
                            // `Math.Abs` keeps the offset positive when the dialog is larger than
                            // the owner: owner 800 and dialog 1000 give an offset of 100.
                            if( dlg.Owner.WindowState == WindowState.Maximized || (monitor.Bounds.Height < dlg.Owner.Height || monitor.Bounds.Width < dlg.Owner.Width) ) {
                                top  = monitor.WorkingArea.Top  + (Math.Abs(owner.ActualHeight - dlg.ActualHeight) / 2);
                                left = monitor.WorkingArea.Left + (Math.Abs(owner.ActualWidth  - dlg.ActualWidth ) / 2);
                            } else {
                                top  = owner.Top  + (Math.Abs(owner.Height - dlg.Height) / 2);
                                left = owner.Left + (Math.Abs(owner.Width  - dlg.Width ) / 2);
                            }
                            dlg.Top  = top;
                            dlg.Left = left;
                        }
                    }
                }
            } catch( Exception ex ) {
                // Errors are logged instead of thrown, because this runs from layout events and
                // from the load handler.
                NetDataLib.Log.Error(ex.ToString());
            }
        }

        private Framework.Internal.DialogView dlg ;
        /// <summary>
        /// Walks up the logical `Parent` chain to the first `DialogView` and caches it. While
        /// nothing is found, the field stays null and later reads search again.
        /// </summary>
        private Framework.Internal.DialogView Dlg {
            get {
                if( dlg == null && Parent != null ) {
                    FrameworkElement par = Parent as FrameworkElement;
                    while( par != null && !(par is Framework.Internal.DialogView) ) {
                        par = par.Parent as FrameworkElement;
                    }
                    if( par != null && par is Framework.Internal.DialogView ) {
                        dlg = par as Framework.Internal.DialogView;
                    }
                }
                return dlg;
            }
        }

        /// <summary>
        /// When the browser control loads before its HTML has been measured, its height is set to
        /// `NaN` (automatic) and the content is navigated. `UserControl_WebBrowserLoadCompleted`
        /// continues from there.
        /// </summary>
        private void UserControl_WebBrowserLoaded(object sender, RoutedEventArgs e) {
            var vm = DataContext as InputDialog_VM;
            if( vm != null && vm.ShowHtml && !browserLoaded ) {
                wb.Height = double.NaN;
                wb.NavigateToString(vm.Content);
            }
        }
        private void UserControl_WebBrowser2Loaded(object sender, RoutedEventArgs e) {
            var vm = DataContext as InputDialog_VM;
            if( vm != null ) {
                if( vm.BrowserMedia != null ) {
                    Uri uri = vm.BrowserMedia.Contains("://") ? new Uri(vm.BrowserMedia) : new Uri("file://" + vm.BrowserMedia); // file:// doesnt work in media!
                    wb2.LoadUrl(uri.AbsoluteUri);
                    // Clearing the flag lets layout passes resize the dialog again around the
                    // newly loaded media.
                    vm.DialogResized = false;
                }
            }
        }
        /// <summary>
        /// Runs once per HTML dialog. Overflow is hidden while the body's
        /// `scrollHeight`/`scrollWidth` are read, then set back to auto. For example, `MaxHeight`
        /// 800 and `scrollHeight` 900 give a browser height of min(600, 900) = 600. The width is
        /// capped at `MaxWidth` minus `subGrid`'s horizontal margins.
        /// </summary>
        private void UserControl_WebBrowserLoadCompleted(object sender, EventArgs e) {
            InputDialog_VM vm = DataContext as InputDialog_VM;
            if( vm != null && vm.ShowHtml && !browserLoaded && wb.Document != null ) {
                browserLoaded = true;
                // hide scrollbar
                if( wb.Document != null )
                {
                    var script = "document.body.style.overflow ='hidden'";
                    wb.InvokeScript("execScript", new Object[] { script, "JavaScript" });
                }
                // Cleared before the direct layout call so the gate does not skip it, and cleared
                // again afterwards so the following layout events keep sizing.
                vm.DialogResized = false;
                HTMLBody b = (HTMLBody)((HTMLDocument)wb.Document).body;
                wb.Height = Math.Min(  MaxHeight * 0.75, b.scrollHeight);
                wb.Width  = Math.Min( (MaxWidth - subGrid.Margin.Left - subGrid.Margin.Right), b.scrollWidth );
                UserControl_LayoutUpdated(null, null);
                // show scrollbar
                if( wb.Document != null )
                {
                    var script = "document.body.style.overflow ='auto'";
                    wb.InvokeScript("execScript", new Object[] { script, "JavaScript" });
                }
                vm.DialogResized = false;
            }
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            InputDialog_VM vm = DataContext as InputDialog_VM;
            // The browser is disposed only when the view model marks the dialog as closing, so an
            // unload that is not a close keeps it. The flag is then reset, and errors from
            // `Dispose` are ignored.
            if( vm != null && vm.IsClosing ) {
                try {
                    wb.Dispose();
                } catch( Exception ) { }
                vm.IsClosing = false;
            }
        }
        
        private void Me_MediaEnded(object sender, RoutedEventArgs e) {
        }

        private void ImageHolder_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e) {
            ((InputDialog_VM)this.DataContext).ImageMediaFailed = true;
        }

        /// <summary>
        /// Marks the video or sound as failed, then tries the same media again through the CefSharp
        /// browser.
        /// </summary>
        private void Me_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e) {
            ((InputDialog_VM)this.DataContext).VideoSoundMediaFailed = true;
            //retry as if browser media if video fails!
            UserControl_WebBrowser2Loaded(null, null);
        }

        /// <summary>
        /// Prints whichever view is visible, checked in order: the content area through a
        /// `PrintDialog` with the title as the job description, then `wb` through `window.print()`,
        /// then `wb2` through an asynchronous script that is not awaited. Print errors are
        /// swallowed.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e) {
            LocalClickEventHandler(sender, e);

            try {
                if( mainContent.IsVisible ) {
                    var pd = new System.Windows.Controls.PrintDialog();
                    if( pd.ShowDialog() == true ) {
                        pd.PrintVisual(mainContent, TitleBox.Text);
                    }
                } else if( wb.IsVisible ) {
                    var script = "window.print();";
                    wb.InvokeScript("execScript", new Object[] { script, "JavaScript" });
                } else if( wb2.IsVisible ) {
                    string script = "window.print();";
                    wb2.EvaluateScriptAsync(script);
                }
            } catch( Exception ) {
            }
        }
    }

    /// <summary>
    /// Plain data holder for one dialog. It defaults to empty strings, `colorIndex` -1 and an empty
    /// button list.
    /// </summary>
    public class DialogData {
        public String id = "";
        public String title = "";
        public String content = "";
        public int colorIndex = -1;
        public List<String> buttons = new List<string>();
        public string mediaFileName;
        public int mediaHeight;
        public int mediaWidth;

        public bool allowMultiple;
        public bool contentIsHtml;
        public bool useTextInput;
        public bool pauseWhileShown;
    }
}
