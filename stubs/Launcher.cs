// Stand-in for the Android launcher: starts the activity marked MainLauncher the way Android does (create
// it, call its OnCreate).
using System;
using System.Linq;
using System.Reflection;

namespace Android.App
{
    public static class Launcher
    {
        public static void Main()
        {
            Activity.Finished = () => Environment.Exit(0);

            Type type = typeof(Launcher).Assembly.GetTypes().Single(t =>
            {
                var attribute = t.GetCustomAttribute<ActivityAttribute>();
                return attribute != null && attribute.MainLauncher;
            });

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Create(null);
        }
    }
}
