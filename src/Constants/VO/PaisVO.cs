/*
 * A country identified by its UN numeric code. The private constructor means Brasil is its only
 * instance.
 */
namespace Constants.VO {
public class PaisVO {
    public static readonly PaisVO Brasil = new PaisVO(76);
    public int CodigoOnu { get; }
    private PaisVO (int codigoOnu) => CodigoOnu = codigoOnu;
}
}
