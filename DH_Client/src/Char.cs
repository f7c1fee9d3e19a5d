using System;

namespace DH_Client
{
    /// <summary>
    /// The character that NPC and Player derive from; it holds nothing yet.
    /// </summary>
    public class Char
    {
        public Char()
        {

        }
    }
}
