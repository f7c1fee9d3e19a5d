/*
 * Defines Player as a Char subtype that adds nothing; its constructor only runs the base
 * parameterless constructor.
 */
using System;

namespace DH_Client
{
    public class Player : Char
    {
        public Player() : base()
        {

        }
    }
}
