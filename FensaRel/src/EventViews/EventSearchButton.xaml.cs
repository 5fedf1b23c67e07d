using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using FensaRel.HardwareStatus;
using ObsaVex;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for EventSearchButton.xaml
	/// </summary>
	public partial class EventSearchButton : LleapBaseSpecialIotUserControl
	{
		public EventSearchButton()
		{
			InitializeComponent();

			// The button switches between search and comment depending on whether the suggestion
			// list came back with any entries.
			autobox.Populated += autobox_Populated;

			// A CLEAR message resets the box, but only while this control is visible.
			Messenger.Subscribe<EventSearchEnum>(this.EventSearchEvent);
		}

		#region Search/Comment Button State

		/**The Search/Enter button has two states:
		 * Enter: used for inserting comments.
		 * Search: used for searching events. ***/

		// using a DependencyProperty as the backing store for IsSearch.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsSearchProperty =
				DependencyProperty.RegisterAttached("IsSearch", typeof(bool), typeof(EventSearchButton), new UIPropertyMetadata(false));

		public static bool GetIsSearch(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsSearchProperty);
		}

		public static void SetIsSearch(DependencyObject obj, bool value)
		{
			obj.SetValue(IsSearchProperty, value);
		}

		#endregion

		#region Validation

		private Button searchOrSpeakButton;
		/// <summary>
		/// The button is found inside the AutoCompleteBox template and cached on first use, so it
		/// stays null until the template has been applied.
		/// </summary>
		private Button SearchOrSpeakButton
		{
			get
			{
				if (searchOrSpeakButton == null)
				{
					searchOrSpeakButton = Tools.FindChild<Button>(this.autobox, "searchorspeak");
				}

				return searchOrSpeakButton;
			}
		}

		// Find the TextBox child of the autocompletebox container
		private TextBox searchTextBox;
		private TextBox SearchTextBox
		{
			get
			{
				// There's no easy way to get to it. Use the Tools.FindChild method
				if (searchTextBox == null)
				{
					searchTextBox = Tools.FindChild<TextBox>(this.autobox, "Text");
				}

				return searchTextBox;
			}
		}

		/** Switches between the Search and the Comment buttons, 
		 * since they are the same, we set it here. ***/
		private void autobox_Populated(object sender, PopulatedEventArgs e)
		{
			bool testval = false;

			IEnumerator e1 = e.Data.GetEnumerator();
			// Only the first element is checked. Any match at all puts the button into Search
			// mode, and no match puts it into Comment mode.
			if (e1.MoveNext())
			{
				// display 'magnifying glass image' only if
				// the collection associated with the AutoCompleteBox is not null and non-empty when the Populated event is raised.
				testval = true;
			}
			else
			{
				// collection associated with the AutoCompleteBox is null or empty when the Populated event is raised..
				testval = false;
			}

			SetIsSearch(this.SearchOrSpeakButton, testval);

		}
		#endregion

		#region Methods
		private void ClearTextBox()
		{
			autobox.SelectedItem = null;
			autobox.Text = "";
			// After clearing, the button goes back to Search mode until the next population
			// decides again.
			SetIsSearch(this.SearchOrSpeakButton, true);
		}

		private void FocusTextBox()
		{
			// Set focus on the child text box element
			Keyboard.Focus(this.SearchTextBox);
		}

		/** Method is used to clear this instance */
    private void EventSearchEvent(EventSearchEnum type)
    {
      if (type == EventSearchEnum.CLEAR && this.IsVisible)
      {
        ClearTextBox();
        // The cleared null selection is pushed to the bound source so the view model also drops
        // its selected event.
        UpdateSource();
        FocusTextBox();
      }
    }

    private void UpdateSource()
    {
      autobox.GetBindingExpression(AutoCompleteBox.SelectedItemProperty).UpdateSource();
      autobox.Text = "";
    }

    #endregion

    #region Eventhandlers

    /** Handles when the user types text into the TextBox */
    private void Text_KeyUp(object sender, KeyEventArgs e)
		{
      // Return or Tab adds the typed text as a comment only in Comment mode. In Search mode the
      // key is left to the AutoCompleteBox.
      if (e.Key == Key.Return || e.Key == Key.Tab)
			{
				if (!GetIsSearch(this.SearchOrSpeakButton))
				{
					(this.DataContext as EventsView_VM).AddComment(this.autobox.Text);
          ClearTextBox();
					return;
				}
      }
      else if(e.Key == Key.Escape) {
        ClearTextBox();
        UpdateSource();
      }

		}

		private void Text_KeyDown(object sender, KeyEventArgs e)
		{
			(this.DataContext as EventsView_VM).UpdateSearchIfNeeded();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.LocalClickEventHandler(sender, e);
      UpdateSource();
      FocusTextBox();
		}

		private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((ListBox)sender).ScrollIntoView(((ListBox)sender).SelectedItem);
		}

		// Close event handler used for click and touch events.
		private void Popup_Closed(object sender, EventArgs e)
		{
			// The drop-down fired the close, lets grab and execute the selection.
			if (this.autobox.SelectedItem != null)
			{
				UpdateSource();
			}
		}
		#endregion
	}
}
