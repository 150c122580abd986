/*
 * Sets the OAuth server options: tokens come from /token, access tokens last 30 minutes, and the
 * two providers check clients, grant tokens and issue refresh tokens.
 */
using System;
using GARDANIX.Web.Providers;
using Microsoft.Owin.Security.OAuth;

namespace GARDANIX.Web
{
    public static class AuthConfig
    {
        public static void Register()
        {
            OAuthAuthorizationServerModule.Options = new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = "/token",
                AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(30),
                Provider = new SimpleAuthorizationServerProvider(),
                RefreshTokenProvider = new SimpleRefreshTokenProvider()
            };
        }
    }
}
