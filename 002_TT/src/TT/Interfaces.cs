/*
 * Contracts for the session, for elements placed on a timeline, and for the timeline control that
 * creates those elements and raises click and drop events.
 */
using System;
using System.Xml.Linq;
using TT.Classes;
using System.Windows;
using System.Windows.Media.Animation;

namespace TT
{
    public interface ISessionManager
    {
        string BaseFolder { get; }
        bool IsCompressed { get; }
        SessionHeader Header { get; set; }
        void UpdateInfo();
    }


    public enum BlockElementType
    {
        TOC,
        Highlight,
        Code
    }

    public interface IBlockElement
    {
        void SyncXYDesiredLocation();
        KeyTime Offset { get; set; }
        double X { get; set; }
        double Y { get; set; }
        String Name{get; set;}
        BlockToolTipArgs BlockToolTip { get; }
        Point DesiredLocation { get; set; }
        Boolean IsNew{get; set;}
        BlockElementType BlockElementType{get; set;}
    }

    public interface ITimelineControl
    {
        /// <summary>
        /// Creates an element of the given BlockElementType and returns it as IBlockElement.
        /// </summary>
        IBlockElement AddBlockElement(BlockElementType elementType, String name, double value);

        double Duration { get; set; }
        double Translate { get; set; }
        double Scale { get; set; }

        double ZoomLevel { get; set; } 

        void Clear();

        /// <summary>
        /// Handler types come from the delegates declared in TT.Classes.
        /// </summary>
        event BlockElementEventHandler BlockElementClicked;
        event BlockElementDroppedHandler BlockElementDropped;
    }
}
