// Replacement for Ocp.Authorization.RememberMe (unknown vendor, not to be had): the repository and token
// contracts that GardanixRepository implements.
using System;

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
}
