using System;
using System.Collections.Generic;

namespace Zalvazo.ProfileEvents
{
    /// <summary>
    /// The program's command line: "-file &lt;path&gt;" names the profile; every other argument is
    /// kept as unknown.
    /// </summary>
    public static class STCommandLineArgs
    {
        private static string s_fileName = string.Empty;
        private static readonly List<string> s_unknownArguments = new List<string>();

        static STCommandLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the program itself.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "-file" && i + 1 < args.Length)
                {
                    s_fileName = args[++i];
                }
                else
                {
                    s_unknownArguments.Add(args[i]);
                }
            }
        }

        public static string FileName
        {
            get { return s_fileName; }
        }

        public static IEnumerable<string> UnknownArguments
        {
            get { return s_unknownArguments; }
        }
    }
}
