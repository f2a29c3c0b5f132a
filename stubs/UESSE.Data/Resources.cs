// Stand-in for the maker's string resources (UESSE.Touch.Resources, UESSE.Media.Imaging) and WandModel.Opzione.
namespace UESSE.Touch.Resources.Properties
{
    public static class Resources
    {
        public static string APPSTR_PLACEHOLDER_PARAM1 { get { return "{0}"; } }
        public static string USRMSGTXT_AVV_DATE_INCOERENTI { get { return "Date incoerenti:{0}"; } }
        public static string APPSTR_DATA_ENTR { get { return "Data entrata"; } }
        public static string APPSTR_DATA_PREV_CONSEGNA { get { return "Data prevista consegna"; } }
        public static string USRMSGTXT_MEM_FAILED { get { return "Memorizzazione fallita"; } }
        public static string USRMSGTXT_MEM_OK { get { return "Memorizzazione andata a buon fine"; } }
    }
}

namespace UESSE.Media.Imaging.Properties
{
    public static class Resources
    {
        public static string APPSTR_NONE_WIADEVICE { get { return "Nessun dispositivo disponibile"; } }
    }
}

namespace WandModel
{
    public static class Opzione
    {
        public const int FOTO_RESOLUTION_1080 = 1080;
    }
}
