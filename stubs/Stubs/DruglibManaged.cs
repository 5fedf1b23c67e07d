// Stand-in for DruglibManaged (the maker's drug database: drugs, their administration routes, pictures
// and categories). Plain stand-in: a small fixed table in place of the database.
namespace DruglibManaged
{
    public enum DrugId { ADENOSINE, AMIODARONE, ATROPINE, EPINEPHRINE, SALBUTAMOL }

    public enum AdminType { UNKNOWN_ADMIN_TYPE, IV, IO, IM, INHALATION }

    public enum FocusPictureType { syringe, clear_back }

    public enum DrugCategory { ANTIARRHYTHMIC, ANTICHOLINERGIC, VASOPRESSOR, BRONCHODILATOR }

    public class DrugAdminInfo
    {
        public DrugId drugId;
        public AdminType adminType;
        public FocusPictureType picture;
        public string drugDisplayName;
        public DrugCategory categoryId;

        public DrugAdminInfo(DrugId drug, AdminType admin, FocusPictureType pict, string name, DrugCategory category)
        {
            drugId = drug; adminType = admin; picture = pict; drugDisplayName = name; categoryId = category;
        }
    }

    public class DrugListAdminService
    {
        private static readonly DrugListAdminService instance = new DrugListAdminService();

        private readonly DrugAdminInfo[] table =
        {
            new DrugAdminInfo(DrugId.EPINEPHRINE, AdminType.IV, FocusPictureType.syringe, "Epinephrine", DrugCategory.VASOPRESSOR),
            new DrugAdminInfo(DrugId.EPINEPHRINE, AdminType.IO, FocusPictureType.syringe, "Epinephrine", DrugCategory.VASOPRESSOR),
            new DrugAdminInfo(DrugId.EPINEPHRINE, AdminType.IM, FocusPictureType.syringe, "Epinephrine", DrugCategory.VASOPRESSOR),
            new DrugAdminInfo(DrugId.AMIODARONE, AdminType.IV, FocusPictureType.syringe, "Amiodarone", DrugCategory.ANTIARRHYTHMIC),
            new DrugAdminInfo(DrugId.ADENOSINE, AdminType.IV, FocusPictureType.syringe, "Adenosine", DrugCategory.ANTIARRHYTHMIC),
            new DrugAdminInfo(DrugId.ATROPINE, AdminType.IV, FocusPictureType.syringe, "Atropine", DrugCategory.ANTICHOLINERGIC),
            new DrugAdminInfo(DrugId.SALBUTAMOL, AdminType.INHALATION, FocusPictureType.clear_back, "Salbutamol", DrugCategory.BRONCHODILATOR),
        };

        public static DrugListAdminService sGet()
        {
            return instance;
        }

        public DrugAdminInfo[] getDrugAdminInfo()
        {
            return table;
        }
    }
}
