/*
 * Backs the preset and pattern editor dialog and closes it through RequestClose with a Result of
 * "Cancel", "Save" or "SaveAs". Init builds a CtgPattern_VM either from a new pattern with one
 * phase or from XML, and then fills the preview monitor. Whenever the pattern raises
 * PatternChanged, UpdatePreviewData rebuilds the preview and re-evaluates both save commands. Save
 * needs a non-empty Id and a valid pattern. Save As asks for a name in a modal query dialog and
 * stores it in Pattern.Id before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;

using ElteNoPublic.Tools;
using Zalrevel.ScenarioFileLib;
using FensaRel;
using FensaRel.Framework;
using SapsCommonResources;
using CtgStreaming;

namespace FensaRel.Ctg
{
	class CtgEditPreset_VM : CtgBase_VM
	{
		bool IsSimDesigner { get; set; }

		public event Action RequestClose;

		/// <summary>
		/// Result is set before the event fires, so a handler that closes the window can already
		/// read the outcome.
		/// </summary>
		private void NotifyRequestClose(string result)
		{
			Result = result;
			if (RequestClose != null)	RequestClose();
		}

		/// <summary>
		/// The client rectangle is assigned before Init because Init passes it to
		/// Pattern.SetDialogSize in designer mode.
		/// </summary>
		public CtgEditPreset_VM(double parentLeft, double parentTop, double parentWidth, double parentHeight, bool isSimDesigner = false)
		{
			// Base size and position on args
			ClientLeft		= parentLeft;
			ClientTop		= parentTop;
			ClientWidth		= parentWidth;
			ClientHeight	= parentHeight;
			Init(isSimDesigner);
		}

		/// <summary>
		/// Without position arguments, the field defaults 10, 10, 1024 and 768 reach SetDialogSize.
		/// </summary>
		public CtgEditPreset_VM(bool isSimDesigner = false)
		{
			Init(isSimDesigner);
		}

		private void Init(bool isSimDesigner = false)
		{
			IsSimDesigner = isSimDesigner;

			// Setup new here
			CtgPatternType p	= new CtgPatternType();
			// A new pattern starts with a single empty phase.
			p.PhaseCol.Add(new CtgPhase());
			Pattern			= new CtgPattern_VM(p, CtgPresetSource.Local, IsSimDesigner);

			if (IsSimDesigner)
			{
				Pattern.SetDialogSize(ClientLeft, ClientTop, ClientWidth, ClientHeight);
			}
			Title = GUITranslations.DialogTitle_EFMEditor;
			UpdatePreviewData();
		}

		public CtgEditPreset_VM(string xml, bool clone, double parentLeft, double parentTop, double parentWidth, double parentHeight, bool isSimDesigner = false)
		{
			// Base size and position on args
			ClientLeft		= parentLeft;
			ClientTop		= parentTop;
			ClientWidth		= parentWidth;
			ClientHeight	= parentHeight;
			Init(xml, clone, isSimDesigner);
		}

		public CtgEditPreset_VM(string xml, bool clone, bool isSimDesigner = false)
		{
			Init(xml, clone, isSimDesigner);
		}

		private void Init(string xml, bool clone, bool isSimDesigner = false)
		{
			IsSimDesigner = isSimDesigner;
			CtgPatternType p	= new CtgPatternType();
			p.FromXml(xml);
			Pattern			= new CtgPattern_VM(p, CtgPresetSource.Local, IsSimDesigner);
			if (IsSimDesigner)
			{
				Pattern.SetDialogSize(ClientLeft, ClientTop, ClientWidth, ClientHeight);
			}
			// Clearing the Id of a clone makes CanSave false. Only Save As stays possible until a
			// name is entered.
			if (clone)
			{
				Pattern.Id	= "";
			}
			Title = Translator.gettextTranslate("DialogTitle_EFMEditor");
			UpdatePreviewData();
		}

		private double clientWidth		= 1024;
		public double ClientWidth
		{
			get { return clientWidth; }
			private set
			{
				// The setter is private, so only the constructors change the rectangle. An equal
				// value raises no notice.
				if (clientWidth == value) return;
				clientWidth = value;
				NotifyPropertyChanged(() => ClientWidth);
			}
		}

		private double clientHeight		= 768;
		public double ClientHeight
		{
			get { return clientHeight; }
			private set
			{
				if (clientHeight == value) return;
				clientHeight = value;
				NotifyPropertyChanged(() => ClientHeight);
			}
		}

		private double clientLeft		= 10;
		public double ClientLeft
		{
			get { return clientLeft; }
			private set
			{
				if (clientLeft == value) return;
				clientLeft = value;
				NotifyPropertyChanged(() => ClientLeft);
			}
		}

		private double clientTop		= 10;
		public double ClientTop
		{
			get { return clientTop; }
			private set
			{
				if (clientTop == value) return;
				clientTop = value;
				NotifyPropertyChanged(() => ClientTop);
			}
		}

		private CtgPattern_VM _pattern;
		public CtgPattern_VM Pattern
		{
			get
			{
				return _pattern;
			}
			set
			{
				if (_pattern == value)
				{
					return;
				}
				_pattern = value;
				// Every pattern assigned here triggers a preview refresh on each of its changes.
				_pattern.PatternChanged += UpdatePreviewData;
				NotifyPropertyChanged("Pattern");
			}
		}

		/// <summary>
		/// Defaults to "Cancel", so a dialog closed without a command reads as cancelled.
		/// </summary>
		private string _result = "Cancel";
		public string Result
		{
			get
			{
				return _result;
			}
			private set
			{
				_result = value;
			}
		}

		private CtgPreviewMonitor_VM _preview = new CtgPreviewMonitor_VM();

		public CtgPreviewMonitor_VM Preview
		{
			get
			{
				return _preview;
			}
		}

		private void CancelExecute()
		{
			NotifyRequestClose("Cancel");
		}

		public ICommand CancelCommand
		{
			get
			{
				// A new command without a CanExecute is built on each read, so cancel is always
				// enabled.
				return new RelayCommand(o => CancelExecute());
			}
		}

		private void UpdatePreviewData()
		{
			// The display's data must be a CtgPreviewData; otherwise the as-cast gives null and
			// the next call throws.
			CtgPreviewData pr = Preview.CtgDisplay.CtgData as CtgPreviewData;
			// Fixed baselines of 15 and 140 are written before the pattern is applied.
			pr.SetValue("UaBaseline", "15");
			pr.SetValue("FhrBaseline", "140");

			List<string> pats = new List<string>();
			// Only the current pattern's preview XML is sent, as a one-item list.
			pats.Add(Pattern.PreviewObj.ToXml());

			int previewLength = Pattern.PreviewLength;

			Preview.ApplyPreviewPatterns(pats, null, previewLength);
			// Init calls this before any command property has been read, so the save commands may
			// not exist yet; hence the null checks.
			_saveCmd?.RaiseCanExecuteChanged();
			_saveAsCmd?.RaiseCanExecuteChanged();
		}

		RelayCommand _saveCmd;
		/// <summary>	Command: handles saving current preset. </summary>
		///
		/// <value>	A command to save the current preset. </value>
		public ICommand SaveCommand
		{
			get
			{
				if (_saveCmd == null)
				{
					// The command is created lazily and cached, so RaiseCanExecuteChanged in
					// UpdatePreviewData reaches the same instance the view is bound to.
					_saveCmd = new RelayCommand(o => SaveExecute(), o => CanSave());
				}
				return _saveCmd;
			}
		}

		private bool CanSave()
		{
			// An empty Id, as on a new or cloned pattern, disables Save.
			if (Pattern.Id != "" && Pattern.IsValid)
			{
				return true;
			}
			return false;
		}

		private void SaveExecute()
		{
			NotifyRequestClose("Save");
		}

		RelayCommand _saveAsCmd;
		/// <summary>	Command: handles saving current preset as a new entry. </summary>
		///
		/// <value>	A command to save the current preset as a new entry. </value>
		public ICommand SaveAsCommand
		{
			get
			{
				if (_saveAsCmd == null)
				{
					_saveAsCmd = new RelayCommand(o => SaveAsExecute(), o => CanSaveAs());
				}
				return _saveAsCmd;
			}
		}

		/// <summary>
		/// Only validity is checked, so a pattern without an Id can still be saved as a new entry.
		/// </summary>
		private bool CanSaveAs()
		{
			if (Pattern.IsValid)
			{
				return true;
			}
			return false;
		}

		private void SaveAsExecute()
		{
			SimpleQuery_VM vm = new SimpleQuery_VM();
			// Presets and other pattern types get different title, question and field labels.
			if (Pattern.SelectedPatternType == PatternType.Preset)
			{
				vm.Title	= Translator.gettextTranslate("DialogTitle_SavePresetAs");
				vm.Question	= Translator.gettextTranslate("EFMEdit_SavePresetAs");
				vm.Data.Add(new SimpleQueryData_VM(Translator.gettextTranslate("EFMEdit_Name"), ""));
			}
			else
			{
				vm.Title	= Translator.gettextTranslate("DialogTitle_SavePatternAs");
				vm.Question	= Translator.gettextTranslate("EFMEdit_SavePatternAs");
				vm.Data.Add(new SimpleQueryData_VM(Translator.gettextTranslate("EFMEdit_PatternName"), ""));
			}
			vm.Buttons.Add(Translator.gettextTranslate("EFMEdit_Save"));
			vm.Buttons.Add(Translator.gettextTranslate("EFMEdit_Cancel"));
			
			IDialog dlg = null;
			// In designer mode the query dialog is placed on this editor's client rectangle.
			if (IsSimDesigner)
			{
				dlg = WindowManager.CreateCustomDialog(vm, vm.Title, ClientLeft, ClientTop, ClientWidth, ClientHeight, System.Windows.WindowStyle.ToolWindow, System.Windows.WindowState.Normal, System.Windows.WindowStartupLocation.Manual, System.Windows.ResizeMode.CanResize);
			}
			else
			{
				dlg = WindowManager.CreateOldStyleDialog(vm, true, false);
			}
			// The close handler is attached before ShowDialog, because that call blocks until the
			// dialog closes.
			vm.RequestClose += () => { dlg.Close(); };
			dlg.ShowDialog();
	
			// The result is compared with the same translated text that was added as the first
			// button. Any other outcome leaves the editor open.
			if (vm.Result == Translator.gettextTranslate("EFMEdit_Save"))
			{
				// Data[0] is the single name field added above, and its text becomes the new Id.
				Pattern.Id = vm.Data[0].Value;
				NotifyRequestClose("SaveAs");
			}
		}

	}  // class
}  // namespace
