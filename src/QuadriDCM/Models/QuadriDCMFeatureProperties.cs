/*
 * Plain data for one feature: its identity and type, phase, an optional ValidFrom to ValidTo
 * window, and three property lists, where only the blob list uses the link-bearing
 * QuadriDCMBlobProperty shape.
 */
using System;
using System.Collections.Generic;

namespace AldaBex.QuadriDCM.Models
{
    public class QuadriDCMFeatureProperties
    {
        public string FeatureId { get; set; }
        public string FeatureTypeId { get; set; }
        public string FeatureTypeName { get; set; }
        public string FeatureName { get; set; }
        public string Phase { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public List<QuadriDCMProperty> GenericProperties { get; set; }
        public List<QuadriDCMProperty> SpecificProperties { get; set; }
        public List<QuadriDCMBlobProperty> BlobProperties { get; set; }
    }
}
