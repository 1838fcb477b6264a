using System.ServiceModel;
using System.ServiceModel.Web;

namespace SbaServiceCore.PlatformDetection
{
    /// <summary>
    /// This is the public interface that specifies the communication contract
    /// between the MEClient and this service.  All the functions that the service
    /// must implement appear here.
    /// </summary>
    [ServiceContract(Namespace = "Sba")]
    internal interface IPlatformDetection
    {
        /// <summary>
        /// Wildcard OPTIONS handler lets browsers complete CORS preflight before the POST calls.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void GetOptions();

        /// <summary>
        /// Takes no body; POST is used even though this only reads data, matching the other
        /// web-callable methods.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetSbaType", Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetSbaType();

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetLegacySbaPath", Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        string GetLegacySbaPath();
    }
}
