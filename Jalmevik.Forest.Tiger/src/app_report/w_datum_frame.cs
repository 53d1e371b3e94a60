/*
 * Declares an empty window whose constructor adds no controls or settings.
 */
using System.Windows.Forms;
using Jalmevik.Forest.Maxpos;

namespace Jalmevik.Forest.Tiger.app_report
{
    class w_datum_frame : Form
    {
        public w_datum_frame()
        {
        }
    }
}
