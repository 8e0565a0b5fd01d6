namespace AldaBex.VPS.Models.CyvovoID
{
    /// <summary>
    /// Product attached to a contract. MaxUsers is kept as text rather than a number.
    /// </summary>
    public class VPSContractProduct
    {
        public string Id { get; set; }
        public string MaxUsers { get; set; }
        public bool QuarantineEnabled { get; set; }
        public string Name { get; set; }
        public string ProductId { get; set; }

        /// <summary>
        /// Quarantine time in minutes, will be NULL if quarantine not enabled
        /// </summary>
        public int? QuarantineTime { get; set; }
    }
}
