// Stand-in for NdefLibrary (not served by NuGet here): a small NDEF encoder and parser in the NFC Forum
// record layout (MB, ME, SR and IL flags, TNF, type, ID and payload; short and long records), with the
// members of NdefRecord and NdefMessage that the project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace NdefLibrary.Ndef
{
    public class NdefRecord
    {
        public enum TypeNameFormatType : byte { MimeMediaType = 2 }

        public TypeNameFormatType TypeNameFormat { get; set; }
        /// <summary>Null when the record has no type.</summary>
        public byte[] Type { get; set; }
        public byte[] Payload { get; set; }
    }

    public class NdefMessage : List<NdefRecord>
    {
        const byte MB = 0x80, ME = 0x40, SR = 0x10, IL = 0x08;

        public byte[] ToByteArray()
        {
            var output = new MemoryStream();
            for (int i = 0; i < Count; i++)
            {
                byte[] type = this[i].Type ?? new byte[0], payload = this[i].Payload ?? new byte[0];
                bool shortRecord = payload.Length < 256;
                output.WriteByte((byte)((i == 0 ? MB : 0) | (i == Count - 1 ? ME : 0) | (shortRecord ? SR : 0) | (byte)this[i].TypeNameFormat));
                output.WriteByte((byte)type.Length);
                if (shortRecord)
                    output.WriteByte((byte)payload.Length);
                else
                    output.Write(new[] { (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length }, 0, 4);
                output.Write(type, 0, type.Length);
                output.Write(payload, 0, payload.Length);
            }
            return output.ToArray();
        }

        public static NdefMessage FromByteArray(byte[] message)
        {
            var records = new NdefMessage();
            for (int at = 0; at < message.Length; )
            {
                byte header = message[at++];
                int typeLength = message[at++];
                int payloadLength = (header & SR) != 0 ? message[at++]
                    : message[at++] << 24 | message[at++] << 16 | message[at++] << 8 | message[at++];
                int idLength = (header & IL) != 0 ? message[at++] : 0;
                var record = new NdefRecord { TypeNameFormat = (NdefRecord.TypeNameFormatType)(header & 0x07) };
                if (typeLength > 0)
                    record.Type = Slice(message, at, typeLength);
                // The ID bytes are stepped over and not kept, so a parsed record carries no ID,
                // unlike NdefLibrary's NdefRecord, which has an Id property.
                at += typeLength + idLength;
                record.Payload = Slice(message, at, payloadLength);
                at += payloadLength;
                records.Add(record);
                if ((header & ME) != 0)
                    break;
            }
            return records;
        }

        static byte[] Slice(byte[] bytes, int start, int length)
        {
            var slice = new byte[length];
            Array.Copy(bytes, start, slice, 0, length);
            return slice;
        }
    }
}
