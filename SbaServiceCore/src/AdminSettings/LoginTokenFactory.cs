using System;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// Makes login tokens that are valid for the given lifetime.
    /// </summary>
    public class LoginTokenFactory : ILoginTokenFactory
    {
        private readonly TimeSpan _lifetime;

        public LoginTokenFactory(TimeSpan lifetime)
        {
            _lifetime = lifetime;
        }

        public ILoginToken GetLoginToken()
        {
            return new LoginToken(_lifetime);
        }
    }
}
