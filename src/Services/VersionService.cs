using System;
using System.Reflection;

namespace SimplePunchTimeTracker.Services
{
    public static class VersionService
    {
        public static string GetCurrentVersion()
        {
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
