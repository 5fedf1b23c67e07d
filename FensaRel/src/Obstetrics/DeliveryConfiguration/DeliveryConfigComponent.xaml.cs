/*
 * Supplies a WPF value converter that turns a DeliveryConfigComplications value into a localized
 * title from the resource table, and the code-behind for a user control whose view model is built
 * from an injected sound control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElteNo;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.Obstetrics.DeliveryConfiguration
{
    public class DeliveryConfigComplicationTitleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DeliveryConfigComplications)
            {
                var comp = (DeliveryConfigComplications)value;

                // The key is "DeliveryConfigComplications_" plus the enum name, so a value without
                // a matching resource entry yields null.
                return Properties.Resources.ResourceManager.GetString("DeliveryConfigComplications_" + comp.ToString());
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: any binding that writes back throws.
            throw new System.NotImplementedException();
        }
    }
    
    public partial class DeliveryConfigComponent : LleapBaseSpecialIotUserControl
    {
        public DeliveryConfigComponent()
        {
            InitializeComponent();
        }

        public DeliveryConfigComponent(ISoundControl soundControl)
        {
            InitializeComponent();
            
            DataContext = new DeliveryConfigViewModel(soundControl);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The selection is queued on the dispatcher so it runs after the current focus
            // handling has finished.
            this.Dispatcher.BeginInvoke(new System.Action(() => ((TextBox)sender).SelectAll()));
            e.Handled = true;
        }
    }
}
