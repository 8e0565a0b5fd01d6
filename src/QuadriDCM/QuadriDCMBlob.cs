/*
 * Pairs raw byte content with a name.
 */
namespace AldaBex.QuadriDCM
{
    public class QuadriDCMBlob
    {
        public byte[] Bytes { get; set; }
        public string Name { get; set; }
    }
}
