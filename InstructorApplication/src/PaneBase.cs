using System.Collections.Generic;
using ElteNoPublic.Tools;
using FensaRel;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace InstructorApplication
{
    /// <summary>
    /// A dockable pane of the main window: its id and title for the layouts, its visibility, the session modes it
    /// supports, and the manikins and simulator features it is shown for.
    /// Manikin rules (RestrictManikin): a manikin restricted with true is allowed, one restricted with false is
    /// excluded; a manikin not named is allowed while AllowNotRestrictedManikins is true (the default).
    /// Feature rules (RestrictFeature): a feature restricted with true must be present, one restricted with false
    /// must be absent. A pane is shown when both its manikin and its features pass.
    /// </summary>
    class PaneBase : PropertyChangedBase
    {
        readonly Dictionary<ManikinNameEnum, bool> manikinRestrictions = new Dictionary<ManikinNameEnum, bool>();
        readonly Dictionary<SimulatorFeaturesEnum, bool> featureRestrictions = new Dictionary<SimulatorFeaturesEnum, bool>();
        bool allowNotRestrictedManikins = true;

        string contentId;
        string title;
        bool isVisible;
        bool isSelected;
        bool isGUILocked;
        bool needAttention;

        public string ContentId
        {
            get { return contentId; }
            set
            {
                contentId = value;
                NotifyPropertyChanged( () => ContentId );
            }
        }

        /// <summary>
        /// The pane's title; the content id until a title is set.
        /// </summary>
        public string Title
        {
            get { return title ?? contentId; }
            set
            {
                title = value;
                NotifyPropertyChanged( () => Title );
            }
        }

        /// <summary>
        /// Shown in the layout; a change is passed on to VisibilityChanged.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if( isVisible == value )
                    return;
                isVisible = value;
                NotifyPropertyChanged( () => IsVisible );
                VisibilityChanged( value );
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                if( value )
                    NeedAttention = false;
                NotifyPropertyChanged( () => IsSelected );
            }
        }

        /// <summary>
        /// The pane's content asks for the instructor's attention (its tab is marked until it is selected).
        /// </summary>
        public bool NeedAttention
        {
            get { return needAttention; }
            set
            {
                needAttention = value;
                NotifyPropertyChanged( () => NeedAttention );
            }
        }

        public bool IsGUILocked
        {
            get { return isGUILocked; }
            set
            {
                isGUILocked = value;
                NotifyPropertyChanged( () => IsGUILocked );
            }
        }

        /// <summary>
        /// The session modes the pane is listed in (set once, when PaneManager adds it).
        /// </summary>
        public SessionModeEnum Supported { get; set; }

        protected virtual void VisibilityChanged( bool isVisible )
        {
        }

        /// <summary>
        /// Follows the main window's GUI lock; panes that must stay usable override it.
        /// </summary>
        public virtual void UpdateGUILock()
        {
            IsGUILocked = Global.MainWindowLib.IsGUILocked;
        }

        /// <summary>
        /// Handler for the content's NeedAttention event: a request marks the pane unless it is already selected
        /// (or the request asks to mark it anyway); ClearAttention removes the mark.
        /// </summary>
        public void NeedAttentionEventHandler( object sender, NeedAttentionArgs args )
        {
            if( args != null && args.ClearAttention )
                NeedAttention = false;
            else if( !IsSelected || ( args != null && args.SetPropertyEvenIfSelected ) )
                NeedAttention = true;
        }

        public void RestrictManikin( ManikinNameEnum manikin, bool allow )
        {
            manikinRestrictions[ manikin ] = allow;
        }

        public void AllowNotRestrictedManikins( bool allow )
        {
            allowNotRestrictedManikins = allow;
        }

        public void RestrictFeature( SimulatorFeaturesEnum feature, bool required )
        {
            featureRestrictions[ feature ] = required;
        }

        public bool IsManikinSupported( ManikinNameEnum manikin, List<SimulatorFeaturesEnum> features )
        {
            bool allowed;
            if( !manikinRestrictions.TryGetValue( manikin, out allowed ) )
                allowed = allowNotRestrictedManikins;
            if( !allowed )
                return false;

            foreach( KeyValuePair<SimulatorFeaturesEnum, bool> rule in featureRestrictions )
            {
                bool present = features != null && features.Contains( rule.Key );
                if( present != rule.Value )
                    return false;
            }
            return true;
        }
    }
}
