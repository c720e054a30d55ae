/// <summary>
/// What EnchantPopup picks an option for. Remelt is the default (0).
/// </summary>
public enum EnchantPurpose
{
    Remelt = 0,
    MythicCraft,
    MythicAddOpt,
}
