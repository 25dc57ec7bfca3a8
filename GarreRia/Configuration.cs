/*
 * Holds the enabled state of the main panel and the visibility of a gray-scale mask and several
 * status panels, for WPF data binding. Each public property wraps the lower-camel-case field of
 * the same name and raises PropertyChanged with its own name on every set, even when the value is
 * unchanged, so bound elements refresh. The constructor writes the fields directly, so no change
 * events fire while the object is built.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;

namespace GarreRia
{
    /// <summary>
    /// 데이터 바인딩을 위한 클래스로서, 설정값 등을 가지고 있습니다.
    /// </summary>
    public class Configuration : INotifyPropertyChanged
    {
        /// <summary>
        /// Public backing field: assigning it directly changes the value without notifying
        /// bindings, so callers should go through MainPanelIsEnabled.
        /// </summary>
        public bool mainPanelIsEnabled;
        /// <summary>
        /// All six visibilities share one declaration and are public like mainPanelIsEnabled, so
        /// setting a field directly also skips notification.
        /// </summary>
        public Visibility grayScaleMaskVisibility, reUpdatePanelVisibility, searchingPanelVisibility,
                          needUpdatePanelVisibility, updateFailedPanelVisibility, updatingPanelVisibility;

        public bool MainPanelIsEnabled
        {
            get => mainPanelIsEnabled;
            set
            {
                mainPanelIsEnabled = value;
                // nameof keeps the event name in step with the property name that bindings use as
                // their path.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MainPanelIsEnabled)));
            }
        }
        public Visibility GrayScaleMaskVisibility
        {
            get => grayScaleMaskVisibility;
            set
            {
                grayScaleMaskVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GrayScaleMaskVisibility)));
            }
        }
        public Visibility ReUpdatePanelVisibility
        {
            get => reUpdatePanelVisibility;
            set
            {
                reUpdatePanelVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReUpdatePanelVisibility)));
            }
        }
        public Visibility SearchingPanelVisibility
        {
            get => searchingPanelVisibility;
            set
            {
                searchingPanelVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchingPanelVisibility)));
            }
        }
        public Visibility NeedUpdatePanelVisibility
        {
            get => needUpdatePanelVisibility;
            set
            {
                needUpdatePanelVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NeedUpdatePanelVisibility)));
            }
        }
        public Visibility UpdateFailedPanelVisibility
        {
            get => updateFailedPanelVisibility;
            set
            {
                updateFailedPanelVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateFailedPanelVisibility)));
            }
        }
        public Visibility UpdatingPanelVisibility
        {
            get => updatingPanelVisibility;
            set
            {
                updatingPanelVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdatingPanelVisibility)));
            }
        }

        /// <summary>
        /// Null until a binding subscribes, which is why every setter invokes it with ?.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starting state is a disabled main panel with every panel and the mask collapsed; the
        /// window's first NoConnection call then shows the mask and search panel.
        /// </summary>
        public Configuration()
        {
            mainPanelIsEnabled = false;
            grayScaleMaskVisibility = Visibility.Collapsed;
            reUpdatePanelVisibility = Visibility.Collapsed;
            searchingPanelVisibility = Visibility.Collapsed;
            needUpdatePanelVisibility = Visibility.Collapsed;
            updateFailedPanelVisibility = Visibility.Collapsed;
            updatingPanelVisibility = Visibility.Collapsed;
        }
    }
}
