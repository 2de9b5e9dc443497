/*
 * Forwards every text change in the window to the view model's TextChanged command; DataContext
 * must be a MainViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace FreeFrp
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			((MainViewModel)DataContext).TextChanged.Execute();
		}
	}
}
