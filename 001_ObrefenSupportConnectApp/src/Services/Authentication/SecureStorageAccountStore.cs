using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Obrefen.Support.ConnectApp.Services.Authentication
{
    /// <summary>
    /// Keeps the sign-in accounts of a service in the device's secure storage, one JSON list per
    /// service id.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        /// <summary>
        /// Saves the account, replacing a stored one with the same user name.
        /// </summary>
        public static async Task SaveAsync(Account account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);

            var stored = accounts.ConvertAll(a => new StoredAccount { Username = a.Username, Properties = a.Properties });
            await SecureStorage.SetAsync(serviceId, JsonConvert.SerializeObject(stored));
        }

        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var json = await SecureStorage.GetAsync(serviceId);
            var stored = string.IsNullOrEmpty(json) ? new List<StoredAccount>() : JsonConvert.DeserializeObject<List<StoredAccount>>(json);
            return stored.ConvertAll(a => new Account(a.Username, a.Properties));
        }

        private class StoredAccount
        {
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }
    }
}
