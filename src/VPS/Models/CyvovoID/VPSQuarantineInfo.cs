/*
 * Quarantine state: a flag plus a release time held as a string.
 */
namespace AldaBex.VPS.Models.CyvovoID
{
    public class VPSQuarantineInfo
    {
        public bool IsInQuarantine { get; set; }
        public string ReleaseTime { get; set; }
    }
}
