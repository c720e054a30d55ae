/*
 * Bottom navigation bar that forwards menu clicks to the scene's MenuDepthController and exposes
 * itself through a static accessor. The shop button is handled differently: it first collects
 * every row of the shop table and then opens ShopMenu with them.
 */
using UnityEngine;
using fmCommon;

public class StaticBottomMenu : MonoBehaviour
{
    MenuDepthController _menuCtrl = null;
    MenuDepthController MenuController
    {
        get
        {
            // Resolved by object name on first use and then cached, so the controller only needs
            // to exist when the first menu change happens.
            if(_menuCtrl == null)
                _menuCtrl = GameObject.Find("MenuDepthController").GetComponent<MenuDepthController>();

            return _menuCtrl;
        }
    }

    static StaticBottomMenu _instance = null;
    public static StaticBottomMenu instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // Each Awake overwrites the static reference, so the instance that woke most recently
        // wins.
        _instance = this;
    }

    public void onClickMenuButton(string changeTo)
    {
        // Every other button name is passed on as a menu name and clears the navigation history.
        if (changeTo.Equals("ShopMenu"))
        {
            GetShopList();
        }
        else
            MenuController.ChangeMenu(changeTo, null, true);
    }

    public void ChangeMenu(string menuName, object param = null, bool clearHistory = false)
    {
        MenuController.ChangeMenu(menuName, param, clearHistory);
    }

    public void ReturnHome()
    {
        MenuController.ReturnHome();
    }

    void GetShopList()
    {
        var shopDic = Singleton<DataTable>.instance.Table.Find<fmDataShop>(eFmDataType.shop);

        var list = new System.Collections.Generic.List<fmDataShop>();

        foreach (var item in shopDic)
        {
            list.Add(item.Value);
        }

        // Opens the shop at index 1 with all rows, in the table's enumeration order.
        ChangeMenu("ShopMenu", new ShopMenu.InitData { initShopIdx = 1, shop = list });
    }
}
