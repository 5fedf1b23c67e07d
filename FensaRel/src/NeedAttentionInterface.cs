/*
 * Handler signature and interface for objects that raise a NeedAttention event.
 */
using System.Windows;

namespace FensaRel
{
	public delegate void NeedAttentionHandler(object obj, NeedAttentionArgs args);

	public interface INeedAttentionInterface
	{
		event NeedAttentionHandler NeedAttention;
	}
}
