/*
 * Backs the OAuth token endpoint with the repository. ValidateClientAuthentication checks the
 * client before either grant runs; GrantResourceOwnerCredentials turns a valid user into a ticket
 * with name and role claims plus the client id; GrantRefreshToken accepts a refresh ticket only
 * for the client it was issued to. The as:client_id property written here is read back by the
 * refresh token provider and by GrantRefreshToken. Each method opens and disposes its own
 * repository.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace GARDANIX.Web.Providers
{
    /// <summary>
    /// Validates the client of a token request and grants tokens for a user name and password, or for a refresh token.
    /// </summary>
    public class SimpleAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            string clientId;
            string clientSecret;
            Client client = null;

            // Reads client_id and client_secret from the form body, and sets context.ClientId when
            // the form holds one.
            context.TryGetFormCredentials(out clientId, out clientSecret);

            if (context.ClientId == null)
            {
                context.SetError("invalid_clientId", "ClientId should be sent.");
                return Task.FromResult<object>(null);
            }

            using (GardanixRepository repo = new GardanixRepository())
            {
                client = repo.FindClient(context.ClientId);
            }

            if (client == null)
            {
                context.SetError("invalid_clientId", string.Format("Client '{0}' is not registered in the system.", context.ClientId));
                return Task.FromResult<object>(null);
            }

            // Only NativeConfidential clients must send a secret, which is checked against the
            // stored hash of the value sent; other client types pass on the id alone.
            if (client.ApplicationType == ApplicationTypes.NativeConfidential)
            {
                if (string.IsNullOrWhiteSpace(clientSecret))
                {
                    context.SetError("invalid_clientId", "Client secret should be sent.");
                    return Task.FromResult<object>(null);
                }
                if (client.Secret != Helper.GetHash(clientSecret))
                {
                    context.SetError("invalid_clientId", "Client secret is invalid.");
                    return Task.FromResult<object>(null);
                }
            }

            // The active check comes after the secret check, so an inactive confidential client
            // that sends a wrong secret is told the secret is invalid.
            if (!client.Active)
            {
                context.SetError("invalid_clientId", "Client is inactive.");
                return Task.FromResult<object>(null);
            }

            context.Validated();
            return Task.FromResult<object>(null);
        }

        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            using (GardanixRepository repo = new GardanixRepository())
            {
                // A null user means a wrong name or a wrong password; the message does not say
                // which.
                ApplicationUser user = await repo.ValidateUserAsync(context.UserName, context.Password);
                if (user == null)
                {
                    context.SetError("invalid_grant", "The user name or password is incorrect.");
                    return;
                }

                var identity = new ClaimsIdentity(OAuthDefaults.AuthenticationType);
                identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
                // Each role of the user becomes a role claim, so role checks work on the token
                // itself.
                foreach (string role in await repo.GetUserRole(user.Id))
                {
                    identity.AddClaim(new Claim(ClaimTypes.Role, role));
                }

                // The client id goes into the ticket properties; the refresh token provider needs
                // it to issue a refresh token, and GrantRefreshToken compares it later.
                var props = new AuthenticationProperties(new Dictionary<string, string>
                {
                    { "as:client_id", context.ClientId }
                });
                context.Validated(new AuthenticationTicket(identity, props));
            }
        }

        public override Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            string originalClient;
            // A ticket without the property gives null, which does not match the validated client
            // id, so the refresh is refused.
            context.Ticket.Properties.Dictionary.TryGetValue("as:client_id", out originalClient);

            if (originalClient != context.ClientId)
            {
                context.SetError("invalid_clientId", "Refresh token is issued to a different clientId.");
                return Task.FromResult<object>(null);
            }

            // The ticket is passed on unchanged, so the claims and roles stay as they were when
            // first granted.
            context.Validated(context.Ticket);
            return Task.FromResult<object>(null);
        }
    }
}
