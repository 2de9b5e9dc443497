/*
 * Initializes the view model and starts its worker before showing the window, then disposes it
 * after Run returns.
 */
using System;
using System.Windows;

namespace FreeFrp
{
	public class App : Application
	{
		[STAThread]
		public static void Main()
		{
			var viewModel = new MainViewModel();
			viewModel.Init();
			viewModel.Worker();
			new App().Run(new MainWindow { DataContext = viewModel });
			viewModel.Dispose();
		}
	}
}
