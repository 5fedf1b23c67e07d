/*
 * Scenario file window contract: a settable selected item, a browsed flag, a forced converter
 * path, an auto-selection toggle, show, close and a WindowClosed event.
 */
using ElteNoPublic.iOSMessages;
using FensaRel.Utils.MessageBoxes;
using ObsaVex;
using ObsaVex.Nlog.Contracts;

using System;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.LoginManagers
{
	public interface ISelectScenarioFileWindow
	{
		event Action WindowClosed;

		ScenarioFileItem SelectedItem { get; set; }
		bool BrowsedForFile { get; }
		string ForcedConverterPath { get; }

		void Close();
		void Show();
		void SetAutoSelection(bool autoSelect);
	}
}
