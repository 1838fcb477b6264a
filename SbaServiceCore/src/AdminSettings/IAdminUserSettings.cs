using System.ServiceModel;
using System.ServiceModel.Web;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// This is the public interface that specifies the communication contract between the
    /// MeClientApp and this service.
    /// 
    /// These endpoints are provided on a WCF WebHttpBinding that provides web-callable services
    /// (i.e. http access to the web methods).
    /// 
    /// In order for the webHttp endpoint methods to be callable via javascript JSON calls
    /// each method needs to contain the following:
    /// 
    /// - Attribute tag denoting its http path and that is the entrypoint via forward proxy and for
    /// security the Method="POST" is needed due to the scripting engine denying data movement inside and outside the WebHttpBinding
    /// 
    /// e.g.:
    ///        [WebInvoke(UriTemplate = "finish", Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
    ///        void ProvisioningError();
    /// </summary>
    [ServiceContract(Namespace = "Sba")]
    public interface IAdminUserSettings
    {
        /// <summary>
        /// Answers CORS preflight OPTIONS requests for any path, so browser-hosted script can then
        /// POST to the JSON methods.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void GetOptions();

        [WebInvoke(UriTemplate="/IsAdminPasswordConfigured", Method="POST", ResponseFormat=WebMessageFormat.Json, BodyStyle=WebMessageBodyStyle.Bare)]
        [OperationContract]
        bool IsAdminPasswordConfigured();

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetSecurityQuestionIndexes", Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        int[] GetSecurityQuestionIndexes();

        /// <summary>
        /// WrappedRequest means the JSON body must be an object whose member names match the
        /// parameter names, for example passwordHash and securityQuestionAnswers.
        /// </summary>
        [WebInvoke(
            UriTemplate="/SetAdminPassword",
            Method="POST",
            ResponseFormat=WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        AdminCallResponse SetAdminPassword(
            string passwordHash,
            SecurityQuestionAnswer[] securityQuestionAnswers);

        /// <summary>
        /// The security question answers are sent along with the old and new password hashes.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            UriTemplate = "/ChangeAdminPassword",
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        AdminCallResponse ChangeAdminPassword(
            string oldPasswordHash,
            string newPasswordHash,
            SecurityQuestionAnswer[] securityQuestionAnswers);

        /// <summary>
        /// Needs no old password or login token; the security question answers are the only other
        /// input.
        /// </summary>
        [WebInvoke(
            UriTemplate = "/ResetForgottenAdminPassword",
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        AdminCallResponse ResetForgottenAdminPassword(
            string newPasswordHash,
            SecurityQuestionAnswer[] securityQuestionAnswers);

        /// <summary>
        /// Accepts either a password hash or an existing login token in the single
        /// passwordHashOrToken member.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            UriTemplate = "/Login",
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        AdminCallResponse Login(
            string passwordHashOrToken);

        /// <summary>
        /// Returns a status code instead of an AdminCallResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(
           UriTemplate = "/Logout",
            Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        int Logout(string loginToken);
    }
}
