/*
 * Adds nothing to CtgParameterGroup_VM; it only forwards the id and title.
 */
namespace FensaRel.Ctg
{
	public class CtgParameterCustomDecel_VM : CtgParameterGroup_VM
	{
		public CtgParameterCustomDecel_VM(string id, string title) : base(id, title)
		{
		}
	}
}
