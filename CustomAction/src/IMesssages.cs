namespace CustomAction
{
    /// <summary>
    /// Where the custom actions send their log text and error boxes.
    /// </summary>
    public interface IMesssages
    {
        void LogMessage(string mesage);

        void ErrorMessageBox(string errorMessage);
    }
}
