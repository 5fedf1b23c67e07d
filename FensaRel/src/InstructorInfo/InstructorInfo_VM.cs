/*
 * View model for a dialog that shows instructor messages delivered as XML in a mirrored server
 * document parameter. SetupParameters must run before CheckForDisplayAtStart or any message
 * arrives, since every handler reads the parameters it creates. Each new popup value is parsed,
 * filtered by reporter role, translated and queued. The first message opens a dialog; later ones
 * wait in the queue, and the confirm command steps through them. The dialog closes when confirm
 * finds the queue empty, or when the simulation stops or debriefing starts, which also drops
 * queued messages. lockObject guards the queue, the dialog reference and RequestClose across
 * listeners and the command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml;
using System.Windows;
using System.Web;

using ObsaVex;
using SapsCommonResources;
using FensaRel.Framework;
using FensaRel.Framework.Internal;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;
using NetClientLib;
using NetParamLibCS;
using Translator = SapsCommonResources.Translator;

namespace FensaRel.InstructorInfo
{
    public class InstructorInfo_VM : PropertyChangedBase
    {
        private ParameterDocValue<string> instructorInfoPopup;
        private ParameterDocEventBool sessionStarted;
        private ParameterDocEventBool debriefEvent;
        /// <summary>
        /// Null means no dialog is open; it is set when a message opens one and cleared by the
        /// RequestClose lambda.
        /// </summary>
        private IDialog dialog;
        private object lockObject = new object();
        /// <summary>
        /// While false, the view re-measures the text and resizes the dialog on its next layout
        /// pass.
        /// </summary>
        private bool dialogResized = false;

        private string text;
        private string pending;
        /// <summary>
        /// Holds only messages waiting behind the one currently shown in Text.
        /// </summary>
        System.Collections.Generic.Queue<string> pendingMessages = new System.Collections.Generic.Queue<string>();
        
        /// <summary>
        /// Non-null only while a dialog opened here is showing; invoking it closes the dialog and
        /// resets both itself and dialog to null, so the next message opens a new dialog.
        /// </summary>
        public Func<bool> RequestClose;

        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        public void SetupParameters()
        {
            instructorInfoPopup = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "instructorInfoPopup", ParameterType.PARAM_DOCUMENT) as ParameterDocValue<string>;
            instructorInfoPopup.AddValueListener(OnInstructorInfoPopup);
            sessionStarted = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Started Simulation", ParameterType.PARAM_DOCUMENT) as ParameterDocEventBool;
            sessionStarted.AddValueListener(OnSessionStartedOrDebriefChanged);
            debriefEvent = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Go to Debriefing", ParameterType.PARAM_DOCUMENT) as ParameterDocEventBool;
            debriefEvent.AddValueListener(OnSessionStartedOrDebriefChanged);
        }

        public InstructorInfo_VM()
        {
        }

        /// <summary>
        /// Replays the current parameter value through the listener's handler, so a message set
        /// before this call is shown; an empty value shows nothing.
        /// </summary>
        public void CheckForDisplayAtStart()
        {
            if (instructorInfoPopup.paramValue.Length > 0)
            {
                OnInstructorInfoPopup(null, null);
            }
        }

        private void OnSessionStartedOrDebriefChanged(object sender, EventArgs args)
        {
            lock(lockObject)
            {
                // Closes when the simulation is not started or the debrief flag is set, so
                // debriefing closes the dialog even mid-session. The queue is cleared first so
                // unread messages are not shown later.
                if (!sessionStarted.paramValue || debriefEvent.paramValue)
                {
                    pendingMessages.Clear();
                    if (RequestClose != null)
                    {
                        RequestClose();
                    }
                }
            }
        }

        private void OnInstructorInfoPopup(object sender, EventArgs args)
        {
            // An empty value does nothing. Otherwise the children of the first XML node are read
            // by name: Msg, Arguments, ColorIndex and ReporterRoles; other names are ignored.
            string res = instructorInfoPopup.paramValue;

            string msg = "";
            Dictionary<string, string> substitutions = new Dictionary<string, string>();
            List<uint> roles = new List<uint>();

            if (res != "")
            {
                XmlDocument doc = new XmlDocument();
                // Stays -1 when no ColorIndex node is present, and that value replaces the default
                // of 9.
                int colorIndex = -1;
                doc.LoadXml(res);
                foreach (XmlNode node in doc.FirstChild.ChildNodes)
                {
                    if (node.Name == "Msg")
                    {
                        // The Msg text is treated as a session text id and translated into msg; a
                        // later Msg node overwrites an earlier one.
                        SessionResources.Get().TranslateSession(node.InnerText, out msg);
                    }
                    else if (node.Name == "Arguments")
                    {
                        foreach (XmlNode arg in node.ChildNodes)
                        {
                            // Each argument's first child gives the key and its second child the
                            // value; a repeated key keeps the last value.
                            substitutions[arg.ChildNodes[0].InnerText] = arg.ChildNodes[1].InnerText;
                        }
                    }
                    else if (node.Name == "ColorIndex")
                    {
                        colorIndex = Int32.Parse(node.InnerText);
                    }
                    else if (node.Name == "ReporterRoles")
                    {
                        foreach (XmlNode role in node.ChildNodes)
                        {                            
                            roles.Add(UInt32.Parse(role.ChildNodes[0].InnerText));
                        }
                    }
                }

                // Messages not meant for the current reporter role return here, before anything is
                // queued or shown.
                if(!SessionManager.get().ShowForReporterRole(roles))
                {
                    return;
                }

                //Finally we get the variable arguments
                SessionResources.Get().Resources.TranslateSessionWithArgs(msg, substitutions, out msg);

                lock (lockObject)
                {

                    // HTML entities such as &amp; are decoded to plain characters before display.
                    pendingMessages.Enqueue(HttpUtility.HtmlDecode(msg));

                    // When a dialog is already open, the message only waits in the queue and the
                    // pending counter grows; only a message that opens a dialog sets ColorIndex.
                    if (dialog == null)
                    {
                        //assign result to local Text property
                        Text = pendingMessages.Dequeue();
                        ColorIndex = colorIndex;

                        dialog = WindowManager.CreateDialog(this);

                        DialogView dlgView = dialog as DialogView;
                        if (dlgView != null)
                        {
                            dlgView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }

                        // Reset so the view fits the dialog to the new text.
                        DialogResized = false;
                        RequestClose = () =>
                        {
                            RequestClose = null;

                            dialog.Close();
                            dialog = null;
                            return true;
                        };
                    }

                    // Runs on both paths so the pending text always matches the queue size.
                    UpdatePendingInfo();
                }

                // The owner is set once to the main window, which CenterOwner needs to center the
                // dialog over it.
                if ((dialog as DialogView).Owner == null)
                {
                    (dialog as DialogView).Owner = Application.Current.MainWindow;
                }

                dialog.Show();
            }
        }

        /// <summary>
        /// With two queued messages, the translated "messagesPending" template is formatted with 2;
        /// an empty queue clears the text.
        /// </summary>
        private void UpdatePendingInfo()
        {
            int pendingCount = pendingMessages.Count;
            if (pendingCount > 0)
            {
                Pending = String.Format(Translator.gettextTranslate("messagesPending", false), pendingCount);
            }
            else
            {
                Pending = "";
            }
        }

        #region Dependencies - Window Frame

        /// <summary>
        /// Ninety percent of the main window width, but at least 1024: 1920 gives 1728, and 1000
        /// gives 1024. Any exception, such as no main window, also yields 1024.
        /// </summary>
        public double MaxWidth
        {
            get 
            {
                try
                {
                    double value = Application.Current.MainWindow.ActualWidth * 0.9;
                    if (value < 1024)
                    {
                        value = 1024;
                    }
                    return value;
                }
                catch
                {
                    return 1024;
                }
            }
        }

        /// <summary>
        /// Same rule for height with a floor of 640: 1080 gives 972.
        /// </summary>
        public double MaxHeight
        {
            get 
            {
                try
                {
                    double value = Application.Current.MainWindow.ActualHeight * 0.9;
                    if (value < 640)
                    {
                        value = 640;
                    }
                    return value;
                }
                catch
                {
                    return 640;
                }
            }
        }

        /// <summary>
        /// The view sets this to true after resizing; the view model resets it to false when a new
        /// dialog opens or the text changes.
        /// </summary>
        public bool DialogResized
        {
            get
            {
                return dialogResized;
            }

            set
            {
                dialogResized = value;
                NotifyPropertyChanged(() => DialogResized);
            }
        }

        #endregion Dependencies - Window Frame

        #region Binding Properties

        private int _colorIndex = 9;

        /// <summary>
        /// Only a changed value notifies and triggers a resize, so an identical next message keeps
        /// the current size.
        /// </summary>
        public string Text
        {
            get { return text; }

            set
            {
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged(() => Text);

                    DialogResized = false;
                }
            }
        }

        public int ColorIndex
        {
            get { return _colorIndex; }

            set
            {
                _colorIndex = value;
                NotifyPropertyChanged(() => ColorIndex);
            }
        }

        public string Pending
        {
            get { return pending; }

            set
            {
                if (pending != value)
                {
                    pending = value;
                    NotifyPropertyChanged(() => Pending);
                }
            }
        }

        #endregion Binding Properties

        #region Commands

        public ICommand Confirm_Cmd
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        ExecuteConfirm(param);
                    }, null);
            }
        }

        #endregion Commands

        #region Command Execution Helpers

        /// <summary>
        /// Shows the next queued message, or closes the dialog when none are left. For example,
        /// with three messages received, the first two confirms show the second and third, and the
        /// third confirm closes.
        /// </summary>
        public void ExecuteConfirm(object param)
        {
            lock (lockObject)
            {
                if (pendingMessages.Count > 0)
                {
                    Text = pendingMessages.Dequeue();
                    UpdatePendingInfo();
                }
                else
                {
                    if (RequestClose != null)
                    {
                        RequestClose();
                    }
                }
            }
        }

        #endregion Command Execution Helpers       
    }
}
