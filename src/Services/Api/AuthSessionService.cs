/*
 * Keeps the signed-in session on the device. The token goes to SecureStorage, with Preferences as
 * a fallback, and user and vendor details go to Preferences under fixed keys. Getters read those
 * keys back with defaults of empty string, 0 or "$". SaveSessionAsync must run before the token
 * checks can return true. SaveVendorInfoAsync overwrites the owner id stored at login, and
 * ClearSessionAsync removes the token and empties the default Preferences store.
 */
using System.Runtime.Versioning;
using LoteriasApp.Models.Api;

namespace LoteriasApp.Services.Api
{
    public class AuthSessionService : IAuthSessionService
    {
        /// <summary>
        /// TokenKey matches the literal that AuthTokenHandler reads, so renaming it here stops
        /// requests from carrying the token.
        /// </summary>
        private const string TokenKey = "auth_token";
        private const string ExpirationKey = "token_expiration";
        private const string UserIdKey = "user_id";
        private const string OwnerIdKey = "owner_id";
        private const string UserNameKey = "user_name";
        private const string FullNameKey = "full_name";
        private const string CommissionKey = "commission";
        private const string CommissionSupervisorKey = "commission_supervisor";
        private const string VendorNameKey = "vendor_name";
        private const string SloganKey = "vendor_slogan";
        private const string CurrencyKey = "vendor_currency";
        private const string IsAdminKey = "is_admin";
        private const string IsSellerKey = "is_seller";

        public async Task SaveSessionAsync(UserProfile profile)
        {
            // Nothing is written without both a token and a user, so a reply lacking either leaves
            // any earlier session untouched.
            if (profile?.token == null || profile.user == null) return;

            try
            {
                await SecureStorage.SetAsync(TokenKey, profile.token);
            }
            catch
            {
                // If SecureStorage throws, the token is kept in Preferences under the same key,
                // which GetTokenAsync falls back to.
                Preferences.Set(TokenKey, profile.token);
            }

            // The round-trip "O" format keeps the DateTime kind, so IsTokenValidAsync can parse it
            // with RoundtripKind and compare it against UtcNow.
            Preferences.Set(ExpirationKey, profile.expiration.ToString("O"));
            Preferences.Set(UserIdKey, profile.user.Id ?? string.Empty);
            Preferences.Set(OwnerIdKey, profile.user.OwnerId);
            Preferences.Set(UserNameKey, profile.user.UserName ?? string.Empty);
            Preferences.Set(FullNameKey, profile.user.FullName ?? string.Empty);
            Preferences.Set(CommissionKey, profile.user.Comission);
            Preferences.Set(CommissionSupervisorKey, profile.user.ComissionSupervisor);
            Preferences.Set(IsAdminKey, profile.user.IsAdmin);
            Preferences.Set(IsSellerKey, profile.user.IsSeller);
        }

        public Task SaveVendorInfoAsync(int ownerId, string? name, string? slogan, string? currencySymbol)
        {
            Preferences.Set(OwnerIdKey, ownerId);
            Preferences.Set(VendorNameKey, name ?? string.Empty);
            Preferences.Set(SloganKey, slogan ?? string.Empty);
            // A null, empty or whitespace symbol is stored as "$", the same default that
            // GetCurrencySymbol returns.
            Preferences.Set(CurrencyKey, string.IsNullOrWhiteSpace(currencySymbol) ? "$" : currencySymbol);
            return Task.CompletedTask;
        }

        public async Task<string> GetTokenAsync()
        {
            try
            {
                var secure = await SecureStorage.GetAsync(TokenKey);
                // An empty secure value falls through to Preferences, which covers a token saved
                // by the fallback path in SaveSessionAsync.
                if (!string.IsNullOrEmpty(secure))
                    return secure;
            }
            catch
            {
                // fallback below
            }

            return Preferences.Get(TokenKey, string.Empty);
        }

        public Task<string> GetUserIdAsync()
            => Task.FromResult(Preferences.Get(UserIdKey, string.Empty));

        public Task<int> GetOwnerIdAsync()
            => Task.FromResult(Preferences.Get(OwnerIdKey, 0));

        public Task<int> GetCommissionAsync()
            => Task.FromResult(Preferences.Get(CommissionKey, 0));

        public Task<int> GetCommissionSupervisorAsync()
            => Task.FromResult(Preferences.Get(CommissionSupervisorKey, 0));

        public Task<string> GetUserNameAsync()
            => Task.FromResult(Preferences.Get(UserNameKey, string.Empty));

        public Task<string> GetVendorNameAsync()
            => Task.FromResult(Preferences.Get(VendorNameKey, string.Empty));

        public Task<string> GetSloganAsync()
            => Task.FromResult(Preferences.Get(SloganKey, string.Empty));

        public string GetCurrencySymbol()
            => Preferences.Get(CurrencyKey, "$");

        public Task ClearSessionAsync()
        {
            try
            {
                SecureStorage.Remove(TokenKey);
            }
            catch
            {
                // Ignore secure storage clear errors
            }

            // Clears every entry in the default Preferences store, not only the keys listed above,
            // and that includes the fallback token copy.
            Preferences.Clear();
            return Task.CompletedTask;
        }

        public async Task<bool> IsLoggedInAsync()
        {
            // Only checks that a token exists; expiry is checked by IsTokenValidAsync.
            var token = await GetTokenAsync();
            return !string.IsNullOrEmpty(token);
        }

        public async Task<bool> IsTokenValidAsync()
        {
            var token = await GetTokenAsync();
            if (string.IsNullOrEmpty(token))
                return false;

            var expirationStr = Preferences.Get(ExpirationKey, string.Empty);
            if (string.IsNullOrEmpty(expirationStr))
                return false;

            // A stored UTC value parses back as Utc and compares directly with UtcNow; an
            // unparsable or past value yields false.
            if (DateTime.TryParse(expirationStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var expiration))
                return expiration > DateTime.UtcNow;

            return false;
        }
    }
}
