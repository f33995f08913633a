using System;
using System.IO;
using System.Diagnostics;

namespace GamePrototype
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class StartUp
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (Debugger.IsAttached)
            {
                using (Game1 game = new Game1(args.Length > 0, args))
                {
                    game.Run();
                }
            }  
            else
            {
                try
                {
                    // Left undisposed: MonoGame can't run the crash screen's game after one was disposed.
                    new Game1(args.Length > 0, args).Run();
                }
                catch (Exception ex)
                {
                    using (StreamWriter s = new StreamWriter("dump.txt"))
                    {
                        s.Write(ex.Message);
                        s.Write(ex.StackTrace);
                    }
                    using (CrashDebugGame crash = new CrashDebugGame(ex))
                    {
                        crash.Run();
                    }
                }
            }

        }
    }
}
