/*
 * Inventory kind codes: 0 to 15 run in sequence, 20 to 22 form a separate block, and ALL is 50, so
 * the range has gaps.
 */
namespace Atom.Core.Game.GameObjects.Items
{
    public enum InventoryType
    {
        SEA_WAR = 0,
        EMBLEM = 1,
        REWARD_STORAGE = 2,
        MH_FURNITURE = 3,
        GUILD = 4,
        PAY_STORAGE = 5,
        STORAGE = 6,
        QUEST_INVENTORY = 7,
        EQUIPPED = 8,
        CHAR_INVENTORY = 9,
        ITEM_CHEST = 10,
        DB_EXCHANGE = 11,
        MINIHOUSE_SKIN = 12,
        MH_ACCESSORY = 13,
        MH_TILEALL = 14,
        UNKNOWN = 15,

        EMOTION = 20,
        VENDOR = 21,
        TRADE = 22,

        ALL = 50
    }
}
