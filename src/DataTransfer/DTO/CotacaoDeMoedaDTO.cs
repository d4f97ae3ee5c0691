/*
 * A currency's selling rate on one date. Lookups pick the latest date at or before the one asked
 * for.
 */
using System;

namespace DataTransfer.DTO {
public class CotacaoDeMoedaDTO {
    public int      IdMoeda     { get; set; }
    public DateTime Data        { get; set; }
    public decimal  ValorVenda  { get; set; }
}
}
