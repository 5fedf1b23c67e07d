// Stand-in for the VCA client, the link of the instructor program (012) to the voice-conference application
// (VoiceConferenceApplication.exe, over its control and live pipes): plain stand-in (device). The program names the
// class without a namespace of its own, so it is declared in NetClientLib, which VcaLib imports. The application is
// not installed here, so the client is offline unless a test's own call sets ApplicationOnline; an online client
// confirms each microphone change through MicOpenStatusCallback.
using System;

namespace NetClientLib
{
    public class VcaClient
    {
        /// <summary>Whether the voice-conference application answers on its pipes (set by a test).</summary>
        public static bool ApplicationOnline { get; set; }

        public event Action<string> LinkError;
        public event Action<bool> MicOpenStatusCallback;

        public bool IsOnline { get { return ApplicationOnline && !closed; } }

        bool closed;

        /// <summary>The station this client registered as (instructor application): host name and server address.</summary>
        public string HostName { get; private set; }
        public string ServerIp { get; private set; }

        public bool ManikinMuted { get; private set; }

        /// <summary>Commands written to the control pipe and not yet taken by the application.</summary>
        public readonly System.Collections.Generic.List<string> PipeMessages = new System.Collections.Generic.List<string>();

        public void SetupAsIA(string hostName, string serverIp)
        {
            HostName = hostName;
            ServerIp = serverIp;
        }

        /// <summary>Opens or closes the instructor microphone to the manikin speaker; the application confirms the state.</summary>
        public void OpenMicToSpeaker(bool open)
        {
            if (!IsOnline)
            {
                LinkError?.Invoke("VCA application not reachable");
                return;
            }
            PipeMessages.Add("OpenMicToSpeaker=" + open);
            MicOpenStatusCallback?.Invoke(open);
        }

        public void SetManikinMuted(bool muted)
        {
            ManikinMuted = muted;
            PipeMessages.Add("ManikinMuted=" + muted);
        }

        /// <summary>Drops messages still waiting in the pipes.</summary>
        public void ClearPipe()
        {
            PipeMessages.Clear();
        }

        public void Disconnect()
        {
            closed = true;
        }

        public void Shutdown()
        {
            closed = true;
        }
    }
}
