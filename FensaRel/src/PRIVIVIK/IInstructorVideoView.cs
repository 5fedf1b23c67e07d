/*
 * Instructor video view contract: bubble text, playlist additions by URL, looping or duration,
 * frame rate, and reset.
 */
namespace FensaRel.PRIVIVIK
{
	public interface IInstructorVideoView
	{
		void SetBubbleText(string bubbleText);
		void AddToPlayList(string videoUrl);
		void AddToPlayList(string videoUrl, bool loop);
		void AddToPlayList(string source, double duration);
		void SetVideoFrameRate(double frameRate);
		void ResetView();
		void DispatchBubbleText(string text);
	}
}
