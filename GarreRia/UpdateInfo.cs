/*
 * Carries a firmware update's status text and percentage, raising PropertyChanged on each set so
 * the bound text block and progress bar follow the update thread.
 */
using System.ComponentModel;
using System.Windows;

namespace GarreRia
{
    public class UpdateInfo : INotifyPropertyChanged
    {
        /// <summary> 업데이트 여부, UpdateState가 false일 때는 Update Level 0으로 제한</summary>
        public bool UpdateState;

        private string _stateText;
        private int _statePercent;

        public string StateText
        {
            get => _stateText;
            set
            {
                _stateText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StateText)));
            }
        }
        public int StatePercent
        {
            get => _statePercent;
            set
            {
                _statePercent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatePercent)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdateInfo()
        {
            UpdateState = true;
            _stateText = "";
            _statePercent = 0;
        }

        /// <summary>
        /// Goes through the properties, unlike the constructor, so bound controls show empty text
        /// and zero progress; MainWindow calls it on disconnect and after a file is chosen.
        /// </summary>
        public void Clear()
        {
            UpdateState = true;
            StateText = "";
            StatePercent = 0;
        }
    }
}
