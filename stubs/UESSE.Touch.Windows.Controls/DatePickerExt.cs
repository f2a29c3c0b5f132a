// Stand-in for the maker's touch date picker: WPF's DatePicker.
using System.Windows.Controls;

namespace UESSE.Touch.Windows.Controls
{
    public class DatePickerExt : DatePicker
    {
    }
}
