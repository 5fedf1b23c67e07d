// Stand-in for NetFileLib, the file-transfer client of the simulator link (a device/server link): plain stand-in.
// Only the transfer direction the progress callback of the instructor program (012) receives.
namespace NetFileLib.Wcf.Client
{
    public class FileTransferClient
    {
        public enum TransferDirection
        {
            Upload,
            Download
        }
    }
}
