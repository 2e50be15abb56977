using System;

namespace EMMA.Desktop
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (var game = new TheGame())
                game.Run();
        }
    }
#endif
}
