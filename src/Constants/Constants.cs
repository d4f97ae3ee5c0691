/*
 * Lists the amortisation and interest frequencies offered to the user and converts each one to
 * months per period. Itens builds a new list on every access. FrequenciaEmMeses maps any text it
 * does not know, null included, to 1, which is the same as monthly.
 */
using System.Collections.Generic;

namespace Constants {
public static class Constants {
    public static class FrequenciasDeAmortizacao {
        public static List<string> Itens => new List<string> { "Mensal", "Bimestral", "Trimestral", "Semestral", "Anual" };
        public static int FrequenciaEmMeses (string frequencia) => frequencia switch {
            "Anual"      => 12,
            "Semestral"  => 6,
            "Trimestral" => 3,
            "Bimestral"  => 2,
            _            => 1
        };
    }
}
}
