/*
 * Holds the values of one tr record in public fields and writes them as one row into the tr table,
 * using the connection of a MySQL transaction supplied by the caller. Callers set the fields first
 * and then call inserisciCampiTR. The fields are read only during that call, so the values they
 * hold at that moment are the ones stored.
 */
namespace AlraLix
{
    using System;
    using MySql.Data.MySqlClient;
    
    
    public class campi_tr
    {
        
        public string ip_server = "";
        
        public string cod_magazzino = "";
        
        public long idCarscar = 0;
        
        public long codMagM = 0;
        
        public long codMagD = 0;
        
        /// <summary>
        /// Stored in the nomeCentro column; the destination id comes from codMagD instead.
        /// </summary>
        public string magazzino_dest = "";
        
        public long numero = 0;
        
        public long colli = 0;
        
        public string porto = "";
        
        public string trasporto = "";
        
        public string peso = "";

        /// <summary>
        /// Needs trans to have an open connection, which is neither opened nor closed here, so its
        /// lifetime stays with the caller.
        /// </summary>
        public void inserisciCampiTR(MySqlTransaction trans)
        {
            MySqlConnection myConn = null;
            int n;
            bool fineChiusura = false;
            string myQueryString = "";
            try
            {
                myConn = trans.Connection;
                MySqlCommand myCommand = new MySqlCommand();
                myCommand.Connection = myConn;
                myQueryString = "insert into tr(idCentro,numero,idCentroDestinatario,colli,porto,trasporto,idCarscar,nomeCentro,peso) values (@idCentro,@numero,@idCentroDestinatario,@colli,@porto,@trasporto,@idCarscar,@nomeCentro,@peso)";
                myCommand.CommandText = myQueryString;
                myCommand.Parameters.AddWithValue("@idCentro", this.cod_magazzino);
                // Numeric fields are sent as decimal text, e.g. numero 42 becomes "42", and MySQL
                // converts them to the column types.
                myCommand.Parameters.AddWithValue("@numero", this.numero.ToString());
                myCommand.Parameters.AddWithValue("@idCentroDestinatario", this.codMagD.ToString());
                myCommand.Parameters.AddWithValue("@colli", this.colli.ToString());
                myCommand.Parameters.AddWithValue("@porto", this.porto);
                myCommand.Parameters.AddWithValue("@trasporto", this.trasporto);
                myCommand.Parameters.AddWithValue("@idCarscar", this.idCarscar.ToString());
                myCommand.Parameters.AddWithValue("@nomeCentro", this.magazzino_dest);
                myCommand.Parameters.AddWithValue("@peso", this.peso);
                n = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                fineChiusura = true;
            }
            catch (Exception e)
            {
                // The message is written to standard error and the exception is rethrown, so the
                // caller still sees a failed insert.
                System.Console.Error.WriteLine(e.Message);
                throw (e);
            }
        }
    }
}
