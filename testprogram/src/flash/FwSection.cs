/*
 * Mutable value type holding a section's type, address, byte size, checked flag and two 16-bit
 * checksums.
 */
using System;

namespace flash
{
    public struct FwSection
    {
        public byte Type;
        public uint Address;
        public bool Checked;
        public uint SizeInBytes;
        public ushort ChecksumFromFile;
        public ushort ChecksumFromDevice;
    }
}
