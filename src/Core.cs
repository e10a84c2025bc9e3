using System;
using System.Windows.Forms;

namespace Program
{
    /// <summary>
    /// Logging and error reporting shared by the whole program.
    /// </summary>
    static class Core
    {
        public static void LogLine(string line)
        {
            Console.WriteLine(line);
        }

        public static void ErrorBox(string message)
        {
            MessageBox.Show(message, "Program", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ErrorDialog(Exception exc)
        {
            // An exception that was never thrown has a null StackTrace, which the concatenation
            // shows as nothing.
            MessageBox.Show(exc.Message + "\n\n" + exc.StackTrace, "Program", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
