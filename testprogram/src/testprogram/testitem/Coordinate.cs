global using unsafe coordinate_head = testprogram.testitem.coordinate*;

namespace testprogram.testitem
{
    /// <summary>One point of a drawn line, linked to the next one (null at the end).</summary>
    public unsafe struct coordinate
    {
        public int x;
        public int y;
        public coordinate* next;

        public int X { get { return x; } set { x = value; } }
        public int Y { get { return y; } set { y = value; } }
        public coordinate* Next { get { return next; } set { next = value; } }
    }
}
