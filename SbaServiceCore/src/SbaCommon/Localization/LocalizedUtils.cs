/*
 * Looks up message text in the resources that belong to the LocalizedUtils type.
 */
using System.Globalization;
using System.Resources;

namespace SbaCommon.Localization
{
    public static class LocalizedUtils
    {
        private static readonly ResourceManager Messages = new ResourceManager(typeof(LocalizedUtils));

        /// <summary>
        /// The English text of the message.
        /// </summary>
        public static string GetMessage(LocalizedMessagesId id)
        {
            // Uses the enum member's name as the resource key and reads the invariant culture.
            return Messages.GetString(id.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
