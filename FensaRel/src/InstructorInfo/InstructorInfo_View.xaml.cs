/*
 * Code-behind that fits the enclosing DialogView to the message text. It does this once per text
 * change, using the view model's DialogResized flag as a one-shot guard on layout updates. The
 * text is measured without limits, padded, clamped between this control's maximum size and a
 * 495×345 minimum, and then applied to the dialog's canvas, window and content. Errors are logged
 * rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using FensaRel.Framework;
using FensaRel.Framework.Internal;

namespace FensaRel.InstructorInfo
{
    /// <summary>
    /// Interaction logic for InstructorInfo_View.xaml
    /// </summary>
    public partial class InstructorInfo_View : System.Windows.Controls.UserControl
    {
        public InstructorInfo_View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be an InstructorInfo_VM; otherwise the null cast throws, and the
        /// exception is caught and logged.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                // An unbounded size makes DesiredSize the text's natural size.
                Size size = new Size(Double.MaxValue, Double.MaxValue);
                TextBlock txt = mainContent.Content as TextBlock;
                if (txt != null && !(this.DataContext as InstructorInfo_VM).DialogResized)
                {
                    (this.DataContext as InstructorInfo_VM).DialogResized = true;
                    txt.Measure(size);

                    if (this.Parent != null)
                    {
                        FrameworkElement parent = this.Parent as FrameworkElement;
                        // Walks up the logical parents to the nearest DialogView.
                        while (parent != null && !(parent is FensaRel.Framework.Internal.DialogView))
                        {
                            parent = parent.Parent as FrameworkElement;
                        }

                        if (parent != null && parent is FensaRel.Framework.Internal.DialogView)
                        {
                            FensaRel.Framework.Internal.DialogView dialog = parent as FensaRel.Framework.Internal.DialogView;

                            // Text measuring 600×200 becomes 675×250, and the height minimum then
                            // raises it to 675×345.
                            double width = txt.DesiredSize.Width + 75;
                            double height = txt.DesiredSize.Height + 50;

                            if (width > this.MaxWidth)
                            {
                                width = this.MaxWidth;
                            }
                            if (height > this.MaxHeight)
                            {
                                height = this.MaxHeight;
                            }

                            // The minimums are applied after the maximums, so they win if the
                            // control's maximum is smaller.
                            if (width < 495)
                            {
                                width = 495;
                            }
                            if (height < 345)
                            {
                                height = 345;
                            }

                            Size newSize = new Size(width, height);
                            dialog.canvas.Width = newSize.Width;
                            dialog.canvas.Height = newSize.Height;
                            dialog.Width = newSize.Width;
                            dialog.Height = newSize.Height;
                            dialog.content.Width = newSize.Width;
                            dialog.content.Height = newSize.Height;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                NetDataLib.Log.Error(ex.ToString());
            }
        }
    }
}
