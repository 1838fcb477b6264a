using System.Runtime.Serialization;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// Answer of the IAdminUserSettings calls: a status code (0 for success) and, on success, a
    /// login token.
    /// </summary>
    [DataContract]
    public class AdminCallResponse
    {
        [DataMember]
        public int StatusCode { get; set; }

        [DataMember]
        public string LoginToken { get; set; }
    }
}
