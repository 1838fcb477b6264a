namespace SbaCommon.Localization
{
    /// <summary>
    /// Names of the messages in LocalizedUtils.resx.
    /// </summary>
    public enum LocalizedMessagesId
    {
        PasswordDecryptionError,
        EncryptionStringNullOrEmpty,
        UnconfigureFailure
    }
}
