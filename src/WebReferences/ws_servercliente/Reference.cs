//------------------------------------------------------------------------------
// Proxy del web service del server cliente (Service_ZalroVia_Server.asmx), nello stile del codice generato
// da "Aggiungi riferimento Web". Solo i metodi usati dalla libreria; i chiamanti impostano Url.
//------------------------------------------------------------------------------

namespace AlraLix.ws_servercliente {
    using System;
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Diagnostics;
    using System.ComponentModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public partial class Service1 : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public Service1() {
            this.Url = global::AlraLix.Properties.Settings.Default.AlraLix_ws_servercliente_Service1;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/dammi_jit_daaltripdv", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataTable dammi_jit_daaltripdv(string dal, string al, int codice_negozio) {
            object[] results = this.Invoke("dammi_jit_daaltripdv", new object[] {
                        dal,
                        al,
                        codice_negozio});
            return ((DataTable)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/blocca_imei", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool blocca_imei(string idcentro, string imei, string codice, string id_operatore, string operatore, string id_prenotazione) {
            object[] results = this.Invoke("blocca_imei", new object[] {
                        idcentro,
                        imei,
                        codice,
                        id_operatore,
                        operatore,
                        id_prenotazione});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/sblocca_imei", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool sblocca_imei(string idcentro, string imei, string codice, string id_operatore, string operatore, string id_prenotazione) {
            object[] results = this.Invoke("sblocca_imei", new object[] {
                        idcentro,
                        imei,
                        codice,
                        id_operatore,
                        operatore,
                        id_prenotazione});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/trasferimento_vendita_altropdv", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int trasferimento_vendita_altropdv(string id, string idcentro, string[] elenco_articoli, string idcentro_altropdv, string idoperatore, string operatore, string codice_iva, string tipodoc) {
            object[] results = this.Invoke("trasferimento_vendita_altropdv", new object[] {
                        id,
                        idcentro,
                        elenco_articoli,
                        idcentro_altropdv,
                        idoperatore,
                        operatore,
                        codice_iva,
                        tipodoc});
            return ((int)(results[0]));
        }
    }
}
