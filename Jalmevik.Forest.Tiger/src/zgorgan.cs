/*
 * Groups nine public string fields, each starting empty, covering company, organ, name, server,
 * addresses and type, with no behaviour of its own.
 */
using System;
using Jalmevik;
using System.Web;

namespace Jalmevik.Forest.Tiger
{
    class zgorgan
    {
        public string Company = string.Empty;
        public string Organ = string.Empty;
        public string Name = string.Empty;
        public string Server = string.Empty;
        public string ServerIP = string.Empty;
        public string Host = string.Empty;
        public string RemoteIP = string.Empty;
        public string DynamicIP = string.Empty;
        public string Type = string.Empty;
        public zgorgan()
        {
        }
    }
}
