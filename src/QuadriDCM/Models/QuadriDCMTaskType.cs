/*
 * One node of a task type tree. Children sit in QuadriDCMTaskTypes, which the proxies'
 * TotalNodeCount walks recursively, treating a null list as no children.
 */
using System;
using System.Collections.Generic;

namespace AldaBex.QuadriDCM.Models
{
    public class QuadriDCMTaskType
    {
        public string Type { get; set; }
        public string TAG { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ID { get; set; }
        public string Guid { get; set; }
        public DateTime? LastExcecuted { get; set; }
        public bool HasChildren { get; set; }
        public List<QuadriDCMTaskType> QuadriDCMTaskTypes { get; set; }
        public string SignificantChildrenCount { get; set; }
    }
}
