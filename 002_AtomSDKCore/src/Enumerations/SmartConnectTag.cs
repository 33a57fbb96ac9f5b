/*
 * Lists ten smart-connect tags as plain enum members, numbered 0 to 9 in declaration order.
 */
namespace Atom.SDK.Core.Enumerations
{
    public enum SmartConnectTag
    {
        ATOM_AUTOMATIC,
        ATOM_AUTOMATIC_FILE_SHARING,
        ATOM_AVF_FILE_SHARING,
        ATOM_AVF_SECURITY,
        ATOM_FILE_SHARING,
        ATOM_FREE_FILE_SHARING,
        ATOM_FREE_USERS,
        ATOM_NATTED,
        ATOM_NATTED_FILE_SHARING,
        ATOM_PAID
    }
}
