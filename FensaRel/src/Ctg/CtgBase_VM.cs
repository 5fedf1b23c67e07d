/*
 * Base view model for the editor dialogs. It exposes the session resources and a Title that raises
 * a change notice only when the value differs.
 */
using System.Linq.Expressions;

using ElteNoPublic.Tools;
using SapsCommonResources;

namespace FensaRel.Ctg
{
	public class CtgBase_VM : PropertyChangedBase
	{
		public SessionResources Resources
		{
			get { return SessionResources.Get(); }
			// The setter ignores the assigned value and only raises a notice, so bindings read
			// SessionResources.Get() again.
			set { NotifyPropertyChanged(() => Resources); }
		}

		private string _title = "";
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title == value) { return; }
				_title = value;
				NotifyPropertyChanged(() => Title);
			}
		}

	}  // class
}  // namespace
