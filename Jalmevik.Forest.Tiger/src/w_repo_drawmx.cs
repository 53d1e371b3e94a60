/*
 * Reuses w_repo_billdraw unchanged; its initialization only calls the base version.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_repo_drawmx : w_repo_billdraw
    {
        public w_repo_drawmx()
        {
            
        }


        public override void ue_initializtion()
        {
            base.ue_initializtion();
        }
    }
}
