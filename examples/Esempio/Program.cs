using System;
using System.Data;
using AlraLix;
using MySql.Data.MySqlClient;
using VodaPcConnection;

// Esempio: la sede crea un gruppo e un sottogruppo di articoli; la libreria li scrive nello schema
// centrale e li replica nei negozi. Stampa i gruppi della sede e quelli arrivati al negozio.
public static class Program
{
    public static void Main()
    {
        string ip_server = "127.0.0.1";
        DataTable negozi = new daticentri().dammi_elenco_negozi(ip_server);
        cls_gruppo_sottogruppo_marche classi = new cls_gruppo_sottogruppo_marche(ip_server, negozi, negozi);

        int idgruppo = classi.insertGruppo("TELEFONIA", false);
        classi.insertSottoGruppo("SMARTPHONE", idgruppo.ToString(), false);

        foreach (DataRow r in classi.gruppi().Rows)
            Console.WriteLine("sede: gruppo " + r["id"] + " " + r["famiglia"]);
        foreach (DataRow r in classi.sottoGruppi(idgruppo.ToString()).Rows)
            Console.WriteLine("sede: sottogruppo " + r["id"] + " " + r["categoria"]);

        daticentri negozio = new daticentri(negozi);
        negozio.caricaMagazzinoBynome("NEGOZIO1");
        using (MySqlConnection conn = new Connessione().connect_shop(negozio.ip, negozio.nomedb))
        {
            MySqlCommand cmd = new MySqlCommand("select famiglia from famiglia where id=@id", conn);
            cmd.Parameters.AddWithValue("@id", idgruppo);
            Console.WriteLine(negozio.magazzino + ": gruppo replicato " + cmd.ExecuteScalar());
        }
    }
}
