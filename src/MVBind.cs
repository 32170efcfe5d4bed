using System.ComponentModel;

namespace S36A
{
    /// <summary>
    /// Binding source of the window: the log box BoxLog shows LogMes.
    /// </summary>
    public class MVBind : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string logMes = "";

        public string LogMes
        {
            get { return logMes; }
            set
            {
                logMes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LogMes)));
            }
        }
    }
}
