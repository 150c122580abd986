/*
 * Works together with the authorization provider: CreateAsync runs when an access token is issued
 * for a ticket that carries as:client_id, and ReceiveAsync runs when a refresh token is presented,
 * before GrantRefreshToken. Only the hash of a token is stored, so the raw value is not kept in
 * the table.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using Microsoft.Owin.Security.Infrastructure;
using System;
using System.Threading.Tasks;

namespace GARDANIX.Web.Providers
{
    /// <summary>
    /// Hands out refresh tokens kept as RefreshTokens rows (under the hash of the token) for the client's
    /// RefreshTokenLifeTime, and takes each one back once.
    /// </summary>
    public class SimpleRefreshTokenProvider : IAuthenticationTokenProvider
    {
        public async Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            string clientid;
            // Without a client id, no refresh token is issued and the response carries none.
            if (!context.Ticket.Properties.Dictionary.TryGetValue("as:client_id", out clientid) || string.IsNullOrEmpty(clientid))
            {
                return;
            }

            var refreshTokenId = Guid.NewGuid().ToString("n");

            using (GardanixRepository repo = new GardanixRepository())
            {
                // The lifetime in seconds comes from the client row, e.g. RefreshTokenLifeTime 600
                // sets expiry ten minutes after issue.
                Client client = repo.FindClient(clientid);
                var token = new RefreshToken()
                {
                    Id = Helper.GetHash(refreshTokenId),
                    ClientId = clientid,
                    Subject = context.Ticket.Identity.Name,
                    IssuedUtc = DateTime.UtcNow,
                    ExpiresUtc = DateTime.UtcNow.AddSeconds(client.RefreshTokenLifeTime)
                };

                // The ticket times are set before it is serialized, so the stored ticket expires
                // together with its row.
                context.Ticket.Properties.IssuedUtc = token.IssuedUtc;
                context.Ticket.Properties.ExpiresUtc = token.ExpiresUtc;

                token.ProtectedTicket = context.SerializeTicket();

                // The raw id is handed out only when the row is saved; otherwise no refresh token
                // is issued.
                if (await repo.AddRefreshToken(token))
                {
                    context.SetToken(refreshTokenId);
                }
            }
        }

        public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            string hashedTokenId = Helper.GetHash(context.Token);

            using (GardanixRepository repo = new GardanixRepository())
            {
                var refreshToken = await repo.FindRefreshToken(hashedTokenId);

                if (refreshToken != null)
                {
                    context.DeserializeTicket(refreshToken.ProtectedTicket);
                    // Removing the row after it is read makes each token single-use; an unknown or
                    // used token leaves no ticket, so the refresh is refused.
                    await repo.RemoveRefreshToken(hashedTokenId);
                }
            }
        }
    }
}
