/*
 * OK is 1 and Cancel is 2, so default(MessageBoxResult), which is zero, matches neither.
 */
namespace FensaRel
{
	public enum MessageBoxResult
	{
		OK = 1,
		Cancel = 2
	}
}
