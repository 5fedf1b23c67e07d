using NetClientLib;

namespace ObsaVex
{
    /// <summary>
    /// Holds the id of the user signed on at this station, which the server is given when a
    /// scenario starts or restarts.
    /// </summary>
    public class UserManager
    {
        private static UserManager mInstance;

        public static UserManager get()
        {
            if (mInstance == null)
                mInstance = new UserManager();
            return mInstance;
        }

        public string localUserId = "";

        public void init(string _localUserId)
        {
            localUserId = _localUserId ?? "";
        }

        public void ConnectionObtained(INetClient initializedNetClient)
        {
        }
    }
}
