using System.Windows;
using System.Windows.Controls;

namespace l_System3D_WPF
{
	/// <summary>
	/// Interaction logic for lsystemHelp.xaml
	/// </summary>
	public partial class lsystemHelp : Window
	{
		public lsystemHelp()
		{
			// Loads the XAML layout; named elements stay null until this runs.
			this.InitializeComponent();
		}
	}
}
