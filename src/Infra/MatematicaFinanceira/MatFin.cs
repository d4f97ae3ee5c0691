using System;
using static Constants.Constants;

namespace Infra.MatematicaFinanceira {
/// <summary>
/// Rates are annual percentages, null counts as 0, and the results are fractions.
/// </summary>
public static class MatFin {
    /// <summary>Compound rate for a number of calendar days.</summary>
    public static double TaxaDeJuros (decimal? taxaAnual, int dias) => Math.Pow(1 + (double)(taxaAnual ?? 0) / 100, dias / 365.0) - 1;
    /// <summary>Compound rate for one period of the frequency.</summary>
    public static double TaxaDeJuros (decimal? taxaAnual, string frequencia) => Math.Pow(1 + (double)(taxaAnual ?? 0) / 100, FrequenciasDeAmortizacao.FrequenciaEmMeses(frequencia) / 12.0) - 1;
    /// <summary>The fixed instalment that pays off the amount in the number of instalments, rounded to cents.</summary>
    public static decimal ValorDaPrestacaoSistemaPrice (decimal valor, int parcelas, double taxa) =>
        taxa == 0 ? Math.Round(valor / parcelas, 2)
                  : Math.Round((decimal)((double)valor * taxa / (1 - Math.Pow(1 + taxa, -parcelas))), 2);
}
}
