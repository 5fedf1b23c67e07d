/*
 * Two-value enum that chooses between pausing and resuming.
 */
namespace FensaRel.InputDialog
{
    public enum PauseResumeEnum
    {
        Pause,
        Resume
    }
}
