using System.Runtime.Serialization;

namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// The answer to the security question with the given index.
    /// </summary>
    [DataContract]
    public class SecurityQuestionAnswer
    {
        [DataMember]
        public int QuestionIndex { get; set; }

        [DataMember]
        public string Answer { get; set; }
    }
}
