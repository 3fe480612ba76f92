/*
 * Holds four public fields, with valore kept as the string "0" by default.
 */
namespace AlraLix
{
    public class valore_articoli_salvadanai
    {
        public int id_contributo = 0;
        public int id_salvadanaio = 0;
        public string codice = "";
        public string valore = "0";
    }
}
