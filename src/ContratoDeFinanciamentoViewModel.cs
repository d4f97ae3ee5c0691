/*
 * Edits a financing contract, recalculates its repayment schedule and saves it. Each bound
 * property writes straight into the contract DTO, and most setters that change an input to the
 * schedule then call calculaParcelas. calculaParcelas builds the amortisation due dates and, under
 * SAC only, a separate interest series, then merges them into rows. It works out each row's
 * interest, payment and balance for the chosen amortisation system and rebuilds the grid through
 * carregaParcelas. Salva runs every check in validaFormulario, including per-row checks in
 * ParcelaVM, before it sends the DTO to the financial service.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using IxsaVan.viewModel;
using IxsaVanWPF;
using Infra;
using Infra.MatematicaFinanceira;
using Infra.Type;
using Infra.TypeExtension;
using WebserviceClients.Services;
using static Constants.Constants;
using static Infra.TypeExtension.MyDate;
using static Constants.VO.SistemaDeAmortizacaoVO;

namespace BravaTix.ViewModels {
/// <summary>
/// The DTO held in contrato is the single store for every field, so there is no separate copy to
/// sync: the grid rows, the totals row and the save call all read the same object.
/// </summary>
public class ContratoDeFinanciamentoViewModel : VmBase {
    private readonly IViewServices                  viewServices;
    /// <summary>
    /// Readonly because the view model never swaps contracts; Salva writes the server's Id and
    /// TimeStamp back into this same instance.
    /// </summary>
    private readonly ContratoDeFinanciamentoDTO     contrato;
    /// <summary>
    /// These four fields cache the full DTOs behind the selected Id; each Id setter clears its
    /// field so the matching lookup property resolves again for the new Id.
    /// </summary>
    private          EmpresaDTO                     empresa;
    private          ClienteFornecedorDTO           fornecedor;
    private          MoedaDTO                       moeda;
    private          UnidadeDeNegocioDTO            unidadeDeNegocio;
    /// <summary>
    /// Filled once, when the view model is created, from the active suppliers in the cache, sorted
    /// by NomeFantasia; IncluiFornecedor appends to it and sorts it again.
    /// </summary>
    public           ExtendedBindingList<ClienteFornecedorDTO> Fornecedores { get; } = new ExtendedBindingList<ClienteFornecedorDTO>(Cache.ClienteFornecedorCache.FornecedoresAtivos.OrderBy(f => f.NomeFantasia).ToList());
    /// <summary>
    /// Holds one ParcelaVM per contract row followed by one SumarioDasParcelasVM totals row;
    /// carregaParcelas rebuilds it as a whole.
    /// </summary>
    public           ExtendedBindingList<ParcelaVM> Parcelas { get; } = new ExtendedBindingList<ParcelaVM>();
    
    /* Construtor */
    public ContratoDeFinanciamentoViewModel(IViewServices viewServices, ContratoDeFinanciamentoDTO contrato) {
        this.viewServices = viewServices;
        this.contrato     = contrato;
        // Loads the rows already stored in the contract without recalculating them, so an opened
        // contract shows its saved values until an input changes.
        carregaParcelas();
    }
    
    /* Campos de controle */
    public bool   IsSistemaSac          => contrato.SistemaDeAmortizacao == Sac.Codigo;
    public bool   IsSistemaSacRedistJuros => contrato.SistemaDeAmortizacao == SacRedistJuros.Codigo;
    public bool   IsSistemaPrice          => contrato.SistemaDeAmortizacao == Price.Codigo;
    /// <summary>
    /// The carência, interest frequency and first interest date fields apply only to SAC; the
    /// SistemaDeAmortizacao setter notifies all three of these.
    /// </summary>
    public string VisibilidadeCarencia                    => IsSistemaSac ? "Visible" : "Collapsed";
    /// <summary>
    /// Shown as soon as the grace count is above zero; the Carencia setter notifies this property.
    /// </summary>
    public string VisibilidadePagaJurosNaCarencia         => contrato.Carencia > 0 ? "Visible" : "Collapsed";
    public string VisibilidadeFrequenciaPgtoJuros         => IsSistemaSac ? "Visible" : "Collapsed";
    public string VisibilidadeDataDoPrimeiroVencimentoJuros => IsSistemaSac ? "Visible" : "Collapsed";
    /// <summary>
    /// Tests the contract's own rows, not the grid, and is notified at the end of a successful
    /// calculaParcelas.
    /// </summary>
    public string VisibilidadeParcelas                    => contrato.Parcelas.Any() ? "Visible" : "Collapsed";
    /// <summary>
    /// The system parameter is read on each access, and validaUnidadeDeNegocio uses this same value
    /// to decide whether the unit is required.
    /// </summary>
    public string VisibilidadeUnidadeDeNegocio            => Cache.ParametroDeSistemaCache.ValorDeParametroAsBool("CLASSIFICAR_TITULOS_POR_UNIDADE_DE_NEGOCIO") ? "Visible" : "Collapsed";
    /// <summary>
    /// Any currency Id above 1 shows the rate field; validaTaxaDeCambioInicial uses the same test,
    /// and the IdMoeda setter notifies this property.
    /// </summary>
    public string VisibilidadeTaxaDeCambioInicial         => contrato.Moeda.Id > 1 ? "Visible" : "Collapsed";
    
    /* Propriedades para o binding da view */
    public List<EmpresaDTO>            Empresas          => Cache.EmpresaCache.EmpresasAtivas.OrderBy(e => e.RazaoSocial).ToList();
    public List<MoedaDTO>              Moedas            => Cache.MoedaCache.MoedasAtivas.OrderBy(e => e.Nome).ToList();
    public List<string>                Frequencias       => FrequenciasDeAmortizacao.Itens;
    public List<SistemaDeAmortizacaoVO> Sistemas         => SistemaDeAmortizacaoVO.Sistemas();
    public List<UnidadeDeNegocioDTO>   UnidadesDeNegocio => Cache.UnidadeDeNegocioCache.UnidadesMaes.OrderBy(u => u.Nome).ToList();
    /// <summary>
    /// The value is stored trimmed, so "A1 " and "A1" end up the same; uniqueness against other
    /// contracts is checked only by validaNumeroDoContrato during Salva.
    /// </summary>
    public string                      NumeroDoContrato  { get => contrato.NumeroDoContrato;  set { if (string.Equals(NumeroDoContrato, value, StringComparison.Ordinal))  return; try { contrato.NumeroDoContrato = value?.Trim(); RemoveErrors(); } catch (Exception ex) { viewServices.ShowError(ex); } finally { viewServices.ShowDefaultCursor(); } notify(); } }
    /// <summary>
    /// DateTime.MinValue is shown as empty text. The setter recalculates because the first row's
    /// DiasTranscorridos is measured from this date.
    /// </summary>
    public string                      DataDaContratacao { get => contrato.DataDaContratacao != DateTime.MinValue ? contrato.DataDaContratacao.ToString("dd/MM/yyyy") : string.Empty; set { if (string.Equals(DataDaContratacao, value, StringComparison.Ordinal)) return; contrato.DataDaContratacao = value.FormatAndParse(); RemoveErrors(); calculaParcelas(); notify(); } }
    /// <summary>
    /// The cached empresa is cleared before Empresa is read, so the name comes from the newly
    /// chosen Id; a null choice is stored as 0, which validaEmpresa reports as missing.
    /// </summary>
    public int?                        IdEmpresa         { get => contrato.Empresa.Id;        set { if (Nullable.Equals(IdEmpresa, value))    return; empresa = null;    contrato.Empresa.Id = value ?? 0;    contrato.Empresa.Nome = Empresa?.Nome; notify(nameof(NomeDaEmpresa)); RemoveErrors(); notify(); } }
    /// <summary>
    /// Copies names and documents from the matched supplier into the contract; if the Id is not in
    /// Fornecedores, all four fields become null.
    /// </summary>
    public int?                        IdFornecedor      { get => contrato.Fornecedor.Id;     set { if (Nullable.Equals(IdFornecedor, value)) return; fornecedor = null; contrato.Fornecedor.Id = value ?? 0; contrato.Fornecedor.NomeFantasia = Fornecedor?.NomeFantasia; contrato.Fornecedor.Nome = Fornecedor?.Nome; contrato.Fornecedor.Cnpj = Fornecedor?.Cnpj; contrato.Fornecedor.Cpf = Fornecedor?.Cpf; notify(nameof(NomeFantasiaDoFornecedor)); RemoveErrors(); notify(); } }
    /// <summary>
    /// Also notifies VisibilidadeTaxaDeCambioInicial, because the rate field depends on the
    /// currency Id.
    /// </summary>
    public int?                        IdMoeda           { get => contrato.Moeda.Id;          set { if (Nullable.Equals(IdMoeda, value))      return; moeda = null;      contrato.Moeda.Id = value ?? 0;      contrato.Moeda.Nome = Moeda?.Nome; contrato.Moeda.Simbolo = Moeda?.Simbolo; notify(nameof(NomeDaMoeda)); notify(nameof(VisibilidadeTaxaDeCambioInicial)); RemoveErrors(); notify(); } }
    public string                      NomeDaMoeda       => contrato.Moeda.Nome;
    /// <summary>
    /// Zero is stored as null and null is read back as zero, so both mean "not informed". There is
    /// no equality guard, so every write notifies.
    /// </summary>
    public decimal                     TaxaDeCambioInicial  { get => contrato.TaxaDeCambioInicial != null ? contrato.TaxaDeCambioInicial.Value : 0; set { contrato.TaxaDeCambioInicial = value != 0 ? value : null; RemoveErrors(); notify(); } }
    public string                      Objeto            { get => contrato.Objeto;  set { if (string.Equals(Objeto, value, StringComparison.Ordinal))  return; try { contrato.Objeto = value?.Trim(); RemoveErrors(); } catch (Exception ex) { viewServices.ShowError(ex); } finally { viewServices.ShowDefaultCursor(); } notify(); } }
    public string                      NomeDaEmpresa     => contrato.Empresa.Nome;
    public string                      NomeDaUnidadeDeNegocio => contrato.UnidadeDeNegocio.Nome;
    public string                      NomeFantasiaDoFornecedor => contrato.Fornecedor.NomeFantasia;
    /// <summary>
    /// Gives the unit label shown next to the term; any other frequency text yields null.
    /// </summary>
    public string                      UnidadePrazo => contrato.FrequenciaAmortizacoes switch {
        "Anual"      => "Anos",
        "Semestral"  => "Semestres",
        "Trimestral" => "Trimestres",
        "Bimestral"  => "Bimestres",
        "Mensal"     => "Meses",
        _ => null
    };
    /// <summary>
    /// Formats the account as "Classificacao - Nome (CodigoReduzido)", or null while no account Id
    /// is set. IdContaDebitoCapital notifies this after it copies the account fields.
    /// </summary>
    public string DescricaoContaDebitoCapital {
        get => contrato.ContaDebitoCapital.Id != 0 ? $"{contrato.ContaDebitoCapital.Classificacao} - {contrato.ContaDebitoCapital.Nome} ({contrato.ContaDebitoCapital.CodigoReduzido})" : null;
        set { if (string.Equals(DescricaoContaDebitoCapital, value, StringComparison.Ordinal))
                  return;
              notify(); }
    }
    public string DescricaoContaDebitoProvisaoJuros {
        get => contrato.ContaDebitoProvisaoJuros.Id != 0 ? $"{contrato.ContaDebitoProvisaoJuros.Classificacao} - {contrato.ContaDebitoProvisaoJuros.Nome} ({contrato.ContaDebitoProvisaoJuros.CodigoReduzido})" : null;
        set { if (string.Equals(DescricaoContaDebitoProvisaoJuros, value, StringComparison.Ordinal))
                  return;
              notify(); }
    }
    public string DescricaoContaCredito {
        get => contrato.ContaCredito.Id != 0 ? $"{contrato.ContaCredito.Classificacao} - {contrato.ContaCredito.Nome} ({contrato.ContaCredito.CodigoReduzido})" : null;
        set { if (string.Equals(DescricaoContaCredito, value, StringComparison.Ordinal))
                  return;
              notify(); }
    }
    /// <summary>
    /// The ??= operator assigns again while the search returns null, so an Id that has no match is
    /// searched for again on every read.
    /// </summary>
    public EmpresaDTO Empresa => empresa ??= Empresas.FirstOrDefault(f => f.Id == contrato.Empresa.Id);
    public ClienteFornecedorDTO Fornecedor => fornecedor ??= Fornecedores.FirstOrDefault(f => f.Id == contrato.Fornecedor.Id);
    public MoedaDTO Moeda => moeda ??= Moedas.FirstOrDefault(f => f.Id == contrato.Moeda.Id);
    public UnidadeDeNegocioDTO UnidadeDeNegocio => unidadeDeNegocio ??= UnidadesDeNegocio.FirstOrDefault(f => f.Id == contrato.UnidadeDeNegocio.Id);

    /* Propriedades para o binding da view */
    public int?    IdUnidadeDeNegocio             { get => contrato.UnidadeDeNegocio.Id;       set { if (int.Equals(IdUnidadeDeNegocio, value))       return; unidadeDeNegocio = null; contrato.UnidadeDeNegocio.Id = value ?? 0; contrato.UnidadeDeNegocio.Nome = UnidadeDeNegocio?.Nome;         RemoveErrors(); notify(); } }
    /// <summary>
    /// Every row's interest starts from this value, so a change recalculates the whole schedule.
    /// </summary>
    public decimal ValorTomado                    { get => contrato.ValorTomado;               set { if (decimal.Equals(ValorTomado, value))               return; contrato.ValorTomado = value;                                                                   RemoveErrors();  calculaParcelas();  notify(); } }
    /// <summary>
    /// Leaving SAC zeroes the grace count, makes the interest frequency equal the amortisation
    /// frequency and clears the first interest date, so non-SAC contracts keep no separate interest
    /// series. The notifications follow these writes so the view reads the new values, and the
    /// recalculation runs last.
    /// </summary>
    public string  SistemaDeAmortizacao           { get => contrato.SistemaDeAmortizacao;      set { if (string.Equals(SistemaDeAmortizacao, value, StringComparison.Ordinal))      return; contrato.SistemaDeAmortizacao = value; contrato.Carencia = IsSistemaSac ? contrato.Carencia : 0; contrato.FrequenciaPgtoJuros = IsSistemaSac ? contrato.FrequenciaPgtoJuros : contrato.FrequenciaAmortizacoes; contrato.DataDoPrimeiroVencimentoJuros = !IsSistemaSac ? null : contrato.DataDoPrimeiroVencimentoJuros; notify("VisibilidadeCarencia"); notify("VisibilidadeFrequenciaPgtoJuros");  notify("VisibilidadeDataDoPrimeiroVencimentoJuros"); notify("Carencia"); notify("FrequenciaPgtoJuros"); notify("DataDoPrimeiroVencimentoJuros"); RemoveErrors();  calculaParcelas(); notify(); } }
    /// <summary>
    /// The interest frequency follows this value unless the contract is SAC and already has one.
    /// For example, under Price, Mensal to Trimestral sets both to Trimestral; under SAC with
    /// interest already Mensal, interest stays Mensal.
    /// </summary>
    public string  FrequenciaAmortizacoes         { get => contrato.FrequenciaAmortizacoes;    set { if (string.Equals(FrequenciaAmortizacoes, value, StringComparison.Ordinal))    return; contrato.FrequenciaAmortizacoes = value; notify("UnidadePrazo"); notify("VisibilidadeDataDoPrimeiroVencimentoJuros"); RemoveErrors(); if (!IsSistemaSac || contrato.FrequenciaPgtoJuros == null) { contrato.FrequenciaPgtoJuros = value; notify("FrequenciaPgtoJuros"); RemoveErrors(nameof(FrequenciaPgtoJuros));}  calculaParcelas(); notify(); } }
    /// <summary>
    /// Changes how often interest rows fall between amortisation dates under SAC, and recalculates.
    /// </summary>
    public string  FrequenciaPgtoJuros            { get => contrato.FrequenciaPgtoJuros;       set { if (string.Equals(FrequenciaPgtoJuros, value, StringComparison.Ordinal))       return; contrato.FrequenciaPgtoJuros = value;    notify("VisibilidadeDataDoPrimeiroVencimentoJuros");     RemoveErrors();  calculaParcelas(); notify(); } }
    /// <summary>
    /// Sets both the last amortisation date (calculaDataDoUltimoVencimento) and the divisor used
    /// for amortisation and payment amounts.
    /// </summary>
    public int     NumeroDeParcelas               { get => contrato.NumeroDeParcelas;          set { if (NumeroDeParcelas == value)                       return; contrato.NumeroDeParcelas = value;                                                              RemoveErrors();  calculaParcelas(); notify(); } }
    /// <summary>
    /// Compared against row Sequencia values, which number every merged row including interest-only
    /// ones, so it counts rows of the schedule.
    /// </summary>
    public int  Carencia    { get => contrato.Carencia; set { if (Carencia == value) return; contrato.Carencia = value; notify("VisibilidadePagaJurosNaCarencia"); RemoveErrors(); calculaParcelas(); notify(); } }
    /// <summary>
    /// Decides whether interest computed in grace rows is paid or added to the balance.
    /// </summary>
    public bool PagaJurosNaCarencia { get => contrato.PagaJurosNaCarencia; set { if (PagaJurosNaCarencia == value)    return; contrato.PagaJurosNaCarencia = value; RemoveErrors();  calculaParcelas(); notify(); } }
    /// <summary>
    /// Null is allowed here and passes validaTaxaAnualDeJuros, because lifted comparisons with null
    /// are false.
    /// </summary>
    public decimal? TaxaAnualDeJuros { get => contrato.TaxaAnualDeJuros; set { if (Nullable.Equals(TaxaAnualDeJuros, value)) return; contrato.TaxaAnualDeJuros = value; RemoveErrors(); calculaParcelas(); notify(); } }
    /// <summary>
    /// The old amortisation date is captured before the new amortisation date is written. The interest
    /// date then follows the new date when it was empty or still equal to the old amortisation
    /// date, so an interest date the user set apart is kept.
    /// </summary>
    public string DataDoPrimeiroVencimento       { get => contrato.DataDoPrimeiroVencimento != null
                                                          ? contrato.DataDoPrimeiroVencimento.Value.ToString("dd/MM/yyyy")
                                                          : string.Empty;                                         set { if (string.Equals(DataDoPrimeiroVencimento, value, StringComparison.Ordinal))  return; var vencimentoAnterior = contrato.DataDoPrimeiroVencimento; contrato.DataDoPrimeiroVencimento = value != null ? value.FormatAndParse() : null; RemoveErrors(); if (VisibilidadeDataDoPrimeiroVencimentoJuros == "Visible" && (contrato.DataDoPrimeiroVencimentoJuros == null || vencimentoAnterior == contrato.DataDoPrimeiroVencimentoJuros)) { contrato.DataDoPrimeiroVencimentoJuros = contrato.DataDoPrimeiroVencimento; notify(nameof(DataDoPrimeiroVencimentoJuros)); } calculaParcelas(); notify(); } }
    /// <summary>
    /// Has no range checks here; validaDataDoPrimeiroVencimentoJuros checks it on save against the
    /// contract date and the first amortisation date.
    /// </summary>
    public string DataDoPrimeiroVencimentoJuros  { get => contrato.DataDoPrimeiroVencimentoJuros != null
                                                          ? contrato.DataDoPrimeiroVencimentoJuros.Value.ToString("dd/MM/yyyy")
                                                          : string.Empty;                                         set { if (string.Equals(DataDoPrimeiroVencimentoJuros, value, StringComparison.Ordinal)) return; contrato.DataDoPrimeiroVencimentoJuros = value != null ? value.FormatAndParse() : null; RemoveErrors(); calculaParcelas(); notify(); } }
    /// <summary>
    /// Looks the account up in the cache. When it is not found, the Id is kept with a null name and
    /// classification and CodigoReduzido 0. The description is notified because it is computed from
    /// these copied fields.
    /// </summary>
    public int  IdContaDebitoCapital            { get => contrato.ContaDebitoCapital.Id;    set { if (IdContaDebitoCapital == value)                     return; var conta = Cache.ContaContabilCache.ConsultaContaPorId(value); contrato.ContaDebitoCapital.Id = value;             contrato.ContaDebitoCapital.Classificacao = conta?.Classificacao;       contrato.ContaDebitoCapital.CodigoReduzido = conta?.CodigoReduzido ?? 0; contrato.ContaDebitoCapital.Nome = conta?.Nome; RemoveErrors(nameof(DescricaoContaDebitoCapital)); notify(nameof(DescricaoContaDebitoCapital)); notify(); } }
    public int  IdContaDebitoProvisaoJuros      { get => contrato.ContaDebitoProvisaoJuros.Id; set { if (IdContaDebitoProvisaoJuros == value)           return; var conta = Cache.ContaContabilCache.ConsultaContaPorId(value); contrato.ContaDebitoProvisaoJuros.Id = value; contrato.ContaDebitoProvisaoJuros.Classificacao = conta?.Classificacao; contrato.ContaDebitoProvisaoJuros.CodigoReduzido = conta?.CodigoReduzido ?? 0; contrato.ContaDebitoProvisaoJuros.Nome = conta?.Nome; RemoveErrors(nameof(DescricaoContaDebitoProvisaoJuros)); notify(nameof(DescricaoContaDebitoProvisaoJuros)); notify(); } }
    public int  IdContaCredito                  { get => contrato.ContaCredito.Id;          set { if (IdContaCredito == value)                           return; var conta = Cache.ContaContabilCache.ConsultaContaPorId(value); contrato.ContaCredito.Id = value;                    contrato.ContaCredito.Classificacao = conta?.Classificacao;             contrato.ContaCredito.CodigoReduzido = conta?.CodigoReduzido ?? 0; contrato.ContaCredito.Nome = conta?.Nome; RemoveErrors(nameof(DescricaoContaCredito)); notify(nameof(DescricaoContaCredito)); notify(); } }
    
    /* Métodos */
    public bool Salva () {
        try {
            // validaFormulario rebuilds the error set from scratch, so HasErrors reflects only
            // this check.
            validaFormulario();
            if (HasErrors)
                return false;
            viewServices.ShowWaitCursor();
            // Id and TimeStamp are copied back so a later save of the same contract is sent with
            // its server identity, and validaNumeroDoContrato no longer flags the contract's own
            // number.
            var resposta = Financeiro3.SalvaContratoDeFinanciamento(Login.SessionId, contrato);
            contrato.Id        = resposta.Id;
            contrato.TimeStamp = resposta.TimeStamp;
            return true;
        } catch (Exception ex) {
            viewServices.ShowError(ex);
            return false;
        } finally {
            viewServices.ShowDefaultCursor();
        }
    }

    /// <summary>
    /// The callback edits the supplier and returns false to cancel, in which case nothing is added
    /// to the cache, the list or the contract.
    /// </summary>
    public void IncluiFornecedor(Func<ClienteFornecedorDTO, bool> editaFornecedor) {
        try {
            // The new supplier starts with the account parametrised for suppliers and the fixed
            // defaults below.
            var contaFornecedores = Cache.ContaContabilCache.ConsultaContaParametrizada("CONTA_CONTABIL_FORNECEDORES");
            var novoFornecedor = new ClienteFornecedorDTO {
                                                              Ativo                = true,
                                                              ContaContabilFornecedor        = contaFornecedores,
                                                              ContasCorrentes      = new List<ClienteFornecedorDTO.ContaCorrente>(),
                                                              FormaDeCobranca      = "Não especificado",
                                                              IdContaFornecedor    = contaFornecedores.Id,
                                                              IdsCategorias        = new List<int>(),
                                                              IsFornecedor         = true,
                                                              Juridica             = true,
                                                              Municipio            = Cache.MunicipioCache.Municipios.OrderBy(m => m.Id).FirstOrDefault(),
                                                              Pais                 = PaisVO.Brasil.CodigoOnu,
                                                          };
            if (!editaFornecedor(novoFornecedor))
                return;
            Cache.ClienteFornecedorCache.Adiciona(novoFornecedor);
            // It must be added to the list before IdFornecedor is set, because the Fornecedor
            // lookup searches this list to copy the supplier's names into the contract.
            Fornecedores.AddItem(novoFornecedor);
            Fornecedores.Sort(nameof(ClienteFornecedorDTO.NomeFantasia));
            Fornecedores.ResetBindings();
            // Goes through the setter so the cached fornecedor is cleared and the contract's
            // supplier fields are filled.
            IdFornecedor = novoFornecedor.Id;
        } catch (Exception ex) {
            viewServices.ShowError(ex);
        }
    }

    /// <summary>
    /// Does nothing when no supplier is selected or when the callback returns false.
    /// </summary>
    public void AlteraFornecedor(Func<ClienteFornecedorDTO, bool> editaFornecedor) {
        try {
            if (Fornecedor == null)
                return;
            // The dialog edits a clone, so a cancelled edit leaves the shared supplier object in
            // the list unchanged.
            var clone = Fornecedor.Clona();
            if (!editaFornecedor(clone))
                return;
            // Copia writes the edited values into the instance held by Fornecedores, and
            // ResetBindings makes bound lists redraw it.
            ClienteFornecedorDTO.Copia(clone, Fornecedor);
            Fornecedores.ResetBindings();
            // The contract keeps its own copy of the supplier's identifying fields, so they are
            // refreshed from the edited instance.
            contrato.Fornecedor.Cnpj           = Fornecedor.Cnpj;
            contrato.Fornecedor.Cpf            = Fornecedor.Cpf;
            contrato.Fornecedor.IsJuridica     = Fornecedor.Juridica;
            contrato.Fornecedor.Nome           = Fornecedor.Nome;
            contrato.Fornecedor.NomeFantasia   = Fornecedor.NomeFantasia;
            notify(nameof(NomeFantasiaDoFornecedor));
        } catch (Exception ex) {
            viewServices.ShowError(ex);
        }
    }

    /// <summary>
    /// Fills TaxaDeCambioInicial with the sale value of the quote the service returns for the
    /// contract's currency and contract date.
    /// </summary>
    public void AtribuirTaxaDeCambioInicial() {
        try {
            // Dates at or before the earliest SQL Server datetime, including an unset
            // DateTime.MinValue, are rejected before the service is called.
            if (contrato.DataDaContratacao <= (DateTime)SqlDateTime.MinValue)
                throw new Exception("Data de contratação inválida!");
            viewServices.ShowWaitCursor();
            var cotacao = Financeiro3.ConsultaValorDeMoeda(Login.SessionId, contrato.Moeda.Id, contrato.DataDaContratacao);
            if (cotacao == null) {
                viewServices.ShowInfo("Cotação não encontrada!");
                return;
            }
            // A quote dated before the contract date is used only after the user confirms it.
            if (cotacao.Data < contrato.DataDaContratacao && !viewServices.Confirm($"Encontrada apenas a cotação do dia {cotacao.Data:dd/MM/yyyy}. Utilizar?"))
                return;
            // Assigned through the property so errors are cleared and the view is notified.
            TaxaDeCambioInicial = cotacao.ValorVenda;
        } catch (Exception ex) {
            viewServices.ShowError(ex);
        } finally {
            viewServices.ShowDefaultCursor();
        }
    }
    
    /* Cálculos */
    private void calculaParcelas () {
        // Lists amortisation dates from the first due date up to and including
        // calculaDataDoUltimoVencimento, stepping by the month count FrequenciasDeAmortizacao
        // gives for the amortisation frequency.
        IEnumerable<DateTime> calculaVencimentosDasAmortizacoes () {
            var             ultimoVencimento    = calculaDataDoUltimoVencimento();
            // Throws while the first due date is unset; the outer catch then leaves the existing
            // rows and grid as they were.
            var             vencimentoAtual     = contrato.DataDoPrimeiroVencimento.Value;
            var             meses               = FrequenciasDeAmortizacao.FrequenciaEmMeses(contrato.FrequenciaAmortizacoes);
            var             vencimentos         = new List<DateTime> ();
            while (vencimentoAtual <= ultimoVencimento) {
                vencimentos.Add(vencimentoAtual);
                vencimentoAtual = vencimentoAtual.AddMonths(meses);
            }
            return vencimentos;
        }
        // Lists interest dates from the first interest due date, stepping by the interest
        // frequency, and stops at the earlier of its own computed end and the last amortisation
        // date.
        IEnumerable<DateTime> calculaVencimentosDosJuros (IEnumerable<DateTime> vencimentosDasAmortizacoes) {
            var             ultimoVencimento    = MyDate.Min(calculaDataDoUltimoVencimentoJuros(), vencimentosDasAmortizacoes.Max());
            var             vencimentoAtual     = contrato.DataDoPrimeiroVencimentoJuros.Value;
            var             meses               = FrequenciasDeAmortizacao.FrequenciaEmMeses(contrato.FrequenciaPgtoJuros);
            var             vencimentos         = new List<DateTime> ();
            while (vencimentoAtual <= ultimoVencimento) {
                vencimentos.Add(vencimentoAtual);
                vencimentoAtual = vencimentoAtual.AddMonths(meses);
            }
            return vencimentos;
        }
        // Merges both series into one ordered row list numbered from 1, and marks for each row
        // whether it pays amortisation, interest or both.
        void criaParcelas (IEnumerable<DateTime> vencimentosDasAmortizacoes, IEnumerable<DateTime> vencimentosDosJuros) {
            var dictVencimentosDasAmortizacoes  = vencimentosDasAmortizacoes.ToDictionary(d => d, d => d);
            var dictVencimentosDosJuros         = vencimentosDosJuros.ToDictionary(d => d, d => d);
            // Union already removes repeated dates, so a date present in both series becomes a
            // single row carrying both flags.
            var datas                           = vencimentosDasAmortizacoes.Union(vencimentosDosJuros).Distinct().OrderBy(v => v);
            // The contract's rows are replaced entirely; values typed into earlier rows are not
            // kept.
            contrato.Parcelas.Clear();
            int                sequencia        = 1;
            foreach (var data in datas) {
                var parcela = new ContratoDeFinanciamentoDTO.ParcelaDTO {
                                                                            DataDeVencimento    = data,
                                                                            Sequencia           = sequencia,
                                                                            IsPagarAmortizacao  = IsSistemaPrice || IsSistemaSacRedistJuros || dictVencimentosDasAmortizacoes.ContainsKey(data),
                                                                            IsPagarJuros        = IsSistemaPrice || IsSistemaSacRedistJuros || dictVencimentosDosJuros.ContainsKey(data)
                                                                        };
                contrato.Parcelas.Add(parcela);
                sequencia++;
            }
        }
        // Counts whole days from the previous row's due date, or from the contract date for the
        // first row. For example, contract date to a due date 31 days later gives 31.
        void calculaDiasTranscorridos () {
            DateTime  data  = contrato.DataDaContratacao;
            foreach (var parcela in contrato.Parcelas) {
                // Both sides are truncated to Date, so the time of day does not change the count.
                parcela.DiasTranscorridos = Convert.ToInt32((parcela.DataDeVencimento.Date - data.Date).TotalDays);
                data = parcela.DataDeVencimento;
            }
        }
        // SAC: interest accrues on each row's days, amortisation falls only on amortisation dates,
        // and any unpaid interest stays in the balance.
        void calculaParcelasSac (IEnumerable<DateTime> vencimentosDasAmortizacoes) {
            var dictVencimentosDasAmortizacoes  = vencimentosDasAmortizacoes.ToDictionary(d => d, d => d);
            for (int i = 1; i <= contrato.Parcelas.Count; i++) {
                var parcela                    = contrato.Parcelas[i - 1];
                var parcelaAnterior            = i == 1 ? null : contrato.Parcelas[i - 2];
                // The balance carries from row to row, so rows must be processed in Sequencia
                // order.
                decimal              saldoDevedor           = parcelaAnterior == null ? contrato.ValorTomado : parcelaAnterior.ValorDoSaldoDevedor;
                // MatFin turns the annual rate into the rate for this row's span of days, so rows
                // of different lengths get different rates.
                double               taxaJuros              = MatFin.TaxaDeJuros(contrato.TaxaAnualDeJuros, parcela.DiasTranscorridos);
                parcela.PercentagemDeJuros                  = (decimal)taxaJuros * 100;
                // Rounded to cents, for example a balance of 1000 at a rate of 0.0123 gives 12.30.
                parcela.ValorDosJuros                       = (decimal)Math.Round((double)saldoDevedor * taxaJuros, 2);
                // Interest is payable on interest rows after the grace rows, or during them when
                // PagaJurosNaCarencia is set; otherwise it is added to the balance.
                parcela.ValorDosJurosAPagar                 = parcela.IsPagarJuros && (parcela.Sequencia > contrato.Carencia || contrato.PagaJurosNaCarencia) ? parcela.ValorDosJuros : 0;
                // Rows that exist only for interest get zero amortisation.
                parcela.ValorDaAmortizacao                  = dictVencimentosDasAmortizacoes.ContainsKey(parcela.DataDeVencimento.Date) ? calculaValorDaAmortizacao(parcela) : 0;
                parcela.ValorDaPrestacao                    = parcela.ValorDaAmortizacao + parcela.ValorDosJurosAPagar;
                // With 1000 owed, 10 of interest and nothing paid the balance becomes 1010; paying
                // 100 amortisation and 10 interest leaves 900.
                parcela.ValorDoSaldoDevedor                 = saldoDevedor + parcela.ValorDosJuros - parcela.ValorDaPrestacao;
            }

        }
        // Amortisation is computed as in SAC, but the payment is spread evenly over the remaining
        // rows and interest payable is whatever the payment leaves after amortisation.
        void calculaParcelasSacComRedistribuicaoDeJuros (IEnumerable<DateTime> vencimentosDasAmortizacoes) {
            var dictVencimentosDasAmortizacoes      = vencimentosDasAmortizacoes.ToDictionary(d => d, d => d);
            for (int i = 1; i <= contrato.Parcelas.Count; i++) {
                var parcela                    = contrato.Parcelas[i - 1];
                var parcelaAnterior            = i == 1 ? null : contrato.Parcelas[i - 2];
                decimal              saldoDevedor           = parcelaAnterior == null ? contrato.ValorTomado : parcelaAnterior.ValorDoSaldoDevedor;
                double               taxaJuros              = MatFin.TaxaDeJuros(contrato.TaxaAnualDeJuros, parcela.DiasTranscorridos);
                parcela.PercentagemDeJuros                  = (decimal)taxaJuros * 100;
                parcela.ValorDosJuros                       = (decimal)Math.Round((double)saldoDevedor * taxaJuros, 2);
                parcela.ValorDaAmortizacao                  = dictVencimentosDasAmortizacoes.ContainsKey(parcela.DataDeVencimento.Date) ? calculaValorDaAmortizacaoComRedistribuicaoDeJuros(parcela) : 0;
                // The payment is set before interest payable, because interest payable is computed
                // as the payment minus amortisation.
                parcela.ValorDaPrestacao                    = valorDaPrestacao(parcela, saldoDevedor);
                parcela.ValorDosJurosAPagar                 = parcela.IsPagarJuros ? parcela.ValorDaPrestacao - parcela.ValorDaAmortizacao : 0;
                parcela.ValorDoSaldoDevedor                 = saldoDevedor + parcela.ValorDosJuros - parcela.ValorDaPrestacao;
            }
        }
        // Price: one rate per period from the annual rate and the amortisation frequency, and a
        // constant payment for every row.
        void calculaParcelasPrice () {
            double  taxaJuros   = MatFin.TaxaDeJuros(contrato.TaxaAnualDeJuros, contrato.FrequenciaAmortizacoes);
            // The constant payment comes from MatFin for the borrowed value, the number of parcels
            // and the periodic rate.
            decimal prestacao   = MatFin.ValorDaPrestacaoSistemaPrice(contrato.ValorTomado, contrato.NumeroDeParcelas, taxaJuros);
            for (int i = 1; i <= contrato.Parcelas.Count; i++) {
                var parcela                    = contrato.Parcelas[i - 1];
                var parcelaAnterior            = i == 1 ? null : contrato.Parcelas[i - 2];
                decimal              saldoDevedor           = parcelaAnterior == null ? contrato.ValorTomado : parcelaAnterior.ValorDoSaldoDevedor;
                parcela.PercentagemDeJuros                  = (decimal)taxaJuros * 100;
                parcela.ValorDaPrestacao                    = prestacao;
                // Interest is rounded to cents on the running balance, so it shrinks as the
                // balance falls.
                parcela.ValorDosJuros                       = (decimal)Math.Round((double)saldoDevedor * taxaJuros, 2);
                parcela.ValorDosJurosAPagar                 = parcela.ValorDosJuros;
                // Amortisation is what the fixed payment leaves after interest; for example, a
                // payment of 100 and interest of 10 amortise 90.
                parcela.ValorDaAmortizacao                  = parcela.ValorDaPrestacao - parcela.ValorDosJurosAPagar;
                parcela.ValorDoSaldoDevedor                 = saldoDevedor + parcela.ValorDosJuros - parcela.ValorDaPrestacao;
            }
        }
        // Puts the rounding remainder of the amortisations into the last row and zeroes its
        // balance. For example, 1000 over 3 rows of 333.33 leaves 0.01, so the last row amortises
        // 333.34.
        void ajustaValorDaUltimaParcela () {
            decimal valorRestante = contrato.ValorTomado - contrato.Parcelas.Sum(parcela => parcela.ValorDaAmortizacao);
            var ultimaParcela = contrato.Parcelas.Last();
            ultimaParcela.ValorDaAmortizacao = ultimaParcela.ValorDaAmortizacao + valorRestante;
            ultimaParcela.ValorDoSaldoDevedor = 0;        
        }
        // Grace rows pay their interest or nothing. Later rows pay the balance plus this row's
        // interest split over the rows left including this one: 700 owed and 7 of interest at row
        // 4 of 10 gives 707 / 7 = 101.
        decimal valorDaPrestacao (ContratoDeFinanciamentoDTO.ParcelaDTO parcela, decimal saldoDevedor) {
            try {
                if (parcela.Sequencia <= contrato.Carencia)
                    return contrato.PagaJurosNaCarencia ? parcela.ValorDosJuros : 0;
                return Math.Round((saldoDevedor + parcela.ValorDosJuros) / (contrato.NumeroDeParcelas - parcela.Sequencia + 1), 2);
            } catch (Exception) {
                return 0;
            }
        }
        try {
            var vencimentosDasAmortizacoes  = calculaVencimentosDasAmortizacoes();
            // Only SAC keeps a separate interest series; the other systems mark every row as an
            // interest row in criaParcelas.
            var vencimentosDosJuros         = IsSistemaSac ? calculaVencimentosDosJuros(vencimentosDasAmortizacoes) : new List<DateTime>();
            criaParcelas(vencimentosDasAmortizacoes, vencimentosDosJuros);
            calculaDiasTranscorridos();
            if (IsSistemaSac)
                calculaParcelasSac(vencimentosDasAmortizacoes);
            else if (IsSistemaSacRedistJuros)
                calculaParcelasSacComRedistribuicaoDeJuros(vencimentosDasAmortizacoes);
            else if (IsSistemaPrice)
                calculaParcelasPrice();
            else
                return;
            // Runs after all rows have values, because the remainder is taken from the sum of
            // every amortisation.
            ajustaValorDaUltimaParcela();
            notify("VisibilidadeParcelas");
            carregaParcelas();
        } catch {
            // ignored
        }
    }
    /// <summary>
    /// Rebuilds the grid from the contract's rows and appends the totals row last. Errors are
    /// swallowed, so the grid keeps whatever state it had reached.
    /// </summary>
    private void carregaParcelas () {
        try {
            // List-change events are suspended while the rows are added, then a single reset
            // refreshes the bound view.
            Parcelas.RaiseListChangedEvents = false;
            Parcelas.ClearAll();
            foreach (var parcela in contrato.Parcelas)
                Parcelas.AddItem(new ParcelaVM(parcela, this));
            // The totals row has no ParcelaDTO; the loops over Parcelas use that to skip it.
            Parcelas.AddItem(new SumarioDasParcelasVM(contrato));
            Parcelas.RaiseListChangedEvents = true;
            Parcelas.ResetBindings();
        } catch {
            // ignored
        }
    }
    /// <summary>
    /// Recomputes each row's balance from the grid values in order, starting from ValorTomado, and
    /// skips the totals row.
    /// </summary>
    private void calculaSaldoDevedor () {
        var saldoDevedor = contrato.ValorTomado;
        foreach (var vm in Parcelas) {
            if (vm.Parcela == null)
                continue;
            vm.Parcela.ValorDoSaldoDevedor  = saldoDevedor + vm.ValorDosJuros - vm.ValorDaPrestacao;
            saldoDevedor            = vm.ValorDoSaldoDevedor.GetValueOrDefault();
        }
    }
    
    /* Validações */
    private void validaFormulario () {
        // Earlier errors are dropped first, so only rules that fail in this run remain.
        errors.Clear();
        validaNumeroDoContrato();
        validaDataDaContratacao();
        validaEmpresa();
        validaUnidadeDeNegocio();
        validaFornecedor();
        validaObjeto();
        validaMoeda();
        validaTaxaDeCambioInicial();
        validaValorTomado();
        validaSistemaDeAmortizacao();
        validaFrequenciaAmortizacoes();
        validaFrequenciaPgtoJuros();
        validaNumeroDeParcelas();
        validaCarencia();
        validaTaxaAnualDeJuros();
        validaDataDoPrimeiroVencimento();
        validaDataDoPrimeiroVencimentoJuros();
        validaContaDebitoCapital();
        validaContaDebitoProvisaoJuros();
        validaContaCredito();
        // Row errors are collected on each ParcelaVM and then copied into this view model, so
        // HasErrors in Salva covers them as well.
        foreach (var vm in Parcelas) {
            if (vm.Parcela == null)
                continue;
            vm.ValidaDataDeVencimento();
            vm.ValidaValorDosJuros();
            vm.ValidaValorDosJurosAPagar();
            vm.ValidaValorDaAmortizacao();
            vm.ValidaValorDaPrestacao();
            AddErrors(vm.GetErrors());
        }
        
        /* Validações locais */
        void validaNumeroDoContrato () {
            try {
                if (string.IsNullOrEmpty(contrato.NumeroDoContrato) || contrato.NumeroDoContrato.Trim().Length == 0) {
                    AddError(nameof(NumeroDoContrato), "O número é obrigatório"); RaiseErrorsChanged(nameof(NumeroDoContrato));
                } else if (!contrato.NumeroDoContrato.IsAsciiReceitaFederal()) {
                    AddError(nameof(NumeroDoContrato), "O número contém caracteres não permitidos");  RaiseErrorsChanged(nameof(NumeroDoContrato));
                } else {
                    viewServices.ShowWaitCursor();
                    var contratoEncontrado = Financeiro3.ConsultaContratoDeFinanciamentoPorNumero(Login.SessionId, contrato.NumeroDoContrato);
                    // A match with the same Id is this contract itself, so editing a saved
                    // contract without changing its number passes.
                    if (contratoEncontrado != null && contratoEncontrado.Id != contrato.Id) {
                        AddError(nameof(NumeroDoContrato), "Número já utilizado");
                        RaiseErrorsChanged(nameof(NumeroDoContrato));
                    }
                }
            } catch (Exception ex) {
                viewServices.ShowError(ex);
            } finally {
                viewServices.ShowDefaultCursor();
            }
        }
        void validaDataDaContratacao () {
            // An unset date equals DateTime.MinValue, so it is reported as missing rather than as
            // too old.
            if (contrato.DataDaContratacao <= DateTime.MinValue) {
                AddError(nameof(DataDaContratacao), "A data é obrigatória"); RaiseErrorsChanged(nameof(DataDaContratacao));
            } else if (contrato.DataDaContratacao < DateTime.Today.AddYears(-40)) {
                AddError(nameof(DataDaContratacao), "Data muito antiga"); RaiseErrorsChanged(nameof(DataDaContratacao));
            } else if (contrato.DataDaContratacao > DateTime.Today) {
                AddError(nameof(DataDaContratacao), "A data não pode estar no futuro"); RaiseErrorsChanged(nameof(DataDaContratacao));
            }
        }
        void validaEmpresa () {
            try {
                if (contrato.Empresa.Id == 0) {
                    AddError(nameof(IdEmpresa), "O tomador é obrigatório"); RaiseErrorsChanged(nameof(IdEmpresa));
                }
            } catch (Exception ex) {
                viewServices.ShowError(ex);
            } finally {
                viewServices.ShowDefaultCursor();
            }
        }
        // The business unit is required only while the system parameter shows its field.
        void validaUnidadeDeNegocio () {
            if (VisibilidadeUnidadeDeNegocio != "Visible")
                return;
            if (contrato.UnidadeDeNegocio.Id == null || contrato.UnidadeDeNegocio.Id == 0) {
                AddError(nameof(IdUnidadeDeNegocio), "A unidade de negócio é obrigatória"); RaiseErrorsChanged(nameof(IdUnidadeDeNegocio));
            }
        }
        void validaFornecedor () {
            if (contrato.Fornecedor.Id == 0) {
                AddError(nameof(IdFornecedor), "O cedente é obrigatório"); RaiseErrorsChanged(nameof(IdFornecedor));
            }
        }
        void validaMoeda () {
            if (contrato.Moeda.Id == 0) {
                AddError(nameof(IdMoeda), "A moeda é obrigatória"); RaiseErrorsChanged(nameof(IdMoeda));
            }
        }
        // Ids of 1 or less skip the rate check, matching VisibilidadeTaxaDeCambioInicial.
        void validaTaxaDeCambioInicial () {
            if (contrato.Moeda.Id <= 1)
                return;
            if (contrato.TaxaDeCambioInicial == null || contrato.TaxaDeCambioInicial == 0) {
                AddError(nameof(TaxaDeCambioInicial), "A taxa é obrigatória"); RaiseErrorsChanged(nameof(TaxaDeCambioInicial));
            }
        }
        void validaObjeto () {
            if (string.IsNullOrWhiteSpace(contrato.Objeto)) {
                AddError(nameof(Objeto), "O objeto do financiamento é obrigatório"); RaiseErrorsChanged(nameof(Objeto));
            } else if (!contrato.Objeto.IsAsciiReceitaFederal()) {
                AddError(nameof(Objeto), "O objeto contém caracteres não permitidos"); RaiseErrorsChanged(nameof(Objeto));
            }
        }
        void validaValorTomado () {
            if (contrato.ValorTomado <= 0) {
                AddError(nameof(ValorTomado), "O valor deve ser maior que zero"); RaiseErrorsChanged(nameof(ValorTomado));
            }
        }
        void validaSistemaDeAmortizacao () {
            if (string.IsNullOrEmpty(contrato.SistemaDeAmortizacao)) {
                AddError(nameof(SistemaDeAmortizacao), "O sistema de amortização é obrigatório"); RaiseErrorsChanged(nameof(SistemaDeAmortizacao));
            }
        }
        void validaFrequenciaAmortizacoes () {
            if (string.IsNullOrEmpty(contrato.FrequenciaAmortizacoes)) {
                AddError(nameof(FrequenciaAmortizacoes), "A frequência é obrigatória"); RaiseErrorsChanged(nameof(FrequenciaAmortizacoes));
            }
        }
        // Applies only to SAC, where the interest frequency can differ from the amortisation
        // frequency.
        void validaFrequenciaPgtoJuros () {
            if (!IsSistemaSac)
                return;
            if (string.IsNullOrEmpty(contrato.FrequenciaPgtoJuros)) {
                AddError(nameof(FrequenciaPgtoJuros), "A frequência é obrigatória"); RaiseErrorsChanged(nameof(FrequenciaPgtoJuros));
            } else if (FrequenciasDeAmortizacao.FrequenciaEmMeses(contrato.FrequenciaPgtoJuros) > FrequenciasDeAmortizacao.FrequenciaEmMeses(contrato.FrequenciaAmortizacoes)) {
                AddError(nameof(FrequenciaPgtoJuros), "Frequências incompatíveis"); RaiseErrorsChanged(nameof(FrequenciaPgtoJuros));
            }
        }
        void validaNumeroDeParcelas () {
            if (contrato.NumeroDeParcelas <= 0 || contrato.NumeroDeParcelas > 240) {
                AddError(nameof(NumeroDeParcelas), "O prazo deve estar entre 1 e 240"); RaiseErrorsChanged(nameof(NumeroDeParcelas));
            }
        }
        // Skipped outside SAC and when the parcel count is already invalid, so a bad term does not
        // also produce a grace error.
        void validaCarencia () {
            if (!IsSistemaSac)
                return; 
            if (contrato.NumeroDeParcelas <= 0 || contrato.NumeroDeParcelas > 240)
                return;
            if (contrato.Carencia < 0) {
                AddError(nameof(Carencia), "A carência deve ser maior ou igual a zero"); RaiseErrorsChanged(nameof(Carencia));
            } else if (contrato.Carencia >= contrato.NumeroDeParcelas) {
                AddError(nameof(Carencia), "A carência deve ser menor que o prazo"); RaiseErrorsChanged(nameof(Carencia));
            }
        }
        void validaTaxaAnualDeJuros () {
            const int maxTaxa = 100;
            // Accepts 0 up to, but not including, 100.
            if (contrato.TaxaAnualDeJuros < 0 || contrato.TaxaAnualDeJuros >= maxTaxa) {
                AddError(nameof(TaxaAnualDeJuros), "A taxa deve estar entre 0 e 99,99"); RaiseErrorsChanged(nameof(TaxaAnualDeJuros));
            }
        }
        // Stops at the first failed rule, so the date gets at most one message.
        void validaDataDoPrimeiroVencimento () {
            if (contrato.DataDoPrimeiroVencimento == null || contrato.DataDoPrimeiroVencimento <= DateTime.MinValue) {
                AddError(nameof(DataDoPrimeiroVencimento), "A data é obrigatória"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimento));
                return;
            }
            if (contrato.DataDoPrimeiroVencimento < contrato.DataDaContratacao) {
                AddError(nameof(DataDoPrimeiroVencimento), "A data não pode ser anterior à data da contratação"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimento));
                return;
            }
            if (contrato.DataDoPrimeiroVencimento > DateTime.Today.AddYears(10)) {
                AddError(nameof(DataDoPrimeiroVencimento), "A data não pode estar além de 10 anos no futuro"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimento));
            }
        }
        void validaDataDoPrimeiroVencimentoJuros () {
            if (!IsSistemaSac)
                return;
            // With equal frequencies the interest date is not checked here.
            if (contrato.FrequenciaAmortizacoes == contrato.FrequenciaPgtoJuros)
                return;
            // Comparisons with a null date are false, so a missing interest date yields only the
            // required-date error, not the range errors.
            var informada = contrato.DataDoPrimeiroVencimentoJuros > DateTime.MinValue;
            var informadaDataDoPrimeiroVencimento = contrato.DataDoPrimeiroVencimento > DateTime.MinValue;
            if (!informada) {
                AddError(nameof(DataDoPrimeiroVencimentoJuros), "A data é obrigatória"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimentoJuros));
            }
            if (contrato.DataDoPrimeiroVencimentoJuros < contrato.DataDaContratacao) {
                AddError(nameof(DataDoPrimeiroVencimentoJuros), "A data não pode ser anterior à data da contratação"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimentoJuros));
            } else if (informadaDataDoPrimeiroVencimento && contrato.DataDoPrimeiroVencimentoJuros > contrato.DataDoPrimeiroVencimento) {
                AddError(nameof(DataDoPrimeiroVencimentoJuros), "A data não pode ser posterior à data da primeira amortização"); RaiseErrorsChanged(nameof(DataDoPrimeiroVencimentoJuros));
            }
        }
        void validaContaDebitoCapital () {
            if (contrato.ContaDebitoCapital.Id == 0) {
                AddError(nameof(DescricaoContaDebitoCapital), "A conta é obrigatória"); RaiseErrorsChanged(nameof(DescricaoContaDebitoCapital));
            }
        }
        // The provisioning account is required only when the schedule has interest to pay, so a
        // zero-rate contract can leave it empty.
        void validaContaDebitoProvisaoJuros () {
            if (contrato.Parcelas.Sum(p => p.ValorDosJurosAPagar) == 0)
                return;
            if (contrato.ContaDebitoProvisaoJuros.Id == 0) {
                AddError(nameof(DescricaoContaDebitoProvisaoJuros), "A conta é obrigatória"); RaiseErrorsChanged(nameof(DescricaoContaDebitoProvisaoJuros));
            }
        }
        void validaContaCredito () {
            if (contrato.ContaCredito.Id == 0) {
                AddError(nameof(DescricaoContaCredito), "A conta é obrigatória"); RaiseErrorsChanged(nameof(DescricaoContaCredito));
            }
        }
    }
    /// <summary>
    /// Adds (NumeroDeParcelas - 1) periods to the first due date. For example, 12 Trimestral
    /// parcels give 11 * 3 = 33 months; text other than the four named frequencies is treated as
    /// one month.
    /// </summary>
    private DateTime calculaDataDoUltimoVencimento () {
        var meses = NumeroDeParcelas - 1;
        return contrato.FrequenciaAmortizacoes switch {
            "Anual" => contrato.DataDoPrimeiroVencimento.Value.Date.AddMonths(     meses * 12),
            "Semestral" => contrato.DataDoPrimeiroVencimento.Value.Date.AddMonths( meses *  6),
            "Trimestral" => contrato.DataDoPrimeiroVencimento.Value.Date.AddMonths(meses *  3),
            "Bimestral" => contrato.DataDoPrimeiroVencimento.Value.Date.AddMonths( meses *  2),
            _ => contrato.DataDoPrimeiroVencimento.Value.Date.AddMonths(meses)
        };
    }
    private DateTime calculaDataDoUltimoVencimentoJuros () {
        // The interest series gets as many of its own periods as fit in the months from its
        // first date to the last amortisation date, and is later capped at that date.
        var ultimaAmortizacao = calculaDataDoUltimoVencimento();
        // Whole months between the first interest date and the last amortisation date, divided by
        // the month count of the interest frequency. For example, with 18 months and a three-month
        // period this gives 6, and the switch then adds 6 * 3 = 18 months.
        var meses = ((ultimaAmortizacao.Year - contrato.DataDoPrimeiroVencimentoJuros.Value.Year) * 12 + ultimaAmortizacao.Month - contrato.DataDoPrimeiroVencimentoJuros.Value.Month)
                    / FrequenciasDeAmortizacao.FrequenciaEmMeses(contrato.FrequenciaPgtoJuros);
        return contrato.FrequenciaPgtoJuros switch {
            "Anual" => contrato.DataDoPrimeiroVencimentoJuros.Value.Date.AddMonths(     meses * 12),
            "Semestral" => contrato.DataDoPrimeiroVencimentoJuros.Value.Date.AddMonths( meses *  6),
            "Trimestral" => contrato.DataDoPrimeiroVencimentoJuros.Value.Date.AddMonths(meses *  3),
            "Bimestral" => contrato.DataDoPrimeiroVencimentoJuros.Value.Date.AddMonths( meses *  2),
            _ => contrato.DataDoPrimeiroVencimentoJuros.Value.Date.AddMonths(meses)
        };
    }
    /// <summary>
    /// Grace rows amortise nothing. Otherwise the principal is split evenly over the rows after
    /// grace, with the grace interest added when it was not paid.
    /// </summary>
    private decimal calculaValorDaAmortizacao (ContratoDeFinanciamentoDTO.ParcelaDTO parcela) {
        try {
            if (parcela.Sequencia <= contrato.Carencia)
                return 0;
            // With no grace, or with grace interest paid, 1000 over 10 parcels with 2 of grace
            // amortises 125 per row.
            if (contrato.Carencia == 0 || contrato.PagaJurosNaCarencia)
                return Math.Round(contrato.ValorTomado / (contrato.NumeroDeParcelas - contrato.Carencia), 2);
            // The grace rows come before any amortisation row and have already been computed in
            // this pass, so their interest is available; that interest was added to the balance
            // and is repaid through amortisation.
            var valorDosJuros = contrato.Parcelas.Where(p => p.Sequencia <= contrato.Carencia).Sum(p => p.ValorDosJuros);
            return Math.Round((contrato.ValorTomado + valorDosJuros) / (contrato.NumeroDeParcelas - contrato.Carencia), 2);
        } catch (Exception) {
            return 0;
        }
    }
    /// <summary>
    /// Computes the amortisation exactly as calculaValorDaAmortizacao does; it is used by the SAC
    /// variant with interest redistribution.
    /// </summary>
    private decimal calculaValorDaAmortizacaoComRedistribuicaoDeJuros (ContratoDeFinanciamentoDTO.ParcelaDTO parcela) {
        try {
            if (parcela.Sequencia <= contrato.Carencia)
                return 0;
            if (contrato.Carencia == 0 || contrato.PagaJurosNaCarencia)
                return Math.Round(contrato.ValorTomado / (contrato.NumeroDeParcelas - contrato.Carencia), 2);
            var valorDosJuros = contrato.Parcelas.Where(p => p.Sequencia <= contrato.Carencia).Sum(p => p.ValorDosJuros);
            return Math.Round((contrato.ValorTomado + valorDosJuros) / (contrato.NumeroDeParcelas - contrato.Carencia), 2);
        } catch (Exception) {
            return 0;
        }
    }
    /* Classe de dados da parcela */
    public class ParcelaVM : VmBase {
        private readonly ContratoDeFinanciamentoViewModel viewModel;
        
        /// <summary>
        /// Null for the totals row, which uses the parameterless constructor; the loops in
        /// validaFormulario and calculaSaldoDevedor use this to skip it.
        /// </summary>
        public ContratoDeFinanciamentoDTO.ParcelaDTO Parcela { get; }
        /// <summary>
        /// The columns are virtual so SumarioDasParcelasVM can replace them with totals or blanks.
        /// </summary>
        public virtual int? Sequencia           => Parcela.Sequencia;
        /// <summary>
        /// DateTime.MinValue is shown as empty text.
        /// </summary>
        public virtual string DataDeVencimento  => Parcela.DataDeVencimento != DateTime.MinValue ? Parcela.DataDeVencimento.ToString("dd/MM/yyyy") : string.Empty;
        public virtual int? DiasTranscorridos   => Parcela.DiasTranscorridos;
        public virtual decimal? PercentagemDeJuros => Parcela.PercentagemDeJuros;
        public virtual decimal ValorDosJuros    => Parcela.ValorDosJuros;
        public virtual decimal ValorDosJurosAPagar => Parcela.ValorDosJurosAPagar;
        public virtual decimal ValorDaAmortizacao  => Parcela.ValorDaAmortizacao;
        public virtual decimal ValorDaPrestacao    => Parcela.ValorDaPrestacao;
        public virtual decimal? ValorDoSaldoDevedor => Parcela.ValorDoSaldoDevedor;
        /// <summary>
        /// Leaves Parcela null; SumarioDasParcelasVM is built through this constructor.
        /// </summary>
        public ParcelaVM() { }
        public ParcelaVM(ContratoDeFinanciamentoDTO.ParcelaDTO parcela, ContratoDeFinanciamentoViewModel viewModel) {
            this.viewModel  = viewModel;
            Parcela         = parcela;
        }
        /// <summary>
        /// A due date must be set and lie within 40 years before or after today.
        /// </summary>
        public void ValidaDataDeVencimento() {
            if (Parcela.DataDeVencimento <= (DateTime)SqlDateTime.MinValue) {
                AddError(nameof(DataDeVencimento), "Data não informada"); RaiseErrorsChanged(nameof(DataDeVencimento));
            } else if (Parcela.DataDeVencimento < DateTime.Today.AddYears(-40)) {
                AddError(nameof(DataDeVencimento), "Data anterior a 40 anos"); RaiseErrorsChanged(nameof(DataDeVencimento));
            } else if (Parcela.DataDeVencimento > DateTime.Today.AddYears(40)) {
                AddError(nameof(DataDeVencimento), "Data além de 40 anos no futuro"); RaiseErrorsChanged(nameof(DataDeVencimento));
            }
        }
        /// <summary>
        /// This and the checks below only reject negative amounts; zero passes, which grace rows
        /// and interest-only rows rely on.
        /// </summary>
        public void ValidaValorDosJuros() {
            if (Parcela.ValorDosJuros < 0) {
                AddError(nameof(ValorDosJuros), "Valor dos juros negativo"); RaiseErrorsChanged(nameof(ValorDosJuros));
            }
        }
        public void ValidaValorDosJurosAPagar() {
            if (Parcela.ValorDosJurosAPagar < 0) {
                AddError(nameof(ValorDosJurosAPagar), "Valor dos juros a pagar negativo"); RaiseErrorsChanged(nameof(ValorDosJurosAPagar));
            }
        }
        public void ValidaValorDaAmortizacao() {
            if (Parcela.ValorDaAmortizacao < 0) {
                AddError(nameof(ValorDaAmortizacao), "Valor da amortização negativo"); RaiseErrorsChanged(nameof(ValorDaAmortizacao));
            }
        }
        public void ValidaValorDaPrestacao() {
            if (Parcela.ValorDaPrestacao < 0) {
                AddError(nameof(ValorDaPrestacao), "Valor da prestação negativo"); RaiseErrorsChanged(nameof(ValorDaPrestacao));
            }
        }
    }
    /// <summary>
    /// The last grid row: money columns sum every contract row and the other columns are blank.
    /// </summary>
    public class SumarioDasParcelasVM : ParcelaVM {
        private readonly ContratoDeFinanciamentoDTO contrato;
        public override int? Sequencia                      => null;
        public override string DataDeVencimento             => null;
        public override int? DiasTranscorridos              => null;
        public override decimal? PercentagemDeJuros         => null;
        /// <summary>
        /// The sums are taken on each read, so after a recalculation and ResetBindings the totals
        /// follow the new rows without the row being rebuilt.
        /// </summary>
        public override decimal ValorDosJuros               => contrato.Parcelas.Sum(p => p.ValorDosJuros);
        public override decimal ValorDosJurosAPagar         => contrato.Parcelas.Sum(p => p.ValorDosJurosAPagar);
        public override decimal ValorDaAmortizacao          => contrato.Parcelas.Sum(p => p.ValorDaAmortizacao);
        public override decimal ValorDaPrestacao            => contrato.Parcelas.Sum(p => p.ValorDaPrestacao);
        public override decimal? ValorDoSaldoDevedor        => null;
        public SumarioDasParcelasVM(ContratoDeFinanciamentoDTO contrato) {
            this.contrato = contrato;
        }
    }
}
}
