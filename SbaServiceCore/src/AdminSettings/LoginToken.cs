using System;
using System.Threading;
using SbaCommon;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// A token with a new random Id, valid until it is disposed (logout) or its lifetime has
    /// passed. TokenInvalid is raised once, at whichever comes first.
    /// </summary>
    public class LoginToken : Disposable, ILoginToken
    {
        private readonly DateTime _expires;
        private readonly Timer _expiryTimer;
        private volatile bool _invalid;

        public LoginToken(TimeSpan lifetime)
        {
            Id = Guid.NewGuid().ToString();
            _expires = DateTime.UtcNow + lifetime;
            _expiryTimer = new Timer(state => Dispose(), null, lifetime, Timeout.InfiniteTimeSpan);
        }

        public string Id { get; private set; }

        public event EventHandler TokenInvalid;

        public bool IsTokenValid()
        {
            return !_invalid && DateTime.UtcNow < _expires;
        }

        public override void DisposeManaged()
        {
            _invalid = true;
            _expiryTimer.Dispose();

            var handler = TokenInvalid;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
