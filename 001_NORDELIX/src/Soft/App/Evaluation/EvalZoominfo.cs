/*
 * Tracks the pointers of a touch gesture and turns their movement into pan or zoom data. TouchInfo
 * keeps one TouchPointInfo per pointer id, holding the point last reported and the point last
 * consumed. InitMode fixes the device type and mouse button when a gesture starts, Add and Update
 * record positions, and Mode decides from the device and pointer count whether to move or zoom.
 * GetMoveInfo and GetZoomInfos return the change since their previous call and then mark it
 * consumed. Remove resets the device state once the last pointer is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;

using DL = NORDELIX.DL;
using DLDevice = NORDELIX.DL.Device;
using DLEvaluation = NORDELIX.DL.Evaluation;
using DLChannels = NORDELIX.DL.Evaluation.Channels;

namespace NORDELIX.Soft.App.Evaluation
{
    public class TouchPointInfo
    {
        public SKPoint PreviousPoint { get; set; }
        public SKPoint CurrentPoint { get; set; }
    }

    public class TouchInfo
    {
        readonly Dictionary<long, TouchPointInfo> touchDictionary;

        /// <summary>
        /// Touch: one finger moves and two fingers zoom. Mouse with one pointer: the left button
        /// zooms and the right button moves. Pen with one contact zooms. Anything else, such as
        /// three fingers, gives None.
        /// </summary>
        public TouchMode Mode
        {
            get
            {
                TouchMode mode = TouchMode.None;

                switch(DeviceType)
                {
                    case SKTouchDeviceType.Touch:
                        {
                            switch(touchDictionary.Count)
                            {
                                case 1:
                                    mode = TouchMode.Move;
                                    break;
                                case 2:
                                    mode = TouchMode.Zoom;
                                    break;
                            }
                        }
                        break;
                    case SKTouchDeviceType.Mouse:
                        {
                            if(touchDictionary.Count==1)
                            {
                                if(MouseButton== SKMouseButton.Left)
                                {
                                    mode = TouchMode.Zoom;
                                }
                                else if(MouseButton== SKMouseButton.Right)
                                {
                                    mode = TouchMode.Move;
                                }
                            }
                        }
                        break;
                    case SKTouchDeviceType.Pen:
                        {
                            if(touchDictionary.Count==1)
                            {
                                mode = TouchMode.Zoom;
                            }
                        }
                        break;
                }
                return mode; 
            }
        }

        public SKTouchDeviceType DeviceType { get; set; }
        public SKMouseButton MouseButton { get; set; }

        public TouchInfo() 
        {
            touchDictionary = new Dictionary<long, TouchPointInfo>();
            MouseButton = SKMouseButton.Unknown;
            DeviceType = SKTouchDeviceType.Touch;

        }

        /// <summary>
        /// Ignored while pointers are held, so the device and button stay fixed for the whole
        /// gesture.
        /// </summary>
        public void InitMode(SKTouchDeviceType devicetype, SKMouseButton mousebutton)
        {
            if(touchDictionary.Count==0)
            {
                MouseButton = mousebutton;
                DeviceType = devicetype;
            }
        }

        public void Add(long id, SKPoint location)
        {
            TouchPointInfo touchPointInfo;

            if (touchDictionary.ContainsKey(id))
            {
                touchPointInfo = touchDictionary[id];
            }
            else
            {
                touchPointInfo = new TouchPointInfo();
                touchDictionary.Add(id, touchPointInfo);
            }
            // Both points start at the location, so a new pointer reports no movement until it is
            // updated.
            touchPointInfo.PreviousPoint = location;
            touchPointInfo.CurrentPoint = location;
        }

        /// <summary>
        /// Changes only the current point and leaves the previous one for the next Get call; an
        /// unknown id is added only when autoadd is set.
        /// </summary>
        public void Update(long id, SKPoint location,bool autoadd= false)
        {
            TouchPointInfo pointInfo;
            if (touchDictionary.TryGetValue(id, out pointInfo))
            {
                pointInfo.CurrentPoint = location;
            }
            else
            {
                if(autoadd)
                {
                    Add(id, location);
                }
            }
        }

        public void Remove(long id)
        {
            touchDictionary.Remove(id);
            if(touchDictionary.Count==0)
            {
                MouseButton = SKMouseButton.Unknown;
                DeviceType = SKTouchDeviceType.Touch;
            }
        }

        /// <summary>
        /// Clears the pointers but not the device type or mouse button; InitMode can set those
        /// again because the set is now empty.
        /// </summary>
        public void RemoveAll()
        {
            touchDictionary.Clear();
        }

        /// <summary>
        ///  Liefert Informationen, wenn ein Finger bewegt wird
        /// </summary>
        public TouchMoveInfo GetMoveInfo()
        {
            TouchMoveInfo info = new TouchMoveInfo();
            
            if (touchDictionary.Count > 0)
            {
                TouchPointInfo pointInfo = touchDictionary.ElementAt(0).Value;
                info.Previous = pointInfo.PreviousPoint;
                info.Current = pointInfo.CurrentPoint;
                // Consumes the movement, so the next call reports only what happens after this
                // one.
                pointInfo.PreviousPoint = pointInfo.CurrentPoint;
            }

            return info;
        }

        /// <summary>
        ///  Liefert Informationen, wenn zwei Finger bewegt werden
        /// </summary>
        public TouchZoomInfo GetZoomInfos()
        {
            TouchZoomInfo info = new TouchZoomInfo();

            // Needs two pointers; with fewer, an empty info is returned. Only the first two
            // pointers are used.
            if (touchDictionary.Count>=2)
            {
                var p0 = touchDictionary.ElementAt(0).Value;
                var p1 = touchDictionary.ElementAt(1).Value;

                // bring TopLeft and BottomRight in right order
                if (p0.PreviousPoint.X < p1.PreviousPoint.X)
                {
                    // The pairing is chosen from the previous points so that the previous rect has
                    // left below right and top below bottom, and the current rect pairs the same
                    // coordinates. E.g. p0 at (100,200) and p1 at (300,50) give Previous
                    // (100,50,300,200).
                    if (p1.PreviousPoint.Y < p0.PreviousPoint.Y)
                    {
                        info.Previous = new SKRect(p0.PreviousPoint.X, p1.PreviousPoint.Y, p1.PreviousPoint.X, p0.PreviousPoint.Y);
                        info.Current = new SKRect(p0.CurrentPoint.X, p1.CurrentPoint.Y, p1.CurrentPoint.X, p0.CurrentPoint.Y);
                    }
                    else
                    {
                        info.Previous = new SKRect(p0.PreviousPoint.X, p0.PreviousPoint.Y, p1.PreviousPoint.X, p1.PreviousPoint.Y);
                        info.Current = new SKRect(p0.CurrentPoint.X, p0.CurrentPoint.Y, p1.CurrentPoint.X, p1.CurrentPoint.Y);
                    }
                }
                else
                {
                    if (p1.PreviousPoint.Y < p0.PreviousPoint.Y)
                    {
                        info.Previous = new SKRect(p1.PreviousPoint.X, p1.PreviousPoint.Y, p0.PreviousPoint.X, p0.PreviousPoint.Y);
                        info.Current = new SKRect(p1.CurrentPoint.X, p1.CurrentPoint.Y, p0.CurrentPoint.X, p0.CurrentPoint.Y);
                    }
                    else
                    {
                        info.Previous = new SKRect(p1.PreviousPoint.X, p0.PreviousPoint.Y, p0.PreviousPoint.X, p1.PreviousPoint.Y);
                        info.Current = new SKRect(p1.CurrentPoint.X, p0.CurrentPoint.Y, p0.CurrentPoint.X, p1.CurrentPoint.Y);
                    }
                }

                // Consumes the movement of both pointers.
                p0.PreviousPoint = p0.CurrentPoint;
                p1.PreviousPoint = p1.CurrentPoint;
            }

            return info;
        }

    }
}
