/*
 * Presents an enumerated event as a list of selectable values and builds the reported event from
 * the selected entries. The constructor reads the scenario node's flags, creates one EnumValue_VM
 * per enum value and listens to each one's changes. It also preselects a value when needed. When
 * the explanation carries '§'-separated media data, the constructor splits it into text, a media
 * file and an optional size. Selection changes flow through PropertyHasChanged, which refreshes
 * Value and the apply command; CanExecuteEvent and GetEvent then read the same selection.
 */
using ObsaVex;
using NetClientLib;
using NetCommonLib;
using Zalrevel.ScenarioFileLib;
using SimulationSetupAssistant.Behaviours;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SapsCommonResources;
using FensaRel.Controls;

namespace FensaRel.EventViews
{
    public class ValueEvent_Enum_VM : ValueEvent_VM
    {
        private ObservableCollection<EnumValue_VM> _enumValues = new ObservableCollection<EnumValue_VM>();

        public ValueEvent_Enum_VM( EnumEventType node)
            :base(node)
        {
            // Multiple selection is allowed only when the flag is both valid and true; otherwise
            // the event is single-choice.
            if (node.IsValidAllowMultiple && node.AllowMultiple)
            {
                Type = EventTypes.EnumEventMultiple;
            }
            else
            {
                Type = EventTypes.EnumEventSingle;
            }
            if (node.IsValidAllowReportWithoutValue && node.AllowReportWithoutValue)
            {
                AllowReportWithoutValue = true;
            }
            else
            {
                AllowReportWithoutValue = false;
            }
            Explanation = node.Explanation != null ? node.Explanation.PrimitiveValue : null;
            Values.Clear();
            bool anySelected = false;
            foreach (EnumValueType valueNode in node.EnumValueCol)
            {
                string name = valueNode.PrimitiveValue;
                bool selected = valueNode.IsValidPreselectInView && valueNode.PreselectInView;
                anySelected = selected || anySelected;
                EnumValue_VM valueModel = new EnumValue_VM(node.Id, node.IsValidAlias ? node.Alias : null, selected, name);
                valueModel.PropertyChanged += PropertyHasChanged;
                Values.Add(valueModel);
            }
            // AutoSet holds when exactly one value exists and a value is required, or when the
            // node asks to be shown simple. If nothing was preselected, the first value is then
            // selected; a one-value list, for example, starts selected.
            AutoSet = (Values.Count == 1 && !AllowReportWithoutValue) || (node.IsValidShowAsSimple && node.ShowAsSimple);
            if(AutoSet && !anySelected)
            {
                Values[0].IsSelected = true;
            }
            // This runs only when the node has no media file name of its own. The explanation is
            // split on '§' into text, a relative media path, an optional width and an optional
            // height. For example, 'Text§a.png§§120' keeps 'Text', uses a.png, leaves the width
            // unset and sets the height to 120.
            if(Explanation!= null && Explanation.Contains('§') && !node.IsValidMediaFileName)
            {
                string[] parts = Explanation.Split('§');
                Explanation = parts[0];
                string currentSessionFolder = FolderManager.Get().GetCurrentSessionFolder();
                string mediaPath = Path.Combine(currentSessionFolder, parts[1]);
                // The media path is used only when it resolves inside the current session folder;
                // a path that climbs out, for example with '..', is skipped. An accepted file is
                // fetched with downloadFileAndWait from the matching path under SessionFolder.
                if (IsInsideFolder(currentSessionFolder, mediaPath))
                {
                    imageMedia = mediaPath;
                    string sessIM = Path.Combine(FolderManager.Get().SessionFolder, parts[1]);
                    NetClientManager.sGet().downloadFileAndWait(sessIM, imageMedia);
                }
                
                if (parts.Length >= 3 && parts[2] != "")
                {
                    // A non-empty size segment must be an integer; otherwise int.Parse throws and
                    // the constructor fails.
                    mediaWidth = int.Parse(parts[2]);
                }
                if (parts.Length >= 4 && parts[3] != "")
                {
                    mediaHeight = int.Parse(parts[3]);
                }
                // An explanation that held only media data becomes null rather than an empty
                // string.
                if (Explanation.Length == 0)
                {
                    Explanation = null;
                }
            }
        }
        /// <summary>
        /// Resolves both paths to full form and compares them as a case-insensitive prefix. The
        /// root gets a trailing separator first, so C:\s does not match C:\s2\f.png. An empty base
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Attached to every value's PropertyChanged. Only IsSelected changes re-check whether
        /// Apply can run and refresh the joined Value text.
        /// </summary>
        public void PropertyHasChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsSelected" && sender is EnumValue_VM)
            {
                (ApplyCommand as RelayCommand).RaiseCanExecuteChanged();
                NotifyPropertyChanged(() => Value);
            }
        }
        /// <summary>
        /// Enabled when reporting without a value is allowed; otherwise enabled as soon as one
        /// value is selected.
        /// </summary>
        protected override bool CanExecuteEvent()
        {
            bool canExecute = false;
            if(AllowReportWithoutValue)
            {
                canExecute = true;
            } else
            {
                foreach(EnumValue_VM valueModel in Values)
                {
                    if(valueModel.IsSelected)
                    {
                        canExecute = true;
                        break;
                    }
                }
            }

            return canExecute;
        }

        /// <summary>
        /// Returns the event Id together with the Ids of the selected values in list order. With
        /// ReportWithoutValue set, the array is empty.
        /// </summary>
        public override Tuple<string,string[]> GetEvent()
        {
            List<string> stringList = new List<string>();
            if (!ReportWithoutValue)
            {
                foreach (EnumValue_VM valueModel in this.Values)
                {
                    if (valueModel.IsSelected)
                    {
                        stringList.Add(valueModel.Id);
                    }
                }
            }
            return new Tuple<string, string[]>(Id, stringList.ToArray());
        }


        public ObservableCollection<EnumValue_VM> Values
        {
            get
            {
                return _enumValues;
            }
            set
            {
                if (_enumValues != value)
                {
                    _enumValues = value;
                    this.NotifyPropertyChanged<ObservableCollection<EnumValue_VM>>(() => Values);
                }
            }
        }

        /// <summary>
        /// The assigned item is not stored. Setting this only re-notifies Value and re-checks the
        /// apply command, because the selection is read from each value's IsSelected.
        /// </summary>
        public EnumValue_VM SelectedValue
        {
            set
            {
                this.NotifyPropertyChanged<string>(() => Value);
                (ApplyCommand as RelayCommand).RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Joins the selected value Ids with ', ' in list order. For example, selecting A and C
        /// gives "A, C", and selecting nothing gives an empty string.
        /// </summary>
        public string Value
        {
            get
            {
                string values = "";
                foreach (EnumValue_VM valueModel in Values)
                {
                    if (valueModel.IsSelected)
                    {
                        if (values != "")
                        {
                            values += ", ";
                        }
                        values += valueModel.Id;
                    }
                }
                return values;
            }
        }
        /// <summary>
        /// Only the two listed event Ids get an image, translated from the joined Value. The image
        /// is copied into PNG bytes and loaded with OnLoad caching so the stream can close on
        /// return. It is then frozen so it can be shared across threads.
        /// </summary>
        public override ImageSource Image
        {
            get
            {
                if (Id == "Zalrevel.Event.Insert advanced airway" || Id == "Zalrevel.Event.Oxygen device")
                {
                    System.Drawing.Image image = Translator.guiImageTranslate(Value);
                    if(image == null)
                    {
                        return null;
                    }
                    using (var memory = new MemoryStream())
                    {
                        image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        memory.Position = 0;
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = memory;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        return bitmapImage;
                    }
                } else
                {
                    return null;
                }

                
            }
        }
    }

}
