/*
 * Declares callback delegates for pad attachment, power and QCPR feedback changes, and the
 * defibrillator functions interface.
 */
using NetClientLib;
using ObsaVex;

namespace FensaRel.ManualDefib
{
	public delegate void PadsAttachedChanged(bool attached);
	public delegate void PowerOnChanged(bool power);
	public delegate void QCPRFeedbackChanged(bool show);

	public interface IDefibFunctions
	{
		bool CheckIfPaceOk(int time);
		void ShowMedia(bool toggle);
		void ShowLabs(bool toggle);
		void ShowXRays(bool toggle);
		void ShowMainSetup();
		void SetSyncMode(bool value);
		/// <summary>
		/// Arguments come in top, left, height, width order, not the usual left, top, width,
		/// height.
		/// </summary>
		void SetAEDCurveWindow(int top, int left, int height, int width);
		bool IsECGVisible();
		bool IsPadsECGVisible();
		bool IsQcprFeedbackPossible();
		void SetECGLead(int newLead);
		int GetHeartRate();
	}
}
