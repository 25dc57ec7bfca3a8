/*
 * Holds the application's shared CommunicationProcess. Its helper overloads bind a dependency
 * property of a WPF element to a property path on a given source object.
 */
using System.Windows;
using System.Windows.Data;

namespace GarreRia
{
    public class Global
    {
        public static CommunicationProcess CommProcess;

        #region Binding master-slave Helper
        public static void SetBinding(FrameworkElement element, DependencyProperty dp, object source, string path)
        {
            // Overloads without a mode use BindingMode.Default, which lets the target property's
            // metadata choose one-way or two-way. Overloads without a converter pass none.
            element.SetBinding(dp, new Binding(path) { Source = source, Mode = BindingMode.Default, Converter = null });
        }
        public static void SetBinding(FrameworkElement element, DependencyProperty dp, object source, string path, IValueConverter converter)
        {
            element.SetBinding(dp, new Binding(path) { Source = source, Mode = BindingMode.Default, Converter = converter });
        }
        public static void SetBinding(FrameworkElement element, DependencyProperty dp, object source, string path, BindingMode mode)
        {
            element.SetBinding(dp, new Binding(path) { Source = source, Mode = mode, Converter = null });
        }
        public static void SetBinding(FrameworkElement element, DependencyProperty dp, object source, string path, BindingMode mode, IValueConverter converter)
        {
            element.SetBinding(dp, new Binding(path) { Source = source, Mode = mode, Converter = converter });
        }

        #endregion
    }
}
