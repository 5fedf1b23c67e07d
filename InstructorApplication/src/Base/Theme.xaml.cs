/*
 * Resource dictionary whose constructor loads its markup-defined resources through
 * InitializeComponent.
 */
using ElteNoPublic.Base;

namespace InstructorApplication.Base;
public partial class Theme : LleapBaseResourceDictionary {
    public Theme() {
        InitializeComponent();
    }
}
