using System.IO;
using Zalrevel.ScenarioFileLib;

namespace FensaRel.Ctg
{
	/// <summary>
	/// Holds file locations, dialog geometry and mode flags for the pattern editor. Geometry values
	/// of -1 mean "not set".
	/// </summary>
	public class CtgEditorConfig
	{
		public string				RootPath { get; set; }

		// Local patterns
		private string				_localpatterns;
		public string				LocalPatterns
		{
			get
			{
				// Checked on every read, including after the cached text is set, so an empty
				// LocalPresetFile always throws here.
				if (string.IsNullOrEmpty(LocalPresetFile))
				{
					throw new System.ArgumentException("LocalPresetFile is not set!");
				}
				if (_localpatterns == null)
				{
					// Read once and cached; later changes to the file on disk are not seen until
					// the setter replaces the cache. With no file yet, an empty pattern set's XML
					// stands in.
					_localpatterns = File.Exists(LocalPresetFile) ? File.ReadAllText(LocalPresetFile) : new CtgPatterns().ToXml();
				}
				return _localpatterns;
			}
			set
			{
				_localpatterns = value;
			}
		}

		// Preset file of the current simulation
		public string				SimulationPresetFile { get; set; }
		/// <summary>
		/// Throws or returns null when SimulationPresetFile is null or empty, as
		/// Path.GetDirectoryName does.
		/// </summary>
		public string				SimulationPresetFolder { get { return Path.GetDirectoryName(SimulationPresetFile); } }

		public string				LocalPresetFile { get; set; }							// the name of the file with the user's stored ctg preset. (ie the file the user gets to edit)
		public string				LocalPresetFolder { get { return Path.GetDirectoryName(LocalPresetFile); } }
		
		public string				TempFile { get; set; }
		public string				TempBaselineFile { get; set; }                          // A temporary file used when calculating baseline while dialog is running
		public bool					ShowManagePresetsDirect { get; set; }
		// For teacher editing - patterns from server
		public string				ServerPatterns { get; set; }
		// Dialog size
		public int					Height { get; set; }
		public int					Width { get; set; }
		public int					Top { get; set; }
		public int					Left { get; set; }
		public bool					IsSimdesigner { get; set; }
		public bool					UseToolwindow { get; set; }
		public CtgEditorConfig()
		{
			// Default location; callers may overwrite LocalPresetFile after construction.
			LocalPresetFile = System.IO.Path.Combine(global::ObsaVex.FolderManager.Get().GetUserCtgDirectory(), "CtgPresets.xml");
			Height = -1;
			Width = -1;
			Top = -1;
			Left = -1;
		}

		public string GetLocalPatternFolder()
		{
			if (string.IsNullOrEmpty(LocalPresetFile))
			{
				throw new System.ArgumentException("LocalPresetFile is not set!");
			}

			// Falls back to the user folder when the preset file does not exist yet, so callers
			// get a usable folder before the first save.
			return File.Exists(LocalPresetFile) ? System.IO.Path.GetDirectoryName(LocalPresetFile) : ObsaVex.FolderManager.Get().GetUserCtgDirectory();
		}

		public string GetSimulationPatterns()
		{
			// A missing file gives an empty string, not an empty pattern set as LocalPatterns
			// does.
			return !File.Exists(SimulationPresetFile) ? string.Empty : File.ReadAllText(SimulationPresetFile);
		}
	}
}
