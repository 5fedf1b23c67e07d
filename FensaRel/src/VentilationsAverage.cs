#pragma warning disable 1591

namespace FensaRel {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Xaml;
    
    
    /// <summary>
    /// VentilationsAverage
    /// </summary>
    public class VentilationsAverage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #region Fields

        internal VentilationsAverage UserControl;

        internal System.Windows.Controls.Label RateLabel;

        internal System.Windows.Controls.Label VolumeLabel;

        internal System.Windows.Controls.Label AvgInflationLabel;

        private bool _contentLoaded;

        #endregion Fields

        
        #region Properties

        /// <summary>
        /// get/set - Rate
        /// </summary>
        public string Rate {
            get {
                return RateLabel.Content.ToString();
            }
            set {
                RateLabel.Content = value;
            }
        }
        
        
        /// <summary>
        /// get/set - RateColor
        /// </summary>
        public Brush RateColor
        {
            get
            {
                return this.RateLabel.Foreground;
            }
            set
            {
                this.RateLabel.Foreground = value;
            }
        }

        /// <summary>
        /// get/set - Volume
        /// </summary>
        public string Volume {
            get {
                return VolumeLabel.Content.ToString();
            }
            set {
                VolumeLabel.Content = value;
            }
        }

        
        /// <summary>
        /// get/set - VolumeColor
        /// </summary>
        public Brush VolumeColor
        {
            get
            {
                return this.VolumeLabel.Foreground;
            }
            set
            {
                this.VolumeLabel.Foreground = value;
            }
        }

        
        /// <summary>
        /// get/set - AverageInflation
        /// </summary>
        public string AverageInflation {
            get {
                return AvgInflationLabel.Content.ToString();
            }
            set {
                AvgInflationLabel.Content = value;
            }
        }


        /// <summary>
        /// get/set - AverageInflationColor
        /// </summary>
        public Brush AverageInflationColor
        {
            get
            {
                return this.AvgInflationLabel.Foreground;
            }
            set
            {
                this.AvgInflationLabel.Foreground = value;
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// constructor
        /// </summary>
        public VentilationsAverage()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FensaRel;V9.0.2.946;component/performance/ventilationsaverage.x" +
                    "aml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\shared\FensaRel\Performance\VentilationsAverage.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        #endregion Methods
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.UserControl = ((FensaRel.VentilationsAverage)(target));
            return;
            case 2:
            this.RateLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 3:
            this.VolumeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 4:
            this.AvgInflationLabel = ((System.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
