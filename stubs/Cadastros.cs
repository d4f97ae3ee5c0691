// Stand-in for the web-service server, which is not in this repository: the master-data lists
// that the client cache loads, one call each.
using System.Collections.Generic;
using DataTransfer.DTO;
using static WebserviceClients.Services.TabelasDoServidor;

namespace WebserviceClients.Services {
public static class Cadastros {
    public static List<EmpresaDTO>            ConsultaEmpresas (string sessionId)             => Copia(Dados.Empresas);
    public static List<MoedaDTO>              ConsultaMoedas (string sessionId)               => Copia(Dados.Moedas);
    public static List<UnidadeDeNegocioDTO>   ConsultaUnidadesDeNegocio (string sessionId)    => Copia(Dados.UnidadesDeNegocio);
    public static List<ClienteFornecedorDTO>  ConsultaClientesFornecedores (string sessionId) => Copia(Dados.ClientesFornecedores);
    public static List<ContaContabilDTO>      ConsultaContasContabeis (string sessionId)      => Copia(Dados.ContasContabeis);
    public static List<ParametroDeSistemaDTO> ConsultaParametrosDeSistema (string sessionId)  => Copia(Dados.ParametrosDeSistema);
    public static List<MunicipioDTO>          ConsultaMunicipios (string sessionId)           => Copia(Dados.Municipios);
}
}
