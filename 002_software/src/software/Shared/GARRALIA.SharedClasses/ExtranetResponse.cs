/*
 * Collects the outcome of one extranet call: a status that starts as OK, a message, lists of XML
 * documents, objects and action names, file contents keyed by name, and a new record id. All
 * collections start empty rather than null, but the setters accept any replacement, including
 * null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GARRALIA.SharedClasses
{
    public class ExtranetResponse
    {
        public enum Status
        {
            OK,
            NOK,
        };

        private Status m_status = Status.OK;

        private string m_message;

        private List<XmlDocument> m_xmlDocs = new List<XmlDocument>();

        private List<object> m_objects = new List<object>();

        private Dictionary<String, byte[]> m_files = new Dictionary<string, byte[]>();

        private List<String> m_actions = new List<string>();

        /// <summary>
        /// Stays -1 when no new record id was set.
        /// </summary>
        private Int32 m_newId = -1;

        public Status status { get { return m_status; } set { m_status = value; } }

        public string message { get { return m_message; } set { m_message = value; } }

        public List<XmlDocument> xmlDocs { get { return m_xmlDocs; } set { m_xmlDocs = value; } }

        public List<object> objects { get { return m_objects; } set { m_objects = value; } }

        public Dictionary<String, byte[]> files { get { return m_files; } set { m_files = value; } }

        public List<string> actions { get { return m_actions; } set { m_actions = value; } }

        public int newId { get { return m_newId; } set { m_newId = value; } }
    }
}
