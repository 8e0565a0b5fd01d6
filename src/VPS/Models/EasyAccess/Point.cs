/*
 * Two-dimensional point with double X and Y.
 */
namespace AldaBex.VPS.Models.EasyAccess
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
