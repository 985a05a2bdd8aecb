// Stand-in for the ValneLix platform's activity base: it takes the arguments and writes the log, the parameters and the result to the console.
using System.Diagnostics;
using System.Reflection;
using Snow.ValneLix.Activity;

namespace Snow.ValneLix.Activity
{
    public enum RequestActionStatus { COMPLETED, FAILED }
}

namespace Snow.ValneLix.Activities
{
    public abstract class Activity
    {
        public static int ActivityId { get; set; }

        static HashSet<string> given = new();

        static PropertyInfo[] Parameters(Type activity) => activity.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);

        protected static bool Initiate(string[] args, string location, Type activity)
        {
            foreach (var arg in args)
            {
                var pair = arg.Split('=', 2);
                var property = activity.GetProperty(pair[0], BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (property == null)
                {
                    Log(EventLogEntryType.Error, "Unknown argument: " + arg, activity);
                    return false;
                }
                property.SetValue(null, Convert.ChangeType(pair[1], property.PropertyType));
                given.Add(pair[0]);
            }
            return true;
        }

        protected static bool ValidateMandatoryArgs(Type activity)
        {
            var missing = Parameters(activity).Select(p => p.Name).Where(name => !given.Contains(name));
            if (missing.Any()) Log(EventLogEntryType.Error, "Missing arguments: " + string.Join(", ", missing), activity);
            return !missing.Any();
        }

        protected static void Log(EventLogEntryType type, string message, Type activity) => Console.WriteLine($"{activity.Name} {type}: {message}");

        protected static void SaveOutputParameters(Type activity)
        {
            foreach (var p in Parameters(activity)) Console.WriteLine($"{p.Name}={p.GetValue(null)}");
        }

        protected static void SaveResult(RequestActionStatus status, Type activity) => Console.WriteLine($"{activity.Name} result: {status}");
    }
}
