/*
 * Takes scenario dialog requests, which arrive as XML in a server-mirrored string parameter, turns
 * them into a queue of DialogData, and shows them one at a time, either in a created dialog window
 * or, for ids starting "panel:", without a window. OnInputDialogPopup parses and filters each new
 * XML value and enqueues it. Dequeue pops the next entry, copies it into the bound properties and
 * opens the window. Answers travel through user-defined variables named "Input_" plus the dialog
 * id, and "InputText_" plus the id for typed text. ExecuteConfirm writes those variables, and
 * OnUDVsChanged closes the dialog when some client has answered. SetupParameters has to run first,
 * because it creates the parameters whose listeners drive all of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaVex;
using System.IO;
using FensaRel.InputDialog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.Ui.Base.Bases;
using CommonResourcesWPF;
using Lleap.Sapi.Lib.BufferExchangingInterface;
using NetParamLibCS;
using Translator = SapsCommonResources.Translator;
using NetClientLib;
using SapsCommonResources;
using Lleap.Ui.Base.Tools;
using Zalrevel.ScenarioFileLib;
using UnifiedLogLib;

namespace FensaRel.InputDialog
{
    /// <summary>
    /// Holds the bindable state of the dialog on screen; later requests wait in pendingMessages
    /// until the current one closes.
    /// </summary>
    public class InputDialog_VM : PropertyChangedBase
    {
        /// <summary>
        /// The callback is optional. When it is given, empty or "panel:" dialog data is handed to
        /// it with false instead of being shown, and ClearContent hands it true instead of
        /// resetting the properties.
        /// </summary>
        public InputDialog_VM(Action<bool> panelCreationCallback = null)
        {
            _panelCreationCallback = panelCreationCallback;
        }

        /// <summary>
        /// Listener on the "Go to Debriefing" event. On true it discards every queued dialog under
        /// the lock and closes the one on screen through RequestClose; a false value does nothing.
        /// </summary>
        private void DebriefStatusChanged(object sender, EventArgs args)
        {
            if (debriefEvent.paramValue == true)
            {
                lock (lockObject)
                {
                    pendingMessages.Clear();
                }
                if (RequestClose != null)
                    RequestClose();
            }
        }

        /// <summary>
        /// Only ConfigCompleted re-runs the popup handler, which re-reads the current XML value;
        /// any other status is ignored. A value rejected earlier by the role wait or the visibility
        /// filter never updated LatestData, so it is evaluated again here.
        /// </summary>
        public void ClientConfigChanged(ObsaVex.SessionManager.ConfigPerformedStatus configStatus)
        {
            if (configStatus == ObsaVex.SessionManager.ConfigPerformedStatus.ConfigCompleted)
            {
                OnInputDialogPopup(null, null);
            }
        }

        /// <summary>
        /// The last XML value that was fully handled. An equal value is skipped, and "" means the
        /// last value cleared the dialog; it starts as null.
        /// </summary>
        public string LatestData { set; get; }

        /// <summary>
        /// Parameter listener and re-entry point from ClientConfigChanged; sender and args are not
        /// used.
        /// </summary>
        private void OnInputDialogPopup(object sender, EventArgs args)
        {
            // The visibility filter below needs the reporter roles, so nothing is processed until
            // they arrive. LatestData stays unchanged, so the same value is handled on a later
            // call.
            if (SessionManager.get().IsWaitingForReporterRoles)
                return;

            // We may happen to be called from the constructor, in which case, do not do anything
            if (InputDialogPopup == null)
                return;
            string dialogDataXml = InputDialogPopup.paramValue;
            // An empty value that differs from LatestData, when a callback is present, resets
            // LatestData to "" and calls the callback with false. Without a callback, an empty
            // value skips both branches and only records "" as LatestData.
            if (dialogDataXml == "" && _panelCreationCallback != null && dialogDataXml != LatestData)
            {
                LatestData = "";
                _panelCreationCallback(false);
                return;
            }
            else if (dialogDataXml != "" && dialogDataXml != LatestData)
            {
                // Non-empty and not yet handled: the XML is parsed and copied field by field into
                // a new DialogData.
                DialogData dialogData = new DialogData();
                bool showOnPM = false;
                bool showOnInstructorClient = false;
                List<uint> reporterRoleIds = new List<uint>();

                Zalrevel.ScenarioFileLib.InputDialogType doc = new Zalrevel.ScenarioFileLib.InputDialogType();
                doc.FromXml(dialogDataXml);
                dialogData.id = doc.DialogName;
                dialogData.allowMultiple = doc.AllowMultipleRegistrators;
                dialogData.contentIsHtml = doc.ContentIsHtml;
                showOnPM = doc.ShowOnPM;
                showOnInstructorClient = doc.ShowOnInstructorClient;
                dialogData.useTextInput = doc.UseTextInput;
                // Colour index, media size and the pause flag are written only when the XML marks
                // them valid; otherwise DialogData keeps its own values.
                if (doc.IsValidColorIndex)
                    dialogData.colorIndex = (int)doc.ColorIndex;
                if (doc.IsValidMediaFileName)
                {
                    string fn = doc.MediaFileName;
                    // A name containing "://" is used exactly as given. Any other name is combined
                    // with the current session folder, and downloadFileAndWait is called with the
                    // same name under SessionFolder as the source and that local path as the
                    // target. For example, "pic.png" becomes Path.Combine(current session folder,
                    // "pic.png").
                    if (fn.Contains("://"))
                        dialogData.mediaFileName = fn;
                    else
                    {
                        dialogData.mediaFileName = Path.Combine(FolderManager.Get().GetCurrentSessionFolder(), fn);
                        NetClientLib.NetClientManager.sGet().downloadFileAndWait(Path.Combine(FolderManager.Get().SessionFolder, fn), dialogData.mediaFileName);
                    }
                }
                if (doc.IsValidMediaHeight)
                    dialogData.mediaHeight = (int)doc.MediaHeight;
                if (doc.IsValidMediaWidth)
                    dialogData.mediaWidth = (int)doc.MediaWidth;
                if (doc.IsValidPauseWhileShown)
                    dialogData.pauseWhileShown = doc.PauseWhileShown;


                // Title and content are translated through the session resources. The content is
                // then HTML-decoded, so entity-encoded markup such as "&lt;html&gt;" turns into
                // "<html>" and is recognised by the HTML test in Dequeue.
                SessionResources.Get().TranslateSession(doc.Title.PrimitiveValue, out dialogData.title);
                SessionResources.Get().TranslateSession(doc.Content.PrimitiveValue, out dialogData.content);
                dialogData.content = System.Web.HttpUtility.HtmlDecode(dialogData.content);
                // Button texts and reporter role ids are optional in the XML; a missing list adds
                // nothing.
                if (doc.Buttons != null)
                {
                    foreach (string s in doc.Buttons.TextCol)
                    {
                        dialogData.buttons.Add(s);
                    }
                }
                if (doc.ReporterRoleIds != null)
                {
                    foreach (uint rpId in doc.ReporterRoleIds.ReporterRoleIdCol)
                    {
                        reporterRoleIds.Add(rpId);
                    }
                }

                // The patient monitor shows a dialog only when ShowOnPM is set. Any other client
                // needs ShowOnInstructorClient and a match from ShowForReporterRole. For example,
                // a non-PM client with ShowOnInstructorClient true but no matching role returns
                // here, before LatestData is set.
                if ((isPM && !showOnPM) || (!isPM && (!showOnInstructorClient || !SessionManager.get().ShowForReporterRole(reporterRoleIds))))
                {
                    return;
                }
                // With a callback, "panel:" dialogs go to the callback and are never queued.
                // Without one, they are queued, and Dequeue shows them without a window.
                if (dialogData.id.StartsWith("panel:") && _panelCreationCallback != null)
                {
                    _panelCreationCallback(false);
                    return;
                }
                // Display starts only when no window is open; otherwise the entry waits and the
                // pending text counts it. Because "panel:" entries leave dialog null, each new one
                // is dequeued at once and replaces the content.
                lock (lockObject)
                {
                    pendingMessages.Enqueue(dialogData);
                }

                if (dialog == null)
                    Dequeue();
                UpdatePendingInfo();
            }

            // Reached for handled non-empty values, for repeats of LatestData, and for empty
            // values when there is no callback.
            LatestData = dialogDataXml;
        }


        /// <summary>
        /// With a callback, it only calls the callback with true and leaves every property as it
        /// is. Otherwise it resets the displayed title and content, hides HTML and text input, and
        /// clears the button list and the image and browser media.
        /// </summary>
        public void ClearContent()
        {
            if (_panelCreationCallback != null)
            {
                _panelCreationCallback(true);
                return;
            }
            ShowHtml = false;
            ShowTextInput = false;
            Content = null;
            ButtonList = null;
            Title = "";
            BrowserMedia = null;
            ImageMedia = null;
        }


        /// <summary>
        /// Listener on the "udv" parameter, whose value is searched as text for this dialog's
        /// response variable name. It acts only when the dialog does not allow multiple answers and
        /// a window is open.
        /// </summary>
        private void OnUDVsChanged(object sender, EventArgs args)
        {
            // We may happen to be called from the constructor, in which case, do not do anything
            if (UDV == null)
                return;


            if (CloseAllWhenFirstRegistered && dialog != null)
            {
                // For example, Id "Q1" watches "Input_Q1". Dequeue set this variable to "NOT SET"
                // before subscribing, so any other non-empty value means some client has answered.
                // The subscription is then dropped, the window is closed and the next queued
                // dialog is shown.
                string inputTopic = "Input_" + this.Id;
                if (UDV.paramValue.Contains(inputTopic))
                {
                    // Got user response, close the dialog
                    string value = NetClientLib.NetClientManager.sGet().GetUserDefinedVariableValue(inputTopic);
                    if (value != null && value != "" && value != "NOT SET")
                    {
                        NetClientLib.NetClientManager.sGet().SetUserDefinedVariableSubscription(inputTopic, false);
                        if (RequestClose != null)
                            RequestClose();

                        if (pendingMessages.Count() > 0)
                        {
                            Dequeue();
                            UpdatePendingInfo();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires pendingMessages to be non-empty, because Queue.Dequeue throws
        /// InvalidOperationException on an empty queue; every caller here enqueues first or checks
        /// Count. It pops the next entry, creates a window unless the entry is a "panel:" one, and
        /// copies the entry into the bound properties.
        /// </summary>
        private void Dequeue()
        {
            lock (lockObject)
            {
                DialogData dialogData = pendingMessages.Dequeue();
                if (dialogData.id.StartsWith("panel:"))
                {
                    dialog = null;
                }
                else
                {
                    dialog = WindowManager.CreateDialog(this);
                    var view = dialog as Framework.Internal.DialogView;
                    if (view != null)
                    {
                        // On a non-PM client, a view without an owner gets the main window as its
                        // owner.
                        if (view.Owner == null && !isPM)
                        {
                            view.Owner = Application.Current.MainWindow;
                        }
                        // this can happen when we have created the panel within the instructor
                        if (dialogData.contentIsHtml || view.Owner == null)
                        {
                            // HTML content, or a view that still has no owner, starts at manual
                            // coordinates -10000,-10000, outside the visible screen. Every other
                            // dialog is centred on its owner.
                            view.WindowStartupLocation = WindowStartupLocation.Manual;
                            view.Top = -10000;
                            view.Left = -10000;
                        }
                        else
                        {
                            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                    }
                }
                // Close action for this entry. It nulls itself before closing, so it cannot close
                // the same window twice, and it returns true in every case. With a callback it
                // also calls ClearContent. For a "panel:" entry without a callback it does nothing
                // and stays set.
                RequestClose = () =>
                {
                    if (dialog != null)
                    {
                        RequestClose = null;
                        dialog.Close();
                        dialog = null;
                    }
                    if (_panelCreationCallback != null)
                    {
                        ClearContent();
                    }
                    return true;
                };

                this.Id = dialogData.id;
                this.Title = dialogData.title;
                this.PauseWhileShown = dialogData.pauseWhileShown;
                this.Content = dialogData.content;
                // HTML mode is used when the XML asks for it or when the content contains "<html>"
                // in any letter case; for example, "<HTML><body>Hi</body></HTML>" counts.
                if (dialogData.contentIsHtml || (this.Content != null && this.Content.IndexOf("<html>", 0, StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    this.ShowHtml = true;
                }
                else
                {
                    this.ShowHtml = false;
                }

                ShowTextInput = dialogData.useTextInput;
                ColorIndex = dialogData.colorIndex;
                ButtonList = dialogData.buttons;
                // Without a window (a "panel:" entry), a sole "OK" button is dropped by setting
                // ButtonList to null.
                if (dialog == null && dialogData.buttons.Count == 1 && dialogData.buttons[0] == "OK")
                    ButtonList = null;
                // A dialog that does not allow multiple answers closes on the first answer from
                // any client; see OnUDVsChanged.
                CloseAllWhenFirstRegistered = !dialogData.allowMultiple;
                MediaHeight = dialogData.mediaHeight;
                MediaWidth = dialogData.mediaWidth;
                // Media left over from the previous dialog, and its failure flags, are cleared
                // before the new file is classified.
                ImageMedia = null;
                BrowserMedia = null;
                VideoSoundMedia = null;
                imageMediaFailed = false;
                videoSoundMediaFailed = false;
                if (dialogData.mediaFileName != null)
                {
                    // The media kind follows the file extension, ignoring case. Image extensions
                    // go to ImageMedia and audio or video ones to VideoSoundMedia. Anything else,
                    // including a URL or "page.html", goes to BrowserMedia; for example,
                    // "intro.MP4" goes to VideoSoundMedia.
                    string loweredMediaFilename = dialogData.mediaFileName.ToLower();
                    if (loweredMediaFilename.EndsWith(".jpg") || loweredMediaFilename.EndsWith(".jpeg") || loweredMediaFilename.EndsWith(".png") || loweredMediaFilename.EndsWith(".gif") || loweredMediaFilename.EndsWith(".bmp"))
                    {
                        ImageMedia = dialogData.mediaFileName;
                    }
                    else
                        if (loweredMediaFilename.EndsWith(".mpg") || loweredMediaFilename.EndsWith(".mpeg") || loweredMediaFilename.EndsWith(".mp3") || loweredMediaFilename.EndsWith(".mp4") || loweredMediaFilename.EndsWith(".wma") || loweredMediaFilename.EndsWith(".wmv") || loweredMediaFilename.EndsWith(".avi") || loweredMediaFilename.EndsWith(".wav") || loweredMediaFilename.EndsWith(".264"))
                    {
                        VideoSoundMedia = dialogData.mediaFileName;
                    }
                    else
                    {
                        BrowserMedia = dialogData.mediaFileName;
                    }
                }
            }
            // Runs outside the lock for every dequeued entry. The response variable is reset to
            // "NOT SET" before it is subscribed, so a value left from an earlier showing of the
            // same id is not read as an answer by OnUDVsChanged.
            string localUDV = "Input_" + Id;
            NetClientLib.NetClientManager.sGet().SetUserDefinedVariableValue(localUDV, "NOT SET");
            NetClientLib.NetClientManager.sGet().SetUserDefinedVariableSubscription(localUDV, true);
            if (ShowTextInput)
            {
                string localUDV2 = "InputText_" + Id;
                // The text box is prefilled with the current value of "InputText_" plus the Id.
                TextInput = NetClientLib.NetClientManager.sGet().GetUserDefinedVariableValue(localUDV2);
            }

            // A Pause is published for each dialog that asks for one; ExecuteConfirm publishes the
            // matching Resume.
            if (PauseWhileShown)
            {
                Messenger.Publish<PauseResumeEnum>(PauseResumeEnum.Pause);
            }

            // DialogResized is reset for each shown dialog; "panel:" entries have no window to
            // show.
            DialogResized = false;
            if (dialog != null)
            {
                dialog.Show();
            }
        }

        /// <summary>
        /// Fills the translated "messagesPending" format with the queue length; for example, two
        /// waiting dialogs put 2 into the placeholder. Pending is null when nothing waits.
        /// </summary>
        private void UpdatePendingInfo()
        {
            if (pendingMessages.Count() > 0)
                Pending = string.Format(Translator.gettextTranslate("messagesPending", false), pendingMessages.Count());
            else
                Pending = null;
        }

        /// <summary>
        /// Processes the current dialog value if configuration is already complete, since a
        /// not-completed status is ignored by ClientConfigChanged. It then brings an open dialog to
        /// the front with its resize flag cleared.
        /// </summary>
        public void MainWindowShown()
        {
            ClientConfigChanged(SessionManager.get().IsConfigReady() ? ObsaVex.SessionManager.ConfigPerformedStatus.ConfigCompleted : ObsaVex.SessionManager.ConfigPerformedStatus.ConfigNotCompleted);
            if (dialog != null)
            {
                DialogResized = false;
                dialog.BringToFront();
            }
        }

        /// <summary>
        /// Needs to run before any dialog can appear. Creating the XML and "udv" parameters is
        /// wrapped in empty catches, so a failure leaves that field null, and the listeners check
        /// for that. Creating the debrief parameter is not wrapped, so its exceptions propagate.
        /// </summary>
        public void SetupParameters()
        {
            try
            {
                InputDialogPopup = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "InputDialogAsXML", ParameterType.Normal);
                InputDialogPopup.AddValueListener(OnInputDialogPopup);
            }
            catch
            {
            }
            try
            {
                UDV = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "udv", ParameterType.Normal);
                UDV.AddValueListener(OnUDVsChanged);
            }
            catch
            {
            }
            debriefEvent = (ParameterDocEventBool)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Go to Debriefing", ParameterType.Normal);
            debriefEvent.AddValueListener(DebriefStatusChanged);
            // A later completed configuration re-reads the dialog value through
            // ClientConfigChanged.
            SessionManager.get().ClientConfigPerformedUpdated += ClientConfigChanged;

            //Get initial value if one exists
            OnUDVsChanged(null, null);
        }

        /// <summary>
        /// Guards pendingMessages. Dequeue also holds it while creating the window and setting the
        /// properties.
        /// </summary>
        object lockObject = new object();

        Action<bool> _panelCreationCallback = null;
        Queue<DialogData> pendingMessages = new Queue<DialogData>();
        private ParameterDocValue<string> InputDialogPopup = null;
        private ParameterDocValue<string> UDV = null;

        private ParameterDocEventBool debriefEvent = null;

        /// <summary>
        /// Computed once, when the type is initialised, and shared by all instances.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Evaluated per instance at construction. It decides the visibility filter, window
        /// ownership and whether PM_Size is used for the size limits.
        /// </summary>
        public bool isPM = SessionManager.get().isPatientMonitor();
        IDialog dialog = null;
        public Point PM_Pos = new Point();
        public Size PM_Size = new Size();
        /// <summary>
        /// 90% of the main window width, or of PM_Size on the patient monitor, never below 1024;
        /// any exception returns 1024. For example, 1600 gives 1440, and 1000 gives 900, which is
        /// raised to 1024.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                try
                {
                    double m = (isPM ? PM_Size.Width : Application.Current.MainWindow.ActualWidth) * 0.90;
                    if (m < 1024)
                        m = 1024;
                    return m;
                }
                catch
                {
                    return 1024;
                }
            }
        }
        /// <summary>
        /// Same rule for height with a floor of 640: 1000 gives 900, and 600 gives 540, which is
        /// raised to 640.
        /// </summary>
        public double MaxHeight
        {
            get
            {
                try
                {
                    double m = (isPM ? PM_Size.Height : Application.Current.MainWindow.ActualHeight) * 0.90;
                    if (m < 640)
                        m = 640;
                    return m;
                }
                catch
                {
                    return 640;
                }
            }
        }

        private bool dialogResized = false;
        public bool DialogResized
        {
            get
            {
                return dialogResized;
            }
            set
            {
                dialogResized = value;
                this.NotifyPropertyChanged(() => DialogResized);
            }
        }

        private string Id = "";
        private string title = "";
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title == value)
                    return;
                title = value;
                // An empty title is stored as null. The equality check compares against the stored
                // value, so setting "" while the title is null still notifies.
                if (title == "")
                    title = null;
                this.NotifyPropertyChanged(() => Title);
            }
        }
        private string content = null;
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                if (content == value)
                    return;
                content = value;
                // ShowContent and ShowPrint depend on Content, so they are refreshed with it.
                this.NotifyPropertyChanged(() => Content);
                this.NotifyPropertyChanged(() => ShowContent);
                this.NotifyPropertyChanged(() => ShowPrint);
            }
        }
        public bool ShowContent
        {
            get
            {
                // Plain content is shown only when it is non-empty and HTML mode is off.
                return Content != null && Content.Length > 0 && ShowHtml == false;
            }
        }
        public bool ShowPrint
        {
            get
            {
                // Printing is offered for non-empty content, for HTML mode, or when browser media
                // is set.
                return (Content != null && Content.Length > 0) || ShowHtml || (BrowserMedia != null) ? true : false;
            }
        }
        private bool showHtml = false;
        public bool ShowHtml
        {
            get
            {
                return showHtml;
            }
            set
            {
                // There is no equality check here; every set re-notifies all three dependent
                // properties.
                showHtml = value;
                this.NotifyPropertyChanged(() => ShowContent);
                this.NotifyPropertyChanged(() => ShowHtml);
                this.NotifyPropertyChanged(() => ShowPrint);
            }
        }
        private bool showTextInput = false;
        public bool ShowTextInput
        {
            get
            {
                return showTextInput;
            }
            set
            {
                showTextInput = value;
                this.NotifyPropertyChanged(() => ShowTextInput);
            }
        }
        private string textInput = null;
        public string TextInput
        {
            get
            {
                return textInput;
            }
            set
            {
                if (textInput == value)
                    return;
                textInput = value;
                this.NotifyPropertyChanged(() => TextInput);
            }
        }
        /// <summary>
        /// Set from each dequeued entry and cleared only after ExecuteConfirm publishes Resume.
        /// </summary>
        private bool PauseWhileShown = false;
        private string imageMedia = null;
        public string ImageMedia
        {
            get
            {
                return imageMedia;
            }
            set
            {
                if (value == imageMedia)
                    return;
                imageMedia = value;
                this.NotifyPropertyChanged(() => ImageMedia);
            }
        }
        private bool imageMediaFailed = false;
        public bool ImageMediaFailed
        {
            get
            {
                return imageMediaFailed;
            }
            set
            {
                imageMediaFailed = value;
                // Reporting an image failure also clears ImageMedia; setting false leaves it
                // unchanged.
                if (imageMediaFailed)
                    ImageMedia = null;
                this.NotifyPropertyChanged(() => ImageMediaFailed);
            }
        }
        private string browserMedia = null;
        public string BrowserMedia
        {
            get
            {
                return browserMedia;
            }
            set
            {
                if (value == browserMedia)
                    return;
                browserMedia = value;
                this.NotifyPropertyChanged(() => BrowserMedia);
                this.NotifyPropertyChanged(() => ShowPrint);
            }
        }
        private string videoSoundMedia = null;
        public string VideoSoundMedia
        {
            get
            {
                return videoSoundMedia;
            }
            set
            {
                if (value == videoSoundMedia)
                    return;
                videoSoundMedia = value;
                try
                {
                    // If notifying the binding throws, the failure flag is set, and that in turn
                    // clears VideoSoundMedia.
                    this.NotifyPropertyChanged(() => VideoSoundMedia);
                }
                catch (Exception)
                {
                    VideoSoundMediaFailed = true;
                }
            }
        }
        private bool videoSoundMediaFailed = false;
        public bool VideoSoundMediaFailed
        {
            get
            {
                return videoSoundMediaFailed;
            }
            set
            {
                videoSoundMediaFailed = value;
                // Setting true re-enters the VideoSoundMedia setter with null.
                if (videoSoundMediaFailed)
                    VideoSoundMedia = null;
                this.NotifyPropertyChanged(() => VideoSoundMediaFailed);
            }
        }

        int mediaHeight = 100;
        public int MediaHeight
        {
            get
            {
                return mediaHeight;
            }
            set
            {
                mediaHeight = value;
                this.NotifyPropertyChanged(() => MediaHeight);
            }
        }
        int mediaWidth = 100;
        public int MediaWidth
        {
            get
            {
                return mediaWidth;
            }
            set
            {
                mediaWidth = value;
                this.NotifyPropertyChanged(() => MediaWidth);
            }
        }
        /// <summary>
        /// Used until a dialog supplies a valid colour index; media width and height likewise start
        /// at 100.
        /// </summary>
        int _colorIndex = 9;
        public int ColorIndex
        {
            get
            {
                return _colorIndex;
            }
            set
            {
                _colorIndex = value;
                this.NotifyPropertyChanged(() => ColorIndex);
            }
        }
        /// <summary>
        /// Set for each entry from !allowMultiple and read by OnUDVsChanged.
        /// </summary>
        bool CloseAllWhenFirstRegistered = true;
        private List<string> buttonList = new List<string>();
        public List<string> ButtonList
        {
            get
            {
                return buttonList;
            }
            set
            {
                // Reference comparison only. Dequeue assigns each entry's own list, so every
                // dialog raises the notification.
                if (buttonList == value)
                    return;
                buttonList = value;
                this.NotifyPropertyChanged(() => ButtonList);
            }
        }
        private string pending = null;
        public string Pending
        {
            get
            {
                return pending;
            }
            set
            {
                if (pending == value)
                    return;
                pending = value;
                this.NotifyPropertyChanged(() => Pending);
            }
        }

        public ICommand OnButtonClickCommand
        {
            get
            {
                // A new RelayCommand is returned on every read, with null passed as its second
                // argument.
                return new RelayCommand(param => ExecuteConfirm(param), null);
            }
        }

        public void ExecuteConfirm(object param)
        {
            Button button = param as Button;
            // The button text comes from a Button's Content or from a string parameter; any other
            // parameter gives null as the answer.
            var buttonPressed = button != null ? button.Content as string : param as string;

            string localUDV1 = "Input_" + Id;
            // The subscription is dropped first, and any typed text is written before the button
            // value. The request parameter is then emptied and Id cleared before the window
            // closes.
            NetClientLib.NetClientManager.sGet().SetUserDefinedVariableSubscription(localUDV1, false);
            if (ShowTextInput)
            {
                string localUDV2 = "InputText_" + Id;
                NetClientLib.NetClientManager.sGet().SetUserDefinedVariableValue(localUDV2, TextInput);
            }
            NetClientLib.NetClientManager.sGet().SetUserDefinedVariableValue(localUDV1, buttonPressed);
            if (InputDialogPopup != null)
                InputDialogPopup.paramValue = "";
            Id = "";
            if (RequestClose != null)
                RequestClose();

            // The scenario resumes only if this dialog paused it, before the next dialog sets its own flag.
            if (PauseWhileShown)
            {
                Messenger.Publish<PauseResumeEnum>(PauseResumeEnum.Resume);
                PauseWhileShown = false;
            }
            // The next queued dialog opens right after this one closes; IsClosing is set last.
            if (pendingMessages.Count() > 0)
            {
                Dequeue();
                UpdatePendingInfo();
            }
            IsClosing = true;
        }


        /// <summary>
        /// Installed by Dequeue; it stays null until the first dialog is shown and is nulled again
        /// when it closes a window.
        /// </summary>
        public Func<bool> RequestClose = null;

        bool _isClosing = false;
        public bool IsClosing
        {
            get { return _isClosing; }
            set
            {
                _isClosing = value;
                this.NotifyPropertyChanged(() => IsClosing);
            }
        }
    }
}
