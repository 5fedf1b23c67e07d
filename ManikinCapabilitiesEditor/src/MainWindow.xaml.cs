using System;
using System.Windows;

namespace ManikinCapabilitiesEditor
{
    /// <summary>
    /// The viewer's window: shows the view model and hands the three buttons to it.
    /// </summary>
    public partial class MainWindow : Window
    {
        readonly CapabilitiesViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();
            ShowModeBox.ItemsSource = Enum.GetValues(typeof(CapabilitiesViewModel.ShowModeEnum));
            FilterBox.ItemsSource = Enum.GetValues(typeof(CapabilitiesViewModel.FilterEnum));
            viewModel = new CapabilitiesViewModel();
            DataContext = viewModel;
        }

        void Load_Click(object sender, RoutedEventArgs e)
        {
            // A new file replaces the view model's lists without announcing all of them, so every
            // binding is read again.
            if (viewModel.Load())
            {
                DataContext = null;
                DataContext = viewModel;
            }
        }

        void Copy_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Copy();
        }

        void Clean_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CleanSupported();
        }
    }
}
