// The host: starts the game as Unity would, then reads typed commands from standard input.
using System;
using System.IO;

namespace MercuryFallen.Host
{
    public static class Program
    {
        /// <summary>
        /// Each option takes a value. Any other argument, or an option without its value, prints
        /// the usage and exits with code 2.
        /// </summary>
        public static int Main(string[] args)
        {
            string dataPath = null;
            string userData = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
                else if (args[i] == "--user-data" && i + 1 < args.Length) userData = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: MercuryFallen.Host [--data DIR] [--user-data DIR]");
                    return 2;
                }
            }
            if (dataPath == null) dataPath = GameHost.FindDataPath();
            // Without --user-data, user data goes to a MercuryFallen folder under the user's local
            // application data.
            if (userData == null) userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MercuryFallen");

            GameHost.Start(dataPath, userData);
            string line;
            while (!GameHost.Quit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped, so Run always receives a
                // first word.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                foreach (string output in GameHost.Run(line)) Console.WriteLine(output);
            }
            // The host ends here at the end of input or after a quit command.
            return 0;
        }
    }
}
