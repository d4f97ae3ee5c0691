// Stand-in for the web-service server, which is not in this repository: its tables, read from
// servidor.json beside the assembly. Every answer is a copy, as a web service's would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using DataTransfer.DTO;

namespace WebserviceClients.Services {
internal class TabelasDoServidor {
    public List<EmpresaDTO>             Empresas                { get; set; }
    public List<MoedaDTO>               Moedas                  { get; set; }
    public List<CotacaoDeMoedaDTO>      Cotacoes                { get; set; }
    public List<UnidadeDeNegocioDTO>    UnidadesDeNegocio       { get; set; }
    public List<ClienteFornecedorDTO>   ClientesFornecedores    { get; set; }
    public List<ContaContabilDTO>       ContasContabeis         { get; set; }
    public List<ParametroDeSistemaDTO>  ParametrosDeSistema     { get; set; }
    public List<MunicipioDTO>           Municipios              { get; set; }

    internal static readonly TabelasDoServidor Dados = JsonSerializer.Deserialize<TabelasDoServidor>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "servidor.json")));
    internal static T Copia<T> (T valor) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(valor));
}
}
