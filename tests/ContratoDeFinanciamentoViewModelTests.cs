/*
 * Drives the contract view model the way its window would, with the Lazy caches and Financeiro3
 * behind it reading servidor.json. Both the caches and the stored contracts are static and live
 * for the whole test process. A supplier added by one test stays visible to later tests, and each
 * test uses its own contract number. Most tests start from completo and then change one field at a
 * time, reading the recalculated schedule or the errors that Salva leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaTix.ViewModels;
using DataTransfer.DTO;
using Facilities.Caches;
using Infra;
using IxsaVanWPF;
using WebserviceClients.Services;
using Xunit;
using static Constants.VO.SistemaDeAmortizacaoVO;

namespace Tests {
/// <summary>
/// Each test plays the window: it sets the view model's properties and calls its methods, with the
/// cache and the stand-in server behind it.
/// </summary>
public class ContratoDeFinanciamentoViewModelTests {
    /// <summary>
    /// Records every message and question in order, with a prefix, so tests can assert the exact
    /// text. Confirm returns Resposta, which is false until a test sets it.
    /// </summary>
    class Servicos : IViewServices {
        public readonly List<string> Mensagens = new List<string>();
        public bool                  Resposta;
        public void ShowError (Exception ex)   => Mensagens.Add("erro: " + ex.Message);
        public void ShowInfo (string mensagem) => Mensagens.Add("info: " + mensagem);
        public bool Confirm (string pergunta)  { Mensagens.Add("pergunta: " + pergunta); return Resposta; }
        public void ShowWaitCursor ()    { }
        public void ShowDefaultCursor () { }
    }

    /// <summary>A SAC contract of 1200 in 12 monthly instalments at 12% a year, ready to save.</summary>
    static ContratoDeFinanciamentoViewModel completo (ContratoDeFinanciamentoDTO contrato, string numero) {
        var vm = new ContratoDeFinanciamentoViewModel(new Servicos(), contrato);
        vm.NumeroDoContrato           = numero;
        vm.DataDaContratacao          = "10/01/2026";
        vm.IdEmpresa                  = 1;
        vm.IdUnidadeDeNegocio         = 1;
        vm.IdFornecedor               = 1;
        vm.Objeto                     = "Caminhoes";
        vm.IdMoeda                    = 1;
        vm.SistemaDeAmortizacao       = Sac.Codigo;
        vm.FrequenciaAmortizacoes     = "Mensal";
        vm.NumeroDeParcelas           = 12;
        vm.TaxaAnualDeJuros           = 12;
        vm.DataDoPrimeiroVencimento   = "10/02/2026";
        // Ids 1, 3 and 2 are entries in servidor.json. Account 3 is the interest account, as
        // ContasMostramClassificacaoNomeECodigo shows.
        vm.ValorTomado                = 1200;
        vm.IdContaDebitoCapital       = 1;
        vm.IdContaDebitoProvisaoJuros = 3;
        vm.IdContaCredito             = 2;
        return vm;
    }
    /// <summary>
    /// Drops the summary row, whose Parcela is null, so indexes count instalments only.
    /// </summary>
    static List<ContratoDeFinanciamentoViewModel.ParcelaVM> linhas (ContratoDeFinanciamentoViewModel vm) => vm.Parcelas.Where(p => p.Parcela != null).ToList();
    /// <summary>
    /// Casts the non-generic GetErrors to strings. A property without errors gives an empty list.
    /// </summary>
    static List<string> erros (ContratoDeFinanciamentoViewModel vm, string propriedade) => vm.GetErrors(propriedade).Cast<string>().ToList();

    [Fact]
    public void AbreComAsListasDoCacheEAsParcelasDoContrato () {
        var contrato = new ContratoDeFinanciamentoDTO();
        contrato.Parcelas.Add(new ContratoDeFinanciamentoDTO.ParcelaDTO { Sequencia = 1, ValorDosJuros = 10, ValorDaAmortizacao = 100, ValorDaPrestacao = 110 });
        contrato.Parcelas.Add(new ContratoDeFinanciamentoDTO.ParcelaDTO { Sequencia = 2, ValorDosJuros = 5,  ValorDaAmortizacao = 100, ValorDaPrestacao = 105 });
        var vm = new ContratoDeFinanciamentoViewModel(new Servicos(), contrato);

        // Active suppliers only (not the inactive 3 nor the customer 4), by NomeFantasia; Ids from
        // 100 are added by other tests.
        Assert.Equal(new[] { 2, 5, 1 }, vm.Fornecedores.Select(f => f.Id).Where(id => id < 100));
        // Companies, currencies and top-level units come from the cache in the view model's order,
        // which puts Id 2 first.
        Assert.Equal(new[] { 2, 1 },    vm.Empresas.Select(e => e.Id));
        Assert.Equal(new[] { 2, 1 },    vm.Moedas.Select(m => m.Id));
        Assert.Equal(new int?[] { 2, 1 }, vm.UnidadesDeNegocio.Select(u => u.Id));
        // The two instalments plus the summary row, which is appended last.
        Assert.Equal(3, vm.Parcelas.Count);
        // Each row wraps the contract's own ParcelaDTO, not a copy.
        Assert.Same(contrato.Parcelas[1], vm.Parcelas[1].Parcela);
        var total = Assert.IsType<ContratoDeFinanciamentoViewModel.SumarioDasParcelasVM>(vm.Parcelas[2]);
        // The totals are 10 + 5 for interest, 100 + 100 for amortisation and 110 + 105 for the
        // instalments. The summary has no Sequencia.
        Assert.Equal((15m, 200m, 215m, (int?)null), (total.ValorDosJuros, total.ValorDaAmortizacao, total.ValorDaPrestacao, total.Sequencia));
        // Visibilities are strings naming WPF Visibility values.
        Assert.Equal("Visible", vm.VisibilidadeParcelas);
    }

    [Fact]
    public void CamposDoCabecalhoPreenchemNomesEVisibilidades () {
        var vm = new ContratoDeFinanciamentoViewModel(new Servicos(), new ContratoDeFinanciamentoDTO());
        vm.IdEmpresa          = 2;
        vm.IdFornecedor       = 1;
        vm.IdMoeda            = 2;
        vm.IdUnidadeDeNegocio = 2;
        // Each Id setter looks up its list and fills the matching name property.
        Assert.Equal(("Filial Sul", "Pioneiro", "Dólar americano", "Administrativo"), (vm.NomeDaEmpresa, vm.NomeFantasiaDoFornecedor, vm.NomeDaMoeda, vm.NomeDaUnidadeDeNegocio));
        // Currency 2 shows the exchange rate field and currency 1 hides it.
        Assert.Equal("Visible", vm.VisibilidadeTaxaDeCambioInicial);
        vm.IdMoeda = 1;
        Assert.Equal("Collapsed", vm.VisibilidadeTaxaDeCambioInicial);

        vm.SistemaDeAmortizacao   = Sac.Codigo;
        vm.FrequenciaAmortizacoes = "Trimestral";
        vm.FrequenciaPgtoJuros    = "Mensal";
        vm.NumeroDeParcelas       = 4;
        vm.Carencia               = 1;
        // A SAC contract with a grace period and different frequencies shows both the grace field
        // and the separate interest date.
        Assert.Equal(("Visible", "Visible"), (vm.VisibilidadeCarencia, vm.VisibilidadeDataDoPrimeiroVencimentoJuros));
        // The interest date follows the first amortisation while it is empty or equal to it...
        vm.DataDoPrimeiroVencimento = "10/04/2026";
        // The first date also filled the empty interest date. Both are still equal, so the second
        // date moves the interest date too.
        vm.DataDoPrimeiroVencimento = "10/05/2026";
        Assert.Equal("10/05/2026", vm.DataDoPrimeiroVencimentoJuros);
        // ...and a date set apart is kept.
        vm.DataDoPrimeiroVencimentoJuros = "10/02/2026";
        vm.DataDoPrimeiroVencimento      = "10/06/2026";
        Assert.Equal("10/02/2026", vm.DataDoPrimeiroVencimentoJuros);

        vm.SistemaDeAmortizacao = Price.Codigo;
        // Switching to Price resets grace to 0, copies the amortisation frequency to interest,
        // clears the interest date and hides the grace field.
        Assert.Equal((0, "Trimestral", "", "Collapsed"), (vm.Carencia, vm.FrequenciaPgtoJuros, vm.DataDoPrimeiroVencimentoJuros, vm.VisibilidadeCarencia));
    }

    [Fact]
    public void SacCalculaJurosPelosDiasComCarenciaEFrequenciaDeJurosPropria () {
        var vm = completo(new ContratoDeFinanciamentoDTO(), "T-SAC");
        var parcelas = linhas(vm);
        Assert.Equal(12, parcelas.Count);
        // 31 days from 10/01 to 10/02 on 1200 at 12% a year gives 1200 × (1.12^(31/365) − 1) ≈
        // 11.606, which rounds to 11.61. After amortising 100, the balance is 1100.
        Assert.Equal(("10/02/2026", 31, 11.61m, 1100m), (parcelas[0].DataDeVencimento, parcelas[0].DiasTranscorridos, parcelas[0].ValorDosJuros, parcelas[0].ValorDoSaldoDevedor));
        // The 28 days of February on 1100 give 1100 × (1.12^(28/365) − 1) ≈ 9.605, which rounds to
        // 9.60.
        Assert.Equal(("10/03/2026", 28, 9.60m),         (parcelas[1].DataDeVencimento, parcelas[1].DiasTranscorridos, parcelas[1].ValorDosJuros));
        // SAC amortises 1200 / 12 = 100 in every row, and the instalment is that amount plus the
        // row's interest.
        Assert.All(parcelas, p => Assert.Equal((100m, p.ValorDosJuros + 100m), (p.ValorDaAmortizacao, p.ValorDaPrestacao)));
        Assert.Equal(("10/01/2027", 0m), (parcelas[11].DataDeVencimento, parcelas[11].ValorDoSaldoDevedor));
        var total = vm.Parcelas.Last();
        // The summary adds up every row's amortisation, which comes to the full 1200, and every
        // instalment.
        Assert.Equal((1200m, parcelas.Sum(p => p.ValorDaPrestacao)), (total.ValorDaAmortizacao, total.ValorDaPrestacao));

        // Two instalments of grace, paying interest only; the rest amortise equally.
        vm.Carencia            = 2;
        vm.PagaJurosNaCarencia = true;
        parcelas               = linhas(vm);
        // During grace, the instalment is the interest alone, and the balance stays at 1200.
        Assert.All(parcelas.Take(2), p => Assert.Equal((0m, p.ValorDosJuros, 1200m), (p.ValorDaAmortizacao, p.ValorDaPrestacao, p.ValorDoSaldoDevedor)));
        // The remaining 10 instalments amortise 1200 / 10 = 120 each.
        Assert.All(parcelas.Skip(2), p => Assert.Equal(120m, p.ValorDaAmortizacao));
        Assert.Equal(0m, parcelas[11].ValorDoSaldoDevedor);
        // Without paying it, the grace interest joins the balance and is amortised after.
        vm.PagaJurosNaCarencia = false;
        parcelas               = linhas(vm);
        // Grace rows pay neither interest nor capital.
        Assert.All(parcelas.Take(2), p => Assert.Equal((0m, 0m), (p.ValorDosJurosAPagar, p.ValorDaPrestacao)));
        Assert.Equal(1200m + parcelas[0].ValorDosJuros + parcelas[1].ValorDosJuros, parcelas[1].ValorDoSaldoDevedor);

        // Quarterly amortisation with monthly interest from its own first date.
        vm.FrequenciaAmortizacoes        = "Trimestral";
        vm.Carencia                      = 0;
        vm.NumeroDeParcelas              = 4;
        vm.DataDoPrimeiroVencimento      = "10/04/2026";
        vm.DataDoPrimeiroVencimentoJuros = "10/02/2026";
        parcelas = linhas(vm);
        // Four amortisations of 1200 / 4 = 300, three months apart from 10/04/2026.
        Assert.Equal(new[] { "10/04/2026", "10/07/2026", "10/10/2026", "10/01/2027" }, parcelas.Where(p => p.ValorDaAmortizacao == 300).Select(p => p.DataDeVencimento));
        Assert.Equal(new[] { "10/02/2026", "10/03/2026", "10/04/2026" }, parcelas.Take(3).Select(p => p.DataDeVencimento));
        // The monthly interest dates from 10/02/2026 to 10/01/2027 give 12 rows, and the
        // amortisation dates fall on four of them.
        Assert.Equal(12, parcelas.Count);
        Assert.All(parcelas, p => Assert.Equal(p.ValorDosJuros, p.ValorDosJurosAPagar));
        // The first row pays interest only, over the same 31 days as before, and leaves the
        // balance untouched.
        Assert.Equal((11.61m, 1200m), (parcelas[0].ValorDaPrestacao, parcelas[0].ValorDoSaldoDevedor));

        // A new contract date recounts the first row's days.
        vm.DataDaContratacao = "01/02/2026";
        // 9 days from 01/02 to 10/02.
        Assert.Equal(9, linhas(vm)[0].DiasTranscorridos);
    }

    [Fact]
    public void SacComRedistribuicaoDeJurosDivideOSaldoPelasParcelasQueFaltam () {
        var vm = completo(new ContratoDeFinanciamentoDTO(), "T-SACRJ");
        vm.SistemaDeAmortizacao = SacRedistJuros.Codigo;
        var parcelas = linhas(vm);
        // Under SACRJ, every row pays both amortisation and interest.
        Assert.All(parcelas, p => Assert.True(p.Parcela.IsPagarAmortizacao && p.Parcela.IsPagarJuros));
        // (1200 + 11.61) / 12 instalments left; the interest paid is what is not amortisation.
        Assert.Equal((100.97m, 100m, 0.97m, 1110.64m), (parcelas[0].ValorDaPrestacao, parcelas[0].ValorDaAmortizacao, parcelas[0].ValorDosJurosAPagar, parcelas[0].ValorDoSaldoDevedor));
        // The last instalment clears what is left of the balance plus that row's interest.
        Assert.Equal(parcelas[10].ValorDoSaldoDevedor + parcelas[11].ValorDosJuros, parcelas[11].ValorDaPrestacao);
        Assert.Equal((1200m, 0m), (vm.Parcelas.Last().ValorDaAmortizacao, parcelas[11].ValorDoSaldoDevedor));
    }

    [Fact]
    public void PriceTemTaxaPeriodicaEPrestacaoFixa () {
        var vm = completo(new ContratoDeFinanciamentoDTO(), "T-PRICE");
        vm.SistemaDeAmortizacao = Price.Codigo;
        var parcelas = linhas(vm);
        // The monthly rate is 1.12^(1/12) − 1 ≈ 0.94888%. Twelve months compound back to 1.12, so
        // the instalment is 1200 × 0.0094888 / (1 − 1/1.12) ≈ 106.2746, which rounds to 106.27.
        Assert.All(parcelas, p => Assert.Equal((106.27m, 0.9489m), (p.ValorDaPrestacao, Math.Round(p.PercentagemDeJuros.Value, 4))));
        // Interest is 1200 × 0.0094888 ≈ 11.39. Amortisation is 106.27 − 11.39 = 94.88, and the
        // balance is 1200 − 94.88 = 1105.12.
        Assert.Equal((11.39m, 94.88m, 1105.12m), (parcelas[0].ValorDosJuros, parcelas[0].ValorDaAmortizacao, parcelas[0].ValorDoSaldoDevedor));
        Assert.Equal((1200m, 0m), (vm.Parcelas.Last().ValorDaAmortizacao, parcelas[11].ValorDoSaldoDevedor));
    }

    [Fact]
    public void ContasMostramClassificacaoNomeECodigo () {
        var vm = new ContratoDeFinanciamentoViewModel(new Servicos(), new ContratoDeFinanciamentoDTO());
        vm.IdContaDebitoCapital       = 1;
        vm.IdContaDebitoProvisaoJuros = 3;
        vm.IdContaCredito             = 2;
        Assert.Equal("1.1.1.02 - Bancos conta movimento (1102)",        vm.DescricaoContaDebitoCapital);
        Assert.Equal("4.2.1.05 - Juros sobre financiamentos (4105)",    vm.DescricaoContaDebitoProvisaoJuros);
        // Each account description has the form "Classificacao - Nome (CodigoReduzido)".
        Assert.Equal("2.1.3.01 - Empréstimos e financiamentos (2301)",  vm.DescricaoContaCredito);
    }

    [Fact]
    public void TaxaDeCambioVemDaCotacaoDoDiaOuDeUmaAnteriorConfirmada () {
        var servicos = new Servicos();
        var vm       = new ContratoDeFinanciamentoViewModel(servicos, new ContratoDeFinanciamentoDTO());
        vm.IdMoeda   = 2;
        vm.AtribuirTaxaDeCambioInicial();
        // With no contract date set, the lookup stops after a single ShowError call.
        Assert.Equal(new[] { "erro: Data de contratação inválida!" }, servicos.Mensagens);

        vm.DataDaContratacao = "15/01/2026";
        vm.AtribuirTaxaDeCambioInicial();
        // A quote exists on that exact day, so it is applied without any new message.
        Assert.Equal((5.3875m, 1), (vm.TaxaDeCambioInicial, servicos.Mensagens.Count));

        vm.TaxaDeCambioInicial = 0;
        vm.DataDaContratacao   = "20/01/2026";
        vm.AtribuirTaxaDeCambioInicial();
        // No quote exists on 20/01. The latest earlier one is from 15/01, so the user is asked,
        // and the answer false leaves the rate at 0.
        Assert.Equal((0m, "pergunta: Encontrada apenas a cotação do dia 15/01/2026. Utilizar?"), (vm.TaxaDeCambioInicial, servicos.Mensagens.Last()));
        servicos.Resposta = true;
        vm.AtribuirTaxaDeCambioInicial();
        // Answering yes applies the earlier quote.
        Assert.Equal(5.3875m, vm.TaxaDeCambioInicial);

        vm.DataDaContratacao = "01/01/2026";
        vm.AtribuirTaxaDeCambioInicial();
        // No quote exists at or before 01/01, so the user only gets an info message.
        Assert.Equal("info: Cotação não encontrada!", servicos.Mensagens.Last());
    }

    [Fact]
    public void IncluiFornecedorConfirmadoEntraNoCacheNaListaENoContrato () {
        var vm    = new ContratoDeFinanciamentoViewModel(new Servicos(), new ContratoDeFinanciamentoDTO());
        var antes = vm.Fornecedores.Count;
        vm.IncluiFornecedor(f => { f.Id = 101; return false; });
        // A cancelled editor adds nothing, even though it gave the record an Id. The selected
        // supplier stays 0.
        Assert.Equal((antes, 0), (vm.Fornecedores.Count, vm.IdFornecedor));
        Assert.DoesNotContain(Cache.ClienteFornecedorCache.FornecedoresAtivos, f => f.Id == 101);

        ClienteFornecedorDTO novo = null;
        // The editor stands for the supplier window, which saves the supplier and so gives it an Id.
        vm.IncluiFornecedor(f => { novo = f; f.Id = 100; f.Nome = "Banco Norte S.A."; f.NomeFantasia = "Banco Norte"; return true; });
        // A new supplier comes to the editor active, marked as a supplier and a legal entity, with
        // country PaisVO.Brasil and a preset supplier account.
        Assert.Equal((2101, true, true, true, 76), (novo.ContaContabilFornecedor.CodigoReduzido, novo.Ativo, novo.IsFornecedor, novo.Juridica, novo.Pais));
        // The same instance enters the cache, so every later test sees Id 100, which is why the
        // opening test filters by Id.
        Assert.Same(novo, Cache.ClienteFornecedorCache.FornecedoresAtivos.Single(f => f.Id == 100));
        // The supplier list stays ordered by NomeFantasia after the insertion.
        Assert.Equal(vm.Fornecedores.Select(f => f.NomeFantasia).OrderBy(n => n), vm.Fornecedores.Select(f => f.NomeFantasia));
        Assert.Equal((100, "Banco Norte"), (vm.IdFornecedor, vm.NomeFantasiaDoFornecedor));
    }

    [Fact]
    public void AlteraFornecedorConfirmadoChegaAListaEAoContrato () {
        var contrato    = new ContratoDeFinanciamentoDTO();
        var vm          = new ContratoDeFinanciamentoViewModel(new Servicos(), contrato);
        vm.IdFornecedor = 5;
        var nome        = vm.Fornecedor.Nome;
        vm.AlteraFornecedor(f => { f.Nome = "Outro nome"; return false; });
        // A cancelled edit leaves both the listed supplier and the contract's copy unchanged, so
        // the editor must be working on a separate object.
        Assert.Equal((nome, nome), (vm.Fornecedor.Nome, contrato.Fornecedor.Nome));

        vm.AlteraFornecedor(f => { f.Nome = "Maria da Silva Souza"; f.NomeFantasia = "Maria Silva Souza"; f.Cpf = "98765432100"; return true; });
        Assert.Equal(("Maria da Silva Souza", "98765432100"), (vm.Fornecedores.Single(f => f.Id == 5).Nome, vm.Fornecedores.Single(f => f.Id == 5).Cpf));
        // A confirmed edit reaches both the list entry and the contract's CedenteDTO, including
        // the trade name.
        Assert.Equal(("Maria da Silva Souza", "Maria Silva Souza", "98765432100"), (contrato.Fornecedor.Nome, contrato.Fornecedor.NomeFantasia, contrato.Fornecedor.Cpf));
        Assert.Equal("Maria Silva Souza", vm.NomeFantasiaDoFornecedor);
    }

    [Fact]
    public void SalvaGuardaNoServidorEValidaOsCampos () {
        var contrato = new ContratoDeFinanciamentoDTO();
        var vm       = completo(contrato, "T-SALVA-1");
        Assert.True(vm.Salva());
        var salvo = Financeiro3.ConsultaContratoDeFinanciamentoPorNumero(Login.SessionId, "T-SALVA-1");
        Assert.True(salvo.Id > 0);
        // The Id and TimeStamp given by the server are written back into the contract the view
        // model holds, together with the 12 instalments.
        Assert.Equal((salvo.Id, salvo.TimeStamp, 12), (contrato.Id, contrato.TimeStamp, salvo.Parcelas.Count));
        Assert.True(vm.Salva());
        Assert.Equal(salvo.Id, contrato.Id);
        // Saving again replaces the stored contract under the same Id, and the TimeStamp changes.
        Assert.NotEqual(salvo.TimeStamp, contrato.TimeStamp);

        var outro = completo(new ContratoDeFinanciamentoDTO(), "T-SALVA-1");
        Assert.False(outro.Salva());
        // A different contract with a number already used fails on the number alone.
        Assert.Equal(new[] { "Número já utilizado" }, erros(outro, nameof(vm.NumeroDoContrato)));

        var incompleto = new ContratoDeFinanciamentoViewModel(new Servicos(), new ContratoDeFinanciamentoDTO());
        incompleto.NumeroDoContrato = "T-SALVA-2";
        Assert.False(incompleto.Salva());
        Assert.Equal(new[] { "DataDaContratacao", "DataDoPrimeiroVencimento", "DescricaoContaCredito", "DescricaoContaDebitoCapital", "FrequenciaAmortizacoes", "IdEmpresa", "IdFornecedor",
                             "IdMoeda", "IdUnidadeDeNegocio", "NumeroDeParcelas", "Objeto", "SistemaDeAmortizacao", "ValorTomado" },
                     incompleto.GetErrors().Keys.OrderBy(k => k, StringComparer.Ordinal));
        // A failed save stores nothing.
        Assert.Null(Financeiro3.ConsultaContratoDeFinanciamentoPorNumero(Login.SessionId, "T-SALVA-2"));
    }

    [Fact]
    public void RegrasDoPrazoDaCarenciaEDasFrequencias () {
        var vm = completo(new ContratoDeFinanciamentoDTO(), "T-PRAZO");
        vm.NumeroDeParcelas    = 241;
        vm.Carencia            = 300;
        vm.FrequenciaPgtoJuros = "Anual";
        Assert.False(vm.Salva());
        Assert.Equal(new[] { "O prazo deve estar entre 1 e 240" }, erros(vm, nameof(vm.NumeroDeParcelas)));
        Assert.Empty(erros(vm, nameof(vm.Carencia)));
        // 241 is over the limit of 240. Grace is not judged while the term is invalid. Annual
        // interest does not fit monthly amortisation.
        Assert.Equal(new[] { "Frequências incompatíveis" }, erros(vm, nameof(vm.FrequenciaPgtoJuros)));

        vm.NumeroDeParcelas    = 240;
        // The term error is cleared when the property is set, without calling Salva.
        Assert.Empty(erros(vm, nameof(vm.NumeroDeParcelas)));
        vm.Carencia            = 240;
        vm.FrequenciaPgtoJuros = "Mensal";
        Assert.False(vm.Salva());
        Assert.Equal(new[] { nameof(vm.Carencia) }, vm.GetErrors().Keys);
        // Grace equal to the term is rejected, and it is the only error left.
        Assert.Equal(new[] { "A carência deve ser menor que o prazo" }, erros(vm, nameof(vm.Carencia)));
    }

    [Fact]
    public void RegrasDasDatasDosTextosEDaContaDeJuros () {
        var vm = completo(new ContratoDeFinanciamentoDTO(), "Nº T-DATAS");
        vm.Objeto                        = "Caminhões";
        vm.FrequenciaAmortizacoes        = "Trimestral";
        vm.DataDoPrimeiroVencimento      = "09/01/2026";
        vm.DataDoPrimeiroVencimentoJuros = "10/02/2026";
        vm.IdContaDebitoProvisaoJuros    = 0;
        Assert.False(vm.Salva());
        Assert.Equal(new[] { "O número contém caracteres não permitidos" },                   erros(vm, nameof(vm.NumeroDoContrato)));
        Assert.Equal(new[] { "O objeto contém caracteres não permitidos" },                   erros(vm, nameof(vm.Objeto)));
        Assert.Equal(new[] { "A data não pode ser anterior à data da contratação" },          erros(vm, nameof(vm.DataDoPrimeiroVencimento)));
        Assert.Equal(new[] { "A data não pode ser posterior à data da primeira amortização" }, erros(vm, nameof(vm.DataDoPrimeiroVencimentoJuros)));
        // "Nº" and "õ" fall outside printable ASCII. 09/01 comes before the 10/01 contract date.
        // The interest date 10/02 falls after that first amortisation. Account 0 means no account
        // is chosen.
        Assert.Equal(new[] { "A conta é obrigatória" },                                       erros(vm, nameof(vm.DescricaoContaDebitoProvisaoJuros)));

        // Without interest to pay, the interest account is not required.
        vm.TaxaAnualDeJuros = 0;
        // Tomorrow is typed as bare ddMMyyyy digits.
        vm.DataDaContratacao = DateTime.Today.AddDays(1).ToString("ddMMyyyy");
        Assert.False(vm.Salva());
        Assert.Empty(erros(vm, nameof(vm.DescricaoContaDebitoProvisaoJuros)));
        Assert.Equal(new[] { "A data não pode estar no futuro" }, erros(vm, nameof(vm.DataDaContratacao)));
    }

    [Fact]
    public void DatasDigitadasSemBarrasOuInvalidas () {
        var vm = new ContratoDeFinanciamentoViewModel(new Servicos(), new ContratoDeFinanciamentoDTO());
        vm.DataDaContratacao = "15012026";
        // Bare digits are read as ddMMyyyy and shown back with slashes.
        Assert.Equal("15/01/2026", vm.DataDaContratacao);
        vm.DataDaContratacao = "31/02/2026";
        // An impossible date is not kept, and the field shows empty.
        Assert.Equal("", vm.DataDaContratacao);
    }
}
}
