// The query scope the stocktake screen reloads with after a refresh: the whole scope, no condition of its own.
namespace Jalmevik.Forest.Tiger
{
	internal static class sr_scope
	{
		public static readonly string Text = string.Empty;
	}
}
