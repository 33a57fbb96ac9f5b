/*
 * Plain data holder for one character: identity, looks, class, equipment, position, stats,
 * progress, skills, quests, shortcuts and raw settings byte blobs. The constructor creates the
 * five collections so they start empty rather than null; strings and byte arrays start null.
 * BaseClass is worked out from Class on each read, and GetEquippedItem reads the equipment map
 * with a sentinel for empty slots.
 */
using System;
using Atom.Core.Collections;
using Atom.Core.Extensions;
using Atom.Core.Game.GameObjects.Items;
using Atom.Core.Game.Quests;
using Atom.Core.Game.Tutorial;
using Atom.Core.Mathematics;

namespace Atom.Core.Game.GameObjects.Characters
{
    public class SimpleCharacter
    {
        public int CharNo { get; set; }
        public string Name { get; set; }
        public byte Slot { get; set; }
        public byte Level { get; set; }

        public byte Hair { get; set; }
        public byte HairColor { get; set; }
        public byte Face { get; set; }

        public CharacterClass Class { get; set; }
        /// <summary>
        /// Computed on every read, e.g. Paladin gives Cleric; a class outside the mapped groups
        /// gives None.
        /// </summary>
        public CharacterClass BaseClass => Class.GetBaseClass();
        public Gender Gender { get; set; }
        /// <summary>
        /// Uses the project's Dictionary, whose indexer returns 0 for a missing slot instead of
        /// throwing.
        /// </summary>
        public Dictionary<ItemSlot, ushort> EquippedItems { get; set; }

        public string MapIndx { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public int KQHandle { get; set; }
        public string KQMapIndx { get; set; }
        public Vector2 KQPosition { get; set; }

        public DateTime KQDate { get; set; }

        public int HP { get; set; }
        public int SP { get; set; }

        public int HPStone { get; set; }
        public int SPStone { get; set; }

        public long Money { get; set; }

        public long EXP { get; set; }

        public Dictionary<ushort, int> ItemLots { get; set; }

        public TutorialState TutorialState { get; set; }
        public byte TutorialStep { get; set; }

        public bool IsDeleted { get; set; }
        public DateTime DeletedDate { get; set; }

        public ushort FriendPoints { get; set; }
        /// <summary>
        /// Project List: its Count follows only that class's own Add, Remove, AddRange and Clear.
        /// </summary>
        public List<ushort> Skills { get; set; }

        public List<int> Quests { get; set; }
        public Dictionary<byte, Shortcut> Shortcuts { get; set; }

        public byte[] ShortcutData { get; set; }
        public byte[] KeyMappingData { get; set; }
        public byte[] GameSettingsData { get; set; }
        public byte[] ShortcutSizeData { get; set; }
        public byte[] WindowPosData { get; set; }

        public SimpleCharacter()
        {
            EquippedItems = new Dictionary<ItemSlot, ushort>();
            ItemLots = new Dictionary<ushort, int>();
            Skills = new List<ushort>();
            Quests = new List<int>();
            Shortcuts = new Dictionary<byte, Shortcut>();
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool ShouldChangeName()
        {
            return false;
        }

        public ushort GetEquippedItem(ItemSlot itemSlot)
        {
            // The key check is needed because the custom indexer would return 0 for an absent
            // slot. ushort.MaxValue lets callers tell an empty slot from item 0.
            if (EquippedItems.ContainsKey(itemSlot))
                return EquippedItems[itemSlot];

            return ushort.MaxValue;
        }
    }
}
