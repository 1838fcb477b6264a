namespace SbaCommon.Consts
{
    /// <summary>
    /// Results of the custom actions and status codes of the service, which sends them cast to int.
    /// </summary>
    public enum ErrorCodes
    {
        NoError = 0,
        AdministrationIsConfigured,
        AdministrationNotConfigured,
        SbaServiceFailed,
        FormResultNoResultIntialValue,
        FormResultServiceDisconnected,
        PasswordDecryptionError,
        EncStrNullOrEmpty,
        InvalidPassword,
        InvalidLoginToken,
        InvalidSecurityQuestionAnswers
    }
}
