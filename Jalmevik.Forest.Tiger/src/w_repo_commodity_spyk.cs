/*
 * Report window that takes all its behavior from w_repo_spyk unchanged.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_repo_commodity_spyk: w_repo_spyk
    {
        public w_repo_commodity_spyk()
        {
        }
    }
}
