/*
 * Hand position as Invisible (-1), Incorrect (0) or Correct (1).
 */
namespace FensaRel
{
	public enum HandPosition
	{
		Invisible = -1,
		Incorrect = 0,
		Correct = 1
	}
}
