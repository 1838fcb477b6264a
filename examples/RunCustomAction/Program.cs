using System;
using CustomAction;
using Microsoft.Deployment.WindowsInstaller;

namespace RunCustomAction
{
    /// <summary>
    /// Does the installer's part: makes a session holding the given properties and calls the custom
    /// action by name. The session prints its log and error boxes.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var action = args.Length > 0 ? typeof(CustomActions).GetMethod(args[0]) : null;
            if (action == null)
            {
                Console.WriteLine("usage: RunCustomAction.exe ACTION [NAME=VALUE ...]");
                return 2;
            }

            var session = new Session();
            for (var i = 1; i < args.Length; i++)
            {
                var separator = args[i].IndexOf('=');
                session[args[i].Substring(0, separator)] = args[i].Substring(separator + 1);
            }

            var result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine("ActionResult: " + result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
