/*
 * Declares an empty window whose constructor adds no controls or settings.
 */
using System.Windows.Forms;
using Jalmevik.Forest.Maxpos;

namespace Jalmevik.Forest.Tiger.app_datum
{
    class w_frame_set : Form
    {
        public w_frame_set()
        {
        }
    }
}
