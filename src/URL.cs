/*
 * Holds a host, a port and an optional schema and server name, and turns them into an IPEndPoint
 * or a display string; equality compares those display strings.
 */
using System.Net;
using System.Net.Sockets;

namespace util
{
    class URL {
        public string schema { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string servername { get; set; }
        public URL(string host, int port)
        {
            this.schema = null;
            this.host = host;
            this.port = port;
            this.servername = null;
        }

        public URL(string schema, string host, int port, string servername)
        {
            this.schema = schema;
            this.host = host;
            this.port = port;
            this.servername = servername;
        }

        public URL(IPEndPoint ep)
        {
            this.schema = null;
            this.host = ep.Address.ToString();
            this.port = ep.Port;
            this.servername = null;
        }

        /// <summary>
        /// A base EndPoint that is not an IPEndPoint fails the cast.
        /// </summary>
        public URL(EndPoint ep) : this((IPEndPoint)ep)
        {
        }

        public IPEndPoint endpoint
        {
            get
            {
                // host must be a literal IP address for Parse; a host name throws FormatException.
                return new IPEndPoint(IPAddress.Parse(host), port);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is URL)) return false;
            // Uses ToString(false), so two URLs that differ only in servername are not equal.
            return this.ToString() == ((URL)obj).ToString();
        }

        public string ToString(bool url) {
            return (schema == null ? 
            $"{host}:{port}" : $"{schema}//{host}:{port}/") + 
            (!url && servername != null ? " (" + servername + ")" : "");
        }

        public override string ToString()
        {
            return ToString(false);
        }
    }
}
