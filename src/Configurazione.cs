/*
 * Holds one named configuration as an in-memory record. The constructor fixes an identity and a
 * creation timestamp, and it leaves a long list of settings to be filled in afterwards. Each
 * setting is a public property that reads or writes its own private field directly, with no
 * validation, conversion, change notification or link to any other setting. The code that fills
 * these properties therefore decides what each value means and what range it may take. Int
 * settings read 0 and string settings read null until assigned, and int? settings stay null, so an
 * unset value can be told apart from an explicit 0. ToString combines the name and the creation
 * date into display text.
 */
using System;
using System.Windows.Forms;

using ExpressionParser;

namespace AlraLix
{
    /// <summary>
    /// Instances are mutable and have no locking. Every setter overwrites its field at once, so
    /// code sharing one instance sees whichever write came last. Only Myid and Data cannot be
    /// changed from outside after construction.
    /// </summary>
    public class Configurazione
    {
        #region VARIABILI
        /// <summary>
        /// Written only in the constructor and exposed through a getter with no setter, so an
        /// instance keeps the same identity for its whole life. Two instances built with the same
        /// name still get different values.
        /// </summary>
        private Guid _myid;
        /// <summary>
        /// This is the only value the constructor takes from the caller. It stays writable
        /// afterwards through Nome, so the text ToString returns can change while Myid and Data
        /// stay fixed.
        /// </summary>
        private string _nome;
        /// <summary>
        /// Set to local time (DateTime.Now, not UTC) when the object is built. It records
        /// construction time and is not updated when any setting changes later.
        /// </summary>
        private DateTime _data;
        /// <summary>
        /// Most fields from here on back one public property with a similar name. Until something
        /// assigns them, the int fields hold 0 and the string fields hold null, and nothing in this
        /// class replaces those defaults.
        /// </summary>
        private int _WhatsApp_licenze;
        /// <summary>
        /// Kept as a string, so any numeric use needs parsing by the code that reads it. Null or
        /// non-numeric text is passed through unchanged.
        /// </summary>
        private string _riscossionebuoni_max_gg;
        private string _start_rt;
        private int _abilita_paystore;
        private int _permettisconto;
        /// <summary>
        /// Exposed through the property Chisura_obbligaotoria_facoltativa, whose spelling differs
        /// from this field's. Search for that exact property name when tracing callers.
        /// </summary>
        private int _chiusura_obbligatoria_facoltativa;
        private string _userwsSms;
        private string _pwdwsSms;
        private string _nomeProviderSms;
        private string _mittenteSms;
        private int _permetticambioprezzo;
        private int _stampaimeiscontrino;
        /// <summary>
        /// Unlike its int neighbours this flag is nullable. On a fresh instance it is null, so
        /// reading .Value without checking HasValue throws InvalidOperationException.
        /// </summary>
        private int? _notascontoobbligatorio;
        private int _stampanumtelefono;
        private int _StampaBarcodeVendita;
        /// <summary>
        /// Declared with String rather than string. Both name System.String, so the choice of
        /// keyword changes nothing.
        /// </summary>
        private String _emaildestinatari;
        private int? _cambiopassword;
        private int? _stampaoperatore;
        private int? _StampaCodiceArt;
        private int? _disattivaflagscontrino;
        private int _contattiobbligatori;
        private int? _privacyobbligatoria;
        private String _pathdoc;
        private int? _verificaacquisizionedoccli;
        private int _lungscontrino;
        private int _magraggruppamento;
        private String _version;
        private int _gestioneimei;
        private int _checkstatocassa;
        private int _touch;
        /// <summary>
        /// Both row and character counts are plain ints with no bounds enforced here. Zero or
        /// negative values are stored and returned unchanged.
        /// </summary>
        private int _numrowsnonfisc;
        private int _numcharrownonfisc;
        private String _ScontrinoCortesia;
        /// <summary>
        /// Exposed as Stampaetichette__, with two trailing underscores. The paired _etichetta_ is
        /// exposed as Etichetta__, and the Gest variants have no underscores, so each needs its
        /// exact spelling.
        /// </summary>
        private int _stampaetichette_;
        private string _etichetta_;
        private int _stampaetichetteGest;
        private string _etichettaGest;
        /// <summary>
        /// These three are nullable. A null value means nothing assigned the setting, which differs
        /// from an assigned 0.
        /// </summary>
        private int? _raggruppaperpiste;
        private int? _targetcongruppi;
        private int? _streetprice;
        private int _installazlocale;
        private int _fidelity_config;
        private int _salta_blocco_chiusura;
        private string _ritiro_usato_config;
        private string _usato_link_tradein;
        private int _note_finanziamento_obbligatorie;
        private string _lingua;
        private int _progressivofiscale;
        private int _barcodedacodart;
        private int _scorporaivafatture;
        private string _docconscontrino;
        private int? _gestionesim;
        private string _trragsocdiverse;
        private string _codivaesenzione;
        private string _wsservercliente;
        private string _emailassistenza;
        private string _pwdassistenza;
        private string _fidelity_prefisso;
        private int _fidelity_digitale_soglia_min;
        private int _fidelity_digitale_qtaGenerazioneAutomatica;
        private int _importaimeitr;
        private int _importasimtr;
        private int _progressivodocsuaazienda;
        private int _corrispettivipergruppo;
        private int _multigestore;
        private int _consentiselezioneimei;
        private int? _configgrafica;
        private string _notecreditosuocontogestore;
        private string _docncgestore;
        private int _checkdispoglobal;
        private int? _aggiornaprezzitutticentri;
        private int? _contabilita;
        private string _pagamentoncgestore;
        private string _prezzotrragsocdiverse;
        private string _tiporeportchiusura;
        /// <summary>
        /// The nullable flags in this stretch follow the same null-until-assigned rule. Callers
        /// comparing them with == 1 get false when the value is null, with no exception.
        /// </summary>
        private int? _multicassa;
        private int? _multipostazione;
        private int? _venditaaltripdv;
        private string _pdvDefault_Venditaaltripdv;
        private int? _numtelautomatico;
        private int? _disabilitaOperazioniCassa;
        private int? _disabilitaVenditaArticoli;
        private int? _graficihomepage;
        private int? _pagamentitre;
        private string _stamparicevuta;
        private string _stampanonfiscale;
        private int? _zalroviaagenzie;
        private int _circolaritaContatti;
        private int _gestione_compatibili;
        private string _salvadanai_TIM;
        /// <summary>
        /// This field is separate from _numcharrownonfisc. Nothing here keeps the two in step, so
        /// setting one leaves the other unchanged.
        /// </summary>
        private int _Numcharrownonfisc_npuntocassa;
        private int _rimuoviDocScelto;
        private string _pathDefaultSceltaDoc;
        /// <summary>
        /// Exposed under the property name CodiceAccontoOC2. No property named CodiceAccontoOC
        /// exists in this class.
        /// </summary>
        private String _CodiceAccontoOC;
        private String _Sms_OC;
        private string _settingVenditaWindtre;
        private string _stampaChiusuraConfig;
        /// <summary>
        /// Exposed as checkContattiConfig, without the trailing underscore the field carries.
        /// </summary>
        private string _checkContattiConfig_;
        private int _crm_licenze;
        private String _crm_idcentro_default;
        private int _crm_pdv_abilitato;
        private int _crm_gest_abilitato;
        private string _crm_centralino;
        private int _crm_numMax_lavorazioni_contatto;
        private int _richiedi_backup;
        private String _operatoreAutologin;
        private int _privacy_sms;
        private string _privacy_sms_testo;
        private int _prenotazioneimei;
        /// <summary>
        /// Exposed as docPrenotazioneImei. The field name ends in "ime" while the property name
        /// ends in "Imei".
        /// </summary>
        private string _doc_prenotazioneime;
        private string _tr_vendita_altropdv;
        private string _ivatr_vendita_altropdv;
        private string _config_display;
        private string _token_secondhand;
        private string _token_sbs;
        private int _custom_galrotro_imei;
        private int? _FunzioniStart_visibili;
        private int _AutoGeneraGiftcard;
        private string _popupRicontatto_software;
        private int _popupRicontatto_giorni;
        private string _popupRicontatto_form;
        /// <summary>
        /// Exposed as TesseraSanitariGestita, which is spelled differently from this field.
        /// </summary>
        private int _tesseraSanitariaGestita;
        private int _logicaInvertitaVenditaContatto;
        private int _blocca_funzioni_configurazione;
        private int _abilitaModuloDistributore;
        private int _invia_vendite_angelia;
        private int _file_ricariche_chiusura;
        private int _bloccaPrelieviVersamenti;
        /// <summary>
        /// The cash-machine group mixes strings with one int. The path and ip values are stored as
        /// raw text, and nothing parses or checks them when they are set.
        /// </summary>
        private string _cashMachine_modello;
        private string _cashMachine_path;
        private string _cashMachine_ip;
        private int _cashMachine_pos;
        private int _scontrino_smart;

        /// <summary>
        /// This group is also held in the region above and backed by plain pass-through properties.
        /// Only _codpas is an int; the rest read null until assigned.
        /// </summary>
        private int _codpas;
        private string _carscarkey;
        private string _numcodice;
        private string _email;
        private string _tel;
        private string _fax;
        private string _codiceoutlet;
        private string _cod_systemaitalia;
        private string _drivetoken;
        private string _intestazionenonfiscale;
        private string _denominazioneFattura;
        private string _paystore_cod_cli;
        private string _codice_dealer;
        private string _sbs_credenziali;
        private string _sbs_piva_abilitate;





        #endregion
        //------------------ COLONNA NONFISCALE -
        private string _nomecentro;
        private string _nomedb;
        /// <summary>
        /// Address values are held only as text. An invalid value is accepted here and surfaces
        /// only in whatever code consumes it.
        /// </summary>
        private string _ip;
        private string _user;
        private string _pwd;
        private string _iplocal;
        /// <summary>
        /// This is the only int in this group, so it reads 0, not null, before assignment.
        /// </summary>
        private int _priorita;
        /// <summary>
        /// State-like values such as this one, _aperto, _semaforo and _attivo are strings rather
        /// than bools. Any comparison against expected text happens in callers, and case or
        /// whitespace is not normalised here.
        /// </summary>
        private string _abilitato;
        private string _misuratore;
        /// <summary>
        /// Exposed as Denominazione_fattura. It differs only in letter case from
        /// _denominazioneFattura declared earlier, and the two are independent fields holding
        /// separate values.
        /// </summary>
        private string _denominazionefattura;
        private string _nomedbcentrale;
        private string _aperto;
        private string _semaforo;
        private string _azienda;
        private string _attivo;
        private string _mittente;
        private string _ragionesociale;
        private string _taggy;
        private string _codicecliente;
        private string _codicefornitore;
        private string _pi;
        private string _cf;
        private string _codpartdoc;
        private string _imgtestata;

        #region PROPRIETA
        /// <summary>
        /// Getter only. The constructor is the only writer of _myid in this class.
        /// </summary>
        public Guid Myid { get => _myid; }
        public string Nome { get => _nome; set => _nome = value; }
        /// <summary>
        /// Returns the timestamp fixed at construction, and there is no setter. A new instance
        /// built to copy this one gets its own Data, not this value.
        /// </summary>
        public DateTime Data
        {
            get
            {
                return _data;

            }
        }

        public int bloccaPrelieviVersamenti
        { get => _bloccaPrelieviVersamenti; set => _bloccaPrelieviVersamenti = value; }
        public string cashMachine_modello
        { get => _cashMachine_modello; set => _cashMachine_modello = value; }
        public string cashMachine_path
        { get => _cashMachine_path; set => _cashMachine_path = value; }
        public string cashMachine_ip
        { get => _cashMachine_ip; set => _cashMachine_ip = value; }
        public int cashMachine_pos
        { get => _cashMachine_pos; set => _cashMachine_pos = value; }

        /// <summary>
        /// Expression-bodied accessors behave the same as the block-bodied get/set used elsewhere.
        /// The mix of styles across properties has no effect at run time.
        /// </summary>
        public int scontrino_smart
        {
            get => _scontrino_smart;
            set => _scontrino_smart = value;
        }

        public int crm_numMax_lavorazioni_contatto
        {
            get => _crm_numMax_lavorazioni_contatto;
            set => _crm_numMax_lavorazioni_contatto = value;
        }

        public int GestioneCompatibili
        {
            get => _gestione_compatibili;
            set => _gestione_compatibili = value;
        }
        public int invia_vendite_angelia
        {
            get => _invia_vendite_angelia;
            set => _invia_vendite_angelia = value;
        }
        public int file_ricariche_chiusura
        {
            get => _file_ricariche_chiusura;
            set => _file_ricariche_chiusura = value;
        }
        public string salvadanai_TIM
        {
            get => _salvadanai_TIM;
            set => _salvadanai_TIM = value;
        }
        public int AutoGeneraGiftcard
        {
            get => _AutoGeneraGiftcard;
            set => _AutoGeneraGiftcard = value;
        }
        public string token_secondhand
        {
            get => _token_secondhand;
            set => _token_secondhand = value;
        }
        public string config_display
        {
            get => _config_display;
            set => _config_display = value;
        }
        public int custom_galrotro_imei
        {
            get => _custom_galrotro_imei;
            set => _custom_galrotro_imei = value;
        }
        /// <summary>
        /// Stored as text. Parsing it to a number is left to the consumer, which must handle null
        /// and malformed input itself.
        /// </summary>
        public string riscossionebuoni_max_gg
        {
            get { return _riscossionebuoni_max_gg; }
            set { _riscossionebuoni_max_gg = value; }
        }
        public string start_rt
        {
            get => _start_rt;
            set => _start_rt = value;
        }
        public int WhatsApp_licenze
        {
            get => _WhatsApp_licenze;
            set => _WhatsApp_licenze = value;
        }
        public int abilita_paystore
        {
            get { return _abilita_paystore; }
            set { _abilita_paystore = value; }
        }
        public int Permettisconto
        {
            get { return _permettisconto; }
            set { _permettisconto = value; }
        }

        /// <summary>
        /// Property spelling deliberately differs from its field
        /// _chiusura_obbligatoria_facoltativa. Renaming either one breaks callers or the mapping
        /// shown here.
        /// </summary>
        public int Chisura_obbligaotoria_facoltativa
        {
            get { return _chiusura_obbligatoria_facoltativa; }
            set { _chiusura_obbligatoria_facoltativa = value; }
        }
        public int Permetticambioprezzo
        {
            get { return _permetticambioprezzo; }
            set { _permetticambioprezzo = value; }
        }

        public int Stampaimeiscontrino
        {
            get { return _stampaimeiscontrino; }
            set { _stampaimeiscontrino = value; }
        }

        /// <summary>
        /// Nullable, so on a fresh instance it is null. Use HasValue or GetValueOrDefault() rather
        /// than .Value when reading it.
        /// </summary>
        public int? Notascontoobbligatorio
        {
            get { return _notascontoobbligatorio; }
            set { _notascontoobbligatorio = value; }
        }

        public int Stampanumtelefono
        {
            get { return _stampanumtelefono; }
            set { _stampanumtelefono = value; }
        }

        public int StampaBarcodeVendita
        {
            get { return _StampaBarcodeVendita; }
            set { _StampaBarcodeVendita = value; }
        }

        /// <summary>
        /// Kept as one string with no splitting or address checks. Any separator convention belongs
        /// to the code that reads it.
        /// </summary>
        public string Emaildestinatari
        {
            get { return _emaildestinatari; }
            set { _emaildestinatari = value; }

        }
        public int? Cambiopassword
        {
            get { return _cambiopassword; }
            set { _cambiopassword = value; }

        }

        public int? Stampaoperatore
        {
            get { return _stampaoperatore; }
            set { _stampaoperatore = value; }
        }

        public int? StampaCodiceArt
        {
            get { return _StampaCodiceArt; }
            set { _StampaCodiceArt = value; }
        }

        public int? Disattivaflagscontrino
        {
            get { return _disattivaflagscontrino; }
            set { _disattivaflagscontrino = value; }
        }

        public int? Verificaacquisizionedoccli
        {
            get { return _verificaacquisizionedoccli; }
            set { _verificaacquisizionedoccli = value; }
        }
        public int blocca_funzioni_configurazione
        {
            get { return _blocca_funzioni_configurazione; }
            set { _blocca_funzioni_configurazione = value; }
        }
        public string ivatr_vendita_altropdv
        {
            get { return _ivatr_vendita_altropdv; }
            set { _ivatr_vendita_altropdv = value; }
        }
        public string tr_vendita_altropdv
        {
            get { return _tr_vendita_altropdv; }
            set { _tr_vendita_altropdv = value; }
        }

        /// <summary>
        /// PrenotazioneImei and docPrenotazioneImei below are independent fields. Setting the flag
        /// does not fill or clear the document value.
        /// </summary>
        public int PrenotazioneImei
        {
            get => _prenotazioneimei;
            set => _prenotazioneimei = value;
        }

        public string docPrenotazioneImei
        {
            get => _doc_prenotazioneime;
            set => _doc_prenotazioneime = value;
        }

        public string operatoreAutologin
        {
            get => _operatoreAutologin;
            set => _operatoreAutologin = value;
        }

        public int privacy_sms
        {
            get => _privacy_sms;
            set => _privacy_sms = value;
        }

        public string privacy_sms_testo
        {
            get => _privacy_sms_testo;
            set => _privacy_sms_testo = value;
        }

        public int Richiedi_backup
        {
            get => _richiedi_backup;
            set => _richiedi_backup = value;
        }
        /// <summary>
        /// Maps to the field _checkContattiConfig_, which has a trailing underscore the property
        /// lacks.
        /// </summary>
        public string checkContattiConfig
        {
            get => _checkContattiConfig_;
            set => _checkContattiConfig_ = value;
        }
        public int crm_licenze
        {
            get => _crm_licenze;
            set => _crm_licenze = value;
        }

        public string crm_idcentro_default
        {
            get => _crm_idcentro_default;
            set => _crm_idcentro_default = value;
        }

        public string crm_centralino
        {
            get => _crm_centralino;
            set => _crm_centralino = value;
        }
        public int crm_pdv_abilitato
        {
            get => _crm_pdv_abilitato;
            set => _crm_pdv_abilitato = value;
        }
        public int crm_gest_abilitato
        {
            get => _crm_gest_abilitato;
            set => _crm_gest_abilitato = value;
        }
        public string stampaChiusuraConfig
        {
            get => _stampaChiusuraConfig;
            set => _stampaChiusuraConfig = value;
        }

        public int Lungscontrino
        {
            get { return _lungscontrino; }
            set { _lungscontrino = value; }
        }
        public int Magraggruppamento
        {
            get { return _magraggruppamento; }
            set { _magraggruppamento = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// The trailing 2 exists only in the property name. The backing field is _CodiceAccontoOC.
        /// </summary>
        public string CodiceAccontoOC2
        {
            get => _CodiceAccontoOC;
            set => _CodiceAccontoOC = value;
        }

        public string Sms_OC
        {
            get => _Sms_OC;
            set => _Sms_OC = value;
        }

        public int Gestioneimei
        {
            get { return _gestioneimei; }
            set { _gestioneimei = value; }
        }

        public int Checkstatocassa
        {
            get { return _checkstatocassa; }
            set { _checkstatocassa = value; }
        }

        public int Touch
        {
            get { return _touch; }
            set { _touch = value; }
        }

        /// <summary>
        /// No link between row count and characters per row is enforced. Each is stored as given,
        /// including 0.
        /// </summary>
        public int Numrowsnonfisc
        {
            get { return _numrowsnonfisc; }
            set { _numrowsnonfisc = value; }
        }

        public int Numcharrownonfisc
        {
            get { return _numcharrownonfisc; }
            set { _numcharrownonfisc = value; }
        }
        public int CircolaritaContatti
        {
            get { return _circolaritaContatti; }
            set { _circolaritaContatti = value; }
        }

        public string ScontrinoCortesia
        {
            get { return _ScontrinoCortesia; }
            set { _ScontrinoCortesia = value; }
        }

        /// <summary>
        /// The double underscore is part of the public name. Binding or reflection code must use
        /// this exact spelling.
        /// </summary>
        public int Stampaetichette__
        {
            get { return _stampaetichette_; }
            set { _stampaetichette_ = value; }
        }

        public string Etichetta__
        {
            get { return _etichetta_; }
            set { _etichetta_ = value; }
        }

        public int StampaetichetteGest
        {
            get { return _stampaetichetteGest; }
            set { _stampaetichetteGest = value; }
        }

        public string EtichettaGest
        {
            get { return _etichettaGest; }
            set { _etichettaGest = value; }
        }
        public int Abilita_ModuloDistributore
        {
            get => _abilitaModuloDistributore;
            set => _abilitaModuloDistributore = value;
        }
        public int? Raggruppaperpiste
        {
            get { return _raggruppaperpiste; }
            set { _raggruppaperpiste = value; }
        }

        public int? Targetcongruppi
        {
            get { return _targetcongruppi; }
            set { _targetcongruppi = value; }
        }

        public int Installazlocale
        {
            get { return _installazlocale; }
            set { _installazlocale = value; }
        }

        public int fidelity_config
        {
            get { return _fidelity_config; }
            set { _fidelity_config = value; }
        }

        public int salta_blocco_chiusura
        {
            get { return _salta_blocco_chiusura; }
            set { _salta_blocco_chiusura = value; }
        }

        /// <summary>
        /// This property carries a trailing underscore that its field lacks, and so do
        /// usato_link_tradein_ and lingua_ below.
        /// </summary>
        public string ritiro_usato_config_
        {
            get { return _ritiro_usato_config; }
            set { _ritiro_usato_config = value; }
        }

        public string usato_link_tradein_
        {
            get { return _usato_link_tradein; }
            set { _usato_link_tradein = value; }
        }

        public int note_finanziamento_obbligatorie
        {
            get { return _note_finanziamento_obbligatorie; }
            set { _note_finanziamento_obbligatorie = value; }
        }

        public string lingua_
        {
            get { return _lingua; }
            set { _lingua = value; }
        }

        /// <summary>
        /// Maps to _tesseraSanitariaGestita. The spelling of the property and the field differ.
        /// </summary>
        public int TesseraSanitariGestita
        {
            get { return _tesseraSanitariaGestita; }
            set { _tesseraSanitariaGestita = value; }
        }
        public int LogicaInvertitaVenditaContatto
        {
            get { return _logicaInvertitaVenditaContatto; }
            set { _logicaInvertitaVenditaContatto = value; }
        }

        public int Progressivofiscale
        {
            get { return _progressivofiscale; }
            set { _progressivofiscale = value; }
        }

        public int Barcodedacodart
        {
            get { return _barcodedacodart; }
            set { _barcodedacodart = value; }
        }

        public int Scorporaivafatture
        {
            get { return _scorporaivafatture; }
            set { _scorporaivafatture = value; }
        }

        public string Docconscontrino
        {
            get { return _docconscontrino; }
            set { _docconscontrino = value; }
        }

        /// <summary>
        /// Nullable like the other int? settings. Code that reads it must handle null on a fresh
        /// instance.
        /// </summary>
        public int? Gestionesim
        {
            get { return _gestionesim; }
            set { _gestionesim = value; }
        }

        public string Trragsocdiverse
        {
            get { return _trragsocdiverse; }
            set { _trragsocdiverse = value; }
        }

        public string Codivaesenzione
        {
            get { return _codivaesenzione; }
            set { _codivaesenzione = value; }
        }
        public string Wsservercliente
        {
            get { return _wsservercliente; }
            set { _wsservercliente = value; }
        }
        public string Emailassistenza
        {
            get { return _emailassistenza; }
            set { _emailassistenza = value; }
        }

        /// <summary>
        /// Returned exactly as stored. ToString does not include it.
        /// </summary>
        public string Pwdassistenza
        {
            get { return _pwdassistenza; }
            set { _pwdassistenza = value; }
        }

        public string fidelity_prefisso
        {
            get { return _fidelity_prefisso; }
            set { _fidelity_prefisso = value; }
        }

        public int fidelity_digitale_soglia_min
        {
            get { return _fidelity_digitale_soglia_min; }
            set { _fidelity_digitale_soglia_min = value; }
        }

        public int fidelity_digitale_qtaGenerazioneAutomatica
        {
            get { return _fidelity_digitale_qtaGenerazioneAutomatica; }
            set { _fidelity_digitale_qtaGenerazioneAutomatica = value; }
        }

        public int Importaimeitr
        {
            get { return _importaimeitr; }
            set { _importaimeitr = value; }
        }

        public int Importasimtr
        {
            get { return _importasimtr; }
            set { _importasimtr = value; }
        }

        public int Progressivodocsuaazienda
        {
            get { return _progressivodocsuaazienda; }
            set { _progressivodocsuaazienda = value; }
        }

        public int Corrispettivipergruppo
        {
            get { return _corrispettivipergruppo; }
            set { _corrispettivipergruppo = value; }
        }

        public int Multigestore
        {
            get { return _multigestore; }
            set { _multigestore = value; }
        }

        public int Consentiselezioneimei
        {
            get { return _consentiselezioneimei; }
            set { _consentiselezioneimei = value; }
        }

        public int? Configgrafica
        {
            get { return _configgrafica; }
            set { _configgrafica = value; }
        }

        public string Notecreditosuocontogestore
        {
            get { return _notecreditosuocontogestore; }
            set { _notecreditosuocontogestore = value; }
        }

        public string Docncgestore
        {
            get { return _docncgestore; }
            set { _docncgestore = value; }
        }
        public int Checkdispoglobal
        {
            get { return _checkdispoglobal; }
            set { _checkdispoglobal = value; }
        }

        public int? Aggiornaprezzitutticentri
        {
            get { return _aggiornaprezzitutticentri; }
            set { _aggiornaprezzitutticentri = value; }
        }

        public int? Contabilita
        {
            get { return _contabilita; }
            set { _contabilita = value; }
        }

        public string Pagamentoncgestore
        {
            get { return _pagamentoncgestore; }
            set { _pagamentoncgestore = value; }
        }

        public string Prezzotrragsocdiverse
        {
            get { return _prezzotrragsocdiverse; }
            set { _prezzotrragsocdiverse = value; }
        }

        public int? Multicassa
        {
            get { return _multicassa; }
            set { _multicassa = value; }
        }

        public int? Multipostazione
        {
            get { return _multipostazione; }
            set { _multipostazione = value; }
        }

        public int? Venditaaltripdv
        {
            get { return _venditaaltripdv; }
            set { _venditaaltripdv = value; }
        }

        public string pdvDefault_Venditaaltripdv
        {
            get { return _pdvDefault_Venditaaltripdv; }
            set { _pdvDefault_Venditaaltripdv = value; }
        }

        /// <summary>
        /// Nullable, with the same null-until-assigned rule as the other int? flags.
        /// </summary>
        public int? FunzioniStart_visibili
        {
            get { return _FunzioniStart_visibili; }
            set { _FunzioniStart_visibili = value; }
        }
        public int? Numtelautomatico
        {
            get { return _numtelautomatico; }
            set { _numtelautomatico = value; }
        }

        public int? DisabilitaOperazioniCassa
        {
            get { return _disabilitaOperazioniCassa; }
            set { _disabilitaOperazioniCassa = value; }
        }

        public int? DisabilitaVenditaArticoli
        {
            get { return _disabilitaVenditaArticoli; }
            set { _disabilitaVenditaArticoli = value; }
        }

        public int? Graficihomepage
        {
            get { return _graficihomepage; }
            set { _graficihomepage = value; }
        }

        public int? Pagamentitre
        {
            get { return _pagamentitre; }
            set { _pagamentitre = value; }
        }

        public string Stamparicevuta
        {
            get { return _stamparicevuta; }
            set { _stamparicevuta = value; }
        }

        public string Stampanonfiscale
        {
            get { return _stampanonfiscale; }
            set { _stampanonfiscale = value; }
        }

        public int? Zalroviaagenzie
        {
            get { return _zalroviaagenzie; }
            set { _zalroviaagenzie = value; }
        }
        public string popupRicontatto_software
        {
            get { return _popupRicontatto_software; }
            set { _popupRicontatto_software = value; }
        }
        public int popupRicontatto_giorni
        {
            get { return _popupRicontatto_giorni; }
            set { _popupRicontatto_giorni = value; }
        }
        public string popupRicontatto_form
        {
            get { return _popupRicontatto_form; }
            set { _popupRicontatto_form = value; }
        }
        public string codice_dealer
        {
            get => _codice_dealer;
            set => _codice_dealer = value;
        }
        public string cod_systemaitalia
        {
            get => _cod_systemaitalia;
            set => _cod_systemaitalia = value;
        }

        public string paystore_cod_cli
        {
            get => _paystore_cod_cli;
            set => _paystore_cod_cli = value;
        }

        public string sbs_credenziali
        {
            get => _sbs_credenziali;
            set => _sbs_credenziali = value;
        }
        public string sbs_piva_abilitate
        {
            get => _sbs_piva_abilitate;
            set => _sbs_piva_abilitate = value;
        }
        /// <summary>
        /// Int, so it reads 0 before assignment. The rest of this group are strings that read null.
        /// </summary>
        public int Codpas
        {
            get => _codpas;
            set => _codpas = value;
        }

        public string Carscarkey
        {
            get => _carscarkey;
            set => _carscarkey = value;
        }

        public string Numcodice
        {
            get => _numcodice;
            set => _numcodice = value;
        }

        public string Email
        {
            get => _email;
            set => _email = value;
        }

        public string Tel
        {
            get => _tel;
            set => _tel = value;
        }

        public string Fax
        {
            get => _fax;
            set => _fax = value;
        }

        public string Codiceoutlet
        {
            get => _codiceoutlet;
            set => _codiceoutlet = value;
        }

        
        public string Drivetoken
        {
            get => _drivetoken;
            set => _drivetoken = value;
        }

        public string Intestazionenonfiscale
        {
            get => _intestazionenonfiscale;
            set => _intestazionenonfiscale = value;
        }
        #endregion
        //------------------ COLONNA NONFISCALE -
        public string Nomecentro
        {
            // From here to Imgtestata the properties read and write the group of fields declared
            // after the VARIABILI region.
            get => _nomecentro;
            set => _nomecentro = value;
        }

        public string Nomedb
        {
            get => _nomedb;
            set => _nomedb = value;
        }

        public string Ip
        {
            get => _ip;
            set => _ip = value;
        }

        public string User
        {
            get => _user;
            set => _user = value;
        }

        /// <summary>
        /// Returned exactly as stored. ToString uses only Nome and Data, so this value never
        /// appears in display text.
        /// </summary>
        public string Pwd
        {
            get => _pwd;
            set => _pwd = value;
        }

        public string Iplocal
        {
            get => _iplocal;
            set => _iplocal = value;
        }

        /// <summary>
        /// The only int property in this group, with a default of 0. No ordering or range is
        /// enforced.
        /// </summary>
        public int Priorita
        {
            get => _priorita;
            set => _priorita = value;
        }

        public string Abilitato
        {
            get => _abilitato;
            set => _abilitato = value;
        }

        public string Misuratore
        {
            get => _misuratore;
            set => _misuratore = value;
        }

        /// <summary>
        /// Reads and writes _denominazionefattura, the all-lowercase field. The differently cased
        /// _denominazioneFattura is not touched here.
        /// </summary>
        public string Denominazione_fattura
        {
            get => _denominazionefattura;
            set => _denominazionefattura = value;
        }

        public string Nomedbcentrale
        {
            get => _nomedbcentrale;
            set => _nomedbcentrale = value;
        }

        public string Aperto
        {
            get => _aperto;
            set => _aperto = value;
        }

        public string Semaforo
        {
            get => _semaforo;
            set => _semaforo = value;
        }
        public string Azienda
        {
            get => _azienda;
            set => _azienda = value;
        }

        public string Attivo
        {
            get => _attivo;
            set => _attivo = value;
        }

        public string Mittente
        {
            get => _mittente;
            set => _mittente = value;
        }

        public string Ragionesociale
        {
            get => _ragionesociale;
            set => _ragionesociale = value;
        }

        public string Taggy
        {
            get => _taggy;
            set => _taggy = value;
        }

        public string Codicecliente
        {
            get => _codicecliente;
            set => _codicecliente = value;
        }

        public string Codicefornitore
        {
            get => _codicefornitore;
            set => _codicefornitore = value;
        }

        public string Pi
        {
            get => _pi;
            set => _pi = value;
        }

        public string Cf
        {
            get => _cf;
            set => _cf = value;
        }

        public string Codpartdoc
        {
            get => _codpartdoc;
            set => _codpartdoc = value;
        }

        public string Imgtestata
        {
            get => _imgtestata;
            set => _imgtestata = value;
        }
        //------------------ END COLONNA NONFISCALE -

        public int Contattiobbligatori
        {
            // Plain int pass-through that reads 0 until assigned, whereas Privacyobbligatoria
            // below is nullable and reads null.
            get { return _contattiobbligatori; }
            set { _contattiobbligatori = value; }
        }

        /// <summary>
        /// Nullable, so null here means the setting was never assigned. That is distinct from an
        /// explicit 0.
        /// </summary>
        public int? Privacyobbligatoria
        {
            get { return _privacyobbligatoria; }
            set { _privacyobbligatoria = value; }
        }

        /// <summary>
        /// Held only as text. Nothing checks that the path exists, and separators are not
        /// normalised, so an empty or null path reaches consumers unchanged.
        /// </summary>
        public string Pathdoc
        {
            get { return _pathdoc; }
            set { _pathdoc = value; }
        }

        public int? Streetprice
        {
            get { return _streetprice; }
            set { _streetprice = value; }
        }

        /// <summary>
        /// The SMS credentials and provider values are four independent strings. Assigning one does
        /// not check or clear the others.
        /// </summary>
        public string UserwsSms
        {
            get => _userwsSms;
            set => _userwsSms = value;
        }

        public string PwdwsSms
        {
            get => _pwdwsSms;
            set => _pwdwsSms = value;
        }

        public string nomeProviderSms
        {
            get => _nomeProviderSms;
            set => _nomeProviderSms = value;
        }
        public string MittenteSms
        {
            get => _mittenteSms;
            set => _mittenteSms = value;
        }
        /// <summary>
        /// Independent of Numcharrownonfisc. Both can be set to different values, and this class
        /// never chooses between them.
        /// </summary>
        public int Numcharrownonfisc_npuntocassa
        {
            get => _Numcharrownonfisc_npuntocassa;
            set => _Numcharrownonfisc_npuntocassa = value;
        }
        public int rimuoviDocScelto
        {
            get => _rimuoviDocScelto;
            set => _rimuoviDocScelto = value;
        }
        /// <summary>
        /// Same treatment as Pathdoc: stored verbatim, with no existence check or normalisation.
        /// </summary>
        public string pathDefaultSceltaDoc
        {
            get => _pathDefaultSceltaDoc;
            set => _pathDefaultSceltaDoc = value;
        }
        public string settingVenditaWindtre
        {
            get => _settingVenditaWindtre;
            set => _settingVenditaWindtre = value;
        }
        #region COSTRUTTORI
        /// <summary>
        /// Fills the three identity values in order: a fresh Guid, the given name through the Nome
        /// setter, and the current local time. A null or empty name is accepted as is. Every other
        /// setting keeps its type default (0 or null), so callers must assign the settings they
        /// need after construction.
        /// </summary>
        public Configurazione(string NomeConfigurazione)
        {
            _myid = Guid.NewGuid();
            Nome = NomeConfigurazione;
            _data = DateTime.Now;

        }

        /// <summary>
        /// Builds display text as the name followed by the short date of Data in brackets. For a
        /// configuration named "Base" this gives "Base[" + short date + "]", with the time of day
        /// dropped. The date follows the current culture's short date pattern, so the same instance
        /// can print differently under different regional settings. A null Nome concatenates as
        /// empty text, leaving only the bracketed date.
        /// </summary>
        public override string ToString()
        {
            return Nome + "[" + Data.ToShortDateString() + "]";
        }
    }
    #endregion

}
