/// <summary>
/// What an item is used for.
/// </summary>
public enum ITEM_USAGE_TYPE
{
    ITEM_NONE,
    ITEM_ACTIVE,
    ITEM_PASSIVE,
    ITEM_MONEY,
    ITEM_CHARACTER,
    ITEM_WEAPON,
    ITEM_SOULSTONE,
    ITEM_LIFETIME,
    ITEM_TICKET,
    ITEM_EMPTY,
}
