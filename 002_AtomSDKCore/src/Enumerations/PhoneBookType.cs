/*
 * Internal enum with two phone book scopes: User is 0, AllUsers is 1.
 */
namespace Atom.SDK.Core.Enumerations
{
    enum PhoneBookType
    {
        User, AllUsers
    }
}
