using System;

namespace AlraLix
{
    /// <summary>
    /// Un destinatario di un SMS inviato (dettagli_invio_sms). Idcentro e' null per i messaggi
    /// del centrale senza negozio.
    /// </summary>
    public class SMSDettagli
    {
        private int _id;
        private string _numero;
        private int? _idcentro;

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        public string Numero
        {
            set { _numero = value; }
            get { return _numero; }
        }
        public int? Idcentro
        {
            set { _idcentro = value; }
            get { return _idcentro; }
        }
    }
}
