// The base of the branch ordering reports: a report sheet that shows the system message of the store it reads.
namespace Jalmevik.Forest.Tiger
{
	public class w_repo_fzdh : w_basic_zgreport
	{
		/// <summary>Shows the store being read in the sheet's caption.</summary>
		public virtual void SetSystemMessage()
		{
			Text = FormTitle + " " + SYS.organ;
		}
	}
}
