/*
 * The financing contract as the server stores it. It holds the header fields, three accounting
 * accounts and the computed instalment schedule. The nested objects start out already created, so
 * a fresh contract's view model can read or set their fields without null checks. The server sets
 * Id on the first save and a new TimeStamp on every save. The view model writes both back into
 * this instance, so saving the same object again replaces the stored contract instead of adding
 * another one. Parcelas carries the schedule the view model computed.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO {
public class ContratoDeFinanciamentoDTO {
    public int                  Id                              { get; set; }
    /// <summary>
    /// Renewed by Financeiro3 on every save, even when Id stays the same.
    /// </summary>
    public long                 TimeStamp                       { get; set; }
    public string               NumeroDoContrato                { get; set; }
    public DateTime             DataDaContratacao               { get; set; }
    public EmpresaDTO           Empresa                         { get; set; } = new EmpresaDTO();
    public UnidadeDeNegocioDTO  UnidadeDeNegocio                { get; set; } = new UnidadeDeNegocioDTO();
    public CedenteDTO           Fornecedor                      { get; set; } = new CedenteDTO();
    public string               Objeto                          { get; set; }
    public MoedaDTO             Moeda                           { get; set; } = new MoedaDTO();
    /// <summary>
    /// Null until a quote is applied. MatFin counts a null rate as 0.
    /// </summary>
    public decimal?             TaxaDeCambioInicial             { get; set; }
    public decimal              ValorTomado                     { get; set; }
    /// <summary>
    /// Holds a SistemaDeAmortizacaoVO.Codigo.
    /// </summary>
    public string               SistemaDeAmortizacao            { get; set; }
    /// <summary>
    /// Holds one of the texts in Constants.FrequenciasDeAmortizacao.Itens. Any other text counts as
    /// monthly.
    /// </summary>
    public string               FrequenciaAmortizacoes          { get; set; }
    public string               FrequenciaPgtoJuros             { get; set; }
    public int                  NumeroDeParcelas                { get; set; }
    /// <summary>
    /// Counted in instalments. With Carencia 2, the first two rows amortise nothing.
    /// </summary>
    public int                  Carencia                        { get; set; }
    public bool                 PagaJurosNaCarencia             { get; set; }
    public decimal?             TaxaAnualDeJuros                { get; set; }
    public DateTime?            DataDoPrimeiroVencimento        { get; set; }
    /// <summary>
    /// Used when interest has its own frequency, and may fall before DataDoPrimeiroVencimento.
    /// </summary>
    public DateTime?            DataDoPrimeiroVencimentoJuros   { get; set; }
    public ContaContabilDTO     ContaDebitoCapital              { get; set; } = new ContaContabilDTO();
    public ContaContabilDTO     ContaDebitoProvisaoJuros        { get; set; } = new ContaContabilDTO();
    public ContaContabilDTO     ContaCredito                    { get; set; } = new ContaContabilDTO();
    public List<ParcelaDTO>     Parcelas                        { get; set; } = new List<ParcelaDTO>();

    /// <summary>
    /// The contract's own copy of the lender's data.
    /// </summary>
    public class CedenteDTO {
        public int      Id              { get; set; }
        public string   Nome            { get; set; }
        public string   NomeFantasia    { get; set; }
        public string   Cnpj            { get; set; }
        public string   Cpf             { get; set; }
        public bool     IsJuridica      { get; set; }
    }

    public class ParcelaDTO {
        public int      Sequencia               { get; set; }
        public DateTime DataDeVencimento        { get; set; }
        public int      DiasTranscorridos       { get; set; }
        /// <summary>
        /// In a schedule with quarterly amortisation and monthly interest, the rows between
        /// amortisations pay interest only.
        /// </summary>
        public bool     IsPagarAmortizacao      { get; set; }
        public bool     IsPagarJuros            { get; set; }
        /// <summary>
        /// A percentage, not a fraction. A Price schedule at 12% a year gives about 0.9489 here.
        /// </summary>
        public decimal  PercentagemDeJuros      { get; set; }
        public decimal  ValorDosJuros           { get; set; }
        /// <summary>
        /// Can be lower than ValorDosJuros. During grace without interest payment it is 0, and the
        /// accrued interest is added to the balance instead.
        /// </summary>
        public decimal  ValorDosJurosAPagar     { get; set; }
        public decimal  ValorDaAmortizacao      { get; set; }
        public decimal  ValorDaPrestacao        { get; set; }
        /// <summary>
        /// The balance left after this row is paid.
        /// </summary>
        public decimal  ValorDoSaldoDevedor     { get; set; }
    }
}
}
