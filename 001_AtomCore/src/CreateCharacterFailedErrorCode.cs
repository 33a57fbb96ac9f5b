/*
 * Character creation failure codes stored as ushort; NAME_IN_USE lies outside the 0x82 to 0x86
 * run.
 */
namespace Atom.Core
{
    public enum CreateCharacterFailedErrorCode : ushort
    {
        FAILED_CREATE = 0x82,
        WRONG_CLASS = 0x83,
        NAME_TAKEN = 0x84,
        ERROR_MAX_SLOT = 0x85,
        LV60REQ = 0x86,
        NAME_IN_USE = 0x181
    }
}
