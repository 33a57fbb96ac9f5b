/*
 * Character classes as byte values from 1, in five-class runs per group followed by Crusader and
 * Templar. GetBaseClass depends on this grouping. None sits apart at 255.
 */
namespace Atom.Core.Game.GameObjects.Characters
{
    public enum CharacterClass : byte
    {
        Fighter = 1,
        CleverFighter,
        Warrior,
        Gladiator,
        Knight,
        Cleric,
        HighCleric,
        Paladin,
        HolyKnight,
        Guardian,
        Archer,
        HawkArcher,
        Scout,
        SharpShooter,
        Ranger,
        Mage,
        WizMage,
        Enchanter,
        Warlock,
        Wizard,
        Trickster,
        Gambit,
        Renegade,
        Spectre,
        Reaper,
        Crusader,
        Templar,

        None = 255
    }
}
