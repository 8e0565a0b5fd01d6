/*
 * Project record with QMS model and server details, its models and presentations, and cloud and
 * connection fields.
 */
using System.Collections.Generic;

namespace AldaBex.VPS.Models.EasyAccess
{
    public class EasyAccessProject
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string QmsProjectDescription { get; set; }

        public string QmsModelName { get; set; }

        public string QmsModelCrs { get; set; }

        public string QmsModelVerticalCrs { get; set; }

        public string QmsModelGuid { get; set; }

        public string QmsModelDescription { get; set; }

        public string Schema { get; set; }

        /// <summary>
        /// A plain string here, whereas VPSQuadriProject holds its area of interest as a JArray.
        /// </summary>
        public string AreaOfInterest { get; set; }

        public string QmsServerGuid { get; set; }

        public string QmsApplicationName { get; set; }
        public string QmsProjectName { get; set; }
        public string QmsProjectId { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Both lists stay null until they are assigned.
        /// </summary>
        public List<VDCModel> VDCModels { get; set; }

        public List<OSGJSPresentation> OSGJSPresentations { get; set; }

        public bool IsQuadriCloud { get; set; }

        public string TglName { get; set; }

        public string ConnectProjectID { get; set; }

        public string QmsModelVersion { get; set; }       
    }
}
