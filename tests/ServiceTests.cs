/*
 * Tests for the admin settings, both when called directly and when served on named pipes to the
 * uninstall custom action. Every password is sent as the hex SHA-256 string from Hash, never as
 * plain text. AdminUserSettingsTests give each test its own settings file in the program data
 * folder and delete it on Dispose. ServiceFixture opens both pipe hosts once over a single
 * settings object. UninstallUnconfigureTests run the action against those hosts and then check
 * that shared object and its file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using SbaCommon.Consts;
using SbaServiceCore;
using SbaServiceCore.AdminSettings;
using SbaServiceCore.Helpers;
using SbaServiceCore.WebSocket;
using Xunit;

namespace Sba.Tests
{
    /// <summary>
    /// Tests in the same named collection are not run in parallel by xUnit, which matters here
    /// because they all share EventWebSocket.Instance.
    /// </summary>
    [Collection("EventWebSocket")]
    public class AdminUserSettingsTests : IDisposable
    {
        /// <summary>
        /// Question indexes are 2 and 5; PasswordRules passes these in reverse order and expects
        /// success, so matching does not depend on order.
        /// </summary>
        private static readonly SecurityQuestionAnswer[] Answers =
        {
            new SecurityQuestionAnswer { QuestionIndex = 2, Answer = "blue" },
            new SecurityQuestionAnswer { QuestionIndex = 5, Answer = "Rex" }
        };

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own file and starts
        /// unconfigured.
        /// </summary>
        private readonly string _fileName = Guid.NewGuid() + ".json";

        public void Dispose()
        {
            File.Delete(Path.Combine(Consts.SbaProgramDataFolder, _fileName));
        }

        /// <summary>
        /// The lowercase hex SHA-256 that LoginHelper sends for a password.
        /// </summary>
        public static string Hash(string password)
        {
            // The UTF-8 bytes give a 32-byte digest, and each byte becomes two lowercase hex
            // digits, so the result is always 64 characters.
            return string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }

        private AdminUserSettings NewSettings(TimeSpan tokenLifetime)
        {
            return new AdminUserSettings(new FileHandler(_fileName), new LoginTokenFactory(tokenLifetime), EventWebSocket.Instance);
        }

        [Fact]
        public void PasswordRules()
        {
            var settings = NewSettings(TimeSpan.FromMinutes(5));
            Assert.False(settings.IsAdminPasswordConfigured());
            Assert.Equal((int)ErrorCodes.NoError, settings.SetAdminPassword(Hash("one"), Answers).StatusCode);

            // Once a password is set, SetAdminPassword refuses to overwrite it even with valid
            // answers.
            Assert.Equal((int)ErrorCodes.AdministrationIsConfigured, settings.SetAdminPassword(Hash("two"), Answers).StatusCode);
            Assert.Equal((int)ErrorCodes.InvalidPassword, settings.ChangeAdminPassword(Hash("two"), Hash("three"), Answers).StatusCode);
            Assert.Equal((int)ErrorCodes.InvalidPassword, settings.Login(Hash("two")).StatusCode);
            // The indexes come back in the order the answers were given.
            Assert.Equal(new[] { 2, 5 }, settings.GetSecurityQuestionIndexes());

            // The index is right but the answer is wrong; the login that follows shows the old
            // password is still in place.
            var wrongAnswer = new[] { Answers[0], new SecurityQuestionAnswer { QuestionIndex = 5, Answer = "Max" } };
            Assert.Equal((int)ErrorCodes.InvalidSecurityQuestionAnswers, settings.ResetForgottenAdminPassword(Hash("four"), wrongAnswer).StatusCode);
            Assert.Equal((int)ErrorCodes.NoError, settings.Login(Hash("one")).StatusCode);

            Assert.Equal((int)ErrorCodes.NoError, settings.ResetForgottenAdminPassword(Hash("four"), Answers.Reverse().ToArray()).StatusCode);
            Assert.Equal((int)ErrorCodes.InvalidPassword, settings.Login(Hash("one")).StatusCode);
            // A fresh instance over the same file accepts the new password, so the reset was saved
            // to disk and not just held in memory.
            Assert.Equal((int)ErrorCodes.NoError, NewSettings(TimeSpan.FromMinutes(5)).Login(Hash("four")).StatusCode);
        }

        [Fact]
        public void LoginByTokenUntilLogout()
        {
            var settings = NewSettings(TimeSpan.FromMinutes(5));
            var token = settings.SetAdminPassword(Hash("one"), Answers).LoginToken;

            // The token from SetAdminPassword is accepted by Login, which returns that same token.
            var login = settings.Login(token);
            Assert.Equal((int)ErrorCodes.NoError, login.StatusCode);
            Assert.Equal(token, login.LoginToken);

            Assert.Equal((int)ErrorCodes.NoError, settings.Logout(token));
            // A token that was logged out is rejected like a bad password, while a second Logout
            // reports InvalidLoginToken.
            Assert.Equal((int)ErrorCodes.InvalidPassword, settings.Login(token).StatusCode);
            Assert.Null(settings.Login(token).LoginToken);
            Assert.Equal((int)ErrorCodes.InvalidLoginToken, settings.Logout(token));
        }

        [Fact]
        public void ExpiredTokenIsSentAsLoginExpired()
        {
            // The 500 ms lifetime lets the expiry happen while the test is still waiting for it.
            var settings = NewSettings(TimeSpan.FromMilliseconds(500));
            var received = new BlockingCollection<string>();
            // The socket is connected before the token is created, so the LoginExpired event
            // cannot be sent before anyone is listening.
            using (EventWebSocketFixture.Connect(received))
            {
                var token = settings.SetAdminPassword(Hash("one"), Answers).LoginToken;

                Assert.Equal("{\"Payload\":\"" + token + "\",\"Type\":\"LoginExpired\"}", EventWebSocketFixture.Next(received));
                Assert.False(settings.IsLoginTokenValid(token));
            }
        }
    }

    /// <summary>
    /// The service's classes served on their pipes, once: Mono's pipe listener can't serve an
    /// address again after its host was closed.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public readonly string FileName = Guid.NewGuid() + ".json";
        public readonly AdminUserSettings Settings;
        private readonly ServiceHost _adminHost;
        private readonly ServiceHost _uninstallHost;

        public ServiceFixture()
        {
            // Both endpoints share this one Settings object, so tests can check directly what the
            // uninstall action changed.
            Settings = new AdminUserSettings(new FileHandler(FileName), new LoginTokenFactory(TimeSpan.FromMinutes(5)), EventWebSocket.Instance);
            _adminHost = new ServiceHost(Settings);
            _adminHost.AddServiceEndpoint(typeof(IAdminUserSettings), AdminUserSettingsPipeConsts.GetBinding(), AdminUserSettingsPipeConsts.Address);
            _uninstallHost = new ServiceHost(new UninstallUnconfigure(Settings));
            _uninstallHost.AddServiceEndpoint(typeof(IUninstallUnconfigure), UninstallUnconfigureConsts.GetBinding(), UninstallUnconfigureConsts.Address);
            // Both hosts are opened only after their endpoints have been added.
            _adminHost.Open();
            _uninstallHost.Open();
        }

        public void Dispose()
        {
            _adminHost.Close();
            _uninstallHost.Close();
        }
    }

    /// <summary>
    /// The uninstall custom action against the service.
    /// </summary>
    public class UninstallUnconfigureTests : IClassFixture<ServiceFixture>, IDisposable
    {
        private readonly string _file;
        private readonly AdminUserSettings _settings;

        public UninstallUnconfigureTests(ServiceFixture service)
        {
            _file = Path.Combine(Consts.SbaProgramDataFolder, service.FileName);
            _settings = service.Settings;
            // The fixture lives across the class's tests, so any file left by an earlier test is
            // removed first.
            File.Delete(_file);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        private static ActionResult Uninstall(string password, out string output)
        {
            // In Windows Installer, UILevel 2 means no user interface.
            return CustomActionsTests.Run(CustomActions.UninstallUnconfigure, out output, "PASSWORD=" + password, "UILevel=2");
        }

        /// <summary>
        /// Mono's pipe listener can reset a connection that follows another at once (README), which
        /// fails the action before the service has changed anything: it is then run again, a little
        /// later each time.
        /// </summary>
        private static ActionResult UninstallUntilSuccess(string password)
        {
            string output;
            var result = ActionResult.Failure;
            // There are at most 30 attempts, waiting 0, 100, …, 2900 ms before each, which is
            // about 43.5 s in the worst case.
            for (var attempt = 0; attempt < 30 && result != ActionResult.Success; attempt++)
            {
                Thread.Sleep(attempt * 100);
                result = Uninstall(password, out output);
            }

            return result;
        }

        [Fact]
        public void UninstallWithoutPasswordRunsServiceUninstall()
        {
            // With no password configured, an empty password is enough.
            Assert.Equal(ActionResult.Success, UninstallUntilSuccess(""));
            // Uninstall saved the cleared settings.
            Assert.Equal(string.Empty, File.ReadAllText(_file));
        }

        [Fact]
        public void UninstallWithRightPasswordClearsSettings()
        {
            // Null security answers are accepted here.
            _settings.SetAdminPassword(AdminUserSettingsTests.Hash("secret"), null);

            Assert.Equal(ActionResult.Success, UninstallUntilSuccess("secret"));
            Assert.False(_settings.IsAdminPasswordConfigured());
        }

        [Fact]
        public void UninstallWithWrongPasswordFailsSilently()
        {
            _settings.SetAdminPassword(AdminUserSettingsTests.Hash("secret"), null);

            string output;
            // Only one attempt is made, since this run is expected to fail and a retry would only
            // repeat that failure.
            Assert.Equal(ActionResult.Failure, Uninstall("wrong", out output));
            // Failing silently means no message box text shows up in the captured output.
            Assert.DoesNotContain("box:", output);
            Assert.True(_settings.IsAdminPasswordConfigured());
        }
    }
}
