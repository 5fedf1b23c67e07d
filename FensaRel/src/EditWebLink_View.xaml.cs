/*
 * Holds a web link's name and URL for an edit dialog, checks them when OK runs, and reports the
 * outcome through RequestClose; the view is an empty code-behind shell. The host must set
 * RequestClose before the commands can close anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElteNoPublic.Tools;
using FensaRel.Framework;
using FensaRel.Framework.Internal;
using FensaRel.Properties;

namespace FensaRel
{
    public class EditWebLink_VM : Base_VM
    {
        string newWebDocName;
        public string NewWebDocName
        {
            get { return newWebDocName; }
            set
            {
                newWebDocName = value;
                NotifyPropertyChanged(() => NewWebDocName);
            }
        }

        string newWebDocURL;
        public string NewWebDocURL
        {
            get { return newWebDocURL; }
            set
            {
                newWebDocURL = value;
                NotifyPropertyChanged(() => NewWebDocURL);
            }
        }

        RelayCommand _okCommand;
        private void ExecuteOK()
        {
            // A name made only of whitespace counts as empty, and each failed check shows a
            // warning and leaves the dialog open.
            if (String.IsNullOrEmpty(NewWebDocName) || String.IsNullOrEmpty(NewWebDocName.Trim()))
            {
                MessageBox.Show(Properties.Resources.Warning_MustGiveWebLinkAName);
                return;
            }
            else if (String.IsNullOrEmpty(NewWebDocURL) || String.IsNullOrEmpty(NewWebDocURL.Trim()) || !NewWebDocURL.ToLowerInvariant().Contains("http"))
            {
                MessageBox.Show(Properties.Resources.Warning_MustGiveWebURL);
                return;
            }
            // Both fields passed, so true is sent as the dialog result.
            CloseAction(true);
        }
        public ICommand OKCommand
        {
            get
            {
                // The command is built on first access and the same instance is returned
                // afterwards.
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(o => { ExecuteOK(); });
                }
                return _okCommand;
            }
        }

        RelayCommand _cancelCommand;
        private void ExecuteCancel()
        {
            CloseAction(false);
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(o => { ExecuteCancel(); });
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// OK passes true and Cancel passes false; while this is null, both commands do nothing
        /// visible.
        /// </summary>
        public Action<bool> RequestClose { get; set; }

        private void CloseAction(bool result)
        {
            if (RequestClose != null)
            {
                RequestClose(result);
            }
        }

    }

    /// <summary>
    /// Interaction logic for EditWebLink_View.xaml
    /// </summary>
    public partial class EditWebLink_View : UserControl
    {
        public EditWebLink_View()
        {
            InitializeComponent();
        }
    }
}
