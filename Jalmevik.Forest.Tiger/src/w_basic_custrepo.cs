/*
 * Derives from w_basic_crepo and adds only an empty constructor.
 */
using System.Data.OleDb;
using System.Windows.Forms;

//用于不需要复杂列输入的报表
namespace Jalmevik.Forest.Tiger
{
    public class w_basic_custrepo : w_basic_crepo
    {
        public w_basic_custrepo()
        {
        }
    }
    
}
