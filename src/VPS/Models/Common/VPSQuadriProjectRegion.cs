/*
 * Three region values: Asia, Europe and NorthAmerica, in that order.
 */
namespace AldaBex.VPS.Models.Common
{
    public enum VPSQuadriProjectRegion
    {
        Asia,
        Europe,
        NorthAmerica
    }
}
