using DruglibManaged;
using SapsCommonResources;
using System.Collections.Generic;

namespace CommonActionEditor
{
	/// Drug represents a possible name of a single drug and the collection of underlying DrugAdminInfo's it contains.
	/// The drug's display name for the learner is in the displayName term and the handle for the DrugAdminInfo's is stored in drug_ids
	public class Drug
	{
		private string displayName;
		private DrugAdminInfo drugInfo;

		/// This is the display name of the drug.  This name is user visible.
		public string DisplayName { get { return displayName; } }

		/// The name that the logging utility will use for the drug.  This name is never user visible
		public string DrugEnumString { get { return drugInfo.drugId.ToString(); } }

		/// <summary>
		/// Keys are translated route names and values are the admin-type enum strings.
		/// </summary>
		public Dictionary<string, string> AdminTypeList { get { return adminList; } }

		private Dictionary<string, string> adminList = new Dictionary<string, string>();

		/// <summary>
		/// The first DrugAdminInfo passed in supplies DrugEnumString. Later infos only add routes.
		/// </summary>
		public Drug(string name, DrugAdminInfo info)
		{
			displayName = name;
			drugInfo = info;
			AddAdminType(info);
		}

		/// <summary>
		/// A clear_back picture is translated under the name "INHALER", but its stored value is
		/// still the real admin-type enum.
		/// </summary>
		public void AddAdminType(DrugAdminInfo drugInfo)
		{
			string adminType = drugInfo.adminType.ToString();
			if (drugInfo.picture == FocusPictureType.clear_back)
			{
				adminType = "INHALER";
			}
			string translatedAdminType = SapsCommonResources.Translator.drugAdminTypeTranslate(adminType);
			// Only the first enum seen for a given translated route name is kept.
			if (!adminList.ContainsKey(translatedAdminType))
			{
				adminList.Add(translatedAdminType, drugInfo.adminType.ToString());
			}
		}

		/// <summary>
		/// Reverse lookup from an enum value to its translated route name. An unknown enum is
		/// returned unchanged.
		/// </summary>
		public string getAdminTypeFromEnum(string adminTypeEnum)
		{
			foreach (KeyValuePair<string, string> kVP in AdminTypeList)
			{
				if(kVP.Value == adminTypeEnum)
				{
					return kVP.Key;
				}
			}
			return adminTypeEnum;
		}
	}
}
