/*
 * Item option kinds numbered in sequence from IOT_NUMBER at 0 to IOT_MR at 11.
 */
namespace Atom.Core.Game.GameObjects.Items
{
    public enum ItemOptionType
    {
        IOT_NUMBER = 0,
        IOT_STR,
        IOT_INT,
        IOT_DEX,
        IOT_MEN,
        IOT_CON,
        IOT_TH,
        IOT_TB,
        IOT_AC,
        IOT_WC,
        IOT_MA,
        IOT_MR
    }
}
