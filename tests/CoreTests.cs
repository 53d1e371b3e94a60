/*
 * Unit tests of the core helpers, none of which needs a window. They cover case-blind xdic rows
 * and their typed getters, the JSON round trip, and OptionCarry ini files with enciphered values
 * and GBK text. They also cover SQL text built by base_function and ForestJson, and CNSpell's
 * money figures and spelling initials. Each ini test writes a file named by a new Guid and deletes
 * it as its last step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        [Fact]
        public void XdicKeysIgnoreCaseAndMissingValuesReadAsEmpty()
        {
            // The constructor takes keys and values in turn; the row holds text, a numeric string,
            // a date and a null, so each getter is tried on each kind.
            var row = new xdic("DBMS", "mariadb", "amount", "12.50", "busdate", new DateTime(2024, 3, 1), "none", null);
            Assert.Equal("mariadb", row.GetString("dbms"));
            Assert.Null(row["nothing"]);
            Assert.Equal(string.Empty, row.GetString("nothing"));
            Assert.Equal(12.5m, row.GetDecimal("Amount"));
            Assert.Equal(12, row.GetInt32("amount"));
            // A null reads as 0 for a decimal and as the asserted default for a date, and a date
            // read as text comes out as yyyy-MM-dd HH:mm:ss.
            Assert.Equal(0, row.GetDecimal("none"));
            Assert.Equal("2024-03-01 00:00:00", row.GetString("busdate"));
            Assert.Equal(new DateTime(1900, 1, 1), row.GetDateTime("none"));
        }

        [Fact]
        public void JsonRoundTripGivesRowsAndArrays()
        {
            // The quote in A'1 and the nested row test escaping and nesting in one pass.
            var row = new xdic("code", "A'1", "price", 3.25m, "list", new List<xdic> { new xdic("id", 1) });
            var back = xjson.to_object(xjson.to_string(row)) as xdic;
            Assert.Equal("A'1", back.GetString("CODE"));
            Assert.Equal(3.25m, back["price"]);
            var list = back["list"] as object[];
            Assert.Equal(1, ((xdic)list[0]).GetInt32("id"));
            // query follows the dotted path; the array holding one empty object gives Length 1,
            // where a miss would give 0.
            Assert.Equal(1, ((xdic)xjson.to_object("{\"data\":{\"list\":[{}]}}")).query("data.list") is object[] a ? a.Length : 0);
            Assert.Null(xjson.to_object("not json"));
        }

        [Fact]
        public void IniKeepsSecurityStringsEncipheredAndReadsThemBack()
        {
            string ls_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            var ini = new OptionCarry(ls_file);
            ini.SetString("Main", "Server", "127.0.0.1");
            // The saved file must not hold the plain text, yet GetSecurityString reads it back
            // with the key in another case.
            ini.SetSecurityString("0001", "Password", "门店密码");
            ini.SetString("Main", "Port", "7295");
            ini.Save();
            Assert.DoesNotContain("门店密码", File.ReadAllText(ls_file));
            var back = new OptionCarry(ls_file);
            Assert.Equal("门店密码", back.GetSecurityString("0001", "password"));
            Assert.Equal(7295, back.GetInt32("main", "Port", 0));
            // Sections keep the order they were first written in.
            Assert.Equal(new List<string> { "Main", "0001" }, back.Sections);
            back.SetString("0001", "Password", null);
            Assert.Equal("x", back.GetString("0001", "Password", "x"));
            File.Delete(ls_file);
        }

        [Fact]
        public void IniWrittenInGbkIsReadAndSavedInGbk()
        {
            string ls_file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            var gbk = System.Text.Encoding.GetEncoding(936);
            File.WriteAllText(ls_file, "[0001]\r\nName=中心店\r\n", gbk);
            var ini = new OptionCarry(ls_file);
            Assert.Equal("中心店", ini.GetString("0001", "Name"));
            ini.SetString("0001", "Server", "127.0.0.1");
            ini.Save();
            // The file stays GBK and keeps its CRLF line ends, and the new key goes after the old
            // one in its section.
            Assert.Equal("[0001]\r\nName=中心店\r\nServer=127.0.0.1\r\n", File.ReadAllText(ls_file, gbk));
            File.Delete(ls_file);
        }

        [Fact]
        public void AddWhereGoesIntoTheTopLevelWhereBeforeGroupBy()
        {
            Assert.Equal("select * from t where 1=1 and a=1 ",
                base_function.gf_add_where("select * from t", " and a=1"));
            // The where in the subquery and the quoted word are passed over; the condition joins
            // the top-level where ahead of group by.
            Assert.Equal("select code,(select max(x) from u where u.c=t.c) m from t where t.s='where' and a=1 group by code order by code",
                base_function.gf_add_where("select code,(select max(x) from u where u.c=t.c) m from t where t.s='where' group by code order by code", " and a=1"));
            // Each union branch gets the condition: the first, having no where, gets where 1=1,
            // the second gets it after c=1.
            Assert.Equal("select a from t where 1=1 and b=2 union all select a from v where c=1 and b=2 ",
                base_function.gf_add_where_union("select a from t union all select a from v where c=1", "and b=2", 0));
            Assert.Equal("t", base_function.gf_get_sqltable("select t.corpid from t left join u on u.id=t.id where 1=1"));
        }

        [Fact]
        public void ToSqlWritesOneStatementPerRowWithEscapedValues()
        {
            var rows = new List<xdic>
            {
                new xdic("corpid", "01", "name", "O'Neil\\x", "amount", 2.5m, "nd", 7, "recdate", new DateTime(2024, 1, 2, 3, 4, 5)),
                new xdic("corpid", "01", "name", null)
            };
            // Trace: O'Neil\x becomes 'O''Neil\\x', quote and backslash each doubled; the column
            // list drops nd and recdate, and null is written NULL.
            Assert.Equal("insert into t(corpid,name,amount) values('01','O''Neil\\\\x',2.5);insert into t(corpid,name) values('01',NULL);",
                ForestJson.to_sql(rows, "t", "", "corpid,name,amount", "", ";", 0));
            // insertfs=replace starts each statement with replace into; with no column list every
            // column but nd, the fifth argument, is written.
            Assert.Equal("replace into t(corpid,name,amount,recdate) values('01','O''Neil\\\\x',2.5,'2024-01-02 03:04:05');replace into t(corpid,name) values('01',NULL);",
                ForestJson.to_sql(rows, "t", "dbms=mariadb&insertfs=replace", "", "nd"));
            Assert.Equal("update t set amount=2.5 where corpid='01' and nd=7;", ForestJson.to_updatesql(rows[0], "t", "corpid,nd", "amount"));
        }

        [Fact]
        public void CapitalFiguresAndPinyinInitials()
        {
            // 10010.05: one 零 stands for the empty thousands and hundreds, another for the empty
            // 角, and a figure with 分 has no 整.
            Assert.Equal("壹万零壹拾元零伍分", CNSpell.CmycurD(10010.05m));
            Assert.Equal("壹仟贰佰叁拾肆元伍角整", CNSpell.CmycurD(1234.5m));
            Assert.Equal("零元整", CNSpell.CmycurD(0));
            // Spelling codes are lowercase initials, digits kept.
            Assert.Equal("xjzf1", CNSpell.GetSpellCode("现金支付1"));
        }
    }
}
