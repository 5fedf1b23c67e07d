/*
 * Mirrors server parameters to drive a flow-meter tag selection dialog. The GUI mode parameter
 * decides visibility, pending XML is parsed into ViewItems for display, and SelectCommand writes
 * the chosen entry's drug id back and hides the dialog. Visibility changes raise ShowDialog or
 * HideDialog, which RFID_VM subscribes to before it calls SetupParameters. SetupParameters must
 * run before any selection, because it creates the parameters that ExecuteSelect reads and writes.
 * EnumValue_VM is a separate bindable holder of a selection flag, two ids and an alias.
 */
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using Zalrevel.ScenarioFileLib;
using ObsaVex;
using FensaRel.ButtonPopup.Alphanumeric_PopupButton;
using NetClientLib;
using NetParamLibCS;
using NetRpcLib;
using System;
using System.Windows;
using System.Windows.Input;
using NetDataLib;
using LiquidTechnologies.Runtime;
using System.Windows.Controls;

namespace FensaRel.EventViews
{
  public class RFID_SelectFlowMeterEvent_VM : Base_VM
  {
    /// <summary>
    /// Computed once, when the type is first used, and shared by every instance.
    /// </summary>
    private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

    public RFID_SelectFlowMeterEvent_VM()
    {
    }

    /// <summary>
    /// Each call replaces ViewItems with a fresh SubCategory_VM, so bindings see the new list
    /// through the property notification.
    /// </summary>
    public void Parse(string xml)
    {
      ViewItemsType viewItems = new ViewItemsType();
      viewItems.FromXml(xml);
      ViewItems = new SubCategory_VM(viewItems, 0);
    }


    #region Setup and Handling of Parameters

    NetParamLibCS.ParameterDocValue<int> rfidGuiModeDoc;
    NetParamLibCS.ParameterDocValue<int> pendingRfidDrugId;
    NetParamLibCS.ParameterDocValue<string> pendingRfidsDoc;
    NetParamLibCS.ParameterDocValue<string> pendingRfids;

    public override void SetupParameters()
    {
      base.SetupParameters();

      NetClientLib.ParameterMaker pm = NetClientLib.ParameterMaker.sGet();

      this.rfidGuiModeDoc = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_RFIDGUIMode", NetParamLibCS.ParameterType.kIntType);
      rfidGuiModeDoc.AddValueListener(rfidGuiModeChanged);
      // Calling the handler directly applies the value already present instead of waiting for the
      // next change; the same is done for the pending XML below.
      rfidGuiModeChanged(this, null);

      pendingRfidsDoc = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "pendingFlowRfidsAsEventsXML", NetParamLibCS.ParameterType.kIntType);
      pendingRfidsDoc.AddValueListener(pendingRfidsChanged);
      pendingRfidsChanged(this, null);

      this.pendingRfidDrugId = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_PendingRFIDDrugId", NetParamLibCS.ParameterType.kIntType);
      this.pendingRfids = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "SAPS_pendingRfids", NetParamLibCS.ParameterType.kIntType);
    }

    void rfidGuiModeChanged(object sender, EventArgs args)
    {
      // Values of 128 or more have 128 removed before the check, so 133 and 5 both show the dialog
      // while 134 hides it.
      int guiMode = this.rfidGuiModeDoc.paramValue >= 128 ? this.rfidGuiModeDoc.paramValue - 128 : this.rfidGuiModeDoc.paramValue;
      this.Visible = (guiMode == 5);
    }

    void pendingRfidsChanged(object sender, EventArgs args)
    {
      // An empty value skips parsing, so ViewItems keeps the last parsed list.
      if (this.pendingRfidsDoc.paramValue != "")
      {
        this.Parse(this.pendingRfidsDoc.paramValue);
        Console.WriteLine(this.pendingRfidsDoc.paramValue);
      }
    }

    #endregion

    #region Methods

    private void ExecuteSelect(object obj)
    {
      try
      {
        int? index = obj as int?;
        // Entries are five characters wide and the id is the four characters after each entry's
        // first: index 2 reads four characters from offset 11. A null index, a string that is too
        // short or non-digits throw, and the catch below leaves the dialog open and the drug id
        // unchanged.
        int drugId = int.Parse(pendingRfids.paramValue.Substring(index.Value * 5 + 1, 4));
        pendingRfidDrugId.paramValue = drugId;
        this.Visible = false;
      }
      catch (System.Exception e)
      {
        Console.WriteLine(e.Message);
      }
    }
    #endregion

    #region Properties
    SubCategory_VM _viewItems;
    public SubCategory_VM ViewItems
    {
      get { return _viewItems; }
      set
      {
        if (_viewItems != value)
        {
          _viewItems = value;
          NotifyPropertyChanged("ViewItems");
        }
      }
    }

    bool _visible;
    public bool Visible
    {
      get { return _visible; }
      set
      {
        // Events fire only on a real change, so setting the same value again does not reopen or
        // re-close the dialog.
        if (_visible != value)
        {
          _visible = value;
          if (_visible)
          {
            ShowDialog();
          }
          else
          {
            HideDialog();
          }
          this.NotifyPropertyChanged(() => Visible);
        }

      }
    }

    ICommand _selectCommand;
    public ICommand SelectCommand
    {
      get
      {
        if (_selectCommand == null)
        {
          // Created once on first access; the command parameter is passed through as the entry
          // index.
          _selectCommand = new RelayCommand((o) => ExecuteSelect(o));
        }
        return _selectCommand;
      }
    }
    #endregion

    #region Dialog Logic
    public event Action HideDialog;
    public event Action ShowDialog;
    #endregion
  }

    public class EnumValue_VM : Base_VM
    {
        bool isSelected = false;
        string _eventId;
        string id;
        string _alias;

        /// <summary>
        /// Assigning through the properties raises change notifications during construction.
        /// </summary>
        public EnumValue_VM(string eventId, string alias, bool isPreSelected, string id)
        {
            this.IsSelected = isPreSelected;
            this.Id = id;
            this.EventId = eventId;
            this.Alias = alias;

        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// EventId and Alias notify on every set, while IsSelected and Id notify only when the
        /// value differs.
        /// </summary>
        public string EventId
        {
            get
            {
                return _eventId;
            }
            set
            {
                _eventId = value;
                this.NotifyPropertyChanged("EventId");
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                _alias = value;
                this.NotifyPropertyChanged("Alias");
            }
        }
    }
}
