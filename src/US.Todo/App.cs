/*
 * Sets up the shared application paths once, when the application starts.
 */
using System.Windows;


namespace US.Todo
{
	public partial class App : System.Windows.Application
	{
		private void Application_Startup( object sender, StartupEventArgs e )
		{
			USPath.Initialize();
		}
	}
}
