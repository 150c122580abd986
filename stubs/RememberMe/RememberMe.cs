// Replacement for Ocp.Authorization.RememberMe (unknown vendor, not to be had): the repository and token
// contracts that GardanixRepository implements, and the manager that reads the remember-me cookie
// ("RememberMe" = "<user id>:<token>") and checks it against the token stored for that user and address.
using System;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace Ocp.Authorization.RememberMe
{
    public interface IRememberMeToken
    {
        string UserId { get; set; }
        string IpAddress { get; set; }
        string Token { get; set; }
        DateTime TimeModified { get; set; }
    }

    public interface IRememberMeRepository
    {
        void AddOrUpdateRememberMeToken(IRememberMeToken tokenInfo);
        IRememberMeToken FindRememberMeTokenBy(string userId, string ipAddress);
        IRememberMeToken CreateRememberMeToken();
    }

    public class RememberMeManager
    {
        public const string CookieName = "RememberMe";
        private static readonly RememberMeManager instance = new RememberMeManager();

        public static RememberMeManager Instance { get { return instance; } }

        /// <summary>Creates the repository that holds the tokens; set at start.</summary>
        public Func<IRememberMeRepository> RepositoryFactory { get; set; }

        public bool CheckEnabled(HttpRequestMessage request)
        {
            return RepositoryFactory != null && ReadCookie(request) != null;
        }

        public void FetchTokenInfo(HttpRequestMessage request, out string id, out string token)
        {
            id = null;
            token = null;
            var cookie = ReadCookie(request);
            var separator = cookie == null ? -1 : cookie.IndexOf(':');
            if (separator <= 0 || RepositoryFactory == null)
                return;
            var userId = cookie.Substring(0, separator);
            var cookieToken = cookie.Substring(separator + 1);
            var repository = RepositoryFactory();
            try
            {
                var stored = repository.FindRememberMeTokenBy(userId, ClientAddress(request));
                if (stored != null && stored.Token == cookieToken)
                {
                    id = userId;
                    token = cookieToken;
                }
            }
            finally
            {
                (repository as IDisposable)?.Dispose();
            }
        }

        private static string ReadCookie(HttpRequestMessage request)
        {
            var pair = request.Headers.Where(h => h.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                .SelectMany(h => h.Value).SelectMany(v => v.Split(';')).Select(c => c.Trim())
                .FirstOrDefault(c => c.StartsWith(CookieName + "="));
            return pair == null ? null : Uri.UnescapeDataString(pair.Substring(CookieName.Length + 1));
        }

        private static string ClientAddress(HttpRequestMessage request)
        {
            object context;
            return request.Properties.TryGetValue("MS_HttpContext", out context) ? ((HttpContextBase)context).Request.UserHostAddress : null;
        }
    }
}
