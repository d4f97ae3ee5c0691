// Plays the loan-contract window's part: fills the form through the view model, as its bindings
// would, shows the schedule and saves the contract on the stand-in server.
using System;
using System.Linq;
using BravaTix.ViewModels;
using Constants.VO;
using DataTransfer.DTO;
using Infra;
using IxsaVanWPF;
using WebserviceClients.Services;

// Builds the view model over a new, empty contract. The console services stand in for the window's
// dialogs.
var vm     = new ContratoDeFinanciamentoViewModel(new ServicosDeConsole(), new ContratoDeFinanciamentoDTO());
// Reads the accounts straight from Cadastros instead of the cache, so the account picker has a
// list of its own.
var contas = Cadastros.ConsultaContasContabeis(Login.SessionId);
// Returns the Id of the first account whose Classificacao starts with the given group. First
// throws when no account matches.
int conta (string grupo) => contas.First(c => c.Classificacao.StartsWith(grupo)).Id;

vm.NumeroDoContrato         = "FIN-2026-001";
vm.DataDaContratacao        = "15/01/2026";
vm.IdEmpresa                = vm.Empresas.First().Id;
vm.IdUnidadeDeNegocio       = vm.UnidadesDeNegocio.First().Id;
vm.IdFornecedor             = vm.Fornecedores.First().Id;
vm.Objeto                   = "Aquisicao de dois caminhoes";
// Picks the first currency after Id 1. Currency 1 hides the exchange rate, so this choice makes
// the quote step below meaningful.
vm.IdMoeda                  = vm.Moedas.First(m => m.Id > 1).Id;
// Needs DataDaContratacao and IdMoeda set before it runs. If only an earlier quote exists, it asks
// on the console through Confirm.
vm.AtribuirTaxaDeCambioInicial();
vm.ValorTomado              = 120000m;
vm.SistemaDeAmortizacao     = SistemaDeAmortizacaoVO.Sac.Codigo;
vm.FrequenciaAmortizacoes   = "Mensal";
vm.FrequenciaPgtoJuros      = "Mensal";
vm.NumeroDeParcelas         = 12;
vm.Carencia                 = 2;
vm.PagaJurosNaCarencia      = true;
vm.TaxaAnualDeJuros         = 12.5m;
vm.DataDoPrimeiroVencimento = "15/02/2026";
// Groups 1, 4 and 2 pick the capital debit, interest provision and credit accounts by their
// classification's leading digit.
vm.IdContaDebitoCapital       = conta("1");
vm.IdContaDebitoProvisaoJuros = conta("4");
vm.IdContaCredito             = conta("2");

Console.WriteLine($"{vm.NumeroDoContrato} - {vm.NomeFantasiaDoFornecedor} - {vm.NomeDaMoeda} a {vm.TaxaDeCambioInicial}");
Console.WriteLine($"{"Nº",4} {"Vencimento",10} {"Dias",4} {"Juros",10} {"Juros pagos",11} {"Amortização",11} {"Prestação",10} {"Saldo",10}");
// The last row is the summary row. Its null Sequencia is printed as "Total".
foreach (var p in vm.Parcelas)
    Console.WriteLine($"{p.Sequencia?.ToString() ?? "Total",4} {p.DataDeVencimento,10} {p.DiasTranscorridos,4} {p.ValorDosJuros,10:N2} {p.ValorDosJurosAPagar,11:N2} {p.ValorDaAmortizacao,11:N2} {p.ValorDaPrestacao,10:N2} {p.ValorDoSaldoDevedor,10:N2}");
// Salva returns false when validation fails. The loop below then prints every field's messages.
Console.WriteLine($"Salva: {vm.Salva()}");
foreach (var erro in vm.GetErrors())
    Console.WriteLine($"  {erro.Key}: {string.Join("; ", erro.Value)}");

/// <summary>
/// Implements the window's services on the console. Messages are printed, and the cursor calls do
/// nothing.
/// </summary>
class ServicosDeConsole : IViewServices {
    public void ShowError (Exception ex)   => Console.WriteLine($"Erro: {ex.Message}");
    public void ShowInfo (string mensagem) => Console.WriteLine(mensagem);
    public bool Confirm (string pergunta) {
        Console.Write($"{pergunta} (s/n) ");
        // Only "s" counts as yes, after trimming and in any case. End of input gives null and
        // therefore false.
        return Console.ReadLine()?.Trim().ToLower() == "s";
    }
    public void ShowWaitCursor ()    { }
    public void ShowDefaultCursor () { }
}
