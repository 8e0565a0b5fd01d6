/*
 * Data holders for change log entries. A transaction carries its timestamp as text, its user and
 * description, and lists of task and feature updates, each entry a QuadriDCMTransactionObject. The
 * count fields are separate values and are not computed from the lists here.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace AldaBex.QuadriDCM.Models
{
    public class QuadriDCMTransaction
    {
        public string ID { get; set; }
        public string DateTime { get; set; }
        public string UserID { get; set; }
        public string UserFullName { get; set; }
        public string Description { get; set; }

        public int TaskUpdatesCount { get; set; }
        /// <summary>
        /// Task updates per transaction.
        /// </summary>
        public List<QuadriDCMTransactionObject> TaskUpdates { get; set; }

        public int FeatureUpdatesCount { get; set; }
        /// <summary>
        /// Feature updates per transaction.
        /// </summary>
        [ScriptIgnore]
        public List<QuadriDCMTransactionObject> FeatureUpdates { get; set; }

        /// <summary>
        /// JavaScriptSerializer skips this and FeatureUpdates, so serialized output keeps DateTime
        /// as text and FeatureUpdatesCount, but not the parsed value or the feature update list.
        /// </summary>
        [ScriptIgnore]
        public DateTime PrivateDateTime { get; set; }
    }

    public class QuadriDCMTransactionObject
    {
        public string ID { get; set; }
        public string TransactionType { get; set; }
        public string Name { get; set; }
        public string TAG { get; set; }
    }
}
