namespace Jalmevik
{
    /// <summary>What base_function.GetFileInfo tells of a file: its folder.</summary>
    public class zgFile
    {
        public string path;
    }
}
