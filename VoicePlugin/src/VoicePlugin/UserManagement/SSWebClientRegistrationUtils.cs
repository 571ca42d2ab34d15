using SSEWebClnt;
using SSEWebCommon;

namespace VoicePlugin.UserManagement
{
    /// <summary>
    /// The stored voice account against the account server.
    /// </summary>
    public static class SSWebClientRegistrationUtils
    {
        private static bool checkedOnce;

        /// <summary>
        /// Asks the server for the stored user's info and keeps it when the server accepts the
        /// login. With onceOnly the check runs only the first time in the process.
        /// </summary>
        public static void CheckRegistration(bool onceOnly)
        {
            if (onceOnly && checkedOnce)
            {
                return;
            }
            checkedOnce = true;

            string user = ClientDataStore.Instance.GetUser();
            if (user == null)
            {
                return;
            }
            UserInfo info = new UserInfo();
            if (SSEWebSrvConnector.GetUserInfo(user, ClientDataStore.Instance.GetPass(), info) == Constants.RensposeCode.Success)
            {
                ClientDataStore.Instance.SetUserInfo(info);
            }
        }

        public static void Logout()
        {
            ClientDataStore.Instance.RemoveUserData();
            ClientDataStore.Instance.SetUserInfo(null);
        }
    }
}
