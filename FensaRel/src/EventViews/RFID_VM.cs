/*
 * Parent view model for the RFID dialogs. It creates the acknowledge and flow-meter tag child view
 * models, routes both children's show and hide requests to one shared dialog, and passes
 * SetupParameters down to them. Subscribing in the constructor, before SetupParameters runs, lets
 * the children's first parameter reads open the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Tools;
using Zalrevel.ScenarioFileLib;
using System.Windows.Threading;
using ObsaVex;
using FensaRel.HardwareStatus;
using NetDataLib;
using LiquidTechnologies.Runtime;

namespace FensaRel.EventViews
{
	public class RFID_VM : Base_VM
	{
    /// <summary>
    /// When true, show requests close any open dialog instead of showing one.
    /// </summary>
    public bool AutoMode = false;
    #region Constructor
    public RFID_VM()
		{
			this.AckNack = new RFID_AckNack_VM();
			this.AckNack.ShowDialog += ShowDialog;
			this.AckNack.HideDialog += HideDialog;

      this.SelectFlowmeterTag = new RFID_SelectFlowMeterEvent_VM();
      this.SelectFlowmeterTag.ShowDialog += ShowDialog;
      this.SelectFlowmeterTag.HideDialog += HideDialog;
    }

    /// <summary>
    /// The chained this() runs first, so AckNack exists before its callback is set.
    /// </summary>
    public RFID_VM(Action aSelectTabCallback) : this()
    {
      this.AckNack.SelectTabCallback = aSelectTabCallback;
    }
    #endregion

    public override void SetupParameters()
		{
			base.SetupParameters();
			this.AckNack.SetupParameters();
			this.SelectFlowmeterTag.SetupParameters();
		}

		#region Properites
		RFID_AckNack_VM _ackNack;
		public RFID_AckNack_VM AckNack
		{
			get { return _ackNack; }
			set
			{
				if (_ackNack != value)
				{
					_ackNack = value;
					NotifyPropertyChanged("AckNack");
				}
			}
		}

    RFID_SelectFlowMeterEvent_VM _selectFlowmeterTag;
    public RFID_SelectFlowMeterEvent_VM SelectFlowmeterTag
    {
      get { return _selectFlowmeterTag; }
      set
      {
        if (_selectFlowmeterTag != value)
        {
          _selectFlowmeterTag = value;
          NotifyPropertyChanged("SelectFlowmeterTag");
        }
      }
    }
    #endregion

    // the IDialog instance
		protected IDialog dialog;

    protected void HideDialog()
		{
			if (dialog == null)
			{
				return;
			}

			dialog.Close();
			// Forgetting the closed dialog makes the next show create a new one.
			dialog = null;
		}

		protected void ShowDialog()
		{
      try
      {
        if (AutoMode)
        {
          HideDialog();
          return;
        }
        if (dialog == null)
			  {
				  // Created lazily with this view model as its argument and reused until hidden;
				  // any failure is reported to the client warning manager.
				  dialog = WindowManager.CreateDialog(this);
			  }
			  dialog.Show();
      }
      catch (System.Exception e)
      {
        ClientWarningManager.get().reportException(e);
      }
		}
	}
}
