/*
 * Maps a character class to the first class of its group, which is returned as its base class.
 * Fighter, Cleric, Archer, Mage and Trickster each head a run of five consecutive enum values.
 * Crusader heads a pair with Templar.
 */
using Atom.Core.Game.GameObjects.Characters;

namespace Atom.Core.Extensions
{
    public static class CharacterClassExtensions
    {
        /// <summary>
        /// A class added to the enum needs a case here, or it falls to None. For example, Warrior
        /// (3) returns Fighter (1), Scout (13) returns Archer (11) and Templar (27) returns
        /// Crusader (26).
        /// </summary>
        public static CharacterClass GetBaseClass(this CharacterClass characterClass)
        {
            switch (characterClass)
            {
                case CharacterClass.Archer:
                case CharacterClass.HawkArcher:
                case CharacterClass.Scout:
                case CharacterClass.SharpShooter:
                case CharacterClass.Ranger:
                    return CharacterClass.Archer;

                case CharacterClass.Cleric:
                case CharacterClass.HighCleric:
                case CharacterClass.Paladin:
                case CharacterClass.HolyKnight:
                case CharacterClass.Guardian:
                    return CharacterClass.Cleric;

                case CharacterClass.Fighter:
                case CharacterClass.CleverFighter:
                case CharacterClass.Warrior:
                case CharacterClass.Gladiator:
                case CharacterClass.Knight:
                    return CharacterClass.Fighter;

                case CharacterClass.Mage:
                case CharacterClass.WizMage:
                case CharacterClass.Enchanter:
                case CharacterClass.Warlock:
                case CharacterClass.Wizard:
                    return CharacterClass.Mage;

                case CharacterClass.Trickster:
                case CharacterClass.Gambit:
                case CharacterClass.Renegade:
                case CharacterClass.Spectre:
                case CharacterClass.Reaper:
                    return CharacterClass.Trickster;

                // This group has two members, unlike the five-member groups above.
                case CharacterClass.Crusader:
                case CharacterClass.Templar:
                    return CharacterClass.Crusader;

                // Covers None (255) and any undefined byte cast to the enum, so the result is
                // never an exception.
                default:
                    return CharacterClass.None;
            }
        }
    }
}
