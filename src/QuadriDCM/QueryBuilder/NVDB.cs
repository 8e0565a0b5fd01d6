/*
 * Builds SOAP request envelopes as strings, one static method per request kind. Every envelope
 * shares the same prologue, envelope namespace and empty header. The methods differ only in the
 * body element and in which ids, dates, feature types or coordinates they splice into it. The
 * proxies post the result as the request body; nothing here does any I/O.
 */
using System;
using System.Globalization;
using System.Security;

namespace AldaBex.QuadriDCM.QueryBuilder
{
    /// <summary>
    /// Builds SOAP request bodies as strings. String ids pass through Escape, which keeps nulls as
    /// null; numeric ids are concatenated directly, and coordinates are written in the invariant
    /// culture, with a point as the decimal separator.
    /// </summary>
    public class NVDB
    {
        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, " and ' into entities, so an id such as
        /// a'b becomes a&amp;apos;b and cannot end the quoted attribute early. A null result
        /// concatenates as empty text, giving for example ID=''.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Every switch is fixed, and only the project id varies. Compared with
        /// GetTaskTypesWithFilter, this sends a different Level value and no TaskTypesFilter.
        /// </summary>
        public static string GetTaskTypes(long qmsProjectId)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                  "<soap-env:Header/>" +
                  "<soap-env:Body>" +
                   "<GetTaskTypes>" +
                     "<TaskType ID='" + qmsProjectId + "' />" +  // project id
                     "<SingleTaskTypesOnly value='false' />" +
                     "<VisibleOnly value='false' />" +
                     "<IncludeUsers value='false' />" +
                     "<ComposedTaskTypesOnly value='false' />" +
                     "<Level value='-2' />" +
                   "</GetTaskTypes>" +
                  "</soap-env:Body>" +
                "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// The filter clauses, including the LIKE value 'TAG', are literal text; only qmsProjectId
        /// is spliced in. Both proxies cap the resulting tree at 5000 nodes.
        /// </summary>
        public static string GetTaskTypesWithFilter(long qmsProjectId)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                  "<soap-env:Header/>" +
                  "<soap-env:Body>" +
                   "<GetTaskTypes>" +
                     "<TaskType ID='" + qmsProjectId + "' />" +
                     "<Level value='-1' />" +
                     "<TaskTypesFilter>" +
                        "<TaskTypeID value='-1'/>" +
                        "<TaskTypeSelection taskTypeProperty='TASKTYPEPROPERTY_ID' partOfSelect='PART_OF_SELECT'/>" +
                        "<TaskTypeQuery taskTypeProperty='TASKTYPEPROPERTY_NAMEVALUE' oclOperator='LIKE'>" +
                          "<StringValue value='TAG' />" +
                        "</TaskTypeQuery>" +
                     "</TaskTypesFilter>" +
                   "</GetTaskTypes>" +
                  "</soap-env:Body>" +
                "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// The period is sent twice, as UTC timestamps and as date plus time attributes, and the
        /// two are derived by different steps, traced below.
        /// </summary>
        public static string GetChangeLog(long qmsProjectId, DateTime? startDate, DateTime? endDate)
        {
            string query = "";
            if (startDate.HasValue && endDate.HasValue)
            {
                // The yyyyMMdd attributes come from the inputs converted into W. Europe Standard
                // Time. Under TimeZoneInfo rules, a value of kind Utc is converted from UTC, and
                // one of kind Local or Unspecified from the machine's local zone.
                var swSTD = TimeZoneInfo.ConvertTimeBySystemTimeZoneId((DateTime)startDate, "W. Europe Standard Time");
                var ewSTD = TimeZoneInfo.ConvertTimeBySystemTimeZoneId((DateTime)endDate, "W. Europe Standard Time");

                string startDateString = swSTD.ToString("yyyyMMdd");
                string endDateString = ewSTD.ToString("yyyyMMdd");

                // The start timestamp instead takes the input's own calendar date at 00:00:00 and
                // applies ToUniversalTime, which treats Unspecified as local; a Utc input stays at
                // midnight UTC. "s" yields yyyy-MM-ddTHH:mm:ss, and Z is appended. Example: on a
                // machine at UTC+1, local midnight becomes 23:00:00 UTC on the previous day.
                var ts = new TimeSpan(0, 0, 0);
                startDate = startDate.Value.Date + ts;
                startDate = startDate.Value.ToUniversalTime();
                string startTS = startDate.Value.ToString("s") + "Z";

                // The end is set to 23:59:59 of its own date before conversion, so the whole end
                // day is included. The startTime and endTime attributes are fixed literals.
                var ts2 = new TimeSpan(23, 59, 59);
                endDate = endDate.Value.Date + ts2;
                endDate = endDate.Value.ToUniversalTime();

                string endTS = endDate.Value.ToString("s") + "Z";
                query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                    "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                    "<soap-env:Header/>" +
                 "<soap-env:Body>" +
                  "<GetChangeLog>" +
                    "<TransactionPeriod startTimestamp='" + startTS + "' endTimestamp='" + endTS + "' startDate='" + startDateString + "' startTime='000000' endDate='" + endDateString + "' endTime='235959' />" +
                    "<Project ID='" + qmsProjectId + "' />" +
                  "</GetChangeLog>" +
                 "</soap-env:Body>" +
                "</soap-env:Envelope>";
            }
            else
            {
                // With either date missing, the period is left out entirely and the other date is
                // not used.
                query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                    "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                    "<soap-env:Header/>" +
                    "<soap-env:Body>" +
                    "<GetChangeLog>" +
                        "<Project ID='" + qmsProjectId + "' />" +
                    "</GetChangeLog>" +
                    "</soap-env:Body>" +
                    "</soap-env:Envelope>";
            }
            return query;
        }

        /// <summary>
        /// Selects one feature by feature type id and feature id within the task type passed as
        /// projectId.
        /// </summary>
        public static string GetFeatures(string projectId, string featureTypeId, string featureId)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                  "<soap-env:Header/>" +
                  "<soap-env:Body>" +
                   "<GetFeatures>" +
                     "<TaskType ID='" + Escape(projectId) + "'/>" +
                     "<FeatureType ID='" + Escape(featureTypeId) + "'>" +
                        "<Feature ID='" + Escape(featureId) + "'/>" +
                     "</FeatureType>" +
                   "</GetFeatures>" +
                  "</soap-env:Body>" +
                "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// ft must not be null, or the loop throws; an empty array yields an empty FeatureQuery.
        /// Each type is written with selectAll true and checkOut DO_CHECKOUT_NO_BLOB_CONTENT.
        /// </summary>
        public static string GetFeatures(string projectId, string[] ft)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
              "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                "<soap-env:Header/>" +
                "<soap-env:Body>" +
                 "<GetFeatures>" +
                   "<TaskType ID='" + Escape(projectId) + "'/>" +
                   "<FeatureQuery>";
            foreach (var objectType in ft)
            {
                query += "<SelectedFeatureType ID = '" + Escape(objectType) + "' selectAll =\"true\" checkOut=\"DO_CHECKOUT_NO_BLOB_CONTENT\"/>";
            }
            query += "</FeatureQuery>" +
                 "</GetFeatures>" +
                "</soap-env:Body>" +
              "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// The body holds only the task type, with no FeatureQuery.
        /// </summary>
        public static string GetTaskFeatures(string projectId)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                  "<soap-env:Header/>" +
                  "<soap-env:Body>" +
                   "<GetFeatures>" +
                     "<TaskType ID='" + Escape(projectId) + "'/>" +
                   "</GetFeatures>" +
                  "</soap-env:Body>" +
                "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// selectAll is false here; FeatureFilterById and SelectedAttributeType narrow the request
        /// to one feature and one attribute type.
        /// </summary>
        public static string GetFeatures(string projectId, string featureTypeId, string featureId, string attributeTypeId)
        {
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                  "<soap-env:Header/>" +
                  "<soap-env:Body>" +
                   "<GetFeatures>" +
                     "<TaskType ID='" + Escape(projectId) + "'/>" +
                     "<FeatureQuery>" +
                        "<SelectedFeatureType ID = '" + Escape(featureTypeId) + "' selectAll =\"false\">" +
                          "<FeatureFilterById featureID = '" + Escape(featureId) + "' />" +
                          "<SelectedAttributeType ID = '" + Escape(attributeTypeId) + "'/>" +
                        "</SelectedFeatureType>" +
                     "</FeatureQuery>" +
                   "</GetFeatures>" +
                  "</soap-env:Body>" +
                "</soap-env:Envelope>";

            return query;
        }

        /// <summary>
        /// Builds a location query over an axis-aligned square of side 2 × radius centred on (x,
        /// y). With radius 0, all four corners coincide.
        /// </summary>
        public static string GetFeatures(string projectId, string taskTypeId, string horizontalCRS, string verticalCRS, double x, double y, double radius, string[] ft)
        {
            // Corners, with y growing upward: 1 top left, 2 top right, 3 bottom right, 4 bottom
            // left. Example: x 100, y 200, radius 10 give (90, 210), (110, 210), (110, 190) and
            // (90, 190).
            double x1 = x - radius;
            double y1 = y + radius;
            double x2 = x + radius;
            double y2 = y + radius;
            double x3 = x + radius;
            double y3 = y - radius;
            double x4 = x - radius;
            double y4 = y - radius;

            // A blank taskTypeId falls back to projectId as the task type.
            string query = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
              "<soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                "<soap-env:Header/>" +
                "<soap-env:Body>" +
                 "<GetFeatures>" +
               "<TaskType ID='" + Escape(string.IsNullOrWhiteSpace(taskTypeId) ? projectId : taskTypeId) + "'/>" +
                 "<CRS horizontalCRS=\""+ Escape(horizontalCRS) +"\" verticalCRS=\"" + Escape(verticalCRS) + "\"></CRS>";

            // A FeatureQuery is written only without a taskTypeId; with one, the request carries
            // just the location filter. A null or empty ft selects a single fixed feature type id.
            if (string.IsNullOrWhiteSpace(taskTypeId)) 
            {
                if (ft == null || ft.Length == 0)
                {
                    query += "<FeatureQuery><SelectedFeatureType ID = \"1500025\" selectAll =\"true\" checkOut=\"DO_CHECKOUT_NO_BLOB_CONTENT\"></SelectedFeatureType></FeatureQuery>";
                }
                else
                {
                    query += "<FeatureQuery>";
                    foreach (var objectType in ft)
                    {
                        query += "<SelectedFeatureType ID = '" + Escape(objectType) + "' selectAll =\"true\" checkOut=\"DO_CHECKOUT_NO_BLOB_CONTENT\"/>";
                    }
                    query += "</FeatureQuery>";
                }
            }


            // Writes the ring as corners 1, 4, 3, 2 and repeats corner 1 to close it. Each value
            // is formatted in the invariant culture and followed by a space. The example above
            // gives "90 210 90 190 110 190 110 210 90 210 ".
            query += "<LocationQuery selectAll = \"false\">" +
                      "<LocationFilter>" +
                       "<LocationRequest>" +
                       "<FreeShape logicalOperator=\"AND\">" +
                        "<Point2DArray>" + string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} {7} {0} {1} ",
                                            x1, y1,
                                            x4, y4,
                                            x3, y3,
                                            x2, y2) +
                       "</Point2DArray>" +
                      "</FreeShape>" +
                      "</LocationRequest>" +
                      "</LocationFilter>" +
                     "</LocationQuery >" +
                    "</GetFeatures>" +
                   "</soap-env:Body>" +
                  "</soap-env:Envelope>";

            return query;
        }
    }
}
