/*
 * Turns the XML of two SOAP answers into model lists using only LINQ to XML attribute casts. A
 * missing attribute therefore becomes null rather than an error. Task types are mapped recursively
 * from direct TaskType children, so the XML nesting becomes the model tree's nesting. Transactions
 * are found at any depth, and each one's TaskUpdate and FeatureUpdate children become two separate
 * lists. Every date goes through one parser that ignores the thread's culture and yields UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using AldaBex.QuadriDCM.Models;

namespace Cyvovo.Web.Resources.Helpers
{
    /// <summary>
    /// Reads the Quadri server's SOAP answers (GetTaskTypesResponse, GetChangeLogResponse) into
    /// the QuadriDCM models.
    /// </summary>
    public static class EasyAccessMappingHelper
    {
        /// <summary>
        /// The nested TaskType elements of the answer, kept as a tree; a node with child elements
        /// has HasChildren set.
        /// </summary>
        public static List<QuadriDCMTaskType> MapToQuadriDCMTaskTypes(XElement response)
        {
            // DescendantsAndSelf accepts either the whole envelope or the answer element itself
            // and takes the first match. With no match the result is an empty list, not null.
            XElement answer = response.DescendantsAndSelf("GetTaskTypesResponse").FirstOrDefault();
            return answer == null ? new List<QuadriDCMTaskType>() : MapTaskTypes(answer);
        }

        private static List<QuadriDCMTaskType> MapTaskTypes(XElement parent)
        {
            // Elements sees only direct children, so a TaskType nested inside another is mapped by
            // the recursive call for its parent, never at this level.
            return parent.Elements("TaskType").Select(element =>
            {
                // Children are mapped first so HasChildren can be set from their count. A leaf
                // gets an empty list and HasChildren false, never a null list.
                List<QuadriDCMTaskType> children = MapTaskTypes(element);
                // The explicit string cast on XAttribute yields null when the attribute is absent.
                // A missing or empty LastExecuted leaves LastExcecuted null, while a present but
                // unparseable one makes DateTime.Parse throw FormatException.
                string lastExecuted = (string)element.Attribute("LastExecuted");
                return new QuadriDCMTaskType
                {
                    ID = (string)element.Attribute("ID"),
                    Guid = (string)element.Attribute("Guid"),
                    Type = (string)element.Attribute("Type"),
                    TAG = (string)element.Attribute("TAG"),
                    Name = (string)element.Attribute("Name"),
                    Description = (string)element.Attribute("Description"),
                    LastExcecuted = string.IsNullOrEmpty(lastExecuted) ? (DateTime?)null : ParseDate(lastExecuted),
                    SignificantChildrenCount = (string)element.Attribute("SignificantChildrenCount"),
                    HasChildren = children.Count > 0,
                    QuadriDCMTaskTypes = children
                };
            }).ToList();
        }

        /// <summary>
        /// One QuadriDCMTransaction for each Transaction of the answer, with its task and feature
        /// updates and their counts; DateTime stays as sent and PrivateDateTime holds it parsed.
        /// </summary>
        public static List<QuadriDCMTransaction> MapToQuadriDCMTransactions(XElement response)
        {
            // Descendants searches every depth in document order, but does not include the
            // response element itself.
            return response.Descendants("Transaction").Select(element =>
            {
                // TaskUpdatesCount and FeatureUpdatesCount are taken from these lists, so each
                // count always equals its list's size.
                List<QuadriDCMTransactionObject> taskUpdates = MapTransactionObjects(element, "TaskUpdate");
                List<QuadriDCMTransactionObject> featureUpdates = MapTransactionObjects(element, "FeatureUpdate");
                // The raw text is kept in DateTime. A missing or empty value leaves
                // PrivateDateTime at default(DateTime), the minimum value, instead of null.
                string dateTime = (string)element.Attribute("DateTime");
                return new QuadriDCMTransaction
                {
                    ID = (string)element.Attribute("ID"),
                    DateTime = dateTime,
                    PrivateDateTime = string.IsNullOrEmpty(dateTime) ? default(DateTime) : ParseDate(dateTime),
                    UserID = (string)element.Attribute("UserID"),
                    UserFullName = (string)element.Attribute("UserFullName"),
                    Description = (string)element.Attribute("Description"),
                    TaskUpdates = taskUpdates,
                    TaskUpdatesCount = taskUpdates.Count,
                    FeatureUpdates = featureUpdates,
                    FeatureUpdatesCount = featureUpdates.Count
                };
            }).ToList();
        }

        private static List<QuadriDCMTransactionObject> MapTransactionObjects(XElement transaction, string name)
        {
            // Only direct children with the given element name are read, so updates nested deeper
            // are not collected.
            return transaction.Elements(name).Select(element => new QuadriDCMTransactionObject
            {
                ID = (string)element.Attribute("ID"),
                TransactionType = (string)element.Attribute("TransactionType"),
                Name = (string)element.Attribute("Name"),
                TAG = (string)element.Attribute("TAG")
            }).ToList();
        }

        private static DateTime ParseDate(string value)
        {
            // InvariantCulture keeps the reading independent of the thread's culture.
            // AssumeUniversal treats a value without an offset as UTC, and AdjustToUniversal
            // returns Kind Utc, so a value with a +02:00 offset comes back two hours earlier.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
