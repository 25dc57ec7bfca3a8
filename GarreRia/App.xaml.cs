using System.Windows;

namespace GarreRia
{
    public partial class App : Application
    {

    }
}
