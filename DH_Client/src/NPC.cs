/*
 * Defines NPC as a Char subtype that adds no members beyond a constructor deferring to the base
 * one.
 */
using System;

namespace DH_Client
{
    public class NPC : Char
    {
        public NPC() : base()
        {

        }
    }
}
