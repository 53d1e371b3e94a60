/*
 * Tests of n_dwobject, a DataWindow built from the dw_sys_sort_set definition in app_keeper.dll.
 * They cover reading the definition, tab-text and JSON import and export, and filter, sort and
 * find. They also cover commit SQL from changed rows, a rejected item change, Enter-key navigation
 * and a drop-down child. SortSet builds the three-row fixture most tests share and clears its
 * update status, so later edits are the only changes counted. The navigation test hosts the
 * control in a shown Form.
 */
using System.Collections.Generic;
using g;
using Jalmevik.Forest.Tiger;
using Sybase.DataWindow;
using Xunit;

namespace Tests
{
    public class DataWindowTests
    {
        /// <summary>
        /// Columns run code, name, parent, grade, state: 01 and 02 are top level, 0101 sits under
        /// 01, and 02 is 停用; ResetUpdateStatus keeps these imported rows out of the commit SQL.
        /// </summary>
        static n_dwobject SortSet()
        {
            var dw = new n_dwobject { LibraryList = "app_keeper.dll", DataWindowObject = "dw_sys_sort_set" };
            dw.ImportString("01\t食品\t\t1\t正常\r\n0101\t饮料\t01\t2\t正常\r\n02\t日用\t\t1\t停用\r\n");
            dw.ResetUpdateStatus();
            return dw;
        }

        [Fact]
        public void DefinitionGivesSelectAndHeaders()
        {
            var dw = SortSet();
            // Describe reads definition properties by path; is_UpdateTable is the table the commit
            // SQL below writes to.
            Assert.Equal("select code,name,parent,grade,state from comm_sort order by code", dw.Describe("DataWindow.Table.Select"));
            Assert.Equal("类别名称", dw.Describe("name_t.text"));
            Assert.Equal("comm_sort", dw.is_UpdateTable);
        }

        [Fact]
        public void JsonRoundTripKeepsTypesAndLeavesOutUnknownKeys()
        {
            var dw = new n_dwobject { LibraryList = "app_keeper.dll", DataWindowObject = "dw_sys_sort_set" };
            // grade is given as the string "1", and nocolumn is no column of the object.
            dw.ImportJson(new List<xdic> { new xdic("code", "03", "name", "文具", "grade", "1", "nocolumn", "x") });
            List<xdic> rows = dw.ExportJson(1, dw.RowCount);
            Assert.Equal("文具", rows[0].GetString("name"));
            // The numeric grade comes back as decimal 1, and the never-set parent is left out
            // unless exportnull=yes is passed.
            Assert.Equal(1m, rows[0]["grade"]);
            Assert.False(rows[0].ContainsKey("nocolumn"));
            Assert.False(rows[0].ContainsKey("parent"));
            Assert.True(dw.ExportJson(1, 1, "exportnull=yes")[0].ContainsKey("parent"));
        }

        [Fact]
        public void FilterMovesRowsOutAndSortOrdersWhatIsLeft()
        {
            var dw = SortSet();
            // and binds tighter than or: 01 passes the first half, 0101 passes like '01%', and 02
            // fails both, so one row moves to the filter buffer.
            dw.SetFilter("len(code)=2 and state<>'停用' or code like '01%'");
            dw.Filter();
            Assert.Equal(2, dw.RowCount);
            Assert.Equal(1, dw.FilteredCount);
            // Descending code puts 0101 first; row 2 is then 01, whose parent was imported empty,
            // so the find needs its isnull-or-empty test.
            dw.SetSort("code D");
            dw.Sort();
            Assert.Equal("0101", dw.GetItemString(1, "code"));
            Assert.Equal(2, dw.FindRow("isnull(parent) or parent=''", 1, dw.RowCount));
            dw.SetFilter(string.Empty);
            dw.Filter();
            // An empty filter brings the filtered row back.
            Assert.Equal(3, dw.RowCount);
        }

        [Fact]
        public void ChangedRowsGiveCommitSqlByOriginalKey()
        {
            var dw = SortSet();
            dw.SetItemString(1, "name", "食品'类");
            dw.SetItemString(1, "code", "09");
            dw.DeleteRow(3);
            int row = dw.InsertRow(0);
            dw.SetItemString(row, "code", "04");
            dw.SetItemDouble(row, "grade", 1);
            Assert.Equal(RowStatus.DataModified, dw.GetRowStatus(1, DataBuffer.Primary));
            // The last argument asks for the original value, 01, which the update's where uses
            // after the key itself changed.
            Assert.Equal("01", dw.GetItemString(1, "code", DataBuffer.Primary, true));
            Assert.Equal(1, dw.DeletedCount);
            // Deletes come first, then updates, then inserts; the update sets only changed columns
            // and finds the row by its original key, and the insert names only the columns given
            // values.
            Assert.Equal(
                "delete from comm_sort where code='02';\r\n" +
                "update comm_sort set code='09',name='食品''类' where code='01';\r\n" +
                "insert into comm_sort (code,grade) values ('04',1);\r\n",
                dw.DataWindowGenerateCommitSQL("MariaDB"));
            dw.ResetUpdateStatus();
            Assert.Equal(string.Empty, dw.DataWindowGenerateCommitSQL("MariaDB"));
        }

        [Fact]
        public void UpdateFromJsonLeavesUnchangedRowsUnchanged()
        {
            var dw = SortSet();
            // Row 3 is matched by code 02 and only state, the listed column, is taken, so name
            // keeps 日用; the test expects ModifiedCount still 0 afterwards.
            dw.UpdateFromJson(new List<xdic> { new xdic("code", "02", "state", "正常", "name", "不写") }, "code", "state");
            Assert.Equal("正常", dw.GetItemString(3, "state"));
            Assert.Equal("日用", dw.GetItemString(3, "name"));
            Assert.Equal(0, dw.ModifiedCount);
        }

        [Fact]
        public void RejectedItemChangeKeepsTheOldValue()
        {
            var dw = SortSet();
            // The handler rejects empty text, so the first SetText leaves 饮料 and the second is
            // kept.
            dw.ItemChanged += (s, e) => { if (e.Data == string.Empty) e.Action = ItemChangedAction.Reject; };
            dw.ScrollToRow(2);
            dw.SetColumn("name");
            dw.SetText(string.Empty);
            Assert.Equal("饮料", dw.GetItemString(2, "name"));
            dw.SetText("酒水");
            Assert.Equal("酒水", dw.GetItemString(2, "name"));
        }

        [Fact]
        public void EnterOnTheLastColumnAddsNoSecondEmptyLineButGoesToTheEmptyOne()
        {
            var dw = SortSet(); // no is_LastColumn: the DataWindow's own, its last column in the tab order (state)
            dw.is_FirstColumn = "code";
            // An empty line is a row whose name is null or empty.
            dw.is_FindStr = "isnull(name) or name=''";
            using (var f = new System.Windows.Forms.Form())
            {
                dw.Dock = System.Windows.Forms.DockStyle.Fill;
                f.Controls.Add(dw);
                f.Show();
                dw.ScrollToRow(2);
                dw.SetColumn("name");
                dw.SetText(string.Empty);
                dw.ScrollToRow(3);
                dw.SetColumn("state");
                // Row 2 was blanked, so Enter on row 3's last column adds no row and goes to row 2
                // at is_FirstColumn: "3 2:code".
                ProgramSetup.PressEnter(dw);
                Assert.Equal("3 2:code", dw.RowCount + " " + dw.il_CurrentRow + ":" + dw.is_CurrentColumn);
                dw.SetColumn("name");
                dw.SetText("饮料");
                dw.ScrollToRow(3);
                dw.SetColumn("state");
                // With row 2 filled no row is empty, so Enter appends row 4 and moves to its code.
                ProgramSetup.PressEnter(dw);
                Assert.Equal("4 4:code", dw.RowCount + " " + dw.il_CurrentRow + ":" + dw.is_CurrentColumn);
                dw.SetColumn("name");
                dw.SetText("文具");
                dw.ReadOnly = "yes"; // a read-only grid takes no new line
                dw.SetColumn("state");
                ProgramSetup.PressEnter(dw);
                Assert.Equal(4, dw.RowCount);
            }
        }

        [Fact]
        public void DropDownChildLoadsItsObjectAndGivesDisplayText()
        {
            var dw = new n_dwobject { LibraryList = "app_keeper.dll" };
            // A single char(20) column named sort, whose drop-down takes dw_sys_sort_set, stores
            // code and shows name.
            dw.Create("release 12.5; table(column=(type=char(20) name=sort dbname=\"commodity.sort\") retrieve=\"select sort from commodity\")"
                + " column(band=detail id=1 name=sort dddw.name=dw_sys_sort_set dddw.datacolumn=code dddw.displaycolumn=name)");
            DataWindowChild child = dw.GetChild("sort");
            child.ImportString("01\t食品\t\t1\t正常\r\n02\t日用\t\t1\t正常");
            dw.ImportString("02");
            Assert.Equal(2, child.FindRow("code='02'", 1, child.RowCount));
            // LookupDisplay maps the stored 02 through the child's code column to its name.
            Assert.Equal("日用", dw.Describe("Evaluate('LookupDisplay(sort)', 1)"));
            Assert.Equal("dw_sys_sort_set", dw.Describe("sort.dddw.name"));
        }
    }
}
