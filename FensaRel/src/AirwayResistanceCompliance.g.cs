namespace FensaRel {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// AirwayResistanceCompliance
    /// </summary>
    public partial class AirwayResistanceCompliance : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 6 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal FensaRel.AirwayResistanceCompliance UserControl;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.Grid LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Documents.Run SymptomTextFirst;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Documents.Run SymptomTextLast;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.Grid GridResistance;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceRZero;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceRPlus1;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceRPlus2;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceRPlus3;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceLZero;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceLPlus1;
        
        #line default
        #line hidden
        
        
        #line 96 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceLPlus2;
        
        #line default
        #line hidden
        
        
        #line 105 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceLPlus3;
        
        #line default
        #line hidden
        
        
        #line 117 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock RightLabel;
        
        #line default
        #line hidden
        
        
        #line 121 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock LeftLabel;
        
        #line default
        #line hidden
        
        
        #line 126 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock Left0;
        
        #line default
        #line hidden
        
        
        #line 130 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock Left3;
        
        #line default
        #line hidden
        
        
        #line 136 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock Right0;
        
        #line default
        #line hidden
        
        
        #line 140 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock Right3;
        
        #line default
        #line hidden
        
        
        #line 145 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.Grid Grid_No4Pos;
        
        #line default
        #line hidden
        
        
        #line 149 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceROn;
        
        #line default
        #line hidden
        
        
        #line 157 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ResistanceLOn;
        
        #line default
        #line hidden
        
        
        #line 168 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock No4PosRightLabel;
        
        #line default
        #line hidden
        
        
        #line 172 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock No4PosLeftLabel;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock LeftOn;
        
        #line default
        #line hidden
        
        
        #line 184 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock RightOn;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.Grid ComplianceTextGrid;
        
        #line default
        #line hidden
        
        
        #line 202 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.Grid ComplianceGrid;
        
        #line default
        #line hidden
        
        
        #line 205 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ComplianceNeg3;
        
        #line default
        #line hidden
        
        
        #line 213 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ComplianceNeg2;
        
        #line default
        #line hidden
        
        
        #line 221 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ComplianceNeg1;
        
        #line default
        #line hidden
        
        
        #line 229 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Path ComplianceZero;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock compNeg3Text;
        
        #line default
        #line hidden
        
        
        #line 243 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Controls.TextBlock compNeg0Text;
        
        #line default
        #line hidden
        
        
        #line 247 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
        internal System.Windows.Shapes.Rectangle Overlay;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/FensaRel;V9.0.2.946;component/airway/airwayresistancecompliance.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Airway\AirwayResistanceCompliance.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.UserControl = ((FensaRel.AirwayResistanceCompliance)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.SymptomTextFirst = ((System.Windows.Documents.Run)(target));
            return;
            case 4:
            this.SymptomTextLast = ((System.Windows.Documents.Run)(target));
            return;
            case 5:
            this.GridResistance = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.ResistanceRZero = ((System.Windows.Shapes.Path)(target));
            return;
            case 7:
            this.ResistanceRPlus1 = ((System.Windows.Shapes.Path)(target));
            return;
            case 8:
            this.ResistanceRPlus2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 9:
            this.ResistanceRPlus3 = ((System.Windows.Shapes.Path)(target));
            return;
            case 10:
            this.ResistanceLZero = ((System.Windows.Shapes.Path)(target));
            return;
            case 11:
            this.ResistanceLPlus1 = ((System.Windows.Shapes.Path)(target));
            return;
            case 12:
            this.ResistanceLPlus2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 13:
            this.ResistanceLPlus3 = ((System.Windows.Shapes.Path)(target));
            return;
            case 14:
            this.RightLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.LeftLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.Left0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 17:
            this.Left3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.Right0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.Right3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.Grid_No4Pos = ((System.Windows.Controls.Grid)(target));
            return;
            case 21:
            this.ResistanceROn = ((System.Windows.Shapes.Path)(target));
            return;
            case 22:
            this.ResistanceLOn = ((System.Windows.Shapes.Path)(target));
            return;
            case 23:
            this.No4PosRightLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.No4PosLeftLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            this.LeftOn = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 26:
            this.RightOn = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.ComplianceTextGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 28:
            this.ComplianceGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 29:
            this.ComplianceNeg3 = ((System.Windows.Shapes.Path)(target));
            return;
            case 30:
            this.ComplianceNeg2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 31:
            this.ComplianceNeg1 = ((System.Windows.Shapes.Path)(target));
            return;
            case 32:
            this.ComplianceZero = ((System.Windows.Shapes.Path)(target));
            return;
            case 33:
            this.compNeg3Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.compNeg0Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.Overlay = ((System.Windows.Shapes.Rectangle)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
