using System.ServiceModel;
using SbaCommon;
using System.ServiceModel.Web;

namespace SbaServiceCore.UiEventLogger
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
    public interface IEventLogging
    {
        /// <summary>
        /// Wildcard OPTIONS handler for CORS preflight from the user interface script.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void GetOptions();

        /// <summary>
        /// With no UriTemplate, WCF uses the method name as the path. The wrapped JSON body needs
        /// members named messageType, message, functionName, file and line.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json)]
        void LogEvent(string messageType, string message, string functionName, string file, int line);
    }
}
