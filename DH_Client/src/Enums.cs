/*
 * Declares enumerations of named integer codes with no logic of their own, so callers depend only
 * on each member's numeric value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{

    /// <summary>
    /// Values are explicit and run consecutively from 1 to 44, so default(NetMsg) is 0, which names
    /// no member; renumbering changes what each member converts to.
    /// </summary>
    public enum NetMsg
    {
        Chat = 1,
        ChatAction = 2,
        SendNickname = 3,
        Nicklist = 4,
        ChatWhisper = 5,
        WBLine = 6,
        WBLines = 7,
        WBRectangle = 8,
        WBObjectOffsetUpdate = 9,
        WBObjectDelete = 10,
        WBText = 11,
        WBImage = 12,
        IWantToBeGM = 13,
        WBNPC = 14,
        WBPlayer = 15,
        WBPlayerModeUpdate = 16,
        WBPlayerPosUpdate = 17,
        Roll = 18,
		RollShadowrun = 19,
		WBCircle = 20,
        OverrideNickname = 21,
        SendGridSettings = 22,
        WBNPCPosUpdate = 23,
        WBNPCModeUpdate = 24,
        WBDeleteAllObjects = 25,
        WBSendPing = 26,
        HaveNewGM = 27,
        Version = 28,
        RollHidden = 29,
        SendAdjustNPCtoGridSetting = 30,
        PlayerJoined = 31,
        WBInitiativeBox = 32,
        InitiativeBoxUpdate = 33,
        SendNPCNameChange = 34,
        SendImageResize = 35,
        WBImageInfo = 36,
        NeedImage = 37,
        NumberOfObjects = 38,
        WBGridCircle = 39,
        WBGotImage = 40,
        WBStartDistributingImage = 41,
        PlayerQuit = 42,

        PlayerControledNPCs = 43,
         
        Nickchange=44
        
    }
    
    /// <summary>
    /// No explicit values, so members count up from Body = 0 to Willpower = 5, and reordering them
    /// changes those numbers.
    /// </summary>
    public enum LB_Attributes
    {
        Body,
        Quickness,
        Strength,
        Charisma,
        Intelligence,
        Willpower,
    }


    /// <summary>
    /// Starts at 1 like NetMsg, so an unset PaintModes field holds 0 and matches no mode.
    /// </summary>
    public enum PaintModes
    {
        Line = 1,
        Lines = 2,
        Rectangle = 3,
        Move = 4,
        Select = 5,
        MoveDoIt = 6,
        Text = 7,
        Image = 8,
        NPC = 9,
        Player = 10,
        RectangleFilled = 11, 
        Circle = 12,
        CircleFilled = 13,
		ImageResize = 14
    }

    public enum PenStyles { PS_SOLID, PS_DASH, PS_DOT, PS_DASHDOT, PS_DASHDOTDOT }  // PenStyles.PS_SOLID = 0 , PS_DASH =1 ...
    /// <summary>
    /// Eight positions listed clockwise from the lower right, giving rightbottom = 0 through right
    /// = 7.
    /// </summary>
    public enum NamePosition { rightbottom, bottom, leftbottom, left, lefttop, top, righttop, right }

    /// <summary>
    /// Binary is 0, so it is what an unset field of this type holds.
    /// </summary>
    public enum SerializedFormatType
    {
        Binary = 0,
        Document = 1
    }


}
