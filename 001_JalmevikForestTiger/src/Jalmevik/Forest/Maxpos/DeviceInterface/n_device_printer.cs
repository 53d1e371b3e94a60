// Base of the cloud receipt printers: printer serial, copies and service address; maxmis.ini [CloudPrinter] <class name> replaces the vendor address.
using System;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Maxpos.DeviceInterface
{
    public abstract class n_device_printer
    {
        private string is_url = string.Empty;
        public string DevicePort = string.Empty;
        public int copies = 1;

        public n_device_printer()
        {
        }

        public n_device_printer(string sDeviceid)
        {
            DevicePort = sDeviceid;
        }

        public string url
        {
            get { return is_url; }
            set { is_url = Jalmevik.Forest.Tiger.Program.Options == null ? value : Jalmevik.Forest.Tiger.Program.Options.GetString("CloudPrinter", GetType().Name, value); }
        }

        public abstract xdic AddPrinter(List<xdic> list);

        public abstract void uf_print_text(string PrinterType, string PrinterName, string PrinterPort, object obj1, bool CutPaper = true);

        public virtual void uf_print_label(xdic cfg, string PrinterName, object obj1)
        {
            throw new NotSupportedException("该打印机不支持标签打印！");
        }
    }
}
