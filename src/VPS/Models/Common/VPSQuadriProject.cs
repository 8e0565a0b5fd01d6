/*
 * Project record with descriptive text, coordinate-unit settings, customer fields, an optional
 * region, optional start and end dates, and migration details.
 */
using Newtonsoft.Json.Linq;
using System;

namespace AldaBex.VPS.Models.Common
{
    public class VPSQuadriProject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FeatureCatalogId { get; set; }
        /// <summary>
        /// Holds a raw JSON array, so no particular shape is enforced here.
        /// </summary>
        public JArray AreaOfInterest { get; set; }
        public string AreaOfInterestUnit { get; set; }
        public string TglDescription { get; set; }
        public string Unit { get; set; }
        public string CrsUnitPlane { get; set; }
        public string CrsUnitVertical { get; set; }
        public string ConnectId { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public VPSQuadriProjectRegion? Region { get; set; }
        /// <summary>
        /// Both dates are nullable, so either one may be absent.
        /// </summary>
        public DateTime? DateEnd { get; set; }
        public DateTime? DateStart { get; set; }
        public string MigratedModelGuid { get; set; }
        public string MigratedSchemaName { get; set; }
        /// <summary>
        /// Not nullable, so it reads 0 when no value has been set.
        /// </summary>
        public int MigratedProjectTaskTypeId { get; set; }

    }
}
