/*
 * Adds identity and appearance fields to GameObject. BaseClass is worked out from Class by an
 * extension method on every read, so it always follows the current Class. A new character starts
 * with Class None and Male gender.
 */
using Atom.Core.Extensions;
using Atom.Core.Mathematics;

namespace Atom.Core.Game.GameObjects.Characters
{
    public class Character : GameObject
    {
        public int CharNo { get; set; }

        public string Name { get; set; }

        public byte Slot { get; set; }

        public byte Hair { get; set; }

        public byte HairColor { get; set; }

        public byte Face { get; set; }

        public CharacterClass Class { get; set; }

        public CharacterClass BaseClass { get => this.Class.GetBaseClass(); }

        public Gender Gender { get; set; }

        public Character()
        {
            this.Class = CharacterClass.None;
            Gender = Gender.Male;
        }
    }
}
