/*
 * Holds a customer or supplier record as the cache and the supplier editor see it. Clona makes a
 * JSON round-trip copy, so an edit can run on separate lists and nested objects. Copia then writes
 * the result back into the instance the caller already holds. Ativo and IsFornecedor decide
 * whether the record reaches ClienteFornecedorCache.FornecedoresAtivos.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace DataTransfer.DTO {
public class ClienteFornecedorDTO {
    public int                  Id                      { get; set; }
    public string               Nome                    { get; set; }
    public string               NomeFantasia            { get; set; }
    public string               Cnpj                    { get; set; }
    public string               Cpf                     { get; set; }
    public bool                 Juridica                { get; set; }
    public bool                 Ativo                   { get; set; }
    public bool                 IsFornecedor            { get; set; }
    public int                  IdContaFornecedor       { get; set; }
    public ContaContabilDTO     ContaContabilFornecedor { get; set; }
    public List<ContaCorrente>  ContasCorrentes         { get; set; }
    public string               FormaDeCobranca         { get; set; }
    public List<int>            IdsCategorias           { get; set; }
    public MunicipioDTO         Municipio               { get; set; }
    public int                  Pais                    { get; set; }

    /// <summary>A copy with its own lists and objects, for an editor that may be cancelled.</summary>
    public ClienteFornecedorDTO Clona () => JsonSerializer.Deserialize<ClienteFornecedorDTO>(JsonSerializer.Serialize(this));
    /// <summary>Copies every property of origem into destino.</summary>
    public static void Copia (ClienteFornecedorDTO origem, ClienteFornecedorDTO destino) {
        // Uses reflection over every public property and assigns the values as they are. destino
        // therefore ends up sharing origem's lists, account and municipality objects instead of
        // getting copies of them. Every property here has a public setter, so no assignment in the
        // loop throws.
        foreach (var propriedade in typeof(ClienteFornecedorDTO).GetProperties())
            propriedade.SetValue(destino, propriedade.GetValue(origem));
    }

    /// <summary>
    /// Has no members, so it serialises as an empty object and still survives Clona.
    /// </summary>
    public class ContaCorrente { }
}
}
