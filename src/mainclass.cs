/*
 * Starts the application on an STA thread: it fades a loading window in, builds the main window,
 * passing the first command-line argument when there is one, shows it maximised, fades the loading
 * window out and then runs the Windows Forms message loop on the main window. An exception that
 * reaches Main, during start-up or from the loop, is shown through Core.ErrorDialog.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Globalization;
using System.Threading;

namespace Program
{
    public class MainClass
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Number parsing and formatting elsewhere, such as the element table and the XML
            // attributes, use the current culture, so fixing it to invariant keeps '.' as the
            // decimal separator on this thread.
            System.Windows.Forms.Application.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Application.EnableVisualStyles();
            try
            {
                Console.WriteLine("Chemitorium 2.0");
                Console.WriteLine("by Alex Sample");
                Console.WriteLine("");
                Console.WriteLine("visit http://molecules.example/chemistry");
                Console.WriteLine("");
                Console.WriteLine("");

                LoadingBox box = new LoadingBox();
                box.Show();
                Thread.Sleep(100);

                // No message loop runs yet, so DoEvents after each opacity step lets the loading
                // window repaint; steps of 0.1 with 25 ms pauses give a short fade.
                for (double d = 0.0; d <= 1.0; d += 0.1)
                {
                    box.Opacity = d;
                    Thread.Sleep(25);
                    System.Windows.Forms.Application.DoEvents();
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();

                MainForm mainForm;
                if (args != null)
                {
                    if (args.Length > 0)
                    {
                        mainForm = new MainForm(args[0]);
                    }
                    else
                    {
                        mainForm = new MainForm();
                    }
                }
                else
                {
                    mainForm = new MainForm();
                }
                Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
                mainForm.Show();
                mainForm.WindowState = FormWindowState.Maximized;
                Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                System.Windows.Forms.Application.DoEvents();
                // Fades out in the same steps while the main window is already shown behind it.
                for (double d = 1.0; d > 0.0; d -= 0.1)
                {
                    box.Opacity = d;
                    Thread.Sleep(25);
                    System.Windows.Forms.Application.DoEvents();
                }
                box.Hide();
                {
                    System.Windows.Forms.Application.DoEvents();
                    // Blocks until the main window closes; the loading window has only been
                    // hidden, not closed, before this.
                    System.Windows.Forms.Application.Run(mainForm);
                }
            }
            catch (Exception exc)
            {
                Core.ErrorDialog(exc);
            }
        }
    }
}
