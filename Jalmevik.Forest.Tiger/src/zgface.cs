/*
 * Defines a contract of forty parameterless methods, each returning bool, grouped under one region
 * labelled as menu-button methods. The interface holds no state and sets no call order, so what
 * each returned bool means is left to the implementing class.
 */
namespace Jalmevik.Forest.Tiger
{
    public interface zgface
    {
        #region 菜单按钮方法
        bool ue_query();
        bool ue_addtive();
        bool ue_delete();
        bool ue_save();
        bool ue_saveas();
        bool ue_sort();
        bool ue_costom();
        bool ue_print();
        bool ue_printview();
        bool ue_first();
        bool ue_prov();
        bool ue_next();
        bool ue_end();
        bool ue_close();
        bool ue_showMenu();
        bool ue_refresh();
        bool ue_openfile();
        bool ue_verify();
        bool ue_cancel();
        bool ue_stop();
        bool ue_postpone();
        bool ue_filter();
        bool ue_import();
        bool ue_preview();
        bool ue_prnsetup();
        bool ue_savexls();
        bool ue_help();
        bool TreeAdd();
        bool TreeAddAll();
        bool TreeRemove();
        bool TreeRemoveAll();
        bool ue_key_F7();
        bool ue_key_F8();
        bool ue_key_F9();
        /// <summary>
        /// Distinct from ue_refresh, so a class implementing this interface must supply both.
        /// </summary>
        bool uf_refresh();
        bool ue_today();
        bool ue_noprint();
        bool ue_showtree();
        bool ue_advance_query();
        bool ue_set_printstyle();
        #endregion
    }
}
