/*
 * Numbers the nine standard reference plane positions 0 to 8, then three reference strengths
 * starting at 12.
 */
using System;

namespace InterOpVALMEVIO
{
    public enum ReferencePlaneType : int
    {
        //注意顺序不要改动 与引用平面结构体一致
        Left = 0,
        LeftRightCenter = 1,
        Right = 2,
        Front = 3,
        FrontBackCenter = 4,
        Back = 5,
        Bottom = 6,
        TopBottomCenter = 7,
        Top = 8,
        /// <summary>
        /// Values 9 to 11 are left unused.
        /// </summary>
        NoReference = 12,
        StrongReference = 13,
        WeakReference = 14
    }
}
