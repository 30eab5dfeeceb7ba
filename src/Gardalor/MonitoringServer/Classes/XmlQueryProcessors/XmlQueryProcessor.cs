/*
 * Defines a base XML query handler and the result object it returns. XmlQueryProcessor keeps the
 * query name. By default it needs no authentication, answers any parameters with a successful
 * result that carries the name, and returns a bare not_found element when no header is wanted, so
 * subclasses override only what they support. XmlQueryResult collects a status, a message,
 * optional text fields and optional XML subtrees. Its ToString assembles them under one result
 * element and adds a UTF-8 declaration.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Gardalor.MonitoringServer.Classes.XmlQueryProcessors
{
    [Serializable]
    public class XmlQueryProcessor
    {
        protected string queryName;
        public XmlQueryProcessor(string queryName)
        {
            this.queryName = queryName;
        }

        public virtual bool NeedAuth
        {
            get { return false; }
        }

        /// <summary>
        /// queryParams is ignored here, and additionalFields is null, so the result holds only the
        /// five standard elements.
        /// </summary>
        public virtual XmlQueryResult ProcessXmlQuery(object queryParams)
        {
            return new XmlQueryResult(queryName, true, "Запрос выполнен успешно", null);
        }

        public virtual XElement ProcessXmlQueryWithoutHeader()
        {
            // A bare element with no header, so callers can detect that the query is not handled.
            return new XElement("not_found");
        }

    }
    [Serializable]
    public class XmlQueryResult
    {
        private string queryName;
        private bool isOk;
        private string msg;
        Dictionary<string, string> additionalFields;
        List<XElement> additionalTrees;

        public string QueryName
        {
            get { return queryName; }
            set { queryName = value; }
        }

        public bool IsOk
        {
            get { return isOk; }
            set { isOk = value; }
        }

        public string Msg
        {
            get { return msg; }
            set { msg = value; }
        }

        public Dictionary<string, string> AdditionalFields
        {
            get { return additionalFields; }
            set { additionalFields = value; }
        }

        public List<XElement> AdditionalTrees
        {
            get { return additionalTrees; }
            set { additionalTrees = value; }
        }

        /// <summary>
        /// Captured in UTC when the result object is created; ToString prints it both as UTC and
        /// converted to local time.
        /// </summary>
        private DateTime queryTime = DateTime.UtcNow;

        public XmlQueryResult(string queryName, bool isOk, string msg, Dictionary<string, string> additionalFields)
        {
            this.queryName = queryName;
            this.isOk = isOk;
            this.msg = msg;
            this.additionalFields = additionalFields;
        }

        public void AddField(string key, string value)
        {
            // Both collections stay null until first use; ToString checks for null before
            // iterating over either one.
            if (additionalFields == null)
            {
                additionalFields = new Dictionary<string, string>();
            }
            // Dictionary.Add throws ArgumentException for a key that already exists, so each field
            // name can be added only once.
            additionalFields.Add(key, value);
        }

        public void AddTree(XElement tree)
        {
            if (additionalTrees == null)
            {
                additionalTrees = new List<XElement>();
            }
            additionalTrees.Add(tree);
        }

        public override string ToString()
        {
            XElement elt = new XElement("result");

            elt.Add(new XElement("query_name", queryName));
            elt.Add(new XElement("query_result", isOk ? "Ok" : "Error"));
            elt.Add(new XElement("query_msg", msg));
            elt.Add(new XElement("query_time", queryTime.ToString("dd.MM.yyyy HH:mm:ss")));
            elt.Add(new XElement("query_time_local", queryTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss")));

            if (additionalFields != null)
            {
                foreach (KeyValuePair<string, string> pair in additionalFields)
                {
                    // Each key becomes an element name, so it must be a valid XML name, and each
                    // value must be non-null because ToString is called on it.
                    elt.Add(new XElement(pair.Key.ToString(), pair.Value.ToString()));
                }
            }

            if (additionalTrees != null)
            {
                foreach (XElement tree in additionalTrees)
                {
                    // XContainer.Add copies an element that already has a parent, so a tree
                    // attached elsewhere is not moved out of its place.
                    elt.Add(tree);
                }
            }
            // The declaration is added by hand because XElement.ToString leaves it out.
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + elt.ToString();
        }

    }
}
