/*
 * Holds an account's user number, username and characters; a new account starts with an empty
 * character list rather than null.
 */
using Atom.Core.Collections;
using Atom.Core.Game.GameObjects.Characters;

namespace Atom.Core.Game
{
    public class Account
    {
        public int UserNo { get; set; }

        public string Username { get; set; }

        public List<SimpleCharacter> Characters { get; set; }

        public Account()
        {
            this.Characters = new List<SimpleCharacter>();
        }
    }
}
