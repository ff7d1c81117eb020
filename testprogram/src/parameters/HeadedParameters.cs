/*
 * Keeps a sorted table of parameters keyed by 16-bit id and converts between that table and a
 * binary record stream. ParseBuffer walks a buffer of records and stores each decoded payload as
 * text. Each record is a 0x02 marker, a type byte, a big-endian id and a big-endian data length,
 * followed by the data. PacketizeOne does the reverse for one stored parameter, rebuilding the
 * same header from the stored type and Length. The text form is the state the two methods share: a
 * "0x" prefix written by ParseBuffer makes the entry hexadecimal, and PacketizeOne then reads it
 * back as pairs of hex digits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime;
using System.Collections;
using System.Runtime.InteropServices;

namespace parameters
{
    public class HeadedParameters : IDisposable
    {
        /// <summary>
        /// Public, so callers can fill or read entries directly. The stored ParamType and AsHexa of
        /// an entry decide how ParseBuffer decodes it and how PacketizeOne encodes it.
        /// </summary>
        public SortedList<UInt16, HeadedParameter> m_Parameters;

        public HeadedParameters()
        {
            m_Parameters = new SortedList<ushort, HeadedParameter>();
        }

        void ReleaseResources()
        {
        }
        /// <summary>
        /// Returns how many records were accepted, not how many entries are new. Updates of
        /// existing ids count, and so do skipped type 7 and 8 records, but records skipped for a
        /// wrong length do not. Parsing stops at the first bad marker, truncated header or payload,
        /// type 0 or unknown type. Records parsed before that point stay applied to the table.
        /// </summary>
        public UInt16 ParseBuffer(Byte[] buf)
        {
            Byte vMsgId = 0;
            UInt16 vPrmId = 0;
            UInt16 vDataLen = 0;
            UInt16 vNewParameters = 0;

            String Value = null;

            HeadedParameter currentParm = null;

            String readParmsId = null;

            bool vAsHexa = false;

            // A buffer shorter than one six-byte header yields 0.
            if (buf.Length < 6)
            {
                return vNewParameters;
            }
            readParmsId = "";

            int i = 0;
            while (i < buf.Length)
            {
                // Each pass needs a full header: marker, type, two id bytes and two length bytes.
                // Leftover bytes shorter than that end the parse without an error.
                if (buf.Length - i < 6)
                {
                    return vNewParameters;
                }
                if (buf[i] != 0x2)
                {
                    return vNewParameters;
                }
                i++;
                vMsgId = buf[i];
                i++;
                // Id and length are big-endian, so bytes 0x01 0x2C give 300.
                vPrmId = (UInt16)(((UInt32)(buf[i]) << 8) + buf[i + 1]);
                i += 2;
                vDataLen = (UInt16)(((UInt32)(buf[i]) << 8) + buf[i + 1]);
                i += 2;

                // The whole payload must lie inside the buffer, which keeps the per-type reads
                // below within its end.
                if (vDataLen > buf.Length - i)
                {
                    return vNewParameters;
                }

                readParmsId += vPrmId.ToString() + ",";

                // Unknown ids default to hex output. For a known id, its own AsHexa applies and
                // its stored ParamType replaces the type byte from the wire, so a known entry is
                // always decoded as its configured type.
                vAsHexa = true;
                if (m_Parameters.ContainsKey(vPrmId))
                {
                    vAsHexa = m_Parameters[vPrmId].AsHexa;
                    if (vMsgId != m_Parameters[vPrmId].ParamType)
                    {
                        vMsgId = m_Parameters[vPrmId].ParamType;
                    }
                }
                Value = "";
                switch (vMsgId)
                {
                    case 0:
                        return vNewParameters;
                    case 1:
                        // Fixed-size types must carry exactly their size, here 1 byte. Otherwise
                        // the payload is stepped over, nothing is stored and the record is not
                        // counted.
                        if (vDataLen != 1)
                        {
                            i += vDataLen;
                            continue;
                        }
                        if (vAsHexa == true)
                        {
                            Value = "0x" + buf[i].ToString("X2");
                        }
                        else
                        {
                            Value = buf[i].ToString();
                        }
                        i++;
                        vNewParameters++;
                        break;
                    case 2:
                        if (vDataLen != 1)
                        {
                            i += vDataLen;
                            continue;
                        }
                        if (vAsHexa == true)
                        {
                            // A signed byte in hex shows its two's-complement bits: byte 0xFF
                            // gives "0xFF", while the decimal form gives "-1".
                            Value = "0x" + ((SByte)(buf[i])).ToString("X2");
                        }
                        else
                        {
                            Value = ((SByte)(buf[i])).ToString();
                        }
                        i++;
                        vNewParameters++;
                        break;
                    case 3:
                        if (vDataLen != 2)
                        {
                            i += vDataLen;
                            continue;
                        }
                        UInt16 vUi16tmp = (UInt16)(((UInt32)(buf[i]) << 8) + buf[i + 1]);
                        if (vAsHexa == true)
                        {
                            Value = "0x" + (vUi16tmp).ToString("X4");
                        }
                        else
                        {
                            Value = (vUi16tmp).ToString();
                        }
                        i += 2;
                        vNewParameters++;
                        break;
                    case 4:
                        if (vDataLen != 2)
                        {
                            i += vDataLen;
                            continue;
                        }
                        // The two bytes are combined and reinterpreted as signed, so 0xFF 0xFE
                        // gives -2, shown in hex as "0xFFFE".
                        Int16 tmp = (Int16)((UInt16)(buf[i] << 8) + buf[i + 1]);
                        if (vAsHexa == true)
                        {
                            Value = "0x" +  (tmp).ToString("X4");
                        }
                        else
                        {
                            Value = (tmp).ToString();
                        }
                        i += 2;
                        vNewParameters++;
                        break;
                    case 5:
                        if (vDataLen != 4)
                        {
                            i += vDataLen;
                            continue;
                        }
                        UInt32 tmp1 = ((UInt32)(buf[i]) << 24) + (((UInt32)(buf[i + 1])) << 16) + (((UInt32)(buf[i + 2])) << 8) + buf[i + 3];
                        if (vAsHexa == true)
                        {
                            Value = "0x" + tmp1.ToString("X8");
                        }
                        else
                        {
                            Value = tmp1.ToString();
                        }
                        i += 4;
                        vNewParameters++;
                        break;
                    case 6:
                        if (vDataLen != 4)
                        {
                            i += vDataLen;
                            continue;
                        }
                        // Shifting into an int makes the top bit the sign, so 0xFF 0xFF 0xFF 0xFF
                        // gives -1 and hex "0xFFFFFFFF".
                        Int32 tmp2 = (buf[i] << 24) + (buf[i + 1] << 16) + (buf[i + 2] << 8) + buf[i + 3];
                        if (vAsHexa == true)
                        {
                            Value = "0x" + (tmp2).ToString("X8");
                        }
                        else
                        {
                            Value = tmp2.ToString();
                        }
                        i += 4;
                        vNewParameters++;
                        break;
                    case 7:
                        {
                            i += vDataLen;
                            vNewParameters++;
                            continue;
                        }
                    case 8:
                        {
                            i += vDataLen;
                            vNewParameters++;
                            continue;
                        }
                    case 9:
                        if (vDataLen != 2)
                        {
                            i += vDataLen;
                            continue;
                        }
                        // Any non-zero 16-bit value is true; hex form always shows "0x0001" or
                        // "0x0000".
                        Boolean vBit = Convert.ToBoolean((buf[i] << 8) + buf[i + 1]);
                        if (vAsHexa == true)
                        {
                            if (vBit ==  true)
                            {
                                Value = "0x0001";
                            }
                            else
                            {
                                Value = "0x0000";
                            }
                        }
                        else
                        {
                            Value = vBit.ToString();
                        }
                        i += 2;
                        vNewParameters++;
                        break;
                    case 10:
                        // Byte arrays become "0x" followed by two uppercase hex digits per byte,
                        // so 01 AB gives "0x01AB". A zero-length payload gives just "0x".
                        Value = ("0x");
                        for (int j = 0; j < vDataLen; j++)
                        {
                            Byte vData = buf[j + i];
                            Value += vData.ToString("X2");
                        }
                        i += vDataLen;
                        vNewParameters++;
                        break;
                    case 26:
                        {
                            if (vDataLen < 2)
                            {
                                return vNewParameters;
                            }
                            // The first payload byte is the text's byte count plus 2, and the
                            // second byte is skipped. Of the remaining vDataLen - 2 bytes, only
                            // the first ASCIILength are decoded. Example: payload length 10 with
                            // first byte 8 gives ASCIILength 6 and ASCIIDataLength 8, so three
                            // characters are read and i still advances past all 10 bytes.
                            Byte ASCIILength = (Byte)((buf[i] - 2));
                            i++;
                            i++;
                            UInt16 ASCIIDataLength = (UInt16)(vDataLen - 2);
                            // A declared text length larger than the payload ends the whole parse,
                            // not just this record.
                            if (ASCIILength > ASCIIDataLength)
                            {
                                return vNewParameters;
                            }
                            Byte[] tmpbuf = new Byte[ASCIIDataLength];
                            for (int k = 0; k < (vDataLen - 2); k++)
                            {
                                tmpbuf[k] = Convert.ToByte(buf[k + i]);
                            }
                            // Little-endian UTF-16 matches the bytes PacketizeOne writes for type
                            // 26.
                            System.Text.UnicodeEncoding enc = new System.Text.UnicodeEncoding(false, true);
                            Value = enc.GetString(tmpbuf, 0, ASCIILength);
                            i += (UInt16)(vDataLen - 2);
                            vNewParameters++;
                            break;
                        }
                    case 42:
                        {
                            // Same "0x" plus hex-pairs rendering as type 10.
                            Value = ("0x");
                            for (int k = 0; k < vDataLen; k++)
                            {
                                Byte vData1 = System.Convert.ToByte(buf[k + i]);
                                Value += vData1.ToString("X2");
                            }
                            i += vDataLen;
                            vNewParameters++;
                            break;
                        }
                    default:
                        return vNewParameters;
                }
                // New ids take the wire length, which PacketizeOne later uses as the record size;
                // existing ids keep their Length. UpToDate is set after Value because the Value
                // setter clears it whenever the text changes.
                if (!m_Parameters.ContainsKey(vPrmId))
                {
                    currentParm = new HeadedParameter();
                    currentParm.Length = vDataLen;
                    currentParm.ParamType = vMsgId;
                    currentParm.Value = Value;
                    currentParm.Available = true;
                    currentParm.UpToDate = true;
                    m_Parameters.Add(vPrmId, currentParm);
                }
                else
                {
                    if (m_Parameters[vPrmId].ParamType == 0)
                    {
                        m_Parameters[vPrmId].ParamType = vMsgId;
                    }
                    m_Parameters[vPrmId].Value = Value;
                    m_Parameters[vPrmId].Available = true;
                    m_Parameters[vPrmId].UpToDate = true;
                }
            }
            return vNewParameters;
        }
        /// <summary>
        /// Builds one record of Length + 6 bytes for the stored id, using the header layout
        /// ParseBuffer reads, and reports through oResulStat whether the payload was encoded. An
        /// unknown id returns an empty array and false. For a known id the full-size buffer is
        /// returned even with false, with unwritten payload bytes left zero.
        /// </summary>
        public Byte[] PacketizeOne(UInt16 aParmId, ref Boolean oResulStat)
        {
            Byte[] buf = null;
            HeadedParameter currentParm = null;
            Byte vArrayByte;
            Byte vByteToBeSent2;
            Byte vByteToBeSent3;
            Byte vByteToBeSent4;
            UInt32 ConvertedUI32;
            Byte vByteToBeSent;
            Byte vByteToBeSent1;

            buf = new Byte[0];
            System.Text.UnicodeEncoding enc = null;
            if (!m_Parameters.ContainsKey(aParmId))
            {
                oResulStat = false;
                return buf;
            }

            currentParm = m_Parameters[aParmId];
            // The size comes from the entry's Length, not from Value, so the payload size is
            // whatever ParseBuffer or the caller stored.
            System.Array.Resize<Byte>(ref buf, currentParm.Length + 6);

            UInt16 bi = 6;

            buf[0] = 0x2;
            buf[2] = (Byte)((aParmId & 0xff00) >> 8);
            buf[3] = (Byte)(aParmId & 0x00ff);
            buf[4] = (Byte)((currentParm.Length & 0xff00) >> 8);
            buf[5] = (Byte)(currentParm.Length & 0x00ff);

            if (currentParm.ParamType == 0)
            {
                // No Control needed
                oResulStat = false;
            }
            else if (currentParm.ParamType == 1)
            {
                buf[1] = 0x1;
                // Hex values are read as digit pairs after the "0x" prefix, one pair per payload
                // byte, so "0x1A2B" with Length 2 gives 0x1A, 0x2B. A pair that does not parse
                // sets the status false but still writes 0. A Value shorter than 2 + 2 × Length
                // characters makes Substring throw ArgumentOutOfRangeException.
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        Byte vByteToSend;
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToSend) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToSend;
                    }
                }
                else
                {
                    // Decimal text goes through Convert, which throws FormatException or
                    // OverflowException for text that is not a number in range; it does not set
                    // the status.
                    Byte vByteToSend = System.Convert.ToByte(currentParm.Value);
                    buf[bi++] = vByteToSend;
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 2)
            {
                buf[1] = 0x2;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToBeSent) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToBeSent;
                    }
                }
                else
                {
                    SByte vSByteToBeSent = System.Convert.ToSByte(currentParm.Value);
                    buf[bi++] = (Byte)vSByteToBeSent;
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 3)
            {
                buf[1] = 0x3;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToBeSent1) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToBeSent1;
                    }
                }
                else
                {
                    // Multi-byte decimals are written big-endian, the order ParseBuffer reads, so
                    // 300 gives 0x01, 0x2C.
                    UInt16 ConvertedUI16 = System.Convert.ToUInt16(currentParm.Value);
                    buf[bi++] = (Byte)((ConvertedUI16 & 0xff00) >> 8);
                    buf[bi++] = (Byte)(ConvertedUI16 & 0x00ff);
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 4)
            {
                buf[1] = 0x4;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToBeSent2) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToBeSent2;
                    }
                }
                else
                {
                    // For a negative value the masks keep the two's-complement bits, so -2 gives
                    // 0xFF, 0xFE.
                    Int16 ConvertedI16 = System.Convert.ToInt16(currentParm.Value);
                    buf[bi++] = (Byte)((ConvertedI16 & 0xff00) >> 8);
                    buf[bi++] = (Byte)(ConvertedI16 & 0x00ff);
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 5)
            {
                buf[1] = 0x5;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToBeSent3) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToBeSent3;
                    }
                }
                else
                {
                    ConvertedUI32 = System.Convert.ToUInt32(currentParm.Value);
                    buf[bi++] = (Byte)((ConvertedUI32 & 0xff000000) >> 24);
                    buf[bi++] = (Byte)((ConvertedUI32 & 0x00ff0000) >> 16);
                    buf[bi++] = (Byte)((ConvertedUI32 & 0x0000ff00) >> 8);
                    buf[bi++] = (Byte)((ConvertedUI32 & 0x000000ff));
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 6)
            {
                buf[1] = 0x6;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = true;
                    for (int i = 0; i < currentParm.Length; i++)
                    {
                        if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vByteToBeSent4) == false)
                        {
                            oResulStat = false;
                        }
                        buf[bi++] = vByteToBeSent4;
                    }
                }
                else
                {
                    Int32 ConvertedI32 = System.Convert.ToInt32(currentParm.Value);
                    // Masking with a uint constant widens to long, so the sign bits survive and -1
                    // gives four 0xFF bytes.
                    buf[bi++] = (Byte)((ConvertedI32 & 0xff000000) >> 24);
                    buf[bi++] = (Byte)((ConvertedI32 & 0x00ff0000) >> 16);
                    buf[bi++] = (Byte)((ConvertedI32 & 0x0000ff00) >> 8);
                    buf[bi++] = (Byte)((ConvertedI32 & 0x000000ff));
                    oResulStat = true;
                }
            }
            else if (currentParm.ParamType == 7)
            {
                // Types 7 and 8 have no encoder: the header goes out with a zeroed payload and the
                // status is false.
                buf[1] = 0x7;
                oResulStat = false;
            }
            else if (currentParm.ParamType == 8)
            {
                buf[1] = 0x8;
                oResulStat = false;
            }
            else if (currentParm.ParamType == 9)
            {
                buf[1] = 0x9;
                // Booleans take two bytes, a zero high byte and then 1 or 0. In hex form anything
                // other than "0x0000" in any case is true; in text form only "true" in any case is
                // true.
                buf[bi++] = 0x0;
                if (currentParm.AsHexa == true)
                {
                    if (currentParm.Value.ToLower() != "0x0000")
                    {
                        buf[bi++] = 0x1;
                    }
                    else
                    {
                        buf[bi++] = 0x0;
                    }
                }
                else
                {
                    if (currentParm.Value.ToLower() == "true")
                    {
                        buf[bi++] = 0x1;
                    }
                    else
                    {
                        buf[bi++] = 0x0;
                    }
                }
                oResulStat = true;
            }
            else if (currentParm.ParamType == 10)
            {
                buf[1] = 0xA;
                if (currentParm.AsHexa == false)
                {
                    oResulStat = false;
                    return buf;
                }
                // The digit count is checked before any Substring call, so a short Value returns
                // false. For example, Length 3 needs "0x" plus at least 6 digits.
                if (currentParm.Value.Length - 2 < currentParm.Length * 2)
                {
                    oResulStat = false;
                    return buf;
                }
                oResulStat = true;
                for (int i = 0; i < currentParm.Length; i++)
                {
                    if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out vArrayByte) == false)
                    {
                        oResulStat = false;
                    }
                    buf[bi++] = vArrayByte;
                }
            }
            else if (currentParm.ParamType == 26)
            {
                // Strings are written with header type byte 0xA, then a byte holding the character
                // count × 2 + 2, a byte 3, and UTF-16 little-endian text from offset 8. For "abc"
                // the payload is 8, 3 and six text bytes, so Length must be at least 8.
                buf[1] = 0xA;
                if (currentParm.AsHexa == true)
                {
                    oResulStat = false;
                    return buf;
                }
                // Convert.ToByte throws OverflowException for more than 126 characters, because
                // 127 × 2 + 2 is 256. These two bytes are written before the size check, so a
                // false return still carries them.
                buf[bi++] = System.Convert.ToByte((currentParm.Value.Length * 2) + 2);
                buf[bi++] = 3;
                enc = new System.Text.UnicodeEncoding(false, true);

                if (enc.GetByteCount(currentParm.Value) > (currentParm.Length - 2))
                {
                    oResulStat = false;
                    return buf;
                }
                // GetBytes writes no byte-order mark, and payload bytes past the text stay zero.
                int NbCharConverted = enc.GetBytes(currentParm.Value, 0, currentParm.Value.Length, buf, bi);
                oResulStat = true;
                return buf;
            }
            else if (currentParm.ParamType == 42)
            {
                buf[1] = 0xA;
                if (currentParm.AsHexa == false)
                {
                    oResulStat = false;
                    return buf;
                }
                // Precondition: Value must hold at least 2 + 2 × Length characters, otherwise
                // Substring throws.
                oResulStat = true;
                for (int i = 0; i < currentParm.Length; i++)
                {
                    Byte BufferValue;
                    if (Byte.TryParse(currentParm.Value.Substring((i * 2) + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out BufferValue) == false)
                    {
                        oResulStat = false;
                    }
                    buf[bi++] = BufferValue;
                }
            }
            return buf;
        }
        #region IDisposable Members
        /// <summary>
        /// Cleanup runs only on the disposing path, and Dispose then calls SuppressFinalize so
        /// finalization is skipped.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
