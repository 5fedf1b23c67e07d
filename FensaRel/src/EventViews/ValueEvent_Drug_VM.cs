using LiquidTechnologies.Runtime.QuickXml;
using System;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using Zalrevel.ScenarioFileLib;
#if !NETCOREAPP
using SapsCommonResources;
using NetRpcLib;
#endif
using System.Windows.Input;
using Lleap.Ui.Base;
using Lleap.Ui.Base.Tools;
using System.Windows.Media;
using ObsaVex;
using System.IO;

namespace FensaRel.EventViews
{
	public class ValueEvent_Drug_VM : ValueEvent_VM
	{
		public ObservableCollection<DrugRoute_VM> Routes { get { return _routes; } }

		protected override void Cancel()
		{
			if( _selectedRoute != null )
				_selectedRoute.ResetToDefaultDose();
			base.Cancel();
		}

		private DrugRoute_VM _selectedRoute = null;
		public DrugRoute_VM SelectedRoute
		{
			get
			{
				if( _selectedRoute == null )
					throw new ArgumentNullException( "SelectedRoute must be initialized before being used" );
				return _selectedRoute;
			}
			set
			{
				_selectedRoute = value;
				NotifyPropertyChanged( () => SelectedRoute );
				if( _selectedRoute != null )
					_selectedRoute.ResetToDefaultDose();
			}
		}

		/// <summary>
		/// If the parent node specifies that an eval can be created witout a value entered, 
		/// this property determines whether the current drug SelectedRoute should create
		/// an eval that shows up in the "Evaluate Later" category or whether it should
		/// just show up as a "Drug given" event.
		/// 
		/// This decision is left up to the Individual routes because not all drugs may have
		/// an associated stop admin node, and, for those that do, we always want stop admins
		/// the be shown as "Drug given" events and not in the "Evaluate Later" category
		/// </summary>
		public bool ShowEvalLater
		{
			get
			{
				return AllowReportWithoutValue && SelectedRoute.StopAdmin == false;
			}
		}

		private string _drug = "";
		public string Drug
		{
			get { return _drug; }
			set { _drug = value; NotifyPropertyChanged( () => Drug ); }
		}

		private string _drugDisplayName = "";
		public string DrugDisplayName
		{
			get { return _drugDisplayName; }
			set { _drugDisplayName = value; NotifyPropertyChanged( () => DrugDisplayName ); }
		}


		public override void SetupParameters()
		{
			base.SetupParameters();
#if !NETCOREAPP
			SetupPatientWeight();
#endif
		}

		private static string ParameterListName = SessionManager.GetApplicationParameterListName( "CL" );

		// we need to register this individually because the units in the on-screen patient
		// weight parameter doesn't match the units in the scenario file which is what we
		// need for the calculations
		NetParamLibCS.ParameterVariableDouble patientWeightDoc = null;
        
#if !NETCOREAPP
		private void SetupPatientWeight()
		{
			if( patientWeightDoc != null )
				return;

			NetClientLib.ParameterMaker paramMaker = NetClientLib.ParameterMaker.sGet();
			patientWeightDoc = (NetParamLibCS.ParameterVariableDouble)paramMaker.createServerMirrorParameter( ParameterListName, "weight", NetParamLibCS.ParameterType.paraDouble );
		}
#endif
		public string PatientWeight
		{
			get
			{
				if( patientWeightDoc == null )
					return "error retrieving patient weight";

				return String.Format( "{0:0.##}", patientWeightDoc.paramValue ) + " " + _weightUnit;
			}
		}

		public double PatientWeightValue
		{
			get
			{
				if( patientWeightDoc == null )
					return 0;

				return patientWeightDoc.paramValue;
			}
		}

		private string _weightUnit = "kg";

		public override ImageSource Image
		{
			get
			{
				if( SelectedRoute != null )
				{
#if !NETCOREAPP
					System.Drawing.Image image = Translator.drugImageTranslate(SelectedRoute.Route);
					if( image == null )
						return null;
					using( MemoryStream ms = new MemoryStream() )
					{
						image.Save( ms, System.Drawing.Imaging.ImageFormat.Png );
						ms.Position = 0;
						var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
						bitmapImage.BeginInit();
						bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						bitmapImage.StreamSource = ms;
						bitmapImage.EndInit();
						bitmapImage.Freeze();
						return bitmapImage;
					}
#endif
				}
				return null;
			}
		}


		public ValueEvent_Drug_VM( DrugEventType node ) : base( node )
		{
			SetupParameters();
			Parse( node );
		}

		private ObservableCollection<DrugRoute_VM> _routes = new ObservableCollection<DrugRoute_VM>();
		private void Parse( DrugEventType node )
		{
			if( PatientWeightValue <= 0 )
				throw new System.ApplicationException( "PatientWeightValue cannot be zero or less" );

			Drug = node.Id;
			DrugDisplayName = node.IsValidAlias ? node.Alias : node.Id;
			StopAdmin = node.DrugAdminCol.Count == 1 && node.DrugAdminCol[0].StopAdmin;

			if( node.IsValidAllowReportWithoutValue && node.AllowReportWithoutValue )
			{
				AllowReportWithoutValue = true;
			}
			else
			{
				AllowReportWithoutValue = false;
			}

			foreach( DrugAdminType admin in node.DrugAdminCol )
			{
				DrugRoute_VM route = new DrugRoute_VM( admin, this.PatientWeightValue );
				_routes.Add( route );
				if( _selectedRoute == null )
					_selectedRoute = route;
			}
		}

#if !NETCOREAPP
		public override void RegisterEvent()
		{
			NetRpcLib.UnifiedDrugAdministration drugAdmin = new NetRpcLib.UnifiedDrugAdministration();
			drugAdmin.drugEvent = Drug;
			drugAdmin.route = SelectedRoute.Route;
			drugAdmin.concAndUnitAsRegistered = SelectedRoute.ConcAndUnitAsRegistered;
			if( this.ReportWithoutValue || SelectedRoute.IsRegisteredWithoutDose )
			{
				drugAdmin.isoDose = -1;
			}
			else
			{
				drugAdmin.isoDose = SelectedRoute.DoseOrRateISO;
				drugAdmin.doseAndUnitAsRegistered = SelectedRoute.DoseAndUnitAsRegistered;
				drugAdmin.capTotalSeconds = SelectedRoute.CapTotalSeconds;
			}

			if( Key != 0 && Checkable )
				NetClientLib.NetClientManager.sGet().drugEventChecked( Key, drugAdmin );
			else
				NetClientLib.NetClientManager.sGet().drugEventOccurred( drugAdmin );
		}
#endif
	}
}
