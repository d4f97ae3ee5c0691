namespace DataTransfer.DTO {
public class UnidadeDeNegocioDTO {
    public int?     Id                  { get; set; }
    public string   Nome                { get; set; }
    /// <summary>The parent unit, null for a top-level unit.</summary>
    public int?     IdUnidadeMae        { get; set; }
}
}
