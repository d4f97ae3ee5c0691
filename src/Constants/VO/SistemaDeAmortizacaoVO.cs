/*
 * Defines the amortisation systems a contract can use. The private constructor limits them to
 * three instances, with the codes SAC, SACRJ and PRICE. The view model stores and compares the
 * Codigo string, not the object. Sistemas returns a new list on each call, in the order SAC, SAC
 * with interest redistribution, Price.
 */
using System.Collections.Generic;

namespace Constants.VO {
public class SistemaDeAmortizacaoVO {
    public static readonly SistemaDeAmortizacaoVO Sac            = new SistemaDeAmortizacaoVO("SAC",   "SAC");
    public static readonly SistemaDeAmortizacaoVO SacRedistJuros = new SistemaDeAmortizacaoVO("SACRJ", "SAC com redistribuição de juros");
    public static readonly SistemaDeAmortizacaoVO Price          = new SistemaDeAmortizacaoVO("PRICE", "Price");
    public string Codigo    { get; }
    public string Descricao { get; }
    private SistemaDeAmortizacaoVO (string codigo, string descricao) {
        Codigo    = codigo;
        Descricao = descricao;
    }
    public static List<SistemaDeAmortizacaoVO> Sistemas () => new List<SistemaDeAmortizacaoVO> { Sac, SacRedistJuros, Price };
}
}
