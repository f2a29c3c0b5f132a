/*
 * Lets the user edit the job filters stored in the shared HandleData's FiltriLavorazioni through a
 * popup that a button toggles. The constructor loads the saved filter state from a file before the
 * XAML is built, then makes the control its own DataContext. Each ComboBox handler copies the
 * chosen description, and for departments the code, into the filter object. Enter or the Apply
 * button validates the date ranges. On success it saves the state, calls the caller's callback
 * with true and refreshes the summary text; on failure it warns and reopens the popup.
 */
using System;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;

using UESSE.Data;
using UESSE.Touch.Data;
using UESSE.Touch.Data.Utility;
using UESSE.Touch.Resources.Properties;

namespace WandCommonView
{
    /// <summary>
    /// Interaction logic for PopUpFiltriPratiche.xaml
    /// </summary>
    public partial class PopUpFiltriPratiche : UserControl
    {
        // Declaration ............................................................
        private Window m_ParentWnd = null;
        
        /// <summary>
        /// Callback the caller supplies to act on applied filters; it is only invoked with true
        /// here and its bool result is discarded.
        /// </summary>
        public delegate bool ApplicaFiltriCallback(bool bApplica);
        /// <summary>
        /// Stays null when the parameterless constructor is used, so applying then notifies nobody.
        /// </summary>
        private ApplicaFiltriCallback  ApplicaFiltriCallerCallBack = null;
        
        private HandleData  m_DataHandler;
        public HandleData HandleData
        {
            get { return m_DataHandler; }
            set { m_DataHandler = value; }
        }
        
        /// <summary>
        /// Mirrors the popup's open state so the filter button can toggle it; the Closed handler
        /// clears it so the next click opens the popup however it was closed.
        /// </summary>
        private bool  m_bPopUpFiltriIsOpen;

        // Events ..................................................................
        public PopUpFiltriPratiche()
        {
            // Leaves m_DataHandler and the callback unset and does not set DataContext, so the
            // handlers that touch FiltriLavorazioni depend on HandleData being assigned first.
            InitializeComponent();
        }

        public PopUpFiltriPratiche(HandleData DataHandler, ApplicaFiltriCallback TheCallerCallBack)
        {
            m_DataHandler = DataHandler;
            // Il metodo utilizzato e il suo parametro verranno chiamati se il parametro è diverso da null
            ApplicaFiltriCallerCallBack = TheCallerCallBack;

            // Carica filtri
            StringBuilder AvvisoMessage = new StringBuilder();
            // Runs before InitializeComponent so the bindings created by the XAML read the loaded
            // filters; the file-name helper and LoadState both append warnings to the same
            // builder.
            m_DataHandler.FiltriLavorazioni = FiltriLavorazioni.LoadState(FileNamesUtility.GetFiltriLavorazioniDataFileName(AvvisoMessage), AvvisoMessage);
            if (AvvisoMessage.Length > 0)
            {
                // A load warning is only shown; construction continues with whatever LoadState
                // returned.
                MessageBox.Show(AvvisoMessage.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, such as
            // HandleData.
            this.DataContext = this;
        }

        private void POPUP_FILTRI_PRATICHE_Loaded(object sender, RoutedEventArgs e)
        {
            // Prendo il puntatore alla finestra Parent
            m_ParentWnd = UESSE.Windows.WindowsExtensionMethods.GetParentWindow(this);
        }
        private void BTN_FILTRI_Click(object sender, RoutedEventArgs e)
        {
            m_bPopUpFiltriIsOpen = !m_bPopUpFiltriIsOpen;
            POPUP_FILTRI.IsOpen = m_bPopUpFiltriIsOpen;
            
            // Sets the logical focus inside the popup's focus scope to the description box, on
            // both opening and closing clicks.
            FocusManager.SetFocusedElement(this.POPUP_FILTRI, TBOX_VEI_DESCR);
        }

        private void POPUP_FILTRI_Closed(object sender, EventArgs e)
        {
            m_bPopUpFiltriIsOpen = false;
        }

        private void CB_LOAD_BY_REPARTO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Reparto TheSelectedReparto = ((Reparto)CB_LOAD_BY_REPARTO.SelectedItem);
            if (TheSelectedReparto != null)
            {   // Controllo la pulizia del campo
                // An empty description is not copied, so the previous filter value stays.
                if (TheSelectedReparto.ItemDescr.Length > 0)
                {
                    m_DataHandler.FiltriLavorazioni.RepartiSelectedString = TheSelectedReparto.ItemDescr;
                }
                // Only positive codes are stored; for example, a department with RepCod 0 updates
                // the description but keeps the old RepartiSelectedCod.
                if (TheSelectedReparto.RepCod > 0)
                {
                    m_DataHandler.FiltriLavorazioni.RepartiSelectedCod = TheSelectedReparto.RepCod;
                }
            }
        }
        private void CB_STATI_PRATICA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast yields null for items of another type, which are then ignored like an
            // empty selection.
            TouchItemBase TheSelectedStatoPratica = (CB_STATI_PRATICA.SelectedItem as TouchItemBase);
            // Controllo la pulizia del campo
            if (TheSelectedStatoPratica != null)
            {
                if (TheSelectedStatoPratica.ItemDescr.Length > 0)
                {
                    m_DataHandler.FiltriLavorazioni.StatiPraticaSelectedString = TheSelectedStatoPratica.ItemDescr;
                }
            }
        }
        private void CB_STATI_LAV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TouchItemBase TheSelectedStatoLav = (CB_STATI_LAV.SelectedItem as TouchItemBase);
            // Controllo la pulizia del campo
            if (TheSelectedStatoLav != null)
            {
                if (TheSelectedStatoLav.ItemDescr.Length > 0)
                {
                    m_DataHandler.FiltriLavorazioni.StatiLavorazioneSelectedString = TheSelectedStatoLav.ItemDescr;
                }
            }
        }
        private void CB_STATI_LAV_VEIC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TouchItemBase TheSelectedStatoLavVEIC = (CB_STATI_LAV_VEIC.SelectedItem as TouchItemBase);
            // Controllo la pulizia del campo
            if (TheSelectedStatoLavVEIC != null)
            {
                if (TheSelectedStatoLavVEIC.ItemDescr.Length > 0)
                {
                    m_DataHandler.FiltriLavorazioni.StatiLavorazioneVeicSelectedString = TheSelectedStatoLavVEIC.ItemDescr;
                }
            }
        }

        private void POPUP_FILTRI_PRATICHE_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking the key handled stops it from routing further, for example to the parent
                // window.
                e.Handled = true;
                POPUP_FILTRI.IsOpen = false;
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Enter runs the same path as the Apply button.
                ElabComandoApplica();
            }
        }
        private void BTN_FILTRI_PREDEF_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Calls Init on the shared filter object; the popup stays open.
            m_DataHandler.FiltriLavorazioni.Init();
        }
        private void BTN_APPLICA_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ElabComandoApplica();
        }
        private void ElabComandoApplica()
        {
            // The popup is closed first and reopened only if validation fails.
            POPUP_FILTRI.IsOpen = false;
            
            StringBuilder FiltriErrors = new StringBuilder();
            // Controlli di congruenza per le date
            if (m_DataHandler.FiltriLavorazioni.DaDataEntrata.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.DaDataPrevistaConsegna) > 0                    ||
                m_DataHandler.FiltriLavorazioni.DaDataEntrata.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.ADataEntrata) > 0                           ||
                m_DataHandler.FiltriLavorazioni.DaDataPrevistaConsegna.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.ADataPrevistaConsegna) > 0)
            {
                // avv.002 - date incoerenti
                FiltriErrors.Append(UESSE.Touch.Resources.Properties.Resources.USRMSGTXT_AVV_DATE_INCOERENTI);
                // Collects one line per failing date pair to fill the message's placeholder; a
                // positive CompareShortDateTo result means the first date is after the second.
                StringBuilder DateIncoerenti = new StringBuilder();
                if (m_DataHandler.FiltriLavorazioni.DaDataEntrata.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.DaDataPrevistaConsegna) > 0)
                {
                    DateIncoerenti.AppendLine().Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_ENTR).Append("-").Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_PREV_CONSEGNA);
                }
                if (m_DataHandler.FiltriLavorazioni.DaDataEntrata.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.ADataEntrata) > 0)
                {
                    DateIncoerenti.AppendLine().Append("Da ").Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_ENTR).Append("-").Append("A ").Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_ENTR);
                }
                if (m_DataHandler.FiltriLavorazioni.DaDataPrevistaConsegna.CompareShortDateTo(m_DataHandler.FiltriLavorazioni.ADataPrevistaConsegna) > 0)
                {
                    DateIncoerenti.AppendLine().Append("Da ").Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_PREV_CONSEGNA).Append("-").Append("A ").Append(UESSE.Touch.Resources.Properties.Resources.APPSTR_DATA_PREV_CONSEGNA);
                }
                // Example: if only DaDataEntrata is after ADataEntrata, the placeholder becomes a
                // newline followed by "Da " + entry label + "-A " + entry label.
                FiltriErrors.Replace(UESSE.Touch.Resources.Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, DateIncoerenti.ToString());
            }
            // The builder is non-empty only when the date check failed, as nothing else has
            // written to it yet.
            if (FiltriErrors.Length > 0)
            {   // Notifico l'errore
                MessageBox.Show(FiltriErrors.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                POPUP_FILTRI.IsOpen = true;
                // Reopens the popup with focus on the first date picker so the user can correct
                // the range.
                FocusManager.SetFocusedElement(this.POPUP_FILTRI, DTPKR_DA_DTENTRATA);
            }
            else
            {
                // Reuses the still-empty builder to collect any error raised while saving.
                m_DataHandler.FiltriLavorazioni.SaveState(FiltriErrors);
                if (FiltriErrors.Length > 0)
                {   // The filters still apply; only their saving failed.
                    MessageBox.Show(FiltriErrors.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (ApplicaFiltriCallerCallBack != null)
                {
                    // Notifies the caller even when saving failed.
                    ApplicaFiltriCallerCallBack.Invoke(true);
                }
                // Aggiorno il contenuto del campo di descrizione grafica
                BindingExpression BindingExpDettFiltri = TXTBLK_DETT_FILTRI.GetBindingExpression(TextBlock.TextProperty);
                if (BindingExpDettFiltri != null)
                {   // Aggiorna la property a cui si è legati
                    // Makes the summary TextBlock read its bound source again so it shows the
                    // filters just applied.
                    BindingExpDettFiltri.UpdateTarget();
                }
            }
        }
    }
}
