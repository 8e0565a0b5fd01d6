/*
 * View model holding a list of EasyAccessProject.
 */
using System.Collections.Generic;

namespace AldaBex.VPS.Models.EasyAccess
{
    public class EasyAccessProjectsViewModel
    {
        public List<EasyAccessProject> EasyAccessProjects { get; set; }
    }
}
