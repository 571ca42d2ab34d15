/*
 * Stores the login name, a salted MD5 password hash, an API key and a state flag as string values
 * under one subkey of HKEY_CURRENT_USER, and keeps a UserInfo in memory. Every read, write and
 * delete goes through ReadRegistry, SaveString and DeleteString, so all values share that one
 * subkey. Callers reach the single shared object through Instance, which creates it on first use.
 * GetPass also converts an older plain-text password value into the hashed form the first time it
 * is read.
 */
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;


namespace SSEWebClnt
{
    public class ClientDataStore
    {
        const string RegistryKeyPath = @"SOFTWARE\SteelSeries\SteelSeries Engine";
        const string CurrentUserRegistryKeyPath = @"HKEY_CURRENT_USER\SOFTWARE\SteelSeries\SteelSeries Engine";
        const string NameKeyName = @"SSEWebClntUser";
        const string PassKeyName = @"SSEWebClntPass";
        const string PassKeyNameHash = @"SSEWebClntPwdHash";
        const string ApiKeyName = @"SSEWebClntVoconAPIKey";
        const string VrStateKeyName = @"SSEVoconState";
        const string HashSalt = @"HASH_SALT_PLACEHOLDER";

        /// <summary>
        /// Created by Init on first use; Instance calls Init every time, so callers of Instance
        /// never receive null.
        /// </summary>
        private static ClientDataStore _instance = null;
        /// <summary>
        /// Stays null until SetUserInfo is called.
        /// </summary>
        private UserInfo _userInfo = null;  

        public UserInfo UserInfo { get { return _userInfo; } }

        public static ClientDataStore Instance
        {
            get
            {
                Init();
                return _instance;
            }
        }

        public static void Init()
        {
            if (_instance == null)
            {
                _instance = new ClientDataStore();
            }
        }


        public void SaveUserData(string useName, string password)
        {
            // Only the hash is written here; the plain password never reaches the registry through
            // this method.
            SaveString(PassKeyNameHash, MakePWHash(password));
            SaveString(NameKeyName, useName);
        }
        /// <summary>
        /// Only the exact value "Disabled" reads as off; a missing value (null) or any other text
        /// reads as on.
        /// </summary>
        public bool GetVoconState()
        {
            string voconState = ReadRegistry(VrStateKeyName);
            if (voconState == "Disabled")
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// On is stored as the absence of the value, which GetVoconState already treats as on.
        /// </summary>
        public void SetVoconState(bool rez)
        {
            if (rez == false)
            {
                SaveString(VrStateKeyName, "Disabled");
            }
            else
            {
                DeleteString(VrStateKeyName);
            }
        }


        public void RemoveUserData()
        {
            DeleteString(PassKeyName);
            DeleteString(PassKeyNameHash);
            DeleteString(NameKeyName);

            DeleteString(ApiKeyName);
        }

        /// <summary>
        /// Opens the subkey for writing and does nothing when either the subkey or the value is
        /// missing, so a repeated delete is harmless; the GetValue check keeps DeleteValue from
        /// throwing on a missing name.
        /// </summary>
        private void DeleteString(string passKeyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true))
            {
                if (key != null)
                {
                    if (key.GetValue(passKeyName, null) != null)
                    {
                        key.DeleteValue(passKeyName);
                    }
                }
            }
        }

        /// <summary>
        /// Registry.SetValue creates the subkey if needed and stores the text as a string value.
        /// </summary>
        private void SaveString(string passKeyName, string password)
        {
            Registry.SetValue(CurrentUserRegistryKeyPath, passKeyName, password);
        }

        public string GetApiKey()
        {
            return ReadRegistry(ApiKeyName);
        }

        public void SetApiKey(string key)
        {
            SaveString(ApiKeyName, key);
        }

        /// <summary>
        /// Returns null when the subkey or the value does not exist.
        /// </summary>
        private string ReadRegistry(string apiKeyName)
        {
            return (string)Registry.GetValue(CurrentUserRegistryKeyPath, apiKeyName, null);
        }

        public bool CheckNeedsRegistration()
        {
            return false;
        }

        public string GetUser()
        {
            return ReadRegistry(NameKeyName);
        }
        
        public bool IsKeyValid(string key)
        {
            return true;
        }

        public bool IsKeyValid()
        {
            return IsKeyValid(GetApiKey());
        }

        public string GetPass()
        {
            // The stored hash wins; if only the old plain-text value exists, it is hashed, the
            // hash is saved and the plain value is deleted, so later calls take the first path.
            // The catch swallows registry errors: if SaveString throws, pass already holds the new
            // hash and is still returned.
            string pass = ReadRegistry(PassKeyNameHash);
            if (pass == null)
            {
                try
                {
                    string clearPass = ReadRegistry(PassKeyName);
                    if (clearPass == null)
                    {
                        return null;
                    }
                    pass = MakePWHash(clearPass);
                    SaveString(PassKeyNameHash, pass);
                    DeleteString(PassKeyName);
                }
                catch
                {
                }
            }
            return pass;
        }

        private string MakePWHash(string pass)
        {
            // Hashes the ASCII bytes of the password followed by the salt, then turns the 16 hash
            // bytes back into a 16-character ASCII string, one character per byte.
            MD5 md5 = MD5.Create();
            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(pass + HashSalt);
            byte[] hash = md5.ComputeHash(bytes);
            string sHash = ASCIIEncoding.ASCII.GetString(hash);
            return sHash;
        }

        public void SetUserInfo(UserInfo info)
        {
            _userInfo = info;
        }
    }
}
