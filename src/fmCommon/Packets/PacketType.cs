namespace fmCommon
{
    /// <summary>
    /// Packet types on the wire. A response is awaited under its request's type + 1, so every
    /// _RQ is directly followed by its _RS. The member is the class name in upper case.
    /// </summary>
    public enum PacketType
    {
        // auth server
        PT_CA_BROADCAST_GETNOTICE_RQ = 1,
        PT_CA_BROADCAST_GETNOTICE_RS,
        PT_CA_AUTH_LOGIN_RQ,
        PT_CA_AUTH_LOGIN_RS,

        // game server: login and lord
        PT_CG_LORD_ENTERWORLD_RQ,
        PT_CG_LORD_ENTERWORLD_RS,
        PT_GC_REQUEST_AUTOCONNECT_LOGIN_RQ,
        PT_CG_LORD_CREATELORD_RQ,
        PT_CG_LORD_CREATELORD_RS,
        PT_CG_AUTH_GETCONSTANT_RQ,
        PT_CG_AUTH_GETCONSTANT_RS,
        PT_CG_LORD_SETSTAT_RQ,
        PT_CG_LORD_SETSTAT_RS,
        PT_CG_LORD_GETLORD_RQ,
        PT_CG_LORD_GETLORD_RS,

        // items
        PT_CG_ITEM_GETLIST_RQ,
        PT_CG_ITEM_GETLIST_RS,
        PT_CG_ITEM_EQUIP_RQ,
        PT_CG_ITEM_EQUIP_RS,
        PT_CG_ITEM_SELL_RQ,
        PT_CG_ITEM_SELL_RS,
        PT_CG_ITEM_USECOMBINECUBE_RQ,
        PT_CG_ITEM_USECOMBINECUBE_RS,
        PT_CG_ITEM_REMELT_RQ,
        PT_CG_ITEM_REMELT_RS,
        PT_CG_ITEM_REMOVEREMELT_RQ,
        PT_CG_ITEM_REMOVEREMELT_RS,
        PT_CG_ITEM_UPTOANCIENT_RQ,
        PT_CG_ITEM_UPTOANCIENT_RS,
        PT_CG_ITEM_CREATEMYTHIC_RQ,
        PT_CG_ITEM_CREATEMYTHIC_RS,

        // battles
        PT_CG_EXPLORE_SEARCH_RQ,
        PT_CG_EXPLORE_SEARCH_RS,
        PT_CG_EXPLORE_CLEAR_RQ,
        PT_CG_EXPLORE_CLEAR_RS,
        PT_CG_MAZE_SEARCH_RQ,
        PT_CG_MAZE_SEARCH_RS,
        PT_CG_MAZE_CLEAR_RQ,
        PT_CG_MAZE_CLEAR_RS,
        PT_CG_MAZE_PVP_RQ,
        PT_CG_MAZE_PVP_RS,
        PT_CG_INDUN_SEARCH_RQ,
        PT_CG_INDUN_SEARCH_RS,
        PT_CG_INDUN_CLEAR_RQ,
        PT_CG_INDUN_CLEAR_RS,
        PT_CG_INDUN_REFRESH_RQ,
        PT_CG_INDUN_REFRESH_RS,
        PT_CG_INDUN_OPENSHORTCUT_RQ,
        PT_CG_INDUN_OPENSHORTCUT_RS,
        PT_CG_DRAGONTOMB_SEARCH_RQ,
        PT_CG_DRAGONTOMB_SEARCH_RS,
        PT_CG_DRAGONTOMB_CLEAR_RQ,
        PT_CG_DRAGONTOMB_CLEAR_RS,
        PT_CG_DRAGONTOMB_REFRESH_RQ,
        PT_CG_DRAGONTOMB_REFRESH_RS,
        PT_CG_DHEART_CLEAR_RQ,
        PT_CG_DHEART_CLEAR_RS,

        // lists and missions
        PT_CG_ARCHIVE_GETMAILLIST_RQ,
        PT_CG_ARCHIVE_GETMAILLIST_RS,
        PT_CG_RANK_GETLIST_RQ,
        PT_CG_RANK_GETLIST_RS,
        PT_CG_MISSION_GETDAILYLIST_RQ,
        PT_CG_MISSION_GETDAILYLIST_RS,
        PT_CG_MISSION_DAILYCOMPLETE_RQ,
        PT_CG_MISSION_DAILYCOMPLETE_RS,
        PT_CG_MISSION_REFRESH_RQ,
        PT_CG_MISSION_REFRESH_RS,
        PT_CG_MISSION_DAILYCOUNTING_RQ, // sent without a response

        // shop and store
        PT_CG_SHOP_BUYGOOD_RQ,
        PT_CG_SHOP_BUYGOOD_RS,
        PT_CG_IAB_PREPARE_RQ,
        PT_CG_IAB_PREPARE_RS,
        PT_CG_IAB_PURCHASE_RQ,
        PT_CG_IAB_PURCHASE_RS,
        PT_CG_IAB_CANCEL_RQ,
        PT_CG_IAB_CANCEL_RS,

        // notices pushed by the servers
        PT_CG_BROADCAST_PUBLIC_NT,
        PT_CG_EXPLORE_NEXTLEVEL_NT,
        PT_CG_MAZE_PVP_NT,
        PT_OC_BROADCAST_PUBLIC_NT,
        PT_OC_BROADCAST_PRIVATE_NT,

        // cheat tool
        PT_CG_CHEAT_FREESET_PC_RQ,
        PT_CG_CHEAT_FREESET_PC_RS,
        PT_CG_CHEAT_FREESET_PC_HEARTBEAT_NT,
        PT_CG_CHEAT_FREESET_PH_HEARTBEAT_NT,
    }
}
