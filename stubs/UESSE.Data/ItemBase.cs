// Stand-in for the maker's UESSE.Data.ItemBase: a described item with change notification.
using System.ComponentModel;

namespace UESSE.Data
{
    public class ItemBase : INotifyPropertyChanged
    {
        private string m_sItemDescr = string.Empty;
        private object m_Tag;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ItemDescr
        {
            get { return m_sItemDescr; }
            set { m_sItemDescr = value ?? string.Empty; OnPropertyChanged("ItemDescr"); }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; OnPropertyChanged("Tag"); }
        }

        protected void OnPropertyChanged(string sPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        public override string ToString()
        {
            return ItemDescr;
        }
    }
}
