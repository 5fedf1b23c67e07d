/////////////////////////////////////////////////////////
// ScenarioList_View
/////////////////////////////////////////////////////////


namespace FensaRel.LoginManagers
{
	using ObsaVex;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Timers;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using Timer = System.Timers.Timer;
	using Lleap.Ui.Base.Bases.UserControls;
	using Lleap.Ui.Base.Controls;
	using FensaRel.LoginManagers;
	using LLEAP.ScenarioCloud;

	/// <summary>
	/// Interaction logic for ScenarioList_View.xaml
	/// </summary>
	//-------------------------------------------------------//
	[SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules",
					 "SA1402:FileMayOnlyContainASingleClass",
					 Justification = "Reviewed. Suppression is OK here.")]
	public partial class ScenarioList_View :
		LleapBaseUserControl
	{
		#region Private data members
		/// <summary>
		/// Debounce timer for filter text: the constructor sets AutoReset to false, so it fires
		/// once, 500 ms after the last restart in SetFilter(string, bool), and a burst of
		/// keystrokes gives a single filter pass.
		/// </summary>
		private Timer filterTimer = new Timer(500);
		/// <summary>
		/// Last filter text received; SetFilter(string, bool) compares the new text against it to
		/// choose between filtering now and restarting the debounce.
		/// </summary>
		private string filter;
		/// <summary>
		/// Kept here so the private SetFilter and OnSelectedItem can write the current
		/// compatibility choice into the persisted data they build.
		/// </summary>
		private bool showOnlyCompatible;
		/// <summary>
		/// Set by InitializeList; every later preference read and write in this view uses it to
		/// pick the scenario-mode or non-scenario-mode preference set.
		/// </summary>
		private bool _isScenarioMode;
		/// <summary>
		/// Static, so once the missing-scenario message has been shown, no instance of this view
		/// shows it again for the rest of the process.
		/// </summary>
		private static bool _hasShownScenarioMissingMessage = false;
		#endregion //Private data members


		#region Public events
		//-------------------------------------------------------//
		public event SelectedItemEventHandler SelectedItemChangedEvent;
		public delegate void SelectedItemEventHandler(object sender, SelectedItemEventArgs e);

		//-------------------------------------------------------//
		public event SelectedItemEventHandler ItemDoubleClickedEvent;

		//-------------------------------------------------------//
		public event SetFilterEventHandler SetFilterDone;
		public delegate void SetFilterEventHandler(object sender, SetFilterEventArgs e);
		#endregion //Public events


		#region Constructors and initialization
		//-------------------------------------------------------//
		public ScenarioList_View()
		{
			InitializeComponent();
			// In the designer no view model is created, so the cast below yields null and none of
			// the event wiring happens.
			if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				this.DataContext = new ScenarioList_ViewModel();
				filterTimer.Elapsed += filterTimer_Elapsed;
				filterTimer.AutoReset = false;
			}

			ScenarioList_ViewModel viewModel = this.DataContext as ScenarioList_ViewModel;
			if (viewModel != null)
			{
				viewModel.SetFilterDone += this.ScenarioList_View_SetFilterDone;

				// The view model calls this to raise SelectedItemChangedEvent directly, with no
				// null check, so a subscriber must be attached before the view model uses it.
				viewModel.PerformScenarioSelection = (DirectoryEntry entry) => { 
					SelectedItemChangedEvent(this, new SelectedItemEventArgs(entry)); 
				};
			}
		}

		//-------------------------------------------------------//
		private void ScenarioList_View_SetFilterDone(object sender, ScenarioList_ViewModel.SetFilterEventArgs e)
		{
			// Forwards the view model's completion, re-wrapped in this file's own
			// SetFilterEventArgs, so outside code does not depend on the view model's nested type.
			if (SetFilterDone != null)
			{
				SetFilterDone(this, new SetFilterEventArgs(e.CompatibleManikinsInfoValid));
			}

			// Any exception in the missing-scenario check below is swallowed; subscribers to
			// SetFilterDone have already been notified.
			try
			{
				// Checks names only when forced scenarios were requested and the counts differ;
				// for example, 3 forced and 2 found leads to the name comparison, while 3 and 3
				// skips it.
				if (CustomScenarioFilter.ForcedScenarios.Count != 0 && CustomScenarioFilter.ForcedScenarios.Count != CustomScenarioFilter.FoundScenarios.Count)
				{
					List<string> notFound = new List<string>();

					foreach (string forcedScenario in CustomScenarioFilter.ForcedScenarios)
					{
						bool found = false;
						foreach (string foundScenario in CustomScenarioFilter.FoundScenarios)
						{
							// Case-insensitive, invariant-culture comparison, so "Intro" and
							// "INTRO" count as the same scenario.
							if (String.Compare(foundScenario, forcedScenario, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							notFound.Add(forcedScenario);
						}
					}

					if (!_hasShownScenarioMissingMessage && notFound.Count > 0)
					{
						// While a cloud sync is running the flag stays false, so a later filter
						// completion after the sync can still report what is missing.
						if (!ScenarioCloudManager.Get()._SyncInProgress)
						{
							// If there is a sync in progress we will have a combined list of the ones found.

							_hasShownScenarioMissingMessage = true;

							// The message needs to run on the ui/main thread so that positioning and window focus is right.
							//
							try
							{
								// Marshals onto the thread of the first open WinForms form and
								// uses that form as the message box owner; if no form is open, the
								// indexer throws and the exception is only written to the console.
								System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() =>
								{
									System.Windows.Forms.MessageBox.Show(
									System.Windows.Forms.Application.OpenForms[0],
									string.Format(FensaRel.Properties.Resources.EcoHub_MissingFiles_Format, string.Join(Environment.NewLine, notFound)),
									FensaRel.Properties.Resources.EcoHub_MissingFiles_Title,
									System.Windows.Forms.MessageBoxButtons.OK);
								}));
							}
							catch (Exception exe)
							{
								Console.WriteLine(exe.ToString());
							}
						}
					}
				}
			}
			catch
			{
			}
		}


		public void ClearSimStoreScenarioListOnChange()
        {
			(this.DataContext as ScenarioList_ViewModel).ClearSimStoreScenarioListOnChange();
		}

		//-------------------------------------------------------//
		public SelectScenarioPersistedData InitializeList(bool isScenarioMode, bool isForcedScenarios)
		{
			// Stored before anything else so later calls to SetFilter and OnSelectedItem use the
			// same preference set that this call loads.
			_isScenarioMode = isScenarioMode;

			// Requires the view model created by the constructor; in design mode the cast gives
			// null and this call would throw.
			SelectScenarioPersistedData selectScenarioData = (this.DataContext as ScenarioList_ViewModel).InitializeList(isScenarioMode, isForcedScenarios);
			
			// Initialize field in order to persist when filter values changed in view
			this.showOnlyCompatible = GetPersistedPreferences(isScenarioMode).ShowOnlyCompatible;
			(this.DataContext as ScenarioList_ViewModel).ShowOnlyCompatible_VM = this.showOnlyCompatible;

			return selectScenarioData;
		}

		//-------------------------------------------------------//
		public void UpdateSync(int progress)
		{
			(this.DataContext as ScenarioList_ViewModel).UpdateSync(progress);
		}

		//-------------------------------------------------------//
		public void UpdateList()
		{
			(this.DataContext as ScenarioList_ViewModel).UpdateList();

			// Re-applies the current filter text and compatibility flag to the refreshed list.
			SetFilter();
		}

		//-------------------------------------------------------//
		public void UpdateTick()
		{
			(this.DataContext as ScenarioList_ViewModel).UpdateTick();
		}

		//-------------------------------------------------------//
		public SelectScenarioPersistedData GetPersistedPreferences(bool isScenarioMode)
		{
			return (this.DataContext as ScenarioList_ViewModel).GetPersistedPreferences(isScenarioMode);
		}

		public void ShowRecentScenarios()
        {
			(this.DataContext as ScenarioList_ViewModel).IsRecentTab = true;
		}

		public void PersistPreferences(bool isScenarioMode, bool showOnlyCompatible, string defaultBrowseFolder, string fullPath = "", bool storePathAsSelected = false)
		{
			DirectoryEntry selectedScenario = this.GetSelectedItem();
			// Builds the selection key as relativePath combined with niceName, for example
			// "Cardiac" and "Arrest" giving "Cardiac\Arrest"; it is null when no non-folder item
			// is selected.
			string selectedFullPath = selectedScenario != null ? (selectedScenario.relativePath != null ? Path.Combine(selectedScenario.relativePath, selectedScenario.niceName) : selectedScenario.niceName) : null;

			SelectScenarioPersistedData data = (this.DataContext as ScenarioList_ViewModel).GetPersistedPreferences(isScenarioMode);

			data.SelectedScenario = selectedFullPath;
			data.ShowOnlyCompatible = showOnlyCompatible;

			data.DefaultBrowseFolder = defaultBrowseFolder;

			// Persist new files:
			if(!string.IsNullOrEmpty(fullPath))
			{
				// Make sure we don't keep adding a file we are already browsing:
				foreach(RecentFile recentFile in data.RecentFiles)
				{
					// Path equality is case-sensitive; the break is required because removing from
					// the list inside foreach would make the next iteration throw.
					if(recentFile.Path != null && recentFile.Path.Equals(fullPath))
					{
						data.RecentFiles.Remove(recentFile);
						break;
					}
				}

				// Add new data:
				RecentFile newRecentFile = new RecentFile();
				newRecentFile.DateTime = DateTime.Now;
				newRecentFile.Name = Path.GetFileNameWithoutExtension(fullPath);
				newRecentFile.Path = fullPath;
				// Newest entry goes first, so a re-browsed file moves to the top instead of
				// appearing twice.
				data.RecentFiles.Insert(0, newRecentFile);

				// Removes only the last entry: with five entries, inserting a sixth drops the
				// oldest and the list stays at five.
				if(data.RecentFiles.Count > 5)
				{
					data.RecentFiles.RemoveAt(data.RecentFiles.Count - 1);
				}

				// Overrides the tree selection stored above with the browsed file's full path.
				if (storePathAsSelected)
				{
					// Make sure the newly selected scenario is selected when coming back from PlayWindow:
					data.SelectedScenario = newRecentFile.Path;
				}
			}
			
			(this.DataContext as ScenarioList_ViewModel).PersistPreferences(isScenarioMode, data);
		}

		//-------------------------------------------------------//
		public void SetFilter(string filter, bool showOnlyCompatible)
		{
			// The compatibility flag takes effect immediately, whether or not the filter text
			// changed.
			this.showOnlyCompatible = showOnlyCompatible;
			(this.DataContext as ScenarioList_ViewModel).ShowOnlyCompatible_VM = showOnlyCompatible;
			// With unchanged text, any pending debounce is cancelled and filtering runs at once,
			// since only the compatibility flag can have changed.
			if (filter == this.filter)
			{
				this.filterTimer.Stop();
				SetFilter(); // to support showOnlyCompatible !!!
				return;
			}
			
			this.filter = filter;
			// Stop followed by Start restarts the full 500 ms countdown on each new text.
			this.filterTimer.Stop();
			this.filterTimer.Start();
		}

		//-------------------------------------------------------//
		private void filterTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Profiler.Report("ScenarioList");

			// Elapsed fires on a thread-pool thread; BeginInvoke moves the filter onto the UI
			// thread because SetFilter reads the controls' selection.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					SetFilter();
				}));
		}

		//-------------------------------------------------------//
		public void CancelSetFilter()
		{
			(this.DataContext as ScenarioList_ViewModel).CancelSetFilter();
		}

		//-------------------------------------------------------//
		private void SetFilter()
		{
			ScenarioList_ViewModel viewModel = this.DataContext as ScenarioList_ViewModel;

			DirectoryEntry selectedScenario = this.GetSelectedItem();
			// Same path format as PersistPreferences, but it falls back to the shared
			// DirectoryEntry.selected value instead of null when nothing is selected.
			string selectedFullPath = selectedScenario != null ? (selectedScenario.relativePath != null ? Path.Combine(selectedScenario.relativePath, selectedScenario.niceName) : selectedScenario.niceName) : DirectoryEntry.selected;

			// Captured before filtering so the rebuilt tree can restore which folders were open.
			List<string> currentExpandedState = viewModel.GetCurrentExpandedState();

			SelectScenarioPersistedData data = this.GetPersistedPreferences(_isScenarioMode);

			data.SelectedScenario = selectedFullPath;
			data.ShowOnlyCompatible = showOnlyCompatible;
			// The expanded list is replaced, not appended to, so folders that were collapsed since
			// the last save are dropped.
			data.ExpandedFolders = new ExpandedFolders();
			data.ExpandedFolders.AddRange(currentExpandedState);

			viewModel.SetFilter(this.filter, data);
		}

		/// <summary>
		/// Checks the recent list, then the main tree, then the simstore tree, and returns the
		/// first selected non-folder entry; a selected folder falls through to the next control.
		/// Each selected item is assumed to be a DirectoryEntry.
		/// </summary>
		public DirectoryEntry GetSelectedItem()
		{
			// One of these ...
			if (recentlyUsedListBox != null && recentlyUsedListBox.SelectedItem != null)
			{
				DirectoryEntry directoryEntry = recentlyUsedListBox.SelectedItem as DirectoryEntry;
				if (directoryEntry.isFolder == false)
				{
					return directoryEntry;
				}
			}

			if (theTreeView != null  && theTreeView.SelectedItem != null)
			{
				DirectoryEntry directoryEntry = theTreeView.SelectedItem as DirectoryEntry;
				if (directoryEntry.isFolder == false)
				{
					return directoryEntry;
				}
			}

			if (simstore2020TreeView != null  && simstore2020TreeView.SelectedItem != null)
			{
				DirectoryEntry directoryEntry = simstore2020TreeView.SelectedItem as DirectoryEntry;
				if (directoryEntry.isFolder == false)
				{
					return directoryEntry;
				}
			}

			return null;
		}

		public void SetSelectedItemByPath(string path)
		{
			// One of these ...
			ScenarioList_ViewModel viewModel = this.DataContext as ScenarioList_ViewModel;
			// Searches only the RecentlyUsed collection, using a probe entry that carries just the
			// path.
			DirectoryEntry directoryEntry = viewModel.FindEntryRecursively(viewModel.RecentlyUsed, new DirectoryEntry() { path = path });
			this.SetSelectedItem(directoryEntry);
		}

		public void SetSelectedItem(DirectoryEntry entry)
		{
			// ContainerFromItem returns null when the entry has no generated container in
			// theTreeView, for example when it lies inside a collapsed folder; in that case
			// nothing is selected.
			TreeViewItem container = this.theTreeView.ItemContainerGenerator.ContainerFromItem(entry) as TreeViewItem;
			if (container != null)
			{
				container.IsSelected = true;
			}
		}

		private static void SetSelectedScenarioInCollection(string id)
        {
			// Static, so the choice is shared by every DirectoryEntry and every view instance.
			DirectoryEntry.selectedScenarioInCollection = id;
		}

		public void OnSelectedItem(DirectoryEntry entry)
		{
			string selectedScenario = entry?.niceName;
			if (entry != null && entry.relativePath != null)
			{
				selectedScenario = Path.Combine(entry.relativePath, entry.niceName);
			}

			// A null entry clears the shared selection and the persisted value.
			SetSelectedScenarioInCollection(entry?.collectionId);

			SelectScenarioPersistedData data = this.GetPersistedPreferences(_isScenarioMode);

			data.SelectedScenarioInCollection = entry?.collectionId;
			data.SelectedScenario = selectedScenario;
			data.ShowOnlyCompatible = showOnlyCompatible;

			(this.DataContext as ScenarioList_ViewModel).PersistPreferences(_isScenarioMode, data);

			(this.DataContext as ScenarioList_ViewModel).SetFilter(this.filter, data);
		}

		//-------------------------------------------------------//
		private void theTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			// Ignores notifications where the selected object did not actually change.
			if (e.NewValue == e.OldValue)
			{
				return;
			}

			// Only non-folder entries are reported, and SelectedItemChangedEvent is invoked
			// without a null check.
			if (e.NewValue != null && e.NewValue is DirectoryEntry && ((DirectoryEntry)e.NewValue).isFolder == false)
			{
				SelectedItemChangedEvent(this, new SelectedItemEventArgs((DirectoryEntry)e.NewValue));
				if (((DirectoryEntry)e.NewValue).IsSelected == false) // Prevent recursively calls
				{
					OnSelectedItem(e.NewValue as DirectoryEntry);
				}
			}
			// When exactly one forced scenario was requested and it was found, the selection is
			// treated as a double-click so the scenario opens without user action; exceptions from
			// that handler are swallowed.
			if (CustomScenarioFilter.ForcedScenarios.Count == 1 && CustomScenarioFilter.ForcedScenarios.Count == CustomScenarioFilter.FoundScenarios.Count)
			{
				try
				{
					DirectoryEntry entry = this.GetSelectedItem();
					if (entry != null)
					{
						ItemDoubleClickedEvent(this, new SelectedItemEventArgs(entry));
					}
				}
				catch
				{
				}
			}
		}

		//-------------------------------------------------------//
		private void theTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Note that the first click of a double-click always triggers the SelectedItemChanged event first
			if (this.ItemDoubleClickedEvent != null && e.Source != null && e.ClickCount == 2)
			{
				// Wait 200ms before notifying subscribers of a double-click
				_ = this.DoDelayedDoubleClick();
			}
		}

		private async Task DoDelayedDoubleClick()
        {
			// After the wait, the selection is read again instead of using the clicked element,
			// and only an entry whose lockState is none is reported. The continuation resumes on
			// the UI thread because it was awaited from a UI event.
			await Task.Delay(200);
			var clickedItem = GetSelectedItem();
			if (clickedItem != null && clickedItem.lockState == DirectoryEntryLockEnum.none)
			{
				ItemDoubleClickedEvent(this, new SelectedItemEventArgs(clickedItem));
			}
		}

		//-------------------------------------------------------//
		private void recentlyUsedView_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			// Unlike the tree handler, this raises SelectedItemChangedEvent before the equality
			// check, so it fires even when the value is unchanged.
			if (e.NewValue != null && this.SelectedItemChangedEvent != null)
			{
				SelectedItemChangedEvent(this, new SelectedItemEventArgs((DirectoryEntry)e.NewValue));
			}

			if (e.NewValue == e.OldValue)
			{
				return;
			}

			if (e.NewValue != null && e.NewValue is DirectoryEntry && ((DirectoryEntry)e.NewValue).isFolder == false)
			{
				if (((DirectoryEntry)e.NewValue).IsSelected == false) // Prevent recursively calls
				{
					OnSelectedItem(e.NewValue as DirectoryEntry);
				}
			}
		}

		#endregion //Event handlers

		private void SignInToScenarioCloud_click(object sender, RoutedEventArgs e)
		{
			// The click first goes to the base control's handler, then the cloud login starts.
			this.LocalClickEventHandler(sender, e);
			(this.DataContext as ScenarioList_ViewModel).ScenarioCloudLogin();
		}

		private void LoginContainer_Loaded(object sender, RoutedEventArgs e)
        {
			// This simply allows for the login control to be added to the control
			if (sender is Panel panel)
			{
				// Loaded can fire more than once; an existing child means the login UI is already
				// attached, and adding it again would duplicate it.
				if (panel.Children.Count > 0)
				{
					Log.Info("Container already has a login");
					return;
				}

				var model = this.DataContext as ScenarioList_ViewModel;

				// The first callback receives the user data and runs the post-login work; the
				// second sets IsLoginLoaded on the view model.
				ScenarioCloudManager.Get().AttachLoginUIToPanel(sender as Panel, (userData) =>
				{
					model.PostScenarioCloudLogin();
				}, () =>
				{
					model.IsLoginLoaded = true;
				});
            } else
            {
				// A sender that is not a Panel gets no login UI.
				Log.Info("Container is null");
				return;
            }
        }
	}
}
