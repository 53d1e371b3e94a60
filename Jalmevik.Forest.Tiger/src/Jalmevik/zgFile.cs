// What base_function.GetFileInfo tells of a file: its folder.
namespace Jalmevik
{
    public class zgFile
    {
        public string path;
    }
}
