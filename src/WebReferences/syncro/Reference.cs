//------------------------------------------------------------------------------
// Proxy del web service di sincronizzazione (io_zalrovia.asmx), nello stile del codice generato
// da "Aggiungi riferimento Web". Solo i metodi usati dalla libreria.
//------------------------------------------------------------------------------

namespace AlraLix.syncro {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Diagnostics;
    using System.ComponentModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IO_ZALROVIASoap", Namespace="http://tempuri.org/")]
    public partial class IO_ZALROVIA : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public IO_ZALROVIA() {
            this.Url = global::AlraLix.Properties.Settings.Default.AlraLix_syncro_IO_ZALROVIA;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/server_send_sqlcodif", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string server_send_sqlcodif(string msg, string tipo, string id, int num_statement, string[] elenco_statement, string ip) {
            object[] results = this.Invoke("server_send_sqlcodif", new object[] {
                        msg,
                        tipo,
                        id,
                        num_statement,
                        elenco_statement,
                        ip});
            return ((string)(results[0]));
        }
    }
}
