/*
 * Two button sets for message boxes: OK alone, or OK plus Cancel.
 */
namespace FensaRel
{
	public enum MessageBoxButton
	{
		 OK,
		 OKCancel
	}
}
