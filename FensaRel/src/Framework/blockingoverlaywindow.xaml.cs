/*
 * Shows an overlay window that covers an owner, which is either a WPF Window or a WinForms Form,
 * and closes itself once a caller-supplied predicate returns true. ShowBlocking stores the
 * predicate and owner, shows the window, sets up ownership and subscribes to the owner's
 * LocationChanged so the overlay copies the owner's position and size. Each activation starts a
 * 500 ms System.Timers timer whose Elapsed handler runs on a thread-pool thread, polls the
 * predicate and marshals Close to the dispatcher. OnClosed detaches the location handler, brings
 * the owner back to the front and disposes the timer. The timer field is the state that the
 * callback and OnClosed share.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using ElteNoPublic.Tools;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;

namespace FensaRel.Framework
{
    /// <summary>
    /// Interaction logic for BlockingOverlayWindow.xaml
    /// </summary>
    public partial class BlockingOverlayWindow : Window
    {

        /// <summary>
        /// A null value means polling has ended; OnClosed and Timer_Elapsed both set it to null.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Called from the timer's thread-pool thread, so it must be callable off the UI thread.
        /// </summary>
        private Func<bool> shouldCloseCallback;

        private Window ownerWnd;
        private System.Windows.Forms.Form ownerForm;

        public BlockingOverlayWindow()
        {
            InitializeComponent();
        }

        public void SetText(string txt)
        {
            // Calls from other threads are queued with BeginInvoke, so the text is applied later
            // and this method returns before it appears.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.BeginInvoke((Action)(() => { SetText(txt); }));
                return;
            }
            this.Title = txt;
            this.DataContext = txt;
        }


        public void ShowBlocking(System.Windows.Window aOwnerWnd, System.Windows.Forms.Form aOwnerForm, string text, Func<bool> aShouldCloseCallback)
        {
            // Checks only whether the calling thread has any dispatcher at all, not whether it is
            // this window's dispatcher; calls from threads without one are queued on the window's
            // dispatcher.
            if (System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread) == null)
            {
                Dispatcher.BeginInvoke((Action)(() => { ShowBlocking(aOwnerWnd, aOwnerForm, text, aShouldCloseCallback); }));
                return;
            }

            this.shouldCloseCallback = aShouldCloseCallback;
            this.Title = text;
            this.DataContext = text;
            this.ownerWnd = aOwnerWnd;
            this.ownerForm = aOwnerForm;

            Show();

            if (this.ownerWnd != null)
            {
                // As an owned window, the overlay stays above its owner and minimizes along with
                // it.
                Owner = this.ownerWnd;
                this.Owner.LocationChanged += Owner_LocationChanged;
            }
            else if (this.ownerForm != null)
            {
                System.Windows.Interop.WindowInteropHelper wih	= new System.Windows.Interop.WindowInteropHelper(this);
                // Window.Owner accepts only a WPF window, so a WinForms owner is attached through
                // its native handle instead.
                wih.Owner				= this.ownerForm.Handle;
                this.ownerForm.LocationChanged += Owner_LocationChanged;
            }

            // A direct call makes the overlay match the owner's bounds right away, before any move
            // event.
            Owner_LocationChanged(null, null);
        }

        private void Owner_LocationChanged(object sender, EventArgs e)
        {
            if (this.ownerWnd != null)
            {
                Left = this.ownerWnd.Left;
                Top = this.ownerWnd.Top;

                Width = this.ownerWnd.Width;
                Height = this.ownerWnd.Height;

                return;
            }

            if (this.ownerForm != null)
            {
                Left = this.ownerForm.Left;
                Top = this.ownerForm.Top;

                Width = this.ownerForm.Width;
                Height = this.ownerForm.Height;

                return;
            }            
        }

        /// <summary>
        /// Activation can happen many times, so the previous timer is disposed before a new one is
        /// created; this leaves a single poller at any time.
        /// </summary>
        protected override void OnActivated(System.EventArgs e)
        {
            if (timer != null)
            {
                timer.Dispose();
            }
            timer = new Timer(500);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            base.OnActivated(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (this.ownerWnd != null)
            {
                this.ownerWnd.LocationChanged -= Owner_LocationChanged;

                this.ownerWnd.Activate();
                bool topmost = this.ownerWnd.Topmost;
                // Setting Topmost to true and then back to its saved value pushes the owner to the
                // top of the z-order without leaving it topmost.
                this.ownerWnd.Topmost = true;
                this.ownerWnd.Topmost = topmost;
                this.ownerWnd.Focus();
            }
            else if (this.ownerForm != null)
            {
                this.ownerForm.LocationChanged -= Owner_LocationChanged;

                this.ownerForm.BringToFront();
            }

            // The field is cleared before disposal, so an Elapsed callback that runs concurrently
            // sees null and skips its work.
            Timer closingTimer = timer;
            timer = null;
            if (closingTimer != null)
            {
                closingTimer.Dispose();
            }



            base.OnClosed(e);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (timer != null)
                {
                    timer.Stop();
                    if (shouldCloseCallback())
                    {
                        // Clearing the field stops any further restarts, and OnClosed then has
                        // nothing left to dispose.
                        timer = null;
                        if (Thread.CurrentThread != Dispatcher.Thread)
                        {
                            // Elapsed runs on a thread-pool thread, and Close must run on the
                            // window's dispatcher thread.
                            Dispatcher.BeginInvoke((Action)(Close));
                        }
                        else
                        {
                            Close();
                        }
                    }
                    else
                    {
                        timer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // When the predicate throws, the timer is already stopped and is not restarted, so
                // polling ends until the window is activated again.
                Log.Error(ex, "Error during shouldCloseCallback");
            }
        }
    }
}
