/*
 * View model for one event that can be reported to the server, optionally with a value entered in
 * a dialog. It is built from a scenario view node, taking its id, key, alias and an optional media
 * file; a relative media file is downloaded from the server's session folder into the local one
 * before it is shown. Editing opens a dialog bound to this instance: the Apply, ApplyWithoutValue
 * and Cancel commands set Result and close the dialog through RequestClose, and EditValueCommand
 * reads Result once the dialog returns. RegisterEvent then sends the id and values from GetEvent
 * as a checked or occurred event.
 */
namespace FensaRel.EventViews
{
    using System;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using System.IO;
    using Zalrevel.ScenarioFileLib;
    using ElteNoPublic.Tools;
    using ObsaVex;
    using Lleap.Ui.Base.Tools;
    using NetClientLib;
    using NetRpcLib;

    public class ValueEvent_VM : Event_VM
    {
        private bool _reportWithoutValue = false;
        private EventTypes _type;
        private bool _isValueValid = false;
        private RelayCommand applyCommand;
        /// <summary>
        /// Starts true, so the event can be changed until something turns this off.
        /// </summary>
        private bool isUserChangeable = true;

        /// <summary>
        /// Default constructor to be used in design mode
        /// </summary>
        public ValueEvent_VM()
        {
        }

        public ValueEvent_VM(IViewItemType node)
        {
            // Instructor properties are parsed before the other fields are filled from the node.
            ParseInstructorProperties(node.InstructorProperties);

            Id = node.Id;
            // A key of 0 means "no key", which RegisterEvent uses to skip the checked-event path.
            this.Key = node.IsValidKey ? node.Key : 0;
            this.Alias = node.IsValidAlias ? node.Alias : null;
            // Instances built here start as plain events, for which EditValueCommand returns at
            // once unless Type is changed later.
            this.Type = EventTypes.Event;
            // for media
            this.imageMedia = null;
            this.browserMedia = null;
            this.videoSoundMedia = null;
            if (node.IsValidMediaFileName && node.MediaFileName.Length > 0)
            {
                var name = node.MediaFileName;
                // A name with a scheme is used as it is, without a download.
                if (name.Contains("://")) //this is a full url path (http or file)
                    this.ShowMedia(name, node);
                else
                {
                    string currentSessionFolder = FolderManager.Get().GetCurrentSessionFolder();
                    string tempExternalFileName = Path.Combine(currentSessionFolder, node.MediaFileName);
                    // The download is attempted only when the combined local path stays inside the
                    // current session folder; the media is shown only if the download then
                    // succeeds.
                    if (IsInsideFolder(currentSessionFolder, tempExternalFileName)
                        && NetClientManager.sGet().downloadFileAndWait(Path.Combine(FolderManager.Get().SessionFolder, node.MediaFileName), tempExternalFileName))
                        this.ShowMedia(tempExternalFileName, node);
                }
            }
        }

        /// <summary>
        /// Tells whether path, once made absolute, lies under folder; the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // GetFullPath resolves ".." segments, so "sub\..\..\x" is judged by where it really
            // points; an empty folder means the current directory.
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling such as "session2\file" from matching the
            // folder "session".
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullFolder += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private void ShowMedia(string fullMediaName, IViewItemType node)
        {
            // Extensions are compared in lower case so ".JPG" and ".jpg" are treated alike.
            var lowerName = fullMediaName.ToLower();
            if (lowerName.EndsWith(".jpg") || lowerName.EndsWith(".jpeg") || lowerName.EndsWith(".png")
                || lowerName.EndsWith(".gif") || lowerName.EndsWith(".bmp"))
                this.imageMedia = fullMediaName;
            else if (lowerName.EndsWith(".mpg") || lowerName.EndsWith(".mpeg") || lowerName.EndsWith(".mp3")
                     || lowerName.EndsWith(".mp4") || lowerName.EndsWith(".wma") || lowerName.EndsWith(".wmv")
                     || lowerName.EndsWith(".avi") || lowerName.EndsWith(".wav") || lowerName.EndsWith(".264"))
                this.videoSoundMedia = fullMediaName;
            else
            {
                if (fullMediaName.Contains("://"))
                    this.browserMedia = fullMediaName;
                else
                    this.browserMedia = "file://" + fullMediaName;
            }
            // Height and width are copied only when the node marks them valid, so unset sizes keep
            // their previous values.
            if (node.IsValidMediaHeight)
                this.mediaHeight = (int)node.MediaHeight;
            if (node.IsValidMediaWidth)
                this.mediaWidth = (int)node.MediaWidth;
        }

        public bool IsUserChangeable
        {
            get => this.isUserChangeable;
            set
            {
                // Notification is raised only on a real change.
                if (isUserChangeable == value)
                    return;

                this.isUserChangeable = value;

                this.NotifyPropertyChanged(() => this.IsUserChangeable);
            }
        }

        #region ------------ execution ------------

        /// <summary>
        /// The base version sends only the event id with no values.
        /// </summary>
        public virtual Tuple<string, string[]> GetEvent()
        {
            return new Tuple<string, string[]>(this.Id, null);
        }

        public bool? Result { get; set; }

        /// <summary>
        /// The runtime type of this instance, which differs from ValueEvent_VM when a derived type
        /// is used.
        /// </summary>
        public Type Type2
        {
            get { return GetType(); }
        }

        public bool ReportWithoutValue
        {
            get => this._reportWithoutValue;
            // Set by the two apply paths: true when the user reports without a value.
            protected set
            {
                this._reportWithoutValue = value;
                this.NotifyPropertyChanged(() => this.ReportWithoutValue);
            }
        }

        #endregion ------------ execution ------------

        #region ------------ BindableProperties ------------

        public EventTypes Type
        {
            get => this._type;
            set
            {
                this._type = value;
                this.NotifyPropertyChanged(() => this.Type);
            }
        }

        public bool IsValidValue
        {
            get => this._isValueValid;
            set
            {
                if (this._isValueValid != value)
                {
                    this._isValueValid = value;
                    this.NotifyPropertyChanged(() => this.IsValidValue);
                }
            }
        }

        /// <summary>
        /// The base view model has no value.
        /// </summary>
        public virtual string Value => null;

        public virtual System.Windows.Media.ImageSource Image => null;

        #endregion ------------ BindableProperties -----------

        #region ------------ UserEvents -----------
        /// <summary>
        /// A new command is created on each read of this property.
        /// </summary>
        public ICommand EditValueCommand => new RelayCommand(o =>
        {
            try
            {
                // Plain events and auto-set events have nothing to edit, so no dialog opens.
                if (this.Type == EventTypes.Event) return;

                if (AutoSet) 
                    return;

                var dialog = WindowManager.CreateDialog(this);

                // Assigned before ShowDialog because that call blocks until the dialog closes, and
                // the apply and cancel commands close it through this delegate.
                this.RequestClose = () =>
                {
                    dialog.Close();
                    return true;
                };

                dialog.ShowDialog();

                // Cancelling deselects the event; a null Result, such as a dialog closed another
                // way, leaves the selection unchanged.
                if (this.Result == false)
                    this.IsSelected = false;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        });

        protected virtual void Cancel()
        {
            this.Result = false;
            this.RaiseRequestClose();
        }

        public ICommand CancelCommand => new RelayCommand(o => Cancel());

        protected virtual bool CanExecuteEvent() => true;

        private void Apply()
        {
            // Clears a previous without-value choice before reporting success.
            ReportWithoutValue = false;
            this.Result = true;
            this.RaiseRequestClose();
        }

        public ICommand ApplyCommand
        {
            get
            {
                // Created once and reused, with its enabled state taken from CanExecuteEvent.
                if (applyCommand == null)
                {
                    applyCommand = new RelayCommand(o => this.Apply(), o => CanExecuteEvent());
                }

                return applyCommand;
            }
        }

        protected virtual bool CanExecuteEventWithoutValue() => this.AllowReportWithoutValue;

        private void ApplyWithoutValue()
        {
            ReportWithoutValue = true;
            this.Result = true;
            this.RaiseRequestClose();
        }

        public ICommand ApplyWithoutValueCommand => new RelayCommand(o => this.ApplyWithoutValue(), o => CanExecuteEventWithoutValue());

        public Func<bool> RequestClose { get; set; }

        protected void RaiseRequestClose()
        {
            // Does nothing when no dialog has set RequestClose; its return value is ignored.
            RequestClose?.Invoke();
        }

        #endregion ------------- UserEvents --------------

        #region ------------- registering ------------

        public override void RegisterEvent()
        {
            var element = this.GetEvent();
            var netEvent = new EventValue { eventId = element.Item1, values = element.Item2 };
            // Both a nonzero key and Checkable are needed to report the event as checked under
            // that key; otherwise it is sent as a plain occurrence.
            if (this.Key != 0 && Checkable)
                NetClientManager.sGet().eventChecked(this.Key, netEvent);
            else
                NetClientManager.sGet().eventOccurred(netEvent);
        }

        #endregion
    }
}
