using System;
using System.Runtime.InteropServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Environment variables that native code reads: .NET's SetEnvironmentVariable changes only its
    /// own copy, and C's getenv does not see it.
    /// </summary>
    public static class NativeEnv
    {
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        /// <summary>
        /// Sets the variable for native code and for .NET alike; null removes it.
        /// </summary>
        public static void Set(string name, string value)
        {
            if (value == null)
            {
                unsetenv(name);
            }
            else
            {
                setenv(name, value, 1);
            }
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
