// Stand-in for the OWIN OAuth bearer server (Microsoft.Owin.Security.OAuth of Katana), which is not served and
// needs OWIN: an IHttpModule that serves POST /token (grant_type password and refresh_token, form-encoded, with
// client_id) through the application's provider classes, and turns "Authorization: Bearer <token>" into
// HttpContext.User. Only the provider types and members the application's providers use. Access tokens and the
// tickets kept with refresh tokens are signed with HMAC-SHA256 under a random key kept in App_Data.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        private const string IssuedKey = ".issued";
        private const string ExpiresKey = ".expires";

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Dictionary { get; private set; }

        public DateTimeOffset? IssuedUtc { get { return Get(IssuedKey); } set { Set(IssuedKey, value); } }

        public DateTimeOffset? ExpiresUtc { get { return Get(ExpiresKey); } set { Set(ExpiresKey, value); } }

        private DateTimeOffset? Get(string key)
        {
            string value;
            DateTimeOffset time;
            return Dictionary.TryGetValue(key, out value) && DateTimeOffset.TryParseExact(value, "r", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time) ? time : (DateTimeOffset?)null;
        }

        private void Set(string key, DateTimeOffset? value)
        {
            if (value.HasValue)
                Dictionary[key] = value.Value.ToString("r", CultureInfo.InvariantCulture);
            else
                Dictionary.Remove(key);
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties(null);
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public interface IAuthenticationTokenProvider
    {
        Task CreateAsync(AuthenticationTokenCreateContext context);
        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }

    public class AuthenticationTokenCreateContext
    {
        internal AuthenticationTokenCreateContext(AuthenticationTicket ticket)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; private set; }
        public string Token { get; private set; }

        public void SetToken(string token)
        {
            Token = token;
        }

        public string SerializeTicket()
        {
            return TicketFormat.RefreshTicket.Protect(Ticket);
        }
    }

    public class AuthenticationTokenReceiveContext
    {
        internal AuthenticationTokenReceiveContext(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
        public AuthenticationTicket Ticket { get; private set; }

        public void DeserializeTicket(string protectedData)
        {
            Ticket = TicketFormat.RefreshTicket.Unprotect(protectedData);
        }
    }

    /// <summary>A ticket as "payload.signature" (base64url), signed for one purpose with HMAC-SHA256.</summary>
    internal class TicketFormat
    {
        public static readonly TicketFormat AccessToken = new TicketFormat("access_token");
        public static readonly TicketFormat RefreshTicket = new TicketFormat("refresh_ticket");
        private static readonly Lazy<byte[]> key = new Lazy<byte[]>(LoadKey, LazyThreadSafetyMode.ExecutionAndPublication);
        private readonly string purpose;

        private TicketFormat(string purpose)
        {
            this.purpose = purpose;
        }

        public string Protect(AuthenticationTicket ticket)
        {
            byte[] payload;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(ticket.Identity.AuthenticationType);
                var claims = ticket.Identity.Claims.ToList();
                writer.Write(claims.Count);
                foreach (var claim in claims)
                {
                    // Only each claim's type and value are written, so Unprotect gives claims the
                    // default value type and issuer, and an identity with the default name and
                    // role claim types, unlike Katana's ticket serializer, which keeps all of
                    // these.
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                }
                writer.Write(ticket.Properties.Dictionary.Count);
                foreach (var property in ticket.Properties.Dictionary)
                {
                    writer.Write(property.Key);
                    writer.Write(property.Value ?? "");
                }
                writer.Flush();
                payload = stream.ToArray();
            }
            return Encode(payload) + "." + Encode(Sign(payload));
        }

        /// <summary>The ticket, or null when the text is not one this server signed for this purpose.</summary>
        public AuthenticationTicket Unprotect(string protectedText)
        {
            try
            {
                var parts = protectedText.Split('.');
                var payload = Decode(parts[0]);
                var signature = Decode(parts[1]);
                var expected = Sign(payload);
                var difference = parts.Length ^ 2 | signature.Length ^ expected.Length;
                for (int i = 0; i < expected.Length && i < signature.Length; i++)
                    difference |= signature[i] ^ expected[i];
                if (difference != 0)
                    return null;
                using (var reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8))
                {
                    var authenticationType = reader.ReadString();
                    var claims = new List<Claim>();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        claims.Add(new Claim(reader.ReadString(), reader.ReadString()));
                    var properties = new Dictionary<string, string>();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        properties[reader.ReadString()] = reader.ReadString();
                    return new AuthenticationTicket(new ClaimsIdentity(claims, authenticationType), new AuthenticationProperties(properties));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private byte[] Sign(byte[] payload)
        {
            using (var hmac = new HMACSHA256(key.Value))
            {
                var purposeBytes = Encoding.UTF8.GetBytes(purpose + "\n");
                hmac.TransformBlock(purposeBytes, 0, purposeBytes.Length, null, 0);
                hmac.TransformFinalBlock(payload, 0, payload.Length);
                return hmac.Hash;
            }
        }

        private static byte[] LoadKey()
        {
            var path = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "TokenSigning.key");
            if (!File.Exists(path))
            {
                var newKey = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(newKey);
                try
                {
                    using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                        file.Write(newKey, 0, newKey.Length);
                }
                catch (IOException)
                {
                    // another process wrote it first
                }
            }
            var stored = File.ReadAllBytes(path);
            if (stored.Length < 32)
                throw new InvalidOperationException("The token signing key " + path + " is too short.");
            return stored;
        }

        private static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Decode(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";
    }

    public abstract class BaseValidatingContext
    {
        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = null;
            return true;
        }

        public void SetError(string error, string errorDescription)
        {
            IsValidated = false;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    public abstract class BaseValidatingTicketContext : BaseValidatingContext
    {
        protected BaseValidatingTicketContext(AuthenticationTicket ticket)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        private readonly NameValueCollection parameters;

        internal OAuthValidateClientAuthenticationContext(NameValueCollection parameters)
        {
            this.parameters = parameters;
        }

        public string ClientId { get; private set; }

        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = parameters["client_id"];
            clientSecret = parameters["client_secret"];
            ClientId = string.IsNullOrEmpty(clientId) ? null : clientId;
            return ClientId != null;
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingTicketContext
    {
        internal OAuthGrantResourceOwnerCredentialsContext(string clientId, string userName, string password)
            : base(null)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
        }

        public string ClientId { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    public class OAuthGrantRefreshTokenContext : BaseValidatingTicketContext
    {
        internal OAuthGrantRefreshTokenContext(string clientId, AuthenticationTicket ticket)
            : base(ticket)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            // Unlike Katana, whose default accepts a refresh grant that carries an authenticated
            // identity, this default validates nothing, so InvokeTokenEndpointAsync answers
            // invalid_grant to every refresh_token request unless the provider overrides this
            // method and calls Validated.
            return Task.FromResult<object>(null);
        }
    }

    public class OAuthAuthorizationServerOptions
    {
        public string TokenEndpointPath { get; set; }
        /// <summary>
        /// Left unset this is TimeSpan.Zero, unlike Katana's default of 20 minutes; then ExpiresUtc
        /// equals IssuedUtc and expires_in is 0, so AuthenticateBearer, which needs ExpiresUtc
        /// later than now, accepts no token, and the refresh ticket copied from the same properties
        /// is refused by the refresh_token grant unless the refresh provider moves its ExpiresUtc.
        /// </summary>
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public IAuthenticationTokenProvider RefreshTokenProvider { get; set; }
    }

    /// <summary>The token endpoint and the bearer authentication, in the ASP.NET pipeline (system.web/httpModules).</summary>
    public class OAuthAuthorizationServerModule : IHttpModule
    {
        /// <summary>Set at start; the module does nothing until then.</summary>
        public static OAuthAuthorizationServerOptions Options { get; set; }

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => ServeTokenEndpoint((HttpApplication)sender);
            application.AuthenticateRequest += (sender, e) => AuthenticateBearer(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private static void ServeTokenEndpoint(HttpApplication application)
        {
            var options = Options;
            var request = application.Context.Request;
            // Plain HTTP requests are served too, whereas Katana's token endpoint passes them by
            // unless AllowInsecureHttp is set, an option this stub does not have.
            if (options == null || request.HttpMethod != "POST"
                || !string.Equals(request.AppRelativeCurrentExecutionFilePath, "~" + options.TokenEndpointPath, StringComparison.OrdinalIgnoreCase))
                return;

            // The body is read as Katana reads it, past ASP.NET's request validation (a password may hold "<").
            NameValueCollection form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            var status = 200;
            Dictionary<string, object> body;
            try
            {
                // The providers' awaits must not come back to the request's synchronization context.
                body = Task.Run(() => InvokeTokenEndpointAsync(options, form)).GetAwaiter().GetResult();
                status = body.ContainsKey("error") ? 400 : 200;
            }
            catch (Exception ex)
            {
                status = 500;
                body = new Dictionary<string, object> { { "error", "server_error" }, { "error_description", ex.Message } };
            }

            var response = application.Context.Response;
            response.Clear();
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Write(new JavaScriptSerializer().Serialize(body));
            application.CompleteRequest();
        }

        private static async Task<Dictionary<string, object>> InvokeTokenEndpointAsync(OAuthAuthorizationServerOptions options, NameValueCollection form)
        {
            var clientContext = new OAuthValidateClientAuthenticationContext(form);
            await options.Provider.ValidateClientAuthentication(clientContext);
            if (!clientContext.IsValidated)
                return Error(clientContext, "invalid_client");

            BaseValidatingTicketContext grant;
            switch (form["grant_type"])
            {
                case "password":
                    grant = new OAuthGrantResourceOwnerCredentialsContext(clientContext.ClientId, form["username"], form["password"]);
                    await options.Provider.GrantResourceOwnerCredentials((OAuthGrantResourceOwnerCredentialsContext)grant);
                    break;
                case "refresh_token":
                    var receiveContext = new AuthenticationTokenReceiveContext(form["refresh_token"]);
                    if (options.RefreshTokenProvider != null && !string.IsNullOrEmpty(receiveContext.Token))
                        await options.RefreshTokenProvider.ReceiveAsync(receiveContext);
                    var ticket = receiveContext.Ticket;
                    if (ticket == null || !(ticket.Properties.ExpiresUtc > DateTimeOffset.UtcNow))
                        return Error(null, "invalid_grant");
                    grant = new OAuthGrantRefreshTokenContext(clientContext.ClientId, ticket);
                    await options.Provider.GrantRefreshToken((OAuthGrantRefreshTokenContext)grant);
                    break;
                default:
                    return Error(null, "unsupported_grant_type");
            }
            if (!grant.IsValidated || grant.Ticket == null)
                return Error(grant, "invalid_grant");

            var issued = DateTimeOffset.UtcNow;
            var accessTicket = new AuthenticationTicket(grant.Ticket.Identity, new AuthenticationProperties(new Dictionary<string, string>(grant.Ticket.Properties.Dictionary)));
            accessTicket.Properties.IssuedUtc = issued;
            accessTicket.Properties.ExpiresUtc = issued + options.AccessTokenExpireTimeSpan;
            var body = new Dictionary<string, object>
            {
                { "access_token", TicketFormat.AccessToken.Protect(accessTicket) },
                { "token_type", "bearer" },
                { "expires_in", (long)options.AccessTokenExpireTimeSpan.TotalSeconds }
            };
            if (options.RefreshTokenProvider != null)
            {
                var createContext = new AuthenticationTokenCreateContext(new AuthenticationTicket(grant.Ticket.Identity, new AuthenticationProperties(new Dictionary<string, string>(accessTicket.Properties.Dictionary))));
                await options.RefreshTokenProvider.CreateAsync(createContext);
                if (createContext.Token != null)
                    body["refresh_token"] = createContext.Token;
            }
            return body;
        }

        private static Dictionary<string, object> Error(BaseValidatingContext context, string defaultError)
        {
            var body = new Dictionary<string, object> { { "error", context != null && context.Error != null ? context.Error : defaultError } };
            if (context != null && context.ErrorDescription != null)
                body["error_description"] = context.ErrorDescription;
            return body;
        }

        private static void AuthenticateBearer(HttpContext context)
        {
            var header = context.Request.Headers["Authorization"];
            if (Options == null || header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return;
            var ticket = TicketFormat.AccessToken.Unprotect(header.Substring("Bearer ".Length).Trim());
            if (ticket == null || !(ticket.Properties.ExpiresUtc > DateTimeOffset.UtcNow))
                return;
            var principal = new ClaimsPrincipal(ticket.Identity);
            context.User = principal;
            Thread.CurrentPrincipal = principal;
        }
    }
}
