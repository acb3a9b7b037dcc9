/*
 * Starts GTK, opens the material editor window with the command-line arguments, and runs the main
 * loop.
 */
using Gtk;

namespace WaveMaterialEditor
{
    class MainClass
	{
	    public static void Main(string[] args)
	    {
	        Application.Init();

	        MainWindow win = new MainWindow (args);
		    win.Show();

            Application.Run();
	    }
	}
}
