/*
 * Quest status codes 0 to 9 and 20. QS_MAX_PLAYER_QUEST_STATUS at 21 sits just past the highest
 * status.
 */
namespace Atom.Core.Game.Quests
{
    public enum QuestStatus
    {
        QS_NONE 				= 0,
        QS_ABORT 				= 1,
        QS_DONE 				= 2,
        QS_SOON 				= 3,
        QS_REPEAT 				= 4,
        QS_ABLE 				= 5,
        QS_ING 					= 6,
        QS_FAILED 				= 7,
        QS_REWARD 				= 8,
        QS_LOWABLE 				= 9,
        QS_READ_ABLE			= 20,
        QS_MAX_PLAYER_QUEST_STATUS = 21
    }
}
