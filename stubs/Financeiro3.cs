// Stand-in for the web-service server, which is not in this repository: the finance calls that
// the contract window makes. Contracts are kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using static WebserviceClients.Services.TabelasDoServidor;

namespace WebserviceClients.Services {
public static class Financeiro3 {
    private static readonly List<ContratoDeFinanciamentoDTO> contratos = new List<ContratoDeFinanciamentoDTO>();
    private static          long                             ultimoTimeStamp;

    /// <summary>
    /// Stores a copy. A new contract (Id 0) gets the next Id, a known Id replaces the stored one,
    /// and every save gets a new TimeStamp. Returns what was stored.
    /// </summary>
    public static ContratoDeFinanciamentoDTO SalvaContratoDeFinanciamento (string sessionId, ContratoDeFinanciamentoDTO contrato) {
        lock (contratos) {
            var salvo = Copia(contrato);
            if (salvo.Id == 0)
                salvo.Id = contratos.Select(c => c.Id).DefaultIfEmpty().Max() + 1;
            salvo.TimeStamp = ++ultimoTimeStamp;
            contratos.RemoveAll(c => c.Id == salvo.Id);
            contratos.Add(salvo);
            return Copia(salvo);
        }
    }
    public static ContratoDeFinanciamentoDTO ConsultaContratoDeFinanciamentoPorNumero (string sessionId, string numero) {
        lock (contratos)
            return Copia(contratos.FirstOrDefault(c => c.NumeroDoContrato == numero));
    }
    /// <summary>The currency's quote on the latest date at or before data, or null.</summary>
    public static CotacaoDeMoedaDTO ConsultaValorDeMoeda (string sessionId, int idMoeda, DateTime data) =>
        Copia(Dados.Cotacoes.Where(c => c.IdMoeda == idMoeda && c.Data <= data).OrderByDescending(c => c.Data).FirstOrDefault());
}
}
