/*
 * Each nested class wraps one Lazy list fetched through Cadastros. The fetch uses whatever
 * Login.SessionId holds at the first access, so the session must exist by then. The properties
 * return a new filtered list on each call, but the elements are the cached instances, so editing
 * one edits the cache. Adiciona is the only way a list grows after loading. ContaContabilCache
 * resolves a parameterised account by asking ParametroDeSistemaCache for the parameter's text and
 * comparing it with each account's CodigoReduzido.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Infra;
using WebserviceClients.Services;

namespace Facilities.Caches {
/// <summary>
/// The client-side cache of the server's master data. Each list is loaded from the server once,
/// on first use.
/// </summary>
public static class Cache {
    public static class EmpresaCache {
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone is thread-safe and runs the factory once. If
        /// the server call throws, the exception is cached and rethrown on later reads.
        /// </summary>
        private static readonly Lazy<List<EmpresaDTO>> empresas = new Lazy<List<EmpresaDTO>>(() => Cadastros.ConsultaEmpresas(Login.SessionId));
        /// <summary>
        /// Filters again on each access, so a company whose Ativo changes in the cache shows up or
        /// drops out on the next read.
        /// </summary>
        public static List<EmpresaDTO> EmpresasAtivas => empresas.Value.Where(e => e.Ativo).ToList();
    }
    public static class MoedaCache {
        private static readonly Lazy<List<MoedaDTO>> moedas = new Lazy<List<MoedaDTO>>(() => Cadastros.ConsultaMoedas(Login.SessionId));
        public static List<MoedaDTO> MoedasAtivas => moedas.Value.Where(m => m.Ativo).ToList();
    }
    public static class UnidadeDeNegocioCache {
        private static readonly Lazy<List<UnidadeDeNegocioDTO>> unidades = new Lazy<List<UnidadeDeNegocioDTO>>(() => Cadastros.ConsultaUnidadesDeNegocio(Login.SessionId));
        /// <summary>
        /// Keeps only units with no parent. Child units never appear here.
        /// </summary>
        public static List<UnidadeDeNegocioDTO> UnidadesMaes => unidades.Value.Where(u => u.IdUnidadeMae == null).ToList();
    }
    public static class ClienteFornecedorCache {
        private static readonly Lazy<List<ClienteFornecedorDTO>> clientesFornecedores = new Lazy<List<ClienteFornecedorDTO>>(() => Cadastros.ConsultaClientesFornecedores(Login.SessionId));
        /// <summary>
        /// Excludes inactive records and any record that is not a supplier, even when it is active.
        /// </summary>
        public static List<ClienteFornecedorDTO> FornecedoresAtivos => clientesFornecedores.Value.Where(f => f.Ativo && f.IsFornecedor).ToList();
        /// <summary>
        /// Adds the caller's own instance to the loaded list. It appears in FornecedoresAtivos only
        /// if Ativo and IsFornecedor are set. The list has no lock, so concurrent calls are not
        /// coordinated.
        /// </summary>
        public static void Adiciona (ClienteFornecedorDTO fornecedor) => clientesFornecedores.Value.Add(fornecedor);
    }
    public static class ContaContabilCache {
        private static readonly Lazy<List<ContaContabilDTO>> contas = new Lazy<List<ContaContabilDTO>>(() => Cadastros.ConsultaContasContabeis(Login.SessionId));
        /// <summary>
        /// Returns null when no account has the Id. Id 0 is an example of that.
        /// </summary>
        public static ContaContabilDTO ConsultaContaPorId (int id) => contas.Value.FirstOrDefault(c => c.Id == id);
        /// <summary>The account whose CodigoReduzido is the value of the named system parameter.</summary>
        public static ContaContabilDTO ConsultaContaParametrizada (string nomeDoParametro) => contas.Value.FirstOrDefault(c => c.CodigoReduzido.ToString() == ParametroDeSistemaCache.ValorDeParametro(nomeDoParametro));
    }
    public static class ParametroDeSistemaCache {
        private static readonly Lazy<List<ParametroDeSistemaDTO>> parametros = new Lazy<List<ParametroDeSistemaDTO>>(() => Cadastros.ConsultaParametrosDeSistema(Login.SessionId));
        /// <summary>
        /// Returns the first parameter with the name, or null when there is none. Name matching is
        /// exact and case-sensitive.
        /// </summary>
        internal static string ValorDeParametro (string nome) => parametros.Value.FirstOrDefault(p => p.Nome == nome)?.Valor;
        /// <summary>False when the parameter is missing.</summary>
        public static bool ValorDeParametroAsBool (string nome) => bool.TryParse(ValorDeParametro(nome), out var valor) && valor;
    }
    public static class MunicipioCache {
        private static readonly Lazy<List<MunicipioDTO>> municipios = new Lazy<List<MunicipioDTO>>(() => Cadastros.ConsultaMunicipios(Login.SessionId));
        /// <summary>
        /// Hands out the cached list itself rather than a filtered copy, so a caller that changes
        /// it changes the cache.
        /// </summary>
        public static List<MunicipioDTO> Municipios => municipios.Value;
    }
}
}
