// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
using System.Windows.Markup;

// XAML imports the toolkit as xmlns:xctk="http://schemas.xceed.com/wpf/xaml/toolkit".
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
