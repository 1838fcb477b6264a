// Stand-in for the Windows Installer API (Microsoft.Deployment.WindowsInstaller): Windows Installer
// is the host that loads the custom actions and hands them a Session, and it can't run here. This
// holds only the members that the custom actions call: a Session keeps the properties it is given,
// and its log and messages go to standard output.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Marks a method that the installer calls by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public enum ActionResult
    {
        Success,
        Failure
    }

    public enum InstallMessage
    {
        Error
    }

    public enum MessageButtons
    {
        OK
    }

    public enum MessageIcon
    {
        Error
    }

    public enum MessageDefaultButton
    {
        Button1
    }

    /// <summary>
    /// Text that the installer formats and shows.
    /// </summary>
    public class Record
    {
        public string FormatString { get; set; }
    }

    /// <summary>
    /// The "Key=Value;Key=Value" text that a deferred action receives as the CustomActionData property.
    /// </summary>
    public class CustomActionData
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public CustomActionData(string data)
        {
            foreach (var pair in (data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var keyAndValue = pair.Split(new[] { '=' }, 2);
                _values[keyAndValue[0]] = keyAndValue.Length > 1 ? keyAndValue[1] : string.Empty;
            }
        }

        public string this[string key]
        {
            get { return _values[key]; }
        }
    }

    /// <summary>
    /// The installer session of a running custom action. A property that was never set reads as
    /// an empty string.
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public string this[string property]
        {
            get
            {
                string value;
                return _properties.TryGetValue(property, out value) ? value : string.Empty;
            }
            set { _properties[property] = value; }
        }

        public CustomActionData CustomActionData
        {
            get { return new CustomActionData(this["CustomActionData"]); }
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        public void Message(InstallMessage messageType, Record record, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            Console.WriteLine(messageType + " box: " + record.FormatString);
        }
    }
}
