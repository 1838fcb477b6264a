/*
 * Stores the admin password hash and the security answers as JSON through the file handler and
 * hands out login tokens to callers who prove the password. Each public call takes _lock, reads
 * the settings fresh from the file, checks the input and, on success, saves the settings and
 * registers a new token whose id goes back in the response. A token stays in _loginTokens until
 * logout or until it raises TokenInvalid, and an expiry then sends a LoginExpired event to the
 * WebSocket clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using SbaCommon;
using SbaCommon.Consts;
using SbaServiceCore.WebSocket;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// The admin password hash and security question answers, kept through the file handler, and
    /// the login tokens given out for them. One instance serves every call; status codes are
    /// ErrorCodes cast to int.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AdminUserSettings : IAdminUserSettings
    {
        /// <summary>
        /// Read on every call rather than cached, so a file that was cleared takes effect at once.
        /// </summary>
        private readonly IFileHandler _fileHandler;
        private readonly ILoginTokenFactory _loginTokenFactory;
        private readonly IEventWebSocket _eventWebSocket;
        /// <summary>
        /// Maps each token id to its token, holding only tokens that have not been logged out or
        /// invalidated.
        /// </summary>
        private readonly Dictionary<string, ILoginToken> _loginTokens = new Dictionary<string, ILoginToken>();
        /// <summary>
        /// Guards the token map and each load-check-save, because the service behavior lets calls
        /// run at the same time on the single instance.
        /// </summary>
        private readonly object _lock = new object();

        public AdminUserSettings(IFileHandler fileHandler, ILoginTokenFactory loginTokenFactory, IEventWebSocket eventWebSocket)
        {
            _fileHandler = fileHandler;
            _loginTokenFactory = loginTokenFactory;
            _eventWebSocket = eventWebSocket;
        }

        public void GetOptions()
        {
        }

        public bool IsAdminPasswordConfigured()
        {
            lock (_lock)
            {
                // A missing or cleared file loads with a null hash, so it reads as unconfigured.
                return LoadSettings().PasswordHash != null;
            }
        }

        public int[] GetSecurityQuestionIndexes()
        {
            lock (_lock)
            {
                // Only the indexes are returned; the answers stay stored.
                return LoadSettings().SecurityQuestionAnswers.Select(answer => answer.QuestionIndex).ToArray();
            }
        }

        public AdminCallResponse SetAdminPassword(string passwordHash, SecurityQuestionAnswer[] securityQuestionAnswers)
        {
            lock (_lock)
            {
                // The password can be set only once; after that, changes go through
                // ChangeAdminPassword or the reset.
                if (LoadSettings().PasswordHash != null)
                    return Failure(ErrorCodes.AdministrationIsConfigured);

                SaveSettings(passwordHash, securityQuestionAnswers);
                return Success(NewLoginToken());
            }
        }

        public AdminCallResponse ChangeAdminPassword(string oldPasswordHash, string newPasswordHash, SecurityQuestionAnswer[] securityQuestionAnswers)
        {
            lock (_lock)
            {
                var storedHash = LoadSettings().PasswordHash;
                // With no stored password every old hash fails, null included.
                if (storedHash == null || storedHash != oldPasswordHash)
                    return Failure(ErrorCodes.InvalidPassword);

                // The given answers replace the stored ones, and null leaves none.
                SaveSettings(newPasswordHash, securityQuestionAnswers);
                return Success(NewLoginToken());
            }
        }

        /// <summary>
        /// Every stored answer must be given with its question index.
        /// </summary>
        public AdminCallResponse ResetForgottenAdminPassword(string newPasswordHash, SecurityQuestionAnswer[] securityQuestionAnswers)
        {
            lock (_lock)
            {
                var settings = LoadSettings();
                if (settings.PasswordHash == null)
                    return Failure(ErrorCodes.AdministrationNotConfigured);

                var given = securityQuestionAnswers ?? new SecurityQuestionAnswer[0];
                // Each stored answer needs a given answer with the same index and the exact same
                // text, while order and extra answers don't matter. For example, stored
                // {1:"a",3:"b"} passes with {3:"b",2:"x",1:"a"} and fails with {1:"a"}. When
                // nothing is stored, All holds for any input.
                if (!settings.SecurityQuestionAnswers.All(stored => given.Any(answer => answer != null
                    && answer.QuestionIndex == stored.QuestionIndex && answer.Answer == stored.Answer)))
                    return Failure(ErrorCodes.InvalidSecurityQuestionAnswers);

                // The stored answers are kept, not the given ones.
                SaveSettings(newPasswordHash, settings.SecurityQuestionAnswers);
                return Success(NewLoginToken());
            }
        }

        /// <summary>
        /// The stored hash gives a new token, a valid token gives itself back.
        /// </summary>
        public AdminCallResponse Login(string passwordHashOrToken)
        {
            lock (_lock)
            {
                var storedHash = LoadSettings().PasswordHash;
                // The hash is tried before the token map, so the right hash always gets a fresh
                // token.
                if (storedHash != null && storedHash == passwordHashOrToken)
                    return Success(NewLoginToken());

                // The token is returned as it is, and its expiry is not renewed.
                if (IsLoginTokenValid(passwordHashOrToken))
                    return Success(passwordHashOrToken);

                return Failure(ErrorCodes.InvalidPassword);
            }
        }

        public int Logout(string loginToken)
        {
            ILoginToken token;
            lock (_lock)
            {
                // IsLoginTokenValid takes _lock again, which works because a Monitor lock is
                // reentrant on the same thread.
                if (!IsLoginTokenValid(loginToken))
                    return (int)ErrorCodes.InvalidLoginToken;

                token = _loginTokens[loginToken];
                _loginTokens.Remove(loginToken);
            }

            // Forgotten first, so that a logout sends no LoginExpired event.
            var disposable = token as IDisposable;
            if (disposable != null)
                disposable.Dispose();

            return (int)ErrorCodes.NoError;
        }

        public bool IsLoginTokenValid(string loginToken)
        {
            ILoginToken token;
            lock (_lock)
            {
                // Null is ruled out first because Dictionary throws on a null key, and a token can
                // expire by time while it is still in the map.
                return loginToken != null && _loginTokens.TryGetValue(loginToken, out token) && token.IsTokenValid();
            }
        }

        /// <summary>
        /// Forgets the password and the answers, so that the next install starts unconfigured.
        /// </summary>
        public void ClearSettings()
        {
            lock (_lock)
            {
                // An empty file loads like a missing one: no hash and no answers.
                _fileHandler.Save(string.Empty);
            }
        }

        private string NewLoginToken()
        {
            // Called only under _lock, from the public methods.
            var token = _loginTokenFactory.GetLoginToken();
            token.TokenInvalid += OnTokenInvalid;
            _loginTokens[token.Id] = token;
            return token.Id;
        }

        private void OnTokenInvalid(object sender, EventArgs e)
        {
            // Runs on whichever thread invalidates the token, such as a LoginToken's timer thread,
            // so it takes _lock itself.
            var token = (ILoginToken)sender;
            lock (_lock)
            {
                // False means Logout already removed the token, so no event is sent.
                if (!_loginTokens.Remove(token.Id))
                    return;
            }

            // Sent after leaving the lock, so other calls aren't held up while the event goes out;
            // the payload is the token id.
            _eventWebSocket.SendEvent(new EventWebSocketData(EventWebSocketData.EventType.LoginExpired, token.Id));
        }

        private static AdminCallResponse Success(string loginToken)
        {
            return new AdminCallResponse { StatusCode = (int)ErrorCodes.NoError, LoginToken = loginToken };
        }

        private static AdminCallResponse Failure(ErrorCodes errorCode)
        {
            // LoginToken stays null on failure.
            return new AdminCallResponse { StatusCode = (int)errorCode };
        }

        private StoredSettings LoadSettings()
        {
            var data = _fileHandler.Load();
            // Both null and empty give an empty answer array, so callers never get a null array.
            return string.IsNullOrEmpty(data)
                ? new StoredSettings { SecurityQuestionAnswers = new SecurityQuestionAnswer[0] }
                : Serializer.DeserializeFromJson<StoredSettings>(data);
        }

        private void SaveSettings(string passwordHash, SecurityQuestionAnswer[] securityQuestionAnswers)
        {
            _fileHandler.Save(Serializer.SerializeToJson(new StoredSettings
            {
                PasswordHash = passwordHash,
                SecurityQuestionAnswers = securityQuestionAnswers ?? new SecurityQuestionAnswer[0]
            }));
        }

        [DataContract]
        private class StoredSettings
        {
            [DataMember]
            public string PasswordHash { get; set; }

            [DataMember]
            public SecurityQuestionAnswer[] SecurityQuestionAnswers { get; set; }
        }
    }
}
