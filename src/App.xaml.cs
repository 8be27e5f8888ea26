using System.Windows;

namespace FileTimeChanger;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
