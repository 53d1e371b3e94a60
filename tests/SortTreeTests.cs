/*
 * Checks that the tree control nests an item under its parent key, and that SetText finds the
 * nested node by key and renames it.
 */
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    public class SortTreeTests
    {
        [Fact]
        public void AddItemHangsChildUnderParentAndSetTextFindsIt()
        {
            var tree = new n_treeview();
            tree.AddItem("食品", string.Empty, "01", "sort");
            tree.AddItem("饮料", "01", "0101", "sort");
            tree.SetText("0101", "酒水饮料");
            Assert.Single(tree.Nodes);
            Assert.Equal("酒水饮料", tree.Nodes[0].Nodes["0101"].Text);
        }
    }
}
