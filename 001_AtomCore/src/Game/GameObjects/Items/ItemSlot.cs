/*
 * Equipment slot codes. They skip 2 to 5 after HEAD and then run 6 to 29, so they are not dense
 * array indexes. SimpleCharacter keys its equipped items by these values.
 */
namespace Atom.Core.Game.GameObjects.Items
{
    public enum ItemSlot
    {
        NORMAL = 0,
        HEAD = 1,
        NECK = 6,
        BODY = 7,
        ACCBODY = 8,
        ACCBACK = 9,
        LEFTHAND = 10,
        ACCLEFTHAND = 11,
        RIGHTHAND = 12,
        ACCRIGHTHAND = 13,
        BRACELET = 14,
        RING = 15,
        RING_L = 16,
        COSEFF = 17,
        ACCHIP = 18,
        PANT = 19,
        ACCPANT = 20,
        BOOT = 21,
        ACCBOOT = 22,
        EAR = 23,
        MOUTH = 24,
        MINIMON = 25,
        EYE = 26,
        ACCHEAD = 27,
        MINIMON_R = 28,
        ACCSHIELD = 29
    }
}
