using System.Windows;

namespace RalraRel
{
	public partial class App : Application
	{
	}
}
