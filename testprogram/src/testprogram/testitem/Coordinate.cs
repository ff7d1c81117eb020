global using unsafe coordinate_head = testprogram.testitem.coordinate*;

namespace testprogram.testitem
{
    /// <summary>One point of a drawn line, linked to the next one (null at the end).</summary>
    public unsafe struct coordinate
    {
        public int x;
        public int y;
        public coordinate* next;
    }
}
