using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using SbaCommon;

namespace SbaServiceCore
{
    /// <summary>
    /// This is the public interface that specifies the communication contract
    /// between the MEClient and this service.  All the functions that the service
    /// must implement appear here.
    /// </summary>
    [ServiceContract(Namespace = "Sba")]
    public interface IUninstallUnconfigure
    {
        /// <summary>
        /// Receives the commands to locally uninstall this app
        /// </summary>
        /// <param name="loginToken">login token needed to uninstall this app</param>
        /// <returns>status code - 0 if success</returns>
        [OperationContract]
        int Uninstall(string loginToken);
    }
}
