using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Reflection;
using UESSE.Windows;
using System.ComponentModel;
using UESSE.Touch.Data;
using UESSE.Touch.Windows.Controls;


namespace WandCommonView
{
	/// <summary>
	/// Interaction logic for OrdineRicambiWindow.xaml
	/// </summary>
	public partial class OrdineRicambiWindow : UESSE.Windows.BaseWindow
	{
        private AssemblyName m_AssemblyAppName = null;
        private HandleData m_DataHandler = null;
        private bool m_bSomeErrors = false;
        private Commessa m_COMMESSA = null;
        private double m_dScalingValue = 0;

        //
        // Modifiers delgates...
        //
        private VoceOrdineRicambiFilter.FiltroApplicatoCallBack ApplicatoFiltroVociOrdineRicCallBack = null;

        //
        // Selction modifiers...
        //
        //...order by fields...
        private ListSortDirection m_sortdirRicev = ListSortDirection.Descending;
        private ListSortDirection m_sortdirAnnull = ListSortDirection.Descending;
        private ListSortDirection m_sortdirCodCostr = ListSortDirection.Descending;
        private ListSortDirection m_sortdirDescr = ListSortDirection.Descending;
        private ListSortDirection m_sortdirQta = ListSortDirection.Descending;
        private ListSortDirection m_sortdirPrz = ListSortDirection.Descending;
        private ListSortDirection m_sortdirScoPerc = ListSortDirection.Descending;
        private ListSortDirection m_sortdirPrzScontato = ListSortDirection.Descending;
        private ListSortDirection m_sortdirNumOrd = ListSortDirection.Descending;
        private ListSortDirection m_sortdirDataOrd = ListSortDirection.Descending;
        private ListSortDirection m_sortdirDataPrevistaCons = ListSortDirection.Descending;
        private ListSortDirection m_sortdirDataEffettivaCons = ListSortDirection.Descending;
        private ListSortDirection m_sortdirStatoOrd = ListSortDirection.Descending;
        private ListSortDirection m_sortdirFornit = ListSortDirection.Descending;

        #region Modifiers...

        /// <summary>
        /// This is empty until Init has read the assembly name. Every message box in this window
        /// uses it as its caption.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                string strRes = string.Empty;

                if (m_AssemblyAppName != null)
                {
                    strRes = m_AssemblyAppName.Name;
                }
                return strRes;
            }
        }
        public UESSE.Touch.Data.HandleData DataHandler
        {
            get
            {
                return m_DataHandler;
            }
            set
            {
                m_DataHandler = value;
            }
        }
        /// <summary>
        /// This is set by SetupLbVociOrdiniRicambi when loading fails. When true, Window_Loaded
        /// ends the dialog with false.
        /// </summary>
        public bool HasErrors
        {
            get;
            set;
        }
        /// <summary>
        /// Setting this raises the change notification. SetupLbVociOrdiniRicambi later binds the
        /// ListBox to this object's VociOrdiniRicambi, so the object must be in place before
        /// PreLoadData is called.
        /// </summary>
        public Commessa Commessa
        {
            get
            {
                return m_COMMESSA;
            }
            set
            {
                m_COMMESSA = value;
                OnPropertyChanged("Commessa");
            }
        }

        #region ...IsOrderByXXX...
        private bool m_bIsOrderByRicevuto = false;
        /// <summary>
        /// Only one column flag stays set. Reading a flag that is true clears the other thirteen
        /// through their setters, so the exclusion happens when the flag is read, by a binding or
        /// by code, and not when it is written. Reading a false flag has no side effect, which
        /// keeps the change notifications raised by those setters from recursing. The same pattern
        /// repeats for every column below.
        /// </summary>
        public bool IsOrderByRicevuto
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByRicevuto == true)
                {
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByRicevuto;
            }
            set
            {
                // There is no equality check here. Setting true again on the current column still
                // raises the Desc and Asc notifications, and that is how a second click on the
                // same header publishes the new direction. m_sortdirRicev itself changes without
                // any notification.
                m_bIsOrderByRicevuto = value;
                OnPropertyChanged("IsOrderByRicevuto");
                OnPropertyChanged("IsOrderByRicevutoDesc");
                OnPropertyChanged("IsOrderByRicevutoAsc");
            }
        }
        /// <summary>
        /// This is true only while Ricevuto is the sort column and the direction is Descending. It
        /// raises no notification of its own and relies on the IsOrderByRicevuto setter, like every
        /// Desc and Asc pair below.
        /// </summary>
        public bool IsOrderByRicevutoDesc
        {
            get
            {
                return IsOrderByRicevuto && m_sortdirRicev == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByRicevutoAsc
        {
            get
            {
                return IsOrderByRicevuto && m_sortdirRicev == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByAnnullato = false;
        public bool IsOrderByAnnullato
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByAnnullato == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByAnnullato;
            }
            set
            {
                m_bIsOrderByAnnullato = value;
                OnPropertyChanged("IsOrderByAnnullato");
                OnPropertyChanged("IsOrderByAnnullatoDesc");
                OnPropertyChanged("IsOrderByAnnullatoAsc");
            }
        }
        public bool IsOrderByAnnullatoDesc
        {
            get
            {
                return IsOrderByAnnullato && m_sortdirAnnull == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByAnnullatoAsc
        {
            get
            {
                return IsOrderByAnnullato && m_sortdirAnnull == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByCodCostr = false;
        public bool IsOrderByCodCostr
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByCodCostr == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByCodCostr;
            }
            set
            {
                m_bIsOrderByCodCostr = value;
                OnPropertyChanged("IsOrderByCodCostr");
                OnPropertyChanged("IsOrderByCodCostrDesc");
                OnPropertyChanged("IsOrderByCodCostrAsc");
            }
        }
        public bool IsOrderByCodCostrDesc
        {
            get
            {
                return IsOrderByCodCostr && m_sortdirCodCostr == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByCodCostrAsc
        {
            get
            {
                return IsOrderByCodCostr && m_sortdirCodCostr == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByDescr = false;
        public bool IsOrderByDescr
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByDescr == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByDescr;
            }
            set
            {
                m_bIsOrderByDescr = value;
                OnPropertyChanged("IsOrderByDescr");
                OnPropertyChanged("IsOrderByDescrDesc");
                OnPropertyChanged("IsOrderByDescrAsc");
            }
        }
        public bool IsOrderByDescrDesc
        {
            get
            {
                return IsOrderByDescr && m_sortdirDescr == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByDescrAsc
        {
            get
            {
                return IsOrderByDescr && m_sortdirDescr == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByQta = false;
        public bool IsOrderByQta
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByQta == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByQta;
            }
            set
            {
                m_bIsOrderByQta = value;
                OnPropertyChanged("IsOrderByQta");
                OnPropertyChanged("IsOrderByQtaDesc");
                OnPropertyChanged("IsOrderByQtaAsc");
            }
        }
        public bool IsOrderByQtaDesc
        {
            get
            {
                return IsOrderByQta && m_sortdirQta == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByQtaAsc
        {
            get
            {
                return IsOrderByQta && m_sortdirQta == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByPrz = false;
        public bool IsOrderByPrz
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByPrz == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByPrz;
            }
            set
            {
                m_bIsOrderByPrz = value;
                OnPropertyChanged("IsOrderByPrz");
                OnPropertyChanged("IsOrderByPrzDesc");
                OnPropertyChanged("IsOrderByPrzAsc");
            }
        }
        public bool IsOrderByPrzDesc
        {
            get
            {
                return IsOrderByPrz && m_sortdirPrz == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByPrzAsc
        {
            get
            {
                return IsOrderByPrz && m_sortdirPrz == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByScoPerc = false;
        public bool IsOrderByScoPerc
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByScoPerc == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByScoPerc;
            }
            set
            {
                m_bIsOrderByScoPerc = value;
                OnPropertyChanged("IsOrderByScoPerc");
                OnPropertyChanged("IsOrderByScoPercDesc");
                OnPropertyChanged("IsOrderByScoPercAsc");
            }
        }
        public bool IsOrderByScoPercDesc
        {
            get
            {
                return IsOrderByScoPerc && m_sortdirScoPerc == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByScoPercAsc
        {
            get
            {
                return IsOrderByScoPerc && m_sortdirScoPerc == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByPrzScontato = false;
        public bool IsOrderByPrzScontato
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByPrzScontato == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByPrzScontato;
            }
            set
            {
                m_bIsOrderByPrzScontato = value;
                OnPropertyChanged("IsOrderByPrzScontato");
                OnPropertyChanged("IsOrderByPrzScontatoDesc");
                OnPropertyChanged("IsOrderByPrzScontatoAsc");
            }
        }
        public bool IsOrderByPrzScontatoDesc
        {
            get
            {
                return IsOrderByPrzScontato && m_sortdirPrzScontato == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByPrzScontatoAsc
        {
            get
            {
                return IsOrderByPrzScontato && m_sortdirPrzScontato == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByNumOrd = false;
        public bool IsOrderByNumOrd
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByNumOrd == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByNumOrd;
            }
            set
            {
                m_bIsOrderByNumOrd = value;
                OnPropertyChanged("IsOrderByNumOrd");
                OnPropertyChanged("IsOrderByNumOrdDesc");
                OnPropertyChanged("IsOrderByNumOrdAsc");
            }
        }
        public bool IsOrderByNumOrdDesc
        {
            get
            {
                return IsOrderByNumOrd && m_sortdirNumOrd == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByNumOrdAsc
        {
            get
            {
                return IsOrderByNumOrd && m_sortdirNumOrd == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByDataOrd = false;
        public bool IsOrderByDataOrd
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByDataOrd == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByDataOrd;
            }
            set
            {
                m_bIsOrderByDataOrd = value;
                OnPropertyChanged("IsOrderByDataOrd");
                OnPropertyChanged("IsOrderByDataOrdDesc");
                OnPropertyChanged("IsOrderByDataOrdAsc");
            }
        }
        public bool IsOrderByDataOrdDesc
        {
            get
            {
                return IsOrderByDataOrd && m_sortdirDataOrd == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByDataOrdAsc
        {
            get
            {
                return IsOrderByDataOrd && m_sortdirDataOrd == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByDataPrevistaConsRicambio = false;
        public bool IsOrderByDataPrevistaConsRicambio
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByDataPrevistaConsRicambio == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByDataPrevistaConsRicambio;
            }
            set
            {
                m_bIsOrderByDataPrevistaConsRicambio = value;
                OnPropertyChanged("IsOrderByDataPrevistaConsRicambio");
                OnPropertyChanged("IsOrderByDataPrevistaConsRicambioDesc");
                OnPropertyChanged("IsOrderByDataPrevistaConsRicambioAsc");
            }
        }
        public bool IsOrderByDataPrevistaConsRicambioDesc
        {
            get
            {
                return IsOrderByDataPrevistaConsRicambio && m_sortdirDataPrevistaCons == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByDataPrevistaConsRicambioAsc
        {
            get
            {
                return IsOrderByDataPrevistaConsRicambio && m_sortdirDataPrevistaCons == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByDataEffettivaConsRicambio = false;
        public bool IsOrderByDataEffettivaConsRicambio
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByDataEffettivaConsRicambio == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByDataEffettivaConsRicambio;
            }
            set
            {
                m_bIsOrderByDataEffettivaConsRicambio = value;
                OnPropertyChanged("IsOrderByDataEffettivaConsRicambio");
                OnPropertyChanged("IsOrderByDataEffettivaConsRicambioDesc");
                OnPropertyChanged("IsOrderByDataEffettivaConsRicambioAsc");
            }
        }
        public bool IsOrderByDataEffettivaConsRicambioDesc
        {
            get
            {
                return IsOrderByDataEffettivaConsRicambio && m_sortdirDataEffettivaCons == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByDataEffettivaConsRicambioAsc
        {
            get
            {
                return IsOrderByDataEffettivaConsRicambio && m_sortdirDataEffettivaCons == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByStatoOrd = false;
        public bool IsOrderByStatoOrd
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByStatoOrd == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByFornit = false;    // no order by both...
                }
                return m_bIsOrderByStatoOrd;
            }
            set
            {
                m_bIsOrderByStatoOrd = value;
                OnPropertyChanged("IsOrderByStatoOrd");
                OnPropertyChanged("IsOrderByStatoOrdDesc");
                OnPropertyChanged("IsOrderByStatoOrdAsc");
            }
        }
        public bool IsOrderByStatoOrdDesc
        {
            get
            {
                return IsOrderByStatoOrd && m_sortdirStatoOrd == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByStatoOrdAsc
        {
            get
            {
                return IsOrderByStatoOrd && m_sortdirStatoOrd == ListSortDirection.Ascending;
            }
        }

        private bool m_bIsOrderByFornit = false;
        public bool IsOrderByFornit
        {
            get
            {
                // no order by both ricevuto/annullato...
                if (m_bIsOrderByFornit == true)
                {
                    this.IsOrderByRicevuto = false;    // no order by both...
                    this.IsOrderByAnnullato = false;    // no order by both...
                    this.IsOrderByCodCostr = false;    // no order by both...
                    this.IsOrderByDescr = false;    // no order by both...
                    this.IsOrderByQta = false;    // no order by both...
                    this.IsOrderByPrz = false;    // no order by both...
                    this.IsOrderByScoPerc = false;    // no order by both...
                    this.IsOrderByPrzScontato = false;    // no order by both...
                    this.IsOrderByNumOrd = false;    // no order by both...
                    this.IsOrderByDataOrd = false;    // no order by both...
                    this.IsOrderByDataPrevistaConsRicambio = false;    // no order by both...
                    this.IsOrderByDataEffettivaConsRicambio = false;    // no order by both...
                    this.IsOrderByStatoOrd = false;    // no order by both...
                }
                return m_bIsOrderByFornit;
            }
            set
            {
                m_bIsOrderByFornit = value;
                OnPropertyChanged("IsOrderByFornit");
                OnPropertyChanged("IsOrderByFornitDesc");
                OnPropertyChanged("IsOrderByFornitAsc");
            }
        }
        public bool IsOrderByFornitDesc
        {
            get
            {
                return IsOrderByFornit && m_sortdirFornit == ListSortDirection.Descending;
            }
        }
        public bool IsOrderByFornitAsc
        {
            get
            {
                return IsOrderByFornit && m_sortdirFornit == ListSortDirection.Ascending;
            }
        }
        #endregion
        private bool m_bVisualizzaPrezziAbilitato = true;
        public bool VisualizzaPrezziAbilitato
        {
            get
            {
                return m_bVisualizzaPrezziAbilitato;
            }
            set
            {
                if (m_bVisualizzaPrezziAbilitato != value)
                {
                    m_bVisualizzaPrezziAbilitato = value;
                    OnPropertyChanged("VisualizzaPrezziAbilitato");
                }
            }
        }
        #endregion

        public OrdineRicambiWindow(string sPraCod)
        {
            // This is set before Init, which reads IsHosted to pick the window style.
            IsHosted = true;

            Commessa commessaOrd = new Commessa(false);
            commessaOrd.PraCod = sPraCod;

            // With no handler and zero scaling, Init creates its own database objects and
            // Window_Loaded leaves the slider at its XAML value of 1. Prices stay visible because
            // VisualizzaPrezziAbilitato keeps its default of true.
            Init(null, commessaOrd, 0);
        }
        public OrdineRicambiWindow(HandleData DataHandler, Commessa COMMESSA, double dScalingValue, bool bVisualizzaPrezzi)
		{
            Init(DataHandler, COMMESSA, dScalingValue);
            // This is set after Init, once InitializeComponent has run and the window is its own
            // DataContext, so the change notification reaches existing bindings. The setter raises
            // it only when the value differs from the current one, which starts as true.
            VisualizzaPrezziAbilitato = bVisualizzaPrezzi;
        }
        private void Init(HandleData DataHandler, Commessa COMMESSA, double dScalingValue)
        {
            // The skin is loaded before InitializeComponent so that static resource lookups made
            // while the XAML is parsed can find it. Window_Closed removes ResourseDizSkin from the
            // application's merged dictionaries, and only when the window is not hosted.
            LoadSkinInAppResources(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name);
            m_AssemblyAppName = Application.ResourceAssembly.GetName();

            // With no handler passed in, the window creates its own HandleData and ADO.NET
            // objects. SetOltreDbConnString, OpenOltreDbConn and CloseOltreDbConn all act on
            // whichever handler ends up here.
            if (DataHandler != null)
                m_DataHandler = DataHandler;
            else
            {
                //...init db...
                m_DataHandler = new HandleData("Oltre3D", "10.0");
                m_DataHandler.DbHandler.CreateAdoNetObjects(false, ResultMessage);
            }

            m_dScalingValue = dScalingValue;

            InitializeComponent();
            // This is set after InitializeComponent. The window then becomes its own DataContext,
            // so window-level bindings resolve against properties such as
            // VisualizzaPrezziAbilitato and the IsOrderBy flags. The ListBox later gets its own
            // DataContext, the line collection, which its ItemsSource="{Binding}" uses directly.
            this.Commessa = COMMESSA;

            // Bind the whole window to the class itself...
            this.DataContext = this;

            //
            // Setup delegates...
            //
            ApplicatoFiltroVociOrdineRicCallBack = new VoceOrdineRicambiFilter.FiltroApplicatoCallBack(ApplicatoFiltroVociOrdiniRic);

            //
            // Check if is an hosted window...
            //
            if (IsHosted)
            {
                // The order matters here. WPF does not allow a WindowStyle other than None while
                // AllowsTransparency is true, so transparency is switched off before the bordered
                // style is set. This runs in the constructor, before the window is shown, which is
                // the only time AllowsTransparency can be changed.
                this.AllowsTransparency = false;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }

            // ResultMessage is cleared after it is shown, because PreLoadData shows whatever
            // ResultMessage holds and would otherwise repeat the same text.
            if (HasMessages)
            {
                MessageBox.Show(Messages, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ResultMessage.Clear();
            }

            // These are the starting directions, and they override the field initializers, which
            // are all Descending. Each header click toggles before sorting, so the first click on
            // Ric. or Ann. sorts Descending and the first click on any other column sorts
            // Ascending.
            m_sortdirRicev = ListSortDirection.Ascending;
            m_sortdirAnnull = ListSortDirection.Ascending;
            m_sortdirCodCostr = ListSortDirection.Descending;
            m_sortdirDescr = ListSortDirection.Descending;
            m_sortdirQta = ListSortDirection.Descending;
            m_sortdirPrz = ListSortDirection.Descending;
            m_sortdirScoPerc = ListSortDirection.Descending;
            m_sortdirPrzScontato = ListSortDirection.Descending;
            m_sortdirNumOrd = ListSortDirection.Descending;
            m_sortdirDataOrd = ListSortDirection.Descending;
            m_sortdirDataPrevistaCons = ListSortDirection.Descending;
            m_sortdirDataEffettivaCons = ListSortDirection.Descending;
            m_sortdirStatoOrd = ListSortDirection.Descending;
            m_sortdirFornit = ListSortDirection.Descending;
        }
        /// <summary>
        /// This loads the lines for Commessa and attaches filtering. It returns false when the
        /// load fails, which is also recorded in HasErrors and ResultMessage, and Window_Loaded then
        /// ends the dialog. It runs through PreLoadData, before the window loads.
        /// </summary>
        private bool SetupLbVociOrdiniRicambi()
        {
            //...load...
            HasErrors = !m_DataHandler.LoadVociOrdiniRicambi(Commessa, ResultMessage);

            //
            // Setup datacontext of lb...
            //
            LB_VOCI_ORDINI.DataContext = Commessa.VociOrdiniRicambi;

            //
            // Setup for watermark management...
            //
            TBOX_SEARCH_FOR_CODCOSTR.Text = string.Empty;
            TBOX_SEARCH_FOR_DESCR.Text = string.Empty;


            // The filter is attached to the default view of the freshly loaded collection, which
            // is the same view the ListBox sorts through Items.SortDescriptions. It is created
            // after both search boxes are emptied. ApplicatoFiltroVociOrdineRicCallBack must
            // already be assigned, and Init does that in the constructor.
            new VoceOrdineRicambiFilter(System.Windows.Data.CollectionViewSource.GetDefaultView(Commessa.VociOrdiniRicambi),
                TBOX_SEARCH_FOR_CODCOSTR,
                TBOX_SEARCH_FOR_DESCR,
                ApplicatoFiltroVociOrdineRicCallBack);

            return !HasErrors;
        }
        private void ApplicatoFiltroVociOrdiniRic()
        {

        }
        public void SetOltreDbConnString(string strOltreDbConnString)
        {
            // The ini-based connection string and the launcher login connection both receive the
            // same value. OpenOltreDbConn only tries to connect once the connection string it
            // reads is non-empty.
            m_DataHandler.DbHandler.SqlConnectionStringFromIni.ConnectionString = strOltreDbConnString;
            m_DataHandler.DbHandler.SetOltreDbConnString(strOltreDbConnString, DbLogIn.LAUNCHER_USER_CONN_STRING);
        }
        public bool OpenOltreDbConn()
        {
            bool bRes = false;

            // An empty connection string returns false without any message. When an open fails,
            // the message is shown and ResultMessage is emptied, so PreLoadData does not show it a
            // second time.
            if (m_DataHandler.DbHandler.GetOltreDbConnectionString().Length > 0)
            {
                bRes = m_DataHandler.DbHandler.TryOpenOltreDbConn("", ResultMessage);
                if (!bRes)
                {
                    MessageBox.Show(ResultMessage.ToString(), ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ResultMessage.Length = 0;
                }
            }
            return bRes;
        }
        public void CloseOltreDbConn()
        {
            m_DataHandler.DbHandler.CloseOltreDbConn(true);
        }
        /// <summary>
        /// Call this after construction and before the window is shown, because Window_Loaded reads
        /// the HasErrors that is set here. Any text left in ResultMessage is shown once, with an
        /// icon chosen from the load result.
        /// </summary>
        public bool PreLoadData()
        {
            bool bRes = SetupLbVociOrdiniRicambi();
            if (ResultMessage.Length > 0)
                MessageBox.Show(ResultMessage.ToString(), ApplicationName, MessageBoxButton.OK, bRes ? MessageBoxImage.Information : MessageBoxImage.Warning);

            return bRes;
        }
        /// <summary>
        /// This returns the accumulated message text. After OK it holds the success text, the save
        /// failure text, or whatever was already there when nothing needed saving.
        /// </summary>
        public string GetResMsg()
        {
            return ResultMessage.ToString();
        }

		/// <summary>
		/// Setting DialogResult closes the window, and it is valid only when the window was opened
		/// with ShowDialog. A load error recorded by PreLoadData ends the dialog with false before
		/// the user works with the lines.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//...if an error occurred close this window...
			if (HasErrors)
                DialogResult = false;

            // Only a positive value replaces the slider's XAML value of 1. The slider coerces
            // values into its 0.5 to 2 range, so 3 becomes 2 and 0.25 becomes 0.5.
            if (m_dScalingValue > 0)
                SLIDER_4SCALING.Value = m_dScalingValue;
        }
		private void Window_Closed(object sender, EventArgs e)
		{
            // Hosted windows leave the skin dictionary in the application resources. Only a
            // stand-alone window removes it when closing.
            if (IsHosted == false)
            {
                if (ResourseDizSkin != null)
                {
                    Application.Current.Resources.MergedDictionaries.RemoveAt(Application.Current.Resources.MergedDictionaries.IndexOf(ResourseDizSkin));
                }
            }
                
            //...ok allow restoring main win...
            if (this.Owner != null)
                this.Owner.Activate();
        }
        //
        // Selection changed handler...
        //
        private void LB_VOCI_ORDINI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
		/// <summary>
		/// Nothing is written unless some line is new or modified, and in that case ResultMessage
		/// is left as it is. The dialog always ends with true, even when saving fails, so callers
		/// learn the outcome from GetResMsg and not from DialogResult.
		/// </summary>
		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
            // The || short-circuits, so orders whose parts have all been received are closed only
            // after the line update has succeeded. If the update fails, no order is closed.
            if (Commessa.VociOrdiniRicambi.HasVociNewOrModified())
            {
                //...to be updated/inserted into db dbs...
                if ((!m_DataHandler.UpdateVociOrdiniRicambi(Commessa.VociOrdiniRicambi, ResultMessage)) || 
                    (!m_DataHandler.DbHandler.CloseOrdiniAllRicambiRicevuti(Commessa.VociOrdiniRicambi, ResultMessage))) 
                {
                    // When either step fails without leaving any text, the generic failure text is
                    // added so the caller never reads an empty result.
                    if (ResultMessage.Length == 0)
                        ResultMessage.Append(UESSE.Touch.Resources.Properties.Resources.USRMSGTXT_MEM_FAILED);
                }
                else
                {
                    // This runs only after both writes succeed, and it passes the first line of
                    // the collection. When it succeeds the success text alone replaces the
                    // messages; when it fails its own message stays.
                    if (m_DataHandler.UpdateFittizioOrdini(Commessa.VociOrdiniRicambi[0], ResultMessage))
                    {
                        ResultMessage.Length = 0;
                        ResultMessage.Append(UESSE.Touch.Resources.Properties.Resources.USRMSGTXT_MEM_OK);
                    }
                }
            }

			DialogResult = true;
		}
        private void BTN_HEADER_RICEVUTO_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirRicev == ListSortDirection.Ascending)
                m_sortdirRicev = ListSortDirection.Descending;
            else
                m_sortdirRicev = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            // Clearing first leaves exactly one sort key. Without it, each click would add a
            // further key and the earlier columns would keep priority. With ItemsSource set,
            // Items.SortDescriptions acts on the collection's default view, which is the same view
            // the search filter works on, so sorting and filtering combine. The name must match a
            // property of the line items.
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("IsRicevuto", m_sortdirRicev));
            // This must come after the direction toggle. This setter is the only place that raises
            // IsOrderByRicevutoDesc and IsOrderByRicevutoAsc, so calling it earlier would publish
            // the old direction to anything bound to them.
            IsOrderByRicevuto = true;
        }
        private void BTN_HEADER_ANNULLATO_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirAnnull == ListSortDirection.Ascending)
                m_sortdirAnnull = ListSortDirection.Descending;
            else
                m_sortdirAnnull = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("IsAnnullato", m_sortdirAnnull));
            IsOrderByAnnullato = true;
        }
        private void BTN_HEADER_CODCOSTR_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirCodCostr == ListSortDirection.Ascending)
                m_sortdirCodCostr = ListSortDirection.Descending;
            else
                m_sortdirCodCostr = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("CodiceCostruttore", m_sortdirCodCostr));
            IsOrderByCodCostr = true;
        }
        private void BTN_HEADER_DESCR_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirDescr == ListSortDirection.Ascending)
                m_sortdirDescr = ListSortDirection.Descending;
            else
                m_sortdirDescr = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("Descrizione", m_sortdirDescr));
            IsOrderByDescr = true;
        }
        private void BTN_HEADER_QTA_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirQta == ListSortDirection.Ascending)
                m_sortdirQta = ListSortDirection.Descending;
            else
                m_sortdirQta = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("Quantita", m_sortdirQta));
            IsOrderByQta = true;
        }
        private void BTN_HEADER_PRZ_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirPrz == ListSortDirection.Ascending)
                m_sortdirPrz = ListSortDirection.Descending;
            else
                m_sortdirPrz = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("Prezzo", m_sortdirPrz));
            IsOrderByPrz = true;
        }
        private void BTN_HEADER_SCONTO_PERC_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirScoPerc == ListSortDirection.Ascending)
                m_sortdirScoPerc = ListSortDirection.Descending;
            else
                m_sortdirScoPerc = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("ScontoPerc", m_sortdirScoPerc));
            IsOrderByScoPerc = true;
        }
        private void BTN_HEADER_PRZ_SCONTATO_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirPrzScontato == ListSortDirection.Ascending)
                m_sortdirPrzScontato = ListSortDirection.Descending;
            else
                m_sortdirPrzScontato = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("PrezzoScontato", m_sortdirPrzScontato));
            IsOrderByPrzScontato = true;
        }
        private void BTN_HEADER_NUMORD_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirNumOrd == ListSortDirection.Ascending)
                m_sortdirNumOrd = ListSortDirection.Descending;
            else
                m_sortdirNumOrd = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("NumeroOrdineRicambi", m_sortdirNumOrd));
            IsOrderByNumOrd = true;
        }
        private void BTN_HEADER_DATAORD_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirDataOrd == ListSortDirection.Ascending)
                m_sortdirDataOrd = ListSortDirection.Descending;
            else
                m_sortdirDataOrd = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("DataOrdineRicambi", m_sortdirDataOrd));
            IsOrderByDataOrd = true;
        }
        private void BTN_HEADER_DATA_PREVISTACONS_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirDataPrevistaCons == ListSortDirection.Ascending)
                m_sortdirDataPrevistaCons = ListSortDirection.Descending;
            else
                m_sortdirDataPrevistaCons = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("DataPrevistaConsegnaRicambio", m_sortdirDataPrevistaCons));
            IsOrderByDataPrevistaConsRicambio = true;
        }
        private void BTN_HEADER_DATA_EFFETTIVACONS_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirDataEffettivaCons == ListSortDirection.Ascending)
                m_sortdirDataEffettivaCons = ListSortDirection.Descending;
            else
                m_sortdirDataEffettivaCons = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("DataEffettivaConsegnaRicambio", m_sortdirDataEffettivaCons));
            IsOrderByDataEffettivaConsRicambio = true;
        }
        private void BTN_HEADER_STATOORD_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirStatoOrd == ListSortDirection.Ascending)
                m_sortdirStatoOrd = ListSortDirection.Descending;
            else
                m_sortdirStatoOrd = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            // As with every header, this sort key must name an existing property of the line
            // items. The key here is the StatoOrdineRicambiAsString property, so the order follows
            // its values.
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("StatoOrdineRicambiAsString", m_sortdirStatoOrd));
            IsOrderByStatoOrd = true;
        }
        private void BTN_HEADER_FORNIT_Click(object sender, RoutedEventArgs e)
        {
            // toggle order...
            if (m_sortdirFornit == ListSortDirection.Ascending)
                m_sortdirFornit = ListSortDirection.Descending;
            else
                m_sortdirFornit = ListSortDirection.Ascending;

            //...setup...
            LB_VOCI_ORDINI.Items.SortDescriptions.Clear();
            LB_VOCI_ORDINI.Items.SortDescriptions.Add(new SortDescription("FornitoreOrdineRicambi", m_sortdirFornit));
            IsOrderByFornit = true;
        }

    }
}
