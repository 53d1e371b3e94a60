/*
 * Adds no members; all its behaviour is inherited from w_operator_fd.
 */
namespace Jalmevik.Forest.Tiger
{
    public class w_operator_fd_pur : w_operator_fd
    {
        public w_operator_fd_pur()
        {

        }
    }
}
