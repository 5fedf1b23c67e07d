/*
 * Code-behind for the session user control, which resizes its stack panel and pause view whenever
 * the grid's size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObsaVex;


namespace InstructorApplication
{
    public partial class SessionControl : ElteNoPublic.Base.UserControls.LleapBaseSpecialIotUserControl
    {
        public SessionControl()
        {
            InitializeComponent();
        }

        void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grid = sender as Grid;
            // Width/height ratio picks the layout: below 4 the panel takes width/7.5 and the pause
            // view folds below it, e.g. 600x200 gives 80 and a pause view of 120; from 4 to 10 it
            // takes width/11; from 10 up it takes the full height. A floor of 15 applies.
            double ratio = grid.ActualWidth / grid.ActualHeight;

            bool folded = false;
            double height = Double.MaxValue;
            if (ratio < 10)
            {
                // the governing measure is the width of the Grid
                if (ratio < 4)
                {
                    height = (grid.ActualWidth / 7.5);
                    folded = true;
                }
                else
                    height = (grid.ActualWidth / 11);
            }
            else
                height = (grid.ActualHeight);

            if (height < 1.5 * 10)
                height = 1.5 * 10;
            _StackPanel.MaxHeight = height;
            if (folded)
                _PauseView.Height = Math.Max(1.5 * 10, grid.ActualHeight - height);
            else
                _PauseView.Height = _StackPanel.ActualHeight;
            _PauseView.MinHeight = _StackPanel.ActualHeight;
        }
    }
}
