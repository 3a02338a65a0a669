// Stand-in for the SQLXML managed classes (Microsoft.Data.SqlXml), which no registry serves here.
// Only the members the project calls: the command runs through SqlClient against SQL Server,
// so it needs SQL Server and is not run on this machine.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;

namespace Microsoft.Data.SqlXml
{
    public enum SqlXmlCommandType { Sql, Text }

    public class SqlXmlParameter
    {
        public string Name;
        public object Value;
    }

    public class SqlXmlException : Exception
    {
        public SqlXmlException(string message, Exception inner) : base(message, inner) { }
    }

    public class SqlXmlCommand
    {
        private readonly string connectionString;
        private readonly List<SqlXmlParameter> parameters = new List<SqlXmlParameter>();

        /// <summary>
        /// CommandType is stored but never read, so the text always runs as SQL; the SQLXML class
        /// instead interprets it by type, for example as an XPath query or a template.
        /// </summary>
        public SqlXmlCommandType CommandType { get; set; }
        public string CommandText { get; set; }

        public SqlXmlCommand(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public SqlXmlParameter CreateParameter()
        {
            SqlXmlParameter parameter = new SqlXmlParameter();
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Turns the OLE DB style string (Provider=SQLOLEDB;...) into a SqlClient one.</summary>
        private string SqlClientConnectionString()
        {
            DbConnectionStringBuilder ole = new DbConnectionStringBuilder { ConnectionString = connectionString };
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder();
            foreach (string key in ole.Keys)
            {
                if (key == "provider") continue;
                string name = key == "uid" ? "User ID" : key == "pwd" ? "Password" : key;
                string value = ole[key].ToString();
                if (name == "integrated security" && value.Equals("SSPI", StringComparison.OrdinalIgnoreCase)) value = "True";
                try { sql[name] = value; } catch (ArgumentException) { }
            }
            return sql.ConnectionString;
        }

        /// <summary>Replaces the positional '?' markers outside quotes with @p0, @p1, ... in creation order.</summary>
        private SqlCommand BuildCommand(SqlConnection connection)
        {
            StringBuilder text = new StringBuilder();
            bool quoted = false;
            int index = 0;
            foreach (char c in CommandText)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '?' && !quoted) text.Append("@p").Append(index++);
                else text.Append(c);
            }
            SqlCommand cmd = new SqlCommand(text.ToString(), connection);
            for (int i = 0; i < parameters.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, parameters[i].Value ?? DBNull.Value);
            return cmd;
        }

        public void ExecuteToStream(Stream stream)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(SqlClientConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = BuildCommand(connection))
                    using (XmlReader reader = cmd.ExecuteXmlReader())
                    using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, CloseOutput = false, Encoding = new UTF8Encoding(false) }))
                    {
                        reader.MoveToContent();
                        while (!reader.EOF)
                        {
                            if (reader.NodeType == XmlNodeType.Element) writer.WriteNode(reader, true);
                            else reader.Read();
                        }
                    }
                }
            }
            // Every failure of the provider, not only a SqlException, reaches the caller as SqlXmlException.
            catch (Exception ex)
            {
                throw new SqlXmlException(ex.Message, ex);
            }
        }

        public Stream ExecuteStream()
        {
            MemoryStream stream = new MemoryStream();
            ExecuteToStream(stream);
            stream.Position = 0;
            return stream;
        }

        public XmlReader ExecuteXmlReader()
        {
            return XmlReader.Create(ExecuteStream(), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
        }
    }
}
