/*
 * Presets the inherited is_sql_where with a one-entry JSON list for the DataSplit code.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_maxmis_config:w_system_config
    {
        public w_maxmis_config()
        {
            //2016-12-09
            this.is_sql_where = @"[{'code':'DataSplit','title':'数据参数'}]";
        }
    }
}
