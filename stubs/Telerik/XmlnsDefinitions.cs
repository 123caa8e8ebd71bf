// Stand-in for Telerik's RadCarousel; see RadCarousel.cs. XAML names the controls through Telerik's
// XML namespace, so the stand-in maps that namespace to its CLR namespace as Telerik does.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]
