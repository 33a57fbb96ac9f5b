/*
 * Tests character class and equipment lookups, packing a date into a single int, and MD5 hex
 * hashing of strings.
 */
using System;
using Atom.Core.Extensions;
using Atom.Core.Game.GameObjects.Characters;
using Atom.Core.Game.GameObjects.Items;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class GameRecordTests
    {
        [Fact]
        public void Character_records_pack_and_map_their_fields()
        {
            var character = new SimpleCharacter { Class = CharacterClass.Templar };
            character.EquippedItems.Add(ItemSlot.HEAD, 1200);

            Assert.Equal(CharacterClass.Crusader, character.BaseClass);
            Assert.Equal(CharacterClass.Mage, CharacterClass.Warlock.GetBaseClass());
            Assert.Equal(CharacterClass.None, CharacterClass.None.GetBaseClass());
            Assert.Equal(1200, character.GetEquippedItem(ItemSlot.HEAD));
            // A slot with no equipped item returns 65535.
            Assert.Equal(65535, character.GetEquippedItem(ItemSlot.BOOT));

            // Fields are packed from the top: minute from bit 25, hour from 19, day from 13, month
            // from 8, and 17 for 2017 in the low bits.
            Assert.Equal((30 << 25) | (13 << 19) | (24 << 13) | (12 << 8) | 17, new DateTime(2017, 12, 24, 13, 30, 0).Shift());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".ToMD5());
            // Two different accented letters must hash differently, which a text encoding that
            // mapped both to the same byte would not do.
            Assert.NotEqual("café".ToMD5(), "cafè".ToMD5());
        }
    }
}
